/*
 * Stores a purchase record as a private SyncObject whose properties read and write named entries
 * through Get and Set, each with a default when the entry is missing. The parameterless
 * constructor fills the app ID, platform name, sandbox flag and version. The Product constructor
 * also copies price, currency, store-specific ID, receipt and transaction ID from a Unity IAP
 * product. NotifyRegistrationComplete logs before passing the result on to the base class.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPReceipt : SyncObject
{
    public IAPReceipt()
    {
        PublicRead = false;
        PublicWrite = false;
        // Assigning each property to itself stores its current value, or the getter's default,
        // under its key.
        SKU = SKU;
        Reciept = Reciept;
        TransactionID = TransactionID;
        Cost = Cost;
        App = UIManager.AppID;
        Platform = Application.platform.ToString();
        // True in development builds, so receipts from test builds are marked as sandbox.
        Sandbox = Debug.isDebugBuild;
        AppVersion = UIManager.Version;
    }

    public IAPReceipt(Product product)
    {
        PublicRead = false;
        PublicWrite = false;
        // The decimal localized price is narrowed to float for storage.
        Cost = (float)product.metadata.localizedPrice;
        App = UIManager.AppID;
        // This constructor records the device model, whereas the parameterless one records the
        // platform name.
        Platform = SystemInfo.deviceModel;
        Sandbox = Debug.isDebugBuild;
        AppVersion = UIManager.Version;
        CurrencyCode = product.metadata.isoCurrencyCode;
        SKU = product.definition.storeSpecificId;
        Reciept = product.receipt;
        TransactionID = product.transactionID;
    }

    public string App
    {
        get { return (string)Get("App", string.Empty); }
        set { Set("App", value); }
    }
    public string AppVersion
    {
        // Unlike the other entries, a missing version falls back to the current app version
        // instead of an empty string.
        get { return (string)Get("AppVersion", UIManager.Version); }
        set { Set("AppVersion", value); }
    }
    public string SKU
    {
        get { return (string)Get("SKU", string.Empty); }
        set { Set("SKU", value); }
    }
    public string Reciept
    {
        get { return (string)Get("Reciept", string.Empty); }
        set { Set("Reciept", value); }
    }
    public string TransactionID
    {
        get { return (string)Get("TransactionID", string.Empty); }
        set { Set("TransactionID", value); }
    }
    public string Platform
    {
        get { return (string)Get("Platform", string.Empty); }
        set { Set("Platform", value); }
    }
    public float Cost
    {
        get { return (float)Get("Cost", 0.0f); }
        set { Set("Cost", value); }
    }
    public string CurrencyCode
    {
        get { return (string)Get("CurrencyCode", string.Empty); }
        set { Set("CurrencyCode", value); }
    }
    public string TransactionType
    {
        get { return (string)Get("TransactionType", string.Empty); }
        set { Set("TransactionType", value); }
    }
    public string DeviceID
    {
        get { return (string)Get("DeviceID", string.Empty); }
        set { Set("DeviceID", value); }
    }
    public bool Sandbox
    {
        get { return (bool)Get("Sandbox", false); }
        set { Set("Sandbox", value); }
    }

    public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
    {
        Debug.LogError("IAP: Registration Complete");
        base.NotifyRegistrationComplete(obj, failed);
    }
}
