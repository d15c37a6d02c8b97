/// <summary>
/// Joins an ITouchable to the TouchManager through its own TouchHandler.
/// </summary>
public class TouchableComponent
{
    protected TouchHandler m_TouchHandler;

    /// <param name="isWorldObject">True for an object of the 3D world, false for the interface.</param>
    public TouchableComponent(ITouchable touchable, bool isWorldObject = false)
    {
        m_TouchHandler = new TouchHandler(touchable, isWorldObject);
    }

    public TouchHandler
    getTouchHandler()
    {
        return m_TouchHandler;
    }

    public void
    RegisterTouchComponent()
    {
        TouchManager.Instance.RegisterHandler(m_TouchHandler);
    }

    public void
    RegisterTouchComponent(TouchHandler.Priority priority)
    {
        m_TouchHandler.priority = priority;
        RegisterTouchComponent();
    }

    public void
    UnregisterTouchComponent()
    {
        if (!TouchManager.IsInstanceNull)
        {
            TouchManager.Instance.UnregisterHandler(m_TouchHandler);
        }
    }
}
