// Stand-in for Unity Purchasing (UnityEngine.Purchasing): the listener and controller interfaces and the product
// types the game's store handler uses. No store is here and nothing in this stand-in initialises one, so a
// listener never receives a controller (as on a device where purchasing is unavailable).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public string receipt { get; set; }
        public string transactionID { get; set; }
        public override string ToString() => definition?.id;
    }

    public class ProductCollection
    {
        readonly List<Product> products;
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
    }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }
}
