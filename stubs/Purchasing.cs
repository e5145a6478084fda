// Stand-in for Unity IAP and the app store's billing: it answers unpaid, declining every purchase.
// Only a test's own call (BillingStandIn.PayNextPurchase) makes the next purchase go through.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, PaymentDeclined, ProductUnavailable, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class Product
    {
        public ProductDefinition definition;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new BillingStandIn(listener, builder.products);
            // Initialization succeeds at once, inside this call, unlike Unity IAP, which answers
            // later and can call OnInitializeFailed.
            listener.OnInitialized(store, store);
        }
    }

    public class BillingStandIn : IStoreController, IExtensionProvider
    {
        static bool payNext;
        readonly IStoreListener listener;
        readonly List<ProductDefinition> products;

        internal BillingStandIn(IStoreListener listener, List<ProductDefinition> products) { this.listener = listener; this.products = products; }

        /// <summary>For tests only: the next purchase is paid.</summary>
        public static void PayNextPurchase() => payNext = true;

        /// <summary>
        /// The answer comes inside this call, whereas the real store answers the listener later.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            var definition = products.Find(p => p.id == productId);
            var product = new Product { definition = definition ?? new ProductDefinition { id = productId } };
            bool paid = payNext && definition != null;
            payNext = false;
            if (paid) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            else listener.OnPurchaseFailed(product, definition == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
        }
    }
}
