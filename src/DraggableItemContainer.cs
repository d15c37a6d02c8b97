using UnityEngine;

/// <summary>
/// An item container that can be dragged out of its list. A drag across the list of more than
/// m_DragDeltaTolerance pixels has its ItemContainersManager leave a copy in the list while this
/// container follows the finger; with m_AutoDestroy it goes away when released.
/// </summary>
public class DraggableItemContainer : ItemContainer
{
    public float m_DragDeltaTolerance = 20f;
    public bool m_AutoDestroy = true;
    /// <summary>
    /// Takes touches while scrolled outside the clipping points.
    /// </summary>
    public bool m_HandleTouchesOutOfBounds;

    protected Camera m_AssignedCamera;
    protected DraggableItemContainerManager m_ItemContainersManager;

    private Vector2 m_TouchTravel;
    private bool m_IsDraggedOut;

    public DraggableItemContainerManager ItemContainersManager { get { return m_ItemContainersManager; } set { m_ItemContainersManager = value; } }

    protected override void
    Start()
    {
        base.Start();
        if (m_AssignedCamera == null && !CameraManager.IsInstanceNull)
        {
            m_AssignedCamera = CameraManager.Instance.GUICamera;
        }
    }

    /// <summary>
    /// The container's collider takes the size of the item's collider.
    /// </summary>
    protected override void
    OnScrollDataItemChanged(ScrollDataItem dataItem)
    {
        base.OnScrollDataItemChanged(dataItem);

        DraggableScrollDataItem draggable = dataItem as DraggableScrollDataItem;
        BoxCollider box = GetComponent<BoxCollider>();
        if (draggable != null && draggable.ItemCollider != null && box != null)
        {
            box.size = draggable.ItemCollider.size;
            box.center = transform.InverseTransformPoint(draggable.ItemCollider.transform.TransformPoint(draggable.ItemCollider.center));
        }
    }

    public override bool
    OnTouchBegan(TouchEvent evt)
    {
        if (!m_HandleTouchesOutOfBounds && IsOutOfBounds())
        {
            return false;
        }

        m_TouchTravel = Vector2.zero;
        m_IsDraggedOut = false;
        return base.OnTouchBegan(evt);
    }

    public override void
    OnTouchMoved(TouchEvent evt)
    {
        if (m_IsDraggedOut)
        {
            FollowTouch(evt);
            return;
        }

        m_TouchTravel += evt.deltaPosition;
        float across = Mathf.Abs(m_IsVertical ? m_TouchTravel.x : m_TouchTravel.y);
        float along = Mathf.Abs(m_IsVertical ? m_TouchTravel.y : m_TouchTravel.x);
        DraggableScrollDataItem dataItem = m_ScrollDataItem as DraggableScrollDataItem;
        if (across > m_DragDeltaTolerance && across > along && dataItem != null && dataItem.m_IsDraggable && m_ItemContainersManager != null)
        {
            m_IsDraggedOut = true;
            m_ItemContainersManager.Clone(gameObject);
            FollowTouch(evt);
            return;
        }

        base.OnTouchMoved(evt);
    }

    public override void
    OnTouchEnded(TouchEvent evt)
    {
        bool wasDraggedOut = m_IsDraggedOut;
        m_IsDraggedOut = false;
        base.OnTouchEnded(evt);
        if (wasDraggedOut && m_AutoDestroy)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Puts the container under the finger, at its own depth.
    /// </summary>
    private void
    FollowTouch(TouchEvent evt)
    {
        if (m_AssignedCamera == null)
        {
            transform.position += (Vector3)evt.deltaPosition;
            return;
        }

        float depth = m_AssignedCamera.WorldToScreenPoint(transform.position).z;
        transform.position = m_AssignedCamera.ScreenToWorldPoint(new Vector3(evt.position.x, evt.position.y, depth));
    }

    private bool
    IsOutOfBounds()
    {
        ScrollItemController controller = m_ScrollController as ScrollItemController;
        if (controller == null || controller.BeginClippingPoint == null || controller.EndClippingPoint == null)
        {
            return false;
        }

        Vector3 axis = controller.Axis;
        float position = Vector3.Dot(transform.position, axis);
        float begin = Vector3.Dot(controller.BeginClippingPoint.position, axis);
        float end = Vector3.Dot(controller.EndClippingPoint.position, axis);
        return position < Mathf.Min(begin, end) || position > Mathf.Max(begin, end);
    }
}
