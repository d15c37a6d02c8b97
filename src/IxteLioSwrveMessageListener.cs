/*
 * Pauses the game and stops touch handling while a Swrve in-app message is on screen, and restores
 * both when it is dismissed. Each flag records whether OnShow itself made that change, so a pause
 * or touch state that other code had already set is left as it was.
 */
using UnityEngine;
using Swrve.Messaging;

public class IxteLioSwrveMessageListener : ISwrveMessageListener
{
    #region Variables
    bool disabledTouchesBySwrve = false;
    bool isPausedBySwrve = false;
    #endregion

    #region Core
    public void OnShow(SwrveMessageFormat format)
    {
        if (!PauseManager.Instance.IsPaused)
        {
            isPausedBySwrve = true;
            PauseManager.Instance.Pause();
        }

        if (SingletonComponent<TouchManager>.Instance.IsHandlingTouches)
        {
            disabledTouchesBySwrve = true;
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        }
    }

    /// <summary>
    /// Nothing further is needed while the message stays on screen.
    /// </summary>
    public void OnShowing(SwrveMessageFormat format)
    {
    }

    public void OnDismiss(SwrveMessageFormat format)
    {
        // Undo only what OnShow changed for this message, then clear the flags.
        if (isPausedBySwrve)
        {
            isPausedBySwrve = false;
            PauseManager.Instance.Resume();
        }

        if (disabledTouchesBySwrve)
        {
            disabledTouchesBySwrve = false;
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
        }
    }
    #endregion
}
