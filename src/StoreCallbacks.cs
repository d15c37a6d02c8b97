using System;

/// <summary>
/// What the store shows the player when it cannot go on by itself.
/// </summary>
public static class StoreCallbacks
{
    public static void
    InternetNotReachable()
    {
        GenericFunctions.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString("NoInternet_PopUp"));
    }

    public static void
    PurchaseRestricted()
    {
        GenericFunctions.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString("PurchaseRestricted_PopUp"));
    }

    /// <summary>
    /// The parental age gate; onGatePassed runs only when the adult passes it.
    /// </summary>
    public static void
    TriggerAgeGate(Action onGatePassed)
    {
        GenericFunctions.ShowAgeGate(onGatePassed, "STORE");
    }
}
