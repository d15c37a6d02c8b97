using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ordered items of a scroll list. Items no container shows are hidden.
/// </summary>
public class ScrollData : MonoBehaviour
{
    public List<ScrollDataItem> m_ComponentList = new List<ScrollDataItem>();

    public List<ScrollDataItem> ComponentList { get { return m_ComponentList; } }

    /// <summary>
    /// Drops missing entries and, when asked, hides every item until a container shows it.
    /// </summary>
    public void
    Initialization(bool hideComponents)
    {
        m_ComponentList.RemoveAll(x => x == null);
        for (int i = 0; hideComponents && i < m_ComponentList.Count; i++)
        {
            SetComponentVisible(m_ComponentList[i], false);
        }
    }

    public virtual void
    SetComponentVisible(ScrollDataItem dataItem, bool visible)
    {
        if (dataItem != null && dataItem.m_ToBeDisplayed != null)
        {
            dataItem.m_ToBeDisplayed.SetActive(visible);
        }
    }

    /// <summary>
    /// Index of the first item with this id, or -1.
    /// </summary>
    public int
    GetIndex(string itemId)
    {
        return m_ComponentList.FindIndex(x => x != null && x.ItemId == itemId);
    }

    public ScrollDataItem
    GetScrollDataItemItemByItemId(string itemId)
    {
        int index = GetIndex(itemId);
        return index >= 0 ? m_ComponentList[index] : null;
    }
}
