using System;
using AppStore;

namespace TelraTia.InAppStoreModule.Apple
{
    /// <summary>
    /// A purchase the player started from the App Store's own page. It waits until the game enables
    /// promoted purchases, then goes through InAppStore like any other purchase.
    /// </summary>
    public static class PromotedIAP
    {
        private static bool s_IsEnabled = false;

        public static bool
        HasPendingPromotedIAP()
        {
            return AppStoreStandIn.HasPendingPromotedPurchase;
        }

        public static void
        SetEnabled(bool isEnabled)
        {
            s_IsEnabled = isEnabled;
        }

        /// <summary>
        /// Buys the pending product, then calls onCompleted. The store answers at once here, so a
        /// null callback (dropping an earlier one) has nothing to drop.
        /// </summary>
        public static void
        ProcessPending(Action onCompleted)
        {
            if (onCompleted != null && s_IsEnabled && HasPendingPromotedIAP())
            {
                InAppStore.Instance.BuyProduct(AppStoreStandIn.TakePendingPromotedPurchase());
                onCompleted();
            }
        }
    }
}
