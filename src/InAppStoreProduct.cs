/// <summary>
/// A product the store sells, as the platform store described it.
/// </summary>
public class InAppStoreProduct
{
    public InAppStoreProduct(string productName)
    {
        ProductName = productName;
    }

    /// <summary>
    /// The store product id, which is also the pack name.
    /// </summary>
    public string ProductName { get; private set; }

    public double Price { get; set; }

    /// <summary>
    /// True once the platform store has listed this product with its price.
    /// </summary>
    public bool IsInitializedOnline { get; set; }

    /// <summary>
    /// The platform store here reports no sales.
    /// </summary>
    public bool IsOnSale
    {
        get { return false; }
    }
}
