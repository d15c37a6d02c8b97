/*
 * Runs a builder-mode tutorial step in which the player drags items out of a tray, with a
 * progression panel, repeating tray-item shake hints and voice-over nudges when the player is
 * idle. Initialize subscribes to the builder mode's drag event, opens the panel and starts two
 * repeating timers: one for drag hints and one for shake hints. Each real drag resets the idle
 * tracking. EndFtuxBehaviour stops both timers and starts a coroutine that unsubscribes, waits for
 * the completion voice-over, hides the panel and only then runs the base end logic.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public abstract class BaseDragItemFtuxBehaviour : BaseBuilderModeFtuxBehaviour
{
    /// <summary>
    /// First-hint voice-over keys, looked up by the currently open tray; trays not listed here
    /// never get a first hint.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_FIRST_VO_HINT = new Dictionary<GameEnums.eGridObjectType, string>()
{
    { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_OPEN_B" },
    { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_OPEN_B" }
};

    /// <summary>
    /// Keys played once accumulated idle time reaches OTHER_HINT_TIME on the current tray.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_INACTIVITY_VO_HINT = new Dictionary<GameEnums.eGridObjectType, string>()
{
    { GameEnums.eGridObjectType.TRAIN, "FTUX_ENGINE_TRAY_B" },
    { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_OPEN_B" },
    { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_INACTIVE" },
    { GameEnums.eGridObjectType.TOY, "FTUX_ORANGETAB_INACTIVE" },
    { GameEnums.eGridObjectType.TERRAIN, "FTUX_REDTAB_HINT_PAINT" }
};

    /// <summary>
    /// Completion voice-over per FTUX type; an unlisted type gets a zero-second wait when
    /// voice-overs are enabled.
    /// </summary>
    protected static readonly Dictionary<GameEnums.eBuilderModeFTUXType, string> FTUX_TYPE_TO_COMPLETION_VO = new Dictionary<GameEnums.eBuilderModeFTUXType, string>()
{
    { GameEnums.eBuilderModeFTUXType.PLACE_ENGINE, "FTUX_ENGINE_TRAY_COMPLETE" },
    { GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY, "FTUX_YELLOWTAB_COMPLETE" },
    { GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS, "FTUX_ORANGETAB_COMPLETE" },
    { GameEnums.eBuilderModeFTUXType.PLACE_TERRAINS, "FTUX_REDTAB_COMPLETE" }
};

    protected const int PROGRESSION_TOTAL_COUNT = 3;
    /// <summary>
    /// Thresholds in seconds, compared against m_VoHintTimeCounter.
    /// </summary>
    private const float FIRST_HINT_TIME = 5f;
    private const float OTHER_HINT_TIME = 20f;

    /// <summary>
    /// Idle seconds summed from drag-hint timer periods. After a hint plays it is set to minus the
    /// clip length, so the clip's own playtime is not counted as idle time.
    /// </summary>
    protected float m_VoHintTimeCounter;
    /// <summary>
    /// Becomes non-null once the end sequence starts, so a second EndFtuxBehaviour call cannot
    /// start it again.
    /// </summary>
    protected StoppableCoroutine m_EndFtuxBehaviourCoroutine;
    protected List<GridObject> m_AttachedGridObjects = new List<GridObject>();
    protected int m_CurrentProgressionIndex;
    protected bool m_ShouldPlayFirstHint = true;
    protected Timer m_TrayItemShakeHintTimer = new Timer(0f);
    protected float m_FirstShakeHintWaitTime = 3f;
    protected float m_ShakeHintWaitTime = 3.5f;

    protected override void Update()
    {
        base.Update();
        // Advances the shake-hint timer each frame so its m_OnDone callback can fire.
        m_TrayItemShakeHintTimer.Update();
    }

    public override void Initialize()
    {
        m_FtuxController.GameUIController.TrayTabsController.RemoveAllInteractableTabs();

        // Resets the hint state so a reused behaviour starts again with the 5-second first hint
        // and a zero idle counter.
        m_FirstHintPlayed = false;
        m_VoHintTimeCounter = 0f;
        m_ShouldPlayFirstHint = true;

        TouchManager.Instance.IsHandlingTouches = true;
        // Undone in EndFtuxBehaviourSequence; without that, drags would keep reaching this
        // behaviour after it ends.
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectDragged += OnGridObjectDragged;
        TryOpenFtuxProgressionPanel();
        StartDragHint();

        // Stops the timer before rewiring it so a countdown from an earlier run cannot fire with
        // stale settings.
        m_TrayItemShakeHintTimer.Stop();
        m_TrayItemShakeHintTimer.IsHandlingPauseManager = true;
        m_TrayItemShakeHintTimer.m_OnDone = OnShakeTimerDone;
        m_TrayItemShakeHintTimer.Start(m_ShakeHintWaitTime);
    }

    protected override void EndFtuxBehaviour()
    {
        StopDragHint();
        StopShakeHints();

        m_AttachedGridObjects.Clear();

        // Later calls still stop the hints and clear the list, but they do not restart the
        // sequence.
        if (m_EndFtuxBehaviourCoroutine == null)
            m_EndFtuxBehaviourCoroutine = this.StartStoppableCoroutine(EndFtuxBehaviourSequence());
    }

    protected virtual IEnumerator EndFtuxBehaviourSequence()
    {
        // Unsubscribes first, so drags made during the completion voice-over no longer restart the
        // hint timers.
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectDragged -= OnGridObjectDragged;

        yield return new WaitForSeconds(PlayFtuxBehaviourCompletionVO());

        TryHideProgressionPanel();

        base.EndFtuxBehaviour();
    }

    /// <summary>
    /// Returns the seconds to wait. This is 0.5 when voice-over is off and 0 for types without a
    /// completion clip. Otherwise it is the completion clip's length plus the length of whatever
    /// VOController reports as current: a 2 s current clip and a 3 s completion clip give 5 s.
    /// </summary>
    protected float PlayFtuxBehaviourCompletionVO()
    {
        if (!AudioManager.Instance.IsVOEnabled)
            return 0.5f;

        if (FTUX_TYPE_TO_COMPLETION_VO.ContainsKey(m_FtuxType))
        {
            VOController.PlayVoiceOverQueuedOnce(FTUX_TYPE_TO_COMPLETION_VO[m_FtuxType]);
            float secondClipLength = 0f;

            if (!string.IsNullOrEmpty(VOController.CurrentVoiceOver))
                secondClipLength = VOController.GetClipLength(VOController.CurrentVoiceOver);

            return VOController.GetClipLength(FTUX_TYPE_TO_COMPLETION_VO[m_FtuxType]) + secondClipLength;
        }
        else
            return 0f;
    }

    protected virtual void StartDragHint()
    {
        m_DragHintWaitTimer.Stop();
        m_DragHintWaitTimer.IsHandlingPauseManager = true;
        m_DragHintWaitTimer.m_OnDone = OnDragHintTimerDone;

        // The first run waits 5 s and later runs wait 6 s.
        if (!m_FirstHintPlayed)
            m_DragHintWaitTimer.Start(5f);
        else
            m_DragHintWaitTimer.Start(6f);
    }

    protected virtual void StopDragHint()
    {
        m_DragHintWaitTimer.Stop();
        m_DragHintWaitTimer.m_OnDone = null;
    }

    /// <summary>
    /// Runs on each drag-hint expiry and always re-arms the timer for 10 s. Trace: the first expiry
    /// at 5 s plays the first hint and the counter becomes 5. Two more 10 s expiries take it to 25,
    /// which is at least 20, so the inactivity hint plays and the counter drops to minus that
    /// clip's length.
    /// </summary>
    protected virtual void OnDragHintTimerDone()
    {
        if (!m_FirstHintPlayed)
        {
            m_FirstHintPlayed = true;

            if (!VOController.IsPlaying &&
                TRAY_ID_TO_FIRST_VO_HINT.ContainsKey(ToolProvider.GetGameUIController().CurrentTrayID))
            {
                VOController.PlayVoiceOver(TRAY_ID_TO_FIRST_VO_HINT[ToolProvider.GetGameUIController().CurrentTrayID]);
                m_ShouldPlayFirstHint = false;
            }
        }

        m_VoHintTimeCounter += m_DragHintWaitTimer.StartTime;

        // Retry path for the first hint when a voice-over was already playing at the first expiry,
        // because m_ShouldPlayFirstHint is still true then.
        if (m_VoHintTimeCounter >= FIRST_HINT_TIME && m_ShouldPlayFirstHint &&
            TRAY_ID_TO_FIRST_VO_HINT.ContainsKey(ToolProvider.GetGameUIController().CurrentTrayID))
        {
            if (!VOController.IsPlaying)
            {
                VOController.PlayVoiceOver(TRAY_ID_TO_FIRST_VO_HINT[ToolProvider.GetGameUIController().CurrentTrayID]);
                m_ShouldPlayFirstHint = false;

                // A negative counter means the next hint must wait out the clip length plus the
                // usual threshold.
                m_VoHintTimeCounter = VOController.GetClipLength(TRAY_ID_TO_FIRST_VO_HINT[ToolProvider.GetGameUIController().CurrentTrayID]) * -1;
            }
        }
        else if (m_VoHintTimeCounter >= OTHER_HINT_TIME &&
            TRAY_ID_TO_INACTIVITY_VO_HINT.ContainsKey(ToolProvider.GetGameUIController().CurrentTrayID) &&
            !VOController.IsPlaying)
        {
            VOController.PlayVoiceOver(TRAY_ID_TO_INACTIVITY_VO_HINT[ToolProvider.GetGameUIController().CurrentTrayID]);
            m_VoHintTimeCounter = VOController.GetClipLength(TRAY_ID_TO_INACTIVITY_VO_HINT[ToolProvider.GetGameUIController().CurrentTrayID]) * -1;
        }

        m_DragHintWaitTimer.Start(10f);
    }

    protected virtual void OnGridObjectDragged(GridObject gridObject)
    {
        // Drags of the scroll controller's own hint object do not count as player activity.
        if (ToolProvider.GetGameUIController().TrayController.ScrollItemController.HintGridObject != null &&
            ToolProvider.GetGameUIController().TrayController.ScrollItemController.HintGridObject == gridObject)
            return;

        if (m_DragHintWaitTimer.IsStarted)
        {
            // Only a running timer is restarted at 6 s, so a stopped drag hint stays stopped.
            m_DragHintWaitTimer.Start(6f);

            if (m_VoHintTimeCounter > 0)
                m_VoHintTimeCounter = 0;
        }

        if (m_FirstHintPlayed && TouchManager.Instance.IsHandlingTouches)
            m_FtuxController.BulderScrollItemController.StopHint();

        // Zeroed unconditionally, which also discards a negative value set after a voice-over.
        m_VoHintTimeCounter = 0;
    }

    protected virtual void TryOpenFtuxProgressionPanel()
    {
        m_FtuxController.FtuxProgressionPanel.ShowPanel();
    }

    protected virtual void OnNewStepCompleted()
    {
        // Uses the index before it is incremented, so the first completed step marks check mark 0.
        m_FtuxController.FtuxProgressionPanel.TurnOnCheckMark(m_CurrentProgressionIndex);
        m_CurrentProgressionIndex++;
    }

    protected virtual void TryHideProgressionPanel()
    {
        this.StartStoppableCoroutine(HideProgressionPanel());
    }

    protected IEnumerator HideProgressionPanel()
    {
        m_FtuxController.FtuxProgressionPanel.HidePanel();
        // Waits 15% longer than the panel's animation duration so that progress is reset after the
        // hide animation ends.
        yield return new WaitForSeconds(m_FtuxController.FtuxProgressionPanel.Panel.m_AnimationDuration * 1.15f);
        m_FtuxController.FtuxProgressionPanel.ResetProgress();
    }

    /// <summary>
    /// Plays the shake hint and then re-arms itself, which loops every m_ShakeHintWaitTime seconds
    /// until StopShakeHints clears the callback.
    /// </summary>
    protected virtual void OnShakeTimerDone()
    {
        PlayTrayItemHint();

        m_TrayItemShakeHintTimer.Stop();
        m_TrayItemShakeHintTimer.IsHandlingPauseManager = true;
        m_TrayItemShakeHintTimer.m_OnDone = OnShakeTimerDone;
        m_TrayItemShakeHintTimer.Start(m_ShakeHintWaitTime);
    }

    protected virtual void PlayTrayItemHint()
    {
        GameEnums.eGridObjectType currentTrayType = ToolProvider.GetGameUIController().CurrentTrayID;

        // Needs an entry for the open tray in both the scroll controller and the FTUX data. It
        // overwrites the controller's hint item with the FTUX item before playing the shakes.
        if (ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType.ContainsKey(currentTrayType) &&
            Global.FTUXData.FTUX_TRAY_ITEMS.ContainsKey(currentTrayType))
        {
            ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType[currentTrayType] = Global.FTUXData.FTUX_TRAY_ITEMS[currentTrayType];
            ToolProvider.GetGameUIController().TrayController.ScrollItemController.PlayShakeHints();
        }
    }

    protected virtual void StopShakeHints()
    {
        m_TrayItemShakeHintTimer.Stop();
        // Clearing the callback as well as stopping the timer keeps the shake loop from re-arming.
        m_TrayItemShakeHintTimer.m_OnDone = null;
    }
}
