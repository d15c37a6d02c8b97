using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of scroll data items shown through a few recycled item containers laid out along one
/// axis around a centre point (item i+1 right of or below item i). The list follows the finger,
/// keeps momentum after a release, and scrolls or snaps to an item; observers hear eNotifyState
/// changes and the touch controller's events.
/// </summary>
public class ScrollItemController : BaseItemController
{
    [SerializeField]
    protected ScrollData m_ScrollData;
    /// <summary>
    /// The selected item is the one whose container is nearest this point; it defaults to this
    /// object.
    /// </summary>
    [SerializeField]
    protected Transform m_CenterPoint;
    [SerializeField]
    protected Transform m_BeginClippingPoint;
    [SerializeField]
    protected Transform m_EndClippingPoint;
    [SerializeField]
    protected GameObject m_ItemContainersParent;
    /// <summary>
    /// Containers made, at most one per item; they are reused as the list moves.
    /// </summary>
    [SerializeField]
    protected int m_NbItemContainer = 5;
    /// <summary>
    /// Units per second of the scrolls to an item.
    /// </summary>
    [SerializeField]
    protected float m_ScrollVelocity = 1500f;
    [SerializeField]
    protected bool m_IsVertical;
    /// <summary>
    /// When the list comes to rest between items it scrolls on to the nearest one.
    /// </summary>
    [SerializeField]
    protected bool m_SnapItems = true;
    /// <summary>
    /// Gap between the edges of neighbouring items.
    /// </summary>
    [SerializeField]
    protected float m_FixedPadding;
    /// <summary>
    /// A list shorter than the clipping points starts at the begin point instead of being centred.
    /// </summary>
    [SerializeField]
    protected bool m_FirstItemAtBegin;
    /// <summary>
    /// Every item, first and last included, can be scrolled to the centre point; otherwise the list
    /// stops where its ends meet the clipping points.
    /// </summary>
    [SerializeField]
    protected bool m_ForceAlignToCenter = true;
    /// <summary>
    /// A list shorter than the clipping points is spread evenly between them.
    /// </summary>
    [SerializeField]
    protected bool m_EvenlySpaceNonScrollable;
    [SerializeField]
    protected TouchHandler.Priority m_TouchPriority = TouchHandler.Priority.Medium;
    [SerializeField]
    protected bool m_HandleMultipleTouch;

    protected List<GameObject> m_ItemContainers = new List<GameObject>();
    /// <summary>
    /// Data index shown by each container.
    /// </summary>
    protected List<int> m_ScrollItemReferenceIndex = new List<int>();
    protected ScrollBehaviour m_ScrollBehaviour;
    protected bool m_IsInitialized;
    /// <summary>
    /// Container of the selected item, -1 until one is found.
    /// </summary>
    protected int m_SelectedIndex = -1;
    protected int m_CurrentDataItemIndex;
    /// <summary>
    /// Containers in use: the first min(containers, items) of m_ItemContainers.
    /// </summary>
    protected int m_UsedContainers;

    private List<float> m_ItemPositions = new List<float>();
    private float m_MinPosition;
    private float m_MaxPosition;
    private float m_ContentLength;
    private float m_LaidOutPosition = float.NaN;
    private bool m_IsTouching;
    private bool m_IsItemControllerMoved;
    private ItemContainer m_TouchedContainer;
    private float m_DragVelocity;
    /// <summary>
    /// Seconds ScrollLoop waits on each item; negative when not looping.
    /// </summary>
    private float m_LoopWaitTime = -1f;
    private int m_LoopDirection;
    private float m_LoopTimer;

    #region Properties

    /// <summary>
    /// Setting the data (even to the same object) rebuilds the list from it.
    /// </summary>
    public ScrollData ScrollData { get { return m_ScrollData; } set { m_ScrollData = value; ResetScrollController(); } }
    public List<GameObject> ItemContainers { get { return m_ItemContainers; } }
    public GameObject ItemContainersParent { get { return m_ItemContainersParent != null ? m_ItemContainersParent : gameObject; } }
    public bool IsVertical { get { return m_IsVertical; } }
    public float ScrollVelocity { get { return m_ScrollVelocity; } }
    public ScrollBehaviour ScrollBehaviour { get { return m_ScrollBehaviour; } }
    public Transform CenterPoint { get { return m_CenterPoint; } }
    public Transform BeginClippingPoint { get { return m_BeginClippingPoint; } }
    public Transform EndClippingPoint { get { return m_EndClippingPoint; } }
    public int CurrentDataItemIndex { get { return m_CurrentDataItemIndex; } }
    public bool IsScrolling { get { return m_ScrollBehaviour != null && m_ScrollBehaviour.IsScrolling; } }
    /// <summary>
    /// A finger is on one of the item containers.
    /// </summary>
    public bool IsItemContainerDragged { get { return m_TouchedContainer != null; } }
    /// <summary>
    /// The finger now on the list has moved it.
    /// </summary>
    public bool IsItemControllerMoved { get { return m_IsItemControllerMoved; } }
    public bool HandleMultipleTouch { get { return m_HandleMultipleTouch; } }
    public virtual float FixedPadding { get { return m_FixedPadding; } set { m_FixedPadding = value; } }
    /// <summary>
    /// The items do not all fit between the clipping points.
    /// </summary>
    public bool IsScrollable { get { return !HasClippingPoints || m_ContentLength > ClipPosition(m_EndClippingPoint) - ClipPosition(m_BeginClippingPoint); } }
    /// <summary>
    /// World direction from an item to the next one.
    /// </summary>
    public Vector3 Axis { get { return m_IsVertical ? Vector3.down : Vector3.right; } }

    private int DataCount { get { return m_ScrollData != null ? m_ScrollData.m_ComponentList.Count : 0; } }
    /// <summary>
    /// The list rests exactly where an item is centred.
    /// </summary>
    private bool IsOnItem { get { return ItemPosition(NearestIndex(m_ScrollBehaviour.Position)) == m_ScrollBehaviour.Position; } }
    private bool HasClippingPoints { get { return m_BeginClippingPoint != null && m_EndClippingPoint != null; } }

    #endregion

    #region Unity

    protected virtual void
    Awake()
    {
        if (m_CenterPoint == null)
        {
            m_CenterPoint = transform;
        }
    }

    protected virtual void
    Update()
    {
        Initialize();
        bool wasScrolling = m_ScrollBehaviour.IsScrolling;
        m_ScrollBehaviour.Update(Time.deltaTime);
        UpdateItemContainers(false);

        int previousIndex = m_CurrentDataItemIndex;
        FindSelectedComponent();
        if (previousIndex != m_CurrentDataItemIndex)
        {
            NotifyObservers(eNotifyState.ITEM_SELECTED);
        }

        if (wasScrolling && !m_ScrollBehaviour.IsScrolling)
        {
            OnScrollStopped();
        }
        else if (m_LoopWaitTime >= 0f && !IsScrolling && !m_IsTouching && (m_LoopTimer += Time.deltaTime) >= m_LoopWaitTime)
        {
            ScrollLoopStep();
        }
    }

    protected override void
    OnDestroy()
    {
        StopScroll();
        base.OnDestroy();
    }

    #endregion

    #region Set up

    /// <summary>
    /// Creates the containers and lays the items out, once unless forced.
    /// </summary>
    protected virtual void
    Initialize(bool force = false)
    {
        if (m_IsInitialized && !force)
        {
            return;
        }

        m_IsInitialized = true;
        m_ScrollBehaviour = new ScrollBehaviour(this);
        int count = Mathf.Min(m_NbItemContainer, DataCount);
        if (m_ItemContainers.Count == 0)
        {
            CreateItemContainers();
        }
        else if (m_ItemContainers.Count < count)
        {
            IncreaseContainerSize(count);
        }

        UpdateItemPositions();
        m_ScrollBehaviour.Position = ItemPosition(m_CurrentDataItemIndex);
        UpdateItemContainers(true);
        FindSelectedComponent();
    }

    /// <summary>
    /// Unlinks the containers from their items and rebuilds the list from the data.
    /// </summary>
    public void
    ResetScrollController()
    {
        ClearScrollController();
        Initialize(true);
    }

    /// <summary>
    /// Hides the shown items and empties the containers.
    /// </summary>
    public virtual void
    ClearScrollController()
    {
        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            ItemContainer container = m_ItemContainers[i].GetComponent<ItemContainer>();
            if (container != null && container.ScrollDataItem != null)
            {
                m_ScrollData.SetComponentVisible(container.ScrollDataItem, false);
                container.ScrollDataItem = null;
            }
        }
    }

    protected virtual void
    CreateItemContainers()
    {
        IncreaseContainerSize(Mathf.Min(m_NbItemContainer, DataCount));
    }

    protected virtual void
    IncreaseContainerSize(int newNbItemContainerAmount)
    {
        for (int i = m_ItemContainers.Count; i < newNbItemContainerAmount; i++)
        {
            CreateItemContainer("ItemContainer" + i);
        }
    }

    protected virtual void
    CreateItemContainer(string itemContainerName)
    {
        AddItemContainer(new GameObject(itemContainerName).AddComponent<ItemContainer>(), ItemContainersParent.transform);
    }

    /// <summary>
    /// Sets a new container up for this list, with a collider for touches, and adds it.
    /// </summary>
    protected void
    AddItemContainer(ItemContainer container, Transform parent)
    {
        container.m_IsVertical = m_IsVertical;
        container.ScrollController = this;
        container.TouchPriority = m_TouchPriority;
        container.HandleMultipleTouch = m_HandleMultipleTouch;
        container.transform.parent = parent;
        container.transform.localPosition = Vector3.zero;
        container.transform.localEulerAngles = Vector3.zero;
        container.transform.localScale = Vector3.one;
        container.gameObject.AddComponent<BoxCollider>();
        m_ItemContainers.Add(container.gameObject);
    }

    /// <summary>
    /// Item i+1 sits its own half length, the padding and item i's half length after item i; the
    /// scroll range follows the alignment options.
    /// </summary>
    private void
    UpdateItemPositions()
    {
        m_ItemPositions.Clear();
        int count = DataCount;
        float position = 0f;
        float half = 0f;
        float firstHalf = 0f;
        for (int i = 0; i < count; i++)
        {
            float nextHalf = GetItemLength(m_ScrollData.m_ComponentList[i]) * 0.5f;
            if (i == 0)
            {
                firstHalf = nextHalf;
            }
            else
            {
                position += half + FixedPadding + nextHalf;
            }
            m_ItemPositions.Add(position);
            half = nextHalf;
        }

        float start = -firstHalf;
        float end = position + half;
        m_ContentLength = count > 0 ? end - start : 0f;
        m_MinPosition = 0f;
        m_MaxPosition = position;
        if (!HasClippingPoints || m_ForceAlignToCenter)
        {
            return;
        }

        float begin = ClipPosition(m_BeginClippingPoint);
        float finish = ClipPosition(m_EndClippingPoint);
        if (IsScrollable)
        {
            m_MinPosition = start - begin;
            m_MaxPosition = end - finish;
        }
        else if (m_EvenlySpaceNonScrollable)
        {
            for (int i = 0; i < count; i++)
            {
                m_ItemPositions[i] = begin + (finish - begin) * (i + 0.5f) / count;
            }
            m_MinPosition = m_MaxPosition = 0f;
        }
        else
        {
            m_MinPosition = m_MaxPosition = m_FirstItemAtBegin ? start - begin : (start + end) * 0.5f;
        }
    }

    private float
    GetItemLength(ScrollDataItem dataItem)
    {
        DraggableScrollDataItem draggable = dataItem as DraggableScrollDataItem;
        BoxCollider itemCollider = draggable != null ? draggable.ItemCollider : null;
        if (itemCollider == null)
        {
            return 0f;
        }
        return m_IsVertical ? itemCollider.size.y * itemCollider.transform.lossyScale.y : itemCollider.size.x * itemCollider.transform.lossyScale.x;
    }

    /// <summary>
    /// A clipping point's place along the axis, from the centre point.
    /// </summary>
    private float
    ClipPosition(Transform clippingPoint)
    {
        return Vector3.Dot(clippingPoint.position - m_CenterPoint.position, Axis);
    }

    public float
    ClampPosition(float position)
    {
        return Mathf.Clamp(position, m_MinPosition, m_MaxPosition);
    }

    /// <summary>
    /// Scroll position that brings item index to the centre, as far as the range allows.
    /// </summary>
    private float
    ItemPosition(int index)
    {
        return m_ItemPositions.Count == 0 ? 0f : ClampPosition(m_ItemPositions[Mathf.Clamp(index, 0, m_ItemPositions.Count - 1)]);
    }

    private int
    NearestIndex(float position)
    {
        int nearest = 0;
        for (int i = 1; i < m_ItemPositions.Count; i++)
        {
            if (Mathf.Abs(m_ItemPositions[i] - position) < Mathf.Abs(m_ItemPositions[nearest] - position))
            {
                nearest = i;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Data index shown by a container, or -1.
    /// </summary>
    public int
    GetContainerDataIndex(int containerIndex)
    {
        return containerIndex >= 0 && containerIndex < m_UsedContainers ? m_ScrollItemReferenceIndex[containerIndex] : -1;
    }

    /// <summary>
    /// Lays the containers out again on the next update.
    /// </summary>
    protected void
    RefreshLayout()
    {
        m_LaidOutPosition = float.NaN;
    }

    /// <summary>
    /// Shows the items around the scroll position: data item d goes to container d modulo the
    /// containers in use, so a move by one item changes one container.
    /// </summary>
    private void
    UpdateItemContainers(bool force)
    {
        float position = m_ScrollBehaviour.Position;
        if (!force && position == m_LaidOutPosition)
        {
            return;
        }

        m_LaidOutPosition = position;
        int count = DataCount;
        int used = m_UsedContainers = Mathf.Min(count, m_ItemContainers.Count);
        int start = Mathf.Clamp(NearestIndex(position) - used / 2, 0, count - used);
        while (m_ScrollItemReferenceIndex.Count < m_ItemContainers.Count)
        {
            m_ScrollItemReferenceIndex.Add(-1);
        }
        for (int d = start; d < start + used; d++)
        {
            m_ScrollItemReferenceIndex[d % used] = d;
        }

        // Items changing container are all let go before any is taken, so an item moving between
        // containers ends up shown.
        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            ItemContainer container = m_ItemContainers[i].GetComponent<ItemContainer>();
            ScrollDataItem dataItem = i < used ? m_ScrollData.m_ComponentList[m_ScrollItemReferenceIndex[i]] : null;
            if (container.ScrollDataItem != null && container.ScrollDataItem != dataItem)
            {
                m_ScrollData.SetComponentVisible(container.ScrollDataItem, false);
                container.ScrollDataItem = null;
            }
            if (m_ItemContainers[i].activeSelf != (i < used))
            {
                m_ItemContainers[i].SetActive(i < used);
            }
        }

        for (int i = 0; i < used; i++)
        {
            ItemContainer container = m_ItemContainers[i].GetComponent<ItemContainer>();
            int dataIndex = m_ScrollItemReferenceIndex[i];
            if (container.ScrollDataItem != m_ScrollData.m_ComponentList[dataIndex])
            {
                container.ScrollDataItem = m_ScrollData.m_ComponentList[dataIndex];
                m_ScrollData.SetComponentVisible(container.ScrollDataItem, true);
            }
            container.transform.position = m_CenterPoint.position + Axis * (m_ItemPositions[dataIndex] - position);
        }
    }

    #endregion

    #region Selection

    /// <summary>
    /// Selects the container nearest the centre point and the item it shows.
    /// </summary>
    public virtual void
    FindSelectedComponent()
    {
        float nearest = float.MaxValue;
        for (int i = 0; i < m_UsedContainers; i++)
        {
            float distance = Mathf.Abs(Vector3.Dot(m_ItemContainers[i].transform.position - m_CenterPoint.position, Axis));
            if (distance < nearest)
            {
                nearest = distance;
                m_SelectedIndex = i;
                m_CurrentDataItemIndex = m_ScrollItemReferenceIndex[i];
            }
        }
    }

    /// <summary>
    /// The selected data item, or null.
    /// </summary>
    public ScrollDataItem
    GetSelectedComponent()
    {
        return m_CurrentDataItemIndex >= 0 && m_CurrentDataItemIndex < DataCount ? m_ScrollData.m_ComponentList[m_CurrentDataItemIndex] : null;
    }

    /// <summary>
    /// Takes the container's item out of the data.
    /// </summary>
    public void
    RemoveScrollDataItem(ItemContainer itemContainer)
    {
        ScrollDataItem dataItem = itemContainer.ScrollDataItem;
        if (dataItem == null)
        {
            return;
        }

        m_ScrollData.SetComponentVisible(dataItem, false);
        itemContainer.ScrollDataItem = null;
        m_ScrollData.m_ComponentList.Remove(dataItem);
        UpdateItemPositions();
        UpdateItemContainers(true);
    }

    #endregion

    #region Scrolling

    /// <summary>
    /// Scrolls at velocity to the data item at index. scrollToClosest first jumps to within half
    /// the containers of a far item; a scroll to the selected item only counts as a new scroll
    /// (SCROLL_STARTED) with ignoreCurrentIndex. Arrival sends SCROLL_FINISHED then ITEM_SNAPPED.
    /// </summary>
    public virtual void
    ScrollTo(float velocity, int index, bool scrollToClosest = true, bool ignoreCurrentIndex = false)
    {
        Initialize();
        if (DataCount == 0)
        {
            return;
        }

        index = Mathf.Clamp(index, 0, DataCount - 1);
        int from = NearestIndex(m_ScrollBehaviour.Position);
        int reach = Mathf.Max(1, m_UsedContainers / 2);
        if (scrollToClosest && Mathf.Abs(index - from) > reach)
        {
            m_ScrollBehaviour.Position = ItemPosition(index - (int)Mathf.Sign(index - from) * reach);
        }

        m_LoopTimer = 0f;
        m_ScrollBehaviour.MoveTo(ItemPosition(index), velocity);
        if (ignoreCurrentIndex || index != m_CurrentDataItemIndex)
        {
            NotifyObservers(eNotifyState.SCROLL_STARTED);
        }
    }

    /// <summary>
    /// Scrolls to the item with this id. An id the list does not hold scrolls to the item it
    /// stands on, so the scroll still ends, as every scroll does, with SCROLL_FINISHED and
    /// ITEM_SNAPPED.
    /// </summary>
    public virtual void
    ScrollTo(float velocity, string name, bool scrollToClosest = true, bool ignoreCurrentIndex = false)
    {
        int index = m_ScrollData != null ? m_ScrollData.GetIndex(name) : -1;
        ScrollTo(velocity, index >= 0 ? index : m_CurrentDataItemIndex, scrollToClosest, ignoreCurrentIndex);
    }

    public void
    ScrollToNearest()
    {
        Initialize();
        ScrollTo(m_ScrollVelocity, NearestIndex(m_ScrollBehaviour.Position), false, false);
    }

    public void
    ScrollToNext()
    {
        ScrollTo(m_ScrollVelocity, m_CurrentDataItemIndex + 1, false, true);
    }

    public void
    ScrollToPrevious()
    {
        ScrollTo(m_ScrollVelocity, m_CurrentDataItemIndex - 1, false, true);
    }

    /// <summary>
    /// Puts the item at index in the centre at once, without notifying.
    /// </summary>
    public virtual void
    SnapToItem(int index)
    {
        Initialize();
        StopScroll();
        m_ScrollBehaviour.Position = ItemPosition(index);
        UpdateItemContainers(true);
        FindSelectedComponent();
    }

    public virtual void
    SnapToItem(string name)
    {
        int index = m_ScrollData != null ? m_ScrollData.GetIndex(name) : -1;
        if (index >= 0)
        {
            SnapToItem(index);
        }
    }

    /// <summary>
    /// Stops the list where it is, and any ScrollLoop.
    /// </summary>
    public void
    StopScroll()
    {
        m_LoopWaitTime = -1f;
        if (m_ScrollBehaviour != null)
        {
            m_ScrollBehaviour.Stop();
        }
    }

    /// <summary>
    /// Scrolls item by item forwards (or backwards), from the last back to the first, resting
    /// waitTime seconds on each, until touched or stopped.
    /// </summary>
    public void
    ScrollLoop(float waitTime, bool forward)
    {
        m_LoopWaitTime = Mathf.Max(0f, waitTime);
        m_LoopDirection = forward ? 1 : -1;
        ScrollLoopStep();
    }

    private void
    ScrollLoopStep()
    {
        int count = DataCount;
        if (count > 0)
        {
            ScrollTo(m_ScrollVelocity, ((m_CurrentDataItemIndex + m_LoopDirection) % count + count) % count, true, true);
        }
    }

    /// <summary>
    /// A scroll came to rest: on an item it has snapped, else it goes on to the nearest item when
    /// snapping.
    /// </summary>
    private void
    OnScrollStopped()
    {
        NotifyObservers(eNotifyState.SCROLL_FINISHED);
        if (IsScrolling || m_IsTouching)
        {
            return;
        }

        if (IsOnItem)
        {
            NotifyObservers(eNotifyState.ITEM_SNAPPED);
        }
        else if (m_SnapItems)
        {
            ScrollToNearest();
        }
    }

    #endregion

    #region Touches

    public virtual bool
    OnTouchStart(ScrollTouchController touchCtrl)
    {
        BeginTouch();
        NotifyObservers(touchCtrl);
        return true;
    }

    public virtual void
    OnTouchMoved(ScrollTouchController touchCtrl)
    {
        DragBy(touchCtrl.CurrentTouch);
        NotifyObservers(touchCtrl);
    }

    /// <summary>
    /// Observers hear the release first; if none of them scrolls the list it runs on with the
    /// finger's speed, or snaps.
    /// </summary>
    public virtual void
    OnTouchEnd(ScrollTouchController touchCtrl)
    {
        NotifyObservers(touchCtrl);
        EndTouch();
    }

    public override void
    OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        ItemContainer container = subject as ItemContainer;
        if (container == null)
        {
            return;
        }

        switch (container.TouchState)
        {
            case ItemContainer.TouchStates.TouchStart:
                OnItemContainerTouchStart(container);
                break;
            case ItemContainer.TouchStates.TouchMove:
                DragBy(container.CurrentTouch);
                break;
            case ItemContainer.TouchStates.TouchEnd:
                OnItemContainerTouchEnd(container);
                break;
        }
    }

    protected virtual void
    OnItemContainerTouchStart(ItemContainer itemContainer)
    {
        m_TouchedContainer = itemContainer;
        BeginTouch();
    }

    protected virtual void
    OnItemContainerTouchEnd(ItemContainer itemContainer)
    {
        m_TouchedContainer = null;
        EndTouch();
    }

    /// <summary>
    /// A finger catches the list: it stops, and any ScrollLoop ends.
    /// </summary>
    private void
    BeginTouch()
    {
        Initialize();
        StopScroll();
        m_IsTouching = true;
        m_IsItemControllerMoved = false;
        m_DragVelocity = 0f;
    }

    private void
    EndTouch()
    {
        bool moved = m_IsItemControllerMoved;
        m_IsTouching = false;
        m_IsItemControllerMoved = false;
        if (IsScrolling)
        {
            return;
        }

        if (moved)
        {
            m_ScrollBehaviour.Fling(m_DragVelocity);
            if (IsScrolling)
            {
                NotifyObservers(eNotifyState.SCROLL_STARTED);
                return;
            }
        }
        if (m_SnapItems && !IsOnItem)
        {
            ScrollToNearest();
        }
    }

    /// <summary>
    /// Moves the list with a touch, its screen move turned into a world move through the GUI
    /// camera (1 pixel per unit without one).
    /// </summary>
    private void
    DragBy(TouchEvent evt)
    {
        Vector3 delta = evt.deltaPosition;
        Camera guiCamera = CameraManager.IsInstanceNull ? null : CameraManager.Instance.GUICamera;
        if (guiCamera != null)
        {
            Vector3 screen = guiCamera.WorldToScreenPoint(m_CenterPoint.position);
            screen.x = evt.position.x;
            screen.y = evt.position.y;
            delta = guiCamera.ScreenToWorldPoint(screen) - guiCamera.ScreenToWorldPoint(screen - delta);
        }

        float distance = -Vector3.Dot(delta, Axis);
        if (distance != 0f && m_ScrollBehaviour != null)
        {
            m_IsItemControllerMoved = true;
            m_ScrollBehaviour.Drag(distance);
            m_DragVelocity = Time.deltaTime > 0f ? distance / Time.deltaTime : 0f;
        }
    }

    #endregion
}
