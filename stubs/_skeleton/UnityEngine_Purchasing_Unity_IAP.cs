// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine.Purchasing.Extension
{

public interface IPurchasingModule
{
}
}
namespace UnityEngine.Purchasing
{

public interface IStoreListener
{
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    void OnPurchaseFailed(Product i, PurchaseFailureReason p);
}
public interface IStoreController
{
    ProductCollection products { get; }
    void InitiatePurchase(Product product);
}
public interface IStoreExtension
{
}
public interface IExtensionProvider
{
    T GetExtension<T>() where T : IStoreExtension;
}
public interface IAppleExtensions : global::UnityEngine.Purchasing.IStoreExtension
{
    void RestoreTransactions(Action<bool> callback);
}
public class ProductCollection
{
    public Product WithID(string id) => throw null;
}
public class Product
{
    public ProductDefinition definition { get; set; }
    public ProductMetadata metadata { get; set; }
    public bool availableToPurchase { get; set; }
    public bool hasReceipt { get; set; }
    public string receipt { get; set; }
    public string transactionID { get; set; }
}
public class ProductDefinition
{
    public string id { get; set; }
    public string storeSpecificId { get; set; }
    public ProductType type { get; set; }
}
public class ProductMetadata
{
    public string localizedPriceString { get; set; }
    public string localizedTitle { get; set; }
    public string localizedDescription { get; set; }
    public string isoCurrencyCode { get; set; }
    public decimal localizedPrice { get; set; }
}
public class PurchaseEventArgs
{
    public Product purchasedProduct { get; set; }
}
public class IDs
{
}
public class StandardPurchasingModule : global::UnityEngine.Purchasing.Extension.IPurchasingModule
{
    public static StandardPurchasingModule Instance() => throw null;
}
public class ConfigurationBuilder
{
    public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => throw null;
    public HashSet<ProductDefinition> products { get; set; }
    public ConfigurationBuilder AddProduct(string id, ProductType type) => throw null;
}
public abstract class UnityPurchasing
{
    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { }
}
public enum PurchaseProcessingResult
{
    Complete = 0,
}
public enum PurchaseFailureReason
{
}
public enum InitializationFailureReason
{
}
public enum ProductType
{
    Consumable = 0,
    NonConsumable = 1,
}
}
