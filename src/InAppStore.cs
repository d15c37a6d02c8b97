using System;
using System.Collections.Generic;
using AppStore;
using TelraTia.PackDefinitionModule;
using UnityEngine;

/// <summary>
/// The game's store in front of the platform store: one product per pack that is not free,
/// UNLOCK_ALL unlocking all the others. A product is owned only when the platform store says so
/// (its receipt, a paid purchase, a restore); nothing is kept on the device.
/// </summary>
public class InAppStore : SingletonComponent<InAppStore>, ISubject
{
    private const string UNLOCK_ALL = "UNLOCK_ALL";

    /// <summary>
    /// Purchases go through the parental age gate first.
    /// </summary>
    [SerializeField]
    protected bool m_UseAgeGateForPurchases = true;

    private readonly Dictionary<string, UnlockableInAppStoreProduct> m_StoreProducts = new Dictionary<string, UnlockableInAppStoreProduct>();
    private readonly HashSet<string> m_OwnedProducts = new HashSet<string>();
    private readonly List<IObserver> m_Observers = new List<IObserver>();
    private string m_PendingProductId = null;
    private bool m_IsProductInformationReady = false;

    public event Action<string> m_PurchaseSucceeded;
    public event Action<string> m_PurchaseFailed;
    public event Action<string> m_PurchaseCancelled;
    public event Action<List<string>> m_RestoreSucceeded;

    public Dictionary<string, UnlockableInAppStoreProduct> StoreProducts
    {
        get { return m_StoreProducts; }
    }

    public bool UseAgeGateForPurchases
    {
        get { return m_UseAgeGateForPurchases; }
    }

    public bool ArePurchasesPending
    {
        get { return m_PendingProductId != null; }
    }

    public bool IsProductInformationReady
    {
        get { return m_IsProductInformationReady; }
    }

    protected override void
    Initialize()
    {
        base.Initialize();

        List<string> packNames = new List<string>();
        foreach (Pack pack in PackDefinition.Instance.Packs)
        {
            if (!pack.IsFree && pack.Name != UNLOCK_ALL)
            {
                packNames.Add(pack.Name);
                m_StoreProducts.Add(pack.Name, new UnlockableInAppStoreProduct(pack.Name, new List<string>()));
            }
        }
        m_StoreProducts.Add(UNLOCK_ALL, new UnlockableInAppStoreProduct(UNLOCK_ALL, packNames));

        UpdateStore();
    }

    /// <summary>
    /// Reads the prices and the receipt from the platform store again.
    /// </summary>
    public void
    UpdateStore()
    {
        foreach (UnlockableInAppStoreProduct product in m_StoreProducts.Values)
        {
            double price;
            product.IsInitializedOnline = AppStoreStandIn.TryGetPrice(product.ProductName, out price);
            product.Price = price;
        }
        m_IsProductInformationReady = true;
        AddOwnedProducts(AppStoreStandIn.GetOwnedProducts());
    }

    public InAppStoreProduct
    GetProduct(string productName)
    {
        return GetUnlockableProduct(productName);
    }

    public UnlockableInAppStoreProduct
    GetUnlockableProduct(string productName)
    {
        UnlockableInAppStoreProduct product;
        m_StoreProducts.TryGetValue(productName ?? string.Empty, out product);
        return product;
    }

    public bool
    IsProductUnlocked(string productName)
    {
        UnlockableInAppStoreProduct product = GetUnlockableProduct(productName);
        return product != null && product.IsUnlocked;
    }

    /// <summary>
    /// The products the player bought (not those only unlocked through another).
    /// </summary>
    public List<UnlockableInAppStoreProduct>
    GetAllPurchasedProducts()
    {
        List<UnlockableInAppStoreProduct> result = new List<UnlockableInAppStoreProduct>();
        foreach (string productName in m_OwnedProducts)
        {
            result.Add(m_StoreProducts[productName]);
        }
        return result;
    }

    public bool
    IsPurchaseRestricted()
    {
        return AppStoreStandIn.ArePurchasesRestricted;
    }

    /// <summary>
    /// One purchase at a time; the answer comes as one of the purchase events.
    /// </summary>
    public void
    BuyProduct(string productId)
    {
        if (!ArePurchasesPending)
        {
            m_PendingProductId = productId;
            AppStoreStandIn.Purchase(productId, OnPurchaseResult);
        }
    }

    public void
    RestorePurchases()
    {
        List<string> restoredProducts = AppStoreStandIn.GetOwnedProducts();
        AddOwnedProducts(restoredProducts);
        if (m_RestoreSucceeded != null)
        {
            m_RestoreSucceeded(restoredProducts);
        }
        NotifyObservers(restoredProducts);
    }

    public void
    RegisterObserver(IObserver aObserver)
    {
        if (aObserver != null && !m_Observers.Contains(aObserver))
        {
            m_Observers.Add(aObserver);
        }
    }

    public void
    UnregisterObserver(IObserver aObserver)
    {
        m_Observers.Remove(aObserver);
    }

    public void
    NotifyObservers(object args = null)
    {
        foreach (IObserver observer in m_Observers.ToArray())
        {
            observer.OnNotify(this, args);
        }
    }

    private void
    OnPurchaseResult(string productId, PurchaseResult result)
    {
        m_PendingProductId = null;
        Action<string> resultEvent = m_PurchaseFailed;
        if (result == PurchaseResult.Paid)
        {
            AddOwnedProducts(new List<string> { productId });
            resultEvent = m_PurchaseSucceeded;
        }
        else if (result == PurchaseResult.Cancelled)
        {
            resultEvent = m_PurchaseCancelled;
        }

        if (resultEvent != null)
        {
            resultEvent(productId);
        }
        NotifyObservers(productId);
    }

    /// <summary>
    /// Records owned products (unknown ids are ignored), then marks as unlocked every product
    /// that is owned or listed by an owned one.
    /// </summary>
    private void
    AddOwnedProducts(List<string> productIds)
    {
        foreach (string productId in productIds)
        {
            if (m_StoreProducts.ContainsKey(productId))
            {
                m_OwnedProducts.Add(productId);
            }
        }

        foreach (UnlockableInAppStoreProduct product in m_StoreProducts.Values)
        {
            product.IsUnlocked = m_OwnedProducts.Contains(product.ProductName);
        }
        foreach (string productId in m_OwnedProducts)
        {
            foreach (string unlockedName in m_StoreProducts[productId].ProductNamesToUnlock)
            {
                m_StoreProducts[unlockedName].IsUnlocked = true;
            }
        }
    }
}
