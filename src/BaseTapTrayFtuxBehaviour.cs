/*
 * Runs a tutorial step that reveals one tray tab and waits for the player to tap it. Initialize
 * registers for tab notifications, closes the tray and locks the tabs; after
 * INITIAL_WAIT_DURATION, UnlockTray unlocks m_TrayToUnlock and starts the repeating tap hints.
 * When the tab controller reports that tray, the hints stop, touches are turned off, and after
 * POST_TRAY_TAPPED_WAIT_DURATION the step ends and unregisters. m_TrayToUnlock is never assigned
 * in this class, yet it decides which tab every step acts on.
 */
using System.Collections.Generic;

public abstract class BaseTapTrayFtuxBehaviour : BaseBuilderModeFtuxBehaviour
{
    protected static readonly Dictionary<GameEnums.eGridObjectType, string> UNLOCKED_TRAY_TO_APPEAR_VO_NAME = new Dictionary<GameEnums.eGridObjectType, string>()
{
    { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_APPEARS" },
    { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_APPEARS" },
    { GameEnums.eGridObjectType.TOY, "FTUX_ORANGETAB_APPEARS" },
    { GameEnums.eGridObjectType.TERRAIN, "FTUX_REDTAB_APPEARS" },
};

    protected static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_HINT_VO = new Dictionary<GameEnums.eGridObjectType, string>()
{
    { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_HINT" },
    { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_HINT" },
    { GameEnums.eGridObjectType.TOY, "FTUX_ORANGETAB_HINT" },
    { GameEnums.eGridObjectType.TERRAIN, "FTUX_REDTAB_HINT" }
};

    /// <summary>
    /// TOY has no entry, so tapping it plays no open voice-over and leaves the current one running.
    /// </summary>
    protected static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_OPEN_VO = new Dictionary<GameEnums.eGridObjectType, string>()
{
    { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_OPEN_A" },
    { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_OPEN_A" },
    { GameEnums.eGridObjectType.TERRAIN, "FTUX_REDTAB_OPEN_PAINT_SEQUENCE" }
};

    protected const int VO_HINT_THRESHOLD = 3;
    protected const float INITIAL_WAIT_DURATION = 0.75f;
    protected const float POST_TRAY_TAPPED_WAIT_DURATION = 0.5f;

    protected GameEnums.eGridObjectType m_TrayToUnlock;
    /// <summary>
    /// Counts tap-hint expiries; a voice-over hint plays each time the count reaches
    /// VO_HINT_THRESHOLD.
    /// </summary>
    protected int m_HintCounter;

    public override void Initialize()
    {
        m_FirstHintPlayed = false;

        m_FtuxController.GameUIController.TrayTabsController.RegisterObserver(this);

        ToolProvider.GetGameUIController().TrayController.CloseTray();

        // Locks and refreshes the tabs so the UI shows them locked before the unlock timer fires.
        ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();

        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        // The same m_WaitTimer is later rewired to EndFtuxBehaviour by StartPostTrayTapTimer.
        m_WaitTimer.m_OnDone = UnlockTray;
        m_WaitTimer.Start(INITIAL_WAIT_DURATION);
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // Only tray-type notifications from the tab controller matter; anything else gets base
        // handling only.
        if (subject is TrayTabsController && args is GameEnums.eGridObjectType)
        {
            GameEnums.eGridObjectType typeThatGotUnlocked = (GameEnums.eGridObjectType)args;

            if (typeThatGotUnlocked == m_TrayToUnlock)
                OnNewTrayTapped();
        }
    }

    protected override void EndFtuxBehaviour()
    {
        // Unregisters before the base end logic so that late tab notifications cannot trigger
        // OnNewTrayTapped again.
        m_FtuxController.GameUIController.TrayTabsController.UnregisterObserver(this);
        base.EndFtuxBehaviour();
    }

    protected virtual void UnlockTray()
    {
        m_FtuxController.GameUIController.TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        m_FtuxController.GameUIController.TrayTabsController.UnlockTabPanel(m_TrayToUnlock);
        m_FtuxController.GameUIController.TrayTabsController.RefreshTabPanels();
        m_FtuxController.GameUIController.TrayTabsController.OpenTabsPanel();
        m_FtuxController.GameUIController.TrayTabsController.PlayHint(TrayTabsController.TRAY_ID_TO_BUTTON_ID[m_TrayToUnlock]);

        // Restricts interaction to the target tab after the unlock, refresh and open steps have
        // run.
        m_FtuxController.GameUIController.TrayTabsController.RemoveAllInteractableTabs();
        m_FtuxController.GameUIController.TrayTabsController.AddInteractableTabs(m_TrayToUnlock);

        StartTapHintSequence(true);

        if (UNLOCKED_TRAY_TO_APPEAR_VO_NAME.ContainsKey(m_TrayToUnlock))
            VOController.PlayVoiceOver(UNLOCKED_TRAY_TO_APPEAR_VO_NAME[m_TrayToUnlock]);
    }

    protected virtual void StartTapHintSequence(bool firstTimeHint = false)
    {
        m_TapHintWaitTimer.Stop();
        m_TapHintWaitTimer.IsHandlingPauseManager = true;
        m_TapHintWaitTimer.m_OnDone = OnTapHintTimerDone;

        if (firstTimeHint)
            m_TapHintWaitTimer.Start(5f);
        else
            m_TapHintWaitTimer.Start(5f);

        // Starting at the threshold makes the first expiry play the voice-over hint. Trace: expiry
        // at 5 s takes the counter to 4, the hint plays and it resets to 0; later hints follow at
        // 20 s, 35 s and so on.
        m_HintCounter = VO_HINT_THRESHOLD;
    }

    protected virtual void OnTapHintTimerDone()
    {
        // The tab hint replays on every 5 s expiry, while the voice-over plays only on every
        // third.
        m_FtuxController.GameUIController.TrayTabsController.PlayHint(TrayTabsController.TRAY_ID_TO_BUTTON_ID[m_TrayToUnlock]);

        m_HintCounter++;

        if (m_HintCounter >= VO_HINT_THRESHOLD)
        {
            m_HintCounter = 0;

            if (!VOController.IsPlaying &&
                TRAY_ID_TO_HINT_VO.ContainsKey(m_TrayToUnlock))
            {
                VOController.StopCurrentVoiceOver();
                VOController.PlayVoiceOver(TRAY_ID_TO_HINT_VO[m_TrayToUnlock]);
            }
        }

        m_TapHintWaitTimer.Start(5f);
    }

    protected virtual void OnNewTrayTapped()
    {
        m_FtuxController.GameUIController.TrayTabsController.StopHint();

        // Clears the callback too, so the tap-hint loop cannot re-arm after the tap.
        m_TapHintWaitTimer.Stop();
        m_TapHintWaitTimer.m_OnDone = null;

        m_FtuxController.GameUIController.TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        m_FtuxController.GameUIController.TrayTabsController.UnlockTabPanel(m_TrayToUnlock);
        m_FtuxController.GameUIController.TrayTabsController.RefreshTabPanels();

        // Touches stay off until the next step turns them back on;
        // BaseDragItemFtuxBehaviour.Initialize does this.
        TouchManager.Instance.IsHandlingTouches = false;

        if (TRAY_ID_TO_OPEN_VO.ContainsKey(m_TrayToUnlock))
        {
            // Stops all voice-overs first, so the open clip replaces any hint or appear clip
            // instead of overlapping it.
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver(TRAY_ID_TO_OPEN_VO[m_TrayToUnlock]);
        }

        StartPostTrayTapTimer(POST_TRAY_TAPPED_WAIT_DURATION);
    }

    /// <summary>
    /// Reuses m_WaitTimer and replaces its UnlockTray callback with EndFtuxBehaviour, so the step
    /// ends after waitTime seconds.
    /// </summary>
    protected virtual void StartPostTrayTapTimer(float waitTime)
    {
        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = EndFtuxBehaviour;
        m_WaitTimer.Start(waitTime);
    }
}
