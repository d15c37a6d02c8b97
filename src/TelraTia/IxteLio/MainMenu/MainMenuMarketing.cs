/*
 * Tries one launch interstitial when the main menu opens right after an intro-type view. Swrve
 * goes first if the unlock-all product is not owned and some seasonal pack is still unpurchased;
 * otherwise Chartboost goes first. Ad success and failure callbacks, registered while the view is
 * loaded, walk the fallback: a failure, or a success while no Swrve message shows, moves on to
 * Chartboost. The callbacks are dropped once an ad has shown or both networks have been tried, and
 * each network is tried at most once per component.
 */
using TelraTia.PackDefinitionModule;

namespace TelraTia.IxteLio.MainMenu
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public  class MainMenuMarketing : ViewComponent
	{
		/// <summary>
		/// View keys that count as launch origins; the view active before the main menu must be one
		/// of them for a launch interstitial to show.
		/// </summary>
		private static readonly List<string> INTRO_VIDEO_VIEWS = new List<string>
		{
			string.Empty,
			"CHARTBOOST_INTRO_VIDEO",
			"FIRST_INSTALL",
			"INTRO",
			"INTRO_BUILDER_SHOW_CASE",
			"NATIVE_MOVIE_PLAYER",
			"SPLASH"
		};

		[SerializeField, ReadOnly]
		private bool m_HasShownLaunchInterstitial;
		[SerializeField, ReadOnly]
		private bool m_HasAttemptedToShowChartboostInterstitial;
		[SerializeField, ReadOnly]
		private bool m_HasAttemptedToShowSwrveInterstitial;

		private bool m_HasTriedChartboost;
		private bool m_HasTriedSwrve;

		public override void OnViewClosed()
		{
			base.OnViewClosed();

			UnregisterDelegates();
		}

		public override void OnViewLoaded(Dictionary<string, object> parameters)
		{
			base.OnViewLoaded(parameters);

			// Unregister and re-register delegates.
			// This handles situations where a Swrve interstitial is playing and the user is backing out of this view.
			// In case that happens, we'll need to re-register delegates when we come back to this view.
			UnregisterDelegates();
			RegisterDelegates();
		}

		public void TryShowInterstitial()
		{
			// When Swrve cannot show, the flag becomes true, marking Swrve as done and sending the
			// attempt straight to Chartboost; otherwise it stays false so
			// TryShowSwrveLaunchInterstitial goes ahead.
			m_HasTriedSwrve = !CanShowSwrve();

			// If we can't show Swrve, try to show Chartboost
			if (m_HasTriedSwrve)
			{
				TryShowChartboostLaunchInterstitial();
			}
			else
			{
				TryShowSwrveLaunchInterstitial();
			}
		}

		protected bool CanShowSwrve()
		{
			bool canPurchaseAdditionalPacks = false;

			// do we have any premium packs unpurchased?
			List<UnlockableInAppStoreProduct> allAlreadyPurchasedProducts = InAppStore.Instance.GetAllPurchasedProducts();

			foreach (UnlockableInAppStoreProduct product in allAlreadyPurchasedProducts)
			{
				// Owning UNLOCK_ALL rules Swrve out whatever packs exist.
				if (product.ProductName == "UNLOCK_ALL")
				{
					return false;
				}
			}

			// if we have, do we have at least one of the seasonal packs unpurchased?
			foreach (Pack pack in Singleton<PackDefinition>.Instance.Packs)
			{
				bool isPackAlreadyPurchased = false;

				foreach (UnlockableInAppStoreProduct allPurchasedProduct in allAlreadyPurchasedProducts)
				{
					if (allPurchasedProduct.ProductName == pack.Name)
					{
						isPackAlreadyPurchased = true;
					}
				}

				// One unpurchased seasonal pack is enough; packs are matched to purchased products
				// by name.
				if (!isPackAlreadyPurchased && GenericFunctions.IsSeasonalPack(pack.Name))
				{
					canPurchaseAdditionalPacks = true;
				}
			}

			return canPurchaseAdditionalPacks;
		}

		private void RegisterDelegates()
		{
			AdvertisementHelper.OnAdFailure          += OnShowInterstitialFailed;
			AdvertisementHelper.OnAdSuccess          += OnShowInterstitialSucceeded;
		}

		private void UnregisterDelegates()
		{
			AdvertisementHelper.OnAdFailure          -= OnShowInterstitialFailed;
			AdvertisementHelper.OnAdSuccess          -= OnShowInterstitialSucceeded;
		}

		private static bool IsViewLoadedFromLaunch()
		{
			bool viewLaunchedFromIntro = false;

			// Without a FlowManager instance the view is not treated as launched from an intro.
			if (!FlowManager.IsInstanceNull)
			{
				viewLaunchedFromIntro = INTRO_VIDEO_VIEWS.Contains(FlowManager.Instance.LastActiveViewKey);
			}

			return viewLaunchedFromIntro;
		}

		private bool ShouldShowLaunchInterstitial()
		{
			// Both must hold: nothing shown yet by this component and the previous view is a
			// launch origin.
			bool shouldShowInterstitial = true;

			shouldShowInterstitial &= !m_HasShownLaunchInterstitial;
			shouldShowInterstitial &= IsViewLoadedFromLaunch();

			return shouldShowInterstitial;
		}

		private void OnShowInterstitialSucceeded()
		{
			// Try to show Chartboost, in case we couldn't show Swrve before
			if (m_HasTriedSwrve && !m_HasTriedChartboost && !IsSwrveMessageShowing())
			{
				// Goes through the failure path so Chartboost gets its single attempt, after which
				// both flags are set and the callbacks are dropped.
				OnShowInterstitialFailed();
			}
			else
			{
				m_HasShownLaunchInterstitial = true;
				UnregisterDelegates();
			}
		}

		private void OnShowInterstitialFailed()
		{
			// Chartboost is attempted at most once, so a repeated failure only reaches the
			// unregister check.
			TryShowChartboostLaunchInterstitial();

			if (m_HasTriedChartboost && m_HasTriedSwrve)
			{
				// Unregister the advertisement callbacks
				UnregisterDelegates();
			}
		}

		private void TryShowLaunchInterstitial(string location)
		{
			if (ShouldShowLaunchInterstitial())
			{
				Marketing.ShowInterstitial(location);
			}
		}

		private void TryShowChartboostLaunchInterstitial()
		{
			if (!m_HasTriedChartboost)
			{
				// Marked tried even when ShouldShowLaunchInterstitial then blocks the call, so it
				// is not attempted again later.
				m_HasTriedChartboost = true;
				TryShowLaunchInterstitial(Marketing.InterstitialLocations.Chartboost.LAUNCH);
			}
		}

		private void TryShowSwrveLaunchInterstitial()
		{
			if (!m_HasTriedSwrve)
			{
				m_HasTriedSwrve = true;

				TryShowLaunchInterstitial("SwrveTrigger.MainMenu.Launch");
			}
		}

		private static bool IsSwrveMessageShowing()
		{
			bool isMessageDisplaying = false;

			if (!SwrveComponent.IsInstanceNull && SwrveComponent.Instance.SDK != null)
			{
				isMessageDisplaying = SwrveComponent.Instance.SDK.IsMessageDisplaying();
			}

			return isMessageDisplaying;
		}
	}

	public static class MainMenuPromotions
	{
		private const string SEASONAL_PACK_ID_CONFIG_KEY = "SeasonalPackID";

		public static bool IsSeasonalPack(string packID)
		{
			return GenericFunctions.IsSeasonalPack(packID);
		}

		private static string GetSeasonalPackID()
		{
			// Returns null when no ConfigurationManager exists; otherwise the configured value is
			// read with null as the default.
			string seasonalPackID = null;

			if (!ConfigurationManager.IsInstanceNull)
			{
				seasonalPackID = ConfigurationManager.Instance.GetStringValue(SEASONAL_PACK_ID_CONFIG_KEY, seasonalPackID);
			}

			return seasonalPackID;
		}
	}
}
