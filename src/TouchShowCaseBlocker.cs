/*
 * On Start, registers at Medium priority as a touch target. Each touch begin notifies observers
 * with "ShowCaseTouched" and this instance while sending is enabled. Moves and ends do nothing.
 */
using UnityEngine;

public class TouchShowCaseBlocker : Subject, ITouchable
{
    protected TouchableComponent m_TouchableComponent;

    protected bool m_IsSendingEvent = true;

    private void Start()
    {
        m_TouchableComponent = new TouchableComponent(this, true);
        m_TouchableComponent.getTouchHandler().m_HandleMultipleTouch = true;
        m_TouchableComponent.RegisterTouchComponent(TouchHandler.Priority.Medium);
    }

    protected override void OnDestroy()
    {
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
            m_TouchableComponent = null;
        }

        base.OnDestroy();
    }

    public void SetSendEvent(bool isSendingEvent)
    {
        m_IsSendingEvent = isSendingEvent;
    }

    public bool OnTouchBegan(TouchEvent evt)
    {
        if ( m_IsSendingEvent )
        {
            NotifyObservers(new sNotification("ShowCaseTouched", new object[] { this }));
        }
        // Returns true whether or not the notification was sent.
        return true;
    }

    public void OnTouchMoved(TouchEvent evt)
    {
    }

    public void OnTouchEnded(TouchEvent evt)
    {
    }
}
