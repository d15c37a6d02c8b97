/*
 * Shows one data item's display object inside a list slot and turns the touches it receives into
 * state changes for its observers. Setting ScrollDataItem moves display objects between data items
 * and this container, and setting ScrollController swaps which controller observes it. A touch
 * registration exists only between Start (or a later OnEnable) and OnDisable or OnDestroy. Each
 * touch callback sums the distance moved, settles tap or drag, stores the event and notifies
 * observers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One slot of a scroll list: shows a data item's display object, takes the touches on its
/// collider and tells its observers (its controller) each touch state.
/// </summary>
public class ItemContainer : Subject, ITouchable
{
    public enum TouchStates
    {
        None,
        TouchStart,
        TouchMove,
        TouchEnd
    }

    /// <summary>
    /// How the last touch went: a tap, or a drag once it moved beyond TAP_DISTANCE pixels.
    /// </summary>
    public enum TouchSubStates
    {
        None,
        TouchTap,
        TouchDrag
    }

    /// <summary>
    /// The summed path length, not the straight distance from the start point, is compared: moves
    /// of 12 and 10 pixels give 22, a drag, even if the finger returns to where it began.
    /// </summary>
    private const float TAP_DISTANCE = 20f;

    public bool m_IsVertical;
    public string m_ItemId = string.Empty;

    [SerializeField]
    protected GameObject m_Item;
    protected ScrollDataItem m_ScrollDataItem;
    protected BaseItemController m_ScrollController;

    private TouchableComponent m_TouchableComponent;
    private TouchHandler.Priority m_TouchPriority = TouchHandler.Priority.Medium;
    private TouchEvent m_CurrentTouch;
    private float m_TouchDistance;
    private bool m_IsStarted;

    public TouchHandler.Priority TouchPriority { get { return m_TouchPriority; } set { m_TouchPriority = value; } }
    public bool HandleMultipleTouch { get; set; }
    public bool DetectButtons { get; set; }
    public TouchStates TouchState { get; private set; }
    public TouchSubStates TouchSubState { get; private set; }
    public TouchEvent CurrentTouch { get { return m_CurrentTouch; } }
    public GameObject Item { get { return m_Item; } set { m_Item = value; } }

    /// <summary>
    /// The controller observes its containers.
    /// </summary>
    public BaseItemController ScrollController
    {
        get { return m_ScrollController; }
        set
        {
            // The old controller is unregistered first so it stops receiving this slot's touch
            // states once replaced.
            if (m_ScrollController != null)
            {
                UnregisterObserver(m_ScrollController);
            }
            m_ScrollController = value;
            if (value != null)
            {
                RegisterObserver(value);
            }
        }
    }

    /// <summary>
    /// Showing an item takes its display object under this container; the one shown before goes
    /// back under its own item.
    /// </summary>
    public ScrollDataItem ScrollDataItem
    {
        get { return m_ScrollDataItem; }
        set
        {
            // The old display object is returned only if it is still this container's child; if
            // another container has already taken it, re-parenting here would pull it out of that
            // slot.
            if (m_Item != null && m_ScrollDataItem != null && m_Item == m_ScrollDataItem.m_ToBeDisplayed && m_Item.transform.parent == transform)
            {
                m_Item.transform.SetParent(m_ScrollDataItem.transform, false);
            }

            m_ScrollDataItem = value;
            // A null item clears the id to empty and leaves no display object.
            m_ItemId = value != null ? value.ItemId : string.Empty;
            m_Item = value != null ? value.m_ToBeDisplayed : null;
            if (m_Item != null)
            {
                m_Item.transform.SetParent(transform, false);
                // SetParent with false keeps the object's local values, so its position is reset
                // to sit at the container's origin.
                m_Item.transform.localPosition = Vector3.zero;
            }
            OnScrollDataItemChanged(value);
        }
    }

    #region Unity

    /// <summary>
    /// A copy made by Instantiate starts with its own observers and touch registration.
    /// </summary>
    protected virtual void
    Awake()
    {
        // A fresh list keeps a copy from sharing its source's observers; the controller reference
        // carried over is registered again.
        m_ObserverList = new List<IObserver>();
        RegisterObserver(m_ScrollController);
        // Cleared so the copy never unregisters a touch component that belongs to its source.
        m_TouchableComponent = null;
        m_IsStarted = false;
    }

    protected virtual void
    Start()
    {
        m_IsStarted = true;
        RegisterTouch();
    }

    protected virtual void
    OnEnable()
    {
        // The first OnEnable runs before Start, which does the registering, so only later enables
        // register here.
        if (m_IsStarted)
        {
            RegisterTouch();
        }
    }

    protected virtual void
    OnDisable()
    {
        UnregisterTouch();
    }

    protected override void
    OnDestroy()
    {
        UnregisterTouch();
        base.OnDestroy();
    }

    #endregion

    protected virtual void
    OnScrollDataItemChanged(ScrollDataItem dataItem)
    {
    }

    private void
    RegisterTouch()
    {
        // Dropping any existing registration first keeps at most one touch component per
        // container.
        UnregisterTouch();
        m_TouchableComponent = new TouchableComponent(this);
        m_TouchableComponent.getTouchHandler().m_HandleMultipleTouch = HandleMultipleTouch;
        m_TouchableComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchableComponent.RegisterTouchComponent(m_TouchPriority);
    }

    private void
    UnregisterTouch()
    {
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
            m_TouchableComponent = null;
        }
    }

    #region ITouchable

    public virtual bool
    OnTouchBegan(TouchEvent evt)
    {
        m_TouchDistance = 0f;
        // Reset on each new touch so the previous touch's distance and tap or drag result do not
        // carry over.
        TouchSubState = TouchSubStates.None;
        SetTouchState(TouchStates.TouchStart, evt);
        return true;
    }

    public virtual void
    OnTouchMoved(TouchEvent evt)
    {
        m_TouchDistance += evt.deltaPosition.magnitude;
        if (m_TouchDistance > TAP_DISTANCE)
        {
            TouchSubState = TouchSubStates.TouchDrag;
        }
        SetTouchState(TouchStates.TouchMove, evt);
    }

    public virtual void
    OnTouchEnded(TouchEvent evt)
    {
        // A touch that never passed TAP_DISTANCE ends as a tap; one that became a drag stays a
        // drag.
        if (TouchSubState == TouchSubStates.None)
        {
            TouchSubState = TouchSubStates.TouchTap;
        }
        SetTouchState(TouchStates.TouchEnd, evt);
    }

    private void
    SetTouchState(TouchStates state, TouchEvent evt)
    {
        // The event is stored before notifying, because observers get only the state and read the
        // touch from CurrentTouch.
        m_CurrentTouch = evt;
        TouchState = state;
        NotifyObservers(state);
    }

    #endregion
}
