using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the copy that stays in a draggable list when an item container is dragged out of it, and
/// keeps the containers dragged out.
/// </summary>
public class DraggableItemContainerManager : MonoBehaviour
{
    /// <summary>
    /// A dragged-out container is brought this far towards the camera, in front of the list.
    /// </summary>
    public const float DRAGGABLE_ITEM_CONTAINER_ZOFFSET = 10f;

    protected DraggableScrollItemController m_ScrollController;
    protected List<GameObject> m_CurrentDraggableItemContainers = new List<GameObject>();

    public DraggableScrollItemController ScrollController { get { return m_ScrollController; } set { m_ScrollController = value; } }

    /// <summary>
    /// Leaves a copy of the container in its place in the list, showing its item, and returns it.
    /// </summary>
    public virtual GameObject
    Clone(GameObject objToClone)
    {
        if (objToClone == null)
        {
            return null;
        }

        ItemContainer itemContainer = objToClone.GetComponent<ItemContainer>();
        GameObject clone = Instantiate(objToClone);
        clone.name = objToClone.name;
        clone.transform.parent = transform;

        ItemContainer clonedItemContainer = clone.GetComponent<ItemContainer>();
        clonedItemContainer.ScrollController = itemContainer.ScrollController;
        clonedItemContainer.DetectButtons = itemContainer.DetectButtons;
        clonedItemContainer.HandleMultipleTouch = itemContainer.HandleMultipleTouch;
        clonedItemContainer.TouchPriority = itemContainer.TouchPriority;
        if (clonedItemContainer is DraggableItemContainer && itemContainer is DraggableItemContainer)
        {
            (clonedItemContainer as DraggableItemContainer).ItemContainersManager = (itemContainer as DraggableItemContainer).ItemContainersManager;
        }
        if (itemContainer.ScrollDataItem != null)
        {
            // The item's display is now the copy's.
            itemContainer.ScrollDataItem.m_ToBeDisplayed = clonedItemContainer.Item;
            clonedItemContainer.ScrollDataItem = itemContainer.ScrollDataItem;
        }

        clone.transform.localPosition = objToClone.transform.localPosition;
        clone.transform.localScale = objToClone.transform.localScale;
        objToClone.transform.localPosition -= Vector3.forward * DRAGGABLE_ITEM_CONTAINER_ZOFFSET;
        OnClone(itemContainer, clonedItemContainer);

        if (m_ScrollController != null)
        {
            m_ScrollController.UpdateItemContainersList(ref clone, ref objToClone);
        }
        if (!m_CurrentDraggableItemContainers.Contains(objToClone))
        {
            m_CurrentDraggableItemContainers.Add(objToClone);
        }
        return clone;
    }

    /// <summary>
    /// Called once a dragged-out container has its copy in the list.
    /// </summary>
    protected virtual void
    OnClone(ItemContainer itemContainer, ItemContainer clonedItemContainer)
    {
    }
}
