// Stand-in for Plugin.InAppBilling's data types (not served here): products, purchases, their enums and the purchase exception.
namespace Plugin.InAppBilling
{
    /// <summary>
    /// Data holders and enums for products and purchases; the exception's message falls back to the
    /// error's name.
    /// </summary>
    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        public string LocalizedPrice { get; set; }

        public string Description { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public string TransactionIdentifier { get; set; }

        public PurchaseState State { get; set; }
    }

    public enum ItemType
    {
        InAppPurchase,
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
        Failed,
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null)
            : base(message ?? error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
