/*
 * Runs the last builder tutorial step. It clears the tray, opens the train buttons and plays a
 * voice-over, then repeats a button hint until the train button is pressed. After that it opens
 * the return panel and repeats a tap hint until the return button ends the behaviour. Both panels
 * notify this class through OnNotify, and the observers are removed in EndFtuxBehaviour. One
 * accumulated counter spaces out the repeated voice prompts for both hints.
 */
using TelraTia.Extensions;
using UnityEngine;

public class FreeFormFtuxBehaviour : BaseBuilderModeFtuxBehaviour
{
    private const float TRAIN_BUTTON_HINT_TIME = 15f;
    private const float RETURN_PANEL_OPEN_DELAY = 2.5f;
    private const float RETURN_TO_MAIIN_MENU_DELAY = 5f;
    private const float RETURN_PANEL_TAP_HINT_TIME = 8f;
    private const float RETURN_PANEL_VO_HINT_TIME = 30f;
    /// <summary>
    /// Fraction of the intro clip played before the first button hint. An 8 second clip gives a 5
    /// second delay.
    /// </summary>
    private const float DRIVERMODE_TAP_HINT_DELAY_RATIO = .625f;

    /// <summary>
    /// Seconds counted toward replaying a prompt voice-over. It can be negative so that a clip's
    /// own length must pass first.
    /// </summary>
    private float m_VoHintTimeCounter = 0f;
    /// <summary>
    /// Guards against handling the train button more than once.
    /// </summary>
    private bool m_TrainButtonPressed = false;

    public override void Initialize()
    {
        // move tray tabs away and close the tray
        ToolProvider.GetGameUIController().TrayTabsController.RemoveAllInteractableTabs();
        // Observers are registered here and removed in EndFtuxBehaviour.
        ToolProvider.GetGameUIController().TrainButtonsPanelController.RegisterObserver(this);
        ToolProvider.GetGameUIController().ReturnPanel.RegisterObserver(this);

        ToolProvider.GetGameUIController().TrainButtonsPanelController.OpenPanel();
        VOController.StopAllVoiceOvers();
        VOController.PlayVoiceOver("FTUX_DRIVER_APPEARS");

        ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
        ToolProvider.GetGameUIController().TrayController.CloseTray();

        // wait a bit before starting hint timer
        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = OnTrainButtonHintTimerEnd;
        m_WaitTimer.Start(VOController.GetClipLength("FTUX_DRIVER_APPEARS") * DRIVERMODE_TAP_HINT_DELAY_RATIO);
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is TrainButtonsPanelController == true)
        {
            // The cast assumes every notification from these panels carries an sNotification.
            sNotification notification = (sNotification)args;
            if (notification.Key == @"ButtonPressed")
            {
                OnTrainButtonPressed();
            }
        }
        else if (subject is ReturnPanel == true)
        {
            sNotification notification = (sNotification)args;
            if (notification.Key == @"ReturnButtonPressed")
            {
                OnReturnButtonPressed();
            }
        }
    }

    protected override void EndFtuxBehaviour()
    {
        ToolProvider.GetCurrentBuilderMode().AmbienceController.ForceStopWaves();
        ToolProvider.GetGameUIController().TrainButtonsPanelController.UnregisterObserver(this);
        ToolProvider.GetGameUIController().ReturnPanel.UnregisterObserver(this);

        base.EndFtuxBehaviour();
    }

    protected override void SetupFtuxBehaviour()
    {
        m_FtuxType = GameEnums.eBuilderModeFTUXType.FREE_FORM;
        m_NextFtuxType = GameEnums.eBuilderModeFTUXType.NONE;
        m_InitialTrayType = GameEnums.eGridObjectType.TERRAIN;
    }

    private void OnTrainButtonHintTimerEnd()
    {
        ToolProvider.GetGameUIController().TrainButtonsPanelController.PlayButtonHint(GameEnums.eEngineId.LORVOLIA_CLASSIC);

        // Adds the tap timer's start time on each tick. If that time is the 15 seconds passed to
        // Start, then after a 6 second prompt the counter goes -6, 9, 24, so the prompt plays
        // again on the second tick.
        m_VoHintTimeCounter += m_TapHintWaitTimer.StartTime;
        // Skipped while any voice-over is playing, so the prompt never cuts into another clip.
        if (m_VoHintTimeCounter >= TRAIN_BUTTON_HINT_TIME && VOController.IsPlaying == false)
        {
            VOController.PlayVoiceOver("FTUX_DRIVER_INACTIVE");
            m_VoHintTimeCounter = VOController.GetClipLength("FTUX_DRIVER_INACTIVE") * -1f;
        }

        m_TapHintWaitTimer.Stop();
        m_TapHintWaitTimer.IsHandlingPauseManager = true;
        m_TapHintWaitTimer.m_OnDone = OnTrainButtonHintTimerEnd;
        // Re-arms itself with its own callback, so the hint repeats until OnTrainButtonPressed
        // clears the callback.
        m_TapHintWaitTimer.Start(TRAIN_BUTTON_HINT_TIME);
    }

    private void OnTrainButtonPressed()
    {
        if (m_TrainButtonPressed == false)
        {
            m_TrainButtonPressed = true;
            m_TapHintWaitTimer.Stop();
            // Clearing the callback stops the hint loop from re-arming.
            m_TapHintWaitTimer.m_OnDone = null;
            ToolProvider.GetGameUIController().TrainButtonsPanelController.StopHint();
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver("FTUX_DRIVER_TRANSITION");

            m_WaitTimer.Stop();
            m_WaitTimer.IsHandlingPauseManager = true;
            m_WaitTimer.m_OnDone = OpenReturnPanel;
            m_WaitTimer.Start(RETURN_PANEL_OPEN_DELAY);
        }
    }

    private void OpenReturnPanel()
    {
        ToolProvider.GetGameUIController().ReturnPanel.Open();
        VOController.PlayVoiceOver("FTUX_DRIVER_COMPLETE");

        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = PlayReturnPanelHint;
        m_WaitTimer.Start(1f);
    }

    private void PlayReturnPanelHint()
    {
        ToolProvider.GetGameUIController().ReturnPanel.PlayTapHint();

        // Keeps adding to the counter carried over from the train-button stage. It resets to 0
        // after each replay, so later replays need 30 seconds of ticks.
        m_VoHintTimeCounter += m_TapHintWaitTimer.StartTime;
        if (m_VoHintTimeCounter >= RETURN_PANEL_VO_HINT_TIME && VOController.IsPlaying == false)
        {
            VOController.PlayVoiceOver("FTUX_DRIVER_COMPLETE");
            m_VoHintTimeCounter = 0f;
        }

        m_TapHintWaitTimer.Stop();
        m_TapHintWaitTimer.IsHandlingPauseManager = true;
        m_TapHintWaitTimer.m_OnDone = PlayReturnPanelHint;
        // Repeats every 8 seconds until OnReturnButtonPressed clears the callback.
        m_TapHintWaitTimer.Start(RETURN_PANEL_TAP_HINT_TIME);
    }

    private void OnReturnButtonPressed()
    {
        m_TapHintWaitTimer.Stop();
        m_TapHintWaitTimer.m_OnDone = null;
        ToolProvider.GetGameUIController().ReturnPanel.StopTapHint();
        VOController.StopAllVoiceOvers();
        VOController.PlayVoiceOver("FTUX_COMPLETE_A");

        EndFtuxBehaviour();
    }
}
