// Stand-in for UnityEngine.Purchasing (Unity IAP): the product and the reasons a purchase fails.
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
    }

    public class Product
    {
        public Product(string id, ProductMetadata metadata) { this.id = id; this.metadata = metadata; }

        public string id { get; }
        public ProductMetadata metadata { get; }
        // A store receipt: only a purchase that succeeded gives one.
        public bool hasReceipt { get; internal set; }
    }
}
