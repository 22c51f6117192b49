/*
 * Wraps Unity IAP in a singleton that survives scene loads. InitializePurchasing registers each
 * configured IAPProduct and builds two maps: game ID to store ID, and lower-cased store ID back to
 * game ID. Until OnInitialized stores the controller and extension provider, the purchase, restore
 * and query methods log and return defaults. Purchase starts an asynchronous buy, and the store
 * answers through ProcessPurchase or OnPurchaseFailed. A failed initialization retries every two
 * seconds. Listeners follow each step through the events declared here.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

public class BelmelorStoreManager : MonoBehaviour, IStoreListener
{
    [Tooltip("When checked the game object will be destroy between scenes. (Not recommended)")]
    public bool DestroyOnSceneTransitions;
    public bool AmazonBuild;

    private bool m_restoring = false;
    /// <summary>
    /// Static, so a later instance sees the controller stored by an earlier one, and its
    /// InitializePurchasing returns at once.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    /// <summary>
    /// Each item's ID is the game-side key that callers pass as sku, and StoreID is the identifier
    /// the store knows.
    /// </summary>
    public IAPProduct[] Product = new IAPProduct[0];

    // USE SKU VALUE HERE INSTEAD OF PURCHASE ID
    private Dictionary<string, string> m_skuLookup = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by lower-cased store ID so ProcessPurchase can map a purchase back to its game ID
    /// regardless of case.
    /// </summary>
    private Dictionary<string, string> m_reverseLookup = new Dictionary<string, string>();

    #region IAPCallbacks
    /// <summary>
    /// Every event starts with an empty delegate so it can be raised without a null check. The
    /// sender carries data: the game SKU for start and success, the product id for failure, and
    /// true for restore complete.
    /// </summary>
    public event EventHandler OnPurchaseStart = delegate { };
    public event EventHandler OnRestoreStart = delegate { };
    public event EventHandler OnStoreLoaded = delegate { };
    public event EventHandler OnPurchaseSuccess = delegate { };
    public event EventHandler OnPurchaseFail = delegate { };
    public event EventHandler OnRestoreComplete = delegate { };
    #endregion

    public static BelmelorStoreManager Instance { get; private set; }
    public bool StoreLoaded { get; private set; }

    private void Awake()
    {
        // The last instance to wake becomes Instance; unless DestroyOnSceneTransitions is set, its
        // object survives scene loads.
        Instance = this;

        if(!DestroyOnSceneTransitions)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void InitializePurchasing()
    {
        // Repeated calls after a successful setup do nothing, so products are registered only
        // once.
        if (IsInitialized())
        {
            return;
        }

        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        // Starts from an empty list so only the Product array decides what the store loads.
        builder.products.Clear();

        foreach (IAPProduct item in Product)
        {
            string storeID = item.StoreID;
            
            // A duplicate ID overwrites the forward entry, so the last item wins there, while the
            // reverse map keeps the first game ID seen for a store ID.
            if(m_skuLookup.ContainsKey(item.ID))
            {
                m_skuLookup[item.ID] = storeID;
            }
            else
            {
                m_skuLookup.Add(item.ID, storeID);
            }

            if(!m_reverseLookup.ContainsKey(storeID.ToLower()))
            {
                m_reverseLookup.Add(storeID.ToLower(), item.ID);
            }

            builder.AddProduct(storeID, item.IAPType);
        }

        // Finishes asynchronously through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    // Just a central place so when I rename the skus, I don't have to search through all my files to find em
    public void Purchase(string sku)
    {
        if (IsInitialized())
        {
            string purchaseID = string.Empty;

            // An sku missing from the map falls back to scanning Product, taking the Google ID on
            // Android or the iOS ID on iPhone. On other platforms purchaseID stays empty and no
            // product is found.
            if (m_skuLookup.ContainsKey(sku))
            {
                purchaseID = m_skuLookup[sku];
            }
            else
            {
                foreach (IAPProduct p in Product)
                {
                    if(p.ID == sku)
                    {
                        if (Application.platform == RuntimePlatform.Android)
                        {
                            purchaseID = p.Google_ID;
                        }
                        else if (Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            purchaseID = p.iOS_ID;
                        }

                        // Logged as an exception for reporting only; the purchase still goes ahead
                        // with the fallback ID.
                        Debug.LogException(new Exception(sku + " NOT FOUND in SKU Lookup. Set to " + purchaseID));
                    }
                }
            }
            
            // Raised before the availability check, so it fires even when the buy is then refused.
            OnPurchaseStart(sku, EventArgs.Empty);
            Product product = m_StoreController.products.WithID(purchaseID);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogException(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        // StoreLoaded lets code that subscribes after OnStoreLoaded has fired still check whether
        // loading finished.
        StoreLoaded = true;
        OnStoreLoaded(this, EventArgs.Empty);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.LogError("Store Load Failed: " + error.ToString());
        // Only the forward map is cleared; on retry the reverse map keeps its entries, and its
        // ContainsKey check skips re-adding them.
        m_skuLookup.Clear();
        // Invoke calls InitializePurchasing by name two seconds later, so failures keep retrying
        // until one succeeds.
        Invoke("InitializePurchasing", 2);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {

        // A store id with no reverse entry is reported as "pro".
        if (OnPurchaseSuccess != null && m_reverseLookup.ContainsKey(args.purchasedProduct.definition.storeSpecificId.ToLower()))
        {
            OnPurchaseSuccess(m_reverseLookup[args.purchasedProduct.definition.storeSpecificId.ToLower()], EventArgs.Empty);
        }
        else if (OnPurchaseSuccess != null)
        {
            OnPurchaseSuccess("pro", EventArgs.Empty);
        }

        IAPReceipt iapReceipt = new IAPReceipt(args.purchasedProduct);
        // The result of registering the receipt comes back through RecieptRegistered.
        iapReceipt.Register(RecieptRegistered);

        // Complete is returned without waiting for receipt registration, so Unity IAP treats the
        // transaction as finished.
        return PurchaseProcessingResult.Complete;
    }

    void RecieptRegistered(SyncObject appObj, bool failed)
    {
        if(failed)
        {
            // Failure raises OnPurchaseFail with an empty sender and tells the user to retry.
            OnPurchaseFail(string.Empty, EventArgs.Empty);
            Toolbar.Instance.ShowMessage("There was an error processing your purchase. Please try again (you will never be charged twice).");
        }
        else
        {
            IAPReceipt iapReceipt = appObj as IAPReceipt;
            Debug.LogError("Purchased " + iapReceipt.SKU);
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        OnPurchaseFail(product.definition.id, EventArgs.Empty);
    }

    public void RestorePurchases()
    {
        m_restoring = true;
        if (!IsInitialized())
        {
            m_restoring = false;
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring only happens on iPhone and macOS; on other platforms no restore event is
        // raised.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            
            OnRestoreStart(this, EventArgs.Empty);
            // Retrieve the Apple-specific Purchasing subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            if (apple != null)
            {
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    if (result)
                    {
                        Debug.Log("Restore complete");
                        OnRestoreComplete(true, EventArgs.Empty);
                    }
                });
            }
        }
    }

    public string GetTitle(string sku)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return string.Empty;
        }
        // An sku not in the map throws KeyNotFoundException here; GetLocalizedPrice and
        // HasPurchased check for it first.
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if (product != null)
        {
            return product.metadata.localizedTitle;
        }
        return string.Empty;
    }

    public string GetDescription(string sku)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return string.Empty;
        }
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if (product != null)
        {
            return product.metadata.localizedDescription;
        }
        return string.Empty;
    }

    public string GetLocalizedPrice(string sku)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return string.Empty;
        }

        if (!m_skuLookup.ContainsKey(sku))
        {
            Debug.LogError(sku + " not found in the sku lookup system!!");
            // Returns "$" for an unknown sku, but an empty string when the store has no such
            // product.
            return "$";
        }
        
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if (product != null)
        {
            return product.metadata.localizedPriceString;
        }
        return string.Empty;
    }

    public float GetPriceValue(string sku)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return 0f;
        }
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if (product != null)
        {
            // The store reports the price as a decimal, so it is narrowed to float.
            return (float)product.metadata.localizedPrice;
        }
        return 0f;
    }

    public bool HasPurchased(string sku)
    {
        if(!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return false;
        }
        if(!m_skuLookup.ContainsKey(sku))
        {
            Debug.LogError("SKU " + sku + " IS NOT VALID!");
            return false;
        }
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if(product != null)
        {
            // hasReceipt is what counts as purchased here.
            return product.hasReceipt;
        }
        return false;
    }

    public bool IsConsumable(string sku)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Store not initialized!");
            return false;
        }
        Product product = m_StoreController.products.WithID(m_skuLookup[sku]);
        if (product != null)
        {
            // Only Consumable counts; NonConsumable and Subscription return false.
            return product.definition.type == ProductType.Consumable;
        }
        return false;
    }
}
