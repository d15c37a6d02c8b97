using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelraTia.Voiceovers;
using TelraTia.Voiceovers.VoiceoverResources;
using TelraTia;
using TelraTia.IxteLio;
using TelraTia.Settings.Configurations;
using TelraTia.Extensions;

/// <summary>
/// The building mode game UI controller.
/// </summary>
public class GameUIController : SubjectObserver
{
    #region Macros

    public static readonly Vector3 PUNCH = new Vector3(0.6f, 0.6f, 0);

    private const string CAMERA_RESTRICTED_KEY = "CAMERA_PERMISSION_POST_PROMPT";
    private const string CONFIRM_BUTTON_KEY = "CONFIRM_BUTTON_MSG";
    private const GameEnums.eGridObjectType DEFAULT_INITIAL_TRAY_TYPE = GameEnums.eGridObjectType.TRACK;
    private const string FLOW_CLOSE_ACTION = "CLOSE";

    private const float GARBAGE_BIN_DRAG_DISTANCE_THRESHOLD = 35f;
    private const float DEFAULT_MAIN_MENU_TRANSITION_DURATION = 0.25f;
    private const int MAX_AR_POST_PERMISSION_WAIT_FRAME_COUNTER = 5;

    private static readonly Color GARBAGE_BIN_NORMAL_COLOR = Color.gray;
    private static readonly Color GARBAGE_BIN_HOVERED_COLOR = Color.white;

    #endregion

    #region Core Components

    /// <summary>
    /// The <see cref="UITouchHandler"/> component attached to this game object.
    /// </summary>
    [Header("Core Components")]
    [SerializeField]
    private UITouchHandler m_UITouchHandler;

    /// <summary>
    /// The <see cref="TrainButtonsPanelController"/> component that controls the available trains to drive.
    /// </summary>
    [SerializeField]
    private TrainButtonsPanelController m_TrainButtonPanelController;

    /// <summary>
    /// The <see cref="NavigationHandler"/> component that handles the camera navigation mode.
    /// </summary>
    [SerializeField]
    private NavigationHandler m_NavigationHandler;

    /// <summary>
    /// The <see cref="TrainSpeedControlPanel"/> component that handles the speed of the currently controlled train.
    /// </summary>
    [SerializeField]
    private TrainSpeedControlPanel m_TrainSpeedControllerPanel;

    /// <summary>
    /// The <see cref="BuilderTrayLayoutHandler"/> that handles the layout of the piece trays.
    /// </summary>
    [SerializeField]
    private BuilderTrayLayoutHandler m_BuilderLayoutHandler;

    /// <summary>
    /// The <see cref="ReturnPanel"/> component that handles the building mode return button.
    /// </summary>
    [SerializeField]
    private ReturnPanel m_ReturnPanel;

    /// <summary>
    /// The skip Ftux panel.
    /// </summary>
    [SerializeField]
    private SkipFtuxPanel m_SkipFtuxPanel;

    /// <summary>
    /// The <see cref="TrainProjectionController"/> that manipulates the projection images for all trains.
    /// </summary>
    [SerializeField]
    private TrainProjectionController m_TrainProjectionController;

    /// <summary>
    /// The <see cref="GearPanel"/> that handles the gear objects in this scene.
    /// </summary>
    [SerializeField]
    private GearPanel m_GearPanel;

    /// <summary>
    /// The mesh renderer used as a fader for the scene.
    /// </summary>
    [SerializeField]
    private MeshRenderer m_Fader;

    /// <summary>
    /// The <see cref="WhistlePanel"/> that comprises the whistle button.
    /// </summary>
    [SerializeField]
    private WhistlePanel m_WhistlePanel;

    /// <summary>
    /// The camera used for transition purposes.
    /// </summary>
    [SerializeField]
    private Camera m_TransitionCamera;

    /// <summary>
    /// Tracks the building mode completion status
    /// </summary>
    [SerializeField]
    private BluePrintCompletionCheckMark m_BluePrintCheckMark;

    /// <summary>
    /// The audio source for transitions.
    /// </summary>
    [SerializeField]
    private AudioSource m_TransitionAudioSource;

    /// <summary>
    /// The <see cref="ShowcaseUIHandler"/> that contains toggled UI controls to when the user is performing a <see cref="ShowcaseMode"/>.
    /// </summary>
    [SerializeField]
    private ShowcaseUIHandler m_ShowcaseUIHandler;

    #endregion

    #region Behaviour Components

    /// <summary>
    /// The <see cref="InterCameraTransitionBehaviour"/> responsible for transitioning back to navigation mode.
    /// </summary>
    [Header("Behaviour Components")]
    [SerializeField]
    private InterCameraTransitionBehaviour m_GotoNavigationModeCameraBehaviour;

    /// <summary>
    /// The <see cref="InterCameraTransitionBehaviour"/> responsible for transitioning back to the building mode.
    /// </summary>
    [SerializeField]
    private InterCameraTransitionBehaviour m_GotoBuilderModeCameraBehaviour;

    #endregion

    #region Color Theme Related Components

    [Header("Color Theme Related Components")]
    [SerializeField]
    private List<ColorRampBlendHandler> m_ColorThemedUIElements = new List<ColorRampBlendHandler>();

    #endregion

    #region Parameters

    [Header("Parameters")]
    [SerializeField]
    private GameEnums.eGridObjectType m_DefaultTrayId = DEFAULT_INITIAL_TRAY_TYPE;

    #endregion

    #region Private Fields

    private Bag m_Bag;
    private TrayController m_TrayController;
    private TrayTabsController m_TrayTabsController;
    private BudgeSprite m_GarbageBinSprite;
    private List<GridObject> m_GridObjectsHoveringGarbageBin = new List<GridObject>();
    private List<GridObject> m_GridobjectsDragged = new List<GridObject>();
    private Vector2 m_GarbageBinScreenHorizontalBoundaries;
    private Vector2 m_GarbageBinScreenVerticalBoundaries;
    private GameEnums.eGameMode m_GameMode;
    private GameEnums.eEngineId m_SelectedTrainId;
    private bool m_IsTransitioningToDriverMode;
    private BasicTrain m_SelectedBasicTrain;
    private Vector3 m_IconSpriteLocalScale = Vector3.zero;
    private Timer m_PopAnimationDelayTimer = new Timer(1f);
    private Sequence m_SelectedSkinAnimation;
    private BuilderScrollDataItem m_UnlockedDataItem;
    private GameObject m_CurrentPayoffObject;
    private string m_UnlockedItem;
    private bool m_IsListeningToTrayTabs = true;
    private Dictionary<string, object> m_MainMenuParameters;
    private List<float> m_PanelAnimationDurations = new List<float>();
    private bool m_TryToInitializeARNativeSession;
    private int m_ARPermissionFrameCounter;

    /// <summary>
    /// The tweener of the scene fader.
    /// </summary>
    protected Tweener m_FaderTweener;

    /// <summary>
    /// The tweener of the white screen.
    /// </summary>
    protected Tweener m_WhiteScreenTweener;

    #endregion

    #region Public Fields

    /// <summary>
    /// Delegate that is fired when the game mode is switched.
    /// </summary>
    public Action<GameEnums.eGameMode> m_OnModeSwitch;

    /// <summary>
    /// Delegate that is fired when the initialization is done.
    /// </summary>
    public Action m_OnInitializationDone;

    /// <summary>
    /// Gets the id of the currently displayed tray.
    /// </summary>
    public GameEnums.eGridObjectType CurrentTrayID { get { return m_TrayController.CurrentTrayID; } }

    /// <summary>
    /// Gets or sets the current game mode.
    /// </summary>
    public GameEnums.eGameMode GameMode { get { return m_GameMode; } set { m_GameMode = value; } }

    /// <summary>
    /// Gets the <see cref="GearPanel"/> that handles the gear objects in this scene.
    /// </summary>
    public GearPanel GearPanel { get { return m_GearPanel; } }

    /// <summary>
    /// Gets the scene fader.
    /// </summary>
    public MeshRenderer Fader { get { return m_Fader; } }

    /// <summary>
    /// Gets the <see cref="NavigationHandler"/> that handles the camera navigation mode.
    /// </summary>
    public NavigationHandler NavigationHandler { get { return m_NavigationHandler; } }

    /// <summary>
    /// Gets the <see cref="TrayController"/> that handles the piece tray.
    /// </summary>
    public TrayController TrayController { get { return m_TrayController; } }

    /// <summary>
    /// Gets the <see cref="TrayTabsController"/> that handles the tray tabs.
    /// </summary>
    public TrayTabsController TrayTabsController { get { return m_TrayTabsController; } }

    /// <summary>
    /// Gets the <see cref="TrainSpeedControlPanel"/> that handles the train speed controller.
    /// </summary>
    public TrainSpeedControlPanel TrainSpeedControlPanel { get { return m_TrainSpeedControllerPanel; } }

    /// <summary>
    /// Gets the id of the navigation mode engine.
    /// </summary>
    public GameEnums.eEngineId CurrentNavigationModeEngineId { get { return m_SelectedTrainId; } }

    /// <summary>
    /// Gets the <see cref="TrainButtonsPanelController"/> that handles the available trains.
    /// </summary>
    public TrainButtonsPanelController TrainButtonsPanelController { get { return m_TrainButtonPanelController; } }

    /// <summary>
    /// Gets the <see cref="ReturnPanel"/> that handles the return button.
    /// </summary>
    public ReturnPanel ReturnPanel { get { return m_ReturnPanel; } }

    /// <summary>
    /// Gets the skip FTUX panel.
    /// </summary>
    public SkipFtuxPanel SkipFtuxPanel { get { return m_SkipFtuxPanel; } }

    /// <summary>
    /// The <see cref="BluePrintCompletionCheckMark"/> that tracks uiscene building mode progress.
    /// </summary>
    public BluePrintCompletionCheckMark BluePrintCompletionCheckMark { get { return m_BluePrintCheckMark; } }

    /// <summary>
    /// Gets whether or not the camera is in transition.
    /// </summary>
    public bool IsCameraTransitionning
    {
        get
        {
            return m_GotoNavigationModeCameraBehaviour.IsTransitionActive || m_GotoBuilderModeCameraBehaviour.IsTransitionActive;
        }
    }

    /// <summary>
    /// Gets or sets whether the tray tabs notifications are listened to.
    /// </summary>
    public bool IsListeningToTrayTabs { get { return m_IsListeningToTrayTabs; } set { m_IsListeningToTrayTabs = value; } }

    /// <summary>
    /// Gets the list of color themed UI elements.
    /// </summary>
    public List<ColorRampBlendHandler> ColorThemedUIElements { get { return m_ColorThemedUIElements; } }

    /// <summary>
    /// Flag that determines if the garbage icon is shown or not.
    /// </summary>
    public bool IsGarbageActive { get { return IsGarbageBinActive(); } }

    #endregion

    #region Behaviour Methods

    /// <summary>
    /// OnDestroy method is called when object is about to be destroyed.
    /// <para>
    /// Unsubscribing from events, nullifying references.
    /// </para>
    /// </summary>
    protected override void OnDestroy()
    {
        // The static reference is cleared only if it still points to this instance, so destroying
        // an older controller never wipes out a newer one.
        if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController() == this)
        {
            ToolProvider.SetGameUIController(null);
        }

        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
        }
        // The controller unregisters from the current train controller and also from every builder
        // mode, in case it was registered on one that is no longer current.
        ToolProvider.UnRegisterObserverFromAllBuilderModes(this);

        if (m_UITouchHandler != null)
        {
            m_UITouchHandler.m_ScreenTouchDownDelegate -= OnScreenTouchDown;
            m_UITouchHandler.m_ScreenClickeDelegate -= OnScreenClicked;
            m_UITouchHandler.m_ScreenDraggedDelegate -= OnScreenDragged;
            m_UITouchHandler.m_ScreenReleaseDelegate -= OnScreenRelease;
        }

        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            UnregisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
        }

        // The lists are set to null after clearing. Any hover or touch callback that arrives after
        // destruction would throw, so all subscriptions are removed above first.
        if (m_GridObjectsHoveringGarbageBin != null)
        {
            m_GridObjectsHoveringGarbageBin.Clear();
            m_GridObjectsHoveringGarbageBin = null;
        }

        if (m_GridobjectsDragged != null)
        {
            m_GridobjectsDragged.Clear();
            m_GridobjectsDragged = null;
        }

        if (m_FaderTweener != null)
        {
            m_FaderTweener.Kill();
            m_FaderTweener = null;
        }

        if (m_WhiteScreenTweener != null)
        {
            m_WhiteScreenTweener.Kill();
            m_WhiteScreenTweener = null;
        }

        m_OnModeSwitch = null;
        m_OnInitializationDone = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Delegate that is fired when the gaining or losing focus.
    /// </summary>
    /// <param name="isFocused">If set to <c>true</c> the game is gaining focus.</param>
    private void OnApplicationFocus(bool isFocused)
    {
        // Regaining focus hides the bin, which also reopens the tray and tabs. A drag interrupted
        // by losing focus would otherwise leave the bin on screen with the tray closed.
        if (IsGarbageBinActive() && isFocused)
        {
            SetGarbageBinIconStatus(false);
        }

        // The flag is cleared before polling begins, so a later focus event cannot start a second
        // polling chain while one is already running.
        if (isFocused && m_TryToInitializeARNativeSession)
        {
            m_TryToInitializeARNativeSession = false;
            m_ARPermissionFrameCounter = 0;
            GoToArModePostPermission();
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected void Update()
    {
        m_PopAnimationDelayTimer.Update();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Initialize the UI panels and elements.
    /// </summary>
    /// <param name="displayedId">The tray id for the main tray tab.</param>
    public void Initialize(GameEnums.eGridObjectType displayedId = GameEnums.eGridObjectType.NONE, bool hideTrayOnStart = false)
    {
        if (displayedId != GameEnums.eGridObjectType.NONE)
        {
            m_DefaultTrayId = displayedId;
        }
        else
        {
            m_DefaultTrayId = GameEnums.eGridObjectType.TRACK;
        }

        ToolProvider.SetGameUIController(this);
        ToolProvider.GetCurrentBuilderMode().TrainController.RegisterObserver(this);

        // Reset the scene fader.
        m_Fader.material = new Material(m_Fader.material);
        Color fade = m_Fader.material.color;
        fade.a = 0f;
        m_Fader.material.color = fade;

        // Initialize the main components of the ui scene.
        m_GameMode = GameEnums.eGameMode.BUILD_MODE;
        // The order matters here. SetupBuilderTray creates the tray, tab controllers and bin
        // sprite that InitializeComponents and RegisterComponents use, and Initialize would fail
        // on null references if the calls were reordered.
        SetupBuilderTray();
        InitializeComponents(hideTrayOnStart);
        RegisterComponents();

        // Register to UITouchHandler's events.
        m_UITouchHandler.m_ScreenTouchDownDelegate += OnScreenTouchDown;
        m_UITouchHandler.m_ScreenClickeDelegate += OnScreenClicked;
        m_UITouchHandler.m_ScreenDraggedDelegate += OnScreenDragged;
        m_UITouchHandler.m_ScreenReleaseDelegate += OnScreenRelease;

        if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint)
        {
            ToolProvider.GetCurrentBuilderMode().GearSpawner.StartTimer();
        }
        RegisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);

        // Blueprint checkbox to track completion of building with the current blueprint set
        m_BluePrintCheckMark.Initialize();

        // The cast result is used without a null check. If GearPanel.Bag is not a Bag, m_Bag is
        // null and Init throws.
        m_Bag = GearPanel.Bag as Bag;
        m_Bag.Init();

        m_ShowcaseUIHandler.Initialize();

        if (m_OnInitializationDone != null)
        {
            m_OnInitializationDone();
        }
    }

    /// <summary>
    /// Gets the render texture projection for the specified train.
    /// </summary>
    /// <param name="trainId">The train id.</param>
    /// <param name="onRenderTextureSent">Callback for whenever the projection is ready. Only used when the train is not on the map.</param>
    /// <returns>The <see cref="RenderTexture"/>.</returns>
    public RenderTexture GetTrainProjectionTexture(GameEnums.eEngineId trainId, Action<RenderTexture> onRenderTextureSent = null)
    {
        // The callback argument is not passed through; null is always handed on, so
        // onRenderTextureSent is never invoked from here.
        return m_TrainProjectionController.GetRenderTexture(trainId, null);
    }

    /// <summary>
    /// Checks if the specified grid object is on the garbage bin.
    /// </summary>
    /// <param name="gridObject">The grid object.</param>
    /// <returns>TRUE if the specified grid object is on the garbage bin, FALSE otherwise.</returns>
    public bool IsGridObjectOnGarbageBin(GridObject gridObject)
    {
        return m_GridObjectsHoveringGarbageBin.Contains(gridObject);
    }

    /// <summary>
    /// Notifies the <see cref="GameUIController"/> that a grid object is being hovered.
    /// </summary>
    /// <param name="hoveringPosition">The hovering position.</param>
    /// <param name="gridObject">The hovered grid object.</param>
    public void OnGridObjectHovered(Vector2 hoveringPosition, GridObject gridObject)
    {
        bool isHoveringGarbageBin = WithinGarbageBinBounds(hoveringPosition);
        bool isAlreadyHovering = m_GridObjectsHoveringGarbageBin.Contains(gridObject);

        // Adds and removes only happen when membership actually changes, so each piece is in the
        // hover list at most once, however often it is hovered.
        if (isHoveringGarbageBin && !isAlreadyHovering)
        {
            m_GridObjectsHoveringGarbageBin.Add(gridObject);
        }
        else if (!isHoveringGarbageBin && isAlreadyHovering)
        {
            m_GridObjectsHoveringGarbageBin.Remove(gridObject);
        }

        // Every hovered piece is treated as dragged until OnGridObjectTouchEnded removes it. The
        // dragged list therefore grows on the first hover of each piece and never holds
        // duplicates.
        if (!m_GridobjectsDragged.Contains(gridObject))
        {
            m_GridobjectsDragged.Add(gridObject);
        }

        UpdateGarbageBinLogic();
    }

    /// <summary>
    /// Notifies the <see cref="GameUIController"/> that the touch input on a grid object has ended.
    /// </summary>
    /// <param name="touchPosition">The touch position.</param>
    /// <param name="gridObject">The touched grid object.</param>
    public void OnGridObjectTouchEnded(Vector2 touchPosition, GridObject gridObject)
    {
        // Both lists are cleared of the piece before the refresh, so the bin logic sees the drag
        // as already finished. The Contains checks mean a piece that was never tracked is simply
        // ignored.
        if (m_GridobjectsDragged.Contains(gridObject))
        {
            m_GridobjectsDragged.Remove(gridObject);
        }

        if (m_GridObjectsHoveringGarbageBin.Contains(gridObject))
        {
            m_GridObjectsHoveringGarbageBin.Remove(gridObject);
        }

        UpdateGarbageBinLogic();
    }

    /// <summary>
    /// Delegate that is fired when the train render textures are completely generated.
    /// </summary>
    public void OnTrainRenderTexturesGenerated()
    {
        m_TrainButtonPanelController.UpdateTrainPanels(ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds);
    }

    /// <summary>
    /// Performs a fade in.
    /// </summary>
    public void FadeIn()
    {
        m_Fader.gameObject.SetActive(true);

        if (m_FaderTweener != null)
        {
            m_FaderTweener.Kill();
        }
        // Any running fade is killed first, so that two tweens never fight over the same alpha.
        // The fade goes from the current alpha to 0.5 over 1.5 seconds.
        m_FaderTweener = m_Fader.sharedMaterial.DOFade(0.5f, 1.5f);
    }

    /// <summary>
    /// Performs a fade out.
    /// </summary>
    public void FadeOut()
    {
        if (m_FaderTweener != null)
        {
            m_FaderTweener.Kill();
        }
        // The object is deactivated straight after the tween starts, so the 2-second fade to zero
        // plays on a hidden renderer. The alpha is still back at zero for the next FadeIn.
        m_FaderTweener = m_Fader.sharedMaterial.DOFade(0, 2f);
        m_Fader.gameObject.SetActive(false);
    }

    /// <summary>
    /// Callback to the on train crash event.
    /// </summary>
    /// <param name="train">The train.</param>
    public void OnTrainCrash(BasicTrain train)
    {
        // The driver camera reacts only when the crashed train is the one being followed. Crashes
        // of other trains are ignored.
        if (GameMode == GameEnums.eGameMode.NAVIGATION_MODE && m_NavigationHandler.NavigationCamera.SelectedTrain != null && m_NavigationHandler.NavigationCamera.SelectedTrain == train)
        {
            BuilderModeFtuxController builderModeFtuxController = ToolProvider.GetBuilderModeFtuxController();
            if (builderModeFtuxController != null && builderModeFtuxController.FtuxActivated && train.IsDriver)
            {
                // A copy of the list is searched, so changes to TrainsOnTrack during the search do
                // not affect it.
                List<BasicTrain> trainsInNavigationMode = new List<BasicTrain>(ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack);
                // During FTUX, when the player's driven train crashes, the camera moves to another
                // train that is not a Wagon and is not the crashed one. If no such train exists,
                // the controller falls back to the back-button path.
                BasicTrain trainAvailable = trainsInNavigationMode.Find(x => x != train && x as Wagon == null);
                if (trainAvailable == null)
                {
                    m_ReturnPanel.BackButtonPressed();
                    return;
                }

                m_NavigationHandler.NavigationCamera.SetCameraReady(trainAvailable);
            }
            else
            {
                GoFromNavigationModeToBuilderMode();
            }
        }
    }

    #region Animations

    /// <summary>
    /// Pops the item that is unlocked. The unlocked item will play an animation when displayed.
    /// </summary>
    /// <param name="unlockedItem">The unlocked item.</param>
    public void PopPayoffItem(string unlockedItem, GameObject payOffObject = null)
    {
        if (!string.IsNullOrEmpty(unlockedItem))
        {
            PopPayoffItemSequence(unlockedItem, payOffObject);
        }
    }

    public static void ShowCameraPermissionsRequiredPopup()
    {
        var dialogBuilder = new DialogBuilder()
        {
            MessageText = CAMERA_RESTRICTED_KEY,
            ConfirmButtonText = CONFIRM_BUTTON_KEY,
            IsLocalized = true,
        };

        // Confirming the dialog triggers the flow's close action.
        dialogBuilder.Confirmed += delegate ()
        {
            FlowManager.Instance.TriggerAction(FLOW_CLOSE_ACTION);
        };

        dialogBuilder.ShowDialog();
    }

    /// <summary>
    /// Pops the payoff item sequence.
    /// </summary>
    /// <param name="unlockedItem">The unlocked item.</param>
    private void PopPayoffItemSequence(string unlockedItem, GameObject payOffObject = null)
    {
        m_UnlockedItem = unlockedItem;
        m_CurrentPayoffObject = payOffObject;
        GearPanel.Initialize();

        GameEnums.eGridObjectType itemType = GenericFunctions.GetItemType(unlockedItem);
        ToolProvider.GetGameUIController().TrayController.SetVisualActivationStatus(true);
        m_TrayController.ChangeTrayForSkin(itemType);
        m_TrayController.OpenTray();
        m_TrayTabsController.SwitchToTab(itemType);

        m_UnlockedDataItem = null;
        for (int i = 0; i < m_TrayController.ScrollItemController.ScrollData.m_ComponentList.Count; i++)
        {
            BuilderScrollDataItem dataItem = (BuilderScrollDataItem)m_TrayController.ScrollItemController.ScrollData.m_ComponentList[i];
            if (dataItem.ItemId == unlockedItem)
            {
                m_UnlockedDataItem = dataItem;
                break;
            }
        }

        // Both branches reset the icon to its stored scale with zero alpha, so it stays invisible
        // until the pop animation. They differ only in what the 1-second timer calls next. When
        // the FTUX flag is set, PrePopAnimationForUnfinishedFtux first scrolls to the item and
        // then waits another second, so the pop plays after about 2 seconds instead of 1.
        if (m_UnlockedDataItem != null && m_UnlockedDataItem.IconSprite != null)
        {
            m_IconSpriteLocalScale = m_UnlockedDataItem.IconSprite.transform.localScale;
            if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED"))
            {
                m_UnlockedDataItem.IconSprite.transform.localScale = m_IconSpriteLocalScale;
                m_UnlockedDataItem.IconSprite.Alpha = 0f;

                m_UnlockedDataItem.TryDisplayNewItemEffect();

                // The timer is stopped before it is re-armed, so a second unlock that arrives
                // within the delay replaces the pending callback instead of running it as well.
                m_PopAnimationDelayTimer.Stop();
                m_PopAnimationDelayTimer.IsHandlingPauseManager = true;
                m_PopAnimationDelayTimer.m_OnDone = PrePopAnimationForUnfinishedFtux;
                m_PopAnimationDelayTimer.Start();
            }
            else
            {
                m_UnlockedDataItem.IconSprite.transform.localScale = m_IconSpriteLocalScale;
                m_UnlockedDataItem.IconSprite.Alpha = 0f;

                m_UnlockedDataItem.TryDisplayNewItemEffect();

                m_PopAnimationDelayTimer.Stop();
                m_PopAnimationDelayTimer.IsHandlingPauseManager = true;
                m_PopAnimationDelayTimer.m_OnDone = PlayPopAnimation;
                m_PopAnimationDelayTimer.Start();
            }
        }
        else
        {
            // When no tray entry matches the unlocked item, the animation is skipped, but the gear
            // controller and spawner are still reset so gear spawning carries on.
            ResetObjectAfterPopAnimation();
        }
    }

    /// <summary>
    /// Prepares animation in case the ftux is not completed.
    /// </summary>
    protected void PrePopAnimationForUnfinishedFtux()
    {
        // This runs from a timer one second later, and m_UnlockedDataItem is used without a null
        // check. PopPayoffItemSequence only arms this timer after confirming the item and its icon
        // sprite exist.
        m_UnlockedDataItem.IconSprite.transform.localScale = m_IconSpriteLocalScale;
        m_UnlockedDataItem.IconSprite.Alpha = 0f;

        if (m_TrayController != null && m_TrayController.ScrollItemController != null)
        {
            // The tray scrolls to the unlocked item before the pop, so the icon is on screen when
            // it animates.
            m_TrayController.ScrollItemController.ScrollTo(1500f, m_UnlockedDataItem.m_ItemId, true);
        }

        m_PopAnimationDelayTimer.Stop();
        m_PopAnimationDelayTimer.IsHandlingPauseManager = true;
        m_PopAnimationDelayTimer.m_OnDone = PlayPopAnimation;
        m_PopAnimationDelayTimer.Start();
    }

    /// <summary>
    /// Plays the pop animation.
    /// </summary>
    protected void PlayPopAnimation()
    {
        // The item is looked up again because the tray may have been rebuilt during the delay,
        // which would leave the earlier reference pointing to an old entry. If no match is found,
        // the previous reference is kept.
        for (int i = 0; i < m_TrayController.ScrollItemController.ScrollData.m_ComponentList.Count; i++)
        {
            BuilderScrollDataItem dataItem = (BuilderScrollDataItem)m_TrayController.ScrollItemController.ScrollData.m_ComponentList[i];
            if (dataItem.ItemId == m_UnlockedItem)
            {
                m_UnlockedDataItem = dataItem;
                break;
            }
        }

        if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED") && m_UnlockedDataItem != null)
        {
            m_UnlockedDataItem.IconSprite.transform.localScale = Vector3.zero;
            m_UnlockedDataItem.IconSprite.Alpha = 1f;

            m_UnlockedDataItem.TryDisplayNewItemEffect(false);
        }

        // Each call replaces m_SelectedSkinAnimation without killing the earlier sequence, so an
        // earlier sequence still running carries on.
        m_SelectedSkinAnimation = DOTween.Sequence();

        if (m_CurrentPayoffObject != null)
        {
            Vector3 offsetPos = new Vector3(0f, -50f, 10);
            AudioManager.Instance.PlaySFX("TRSB_PO_FTUXRewardInPlace", false);
            // The shrink tween is not part of the sequence. It runs alongside the 0.8-second move,
            // so the payoff object reaches zero scale after 0.75 seconds, just before it arrives
            // 50 units below the icon.
            m_CurrentPayoffObject.transform.DOScale(Vector3.zero, 0.75f).SetEase(Ease.InQuad);
            m_SelectedSkinAnimation.Append(m_CurrentPayoffObject.transform.DOMove(m_UnlockedDataItem.IconSprite.transform.position + offsetPos, 0.8f).SetEase(Ease.InOutQuad));
            // The icon is revealed only once the payoff object has arrived, then it grows back to
            // its stored scale over 0.2 seconds and gets a punch. The payoff object is destroyed
            // when the whole sequence completes.
            m_SelectedSkinAnimation.AppendCallback(delegate ()
            {
                m_UnlockedDataItem.IconSprite.transform.localScale = Vector3.zero;
                m_UnlockedDataItem.IconSprite.Alpha = 1f;
                m_UnlockedDataItem.TryDisplayNewItemEffect(false);
            });
            m_SelectedSkinAnimation.Append(m_UnlockedDataItem.IconSprite.transform.DOScale(m_IconSpriteLocalScale, 0.2f).SetEase(Ease.OutQuad));
            m_SelectedSkinAnimation.Append(m_UnlockedDataItem.IconSprite.transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 5, 0.1f));
            m_SelectedSkinAnimation.OnComplete(delegate ()
            {
                Destroy(m_CurrentPayoffObject);
            });
        }
        else if (m_UnlockedDataItem != null)
        {
            m_SelectedSkinAnimation.Append(m_UnlockedDataItem.IconSprite.transform.DOScale(m_IconSpriteLocalScale, DEFAULT_MAIN_MENU_TRANSITION_DURATION).SetEase(Ease.OutQuad));
            m_SelectedSkinAnimation.Append(m_UnlockedDataItem.IconSprite.transform.DOPunchScale(Vector3.one * 0.5f, 0.6f, 5, 0.1f));
        }

        // This runs straight away, not when the sequence completes, so gear spawning restarts
        // while the pop animation is still playing.
        ResetObjectAfterPopAnimation();
    }

    /// <summary>
    /// Resets the object after pop animation.
    /// </summary>
    protected void ResetObjectAfterPopAnimation()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().GearController != null && ToolProvider.GetCurrentBuilderMode().GearSpawner != null)
        {
            ToolProvider.GetCurrentBuilderMode().GearController.ResetGearController(false);
            ToolProvider.GetCurrentBuilderMode().GearSpawner.RestartTimer();
        }
    }

    #endregion

    /// <summary>
    /// Starts the transition to main menu.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    /// 
    public void StartTransitionToMainMenu(Dictionary<string, object> parameters = null)
    {
        m_MainMenuParameters = parameters;
        OnReturnButtonFired();
    }

    #region Panel Toggling

    /// <summary>
    /// Hides all the building mode panels.
    /// </summary>
    public void HideAllPanels()
    {
        m_TrayController.CloseTray();
        m_TrayTabsController.CloseTabsPanel();
        m_TrainSpeedControllerPanel.ClosePanel();
        m_TrainButtonPanelController.ClosePanel();
        m_ReturnPanel.Close();
        m_SkipFtuxPanel.Close();
        HideARPanel();
        m_ShowcaseUIHandler.HideAllPanels();
    }

    /// <summary>
    /// Activates the bag animation from the Gear Panel
    /// </summary>
    public void ActivateBag()
    {
        if (m_Bag == null)
        {
            if (GearPanel.Bag != null)
            {
                m_Bag = GearPanel.Bag;
            }
            else
            {
                GearPanel.InstantiateBag(true);//we send true to utilize the same flow and avoide code duplication
                m_Bag = GearPanel.Bag;
            }
        }
        // The bag is re-parented under this UI before it moves, so the world-space targets below
        // put it in front of the UI. The 1.5-second X move is the longest tween, and its
        // completion is what triggers the collection flow.
        m_Bag.transform.parent = this.transform;
        m_Bag.transform.DOMoveX(0f, 1.5f).SetEase(Ease.InOutQuad).OnComplete(OnBagMoveDone);
        m_Bag.transform.DOMoveY(-60f, 1f).SetEase(Ease.InOutQuad);
        m_Bag.transform.DOMoveZ(-410f, 1f).SetEase(Ease.InOutQuad);
        m_Bag.transform.DOScale(new Vector3(130f, 130f, 130f), 1.5f).SetEase(Ease.InOutQuad);

        m_Bag.PlayBagGlowAnimation(false, false);
        m_Bag.PlayOverallParticles();
        m_Bag.PlayMovementParticles();

        // If this is the first time the blueprint is completed.
        if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED") && !SaveManager.Instance.Load<bool>("FirstBlueprintCompletedVoPlayed"))
        {
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver("BLUEPRINT_MODE_COMPLETE_1ST_TIME");
            SaveManager.Instance.Save<bool>("FirstBlueprintCompletedVoPlayed", true);
        }

        // The white screen begins fading in 1 second into the 1.5-second bag move and takes 0.5
        // seconds, so it reaches full white as the bag arrives.
        StartCoroutine(FadeInWhiteScreenWhileBagMovingToCenter());
    }

    /// <summary>
    /// Updates the garbage bin logic.
    /// </summary>
    public void TriggerGarbageBinRefresh()
    {
        UpdateGarbageBinLogic();
    }
    #endregion

    /// <summary>
    /// Delegate that is fired when an observed subject notifies updates.
    /// </summary>
    /// <param name="aSubject">The subject.</param>
    /// <param name="aArgs">The arguments.</param>
    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);
        if (aSubject is TrayTabsController)
        {
            if (aArgs is GameEnums.eGridObjectType)
            {
                GameEnums.eGridObjectType lTabId = (GameEnums.eGridObjectType)aArgs;
                // When tray tabs are not being listened to, tab notifications are dropped
                // completely. This is the case between a tray change and OnTrayRefreshed.
                if (m_IsListeningToTrayTabs)
                {
                    if (lTabId != CurrentTrayID)
                    {
                        // Changing tray cancels every piece still being dragged, so no drag
                        // survives into the new tray.
                        if (ToolProvider.GetCurrentBuilderMode())
                        {
                            ToolProvider.GetCurrentBuilderMode().ClearAllDraggedObjects();
                        }
                        m_TrayController.ChangeTray(lTabId);
                        // Outside FTUX, taps on the tabs are blocked and ignored until the tray
                        // finishes refreshing, which stops a second switch during the rebuild. The
                        // OnTrayRefreshed handler is added with += on every switch and is never
                        // removed here.
                        if (!ToolProvider.GetBuilderModeFtuxController().FtuxActivated)
                        {
                            m_IsListeningToTrayTabs = false;
                            m_TrayTabsController.SetTabTouchBlockerStatus(true);
                            m_TrayController.OnTrayRefreshed += OnTrayRefreshed;
                        }

                        Marketing.ShowInterstitial("ActivityTab");
                    }
                    else if (m_TrayController.IsHidden)
                    {
                        m_TrayController.OpenTray();
                    }
                }
            }
        }
        else if (aSubject is TrainButtonsPanelController)
        {
            sNotification notification = (sNotification)aArgs;
            if (notification.Key == "ButtonPressed")
            {
                GameEnums.eEngineId trainId = (GameEnums.eEngineId)notification.args[0];
                // A train can be chosen only if it is not already selected and no driver
                // transition is in progress. This blocks re-entry while the camera is still
                // moving.
                if (trainId != m_SelectedTrainId && !m_IsTransitioningToDriverMode)
                {
                    BasicTrain train = ToolProvider.GetCurrentBuilderMode().TrainController.GetTrainOnTrack(trainId);
                    // The train must be on track, not crashed, and either following a path or
                    // turning, so that the camera has a train it can actually follow.
                    if (train != null && train.CurrentState != BasicTrain.eTrainState.CRASHED && (train.CurrentTrackPath != null || train.CurrentState == BasicTrain.eTrainState.TURN))
                    {
                        // Driver mode cannot be entered while any piece is being dragged in the
                        // builder.
                        if (ToolProvider.GetCurrentBuilderMode().DraggedGridObjectsCount <= 0)
                        {
                            m_IsTransitioningToDriverMode = true;
                            m_SelectedTrainId = trainId;
                            m_SelectedBasicTrain = train;
                            
                            m_TrainButtonPanelController.SetSelectedButton(m_SelectedTrainId);
                            if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED"))
                            {
                                Telemetry.DriverMode_Entered();
                            }
                            GotoNavigationMode();
                        }
                    }
                }
                else if (m_SelectedBasicTrain != null && m_SelectedBasicTrain.CurrentState != BasicTrain.eTrainState.CRASHED)
                {
                    OnSameTrainReselected();
                }
            }
        }
        else if (aSubject is ReturnPanel)
        {
            if (((sNotification)aArgs).Key == "ReturnButtonPressed")
            {
                // The return button means "back to builder" while driving and "leave to main menu"
                // while building. In any other mode it does nothing.
                if (m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
                    GoFromNavigationModeToBuilderMode();
                else if (m_GameMode == GameEnums.eGameMode.BUILD_MODE)
                    OnReturnButtonFired();
            }
        }
        else if (aSubject is TrainController)
        {
            // Any notification from the train controller refreshes the projection list, whatever
            // the arguments are.
            m_TrainProjectionController.UpdateTrainList(ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds);
        }
    }

    /// <summary>
    /// Delegate that is fired when the return button is pressed.
    /// </summary>
    public void OnReturnButtonFired()
    {
        // Without a flow manager there is nowhere to go, so touches and mode are left as they are.
        if (FlowManager.IsInstanceNull)
            return;
        // Touches stay off for the whole exit, and the mode becomes OUTRO_MODE, so later return
        // presses fall through the mode checks in OnNotify.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        m_GameMode = GameEnums.eGameMode.OUTRO_MODE;
        if (ToolProvider.GetCurrentBuilderMode().IsBlueprint)
        {
            SingletonComponent<BlueprintController>.Instance.ResetHintTimers();
        }
        ToolProvider.GetCurrentBuilderMode().GearSpawner.OnReturnButtonFired();

        // The duration is read before the panels are hidden, because the camera zoom-out uses it
        // to wait for the slowest panel to close. The minimum is 0.25 seconds.
        float longestAnimationDuration = CalculateLongestPanelAnimation();

        HideAllPanels();
        // If a ghost path is still showing or being deleted, the zoom-out is delayed by one frame
        // so that the deletion can finish first.
        if (ToolProvider.TrackHelper != null && (ToolProvider.TrackHelper.IsGhostPathActive || ToolProvider.TrackHelper.InDeletingProcess))
        {
            ToolProvider.TrackHelper.OnReturnButtonFired();
            StartCoroutine(WaitWhileGhostPathGetsDeletedToReturnToMainMenu(longestAnimationDuration));
        }
        else
        {
            ToolProvider.GetCurrentBuilderMode().BuilderCamera.ResetCameraToMaxZoomOut(longestAnimationDuration, TransitionToMainMenu, true);
        }
    }

    /// <summary>
    /// Wait while ghost path gets deleted to return to main menu.
    /// </summary>
    /// <returns>The while ghost path gets deleted to return to main menu.</returns>
    /// <param name="duration">Duration.</param>
    protected IEnumerator WaitWhileGhostPathGetsDeletedToReturnToMainMenu(float duration)
    {
        // Auto-loading is switched back on only after the frame has ended, so the ghost path
        // teardown can run first.
        yield return new WaitForEndOfFrame();
        ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = true;
        ToolProvider.GetCurrentBuilderMode().BuilderCamera.ResetCameraToMaxZoomOut(duration, TransitionToMainMenu, true);
    }

    /// <summary>
    /// Go to show case mode.
    /// </summary>
    public void GoToShowCaseMode()
    {
        NotifyObservers(new sNotification("StopInactivity", this));
        m_GameMode = GameEnums.eGameMode.SHOW_CASE_MODE;
        m_TrayController.CloseTray();
        m_TrayTabsController.CloseTabsPanel();
        m_TrainSpeedControllerPanel.ClosePanel();
        m_TrainButtonPanelController.ClosePanel();
        m_ReturnPanel.Close();
        if (!ARController.IsInstanceNull)
        {
            ARController.Instance.HideAllARUI();
        }
        ToolProvider.GetCurrentBuilderMode().GearSpawner.HideGearOnGrid();

        if (m_OnModeSwitch != null)
        {
            m_OnModeSwitch(m_GameMode);
        }
    }

    /// <summary>
    /// Go to ar mode.
    /// </summary>
    public void GoToARMode()
    {
        // The anchor position is stored before AR moves the scene. GoToBuilderModeFromARMode
        // restores it along with an identity rotation and a scale of one.
        ToolProvider.GetCurrentBuilderMode().InitialBuilderModeAnchorLocalPosition = ToolProvider.GetCurrentBuilderMode().transform.parent.localPosition;
        VOController.StopAllVoiceOvers();
        NotifyObservers(new sNotification("StopInactivity", this));
        m_GameMode = GameEnums.eGameMode.AR_MODE;
        m_TrayController.CloseTray();
        m_TrayTabsController.CloseTabsPanel();
        m_TrainSpeedControllerPanel.ClosePanel();
        m_TrainButtonPanelController.ClosePanel();
        m_ReturnPanel.Close();

        // Activate/deactivate specific AR UIs.
        ToolProvider.GetCurrentBuilderMode().SetBuilderCameraStatus(false);
        ToolProvider.GetCurrentBuilderMode().AmbienceController.HideOceanAndSkyBox();
        ToolProvider.GetCurrentBuilderMode().AmbienceController.DisableLight();
        ToolProvider.GetCurrentBuilderMode().ARShadowReceiver.SetActive(true);
        ToolProvider.GetCurrentBuilderMode().GridHandler.Grid.GridVisual.enabled = false;
        ToolProvider.GetCurrentBuilderMode().EnableTerrainCastShadow();
        ToolProvider.GetCurrentBuilderMode().GearSpawner.HideGearOnGrid();
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.AR_CAMERA);

        if (m_OnModeSwitch != null)
        {
            m_OnModeSwitch(m_GameMode);
        }

        Telemetry.AR_Tapped();

        // Initialize.
        FlowManager.Instance.OnBackButtonPressed = GoToBuilderModeFromARMode;
        ARController.Instance.Activate();
    }

    /// <summary>
    /// Go to building mode from ar mode. The debug purpose is to revert all configurations made to interact with AR.
    /// </summary>
    public void GoToBuilderModeFromARMode()
    {
        FlowManager.Instance.OnBackButtonPressed = null;
        ARController.Instance.Deactivate();

        BuilderMode currentPieceTray = ToolProvider.GetCurrentBuilderMode();
        currentPieceTray.transform.parent.localPosition = currentPieceTray.InitialBuilderModeAnchorLocalPosition;
        currentPieceTray.transform.parent.localRotation = new Quaternion();
        currentPieceTray.transform.parent.localScale = Vector3.one;

        ToolProvider.GetCurrentBuilderMode().AmbienceController.EnableLight();
        ToolProvider.GetCurrentBuilderMode().ARShadowReceiver.SetActive(false);
        ToolProvider.GetCurrentBuilderMode().GridHandler.Grid.GridVisual.enabled = true;

        ToolProvider.GetCurrentBuilderMode().DisableTerrainCastShadow();

        ToolProvider.GetCurrentBuilderMode().GearSpawner.ShowGearVisualOnGrid();

        // Trigger interstitial of type ActivityMode when it goes back to builder view
        Marketing.ShowInterstitial("ActivityMode");

        GotoBuildMode();
        // A near-zero duration snaps the builder camera back to full zoom-out, with no callback
        // and the last flag set to false.
        ToolProvider.GetCurrentBuilderMode().BuilderCamera.ResetCameraToMaxZoomOut(0.01f, null, false);
    }

    /// <summary>
    /// Sets the ftux UI.
    /// </summary>
    public void SetFtuxUI()
    {
        m_ReturnPanel.Close();
        HideARPanel();
        m_TrainButtonPanelController.ClosePanel();
    }

    /// <summary>
    /// Triggers the payoff UI.
    /// </summary>
    public void TriggerPayoffUI(bool payoffMode)
    {
        // Entering payoff from AR leaves AR first, so the payoff UI is shown over the builder
        // scene.
        if (payoffMode && m_GameMode == GameEnums.eGameMode.AR_MODE)
        {
            GoToBuilderModeFromARMode();
        }

        m_TrayController.SetVisualActivationStatus(!payoffMode);
        m_TrayTabsController.SetVisualActivationStatus(!payoffMode);
        // The speed panel is shown only when not in payoff and while driving. In every other case
        // it is closed.
        bool showTrainSpeedControlPanel = !payoffMode && m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE;
        if (showTrainSpeedControlPanel)
        {
            m_TrainSpeedControllerPanel.OpenPanel();
        }
        else
        {
            m_TrainSpeedControllerPanel.ClosePanel();
        }
        m_ShowcaseUIHandler.SetPayoffMode(payoffMode);

        if (payoffMode)
        {
            m_ReturnPanel.Close();

            if (!ARController.IsInstanceNull && ARController.Instance.IsSupported)
            {
                ARController.Instance.HideAllARUI();
            }
            m_GearPanel.SlideIn();
            m_TrainButtonPanelController.ClosePanel();

            NotifyObservers(new sNotification("StopInactivity", this));
        }
        else
        {
            m_GearPanel.SlideOut();
            // Before FTUX is complete, leaving payoff brings back neither the train buttons nor
            // the return panel, AR or tray. Only the gear panel slides out and inactivity tracking
            // restarts.
            if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED"))
            {
                m_TrainButtonPanelController.OpenPanel();
                m_ReturnPanel.Open();
                if (!ARController.IsInstanceNull && ARController.Instance.IsSupported)
                {
                    ARController.Instance.ShowARActivationUIPanel();
                    ARController.Instance.ARToolsController.TreasureHuntController.CheckIfHuntPossible();
                }

                if (m_GameMode == GameEnums.eGameMode.BUILD_MODE)
                {
                    if (m_TrayController.IsHidden)
                        m_TrayController.OpenTray();
                    m_TrayTabsController.OpenTabsPanel();
                }
            }

            NotifyObservers(new sNotification("StartInactivity", this));
        }
    }

    /// <summary>
    /// Goes to build mode.
    /// </summary>
    public void GotoBuildMode()
    {
        m_GameMode = GameEnums.eGameMode.BUILD_MODE;
        m_TrainButtonPanelController.OpenPanel();
        m_ReturnPanel.Open();
        ShowARPanel();
        // The vignette stays on in build mode; it is turned off only when driving.
        ToolProvider.StaticUIController.SetActivateVignetteObject(true);//vignette should be displayed between switching builder modes.

        m_SelectedTrainId = GameEnums.eEngineId.NONE;
        m_SelectedBasicTrain = null;
        m_TrainButtonPanelController.SetSelectedButton(m_SelectedTrainId);
        m_NavigationHandler.DeactivateNavigationMode();
        ToolProvider.GetCurrentBuilderMode().ActivateBuildMode(true);
        ToolProvider.GetCurrentBuilderMode().SetBuilderCameraStatus(true);
        m_TrayController.OpenTray();
        m_TrayTabsController.OpenTabsPanel();
        m_ReturnPanel.UpdateSprite();
        m_WhistlePanel.Deactivate();
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.BUILDER_CAMERA);
        ToolProvider.GetCurrentBuilderMode().GearSpawner.ShowGearVisualOnGrid();
        NotifyObservers(new sNotification("StartInactivity", this));

        if (m_OnModeSwitch != null)
        {
            m_OnModeSwitch(m_GameMode);
        }
        OnGameModeSwitched();

        // The camera scale is reset last, after the mode switch callbacks have run, because AR
        // mode may have changed it.
        ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Goes from navigation mode to building mode.
    /// </summary>
    public void GoFromNavigationModeToBuilderMode()
    {
        m_GameMode = GameEnums.eGameMode.BUILD_MODE;
        // Touches are disabled until the camera transition ends. OnGameModeSwitched turns them
        // back on inside the completion callback.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        AudioManager.Instance.StopMusic(true);

        ToolProvider.StaticUIController.SetActivateVignetteObject(true);//vignette should be displayed between switching builder modes.
        m_SelectedTrainId = GameEnums.eEngineId.NONE;
        m_SelectedBasicTrain = null;
        m_TrainButtonPanelController.SetSelectedButton(m_SelectedTrainId);

        // If the lever is down, the trains are given a target speed of 2 so that they are not left
        // stopped in builder mode.
        if (!m_TrainSpeedControllerPanel.SpeedLever.IsSpeedLeverUp)
            ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2f);

        m_NavigationHandler.DeactivateNavigationMode();
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);

        m_WhistlePanel.Deactivate();
        m_TrainSpeedControllerPanel.ClosePanel();
        m_ReturnPanel.Close();
        HideARPanel();
        m_TrainButtonPanelController.ClosePanel();

        // The transition camera starts from the exact pose and field of view of the driver camera,
        // so the blend to the builder camera has no jump.
        m_TransitionCamera.enabled = true;
        m_TransitionCamera.transform.position = m_NavigationHandler.NavigationCamera.Camera.transform.position;
        m_TransitionCamera.transform.localEulerAngles = m_NavigationHandler.NavigationCamera.Camera.transform.localEulerAngles;
        m_TransitionCamera.fieldOfView = m_NavigationHandler.NavigationCamera.Camera.fieldOfView;

        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            // Trains are paused for the camera blend and resumed in the completion callback.
            ToolProvider.GetCurrentBuilderMode().TrainController.StopTrainMovement();
        }
        if (!AudioManager.Instance.IsSFXMuted)
        {
            m_TransitionAudioSource.clip = AudioManager.Instance.GetSFXClip("TRSB_Nav_1stPersonOUT");
            m_TransitionAudioSource.Play();
        }
        m_GotoBuilderModeCameraBehaviour.StartTransitionSequence(m_TransitionCamera, ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera);
        // The callback is assigned after StartTransitionSequence. If the transition completed
        // synchronously, this handler would not be called for it.
        m_GotoBuilderModeCameraBehaviour.m_OnTransitionEnded = delegate ()
        {
            // Trigger interstitial of type ActivityMode when it goes back to builder view
            Marketing.ShowInterstitial("ActivityMode");

            if (ToolProvider.GetCurrentBuilderMode() != null)
            {
                ToolProvider.GetCurrentBuilderMode().TrainController.ResumeTrainMovement();
            }
            m_TransitionCamera.enabled = false;

            m_TrainButtonPanelController.ReadyPanelForBuilderMode();
            ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.BUILDER_CAMERA);
            ToolProvider.GetCurrentBuilderMode().ActivateBuildMode(true);
            ToolProvider.GetCurrentBuilderMode().SetBuilderCameraStatus(true);

            // The inner check repeats a condition the outer one already excludes, so the tab
            // switch to TRACK can never run. The tray and tabs always reopen through the else
            // branch.
            if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED") && !Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION == true)
            {
                if (Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION == true && CurrentTrayID == GameEnums.eGridObjectType.TERRAIN)
                {
                    m_TrayTabsController.OpenTabsPanel();
                    m_TrayTabsController.SwitchToTab(GameEnums.eGridObjectType.TRACK);
                }
                else
                {
                    m_TrayController.OpenTray();
                    m_TrayTabsController.OpenTabsPanel();
                }

                m_ReturnPanel.Open();
                ShowARPanel();
                m_TrainButtonPanelController.OpenPanel();
            }
            m_ReturnPanel.UpdateSprite();
            if (m_OnModeSwitch != null)
            {
                m_OnModeSwitch(m_GameMode);
            }
            OnGameModeSwitched();
        };
        // Inactivity tracking restarts straight away, before the camera transition ends.
        NotifyObservers(new sNotification("StartInactivity", this));
    }

    /// <summary>
    /// Fades in a transparent white screen gradually while bag is moving to center.
    /// </summary>
    /// <returns>The in white screen while bag moving to center.</returns>
    protected IEnumerator FadeInWhiteScreenWhileBagMovingToCenter()
    {
        yield return new WaitForSeconds(1);
        if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED") && FlowManager.Instance.CurrentView is BuilderView)
        {
            BuilderView builderView = FlowManager.Instance.CurrentView as BuilderView;
            MeshRenderer whiteScreen = builderView.WhiteScreen;
            whiteScreen.enabled = true;
            // The screen is moved to z = -370, which is in front of the bag at z = -410 as seen
            // from the camera.
            whiteScreen.transform.position = new Vector3(whiteScreen.transform.position.x, whiteScreen.transform.position.y, -370);
            if (m_WhiteScreenTweener != null)
            {
                m_WhiteScreenTweener.Kill();
            }
            m_WhiteScreenTweener = whiteScreen.sharedMaterial.DOFade(1f, 0.5f).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// Delegate that is fired when the bag move animation has ended.
    /// </summary>
    protected void OnBagMoveDone()
    {
        // The flag is set before the collection flow starts, so the collection view sees the
        // reward as coming from a blueprint.
        Singleton<WinnableObjectManager>.Instance.IsWinningBlueprintReward = true;
        FlowManager.Instance.TriggerAction("GO_TO_COLLECTION");
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Sets up the builder tray.
    /// </summary>
    private void SetupBuilderTray()
    {
        BuilderTrayData loData = m_BuilderLayoutHandler.LoadBuilderTray();
        m_TrayController = loData.m_TrayController;
        m_TrayTabsController = loData.m_TrayTabsController;
        m_GarbageBinSprite = loData.m_TrashBinSprite;

        // Computes the garbage bin area.
        Vector2 loGarbageBinScreenTopLeftCorner = CameraManager.Instance.GUICamera.WorldToScreenPoint(loData.m_TrashBinTopLeftAnchor.position);
        Vector2 loGarbageBinScreenBottomRightCorner = CameraManager.Instance.GUICamera.WorldToScreenPoint(loData.m_TrashBinBottomRightAnchor.position);

        m_GarbageBinScreenHorizontalBoundaries = new Vector2(loGarbageBinScreenTopLeftCorner.x, loGarbageBinScreenBottomRightCorner.x);
        // The vertical range is stored as (bottom, top) because screen-space y grows upward. The
        // bottom-right anchor therefore gives the lower bound and the top-left anchor gives the
        // upper bound. For example, a top-left corner at (900, 200) and a bottom-right corner at
        // (1000, 100) give x in [900, 1000] and y in [100, 200].
        m_GarbageBinScreenVerticalBoundaries = new Vector2(loGarbageBinScreenBottomRightCorner.y, loGarbageBinScreenTopLeftCorner.y);
    }

    /// <summary>
    /// Initializes the components.
    /// </summary>
    /// <param name="hideTrayOnStart">Whether the tray is hidden on start.</param>
    private void InitializeComponents(bool hideTrayOnStart = false)
    {
        // The bin is initialized before the tray, which reads m_GarbageBinSprite assigned by
        // SetupBuilderTray. This call must therefore follow SetupBuilderTray.
        InitializeGarbageBin();
        m_TrayController.Initialize(m_DefaultTrayId, hideTrayOnStart);
        m_TrayTabsController.Initialize(m_DefaultTrayId);
        m_UITouchHandler.Initialize(true);
        m_TrainButtonPanelController.Initialize();
        m_NavigationHandler.Initialize();
        m_TrainSpeedControllerPanel.Initialize();
        m_ReturnPanel.Initialize();
        m_SkipFtuxPanel.Initialize();
        m_TrainProjectionController.Initialize();
        m_GearPanel.Initialize();
        m_WhistlePanel.Initialize();
        if (!hideTrayOnStart && !ARController.IsInstanceNull && ARController.Instance.IsSupported)
        {
            ShowARPanel();
            ARController.Instance.ARToolsController.TreasureHuntController.CheckIfHuntPossible();
        }

        m_TransitionCamera.enabled = false;
    }

    /// <summary>
    /// Registers this instance to its dependencies and observed subjects.
    /// </summary>
    private void RegisterComponents()
    {
        m_TrayTabsController.RegisterObserver(this);
        m_TrainButtonPanelController.RegisterObserver(this);
        m_NavigationHandler.RegisterObserver(this);
        m_ReturnPanel.RegisterObserver(this);
    }

    /// <summary>
    /// Transition to driver mode.
    /// </summary>
    private void GotoNavigationMode()
    {
        NotifyObservers(new sNotification("StopInactivity", this));
        // This records for the voice-over data that driver mode was used at least once this
        // session.
        Global.VOData.NAVIGATION_MODE_ACTIVATED_IN_THIS_SESSION = true;
        m_NavigationHandler.SetReady(m_SelectedBasicTrain);

        ToolProvider.StaticUIController.SetActivateVignetteObject(false);
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.NAVIGATION_CAMERA);

        m_SkipFtuxPanel.Close();

        // When already driving, choosing another train only moves the camera, with no transition
        // and no panel changes. The transition flag is cleared at once.
        if (m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            m_IsTransitioningToDriverMode = false;
            m_NavigationHandler.ActivateNavigationCamera();
        }
        else
        {
            m_GameMode = GameEnums.eGameMode.NAVIGATION_MODE;
            if (m_OnModeSwitch != null)
            {
                m_OnModeSwitch(m_GameMode);
            }

            AudioManager.Instance.SetMusicAsLooping(true);
            AudioManager.Instance.PlayMusic(Global.MusicData.GetNextDriverModeMusic(), true);

            m_TrayController.CloseTray();
            m_TrayTabsController.CloseTabsPanel();
            m_ReturnPanel.Close();
            HideARPanel();
            m_TrainButtonPanelController.ClosePanel();
            m_TrainSpeedControllerPanel.ClosePanel();
            m_ReturnPanel.UpdateSprite();

            // Build mode and the builder camera are switched off before the transition camera
            // copies the builder camera's pose.
            ToolProvider.GetCurrentBuilderMode().ActivateBuildMode(false);
            ToolProvider.GetCurrentBuilderMode().SetBuilderCameraStatus(false);

            m_TransitionCamera.enabled = true;
            m_TransitionCamera.transform.position = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.transform.position;
            m_TransitionCamera.transform.localEulerAngles = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.transform.localEulerAngles;
            m_TransitionCamera.fieldOfView = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.fieldOfView;

            if (ToolProvider.GetCurrentBuilderMode() != null)
            {
                ToolProvider.GetCurrentBuilderMode().TrainController.StopTrainMovement();
            }
            if (!AudioManager.Instance.IsSFXMuted)
            {
                m_TransitionAudioSource.clip = AudioManager.Instance.GetSFXClip("TRSB_Nav_1stPersonIN");
                m_TransitionAudioSource.Play();
            }
            m_GotoNavigationModeCameraBehaviour.StartTransitionSequence(m_TransitionCamera, m_NavigationHandler.NavigationCamera.Camera);
            m_GotoNavigationModeCameraBehaviour.m_OnTransitionEnded = delegate ()
            {
                m_TransitionCamera.enabled = false;
                m_TrainButtonPanelController.ReadyPanelForDriverMode();

                m_WhistlePanel.Activate();
                // Before FTUX is complete, the return button and speed panel stay hidden in driver
                // mode. Only the train buttons open.
                if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED"))
                {
                    m_ReturnPanel.Open();
                    m_TrainSpeedControllerPanel.OpenPanel();
                }
                m_TrainButtonPanelController.OpenPanel();
                m_NavigationHandler.ActivateNavigationCamera();

                if (ToolProvider.GetCurrentBuilderMode() != null)
                {
                    ToolProvider.GetCurrentBuilderMode().TrainController.ResumeTrainMovement();
                }

                // The flag is cleared only after the camera arrives, which keeps train buttons
                // from starting another transition during the blend.
                m_IsTransitioningToDriverMode = false;

                OnGameModeSwitched();
            };
        }
    }

    /// <summary>
    /// Delegate that is fired when the same train is re-selected.
    /// </summary>
    private void OnSameTrainReselected()
    {
        m_NavigationHandler.OnSameTrainReselected();
    }

    #region UITouchHandler callback delegates

    /// <summary>
    /// Delegate that is fired when the screen is touched down.
    /// </summary>
    /// <param name="touchPosition">The touch down position.</param>
    private void OnScreenTouchDown(Vector2 touchPosition)
    {
        // In driver mode, touches go to the navigation handler. Otherwise touch-down stops
        // inactivity tracking and release restarts it.
        if (m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            m_NavigationHandler.OnScreenTouchDown(touchPosition);
        }
        else
        {
            NotifyObservers(new sNotification("StopInactivity", this));
        }
    }

    /// <summary>
    /// Delegate that is fired when the screen is clicked.
    /// </summary>
    /// <param name="clickPosition">The click position.</param>
    private void OnScreenClicked(Vector2 clickPosition)
    {
    }

    /// <summary>
    /// Delegate that is fired when the screen is dragged.
    /// </summary>
    /// <param name="deltaPosition">The delta position.</param>
    private void OnScreenDragged(Vector2 deltaPosition)
    {
        if (m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            m_NavigationHandler.OnScreenDragged(deltaPosition);
        }
    }

    /// <summary>
    /// Delegate that is fired when the screen is released.
    /// </summary>
    /// <param name="touchPosition">The release position.</param>
    private void OnScreenRelease(Vector2 touchPosition)
    {
        if (m_GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            m_NavigationHandler.OnScreenRelease(touchPosition);
        }
        else
        {
            NotifyObservers(new sNotification("StartInactivity", this));
        }
    }

    #endregion

    #region Tray stuff

    /// <summary>
    /// Updates the garbage bin logic.
    /// </summary>
    private void UpdateGarbageBinLogic()
    {
        if (m_GridobjectsDragged.Count > 0)
        {
            bool isDraggedOutOfTray = false;
            for(int c = 0;c<m_GridobjectsDragged.Count;c++)
            {
                // Entries can become null, for example when a dragged object is destroyed before
                // its touch ends. They are skipped rather than removed, so a stale null entry
                // keeps the dragged count above zero.
                if(m_GridobjectsDragged[c]!=null)
                {
                    if(m_GridobjectsDragged[c].IsDraggedOutOfTray)
                    {
                        isDraggedOutOfTray = true;
                        break;
                    }
                }
            }

            // Unlike the loop above, this one does not stop at the first match. The outcome is the
            // same either way: the flag is true if any non-null dragged piece has moved further
            // than the threshold.
            bool overGarbageDistanceThreshold = false;
            for (int c = 0; c < m_GridobjectsDragged.Count; c++)
            {
                if (m_GridobjectsDragged[c] != null)
                {
                    if (m_GridobjectsDragged[c].DraggedDistance > GARBAGE_BIN_DRAG_DISTANCE_THRESHOLD)
                    {
                        overGarbageDistanceThreshold = true;
                    }
                }
            }

            // The bin only appears while no dragged piece has left the tray and at least one has
            // moved more than 35 units. Pieces dragged out of the tray onto the grid keep the tray
            // open instead of turning it into the bin.
            if (!isDraggedOutOfTray)
            {
                if (overGarbageDistanceThreshold)
                {
                    SetGarbageBinIconStatus(true);

                    // Toggle the garbage bin colors depending on if the gridobject is on it or not.
                    if (m_GridObjectsHoveringGarbageBin.Count > 0)
                    {
                        m_GarbageBinSprite.color = GARBAGE_BIN_HOVERED_COLOR;
                    }
                    else
                    {
                        m_GarbageBinSprite.color = GARBAGE_BIN_NORMAL_COLOR;
                    }
                }
                else
                {
                    SetGarbageBinIconStatus(false);
                }
            }
            else
            {
                SetGarbageBinIconStatus(false);
            }
        }
        else
        {
            SetGarbageBinIconStatus(false);
        }
    }

    /// <summary>
    /// Checks if the specified point is on the garbage bin bounds.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>TRUE if the specified point is on the garbage bin bounds, FALSE otherwise.</returns>
    private bool WithinGarbageBinBounds(Vector2 point)
    {
        // Both ends are inclusive, so a point lying exactly on an edge counts as over the bin. If
        // an anchor pair were ever swapped, the minimum would exceed the maximum and no point
        // could match.
        return point.x >= m_GarbageBinScreenHorizontalBoundaries.x && point.x <= m_GarbageBinScreenHorizontalBoundaries.y &&
               point.y >= m_GarbageBinScreenVerticalBoundaries.x && point.y <= m_GarbageBinScreenVerticalBoundaries.y;
    }

    /// <summary>
    /// Delegate that is fired when the tray is refreshed.
    /// </summary>
    private void OnTrayRefreshed()
    {
        m_IsListeningToTrayTabs = true;
        m_TrayTabsController.SetTabTouchBlockerStatus(false);
    }

    /// <summary>
    /// Shows or hides the garbage bin.
    /// </summary>
    /// <param name="showGarbageBin">The flag that determines if the garbage bin should be toggled on or off.</param>
    private void SetGarbageBinIconStatus(bool showGarbageBin)
    {
        // Verify if the icon is already set as the one sent as arg.
        if (IsGarbageActive == showGarbageBin)
            return;

        if (m_GarbageBinSprite != null)
        {
            m_GarbageBinSprite.gameObject.SetActive(showGarbageBin);
        }

        if (m_TrayController != null)
        {
            if (showGarbageBin)
            {
                // While the bin is shown, the tray and tabs are closed, and they are reopened as
                // soon as the bin hides. Any caller that hides the bin therefore also reopens the
                // tray.
                m_TrayController.CloseTray();
            }
            else
            {
                m_TrayController.OpenTray();
            }
        }

        if (m_TrayTabsController != null)
        {
            if (showGarbageBin)
            {
                m_TrayTabsController.CloseTabsPanel();
            }
            else
            {
                m_TrayTabsController.OpenTabsPanel();
            }
        }
    }

    /// <summary>
    /// Initializes the Garbage Bin.
    /// </summary>
    private void InitializeGarbageBin()
    {
        // At set-up no drag is in progress, so the sprite is switched off directly. The
        // SetGarbageBinIconStatus path is avoided, which would also open the tray and tabs before
        // they are initialized.
        if (m_GridobjectsDragged.Count == 0)
        {
            // Nothing is being dragged right now, so the garbage icon should be off.
            m_GarbageBinSprite.gameObject.SetActive(false);
        }
        else
        {
            UpdateGarbageBinLogic();
        }
    }

    #endregion

    /// <summary>
    /// Transitions to the main menu.
    /// </summary>
    private void TransitionToMainMenu()
    {
        ToolProvider.GetCurrentBuilderMode().PrepareForTransitionToMainMenu();
        ToolProvider.SelectedBuilderModeId = ToolProvider.GetCurrentBuilderMode().ID;
        // The builder mode is re-parented under the flow manager and keeps its world pose, so that
        // it stays alive through the scene change.
        ToolProvider.GetCurrentBuilderMode().transform.SetParent(FlowManager.Instance.transform, true);
        // Main menu parameters may be null. If the caller passed a dictionary that already holds
        // "ColorRampBlendHandler", Add throws.
        if (m_MainMenuParameters == null)
        {
            m_MainMenuParameters = new Dictionary<string, object>();
        }
        m_MainMenuParameters.Add("ColorRampBlendHandler", ToolProvider.GetCurrentBuilderMode().BuilderCamera.ColorRampBlendHandler);

        // An unfinished blueprint first shows its ghost objects, with half a second before and
        // after, and then goes to the menu. This path skips the quality check.
        if (ToolProvider.GetCurrentBuilderMode().IsBlueprint && !SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlaced)
        {
            this.StartStoppableCoroutine(WaitForBlueprintToHideAndTriggerMainMenu());
        }
        else
        {
            // A saved quality of LOW (also read when none was saved) sends the game through the
            // loading main-menu route;
            // any other value goes straight to the main menu.
            int savedQuality = Configurations.UserPreferences.Load<int>("ANDROID_QUALITY");
            Benchmark.BenchmarkQuality benchmarkQuality = (Benchmark.BenchmarkQuality)(savedQuality);
            if (benchmarkQuality == Benchmark.BenchmarkQuality.LOW)
            {
                FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU_LOADING", m_MainMenuParameters);
            }
            else
            {
                FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", m_MainMenuParameters);
            }
        }
    }

    /// <summary>
    /// Wait for the blueprint to hide and trigger the main menu.
    /// </summary>
    /// <returns>The for blueprint to hide and trigger main menu.</returns>
    private IEnumerator WaitForBlueprintToHideAndTriggerMainMenu()
    {
        yield return new WaitForSeconds(0.5f);
        ToolProvider.GetCurrentBuilderMode().ShowAllGhostObjects();
        yield return new WaitForSeconds(0.5f);
        FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", m_MainMenuParameters);
    }

    /// <summary>
    /// Delegate that is fired when the game mode is switched.
    /// </summary>
    private void OnGameModeSwitched()
    {
        // This is the single place that turns touches back on after a mode transition has disabled
        // them.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.ManageTrainsMovingSFX();
        }
    }

    #region Panel toggling

    /// <summary>
    /// Shows the ar var panel.
    /// </summary>
    private void ShowARPanel()
    {
        // The AR activation panel is never shown while driving.
        if (m_GameMode != GameEnums.eGameMode.NAVIGATION_MODE)
        {
            ARController.Instance.ShowARActivationUIPanel();
        }
    }

    /// <summary>
    /// Hides all ar ui panels.
    /// </summary>
    private void HideARPanel()
    {
        ARController.Instance.HideAllARUI();
    }

    #endregion

    /// <summary>
    /// Checks whether the garbage bin is active.
    /// </summary>
    /// <returns>TRUE if the garbage bin is active, FALSE otherwise.</returns>
    private bool IsGarbageBinActive()
    {
        return m_GarbageBinSprite != null && m_GarbageBinSprite.gameObject.activeSelf;
    }

    private static bool HasCameraPermissions()
    {
        // Both GRANTED and UNRESTRICTED count as having camera access.
        return Permissions.GetDeviceStatus(Permissions.eMediaType.CAMERA) == Permissions.eStatusType.GRANTED ||
               Permissions.GetDeviceStatus(Permissions.eMediaType.CAMERA) == Permissions.eStatusType.UNRESTRICTED;
    }

    /// <summary>
    /// Calculates which of the panel's has the longest animation duration
    /// </summary>
    /// <returns>The longest panel animation duration.</returns>
    private float CalculateLongestPanelAnimation()
    {
        m_PanelAnimationDurations.Clear();
        m_PanelAnimationDurations.Add(m_TrayController.AnimationDuration);
        m_PanelAnimationDurations.Add(m_TrayTabsController.GetLongestAnimationDuration());
        m_PanelAnimationDurations.Add(m_TrainSpeedControllerPanel.AnimationDuration);
        m_PanelAnimationDurations.Add(m_ReturnPanel.AnimationDuration);
        m_PanelAnimationDurations.Add(m_ShowcaseUIHandler.AnimationDuration);
        m_PanelAnimationDurations.Add(m_TrainButtonPanelController.AnimationDuration);

        // The AR duration is included only when the AR UI controller exists.
        if (ARController.Instance != null && ARController.Instance.ARUIController != null)
        {
            m_PanelAnimationDurations.Add(ARController.Instance.ARUIController.ARActivationAnimationDuration);
        }

        float longestDuration = DEFAULT_MAIN_MENU_TRANSITION_DURATION;
        for (int i = 0; i < m_PanelAnimationDurations.Count; ++i)
        {
            float currentDuration = m_PanelAnimationDurations[i];
            if (currentDuration > longestDuration)
            {
                longestDuration = currentDuration;
            }
        }

        return longestDuration;
    }

    private void GoToArModePostPermission()
    {
        // The counter is reset to zero by OnApplicationFocus before the first call, so with a
        // limit of 5 the status is polled on at most five consecutive frames (counts 1 to 5).
        // While the status stays NOT_DETERMINED, counts 1 to 4 schedule another try and count 5
        // gives up without entering AR mode. Any other status, granted or not, goes straight on to
        // GoToARMode.
        ++m_ARPermissionFrameCounter;
        if (Permissions.GetDeviceStatus(Permissions.eMediaType.CAMERA) == Permissions.eStatusType.NOT_DETERMINED)
        {
            if (m_ARPermissionFrameCounter < MAX_AR_POST_PERMISSION_WAIT_FRAME_COUNTER)
            {
                DelayCall.ByOneFrame(GoToArModePostPermission);
            }
            return;
        }

        GoToARMode();
    }

    #endregion
}
