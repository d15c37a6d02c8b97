/*
 * Runs the builder tray's row of tabs. Each grid object type maps to a toggle button index. A
 * button press from the toggle group is turned back into a type and passed on to this object's
 * observers. It then updates the bar sprite, the button positions and which tab panels are shown.
 * Initialize fills the per-tab unlock flags; until then that list is empty and the show, hide and
 * refresh loops do nothing. A separate chain of DOTween callbacks works through a queue of
 * "appearing train" sprite ids one at a time. When the queue empties, it scales down and fades the
 * light rig.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Business logic for tray that varies from dynamic tray - aggregator
/// </summary>
public class TrayTabsController : SubjectObserver
{
    /// <summary>
    /// Maps a tray type to its button index 0–4. It must stay the exact inverse of
    /// BUTTON_ID_TO_TRAY_ID. Looking up a type that is not listed, such as NONE, throws
    /// KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<GameEnums.eGridObjectType, int> TRAY_ID_TO_BUTTON_ID = new Dictionary<GameEnums.eGridObjectType, int>() 
    { 
        {GameEnums.eGridObjectType.TRAIN, 0},
        {GameEnums.eGridObjectType.TRACK, 1},
        {GameEnums.eGridObjectType.STUNT, 2},
        {GameEnums.eGridObjectType.TOY, 3},
        {GameEnums.eGridObjectType.TERRAIN, 4},
    };

    /// <summary>
    /// Reverse map, used by OnNotify and the iPad depth loop. A button index outside 0–4 throws
    /// here.
    /// </summary>
    public static readonly Dictionary<int, GameEnums.eGridObjectType> BUTTON_ID_TO_TRAY_ID = new Dictionary<int, GameEnums.eGridObjectType>()
    { 
        {0, GameEnums.eGridObjectType.TRAIN},
        {1, GameEnums.eGridObjectType.TRACK},
        {2, GameEnums.eGridObjectType.STUNT},
        {3, GameEnums.eGridObjectType.TOY},
        {4, GameEnums.eGridObjectType.TERRAIN}
    };

    /// <summary>
    /// Sprite names handed to the vertical bar's SwitchSprite for the selected tray.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_VERTICAL_BAR_SPRITE_ID = new Dictionary<GameEnums.eGridObjectType, string>()
    {
         {GameEnums.eGridObjectType.STUNT, "StuffTray"},
         {GameEnums.eGridObjectType.TERRAIN, "WeatherTray"},
         {GameEnums.eGridObjectType.TOY, "HouseTray"},
         {GameEnums.eGridObjectType.TRACK, "TrackTray"},
         {GameEnums.eGridObjectType.TRAIN, "TrainTray"}
    };

    private const float IPHONE_BUTTON_PRESSED_Z_POSITION = 0f;
    private const float IPHONE_BUTTON_ABOVE_PRESSED_Z_POSITION = 2f;
    private const float IPHONE_BUTTON_BELOW_PRESSED_Z_POSITION = -2f;

    /// <summary>
    /// On iPhone the selected tab's anchor sits at local x 590 and every other anchor at 609, 19
    /// units apart.
    /// </summary>
    private const float IPHONE_BUTTON_PRESSED_X_LOCAL_POSITION = 590;
    private const float IPHONE_BUTTON_RELEASED_X_LOCAL_POSITION = 609f;

    /// <summary>
    /// On iPad the selected button is lifted from local z 0 to 1.
    /// </summary>
    private const float IPAD_BUTTON_UNPRESSED_Z_POSITION = 0f;
    private const float IPAD_BUTTON_PRESSED_Z_POSITION = 1f;

    /// <summary>
    /// Local offsets of the tab light once it is parented under a tab. MoveToTab and
    /// ShowTabBackLight choose between them by layout mode.
    /// </summary>
    private static Vector3 TAB_LIGHT_IPAD_POS = new Vector3(0f, 55, 0.04f);
    private static Vector3 TAB_LIGHT_IPHONE_POS = new Vector3(-100, -5.8f, 5);
    /// <summary>
    /// Local y the pressed iPad button slides to during a back-light. OnPayoffComplet returns it to
    /// 0.
    /// </summary>
    private const float TAB_MOVE_OUT_OFFSET = 27f;

    /// <summary>
    /// Z given to the hint's start position in PlayHint.
    /// </summary>
    private const float HINT_Z = -300;

    [Header("Button Groups")]
    [SerializeField] private CustomToggleButtonGroup m_ToggleButtonGroup;
    [SerializeField] private UIPanel m_ToggleButtonsUIPanel;

    [Header("Layout Components")]
    [SerializeField] private BudgeSprite m_VerticalBarSprite;

    [Header("IndividualButtons")]
    [SerializeField] private List<UIPanel> m_TabButtonPanels = new List<UIPanel>();

    /// <summary>
    /// Indexed by button id in the iPad depth update. Null slots are skipped.
    /// </summary>
    [SerializeField] private Transform[] m_ButtonTransforms = new Transform[5];

    /// <summary>
    /// Indexed by button id in the iPhone depth update. Null slots are skipped.
    /// </summary>
    [SerializeField] private List<Transform> m_ButtonAnchors = new List<Transform>();

    [Header("Other Components")]
    [SerializeField] private TouchBlocker m_TouchBlocker;
    [SerializeField] private GameObject m_VisualContainer;

    [SerializeField] protected ResourceAssetLoader.AutoLoader m_HintLoader;
    protected TapHint m_Hint;

    [SerializeField]
    private BudgeSprite m_AppearingTrainSprite;

    [SerializeField] private Transform m_AppearingTrainEndAnchor;

    /// <summary>
    /// Queue of sprite ids waiting to appear. Index 0 is the one animating, and EndScaleDown
    /// removes it when it finishes.
    /// </summary>
    protected List<string> m_AppearingTrainIds = new List<string>();

    [SerializeField] private GameObject m_AppearingTrainSet;
    [SerializeField] private Renderer m_HighLightAppearingTab;

    [SerializeField] private Renderer m_AppearingTabLight;
    [SerializeField] private Transform m_GodLight;

    /// <summary>
    /// Parents for the back light, indexed by the toggle group's pressed button id.
    /// </summary>
    [SerializeField] private List<Transform> m_TabAnchors = new List<Transform>();

    /// <summary>
    /// One flag per tab panel, sharing its index with m_TabButtonPanels and with the button ids.
    /// </summary>
    private List<bool> m_UnlockedTabPanels = new List<bool>();

    /// <summary>
    /// Non-null while a train is animating. PlayAppearingTrainAnimation treats it as a busy flag.
    /// </summary>
    protected Tweener m_AppearingTrainTween;
    protected Tweener m_AppearingLightTween;
    protected Tweener m_FadeTweener;

    public CustomToggleButtonGroup ToggleButtonGroup
    {
        get
        {
            return m_ToggleButtonGroup;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Falls back to a child AutoLoader when none was assigned. Its AUTO_LOAD_COMPLETE
        // notification is what supplies m_Hint.
        if (m_HintLoader == null)
        {
            m_HintLoader = GetComponentInChildren<ResourceAssetLoader.AutoLoader>();
        }

        if (m_HintLoader != null)
        {
            m_HintLoader.RegisterObserver(this);
        }

        // Gives each renderer its own material copy. The later sharedMaterial fades then act on
        // this copy, and the alpha is reset to 1 so the lights start opaque.
        m_HighLightAppearingTab.material = new Material(m_HighLightAppearingTab.material);
        Color t_Color = m_HighLightAppearingTab.material.color;
        t_Color.a = 1;
        m_HighLightAppearingTab.material.color = t_Color;

        m_AppearingTabLight.material = new Material(m_AppearingTabLight.material);
        t_Color = m_AppearingTabLight.material.color;
        t_Color.a = 1;
        m_AppearingTabLight.material.color = t_Color;

        // Shifts the whole tray left by the safe-area X inset and up by the Y inset, once at
        // start.
        transform.localPosition = new Vector3(transform.localPosition.x - Utils.GetSafeAreaInsetX(), transform.localPosition.y + Utils.GetSafeAreaInsetY(), transform.localPosition.z);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_HintLoader != null)
        {
            m_HintLoader.UnregisterObserver(this);
        }
        
        // Undoes the builder camera registration made in Initialize.
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            UnregisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
        }

        // Killing the stored tweens stops their OnComplete callbacks from running against a
        // destroyed object.
        if (m_AppearingTrainTween != null)
        {
            m_AppearingTrainTween.Kill();
            m_AppearingTrainTween = null;
        }

        if (m_AppearingLightTween != null)
        {
            m_AppearingLightTween.Kill();
            m_AppearingLightTween = null;
        }

        if (m_FadeTweener != null)
        {
            m_FadeTweener.Kill();
            m_FadeTweener = null;
        }
    }

    public void Initialize(GameEnums.eGridObjectType initialTrayId)
    {
        m_ToggleButtonGroup.RegisterObserver(this);

        // Selects the starting button. The type must be in TRAY_ID_TO_BUTTON_ID or this throws.
        int initialTrayButtonId = TRAY_ID_TO_BUTTON_ID[initialTrayId];
        m_ToggleButtonGroup.SetActiveButton(initialTrayButtonId);
        UpdateVerticalBarSprite(initialTrayId);
        UpdateButtonDepths(initialTrayId);

        SetTabTouchBlockerStatus(false);

        RegisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);

        // Cleared first so a repeated Initialize rebuilds the flags instead of appending a second
        // set.
        m_UnlockedTabPanels.Clear();

        // Until the FTUX_COMPLETED save flag is set, only the initial tab starts unlocked.
        // Otherwise every panel is unlocked. UnlockTabPanel runs after the list is filled so that
        // its bounds check passes.
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            for (int i = 0; i < m_TabButtonPanels.Count; i++)
            {
                m_UnlockedTabPanels.Add(false);
            }
            UnlockTabPanel(initialTrayId);
        }
        else
        {
            for (int i = 0; i < m_TabButtonPanels.Count; i++)
            {
                m_UnlockedTabPanels.Add(true);
            }
        }

        OpenTabsPanel();
        // All five buttons become interactable regardless of their lock flags.
        AddAllInteractableTabs();
    }

    /// <summary>
    /// Selects a tab from code and swaps the tray content: instant uses ChangeTrayForSkin,
    /// otherwise ChangeTray. It does not itself call NotifyObservers or RefreshTabPanels as the
    /// button-press path does.
    /// </summary>
    public void SwitchToTab(GameEnums.eGridObjectType tabId, bool instant = false, bool refreshSelf = false)
    {
        int toggleButtonId = TRAY_ID_TO_BUTTON_ID[tabId];
        m_ToggleButtonGroup.SetActiveButton(toggleButtonId);
        UpdateVerticalBarSprite(tabId);
        UpdateButtonDepths(tabId);

        if (instant)
        {
            ToolProvider.GetGameUIController().TrayController.ChangeTrayForSkin(tabId);
        }
        else
        {
            ToolProvider.GetGameUIController().TrayController.ChangeTray(tabId, false, refreshSelf);
        }
    }

    private void UpdateVerticalBarSprite(GameEnums.eGridObjectType trayId)
    {
        if (m_VerticalBarSprite != null)
        {
            m_VerticalBarSprite.SwitchSprite(TRAY_ID_TO_VERTICAL_BAR_SPRITE_ID[trayId]);
        }
    }

    private void UpdateButtonDepths(GameEnums.eGridObjectType trayId)
    {
        // Layout modes other than iPhone and iPad leave the buttons untouched.
        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
        {
            UpdateButtonDepthIphone(trayId);
        }
        else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            UpdateButtonDepthIpad(trayId);
        }
    }

    /// <summary>
    /// Example: for TRACK, index 1, anchor 1 gets x 590 and anchors 0, 2, 3 and 4 get 609. Y and z
    /// are kept.
    /// </summary>
    private void UpdateButtonDepthIphone(GameEnums.eGridObjectType trayId)
    {
        for (int i = 0; i < m_ButtonAnchors.Count; i++)
        {
            if (m_ButtonAnchors[i] != null)
            {
                if (i == TRAY_ID_TO_BUTTON_ID[trayId])
                {
                    Vector3 anchorPos = m_ButtonAnchors[i].localPosition;
                    anchorPos.x = IPHONE_BUTTON_PRESSED_X_LOCAL_POSITION;
                    m_ButtonAnchors[i].localPosition = anchorPos;
                }
                else
                {
                    Vector3 anchorPos = m_ButtonAnchors[i].localPosition;
                    anchorPos.x = IPHONE_BUTTON_RELEASED_X_LOCAL_POSITION;
                    m_ButtonAnchors[i].localPosition = anchorPos;
                }
            } 
        }
    }

    /// <summary>
    /// Example: for STUNT, button 2 gets z 1 and the rest z 0. Only z changes.
    /// </summary>
    private void UpdateButtonDepthIpad(GameEnums.eGridObjectType trayId)
    {
        for (int i = 0; i < m_ButtonTransforms.Length; i++)
        {
            if (m_ButtonTransforms[i] != null && (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE))
            {
                if (BUTTON_ID_TO_TRAY_ID[i] == trayId)
                {
                    Vector3 pos = m_ButtonTransforms[i].localPosition;
                    pos.z = IPAD_BUTTON_PRESSED_Z_POSITION;
                    m_ButtonTransforms[i].localPosition = pos;
                }
                else
                {
                    Vector3 pos = m_ButtonTransforms[i].localPosition;
                    pos.z = IPAD_BUTTON_UNPRESSED_Z_POSITION;
                    m_ButtonTransforms[i].localPosition = pos;
                }
            } 
        }
    }

    /// <summary>
    /// Shows unlocked panels and leaves locked ones as they are; RefreshTabPanels also hides the
    /// locked ones.
    /// </summary>
    private void ShowTabPanels()
    {
        for (int i = 0; i < m_UnlockedTabPanels.Count; i++)
        {
            if (m_UnlockedTabPanels[i])
            {
                m_TabButtonPanels[i].Show(true, true);
            }
        }
    }

    /// <summary>
    /// Hides every panel whatever its flag. The loop is bounded by the flag count, so it does
    /// nothing before Initialize.
    /// </summary>
    private void HideTabPanels()
    {
        for (int i = 0; i < m_UnlockedTabPanels.Count; i++)
        {
            m_TabButtonPanels[i].Hide(true, true);
        }
    }

    public void OpenTabsPanel()
    {
        m_ToggleButtonsUIPanel.Show(true, true);
        // Opening the tabs also switches the touch blocker off.
        SetTabTouchBlockerStatus(false);

        ShowTabPanels();
    }

    public void CloseTabsPanel()
    {
        m_ToggleButtonsUIPanel.Hide(true, true);
        HideTabPanels();
    }

    public void SetTabTouchBlockerStatus(bool activate)
    {
        if (m_TouchBlocker != null)
        {
            m_TouchBlocker.gameObject.SetActive(activate);
        }
    }

    /// <summary>
    /// Returns the longest animation duration among visible panels, including the toggle button
    /// panel, or 0 when all are hidden. Example: visible panels of 0.3 and 0.5 and a toggle panel
    /// of 0.4 give 0.5.
    /// </summary>
    public float GetLongestAnimationDuration()
    {
        float longest = 0f;
        for (int i = 0; i < m_TabButtonPanels.Count; i++)
        {
            UIPanel panel = m_TabButtonPanels[i];
            if (longest < panel.m_AnimationDuration && !panel.IsHidden)
            {
                longest = panel.m_AnimationDuration;
            }
        }

        if (longest < m_ToggleButtonsUIPanel.m_AnimationDuration && !m_ToggleButtonsUIPanel.IsHidden)
        {
            longest = m_ToggleButtonsUIPanel.m_AnimationDuration;
        }

        return longest;
    }

    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        if (aSubject is CustomToggleButtonGroup)
        {
            // args[0] carries the pressed button index, converted back to a tray type.
            sNotification notification = (sNotification)aArgs;
            if (notification.Key == "ButtonFireKey")
            {
                GameEnums.eGridObjectType trayId = BUTTON_ID_TO_TRAY_ID[(int)notification.args[0]];
                // Observers first receive the bare tray type. A second notification keyed
                // "RestartInactivity" follows after the visuals are updated.
                NotifyObservers(trayId);

                UpdateVerticalBarSprite(trayId);
                UpdateButtonDepths(trayId);
                NotifyObservers(new sNotification("RestartInactivity", new object[] { this }));
                RefreshTabPanels();
                Global.SFXData.PlayTrayTabSFX(trayId);
            }
        }

        // Keeps the TapHint found under the loaded object for PlayHint and StopHint.
        if (aSubject is ResourceAssetLoader.AutoLoader)
        {
            sNotification t_Notification = (sNotification)aArgs;
            if (string.Equals(t_Notification.Key, "AUTO_LOAD_COMPLETE"))
            {
                m_Hint = (t_Notification.args[0] as GameObject).GetComponentInChildren<TapHint>();
            }
        }
    }

    public void SetVisualActivationStatus(bool isActivate)
    {
        // Activation is refused while the gear collection sequence plays, but deactivation always
        // goes through.
        if (isActivate && Global.UpsellHelper.IsPlayingGearCollectionSequence)
        {
            return;
        }

        m_VisualContainer.gameObject.SetActive(isActivate);

        if (isActivate)
        {
            ShowTabPanels();
        }
    }

    /// <summary>
    /// Parents the hint under the button at index, which must be valid in m_ToggleBtnList. The hint
    /// is moved even when inactive, but it only starts when active in the hierarchy.
    /// </summary>
    public void PlayHint(int index)
    {
        if (m_Hint != null)
        {
            Vector2 pos = m_ToggleButtonGroup.m_ToggleBtnList[index].transform.position;
            m_Hint.transform.parent = m_ToggleButtonGroup.m_ToggleBtnList[index].transform;
            if (m_Hint.gameObject.activeInHierarchy)
            {
                m_Hint.StartHint(new Vector3(pos.x, pos.y, HINT_Z));
            }
        }
    }

    public void StopHint()
    {
        if (m_Hint != null)
        {
            m_Hint.StopHint();
        }
    }

    #region Tab Unlock
    /// <summary>
    /// Queues ids not already waiting, then starts the chain. If a train is already animating, the
    /// start is ignored and EndScaleDown picks up the new ids later.
    /// </summary>
    public void TrainAppearing(List<string> trainDataItems)
    {
        if (trainDataItems.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < trainDataItems.Count; i++)
        {
            if (!m_AppearingTrainIds.Contains(trainDataItems[i]))
            {
                m_AppearingTrainIds.Add(trainDataItems[i]);
            }
        }

        PlayAppearingTrainAnimation();
    }

    /// <summary>
    /// NONE unlocks every panel. A given type is unlocked only if its index exists in the flag
    /// list. Panels are not shown until ShowTabPanels or RefreshTabPanels runs.
    /// </summary>
    public void UnlockTabPanel(GameEnums.eGridObjectType trayType = GameEnums.eGridObjectType.NONE)
    {
        if (trayType != GameEnums.eGridObjectType.NONE)
        {
            if (m_UnlockedTabPanels.Count > TRAY_ID_TO_BUTTON_ID[trayType])
            {
                m_UnlockedTabPanels[TRAY_ID_TO_BUTTON_ID[trayType]] = true;
            }
        }
        else
        {
            for (int i = 0; i < m_UnlockedTabPanels.Count; i++)
            {
                m_UnlockedTabPanels[i] = true;
            }
        }
    }

    /// <summary>
    /// NONE locks every panel. A given type indexes the flag list directly, so the list must
    /// already hold that index.
    /// </summary>
    public void LockTabPanels(GameEnums.eGridObjectType trayType = GameEnums.eGridObjectType.NONE)
    {
        if (trayType != GameEnums.eGridObjectType.NONE)
        {
            m_UnlockedTabPanels[TRAY_ID_TO_BUTTON_ID[trayType]] = false;
        }
        else
        {
            for (int i = 0; i < m_UnlockedTabPanels.Count; i++)
            {
                m_UnlockedTabPanels[i] = false;
            }
        }
    }
    #endregion

    #region ToggleButtonGroup
    /// <summary>
    /// Adds the button index to the group's interactable set, skipping it if already present.
    /// </summary>
    public void AddInteractableTabs(GameEnums.eGridObjectType tabType)
    {
        int buttonId = TRAY_ID_TO_BUTTON_ID[tabType];

        if (!m_ToggleButtonGroup.InteractableButtonIds.Contains(buttonId))
        {
            m_ToggleButtonGroup.InteractableButtonIds.Add(buttonId);
        }
    }

    /// <summary>
    /// Removes the button index if present. Removing an absent one has no effect.
    /// </summary>
    public void RemoveInteractableTabs(GameEnums.eGridObjectType tabType)
    {
        int buttonId = TRAY_ID_TO_BUTTON_ID[tabType];

        if (m_ToggleButtonGroup.InteractableButtonIds.Contains(buttonId))
        {
            m_ToggleButtonGroup.InteractableButtonIds.Remove(buttonId);
        }
    }

    public void AddAllInteractableTabs()
    {
        AddInteractableTabs(GameEnums.eGridObjectType.STUNT);
        AddInteractableTabs(GameEnums.eGridObjectType.TERRAIN);
        AddInteractableTabs(GameEnums.eGridObjectType.TOY);
        AddInteractableTabs(GameEnums.eGridObjectType.TRACK);
        AddInteractableTabs(GameEnums.eGridObjectType.TRAIN);
    }

    public void RemoveAllInteractableTabs()
    {
        m_ToggleButtonGroup.InteractableButtonIds.Clear();
    }
    #endregion

    #region Tab lock & unlock
    /// <summary>
    /// Brings every panel in line with its flag: unlocked ones shown, locked ones hidden.
    /// </summary>
    public void RefreshTabPanels()
    {
        for (int i = 0; i < m_UnlockedTabPanels.Count; i++)
        {
            if (m_UnlockedTabPanels[i])
            {
                m_TabButtonPanels[i].Show(true, true);
            }
            else
            {
                m_TabButtonPanels[i].Hide(true, true);
            }
        }
    }
    #endregion

    #region Appearing animation
    /// <summary>
    /// Only one train animates at a time. The rest wait in m_AppearingTrainIds.
    /// </summary>
    protected void PlayAppearingTrainAnimation()
    {
        if (m_AppearingTrainTween != null)
        {
            return;
        }

        InitAppearingAnimation();

        ScaleUpTrainSprite();
    }

    /// <summary>
    /// Resets the sprite to the origin, unrotated and at zero scale, showing the first queued id.
    /// The queue must not be empty here.
    /// </summary>
    protected void InitAppearingAnimation()
    {
        m_AppearingTrainSprite.transform.localEulerAngles = Vector3.zero;
        m_AppearingTrainSprite.transform.localPosition = Vector3.zero;
        m_AppearingTrainSprite.SwitchSprite(m_AppearingTrainIds[0]);
        m_AppearingTrainSprite.transform.localScale = Vector3.zero;
        m_AppearingTrainSprite.gameObject.SetActive(true);
    }

    protected void ScaleUpTrainSprite()
    {
        // Step one of the chain: grow to full size over 0.33 s, then PunchRotate.
        m_AppearingTrainTween = m_AppearingTrainSprite.transform.DOScale(1, 0.33f).OnComplete(PunchRotate);
    }

    protected void PunchRotate()
    {
        // Step two: a 25-degree punch about z over 0.33 s with 10 vibrations and elasticity 1,
        // then MoveToTab.
        m_AppearingTrainTween = m_AppearingTrainSprite.transform.DOPunchRotation(new Vector3(0, 0, 25), 0.33f, 10, 1).OnComplete(MoveToTab);
    }

    protected void MoveToTab()
    {
        int buttonId = TRAY_ID_TO_BUTTON_ID[GameEnums.eGridObjectType.TRAIN];
        // The light always goes to the TRAIN button, whatever tab is selected.
        m_AppearingTabLight.transform.parent = m_ToggleButtonGroup.m_ToggleBtnList[buttonId].transform;

        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            m_AppearingTabLight.transform.localPosition = TAB_LIGHT_IPAD_POS;
        }
        else
        {
            m_AppearingTabLight.transform.localPosition = TAB_LIGHT_IPHONE_POS;
        }

        // Alpha is forced back to 1 because earlier fades leave both materials transparent.
        Color t_Color = m_HighLightAppearingTab.material.color;
        t_Color.a = 1;
        m_HighLightAppearingTab.material.color = t_Color;
        
        t_Color = m_AppearingTabLight.material.color;
        t_Color.a = 1;
        m_AppearingTabLight.material.color = t_Color;
        
        m_HighLightAppearingTab.gameObject.SetActive(true);
        m_AppearingTabLight.gameObject.SetActive(true);

        PlayTabLightAnimation();

        // The move and the scale run together. The field keeps only the scale tween, whose
        // completion calls EndScaleDown. The move ends at 0.33 s while shrinking continues to 0.66
        // s.
        m_AppearingTrainTween = m_AppearingTrainSprite.transform.DOMove(m_AppearingTrainEndAnchor.position, 0.33f);
        m_AppearingTrainTween = m_AppearingTrainSprite.transform.DOScale(0, 0.66f).OnComplete(EndScaleDown);
    }

    /// <summary>
    /// Puts the light on the pressed tab and fades it after a 0.5 s delay, over 1 s for a payoff or
    /// 0.25 s otherwise. The light is gone at 1.5 s or 0.75 s. Only the payoff path passes the
    /// callback on.
    /// </summary>
    public void ShowTabBackLight(bool isPayoff, Action onPayoffComplete)
    {
        float duration = isPayoff ? 0.75f : 0.75f;
        float disapperaDuration = isPayoff ? 1f : 0.25f;
        float disapperaDelay = isPayoff ? 0.5f : 0.5f;

        int pressedButtonId = m_ToggleButtonGroup.PressedButtonId;

        m_AppearingTabLight.transform.parent = m_TabAnchors[pressedButtonId];
        Color t_Color = m_AppearingTabLight.material.color;
        t_Color.a = 1;
        m_AppearingTabLight.material.color = t_Color;

        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            m_AppearingTabLight.transform.localPosition = TAB_LIGHT_IPAD_POS;
            // On iPad the pressed button also slides out to y 27 over 0.75 s.
            m_ToggleButtonGroup.m_ToggleBtnList[pressedButtonId].transform.DOLocalMoveY(TAB_MOVE_OUT_OFFSET, duration);
        }
        else
        {
            m_AppearingTabLight.transform.localPosition = TAB_LIGHT_IPHONE_POS;
        }

        m_AppearingTabLight.gameObject.SetActive(true);
        m_AppearingTabLight.gameObject.SetActive(true);

        // A running fade is killed so its completion cannot fire under the new one.
        if (m_FadeTweener != null)
        {
            m_FadeTweener.Kill();
        }

        m_FadeTweener = m_AppearingTabLight.sharedMaterial.DOFade(0, disapperaDuration).SetDelay(disapperaDelay);

        if (isPayoff)
        {
            m_FadeTweener.OnComplete(() =>
            {
                OnPayoffComplet(onPayoffComplete);
            });
        }
        else
        {
            m_FadeTweener.OnComplete(() =>
            {
                OnPayoffComplet(null);
            });
        }
    }

    /// <summary>
    /// Hides the light, snaps the pressed button back to y 0 in 0.01 s and refreshes panels before
    /// running the optional callback.
    /// </summary>
    public void OnPayoffComplet(Action onPayOffCompleteCallback)
    {
        m_AppearingTabLight.gameObject.SetActive(false);
        int pressedButtonId = m_ToggleButtonGroup.PressedButtonId;
        m_ToggleButtonGroup.m_ToggleBtnList[pressedButtonId].transform.DOLocalMoveY(0, 0.01f);

        RefreshTabPanels();

        if (onPayOffCompleteCallback != null)
        {
            onPayOffCompleteCallback();
        }
    }

    protected void EndScaleDown()
    {
        // Removes the finished head. Clearing the busy tween before restarting lets the guard in
        // PlayAppearingTrainAnimation pass.
        m_AppearingTrainIds.Remove(m_AppearingTrainIds[0]);
        m_AppearingTrainTween = null;

        if (m_AppearingTrainIds.Count > 0)
        {
            PlayAppearingTrainAnimation();
        }
        else
        {
            EndOfTrainAppearing();
        }
    }

    protected void EndOfTrainAppearing()
    {
        PlayEndTabLightAnimation();
    }

    #region Appearing Train animation
    protected void PlayEndTabLightAnimation()
    {
        // Kills the looping god-light spin before the scale-down.
        if (m_AppearingLightTween != null)
        {
            m_AppearingLightTween.Kill();
        }
        ScaleDownLight();
    }

    protected void ScaleDownLight()
    {
        // The god light shrinks over 0.1 s, then the train set shrinks over 0.1 s.
        m_AppearingLightTween = m_GodLight.transform.DOScale(0, 0.1f).OnComplete(OnScaleDownLightEnd);
    }

    protected void OnScaleDownLightEnd()
    {
        m_AppearingTrainSet.transform.DOScale(0, 0.1f).OnComplete(OnScaleDownTrainTabGroup);
    }

    protected void OnScaleDownTrainTabGroup()
    {
        // Scale is forced to zero before deactivating. Both materials fade over 0.25 s, and both
        // objects deactivate when the highlight's fade completes.
        m_AppearingTrainSet.transform.localScale = Vector3.zero;
        m_AppearingTrainSet.SetActive(false);
        m_AppearingTabLight.sharedMaterial.DOFade(0, 0.25f);
        m_HighLightAppearingTab.sharedMaterial.DOFade(0, 0.25f).OnComplete(()=> {
            m_HighLightAppearingTab.gameObject.SetActive(false);
            m_AppearingTabLight.gameObject.SetActive(false);
        });
        m_AppearingLightTween = null;
    }

    protected void PlayTabLightAnimation()
    {
        if (m_AppearingLightTween != null)
        {
            m_AppearingLightTween.Kill();
        }
        // Restores the god light's scale, which the previous scale-down left at zero, and pops the
        // set in over 0.5 s.
        m_GodLight.transform.localScale = Vector3.one;
        m_AppearingTrainSet.transform.localScale = Vector3.zero;
        m_AppearingTrainSet.SetActive(true);
        m_AppearingLightTween = m_AppearingTrainSet.transform.DOScale(1, 0.5f);

        // The field is overwritten, so it tracks only this spin. The spin adds 361 degrees every 2
        // s, linear, and loops forever until killed.
        m_AppearingLightTween = m_GodLight.DOLocalRotate(new Vector3(0, 0, 361), 2, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
    }
    #endregion

    #endregion
}
