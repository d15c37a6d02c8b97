/*
 * Turns touches on this object into swipe events. Awake registers it with the touch system using
 * the serialized handler parameters. Each move forwards its delta as a swipe-move event. Once
 * travel from the start passes the maximum threshold, a swipe fires mid-drag and measuring
 * restarts from that point. Lifting the finger fires a last swipe if the travel exceeds the
 * minimum threshold.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class OnSwipeEvent : UnityEvent<Vector2>
{
}

[Serializable]
public class OnSwipeMoveEvent : UnityEvent<Vector2>
{
}

public class SwipeComponent : MonoBehaviour, ITouchable
{
    [HeaderAttribute("Events")]
    [SerializeField]
    protected OnSwipeEvent m_OnSwipeEvent;
    [SerializeField]
    protected OnSwipeMoveEvent m_OnSwipeMoveEvent;

    /// <summary>
    /// Only each threshold's length counts, compared squared; the default maximum of (50,50) means
    /// about 70.7 units.
    /// </summary>
    [HeaderAttribute("On Swipe Thresholds")]
    [SerializeField]
    Vector2 m_MinThreshold = Vector2.zero;
    [SerializeField]
    Vector2 m_MaxThreshold = Vector2.one * 50;

    [HeaderAttribute("TouchComponent Variables")]
    [SerializeField]
    TouchHandlerParameters m_TouchHandlerParameters = new TouchHandlerParameters();

    Vector2 m_TouchStartPosition;
    Vector2 m_TouchEndPosition;
    Vector2 m_SwipeVector;

    protected TouchableComponent m_TouchableComponent;

    void Awake()
    {
        RegisterTouchableComponent();
    }

    void OnDestroy()
    {
        UnregisterTouchableComponent();
        // Later trigger calls then fall through their null checks.
        m_OnSwipeEvent = null;
        m_OnSwipeMoveEvent = null;
    }

    protected void TriggerSwipe()
    {
        if (m_OnSwipeEvent != null)
        {
            // The strict comparison means that even a zero minimum ignores a touch that ends where
            // it started.
            float vectDistance = Vector2.SqrMagnitude(m_TouchEndPosition - m_TouchStartPosition);
            if (vectDistance > Vector2.SqrMagnitude(m_MinThreshold))
                m_OnSwipeEvent.Invoke(m_TouchEndPosition - m_TouchStartPosition);
        }
    }

    protected void TriggerSwipeMove(Vector2 delta)
    {
        if (m_OnSwipeMoveEvent != null)
            m_OnSwipeMoveEvent.Invoke(delta);
    }

    void RegisterTouchableComponent()
    {
        if (m_TouchableComponent != null)
        {
            UnregisterTouchableComponent();
        }

        m_TouchableComponent = new TouchableComponent(this, true);

        m_TouchableComponent.RegisterTouchComponent(m_TouchHandlerParameters.m_Priority);

        m_TouchableComponent.getTouchHandler().m_swallowsTouches = m_TouchHandlerParameters.m_SwallowsTouches;
        m_TouchableComponent.getTouchHandler().m_HandleMultipleTouch = m_TouchHandlerParameters.m_HandleMultipleTouch;
        m_TouchableComponent.getTouchHandler().m_CancelPreviousTouches = m_TouchHandlerParameters.m_CancelPreviousTouches;
    }

    void UnregisterTouchableComponent()
    {
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
            m_TouchableComponent = null;
        }
    }

    public bool OnTouchBegan(TouchEvent evt)
    {
        m_TouchStartPosition = evt.position;
        return true;
    }

    public void OnTouchMoved(TouchEvent evt)
    {
        // If vector distance between current and start input more than max threshold
        if (Vector2.SqrMagnitude(evt.position - m_TouchStartPosition) > Vector2.SqrMagnitude(m_MaxThreshold))
        {
            // With the default maximum, a move of (60,40) gives 3600+1600 = 5200, which is above
            // 5000. A swipe of (60,40) therefore fires, and the next swipe is measured from there.
            m_TouchEndPosition = evt.position;
            TriggerSwipe();

            //reset the start position
            m_TouchStartPosition = m_TouchEndPosition;
            // A touch that then ends at this same point measures zero travel, so no second swipe
            // fires.
            m_TouchEndPosition = Vector3.zero;
        }
        TriggerSwipeMove(evt.deltaPosition);
    }

    public void OnTouchEnded(TouchEvent evt)
    {
        m_TouchEndPosition = evt.position;
        TriggerSwipe();
    }
}
