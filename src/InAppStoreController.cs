/// <summary>
/// The store's actions and messages that do not belong to one buy button.
/// </summary>
public class InAppStoreController : Singleton<InAppStoreController>
{
    public void
    RestorePurchases()
    {
        InAppStore.Instance.RestorePurchases();
    }

    public void
    DisplayNoInternetMessage()
    {
        StoreCallbacks.InternetNotReachable();
    }

    public void
    DisplayPurchasesRestrictedMessage()
    {
        StoreCallbacks.PurchaseRestricted();
    }
}
