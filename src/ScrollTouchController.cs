using UnityEngine;

/// <summary>
/// Touch area of a scroll list (a collider behind its items): hands the touches it takes to its
/// ScrollItemController, which scrolls and passes this controller on to its observers.
/// </summary>
public class ScrollTouchController : MonoBehaviour, ITouchable
{
    /// <summary>
    /// TouchFail: the controller refused the touch.
    /// </summary>
    public enum TouchStates
    {
        None,
        TouchStart,
        TouchMove,
        TouchEnd,
        TouchFail
    }

    /// <summary>
    /// Defaults to the controller above this object.
    /// </summary>
    [SerializeField]
    protected ScrollItemController m_ScrollItemController;
    /// <summary>
    /// After the item containers, which take their touches first.
    /// </summary>
    [SerializeField]
    protected TouchHandler.Priority m_TouchPriority = TouchHandler.Priority.Low;

    private TouchableComponent m_TouchableComponent;
    private TouchStates m_TouchState;
    private TouchEvent m_CurrentTouch;

    public TouchStates TouchState { get { return m_TouchState; } }
    public TouchEvent CurrentTouch { get { return m_CurrentTouch; } }

    protected virtual void
    OnEnable()
    {
        if (m_ScrollItemController == null)
        {
            m_ScrollItemController = GetComponentInParent<ScrollItemController>();
        }
        m_TouchableComponent = new TouchableComponent(this);
        m_TouchableComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchableComponent.RegisterTouchComponent(m_TouchPriority);
    }

    protected virtual void
    OnDisable()
    {
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
            m_TouchableComponent = null;
        }
    }

    /// <summary>
    /// A disabled collider turns the touch area off.
    /// </summary>
    public bool
    OnTouchBegan(TouchEvent evt)
    {
        Collider area = GetComponent<Collider>();
        if (m_ScrollItemController == null || (area != null && !area.enabled))
        {
            return false;
        }

        m_CurrentTouch = evt;
        m_TouchState = TouchStates.TouchStart;
        if (m_ScrollItemController.OnTouchStart(this))
        {
            return true;
        }
        m_TouchState = TouchStates.TouchFail;
        return false;
    }

    public void
    OnTouchMoved(TouchEvent evt)
    {
        m_CurrentTouch = evt;
        m_TouchState = TouchStates.TouchMove;
        m_ScrollItemController.OnTouchMoved(this);
    }

    public void
    OnTouchEnded(TouchEvent evt)
    {
        m_CurrentTouch = evt;
        m_TouchState = TouchStates.TouchEnd;
        m_ScrollItemController.OnTouchEnd(this);
    }
}
