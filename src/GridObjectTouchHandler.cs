/*
 * Passes touch input to a grid object only while the current builder mode reports build mode
 * active; otherwise touches are ignored and OnTouchBegan returns false. Initialize must run before
 * any touch arrives, since each handler calls into the grid object it stores. It builds and
 * registers a touch component set to swallow touches, accept multiple touches and take high
 * priority. The component is unregistered on re-initialization and when the behaviour is
 * destroyed.
 */
using UnityEngine;

public class GridObjectTouchHandler : MonoBehaviour, ITouchable
{
    [SerializeField]
    protected BoxCollider m_Collider;

    protected GridObject m_GridObject;
    protected Vector2 m_InitialTouchPosition;
    protected TouchableComponent m_TouchComponent;

    void OnDestroy()
    {
        UnregisterTouchComponent();
    }

    public virtual void Initialize(GridObject gridObject)
    {
        m_GridObject = gridObject;

        // Drops the earlier registration first so calling Initialize again leaves only the new
        // component registered.
        if (m_TouchComponent != null)
        {
            m_TouchComponent.UnregisterTouchComponent();
            m_TouchComponent = null;
        }

        m_TouchComponent = new TouchableComponent(this, true);
        m_TouchComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchComponent.getTouchHandler().m_HandleMultipleTouch = true;
        m_TouchComponent.getTouchHandler().priority = TouchHandler.Priority.High;
        m_TouchComponent.RegisterTouchComponent();
    }

    public virtual void UnregisterTouchComponent()
    {
        if (m_TouchComponent != null)
        {
            m_TouchComponent.UnregisterTouchComponent();
        }
    }

    public virtual void ActivateCollider(bool isActive)
    {
        // Nothing happens when no collider was assigned in the inspector.
        if (m_Collider != null)
        {
            m_Collider.enabled = isActive;
        }
    }

    public virtual bool OnTouchBegan(TouchEvent evt)
    {
        // With build mode off the touch is not passed on and false is returned without reaching
        // the grid object.
        if (ToolProvider.GetCurrentBuilderMode().IsBuildModeActive == false)
        {
            return false;
        }

        return m_GridObject.OnTouchBegan(evt);
    }

    public virtual void OnTouchMoved(TouchEvent evt)
    {
        if (ToolProvider.GetCurrentBuilderMode().IsBuildModeActive == false)
        {
            return;
        }

        m_GridObject.OnTouchMoved(evt);
    }


    public virtual void OnTouchEnded(TouchEvent evt)
    {
        if (ToolProvider.GetCurrentBuilderMode().IsBuildModeActive == false)
        {
            return;
        }

        m_GridObject.OnTouchEnded(evt);
    }
}
