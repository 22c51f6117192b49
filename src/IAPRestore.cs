/*
 * Records a restored purchase as a private SyncObject with order ID, transaction ID, app ID and
 * SKU stored as named entries defaulting to empty strings; the constructor sets privacy and the
 * app ID.
 */
using UnityEngine;

public class IAPRestore : SyncObject
{
    public IAPRestore()
    {
        PublicRead = false;
        PublicWrite = false;
        App = UIManager.AppID;
    }

    // Details
    public string OrderID
    {
        get { return (string)Get("OrderID", string.Empty); }
        set { Set("OrderID", value); }
    }
    public string TransactionID
    {
        get { return (string)Get("TransactionID", string.Empty); }
        set { Set("TransactionID", value); }
    }

    public string App
    {
        get { return (string)Get("App", string.Empty); }
        set { Set("App", value); }
    }

    public string SKU
    {
        get { return (string)Get("SKU", string.Empty); }
        set { Set("SKU", value); }
    }
}
