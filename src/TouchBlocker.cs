using UnityEngine;

/// <summary>
/// While active, takes every interface touch over its colliders so nothing under it gets them.
/// </summary>
public class TouchBlocker : MonoBehaviour, ITouchable
{
    protected TouchableComponent m_TouchableComponent;

    protected void
    Awake()
    {
        m_TouchableComponent = new TouchableComponent(this);
        m_TouchableComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchableComponent.RegisterTouchComponent(TouchHandler.Priority.High);
    }

    protected void
    OnDestroy()
    {
        m_TouchableComponent.UnregisterTouchComponent();
    }

    public bool
    OnTouchBegan(TouchEvent evt)
    {
        return true;
    }

    public void
    OnTouchMoved(TouchEvent evt)
    {
    }

    public void
    OnTouchEnded(TouchEvent evt)
    {
    }
}
