using UnityEngine;

/// <summary>
/// Yield instruction: the coroutine goes on at a later frame (never the frame it yielded in), and
/// not while the PauseManager is paused (a missing PauseManager counts as not paused). One
/// instance may be yielded again and again.
/// </summary>
public class WaitIfPaused : CustomYieldInstruction
{
    /// <summary>
    /// Frame of the yield being waited on (-1 between yields) and of the last check.
    /// </summary>
    protected int m_YieldFrame = -1;
    protected int m_CheckFrame = -1;

    /// <summary>
    /// The flag the callers pass changes nothing here: every form waits the same way.
    /// </summary>
    public WaitIfPaused(bool aFlag = true)
    {
    }

    public override bool keepWaiting
    {
        get
        {
            int frame = Time.frameCount;
            // A wait not checked on this or the previous frame was left (its coroutine stopped).
            if (m_YieldFrame < 0 || (frame != m_CheckFrame && frame != m_CheckFrame + 1))
            {
                m_YieldFrame = frame;
            }
            m_CheckFrame = frame;
            if (frame == m_YieldFrame || (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused))
            {
                return true;
            }
            m_YieldFrame = -1;
            return false;
        }
    }
}
