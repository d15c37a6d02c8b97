/*
 * Central marketing hooks, kept on a singleton component. Interstitials are shown only when
 * save-state flags allow. A "more apps" button is shown after a location-dependent delay. The
 * first-loop check is wired into the ad helpers as a delegate. The delay uses a static pause-aware
 * timer driven by this component's Update. When it fires, the button is shown only if the current
 * flow view still matches the requested location. If the internet is unreachable, the button is
 * hidden and a reachability callback is registered to retry. Hiding always unregisters that
 * callback. A separate deep-link handler opens the store on a given pack through the flow manager.
 */
using TelraTia.IxteLio.DeepLinks;
using TelraTia.Utilities.DeepLinks;
using UnityEngine;

#pragma warning disable SA1401 // Field should be private
#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // File name should match first type name
namespace TelraTia.IxteLio
{
    public class Marketing : SingletonComponent<Marketing>
    {
        private const string DEFAULT_MORE_APPS_PREFAB_PATH = "Prefabs/MoreApps/MainMenu_MoreAppsAnchor";

        private const string CUSTOM_MORE_APPS_OVERLAY_SCREEN_PATH = "Prefabs/MoreApps/MoreAppsOverlayScreen";

        /// <summary>
        /// Static, so it is shared by every call site. It only advances while a Marketing instance
        /// is running Update.
        /// </summary>
        private static Timer m_ShowMoreAppsTimer = new Timer(0);

        /// <summary>
        /// Location and prefab path of the latest request, read later by the delayed and
        /// reachability-driven show.
        /// </summary>
        private static string m_MoreAppsLocation;

        private static string m_MoreAppsPath;

        public static class InterstitialLocations
        {
            public static class Chartboost
            {
                public const string ACTIVITY_GEAR = "ActivityGear";
                public const string ACTIVITY_MODE = "ActivityMode";
                public const string ACTIVITY_TAB = "ActivityTab";

                public static readonly string LAUNCH = "Launch";
                public static readonly string MAIN_MENU_FROM_GAME_SCENE = "HomeButton";
            }

            public static class Swrve
            {
                public const string LAUNCH = "SwrveTrigger.MainMenu.Launch";
            }
        }

        /// <summary>
        /// Reading gives false when no SaveManager instance exists. Writing needs one.
        /// </summary>
        public static bool IsFirstLoopCompleted
        {
            get { return GetIsFirstLoopCompleted(); }
            set { SetIsFirstLoopCompleted(value); }
        }

        protected override void Awake()
        {
            base.Awake();

            // Binds an instance method to the static timer, so the callback uses whichever
            // component ran Awake last.
            m_ShowMoreAppsTimer.m_OnDone = ShowMoreAppsButtonAfterDelay;
            m_ShowMoreAppsTimer.IsHandlingPauseManager = true;
        }

        private void Update()
        {
            m_ShowMoreAppsTimer.Update();
        }

        private void OnDisable()
        {
            // Hiding also unregisters any pending reachability callback, so a disabled component
            // cannot get the button shown later.
            HideMoreAppsButton(true);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Passes the getter as a delegate, so the helpers read the save state each time they
            // ask.
            InitializeAdvertisementHelper();
            InitializeChartboost();

            MoreAppsManager.Instance.SetCustomOverlayPath(CUSTOM_MORE_APPS_OVERLAY_SCREEN_PATH);
        }

        public static void HideMoreAppsButton(bool hideImmediately = false)
        {
            UnregisterInternetReachabilityCallback(ShowMoreAppsButton);

            if (!MoreAppsManager.IsInstanceNull)
            {
                if (hideImmediately)
                {
                    MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
                }
                else
                {
                    MoreAppsManager.Instance.HideMoreAppsButton();
                }
            }
        }

        public static void ShowInterstitial(string location)
        {
            // All three save flags must hold: first loop complete, not the first launch, and a
            // first reward earned.
            if (SaveManager.Instance.IsFirstLoopComplete
                && !SaveManager.Instance.IsFirstLauch
                && SaveManager.Instance.FirstRewardEarned)
            {
                AdvertisementHelper.ShowInterstitial(location, 0f, string.Empty);
            }
        }
            
        /// <summary>
        /// Calling again restarts the timer with the newest location and path. Only "MainMenu" and
        /// "Collection" can lead to the button being shown, because the delayed check accepts no
        /// other location.
        /// </summary>
        public static void ShowMoreAppsButton(string location, string moreAppsPrefabPath = DEFAULT_MORE_APPS_PREFAB_PATH)
        {
            m_MoreAppsLocation = location;
            m_MoreAppsPath = moreAppsPrefabPath;

            float showMoreAppsTimerDuration = 1f;
            if(location == "MainMenu")
            {
                showMoreAppsTimerDuration = 1.5f;
            }
            else if(location == "Collection")
            {
                showMoreAppsTimerDuration = 1f;
            }

            m_ShowMoreAppsTimer.Start(showMoreAppsTimerDuration);
        }

        public static void StopMoreAppsButton(bool hideImmediately = false)
        {
            m_ShowMoreAppsTimer.Stop();

            HideMoreAppsButton(hideImmediately);
        }

        public static bool TryShowRateThisApp()
        {
            bool wasShown = false;

            if (!SingletonComponent<RateThisAppManager>.IsInstanceNull)
            {
                wasShown = SingletonComponent<RateThisAppManager>.Instance.TriggerPopup();
            }

            return wasShown;
        }

        /// <summary>
        /// If the flow has left the requested view by the time the delay ends, nothing is shown.
        /// </summary>
        private void ShowMoreAppsButtonAfterDelay()
        {
            if (!FlowManager.IsInstanceNull)
            {
                if ((m_MoreAppsLocation == "MainMenu" && FlowManager.Instance.CurrentView is MainMenuView)
                    || (m_MoreAppsLocation == "Collection" && FlowManager.Instance.CurrentView is Collection))
                {
                    ShowMoreAppsButton(IsInternetReachable());
                }
            }
        }

        private static bool GetIsFirstLoopCompleted()
        {
            bool isComplete = false;

            if (!SaveManager.IsInstanceNull)
            {
                isComplete = SaveManager.Instance.IsFirstLoopComplete;
            }

            return isComplete;
        }

        private static void InitializeAdvertisementHelper()
        {
            AdvertisementHelper.IsFreeLoopCompleted = GetIsFirstLoopCompleted;
        }

        private static void InitializeChartboost()
        {
            CBWrapper.IsFreeLoopCompleted = GetIsFirstLoopCompleted;
        }

        private static void SetIsFirstLoopCompleted(bool isComplete)
        {
            SaveManager.Instance.IsFirstLoopComplete = isComplete;
        }

        private static bool IsInternetReachable()
        {
            bool isInternetReachable = true;

            isInternetReachable = BudgeInternetReachability.Instance.IsInternetReachable;

            return isInternetReachable;
        }

        private static void RegisterInternetReachabilityCallback(BudgeInternetReachability.OnReacheabiltyChanged onReachabilityChanged)
        {
            if (!BudgeInternetReachability.IsInstanceNull)
            {
                BudgeInternetReachability.Instance.RegisterCallback(onReachabilityChanged);
            }
        }

        /// <summary>
        /// Also used as the reachability callback. Once connectivity returns, it is called with
        /// true and shows the button for the stored location and path.
        /// </summary>
        private static void ShowMoreAppsButton(bool isInternetReachable)
        {
            if (!string.IsNullOrEmpty(m_MoreAppsLocation)
                && !string.IsNullOrEmpty(m_MoreAppsPath))
            {
                if (isInternetReachable)
                {
                    MoreAppsManager.Instance.ShowMoreAppsButton(m_MoreAppsLocation, m_MoreAppsPath);
                }
                else
                {
                    HideMoreAppsButton(true);
                    RegisterInternetReachabilityCallback(ShowMoreAppsButton);
                }
            }
        }

        private static void UnregisterInternetReachabilityCallback(BudgeInternetReachability.OnReacheabiltyChanged onReachabilityChanged)
        {
            if (!BudgeInternetReachability.IsInstanceNull)
            {
                BudgeInternetReachability.Instance.UnRegisterCallback(onReachabilityChanged);
            }
        }
    }
}

namespace TelraTia.IxteLio.DeepLinks
{
    public class MarketingDeepLinks : IDeepLinkHandler
    {
        private static class DeepLinksUris
        {
            public const string GO_TO_MAIN_MENU_PACK = "exampleapp://SELECT_MAIN_MENU_PACK";
        }

        /// <summary>
        /// The single-argument form uses the same link and defaults snapToTarget to false.
        /// </summary>
        [DeepLink(DeepLinksUris.GO_TO_MAIN_MENU_PACK)]
        private static void OpenStoreToPack(string pack)
        {
            OpenStoreToPack(pack, false);
        }

        [DeepLink(DeepLinksUris.GO_TO_MAIN_MENU_PACK)]
        private static void OpenStoreToPack(string pack, bool snapToTarget)
        {
            string action = "SELECT_PACK";

            // The flow action receives the pack under "Product" and the snap flag under
            // "SnapToTarget", and loads its scene additively.
            var tempData = new System.Collections.Generic.Dictionary<string, object>
            {
                { "Product", pack },
                { "SnapToTarget", snapToTarget }
            };

            FlowManager.Instance.TriggerAction(action, tempData, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
    }
}
#pragma warning restore SA1401 // Field should be private
#pragma warning restore SA1402 // File may only contain a single type
#pragma warning restore SA1649 // File name should match first type name
