using UnityEngine;

/// <summary>
/// One entry of a scroll list: its id and the object an item container displays for it.
/// </summary>
public class ScrollDataItem : MonoBehaviour
{
    public string m_ItemId = string.Empty;
    /// <summary>
    /// Reparented under the container that shows this item, and back under the item when the
    /// container moves on to another one.
    /// </summary>
    public GameObject m_ToBeDisplayed;

    public virtual string ItemId { get { return m_ItemId; } set { m_ItemId = value; } }
}
