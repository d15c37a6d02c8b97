using UnityEngine;

/// <summary>
/// Yield instruction: the coroutine goes on at the next frame, or later while the PauseManager
/// is paused (a missing PauseManager counts as not paused). One instance may be yielded again
/// and again.
/// </summary>
public class WaitIfPaused : CustomYieldInstruction
{
    /// <summary>
    /// The flag the callers pass changes nothing here: every form waits the same way.
    /// </summary>
    public WaitIfPaused(bool aFlag = true)
    {
    }

    public override bool keepWaiting
    {
        get { return !PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused; }
    }
}
