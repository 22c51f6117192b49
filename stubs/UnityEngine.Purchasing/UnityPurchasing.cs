// Stand-in for UnityEngine.Purchasing.UnityPurchasing and the store behind it: the products given
// to the builder initialise at once, every purchase is declined (nobody pays on this device) and a
// restore finds nothing. Only StandIn.Store.Approve, a test's own call, completes a purchase.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.Purchasing
{
    public abstract class UnityPurchasing
    {
        /// <summary>The store opened by the last Initialize.</summary>
        internal static StandInStore Current;

        /// <summary>Answers listener.OnInitialized at once; the caller is ready for it.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Current = new StandInStore(listener, builder.products);
            listener.OnInitialized(Current, Current);
        }
    }

    /// <summary>The store: every product at one price, as its metadata says.</summary>
    class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal readonly IStoreListener Listener;

        internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            Listener = listener;
            List<Product> list = new List<Product>();
            foreach (ProductDefinition d in definitions)
            {
                ProductMetadata metadata = new ProductMetadata
                {
                    localizedPrice = 2.99m,
                    localizedPriceString = "$2.99",
                    isoCurrencyCode = "USD",
                    localizedTitle = d.id,
                    localizedDescription = string.Empty,
                };
                list.Add(new Product(d, metadata));
            }
            products = new ProductCollection(list);
        }

        public ProductCollection products { get; private set; }

        /// <summary>Unpaid: the payment is declined.</summary>
        public void InitiatePurchase(Product product)
        {
            Kept.Keep("store", "purchase " + product.definition.id + ": declined");
            Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default;
        }

        /// <summary>Nothing was bought before: the restore succeeds with no purchase to replay.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            Kept.Keep("store", "restore: nothing to restore");
            callback(true);
        }
    }
}
