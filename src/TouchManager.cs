using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the touch screen each frame and hands each touch to the registered handlers. A new touch
/// is offered to the handlers in the order the finger's ray meets them until one that swallows
/// touches takes it; its moves and its end go to every handler that took it.
/// </summary>
public class TouchManager : SingletonComponent<TouchManager>
{
    protected List<TouchHandler> m_Handlers = new List<TouchHandler>();
    /// <summary>
    /// Live touches by finger id: the handlers that took them and their last event.
    /// </summary>
    protected Dictionary<int, List<TouchHandler>> m_TouchTakers = new Dictionary<int, List<TouchHandler>>();
    protected Dictionary<int, TouchEvent> m_LastEvents = new Dictionary<int, TouchEvent>();

    /// <summary>
    /// While false, new touches are not offered to anyone; live touches still move and end.
    /// </summary>
    public bool IsHandlingTouches { get; set; } = true;

    public void
    RegisterHandler(TouchHandler handler)
    {
        if (!m_Handlers.Contains(handler))
        {
            m_Handlers.Add(handler);
        }
    }

    public void
    UnregisterHandler(TouchHandler handler)
    {
        m_Handlers.Remove(handler);
        foreach (List<TouchHandler> takers in m_TouchTakers.Values)
        {
            takers.Remove(handler);
        }
    }

    protected virtual void
    Update()
    {
        UpdateTouchInput(null);
    }

    /// <summary>
    /// Hands out this frame's touches, each first passed through modifier when one is given.
    /// </summary>
    public void
    UpdateTouchInput(Func<TouchEvent, TouchEvent> modifier)
    {
        foreach (Touch touch in Input.touches)
        {
            TouchEvent evt = new TouchEvent();
            evt.fingerId = touch.fingerId;
            evt.position = touch.position;
            evt.deltaPosition = touch.deltaPosition;
            evt.deltaTime = Time.deltaTime;
            evt.tapCount = touch.tapCount;
            evt.phase = touch.phase;
            Dispatch(modifier != null ? modifier(evt) : evt);
        }
    }

    /// <summary>
    /// Every live touch ends for the handlers holding it.
    /// </summary>
    public void
    CancelAllTouches()
    {
        foreach (int fingerId in m_TouchTakers.Keys.ToList())
        {
            CancelTouch(fingerId);
        }
    }

    protected void
    CancelTouch(int fingerId)
    {
        TouchEvent evt = m_LastEvents[fingerId];
        evt.phase = TouchPhase.Canceled;
        List<TouchHandler> takers = m_TouchTakers[fingerId];
        m_TouchTakers.Remove(fingerId);
        m_LastEvents.Remove(fingerId);
        foreach (TouchHandler handler in takers)
        {
            handler.FingerCancel(evt);
        }
    }

    protected void
    Dispatch(TouchEvent evt)
    {
        List<TouchHandler> takers;
        if (evt.phase == TouchPhase.Began)
        {
            if (m_TouchTakers.ContainsKey(evt.fingerId))
            {
                CancelTouch(evt.fingerId);
            }
            if (!IsHandlingTouches)
            {
                return;
            }

            takers = new List<TouchHandler>();
            m_TouchTakers[evt.fingerId] = takers;
            m_LastEvents[evt.fingerId] = evt;
            // The touch goes to what the finger's ray meets first, through the interface camera (it
            // draws over the others) before the others, then to handlers that take touches
            // anywhere; priority decides between equals.
            List<Collider> hits = TouchHandler.FirstHits(evt.position);
            foreach (TouchHandler handler in m_Handlers.OrderBy(h => h.HitOrder(hits)).ThenBy(h => h.priority).ToList())
            {
                if (!handler.FingerBegin(evt))
                {
                    continue;
                }
                takers.Add(handler);
                if (handler.m_HandleMultipleTouch && handler.m_CancelPreviousTouches)
                {
                    EndOtherTouches(handler, evt.fingerId);
                }
                if (handler.m_swallowsTouches)
                {
                    break;
                }
            }
            return;
        }

        if (!m_TouchTakers.TryGetValue(evt.fingerId, out takers))
        {
            return;
        }
        m_LastEvents[evt.fingerId] = evt;
        if (evt.phase == TouchPhase.Moved)
        {
            foreach (TouchHandler handler in takers.ToList())
            {
                handler.FingerMove(evt);
            }
        }
        else if (evt.phase == TouchPhase.Ended)
        {
            m_TouchTakers.Remove(evt.fingerId);
            m_LastEvents.Remove(evt.fingerId);
            foreach (TouchHandler handler in takers)
            {
                handler.FingerEnd(evt);
            }
        }
        else if (evt.phase == TouchPhase.Canceled)
        {
            CancelTouch(evt.fingerId);
        }
    }

    protected void
    EndOtherTouches(TouchHandler handler, int fingerId)
    {
        foreach (KeyValuePair<int, List<TouchHandler>> touch in m_TouchTakers.ToList())
        {
            if (touch.Key != fingerId && touch.Value.Remove(handler))
            {
                TouchEvent evt = m_LastEvents[touch.Key];
                evt.phase = TouchPhase.Canceled;
                handler.FingerCancel(evt);
            }
        }
    }
}
