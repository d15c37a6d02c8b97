/*
 * Shows a scrollable tray of builder items for one grid object type at a time, with a matching
 * background sprite and ghost-object previews in the current builder mode. Initialize registers
 * for train notifications, assigns the first tray id and then opens or closes the tray. Switching
 * trays goes through AssignTrayId and then RefreshTray. RefreshTray subscribes a handler to the
 * panel animation event and hides the panel; the handler repopulates and reshows the tray after
 * the hide, and on the later show it unsubscribes itself and fires m_OnTrayRefreshed once. Both
 * timers only advance from Update.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using TelraTia.Extensions;



using UnityEngine;

/// <summary>
/// Concrete UI panel class for the tray ui panel.
/// </summary>
public class Tray : UIPanel
{
    #region Declaration
    /// <summary>
    /// Background sprite name for each tray type; UpdateBackgroundSprite indexes this directly, so
    /// a tray id without an entry throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_BACKGROUND_DICTIONARY = new Dictionary<GameEnums.eGridObjectType, string>()
    {
        { GameEnums.eGridObjectType.TOY, "HouseTray" },
        { GameEnums.eGridObjectType.STUNT, "StuffTray" },
        { GameEnums.eGridObjectType.TERRAIN, "WeatherTray" },
        { GameEnums.eGridObjectType.TRACK, "TrackTray" },
        { GameEnums.eGridObjectType.TRAIN, "TrainTray" }
    };

    /// <summary>
    /// One-shot callback: invoked and then set to null once a refreshed tray finishes its show
    /// animation, and also cleared in OnDestroy.
    /// </summary>
    public System.Action m_OnTrayRefreshed;

    [Header("Scroll Item Controller Components")]
    [SerializeField] private BuilderScrollItemController m_ScrollItemController = null;
    [SerializeField] private BuilderTrayItemManager m_ItemManager = null;

    [Header("Visual Component")]
    [SerializeField] private BudgeSprite m_BackgroundSprite = null;
    [SerializeField] private BudgeSprite m_BackgroundSpriteBottom = null;

    /// <summary>
    /// Shared by RefreshTray's 0.85 s delay before hiding and OnTrayClosedRefreshSelf's 0.25 s
    /// delay before showing; each user stops it and replaces m_OnDone first, so only the most
    /// recent callback fires.
    /// </summary>
    private Timer m_WaitTimer = new Timer(0f);
    /// <summary>
    /// Restarted in Initialize with ResetShouldPlayScrollHint as its completion callback.
    /// </summary>
    private Timer m_ResetTrayScrollHintTimer = new Timer(600f);

    private GameEnums.eGridObjectType m_TrayId;
    /// <summary>
    /// Set by AssignTrayId before m_TrayId changes, so HideTray can hide the ghosts of the tray
    /// being left rather than the incoming one.
    /// </summary>
    private GameEnums.eGridObjectType m_LastTrayId;
    private BudgeSpriteAtlasData m_AtlasData;

    /// <summary>
    /// Item id to snap to when each tray opens; only TERRAIN starts with one.
    /// SaveTraySnappedItemIndex overwrites the outgoing tray's entry with its selected item id,
    /// since an empty string passes its null check, so any tray reopens at its last selection.
    /// </summary>
    private Dictionary<GameEnums.eGridObjectType, string> TRAY_TO_SNAP_ITEM = new Dictionary<GameEnums.eGridObjectType, string>()
        {
            {GameEnums.eGridObjectType.TOY, string.Empty},
            {GameEnums.eGridObjectType.STUNT, string.Empty},
            {GameEnums.eGridObjectType.TERRAIN, "Water"},
            {GameEnums.eGridObjectType.TRACK, string.Empty },
            {GameEnums.eGridObjectType.TRAIN, string.Empty }
        };

    public GameEnums.eGridObjectType TrayId { get { return m_TrayId; } }
    public BuilderScrollItemController ScrollItemController { get { return m_ScrollItemController; } }
    #endregion


    #region Base Method Overrides
    /// <summary>
    /// OnPanelAnimationDone stays subscribed for the panel's lifetime, unlike the refresh handlers,
    /// which remove themselves.
    /// </summary>
    protected void Awake()
    {
        m_HideOnStart = true;

        m_PanelAnimationCompleteDelegate += new UIPanel.PanelAnimationCompleteDelegate(OnPanelAnimationDone);
    }

    /// <summary>
    /// Without these ticks no delayed hide or show in the refresh flow would ever run.
    /// </summary>
    protected void Update()
    {
        m_WaitTimer.Update();
        m_ResetTrayScrollHintTimer.Update();
    }

    protected override void OnDestroy()
    {
        // Also drops train and builder-mode registrations; the TrainController registration is
        // skipped when no builder mode is current.
        base.OnDestroy();

        m_PanelAnimationCompleteDelegate -= new UIPanel.PanelAnimationCompleteDelegate(OnPanelAnimationDone);

        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
        }

        ToolProvider.UnRegisterObserverFromAllBuilderModes(this);

        m_OnTrayRefreshed = null;
    }
    #endregion


    #region Public Methods
    /// <summary>
    /// Called only once by the tray controller to initially setup the tray component.
    /// </summary>
    /// <param name="trayId">The first tray id that the tray shows.</param>
    /// <param name="atlasData">Reference to the loaded atlas asset data to be assigned to the icons.</param>
    /// <param name="refreshImmediately">Boolean flag that determines wether the tray is animated, or just re-populated immediately.</param>
    public void Initialize(GameEnums.eGridObjectType trayId, BudgeSpriteAtlasData atlasData, bool refreshImmediately = false, bool hideAtStart = false)
    {
        // Dereferences the current builder mode without a null check, so one must exist before
        // Initialize. Registering is what lets OnNotify receive train updates.
        ToolProvider.GetCurrentBuilderMode().TrainController.RegisterObserver(this);

        AssignTrayId(trayId, atlasData, refreshImmediately);

        if (hideAtStart)
        {
            CloseTray();
        }
        else
        {
            OpenTray();
        }

        // Stopped before being configured so a repeated Initialize restarts the 600-second count
        // from zero.
        m_ResetTrayScrollHintTimer.Stop();
        m_ResetTrayScrollHintTimer.IsHandlingPauseManager = true;
        m_ResetTrayScrollHintTimer.m_OnDone = new Timer.OnDone(ResetShouldPlayScrollHint);
        m_ResetTrayScrollHintTimer.Start();
    }


    /// <summary>
    /// Opens this tray, and updates all content such as background and icons.
    /// </summary>
    public void OpenTray()
    {
        // Repopulates and reskins before either show path, so the tray is never shown with the
        // previous tray's icons.
        RefreshTrayIcons();
        UpdateBackgroundSprite();

        var currentItemId = string.Empty;
        // Same condition as in OnPanelAnimationDone: the scroll hint plays only while this tray's
        // flag is false, outside blueprint mode and while FTUX is not active.
        // HAS_SCROLL_HINT_PLAYED_ON_TRAY is indexed directly by tray id.
        if (!Global.HintData.HAS_SCROLL_HINT_PLAYED_ON_TRAY[m_TrayId] && ToolProvider.GetCurrentBuilderMode() != null
            && !ToolProvider.GetCurrentBuilderMode().IsBlueprint && ToolProvider.GetBuilderModeFtuxController() != null
            && !ToolProvider.GetBuilderModeFtuxController().FtuxActivated)
        {
            this.StartStoppableCoroutine(OpenTrayWithScrollHint(), true);
        }
        else
        {
            // Show can ignore the call outside build mode or the builder and age-gate views.
            Show(true);

            this.m_ScrollItemController.StartHintTimer();

            // Check the flag for tray items that need to be snapped;
            if (TRAY_TO_SNAP_ITEM.ContainsKey(m_TrayId) && !string.IsNullOrEmpty(TRAY_TO_SNAP_ITEM[m_TrayId]))
            {
                currentItemId = TRAY_TO_SNAP_ITEM[m_TrayId];
                this.m_ScrollItemController.SnapToItem(currentItemId);
            }
        }

        // currentItemId is still empty on the hint path and when the tray has no remembered snap
        // item.
        ToolProvider.GetCurrentBuilderMode().ShowGhostObject(currentItemId, m_TrayId);
    }


    /// <summary>
    /// Simply hides the tray and stops hint timer if active.
    /// </summary>
    public void CloseTray()
    {
        Hide(true);
        // Uses the current tray id, unlike HideTray, which is called after AssignTrayId has
        // already moved m_TrayId.
        ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects("HideMe", m_TrayId);
        ToolProvider.GetCurrentBuilderMode().HideVisibleGhostObjects(m_TrayId);
        m_ScrollItemController.StopHint(false);
    }


    /// <summary>
    /// Updates the tray content by closing the tray, then re-opening it with new content.
    /// Should always check if game object is active before calling this method
    /// </summary>
    /// <param name="refreshSelf">Flag used to prevent switching between differnt trays (such as terrains)</param>
    public void RefreshTray(bool refreshSelf = false)
    {
        // The handler is subscribed before any hide starts so it receives that hide's completion.
        this.m_ScrollItemController.StopHint(false);

        if (refreshSelf)
        {
            m_PanelAnimationCompleteDelegate += new UIPanel.PanelAnimationCompleteDelegate(OnTrayClosedRefreshSelf);
        }
        else
        {
            m_PanelAnimationCompleteDelegate += new UIPanel.PanelAnimationCompleteDelegate(OnTrayClosedRefresh);
        }


        if (!m_IsHidden)
        {
            if (refreshSelf)
            {
                m_WaitTimer.Stop();
                m_WaitTimer.IsHandlingPauseManager = true;
                m_WaitTimer.m_OnDone = new Timer.OnDone(HideTray);
                m_WaitTimer.Start(0.85f);
            }
            else
            {
                HideTray();
            }
        }
        else
        {
            // Already hidden, so no hide animation will complete; the handler is called directly
            // with true and stays subscribed until the next show completion removes it.
            if (refreshSelf)
            {
                OnTrayClosedRefreshSelf(m_IsHidden);
            }
            else
            {
                OnTrayClosedRefresh(m_IsHidden);
            }
        }
    }


    /// <summary>
    /// Assign the tray id and which data the tray will pull from.
    /// </summary>
    /// <param name="trayId">New tray id</param>
    /// <param name="atlasData">New atlas data</param>
    /// <param name="refreshImmediately">Flag to determine if the tray should clear and re-populate with new data immediately</param>
    public void AssignTrayId(GameEnums.eGridObjectType trayId, BudgeSpriteAtlasData atlasData, bool refreshImmediately = false)
    {
        // Must run before m_TrayId changes so the selection is stored under the outgoing tray's
        // key.
        SaveTraySnappedItemIndex();

        m_LastTrayId = m_TrayId;
        m_TrayId = trayId;
        m_AtlasData = atlasData;

        // Points the item manager at the new tray's prefab folder; TRAY_ITEM_PATHS is indexed
        // directly.
        m_ItemManager.GridObjectPath = Global.TrayItemData.TRAY_ITEM_PATHS[m_TrayId].PrefabFolderPath;

        if (refreshImmediately)
        {
            // Without this flag the icons still reflect the previous atlas until RefreshTray or
            // OpenTray repopulates.
            RefreshTrayIcons();
            UpdateBackgroundSprite();
        }
    }


    /// <summary>
    /// Implements the IObserver interface, allowing observers to recieve notifications about subjects
    /// </summary>
    /// <param name="aSubject">The subject of the notification.</param>
    /// <param name="aArgs">The 'sNotification' argument containing the key of the notification, and some hopefully associated inforamtion.</param>
    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);

        // Only TrainController notifications are handled, and their args are cast to
        // sNotification, which throws if they hold anything else.
        if (aSubject is TrainController)
        {
            sNotification l_Notifcation = (sNotification)aArgs;
            if (l_Notifcation.Key == "TrainOnGridUpdated" || l_Notifcation.Key == "TrainsOnTrackUpdated")
            {
                // The first argument is treated as the list of engine ids currently in the
                // builder, used to update each train icon's availability.
                List<GameEnums.eEngineId> trainsInBuilder = (List<GameEnums.eEngineId>)l_Notifcation.args[0];
                m_ScrollItemController.UpdateTrainIconAvailabilities(trainsInBuilder);
            }

            if (l_Notifcation.Key == "TrainRemoved")
            {
                // The removed train's item id is handed back to the scroll controller only once
                // the saved FTUX_COMPLETED flag is true; its default when unset is false.
                if (SaveManager.Instance.Load("FTUX_COMPLETED", false))
                {
                    m_ScrollItemController.UpdateReturnToTray((string)l_Notifcation.args[0]);
                }
            }
        }
    }

    public override void Show(bool playSFX = true, bool canPause = true)
    {
        // All three conditions must hold; otherwise the call is ignored and no show animation
        // starts.
        if (ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE)
        {
            if (FlowManager.Instance.CurrentView is BuilderView || FlowManager.Instance.CurrentView is TelraTia.AgeGates.AgeGateView)
            {
                if (!ToolProvider.GetGameUIController().IsGarbageActive)
                {
                    base.Show(playSFX, canPause);
                }
            }
        }
    }


    public override void Hide(float duration, bool playSFX = true, bool canPause = true)
    {
        base.Hide(duration, playSFX, canPause);

        // Dragging stays disabled until OnPanelAnimationDone sees a completed show.
        TrayController.CanDragOutBuilderItem = false;
    }
    #endregion


    #region Logic Methods
    public void RefreshTrayIcons()
    {
        // Clears, then repopulates from m_AtlasData, so AssignTrayId must have set the atlas
        // first.
        ClearTray();
        PopulateTray();
    }


    private void HideTray()
    {
        Hide(true, true);

        ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects("HideMe", m_LastTrayId);
        ToolProvider.GetCurrentBuilderMode().HideVisibleGhostObjects(m_LastTrayId);
    }


    private void PopulateTray()
    {
        m_ScrollItemController.PopulateScrollData(m_AtlasData);
    }


    private void ClearTray()
    {
        m_ScrollItemController.ClearData(true);
    }


    /// <summary>
    /// The bottom sprite is optional and switched only when assigned.
    /// </summary>
    private void UpdateBackgroundSprite()
    {
        string spriteName = TRAY_BACKGROUND_DICTIONARY[m_TrayId];
        m_BackgroundSprite.SwitchSprite(spriteName);

        if (m_BackgroundSpriteBottom != null)
        {
            m_BackgroundSpriteBottom.SwitchSprite(spriteName);
        }
    }


    /// <summary>
    /// Runs on every panel animation completion while subscribed. After the hide it rebuilds the
    /// tray and calls OpenTray; after the following show it unsubscribes itself and finishes the
    /// refresh.
    /// </summary>
    private void OnTrayClosedRefresh(bool isHidden)
    {
        if (isHidden)
        {
            RefreshTrayIcons();
            UpdateBackgroundSprite();
            OpenTray();
        }
        else
        {
            m_PanelAnimationCompleteDelegate -= new UIPanel.PanelAnimationCompleteDelegate(OnTrayClosedRefresh);

            if (m_OnTrayRefreshed != null)
            {
                this.m_OnTrayRefreshed();
                this.m_OnTrayRefreshed = null;
            }

            if (TrayId == GameEnums.eGridObjectType.TERRAIN)
            {
                // For terrain, the selected item's ghost is both shown and highlighted; for every
                // tray the selected ghost is shown again at the end.
                ToolProvider.GetCurrentBuilderMode().ShowGhostObject(this.m_ScrollItemController.GetSelectedComponent().ItemId, GameEnums.eGridObjectType.TERRAIN);
                ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects(this.m_ScrollItemController.GetSelectedComponent().ItemId, GameEnums.eGridObjectType.TERRAIN);
            }

            if (SaveManager.Instance.Load("FTUX_COMPLETED", false)
            && !Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION)
            {
                // Tray voice-over plays only once the FTUX is saved as completed and was not
                // finished during this session.
                VOController.PlayTrayVO(m_TrayId);
            }

            ToolProvider.GetCurrentBuilderMode().ShowGhostObject(this.m_ScrollItemController.GetSelectedComponent().ItemId, m_TrayId);
        }
    }


    /// <summary>
    /// Same-tray refresh: after the hide it rebuilds and shows again 0.25 s later through Show
    /// rather than OpenTray, so the scroll hint and snapping are skipped.
    /// </summary>
    private void OnTrayClosedRefreshSelf(bool isHidden)
    {
        if (isHidden)
        {
            RefreshTrayIcons();
            UpdateBackgroundSprite();

            m_WaitTimer.Stop();
            m_WaitTimer.IsHandlingPauseManager = true;
            m_WaitTimer.m_OnDone = delegate() { Show(); };
            m_WaitTimer.Start(0.25f);
        }
        else
        {
            m_PanelAnimationCompleteDelegate -= new UIPanel.PanelAnimationCompleteDelegate(OnTrayClosedRefreshSelf);

            if (TrayId == GameEnums.eGridObjectType.TERRAIN)
            {
                ToolProvider.GetCurrentBuilderMode().ShowGhostObject(this.m_ScrollItemController.GetSelectedComponent().ItemId, GameEnums.eGridObjectType.TERRAIN);
                ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects(this.m_ScrollItemController.GetSelectedComponent().ItemId, GameEnums.eGridObjectType.TERRAIN);
            }

            OnItemShowcaseAnimationDone();
        }
    }


    /// <summary>
    /// Matches the end of OnTrayClosedRefresh, except that the voice-over is skipped while another
    /// one is playing.
    /// </summary>
    private void OnItemShowcaseAnimationDone()
    {
        if (m_OnTrayRefreshed != null)
        {
            this.m_OnTrayRefreshed();
            this.m_OnTrayRefreshed = null;
        }

        if (SaveManager.Instance.Load("FTUX_COMPLETED", false)
        && !Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION && !VOController.IsPlaying)
        {
            VOController.PlayTrayVO(m_TrayId);
        }


        ToolProvider.GetCurrentBuilderMode().ShowGhostObject(this.m_ScrollItemController.GetSelectedComponent().ItemId, m_TrayId);
    }


    private void SaveTraySnappedItemIndex()
    {
        // The selected index must lie in [0, Count): with 5 components, indices 0 to 4 are saved,
        // while 5 or -1 leave the stored entry unchanged.
        if (TRAY_TO_SNAP_ITEM != null
        && TRAY_TO_SNAP_ITEM.ContainsKey(m_TrayId)
        && TRAY_TO_SNAP_ITEM[m_TrayId] != null
        && m_ScrollItemController != null
        && m_ScrollItemController.ScrollData != null
        && m_ScrollItemController.ScrollData.ComponentList.Count > m_ScrollItemController.CurrentDataItemIndex
        && m_ScrollItemController.CurrentDataItemIndex >= 0
        && m_ScrollItemController.ScrollData.ComponentList[m_ScrollItemController.CurrentDataItemIndex] != null)
        {
            TRAY_TO_SNAP_ITEM[m_TrayId] = m_ScrollItemController.ScrollData.ComponentList[m_ScrollItemController.CurrentDataItemIndex].ItemId;
        }
    }


    /// <summary>
    /// On a completed show, dragging is re-enabled and, if the hint has not played for this tray,
    /// the tray scrolls to item 2 for TRAIN or item 0 otherwise. The flag is then set so neither
    /// this block nor OpenTray's hint path runs again for the tray.
    /// </summary>
    private void OnPanelAnimationDone(bool isHidden)
    {
        if (isHidden)
        {
            return;
        }

        TrayController.CanDragOutBuilderItem = true;
        if (Global.HintData.HAS_SCROLL_HINT_PLAYED_ON_TRAY[m_TrayId] == false
        && ToolProvider.GetCurrentBuilderMode() != null && !ToolProvider.GetCurrentBuilderMode().IsBlueprint
        && ToolProvider.GetBuilderModeFtuxController() != null && !ToolProvider.GetBuilderModeFtuxController().FtuxActivated)
        {
            int item = m_TrayId == GameEnums.eGridObjectType.TRAIN ? 2 : 0;
            m_ScrollItemController.ScrollTo(500, item, true, false);
            Global.HintData.HAS_SCROLL_HINT_PLAYED_ON_TRAY[m_TrayId] = true;
        }
    }

    /// <summary>
    /// The tray scrolls before it is shown. With 10 train items the target is index 7; with 3 it is
    /// clamped to Min(7, 2) = 2; with one item no scroll happens. After 0.5 s of scaled time it
    /// settles on the nearest item, shows the tray in build mode, and the resulting show completion
    /// runs OnPanelAnimationDone.
    /// </summary>
    private IEnumerator OpenTrayWithScrollHint()
    {
        int dataItemCount = m_ScrollItemController.ScrollData.ComponentList.Count;
        if (dataItemCount > 1)
        {

            int itemToScrollTo = m_TrayId == GameEnums.eGridObjectType.TRAIN ? 7 : 4;
            //if itemToScrollTo is greater than the last item index, we use dataItemCount-1
            itemToScrollTo = Mathf.Min(itemToScrollTo, dataItemCount - 1);
            m_ScrollItemController.ScrollTo(2500, itemToScrollTo, true, false);
        }
        yield return new WaitForSeconds(0.5f);

        m_ScrollItemController.StopScroll();
        m_ScrollItemController.ScrollToNearest();

        if (ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE)
        {
            Show();
        }

        this.m_ScrollItemController.StartHintTimer();


        yield break;
    }

    /// <summary>
    /// Empty body, so the 600-second timer's completion has no effect.
    /// </summary>
    private void ResetShouldPlayScrollHint()
    {

    }
    #endregion
}
