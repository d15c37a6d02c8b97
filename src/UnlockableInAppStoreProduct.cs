using System.Collections.Generic;

/// <summary>
/// A product that, once owned, also unlocks the products it lists (UNLOCK_ALL lists every pack).
/// </summary>
public class UnlockableInAppStoreProduct : InAppStoreProduct
{
    public UnlockableInAppStoreProduct(string productName, List<string> productNamesToUnlock)
        : base(productName)
    {
        ProductNamesToUnlock = productNamesToUnlock;
    }

    public List<string> ProductNamesToUnlock { get; private set; }

    /// <summary>
    /// Owned, or unlocked by an owned product; kept by InAppStore.
    /// </summary>
    public bool IsUnlocked { get; set; }
}
