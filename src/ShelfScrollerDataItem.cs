using UnityEngine;
using TelraTia.Extensions;

/// <summary>
/// One shelf in the collectables page scroller.
/// </summary>
public class ShelfScrollerDataItem : ScrollDataItem
{
    #region Properties
    /// <summary>
    /// Getter for m_Shelf
    /// </summary>
    public Shelf Shelf { get { return m_Shelf; } }
    #endregion

    #region Protected Members
    [SerializeField] protected Shelf m_Shelf;
    #endregion

    #region Public Methods
    /// <summary>
    /// Init the data.
    /// </summary>
    public void Initialize()
    {
        // Any item ID containing "Dummy" makes a placeholder shelf that skips all setup.
        m_Shelf.Initialize(ItemId.Contains("Dummy"));
    }

    //Unlock all Items
    public bool ItemAvailableForUnlock()
    {
        return m_Shelf.ItemAvailableForUnlock();
    }
    public void UnlockAllItems()
    {
        m_Shelf.UnlockAllItems();
        // Re-initializing is what refreshes the visuals after the saved unlocks.
        Initialize();
    }
    #endregion
}
