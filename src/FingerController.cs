/*
 * Keeps one FingerComponent per touch on the screen, refreshed every frame by Update through
 * UpdateFingers from Unity's touches. Fingers are handed out by GetFinger or GetAvailableFinger,
 * which record them as taken until SetFingerAvailable returns them. A touch that ends or is
 * cancelled drops its finger from both lists and runs the finger's end callback.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the fingers on the touch screen. A finger handed out (GetFinger, GetAvailableFinger)
/// stays taken until SetFingerAvailable gives it back.
/// </summary>
public class FingerController : MonoBehaviour
{
    protected List<FingerComponent> m_Fingers = new List<FingerComponent>();
    protected List<FingerComponent> m_TakenFingers = new List<FingerComponent>();

    public bool FingerIsAvailable { get { return m_Fingers.Exists(f => !m_TakenFingers.Contains(f)); } }

    protected void
    Update()
    {
        UpdateFingers();
    }

    /// <summary>
    /// Adds the new touches, moves the held ones and ends those that left the screen.
    /// </summary>
    public void
    UpdateFingers()
    {
        foreach (Touch touch in Input.touches)
        {
            FingerComponent finger = m_Fingers.Find(f => f.FingerId == touch.fingerId);
            // Canceled counts as ending, like Ended; an ending touch whose finger was never
            // recorded is skipped, so no finger is created only to be ended.
            bool isEnding = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            if (finger == null && !isEnding)
            {
                m_Fingers.Add(new FingerComponent(touch.fingerId, touch.position));
            }
            else if (finger != null)
            {
                finger.UpdatePosition(touch.position);
                if (isEnding)
                {
                    // The finger leaves both lists before End runs its callback, so the callback
                    // finds it neither held nor available.
                    m_Fingers.Remove(finger);
                    m_TakenFingers.Remove(finger);
                    finger.End();
                }
            }
        }
    }

    public FingerComponent
    GetFinger(int fingerId)
    {
        // An already taken finger is returned too, without being added twice; null when no current
        // touch has this id.
        FingerComponent finger = m_Fingers.Find(f => f.FingerId == fingerId);
        if (finger != null && !m_TakenFingers.Contains(finger))
        {
            m_TakenFingers.Add(finger);
        }
        return finger;
    }

    public FingerComponent
    GetAvailableFinger()
    {
        // Fingers are kept in arrival order, so the oldest untaken one is handed out.
        FingerComponent finger = m_Fingers.Find(f => !m_TakenFingers.Contains(f));
        if (finger != null)
        {
            m_TakenFingers.Add(finger);
        }
        return finger;
    }

    public void
    SetFingerAvailable(FingerComponent finger)
    {
        m_TakenFingers.Remove(finger);
    }
}
