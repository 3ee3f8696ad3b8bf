// Stands in for Unity IAP, a billing service, like the editor's fake store: no store, no money. Initialize
// answers OnInitialized on a later frame with the builder's products, each priced 0.01 (USD) and available.
// FetchAdditionalProducts adds its products and answers success. InitiatePurchase answers unpaid
// (OnPurchaseFailed, PaymentDeclined) unless a test has set the stand-in-only switch
// UnityPurchasing.ApprovePurchases, reset to false on FrameLoop.Resetting; then ProcessPurchase is called
// at once with a fake receipt and a new transaction id.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IExtensionProvider { }

    public class ProductDefinition
    {
        public string id { get; }
        /// <summary>
        /// The type argument is dropped, while Unity IAP's ProductDefinition keeps it in its type
        /// property.
        /// </summary>
        public ProductDefinition(string id, ProductType type) { this.id = id; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice => 0.01m;
        public string isoCurrencyCode => "USD";
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public override string ToString() => definition.id;
    }

    public class ProductCollection
    {
        internal readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        /// <summary>The product of that id, or null.</summary>
        public Product WithID(string id) => id != null && byId.TryGetValue(id, out var p) ? p : null;

        internal void Add(ProductDefinition definition)
        {
            if (!byId.ContainsKey(definition.id))
                byId[definition.id] = new Product(definition);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored, while in Unity IAP the purchasing module decides which store
        /// the builder is set up for.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Stand-in only: a test's own call sets it to make purchases pay; false again on FrameLoop.Resetting.</summary>
        public static bool ApprovePurchases;

        static UnityPurchasing() { FrameLoop.Resetting += () => ApprovePurchases = false; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new FakeStore(listener);
            builder.products.ForEach(store.products.Add);
            FrameLoop.Post(() => listener.OnInitialized(store, store));
        }

        class FakeStore : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public FakeStore(IStoreListener listener) { this.listener = listener; }

            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product)
            {
                if (!ApprovePurchases)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = $"{{\"Store\":\"fake\",\"TransactionID\":\"{product.transactionID}\",\"Payload\":\"\"}}";
                // The returned result is ignored, so Pending changes nothing here, while in Unity
                // IAP a pending purchase stays open until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback,
                Action<InitializationFailureReason> failCallback)
            {
                foreach (var d in definitions)
                    products.Add(d);
                // failCallback is never called here, while Unity IAP calls it when the store
                // cannot fetch the products.
                successCallback();
            }
        }
    }
}
