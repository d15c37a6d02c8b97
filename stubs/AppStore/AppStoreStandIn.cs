// Stand-in for the platform app store (billing): the product catalogue with prices, the player's
// receipt, purchase and restore. No payment can happen here: every purchase is answered cancelled
// (unpaid) unless a test's own call made the product owned or approved its next purchase.
using System;
using System.Collections.Generic;

namespace AppStore
{
    public enum PurchaseResult
    {
        Paid,
        Cancelled,
        Failed
    }

    public static class AppStoreStandIn
    {
        /// <summary>
        /// Product ids and prices as the store lists them.
        /// </summary>
        private static readonly Dictionary<string, double> CATALOGUE = new Dictionary<string, double>
        {
            { "MINI_PACK_1", 0.99 }, { "MINI_PACK_2", 0.99 }, { "MINI_PACK_3", 0.99 }, { "MINI_PACK_4", 0.99 },
            { "AQUA_PARK", 2.99 }, { "SPOOKY_FOREST", 2.99 }, { "CITY_BLOCK", 2.99 },
            { "JURASSIC_COVE", 2.99 }, { "WINTER_WONDERLAND", 2.99 }, { "UNLOCK_ALL", 9.99 }
        };

        private static Dictionary<string, double> s_Prices = new Dictionary<string, double>(CATALOGUE);
        private static readonly HashSet<string> s_Owned = new HashSet<string>();
        private static readonly HashSet<string> s_Approved = new HashSet<string>();
        private static string s_PendingPromoted;

        /// <summary>
        /// Purchases turned off on the device (parental controls).
        /// </summary>
        public static bool ArePurchasesRestricted { get; set; }

        public static bool HasPendingPromotedPurchase { get { return s_PendingPromoted != null; } }

        /// <summary>
        /// Test hook: the player already owns the product (it is on the receipt and restores).
        /// </summary>
        public static void
        SetOwned(string productId)
        {
            s_Owned.Add(productId);
        }

        /// <summary>
        /// Test hook: the next purchase of the product is paid.
        /// </summary>
        public static void
        SimulatePurchaseApproved(string productId)
        {
            s_Approved.Add(productId);
        }

        /// <summary>
        /// The store lists the product at this price from now on (0: a free pack): the start's --price, or a test.
        /// </summary>
        public static void
        SetPrice(string productId, double price)
        {
            s_Prices[productId] = price;
        }

        /// <summary>
        /// Test hook: the player started buying the product from the store's own page.
        /// </summary>
        public static void
        SetPendingPromotedPurchase(string productId)
        {
            s_PendingPromoted = productId;
        }

        public static void
        Reset()
        {
            s_Owned.Clear();
            s_Approved.Clear();
            s_PendingPromoted = null;
            ArePurchasesRestricted = false;
            s_Prices = new Dictionary<string, double>(CATALOGUE);
        }

        public static bool
        TryGetPrice(string productId, out double price)
        {
            return s_Prices.TryGetValue(productId, out price);
        }

        /// <summary>
        /// The products on the player's receipt.
        /// </summary>
        public static List<string>
        GetOwnedProducts()
        {
            return new List<string>(s_Owned);
        }

        /// <summary>
        /// Answers at once: paid when owned or approved, failed for an unknown product or while
        /// restricted, otherwise cancelled.
        /// </summary>
        public static void
        Purchase(string productId, Action<string, PurchaseResult> onResult)
        {
            PurchaseResult result = PurchaseResult.Cancelled;
            if (productId == null || !CATALOGUE.ContainsKey(productId) || ArePurchasesRestricted)
            {
                result = PurchaseResult.Failed;
            }
            else if (s_Approved.Remove(productId) || s_Owned.Contains(productId))
            {
                s_Owned.Add(productId);
                result = PurchaseResult.Paid;
            }
            onResult(productId, result);
        }

        /// <summary>
        /// Hands out the promoted purchase once, or null.
        /// </summary>
        public static string
        TakePendingPromotedPurchase()
        {
            string productId = s_PendingPromoted;
            s_PendingPromoted = null;
            return productId;
        }
    }
}
