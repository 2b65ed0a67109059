// Stand-in for Plugin.InAppBilling (CrossInAppBilling, IInAppBilling; not served here): a store that lists products and answers unpaid.
namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new InAppBillingStandIn();
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null);

        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    /// <summary>
    /// The store behind CrossInAppBilling.Current. Every product is listed with a plain price
    /// ("$9.99" for an all-levels product, "$2.99" for a single level). A purchase does not go
    /// through: PurchaseAsync prints the product asked for ("[billing] purchase ...: not paid") and
    /// answers null, which the app treats as a cancelled purchase.
    /// Restore (GetPurchasesAsync) finds only purchases that went through.
    /// The one way to make a purchase go through is a test's own call to CompleteNextPurchase.
    /// </summary>
    public sealed class InAppBillingStandIn : IInAppBilling
    {
        static readonly object sync = new object();
        static readonly List<string> approved = new List<string>();
        static readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        internal InAppBillingStandIn()
        {
        }

        /// <summary>For tests only: the next purchase of productId goes through (once).</summary>
        public static void CompleteNextPurchase(string productId)
        {
            lock (sync)
            {
                approved.Add(productId);
            }
        }

        /// <summary>For tests only: forget approvals and purchases made so far.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                approved.Clear();
                owned.Clear();
            }
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var products = productIds
                .Where(id => !string.IsNullOrEmpty(id))
                .Select(id => new InAppBillingProduct
                {
                    ProductId = id,
                    LocalizedPrice = id.Contains("all") ? "$9.99" : "$2.99",
                    Description = id.Contains("all") ? "All levels" : "One level",
                })
                .ToList();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(products);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
        {
            lock (sync)
            {
                Console.Out.WriteLine($"[billing] purchase {productId}: {(approved.Contains(productId) ? "paid" : "not paid")}");
                if (!approved.Remove(productId))
                {
                    return Task.FromResult<InAppBillingPurchase>(null);
                }

                var purchase = new InAppBillingPurchase
                {
                    ProductId = productId,
                    State = PurchaseState.Purchased,
                    TransactionIdentifier = Guid.NewGuid().ToString("N"),
                };
                owned.Add(purchase);
                return Task.FromResult(purchase);
            }
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            lock (sync)
            {
                var result = transactionIdentifier
                    .Select(id => (id, owned.Any(p => p.TransactionIdentifier == id)))
                    .ToList();
                return Task.FromResult<IEnumerable<(string Id, bool Success)>>(result);
            }
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (sync)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.ToList());
            }
        }
    }
}
