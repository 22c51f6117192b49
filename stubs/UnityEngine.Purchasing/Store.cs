// Host-facing part of the Unity IAP stand-in: the one way to make a purchase succeed. Only a test's
// own call does it; no setting, environment variable or host command approves purchases.
using System;
using UnityEngine.Purchasing;

namespace StandIn
{
    public static class Store
    {
        /// <summary>
        /// The store approves a purchase of productId (its id or store-specific id): the product
        /// gets a receipt and the app's listener is handed it through ProcessPurchase.
        /// </summary>
        public static void Approve(string productId)
        {
            StandInStore store = UnityPurchasing.Current;
            if (store == null)
                throw new InvalidOperationException("The store is not initialised.");
            Product product = store.products.WithID(productId);
            if (product == null)
                throw new ArgumentException("The store sells no product " + productId + ".");
            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"approved\"}";
            Kept.Keep("store", "purchase " + product.definition.id + ": approved");
            store.Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
