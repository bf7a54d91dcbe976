// Stand-in for Plugin.InAppBilling (not served here): written from the app's callers. The store
// answers unpaid: no owned purchases, a purchase ends as cancelled by the user, and only a test's
// own call (CrossInAppBilling.RecordPurchaseForTest) records a purchase. Product info lists each
// product asked for: as the store's catalogue, catalogue.json (shipped beside this file, embedded),
// has it (name, description, price), else with no price ("—").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased }

    public enum PurchaseError { AppStoreUnavailable, BillingUnavailable, PaymentInvalid, PaymentNotAllowed, UserCancelled }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        internal ItemType ItemType { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) => PurchaseError = error;
        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        static readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new Store();

        /// <summary>Test-only: records an owned purchase of the product.</summary>
        public static InAppBillingPurchase RecordPurchaseForTest(string productId, ItemType itemType = ItemType.InAppPurchase)
        {
            var p = new InAppBillingPurchase { Id = Guid.NewGuid().ToString("N"), ProductId = productId, PurchaseToken = Guid.NewGuid().ToString("N"), State = PurchaseState.Purchased, ItemType = itemType };
            lock (owned) owned.Add(p);
            return p;
        }

        /// <summary>Test-only: forgets every recorded purchase.</summary>
        public static void ClearPurchasesForTest() { lock (owned) owned.Clear(); }

        static InAppBillingPurchase[] Owned(Func<InAppBillingPurchase, bool> where) { lock (owned) return owned.Where(where).ToArray(); }

        class Store : IInAppBilling
        {
            /// <summary>The store's products by id: catalogue.json.</summary>
            static readonly Dictionary<string, InAppBillingProduct> catalogue = ReadCatalogue();

            static Dictionary<string, InAppBillingProduct> ReadCatalogue()
            {
                using (var reader = new StreamReader(typeof(Store).Assembly.GetManifestResourceStream("Plugin.InAppBilling.catalogue.json")))
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<InAppBillingProduct>>(reader.ReadToEnd()).ToDictionary(p => p.ProductId);
            }

            /// <summary>
            /// Connecting always succeeds here, while the plugin can return false when the store
            /// service can't be reached.
            /// </summary>
            public Task<bool> ConnectAsync() => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult<IEnumerable<InAppBillingProduct>>((productIds ?? new string[0])
                    .Select(id => catalogue.TryGetValue(id, out var p) ? p : new InAppBillingProduct { ProductId = id, Name = id, Description = id, LocalizedPrice = "—" }).ToList());

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned(p => p.ItemType == itemType));

            /// <summary>
            /// No store purchase screen opens and payload is ignored: a purchase already recorded
            /// for this product and type is handed back again, while the plugin runs the store's
            /// purchase flow.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
            {
                var p = Owned(x => x.ProductId == productId && x.ItemType == itemType).FirstOrDefault();
                if (p == null) throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
                return Task.FromResult(p);
            }

            /// <summary>
            /// Nothing is acknowledged with a store here: the result only tells whether a recorded
            /// purchase carries this token.
            /// </summary>
            public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) =>
                Task.FromResult(Owned(p => p.PurchaseToken == purchaseToken).Length > 0);
        }
    }
}
