// Stand-in for the ad network helper (Chartboost interstitials): no ad is ever available.
using System;
using UnityEngine;

public static class AdvertisementHelper
{
    public static event Action OnAdFailure;
    public static event Action OnAdSuccess;

    /// <summary>Set by the game: whether the free play loop is done (ads wait for it).</summary>
    public static Func<bool> IsFreeLoopCompleted;

    /// <summary>Asks for an interstitial at the location; none is available, so OnAdFailure is raised.</summary>
    public static void
    ShowInterstitial(string location, float delay, string customData = "")
    {
        Debug.Log("AdvertisementHelper: no interstitial available for " + location);
        if (OnAdFailure != null) OnAdFailure();
    }
}
