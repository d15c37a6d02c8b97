using UnityEngine;

/// <summary>
/// A scroll list whose items can be dragged out: its containers are DraggableItemContainers, and
/// its DraggableItemContainerManager leaves a copy in the list for each one dragged out.
/// </summary>
public class DraggableScrollItemController : ScrollItemController
{
    [SerializeField]
    protected bool m_ItemContainerIsDraggable = true;
    /// <summary>
    /// Pixels a finger must move across the list before an item leaves it.
    /// </summary>
    [SerializeField]
    protected float m_ItemDragDeltaTolerance = 20f;
    [SerializeField]
    protected DraggableItemContainerManager m_ItemContainersManager;
    [SerializeField]
    protected bool m_AutoDestroyDraggableItemContainer = true;
    [SerializeField]
    protected bool m_HandleTouchesOutOfBounds;

    protected override void
    Awake()
    {
        base.Awake();
        if (m_ItemContainersManager != null)
        {
            m_ItemContainersManager.ScrollController = this;
        }
    }

    protected override void
    CreateItemContainer(string itemContainerName)
    {
        if (!m_ItemContainerIsDraggable)
        {
            base.CreateItemContainer(itemContainerName);
            return;
        }

        DraggableItemContainer container = new GameObject(itemContainerName).AddComponent<DraggableItemContainer>();
        container.m_DragDeltaTolerance = m_ItemDragDeltaTolerance;
        container.ItemContainersManager = m_ItemContainersManager;
        container.m_AutoDestroy = m_AutoDestroyDraggableItemContainer;
        container.m_HandleTouchesOutOfBounds = m_HandleTouchesOutOfBounds;
        AddItemContainer(container, m_ItemContainersManager != null ? m_ItemContainersManager.transform : transform);
    }

    /// <summary>
    /// The copy left in the list takes the place of the container dragged out.
    /// </summary>
    public virtual void
    UpdateItemContainersList(ref GameObject newContainerObj, ref GameObject oldContainerObj)
    {
        int index = m_ItemContainers.IndexOf(oldContainerObj);
        if (index >= 0)
        {
            m_ItemContainers[index] = newContainerObj;
        }
        RefreshLayout();
    }

    /// <summary>
    /// The shown container nearest before position along the list (with this item id unless
    /// empty), or the first one when none is before it.
    /// </summary>
    public ItemContainer
    GetItemContainerBefore(Vector3 position, string itemId)
    {
        ItemContainer before = null;
        ItemContainer first = null;
        float limit = Vector3.Dot(position, Axis);
        for (int i = 0; i < m_UsedContainers; i++)
        {
            ItemContainer container = m_ItemContainers[i].GetComponent<ItemContainer>();
            if (!string.IsNullOrEmpty(itemId) && container.m_ItemId != itemId)
            {
                continue;
            }

            float place = Vector3.Dot(container.transform.position, Axis);
            if (place <= limit && (before == null || place > Vector3.Dot(before.transform.position, Axis)))
            {
                before = container;
            }
            if (first == null || place < Vector3.Dot(first.transform.position, Axis))
            {
                first = container;
            }
        }
        return before != null ? before : first;
    }
}
