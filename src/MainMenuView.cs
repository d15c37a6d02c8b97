/*
 * Runs the main-menu screen: a scrolling tray of builder modes, blueprint booklets and store
 * boxes, with the camera, room background and voice-over hints around it. The view framework calls
 * OnViewLoaded, then OnViewOpened, which runs Initialize, plus focus gain and loss and
 * HandleAction. Tray scroll and snap callbacks share the m_StartScrolling flag, so a snap is
 * handled only after real scrolling; a short timer then shows panels and voice-overs. Play hands
 * the camera, table and room to the chosen builder mode and triggers the game scene. CamaraSetup
 * and OnIntroSequenceEnded take them back on return.
 */
using TelraTia.Settings.Configurations;
using TelraTia.Voiceovers;
using TelraTia.Voiceovers.VoiceoverResources;
using TelraTia.PackDefinitionModule;
using TelraTia.IxteLio;
using TelraTia.IxteLio.MainMenu;
using DG.Tweening;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main-menu view. Each timer field below is advanced from Update, alongside DOTween tweens and
/// coroutines that drive the transitions.
/// </summary>
public class MainMenuView : View
{
    // Consts
    #region Constants
    public static class FlowActions
    {
        /// <summary>
        /// Action name matched in HandleAction; together with a non-empty product parameter it
        /// scrolls the tray to that product.
        /// </summary>
        public const string SELECT_PACK = "SELECT_PACK";
    }

    public static class FlowParameters
    {
        /// <summary>
        /// Key for the product or item id that SELECT_PACK should scroll to; HandleAction reads the
        /// same literal text directly.
        /// </summary>
        public const string PRODUCT = "Product";
        /// <summary>
        /// Optional bool passed on to StartAutoScrollingSequence; when it is missing, HandleAction
        /// uses false.
        /// </summary>
        public const string SNAP_TO_TARGET = "SnapToTarget";
    }

    /// <summary>
    /// Last-active view keys that IsComingFromLaunch treats as arriving from launch; a match
    /// selects the white-screen fade and the preload coroutine in Start.
    /// </summary>
    private static readonly List<string> INTRO_VIDEO_VIEWS = new List<string>() { "CHARTBOOST_INTRO_VIDEO", "INTRO", "NATIVE_MOVIE_PLAYER", "SPLASH", "INTRO_BUILDER_SHOW_CASE", "", "FIRST_INSTALL" };

    /// <summary>
    /// Upper bound for LoadingPositionIndex; any value set above it wraps back to zero.
    /// </summary>
    private const int MAX_LOADING_POSITION_INDEX = 9;
    /// <summary>
    /// Distance from the tray centre, in the tray controller's units, beyond which a drag counts as
    /// real scrolling and hides the panels.
    /// </summary>
    private const float SELECTED_ITEM_TO_CENTER_THRESHOLD = 30.0f;
    /// <summary>
    /// Seconds after a snap before OnSnappedTimerDone runs; also the delay before the perspective
    /// camera is hidden on focus loss.
    /// </summary>
    private const float SNAPPED_WAIT_TIME = 0.15f;
    /// <summary>
    /// Seconds to wait after settling on a store box before the pack-name voice-over starts.
    /// </summary>
    private const float UPSELL_VO_PLAY_DELAY = 0.5f;
    private const float UI_ANIMATION_TIME = 0.3f;
    /// <summary>
    /// Parameter key that marks arrival with a follow-up action; STORE_ITEM_KEY is read only when
    /// this key is present.
    /// </summary>
    public const string NEXT_ACTION_KEY = "ViewNextAction";
    public const string STORE_ITEM_KEY = "StoreItemKey";
    /// <summary>
    /// Resources path loaded once, when the first blueprint payoff plays.
    /// </summary>
    public const string MAIN_MENU_BLUEPRINT_PAYOFF_PREFAB_PATH = "Prefabs/Blueprint/MainMenuBlueprintPayoff";
    /// <summary>
    /// Key under which the background colour ramp handler goes to the game scene;
    /// OnIntroSequenceEnded copies the handler that comes back under it.
    /// </summary>
    public const string COLOR_RAMP_BLEND_HANDLER_KEY = "ColorRampBlendHandler";

    /// <summary>
    /// World position given to the payoff object when it is first created.
    /// </summary>
    private readonly Vector3 MAIN_MENU_BLUEPRINT_PAYOFF_OFFSET = new Vector3(0, 75, 0);

    /// <summary>
    /// Start rotation of the light when returning from the game scene; CamaraSetup tweens from here
    /// to the final angles.
    /// </summary>
    private static readonly Vector3 DIRECTIONAL_LIGHT_INITIAL_LOCAL_EULER_ANGLES = new Vector3(42.5f, 346, 6.39f);
    private static readonly Vector3 DIRECTIONAL_LIGHT_Final_LOCAL_EULER_ANGLES = new Vector3(28.8f, 13.8f, 6.39f);
    /// <summary>
    /// Seconds without scroll or snap events before a hint voice-over is tried; tray callbacks
    /// restart the timer.
    /// </summary>
    private const float MAIN_MENU_INACTIVE_HINT_TIME = 20.0f;
    /// <summary>
    /// Parameter key for a Box handed back to this view; OnFocusGain reads it when m_SelectedBox is
    /// empty.
    /// </summary>
    public const string MAIN_MENU_STORE_BOX_KEY = "MainMenuStoreBox";
    #endregion

    // Actions
    public System.Action<string> m_OnScrollerSnapped;

    // Public
    public Camera MainMenuCamera { get { return m_PerspectiveCamera; } }
    public BuilderModeTrayController BuilderModeTrayController { get { return m_BuilderModeTrayScrollController; } }
    public RoomEnvironmentHandler RoomEnvironmentHandler { get { return m_RoomEnvironmentHandler; } }
    /// <summary>
    /// Wraps above MAX_LOADING_POSITION_INDEX: setting 10 stores 0 and setting 9 stores 9. Negative
    /// values are stored unchanged. The backing field is static, so one value is shared across
    /// instances and survives view reloads.
    /// </summary>
    public static int LoadingPositionIndex { get { return m_BuilderModeLoadingPositionIndex; } set { if (value > MAX_LOADING_POSITION_INDEX) { m_BuilderModeLoadingPositionIndex = 0; } else { m_BuilderModeLoadingPositionIndex = value; } } }

    /// <summary>
    /// Read-only access to the scroll threshold for other classes.
    /// </summary>
    public static float GetSelectedItemToCenterThreshold { get { return SELECTED_ITEM_TO_CENTER_THRESHOLD; } }

    // Serialized Variables
    #region Serialize Variables
    [Header("Components")]
    [SerializeField]
    protected Camera m_PerspectiveCamera;

    /// <summary>
    /// Only one of the two layout containers stays active; SetBuildModeContainerBasedOnLayout
    /// disables the other one.
    /// </summary>
    [SerializeField]
    protected Transform m_IpadBuilderModeContainer;

    [SerializeField]
    protected Transform m_IphoneBuilderModeContainer;

    [SerializeField]
    protected MainMenuUIController m_MainMenuUIController;

    [SerializeField]
    protected BuilderModeTrayController m_BuilderModeTrayScrollController;

    /// <summary>
    /// Full-screen overlay. Awake clones its material, and a launch arrival fades it out.
    /// </summary>
    [SerializeField]
    protected MeshRenderer m_WhiteScreen;

    /// <summary>
    /// Backdrop that Initialize hides; it is handed to the blueprint payoff.
    /// </summary>
    [SerializeField]
    protected Renderer m_PostStorePayoffBackground;

    [SerializeField]
    protected MainMenuBackgroundHandler m_MainMenuBackgroundHandler;

    /// <summary>
    /// Rotated by CamaraSetup when the menu returns from the game scene.
    /// </summary>
    [SerializeField]
    protected Light m_DirectionalLight;

    [Header("Room Environement Related Components")]
    [SerializeField]
    protected Transform m_MainMenuBackgroundContainer;

    [Header("Behaviour Scripts")]
    [SerializeField]
    protected MainMenuIntroBehaviour m_MainMenuIntroBehaviour;

    [SerializeField]
    protected FtuxLorvoliaBehaviour m_FtuxLorvoliaBehaviour;
    #endregion

    // Variables
    protected BuilderMode m_BuilderMode;
    /// <summary>
    /// Container chosen from the device layout in Awake.
    /// </summary>
    protected Transform m_BuilderModeContainer;

    /// <summary>
    /// Tray item id saved before going to settings or collection; Initialize scrolls back to it
    /// once and then clears it. It is static, so it survives the view being destroyed and rebuilt.
    /// </summary>
    protected static string m_LastTrayLocation;
    private static bool m_HasPlayedLaunchInterstitial = false;
    /// <summary>
    /// Backing field for LoadingPositionIndex, shared by every instance.
    /// </summary>
    private static int m_BuilderModeLoadingPositionIndex = 0;

    /// <summary>
    /// True from the moment a drag crosses the threshold until the next snap; it gates snap
    /// handling and blocks the play button while set.
    /// </summary>
    private bool m_StartScrolling;
    private string m_SnappedBuilderId;
    /// <summary>
    /// Item id from the first scroll callback of a gesture; moving to another id, or moving past
    /// the threshold, starts scrolling.
    /// </summary>
    private string m_InitialSelectedItemIdOnScrolling = string.Empty;

    /// <summary>
    /// Store box that is selected or carried into the store and back; UnlockStoreBox clears it
    /// after a return from the store is handled.
    /// </summary>
    private Box m_SelectedBox;
    private MainMenuBlueprintPayoff m_MainMenuBlueprintPayoff;
    protected List<string> m_NextBlueprint = new List<string>();
    /// <summary>
    /// Filled in Start with blueprints that are completed but not yet acquired, just before Start
    /// marks them acquired.
    /// </summary>
    protected List<string> m_PayoffBlueprint = new List<string>();

    /// <summary>
    /// Highlight effect, created only once FTUX is completed.
    /// </summary>
    private BuilderTrayHighlights m_BuilderTrayHighlights;

    // Timers
    private Timer m_OnSnappedTimer = new Timer(0.0f);
    /// <summary>
    /// Started on focus loss with SNAPPED_WAIT_TIME seconds; when it finishes it hides the
    /// perspective camera, and OnFocusGain shows the camera again.
    /// </summary>
    private Timer m_DeactivatePerspectiveCameraTimer = new Timer(0.0f);
    /// <summary>
    /// Started on focus loss for 1.5 seconds; when it finishes it hides the tray object, and
    /// OnFocusGain reactivates it.
    /// </summary>
    private Timer m_DeactivateBuilderModeTrayScrollController = new Timer(0.0f);

    /// <summary>
    /// Item id to auto-scroll to, taken from STORE_ITEM_KEY. While it is set and the last view was
    /// collection or the game scene, a snap onto a store box opens the store.
    /// </summary>
    private string m_ScrollToBoxID = string.Empty;
    /// <summary>
    /// Blueprint whose payoff is playing; cleared when the payoff finishes.
    /// </summary>
    private string m_BlueprintToAcquired = string.Empty;

    protected Tweener m_WhiteScreenTweener;
    private RoomEnvironmentHandler m_RoomEnvironmentHandler;
    private ScrollerTextureOffsetter m_RoomBackgroundScrollTextureOffsetter;

    /// <summary>
    /// Pack names that were purchased or restored and still wait to be unlocked on the tray;
    /// duplicates and free packs are never added.
    /// </summary>
    private List<string> m_RecentlyUnlockedProducts = new List<string>();
    private Timer m_MainMenuInactiveTimer = new Timer(0.0f);
    /// <summary>
    /// Upsell timer. It first waits UPSELL_VO_PLAY_DELAY, then waits the value returned by the
    /// pack-name voice-over times 1.15.
    /// </summary>
    private Timer m_UpsellWaitTimer = new Timer(0.0f);
    /// <summary>
    /// Waits for the panel hide animation before the box is handed to the store.
    /// </summary>
    private Timer m_ShowStoreWithBoxTimer = new Timer(0.0f);

    private MainMenuMarketing m_Marketing;

    /// <summary>
    /// Builder mode the menu returned from in the game scene; CamaraSetup copies its camera.
    /// </summary>
    private BuilderMode m_CachedFromTransitionBuilderMode;

    private string m_SelectedBookletId = string.Empty;
    /// <summary>
    /// Store item whose pack name is playing; the follow-up upsell plays only if the same item is
    /// still selected.
    /// </summary>
    private string m_CurrentPlayingPackNameVOId = string.Empty;

    /// <summary>
    /// Set when the settings button opens the age gate; GainFocus consumes it.
    /// </summary>
    private bool m_SettingsButtonFired;

    /// <summary>
    /// Set by HandleAction's SELECT_PACK so that the next settled snap skips the marketing
    /// interstitial once.
    /// </summary>
    private bool m_SwrveAdButtonFired;
    /// <summary>
    /// Set when a purchase succeeds while the app is unfocused; the tray refresh then runs on the
    /// next focus gain.
    /// </summary>
    private bool m_UpdateScrollerOnApplicationFocusGain;
    /// <summary>
    /// Whether the last game-scene transition was the FTUX one; in that case OnViewClosed keeps
    /// voice-overs playing.
    /// </summary>
    private bool m_IsFTUX;

    #region MonoBehaviour_Methods
    /// <summary>
    /// Connects the timer callbacks, picks the layout container, clones the white-screen material,
    /// attaches marketing and subscribes to more-apps events; OnDestroy removes those
    /// subscriptions.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_DeactivatePerspectiveCameraTimer.m_OnDone = DeactivatePerspectiveCamera;
        m_DeactivatePerspectiveCameraTimer.IsHandlingPauseManager = true;

        m_DeactivateBuilderModeTrayScrollController.m_OnDone = DeactivateBuilderModeTrayScrollController;
        m_DeactivateBuilderModeTrayScrollController.IsHandlingPauseManager = true;

        m_ShowStoreWithBoxTimer.m_OnDone = ShowStoreWithBox;
        m_ShowStoreWithBoxTimer.IsHandlingPauseManager = true;

        PhysicsController.PhysicsEnabled = false;

        SetBuildModeContainerBasedOnLayout();

        if (m_WhiteScreen != null)
        {
            // Cloning the material means fading its alpha does not touch the shared asset;
            // sharedMaterial used later then refers to this clone.
            m_WhiteScreen.material = new Material(m_WhiteScreen.material);
        }
        InitializeMarketing();

        // The tray's touch collider is off while more-apps content is open and comes back when
        // that content finishes.
        MoreAppsManager.Instance.moreAppsTappedCallback += DisableTouchController;
        MoreAppsManager.Instance.moreAppsFinishedCallback += EnableTouchController;
    }

    protected override void Start()
    {
        base.Start();
        // On a launch arrival, PreLoadScene runs from this coroutine, so OnViewOpened calls
        // Initialize without it.
        if (IsComingFromLaunch())
        {
            StartCoroutine(PreLoadSceneCoroutine());
        }
        // With no flow manager, Initialize runs here rather than from OnViewOpened.
        if (FlowManager.IsInstanceNull)
        {
            Initialize();
        }

        m_RecentlyUnlockedProducts.Clear();
        // Purchase and restore results fill m_RecentlyUnlockedProducts, which UnlockStoreBox
        // applies when a box comes back from the store.
        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded += OnRestoreSuccess;
        }

        UpdateBlueprintList();
    }

    /// <summary>
    /// Each timer is advanced from here, once per frame.
    /// </summary>
    protected void Update()
    {
        m_OnSnappedTimer.Update();
        m_MainMenuInactiveTimer.Update();
        m_UpsellWaitTimer.Update();
        m_DeactivatePerspectiveCameraTimer.Update();
        m_DeactivateBuilderModeTrayScrollController.Update();
        m_ShowStoreWithBoxTimer.Update();
    }

    /// <summary>
    /// Detaches the more-apps, deletion-timer and store callbacks, stops the hint and upsell timers
    /// and kills the fade tween, so none of them reaches the destroyed view.
    /// </summary>
    protected override void OnDestroy()
    {
        MoreAppsManager.Instance.moreAppsTappedCallback -= DisableTouchController;
        MoreAppsManager.Instance.moreAppsFinishedCallback -= EnableTouchController;

        m_MainMenuUIController.BombDeletionBehaviour.m_OnDeletionTimerStarted = null;
        m_MainMenuUIController.BombDeletionBehaviour.m_OnDeletionTimerCancelled = null;

        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSuccess;
        }

        m_MainMenuInactiveTimer.Stop();
        m_MainMenuInactiveTimer.m_OnDone = null;

        m_UpsellWaitTimer.Stop();
        m_UpsellWaitTimer.m_OnDone = null;

        if (m_WhiteScreenTweener != null)
        {
            m_WhiteScreenTweener.Kill();
            m_WhiteScreenTweener = null;
        }

        m_OnScrollerSnapped = null;
        base.OnDestroy();
    }

    /// <summary>
    /// A purchase that finished while the app was in the background defers the tray rebuild to this
    /// point; the flag is cleared after one refresh.
    /// </summary>
    private void OnApplicationFocus(bool isFocused) {
        if(isFocused && m_UpdateScrollerOnApplicationFocusGain) {
            ForceScrollerRefresh();
            m_UpdateScrollerOnApplicationFocusGain = false;
        }
    }
    #endregion MonoBehaviour_Methods

    #region View_Methods
    /// <summary>
    /// Reads the incoming parameters. A store item is read only together with NEXT_ACTION_KEY;
    /// without that key a booklet id is read instead. A room environment handed back is also taken.
    /// For example, NEXT_ACTION_KEY plus a store item "X" sets m_ScrollToBoxID to "X".
    /// </summary>
    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);
        VOController.StopAllVoiceOvers();

        // Cleared on every load, so a scroll target from an earlier visit is not reused.
        m_ScrollToBoxID = string.Empty;
        if (parameters.ContainsKey(NEXT_ACTION_KEY))
        {
            if (parameters.ContainsKey(STORE_ITEM_KEY))
            {
                string storeItem = (string)parameters[STORE_ITEM_KEY];
                if (!string.IsNullOrEmpty(storeItem))
                {
                    m_ScrollToBoxID = storeItem;
                }
            }
        }
        else if (parameters.ContainsKey("SelectedBookletParam"))
        {
            m_SelectedBookletId = (string)parameters["SelectedBookletParam"];
        }

        if (parameters.ContainsKey("ROOM_ENVIRONMENT_HANDLER"))
        {
            m_RoomEnvironmentHandler = parameters["ROOM_ENVIRONMENT_HANDLER"] as RoomEnvironmentHandler;
        }

        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
        // Hides the grid gear on any builder mode still registered from the game scene.
        if (ToolProvider.GetCurrentBuilderMode() != null)
            ToolProvider.GetCurrentBuilderMode().GearSpawner.HideGearOnGrid();
        
    }

    protected override void OnViewOpened()
    {
        base.OnViewOpened();
        // Launch arrivals already ran PreLoadScene from Start's coroutine. Calling it again would
        // attach the += tray and UI handlers twice, so they would fire twice.
        Initialize(!IsComingFromLaunch());
        ToolProvider.StaticUIController.SetActivateVignetteObject(true);
    }

    protected override void OnViewClosed()
    {
        base.OnViewClosed();
        // Saves tray state before the view goes away.
        m_BuilderModeTrayScrollController.SaveBuilderModeData();

        TouchManager.Instance.IsHandlingTouches = true;

        // The session FTUX flag is cleared only once the saved data confirms FTUX completion.
        if (Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION && SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false))
        {
            Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION = false;
        }

        // During an FTUX transition voice-overs are kept, so the intro line started in
        // TransitionToGameScene keeps playing.
        if (!m_IsFTUX)
        {
            VOController.StopAllVoiceOvers();
        }

        Marketing.StopMoreAppsButton(false);
    }

    /// <summary>
    /// Shows again what OnFocusLost scheduled to hide, re-runs snap handling for the current item,
    /// then either finishes a store return or just shows panels.
    /// </summary>
    protected override void OnFocusGain()
    {
        base.OnFocusGain();
        
        m_PerspectiveCamera.gameObject.SetActive(true);
        m_BuilderModeTrayScrollController.gameObject.SetActive(true);
        m_BuilderModeTrayScrollController.SelectedItem.SetActive(true);

        // Snap handling returns early unless m_StartScrolling is set, so this call only acts if a
        // scroll was under way.
        OnBuilderModeScrollerSnapped(m_BuilderModeTrayScrollController.SelectedItemId);

        Box expectedStoreBox = null;

        // A store box can also come back as a parameter, which covers the case where m_SelectedBox
        // is empty.
        if ((m_Parameters.ContainsKey(MAIN_MENU_STORE_BOX_KEY)) && (m_Parameters[MAIN_MENU_STORE_BOX_KEY] as Box) != null)
        {
            expectedStoreBox = m_Parameters[MAIN_MENU_STORE_BOX_KEY] as Box;
        }

        if (m_SelectedBox != null || expectedStoreBox != null)
        {
            if (m_SelectedBox == null && expectedStoreBox != null)
            {
                m_SelectedBox = expectedStoreBox;
            }

            // Takes the room environment and the table back from the box and re-parents the room
            // under the menu container, which undoes the hand-over done in GoToStore.
            if (m_SelectedBox.RoomEnvironmentHandler != null)
            {
                m_RoomEnvironmentHandler = m_SelectedBox.RoomEnvironmentHandler;
                m_SelectedBox.RoomEnvironmentHandler = null;
                m_RoomEnvironmentHandler.transform.SetParent(m_MainMenuBackgroundContainer, false);
                m_RoomEnvironmentHandler.transform.Reset();
                m_RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(true);
            }

            if (m_SelectedBox.TableTransform != null)
            {
                ((m_BuilderModeTrayScrollController.GetSelectedComponent() as BuilderModeTrayDataItem).TableTransform) = m_SelectedBox.TableTransform;
                m_SelectedBox.TableTransform = null;
            }

            // Applies pending unlocks, shows panels and turns touches back on.
            UpdateBox();
            // The collider and auto-scroll button come back one frame later; both are null-checked
            // because the delayed call can run after they are gone.
            DelayCall.ByOneFrame(() =>
            {
                if (m_BuilderModeTrayScrollController != null)
                {
                    m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = true;
                }
                if (m_MainMenuUIController != null)
                {
                    m_MainMenuUIController.SetAutoScrollButtonStatus(true);
                }
            });
            
        }
        else
        {
            m_MainMenuUIController.ShowPanels(m_BuilderModeTrayScrollController.SelectedItemId, m_BuilderModeTrayScrollController.SelectedItemType, false);
        }
    }

    /// <summary>
    /// Unless the last action opened one of the listed overlays on top of the menu, losing focus
    /// schedules the camera and tray to hide and cancels any pending snap callback.
    /// </summary>
    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        
        if (FlowManager.Instance.LastUsedActionKey != "GO_TO_AGE_GATE"
            && FlowManager.Instance.LastUsedActionKey != "GO_TO_MORE_APPS_CONTENT_VERIFICATION"
            && FlowManager.Instance.LastUsedActionKey != "GO_TO_CHARTBOOST_AGE_GATE_POPUP"
            && FlowManager.Instance.LastUsedActionKey != "GO_TO_CHARTBOOST_PARENT_VERIFICATION_POPUP"
            && FlowManager.Instance.LastUsedActionKey != "GO_TO_DIALOG_PROMPT"
            && FlowManager.Instance.LastUsedActionKey != "GO_TO_RATE_THIS_APP")
        {
            m_DeactivatePerspectiveCameraTimer.Start(SNAPPED_WAIT_TIME);
            m_DeactivateBuilderModeTrayScrollController.Start(1.5f);

            m_OnSnappedTimer.Stop();
            m_OnSnappedTimer.m_OnDone = null;
        }
    }

    protected void DeactivatePerspectiveCamera()
    {
        if (m_PerspectiveCamera != null)
        {
            m_PerspectiveCamera.gameObject.SetActive(false);
        }
    }

    protected void DeactivateBuilderModeTrayScrollController()
    {
        if (m_BuilderModeTrayScrollController != null)
        {
            m_BuilderModeTrayScrollController.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the more-apps button at once, before the base closing sequence runs.
    /// </summary>
    protected override void StartClosingSequence()
    {
        MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);

        base.StartClosingSequence();
    }

    /// <summary>
    /// Handles returns from the age gate opened by the settings button, and returns from the store.
    /// </summary>
    public override void GainFocus(Dictionary<string, object> parameters)
    {
        base.GainFocus(parameters);

        if (FlowManager.Instance.LastActiveViewKey == "AGE_GATE" && m_SettingsButtonFired)
        {
            m_SettingsButtonFired = false;

            // The gate counts as passed on a non-null PARAMETER with ACTION SUCCESS, or on RESULT
            // SUCCESS; then panels hide and settings open. A failed gate only clears the flag.
            bool showBombPopupInFirstTime = false;
            if (parameters.ContainsKey("PARAMETER") && parameters["PARAMETER"] != null)
            {
                if (parameters.ContainsKey("ACTION") && parameters["ACTION"].ToString() == "SUCCESS")
                {
                    showBombPopupInFirstTime = true;
                }
            }

            if (parameters.ContainsKey("RESULT") && parameters["RESULT"].ToString() == "SUCCESS")
            {
                showBombPopupInFirstTime = true;
            }

            if (showBombPopupInFirstTime)
            {
                m_MainMenuUIController.HidePanels(false, true);
                FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_SETTINGS.ToString(), null, null);
            }
        }

        if (FlowManager.Instance.LastActiveViewKey == "STORE")
        {
            // On return from the store, the first completed but unacquired blueprint other than
            // the first countryside one gets a payoff. For example, [COUNTRYSIDE_Blueprint1, B2]
            // becomes [B2] and B2 plays; a list holding only the countryside entry plays nothing.
            List<string> blueprintCompleted = Global.Blueprints.GetBlueprintCompletedButNotAquired();
            if (blueprintCompleted.Contains("COUNTRYSIDE_Blueprint1"))
            {
                blueprintCompleted.Remove("COUNTRYSIDE_Blueprint1");
            }

            if (blueprintCompleted.Count > 0)
            {
                // Clearing the scroll target stops a snap during the payoff from jumping to the
                // store.
                m_ScrollToBoxID = string.Empty;
                m_BlueprintToAcquired = blueprintCompleted[0];
                PlayNewBlueprintPayoff();
            }
        }
    }
    #endregion View_Methods

    #region Initialization
    /// <summary>
    /// Launch path: blocks touches and marks the view as loading, connects the UI, turns the camera
    /// on after 2 s and clears loading 1 s later, 3 s in all.
    /// </summary>
    private IEnumerator PreLoadSceneCoroutine()
    {
        IsLoading = true;
        TouchManager.Instance.IsHandlingTouches = false;

        m_MainMenuUIController.Initialize();
        PreLoadScene();

        yield return new WaitForSeconds(2f);
        m_PerspectiveCamera.enabled = true;

        yield return new WaitForSeconds(1f);
        IsLoading = false;
    }

    /// <summary>
    /// Hides the main camera, connects tray and UI callbacks and fills the tray. It should run once
    /// per view, because the snapped, settings and collection handlers use += and a second call
    /// would make them fire twice.
    /// </summary>
    private void PreLoadScene()
    {
        CameraManager.Instance.MainCamera.gameObject.SetActive(false);
        BuilderMode.IsDisplayingDebugButtons = false;

        m_BuilderModeTrayScrollController.m_OnScrolling = OnBuilderModeScrollerScrolling;
        m_BuilderModeTrayScrollController.m_OnSnapped += OnBuilderModeScrollerSnapped;

        m_MainMenuUIController.m_OnPlayButtonFired = OnPlayButtonFired;
        m_MainMenuUIController.m_OnNewButtonFired = OnNewGridButtonFired;
        m_MainMenuUIController.BombDeletionBehaviour.m_OnDeletionTriggered = OnDeletionTriggered;
        m_MainMenuUIController.BombDeletionBehaviour.m_OnDeletionTimerStarted = DisableTouchController;
        m_MainMenuUIController.BombDeletionBehaviour.m_OnDeletionTimerCancelled = EnableTouchController;
        m_MainMenuUIController.m_OnShowcaseButtonFired = OnShowcasePlayButtonFired;

        m_MainMenuUIController.m_OnSettingsButtonFired += OnSettingsButtonFired;
        m_MainMenuUIController.m_OnCollectionButtonFired += OnCollectionButtonFired;

        m_BuilderModeTrayScrollController.PopulateScrollData();

        // The camera stays off until Initialize or the preload coroutine turns it on.
        m_PerspectiveCamera.enabled = false;
    }

    /// <summary>
    /// Prepares the visible menu: white-screen state, background, optional callback wiring, the
    /// highlight, the first tray target, touch state, either the return-from-game camera path or
    /// room setup, and finally the FTUX transition or the hint timer.
    /// </summary>
    private void Initialize(bool callPreLoadScene = true)
    {
        if (IsComingFromLaunch())
        {
            FadeOutWhiteScreen();
        }
        else
        {
            HideInstantlyWhiteScreen();
        }

        // Touches stay off until one of the branches below decides the menu is interactive.
        TouchManager.Instance.IsHandlingTouches = false;
        m_PostStorePayoffBackground.gameObject.SetActive(false);

        m_MainMenuBackgroundHandler.Initialize(this);

        if (callPreLoadScene)
        {
            m_MainMenuUIController.Initialize();
            PreLoadScene();
        }

        bool isFTUXCompleted = SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false);

        // Created once, and only after FTUX; later calls find it already set.
        if (m_BuilderTrayHighlights == null && isFTUXCompleted)
        {
            m_BuilderTrayHighlights = (Instantiate(Resources.Load<BuilderTrayHighlights>("Prefabs/ParticleEffects/Blueprint_Highlight")));
            m_BuilderTrayHighlights.Init();
        }

        m_PerspectiveCamera.enabled = true;

        // Decides whether touches turn on below; in the FTUX-finished branch only configuration A
        // sets it back to true.
        bool isTransitioningToNextView = true;
        if (!Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION)
        {

            // When FTUX did not just finish, the scroll target is chosen in this order: a store
            // item after collection, then a booklet after collection, then the saved tray location
            // after settings or collection, and otherwise the default scrolling sequence.
            if (!string.IsNullOrEmpty(m_ScrollToBoxID) && !FlowManager.IsInstanceNull && FlowManager.Instance.LastActiveViewKey == "COLLECTION")
            {
                m_BuilderModeTrayScrollController.StartAutoScrollingSequence(m_ScrollToBoxID);
            }
            else if (!string.IsNullOrEmpty(m_SelectedBookletId) && !FlowManager.IsInstanceNull && FlowManager.Instance.LastActiveViewKey == "COLLECTION")
            {
                m_BuilderModeTrayScrollController.StartAutoScrollingSequence(m_SelectedBookletId);

                if (m_BuilderModeTrayScrollController.SelectedBooklet)
                {
                    m_BuilderModeTrayScrollController.SelectedBooklet.Open(false);
                }

                m_MainMenuUIController.ShowPanels(m_BuilderModeTrayScrollController.SelectedItemId, m_BuilderModeTrayScrollController.SelectedItemType, false);
            }
            else if (!string.IsNullOrEmpty(m_LastTrayLocation) && !FlowManager.IsInstanceNull && (FlowManager.Instance.LastActiveViewKey == "SETTINGS" || FlowManager.Instance.LastActiveViewKey == "COLLECTION"))
            {
                m_BuilderModeTrayScrollController.StartAutoScrollingSequence(m_LastTrayLocation);
                if (m_BuilderModeTrayScrollController.SelectedBooklet)
                {
                    m_BuilderModeTrayScrollController.SelectedBooklet.Open(false);
                }
                m_MainMenuUIController.ShowPanels(m_BuilderModeTrayScrollController.SelectedItemId, m_BuilderModeTrayScrollController.SelectedItemType, false);
                // Used once, so later openings start from the default position.
                m_LastTrayLocation = null;
            }
            else
            {
                m_BuilderModeTrayScrollController.StartScrollingSequence();
            }
        }
        else if (Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION)
        {

            isTransitioningToNextView = false;
            // Each completion configuration plays its own voice-over and auto-scrolls to its
            // target; A scrolls to the FTUX item for the device layout and keeps touches on.
            switch (Global.FTUXData.CurrentFtuxCompletionConfigurationType)
            {
                case GameEnums.eFtuxCompletionConfigurationType.A:
                    VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE, null);
                    if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
                    {
                        m_BuilderModeTrayScrollController.StartAutoScrollingSequence(GameEnums.eFtuxConfigurations.FTUX_IpadMode.ToString(), false);
                    }
                    else
                    {
                        m_BuilderModeTrayScrollController.StartAutoScrollingSequence(GameEnums.eFtuxConfigurations.FTUX_IphoneMode.ToString(), false);
                    }

                    isTransitioningToNextView = true;
                    break;

                case GameEnums.eFtuxCompletionConfigurationType.B:
                    VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE_B, null);
                    m_BuilderModeTrayScrollController.StartAutoScrollingSequence(GameEnums.eBuilderModeIds.EmptyBuilder.ToString(), false);
                    break;

                case GameEnums.eFtuxCompletionConfigurationType.C:
                    VOController.StopAllVoiceOvers();
                    VOController.PlayVoiceOver(VoiceoverResources.BLUEPRINT_BOOK_FTUX_INTRO_SEQUENCE, null);
                    m_BuilderModeTrayScrollController.StartAutoScrollingSequence("COUNTRYSIDE_Blueprint1", false);
                    break;
            }
        }

        if (isTransitioningToNextView)
        {
            TouchManager.Instance.IsHandlingTouches = true;
        }

        // The welcome line plays at most once per session flag, only on a launch arrival and only
        // after FTUX.
        if (!Global.VOData.WELCOME_VO_PLAYED && IsComingFromLaunch() && isFTUXCompleted)
        {
            VOController.PlayVoiceOver(VoiceoverResources.WELCOME_RANDOM, null);
            Global.VOData.WELCOME_VO_PLAYED = true;
        }

        // On return from the game scene with its builder mode still registered, the builder camera
        // stays on and the tray containers spread around it while CamaraSetup animates back.
        // Otherwise the room is set up directly.
        if (!FlowManager.IsInstanceNull && FlowManager.Instance.LastActiveViewKey == "GAME_SCENE" && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetBuilderMode(ToolProvider.SelectedBuilderModeId) != null)
        {
            m_PerspectiveCamera.gameObject.SetActive(false);

            ToolProvider.GetBuilderMode(ToolProvider.SelectedBuilderModeId).SetBuilderCameraStatus(true);
            m_CachedFromTransitionBuilderMode = ToolProvider.GetBuilderMode(ToolProvider.SelectedBuilderModeId);

            m_BuilderModeTrayScrollController.SpaceOutTrayContainers(ToolProvider.SelectedBuilderModeId, true);

            StartCoroutine(CamaraSetup());
        }
        else
        {
            VerifyRoomSetup();

            // Before FTUX touches are off. After FTUX they are on, except after collection, where
            // the value set earlier is kept.
            if (!SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false))
            {
                TouchManager.Instance.IsHandlingTouches = false;
            }
            else if (!FlowManager.IsInstanceNull && FlowManager.Instance.LastActiveViewKey != "COLLECTION")
            {
                TouchManager.Instance.IsHandlingTouches = true;
            }

            m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = true;

            // The highlight is placed here only when no scroll is under way; otherwise the snap
            // places it.
            if (!m_StartScrolling)
            {
                ActivateBuilderTrayHighlight();
            }
        }

        // Before FTUX the menu goes straight into the FTUX game-scene transition; after FTUX the
        // inactivity hint timer and looping menu music start.
        if (!SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false))
        {
            TransitionToGameScene(true);
        }
        else
        {
            m_MainMenuInactiveTimer.Stop();
            m_MainMenuInactiveTimer.IsHandlingPauseManager = true;
            m_MainMenuInactiveTimer.m_OnDone = OnInactiveHintTimerDone;
            m_MainMenuInactiveTimer.Start(MAIN_MENU_INACTIVE_HINT_TIME);
            AudioManager.Instance.PlayMusic(GameEnums.eAudioTracks.TM_Main_Menu.ToString(), true);
            AudioManager.Instance.SetMusicAsLooping(true);
        }
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
        m_PerspectiveCamera.transform.localScale = Vector3.one;


        m_MainMenuBackgroundHandler.BackgroundColorRampHandler.gameObject.SetActive(false);
    }

    /// <summary>
    /// Return-from-game animation. After 1 s it replaces any transition camera with a copy of the
    /// builder camera in the same pose, moves that copy under the perspective camera's parent, and
    /// lets the intro behaviour move from it to the perspective camera. Meanwhile the light rotates
    /// for 1.5 times the sequence length, starting after 0.5 s.
    /// </summary>
    private IEnumerator CamaraSetup()
    {
        m_DirectionalLight.transform.localEulerAngles = DIRECTIONAL_LIGHT_INITIAL_LOCAL_EULER_ANGLES;
        TouchManager.Instance.IsHandlingTouches = false;

        yield return new WaitForSeconds(1.0f);

        m_PerspectiveCamera.gameObject.SetActive(false);

        m_CachedFromTransitionBuilderMode.SetBuilderCameraStatus(false);

        m_DirectionalLight.transform.DOLocalRotate(DIRECTIONAL_LIGHT_Final_LOCAL_EULER_ANGLES, m_MainMenuIntroBehaviour.SequenceDuration * 1.5f).SetEase(Ease.Linear).SetDelay(0.5f);
        

        if (ToolProvider.SceneTransitionCamera != null)
        {
            Destroy(ToolProvider.SceneTransitionCamera.gameObject);
            ToolProvider.SceneTransitionCamera = null;
        }

        if (ToolProvider.SceneTransitionCamera == null)
        {
            ToolProvider.SceneTransitionCamera = Instantiate(m_CachedFromTransitionBuilderMode.BuilderCamera.Camera);
        }
        // Copying the local pose under the builder camera's parent, then re-parenting with the
        // world pose kept, lets the copy start exactly where the game view was.
        ToolProvider.SceneTransitionCamera.transform.SetParent(m_CachedFromTransitionBuilderMode.BuilderCamera.Camera.transform.parent, false);
        ToolProvider.SceneTransitionCamera.transform.localPosition = m_CachedFromTransitionBuilderMode.BuilderCamera.Camera.transform.localPosition;
        ToolProvider.SceneTransitionCamera.transform.localEulerAngles = m_CachedFromTransitionBuilderMode.BuilderCamera.Camera.transform.localEulerAngles;
        ToolProvider.SceneTransitionCamera.transform.localScale = Vector3.one;
        ToolProvider.SceneTransitionCamera.fieldOfView = m_CachedFromTransitionBuilderMode.BuilderCamera.Camera.fieldOfView;
        ToolProvider.SceneTransitionCamera.enabled = true;
        ToolProvider.SceneTransitionCamera.gameObject.SetActive(true);
        ToolProvider.SceneTransitionCamera.transform.SetParent(m_PerspectiveCamera.transform.parent, true);

        m_BuilderModeTrayScrollController.ResetSpacedOutTrayContainers(ToolProvider.SelectedBuilderModeId);

        m_MainMenuIntroBehaviour.StartIntroSequence(ToolProvider.SceneTransitionCamera, m_PerspectiveCamera);
        // OnIntroSequenceEnded clears this callback when it runs.
        m_MainMenuIntroBehaviour.m_OnSequenceEnded = OnIntroSequenceEnded;
    }

    /// <summary>
    /// Sets alpha to zero on the cloned material and turns the renderer off, with no tween.
    /// </summary>
    private void HideInstantlyWhiteScreen()
    {
        if (m_WhiteScreen != null)
        {
            Color color = m_WhiteScreen.sharedMaterial.color;
            color.a = 0.0f;
            m_WhiteScreen.sharedMaterial.color = color;
            m_WhiteScreen.enabled = false;
        }
    }

    /// <summary>
    /// Kills any running fade without completing it, then fades alpha to zero linearly over 2 s;
    /// the renderer turns off when the fade completes.
    /// </summary>
    private void FadeOutWhiteScreen()
    {
        if (m_WhiteScreen != null)
        {
            if (m_WhiteScreenTweener != null)
            {
                m_WhiteScreenTweener.Kill(false);
            }

            m_WhiteScreen.enabled = true;
            m_WhiteScreenTweener = m_WhiteScreen.sharedMaterial.DOFade(0.0f, 2.0f).SetEase(Ease.Linear).OnComplete(OnWhiteScreenFadeOutCompleted);
        }
    }

    private void OnWhiteScreenFadeOutCompleted()
    {
        if (m_WhiteScreen != null)
        {
            m_WhiteScreen.enabled = false;
        }
    }
    #endregion Initialization

    #region UI_Callbacks
    #region UI_Delegate_Callbacks
    /// <summary>
    /// Touches come back first; then the tray resets, and panels reappear once the new builder
    /// mode's visual has loaded.
    /// </summary>
    private void OnDeletionTriggered()
    {
        EnableTouchController();
        StartCoroutine(DeletionTriggered());
    }

    private IEnumerator DeletionTriggered()
    {
        m_BuilderModeTrayScrollController.ResetSelectedBuilderMode();
        m_MainMenuUIController.HidePanels(true, false);

        BuilderMode buildmode = m_BuilderModeTrayScrollController.SelectedBuilderMode;

        // Polls once per frame; a null builder mode skips the wait.
        while (buildmode != null && !buildmode.IsVisualLoaded)
        {
            yield return null;
        }

        m_MainMenuUIController.ShowPanels(m_BuilderModeTrayScrollController.SelectedItemId, m_BuilderModeTrayScrollController.SelectedItemType, false);
    }
    #endregion Button_Callbacks
    #endregion UI_Callbacks

    #region BuilderTray_Callbacks
    /// <summary>
    /// Only IPAD_MODE and IPHONE_MODE are handled; any other layout leaves m_BuilderModeContainer
    /// unset and both containers active.
    /// </summary>
    private void SetBuildModeContainerBasedOnLayout()
    {
        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            m_BuilderModeContainer = m_IpadBuilderModeContainer;
            m_IphoneBuilderModeContainer.gameObject.SetActive(false);
        }
        else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
        {
            m_BuilderModeContainer = m_IphoneBuilderModeContainer;
            m_IpadBuilderModeContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called while the tray moves. It restarts the inactivity timer. On the first crossing into
    /// real scrolling it deselects the box, cancels pending snap work, stops the highlight, hides
    /// panels and closes an open booklet.
    /// </summary>
    private void OnBuilderModeScrollerScrolling(string selectedItemId, float selectedItemToCenterDistance)
    {
        if (m_MainMenuInactiveTimer.IsStarted)
        {
            m_MainMenuInactiveTimer.Restart();
        }

        if (m_StartScrolling)
        {
            return;
        }

        if (m_SelectedBox != null)
        {
            m_SelectedBox.OnDeselect();
        }

        bool startScrolling = false;

        // With threshold 30: a first callback on A at distance 10 records A, and a later callback
        // on A at 35 starts scrolling. A callback on B starts scrolling at any distance. Contains
        // is a substring test, so an id that contains the recorded one counts as the same item.
        if (!string.IsNullOrEmpty(m_InitialSelectedItemIdOnScrolling))
        {
            if (!selectedItemId.Contains(m_InitialSelectedItemIdOnScrolling))
            {
                startScrolling = true;
            }
            else if (selectedItemToCenterDistance > SELECTED_ITEM_TO_CENTER_THRESHOLD)
            {
                startScrolling = true;
            }
        }
        else
        {
            m_InitialSelectedItemIdOnScrolling = selectedItemId;
            if (selectedItemToCenterDistance > SELECTED_ITEM_TO_CENTER_THRESHOLD)
            {
                startScrolling = true;
            }
        }

        if (startScrolling)
        {
            if (m_OnSnappedTimer.IsStarted)
            {
                m_OnSnappedTimer.Stop();
                m_OnSnappedTimer.m_OnDone = null;
            }

            if (m_BuilderTrayHighlights != null)
            {
                m_BuilderTrayHighlights.Stop();
            }

            m_StartScrolling = true;
            // Reset so the next gesture records a fresh starting item.
            m_InitialSelectedItemIdOnScrolling = string.Empty;
            m_MainMenuUIController.HidePanels(true, false);
        }

        if (startScrolling && m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET)
        {
            m_BuilderModeTrayScrollController.SelectedBooklet.Close();
        }
    }

    /// <summary>
    /// Acts only on a snap that ends real scrolling. It places the highlight, clears scroll state
    /// and notifies listeners. Then it either opens the store for a pending store target, or
    /// schedules OnSnappedTimerDone after SNAPPED_WAIT_TIME and plays the snap sound.
    /// </summary>
    private void OnBuilderModeScrollerSnapped(string snappedBuilderId)
    {
        if (m_MainMenuInactiveTimer.IsStarted)
        {
            m_MainMenuInactiveTimer.Restart();
        }

        if (!m_StartScrolling)
        {
            return;
        }

        ActivateBuilderTrayHighlight();

        m_StartScrolling = false;
        m_InitialSelectedItemIdOnScrolling = string.Empty;

        if (m_OnSnappedTimer.IsStarted)
        {
            m_OnSnappedTimer.Stop();
            m_OnSnappedTimer.m_OnDone = null;
        }

        if (m_OnScrollerSnapped != null)
        {
            m_OnScrollerSnapped(snappedBuilderId);
        }

        // A pending store target after collection or the game scene opens the store only when the
        // snapped item is a store box; any other item leaves the target set and skips the settle
        // timer.
        if (!string.IsNullOrEmpty(m_ScrollToBoxID) && !FlowManager.IsInstanceNull && (FlowManager.Instance.LastActiveViewKey == "COLLECTION" || FlowManager.Instance.LastActiveViewKey == "GAME_SCENE"))
        {
            BuilderModeTrayDataItem.ItemType type = m_BuilderModeTrayScrollController.SelectedItemType;
            if (type == BuilderModeTrayDataItem.ItemType.STORE_BOX || type == BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX)
            {
                GoToStore();
                // Cleared so that later snaps are handled normally.
                m_ScrollToBoxID = null;
            }
        }
        else
        {
            m_SnappedBuilderId = snappedBuilderId;
            m_OnSnappedTimer.m_OnDone = OnSnappedTimerDone;
            m_OnSnappedTimer.Start(SNAPPED_WAIT_TIME);
            m_OnSnappedTimer.IsHandlingPauseManager = true;
            AudioManager.Instance.PlaySFX(GameEnums.eAudioSFX.TRSB_MM_TraySnap.ToString());
        }
    }
    #endregion BuilderTray_Callbacks

    #region Timer_Callbacks
    /// <summary>
    /// Runs after a snap settles. In order it shows the interstitial (unless SELECT_PACK set the
    /// skip flag), opens a booklet or selects a box, shows panels, starts the FTUX guide if needed,
    /// and picks one voice-over by item type.
    /// </summary>
    private void OnSnappedTimerDone()
    {
        if (!m_SwrveAdButtonFired) {
            TryShowMarketingInterstitials();
        } else {
            m_SwrveAdButtonFired = false;
        }

        bool isOpen = false;
        if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET)
        {
            isOpen = m_BuilderModeTrayScrollController.SelectedBooklet.IsOpen;
            // isOpen keeps the state from before this Open call, so the panels know whether the
            // booklet was already open.
            m_BuilderModeTrayScrollController.SelectedBooklet.Open(false);
        }
        else if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.STORE_BOX || m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX)
        {
            m_SelectedBox = m_BuilderModeTrayScrollController.SelectedItem.GetComponentInChildren<Box>();
            m_SelectedBox.OnSelect();
        }

        m_MainMenuUIController.ShowPanels(m_SnappedBuilderId, m_BuilderModeTrayScrollController.SelectedItemType, isOpen);

        // Until FTUX is completed, the guide sequence starts here.
        if (!SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false))
        {
            m_FtuxLorvoliaBehaviour.StartTransitionSequence();
        }
        // Cleared at the first settle, so FTUX-finished handling happens only once.
        Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION = false;

        // The voice-over is chosen in this order. A store box gets the delayed upsell unless its
        // upsell already plays. Any other item stops a playing upsell. Otherwise the booklet,
        // empty-grid and saved-map lines each play once per session flag.
        if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.STORE_BOX || m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX)
        {
            if (VOController.GetCurrentUpsellVO() != m_BuilderModeTrayScrollController.SelectedItemId)
            {
                VOController.StopAllVoiceOvers();
                m_CurrentPlayingPackNameVOId = string.Empty;
                m_UpsellWaitTimer.Stop();
                m_UpsellWaitTimer.IsHandlingPauseManager = true;
                m_UpsellWaitTimer.m_OnDone = StartPlayingUpsellVO;
                m_UpsellWaitTimer.Start(UPSELL_VO_PLAY_DELAY);
            }
        }
        else if (!string.IsNullOrEmpty(VOController.GetCurrentUpsellVO()))
        {
            m_CurrentPlayingPackNameVOId = string.Empty;
            VOController.StopAllVoiceOvers();
            m_UpsellWaitTimer.Stop();
            m_UpsellWaitTimer.m_OnDone = null;
        }
        else if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET && !Global.VOData.MAIN_MENU_BLUEPRINT_VO_PLAYED)
        {
            VOController.PlayVoiceOver(VoiceoverResources.BLUEPRINT_BOOK_EXPLANATION_A, null);
            Global.VOData.MAIN_MENU_BLUEPRINT_VO_PLAYED = true;
        }
        else if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE 
            && m_BuilderModeTrayScrollController.SelectedItemId.Equals(GameEnums.eBuilderModeIds.EmptyBuilder.ToString()) && !Global.VOData.MAIN_MENU_EMPTY_GRID_VO_PLAYED)
        {
            VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE_B, null);
            Global.VOData.MAIN_MENU_EMPTY_GRID_VO_PLAYED = true;
        }
        else if (!Global.VOData.MAIN_MENU_SAVED_MAP_VO_PLAYED)
        {
            VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE, null);
            Global.VOData.MAIN_MENU_SAVED_MAP_VO_PLAYED = true;
        }
    }

    /// <summary>
    /// Ignored while the tray is moving in any way. A booklet handles play itself using the colour
    /// ramp; any other item goes to the game scene.
    /// </summary>
    private void OnPlayButtonFired()
    {
        if (FlowManager.IsInstanceNull)
        {
            return;
        }

        if (m_StartScrolling
            || m_BuilderModeTrayScrollController.CurrentScrollerState == BaseItemController.eNotifyState.SCROLL_STARTED
            || m_BuilderModeTrayScrollController.IsItemContainerDragged
            || m_BuilderModeTrayScrollController.IsScrolling
            || m_BuilderModeTrayScrollController.IsItemControllerMoved)     // Fixes the play button from opening new home up during auto/manual scrolling.
        {
            return;
        }

        if (m_BuilderTrayHighlights != null)
        {
            m_BuilderTrayHighlights.Stop();
        }

        AudioManager.Instance.TryPlaySFX("TRSB_UI_PlayButton");

        if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET)
        {
            m_BuilderModeTrayScrollController.SelectedBooklet.OnPlayButtonFire(m_MainMenuBackgroundHandler.BackgroundColorRampHandler);
        }
        else
        {
            TransitionToGameScene(false);
        }
    }

    /// <summary>
    /// A store box logs telemetry and opens the store. A showcase item enters the game when
    /// unlocked and opens the store when locked. An id not in the showcase list does nothing.
    /// </summary>
    private void OnShowcasePlayButtonFired()
    {
        if (FlowManager.IsInstanceNull)
        {
            return;
        }

        BuilderModeTrayDataItem.ItemType type = m_BuilderModeTrayScrollController.SelectedItemType;

        if (type == BuilderModeTrayDataItem.ItemType.STORE_BOX || type == BuilderModeTrayDataItem.ItemType.STORE_MINI_BOX)
        {
            Telemetry.MainMenu_LockedBox_Clicked(m_BuilderModeTrayScrollController.SelectedItemId);
            GoToStore();
        }
        else
        {
            int index = Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.IndexOf(m_BuilderModeTrayScrollController.SelectedItemId);

            // IndexOf returns -1 for an id outside the showcase list, which then falls through
            // without action.
            if (index >= 0 && index < Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count)
            {
                if (Global.BuilderModeSaveData.IsShowcaseBuilderModeUnlocked(index))
                {
                    TransitionToGameScene(false);
                }
                else
                {
                    GoToStore();
                }
            }
        }
    }

    /// <summary>
    /// Hands the selected box the table and the room background, re-parented with the world pose
    /// kept so nothing moves on screen. It stops the room's scroll offset, hides the UI, blocks
    /// touches and opens the store after a delay. OnFocusGain reverses the hand-over.
    /// </summary>
    private void GoToStore()
    {
        if (m_SelectedBox == null)
        {
            m_SelectedBox = m_BuilderModeTrayScrollController.SelectedItem.GetComponentInChildren<Box>();
        }
        m_SelectedBox.OnDeselect();
        Transform tableTransform = (m_BuilderModeTrayScrollController.GetSelectedComponent() as BuilderModeTrayDataItem).TableTransform;
        tableTransform.SetParent(m_SelectedBox.transform, true);
        m_SelectedBox.TableTransform = tableTransform;

        m_RoomEnvironmentHandler.transform.SetParent(m_SelectedBox.transform, true);
        m_SelectedBox.RoomEnvironmentHandler = m_RoomEnvironmentHandler;
        m_RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(false);

        // Frees assets that are no longer referenced before the store opens.
        Resources.UnloadUnusedAssets();
        m_MainMenuUIController.HidePanels(false, true);
        m_MainMenuUIController.SetAutoScrollButtonStatus(false);
        m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = false;
        TouchManager.Instance.IsHandlingTouches = false;
        // With a 0.4 s maximum animation time the wait is 0.46 s, so the panels finish hiding
        // first.
        m_ShowStoreWithBoxTimer.Start(m_MainMenuUIController.MaxAnimationTime * 1.15f);
    }

    protected void ShowStoreWithBox()
    {
        // Timer callback that passes the box, camera, collection panel, tray and colour ramp to
        // the shared store routine.
        GenericFunctions.ShowStoreWithBox(m_SelectedBox, m_PerspectiveCamera, m_MainMenuUIController.CollectionPanel.gameObject, m_BuilderModeTrayScrollController, m_MainMenuBackgroundHandler.BackgroundColorRampHandler);
    }

    /// <summary>
    /// Adds a new builder mode to the tray and enters the game scene with it.
    /// </summary>
    private void OnNewGridButtonFired()
    {
        if (FlowManager.IsInstanceNull)
        {
            return;
        }

        m_BuilderModeTrayScrollController.CreateNewBuilderMode();
        AudioManager.Instance.TryPlaySFX("TRSB_UI_PlayButton");

        if (m_BuilderTrayHighlights != null)
        {
            m_BuilderTrayHighlights.Stop();
        }
        TransitionToGameScene(false);
    }

    /// <summary>
    /// First stage of entering the game. It records the FTUX flag, cancels and blocks touches,
    /// plays a voice-over, stops music, hides the UI, saves, stores the selected id and spreads the
    /// tray containers, then continues 0.78 s later.
    /// </summary>
    private void TransitionToGameScene(bool isFTUX)
    {
        m_IsFTUX = isFTUX;
        TouchManager.Instance.CancelAllTouches();
        TouchManager.Instance.IsHandlingTouches = false;

        if (SaveManager.Instance.Load<bool>(GameEnums.eKeySaveData.FTUX_COMPLETED.ToString(), false))
        {
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver(VoiceoverResources.READY_SET_BUILD, null);
        }
        else
        {
            // Before FTUX the intro line plays only when the saved FTUX type is PLACE_ENGINE,
            // which is also the value used when nothing is saved.
            if (SaveManager.Instance.Load(GameEnums.eKeySaveData.LastSavedFtuxBehaviourType.ToString(), GameEnums.eBuilderModeFTUXType.PLACE_ENGINE.ToString()) == GameEnums.eBuilderModeFTUXType.PLACE_ENGINE.ToString())
            {
                VOController.PlayVoiceOver(VoiceoverResources.WELCOME_FTUX_INTRO_SEQUENCE, null);
            }
            else
            {
                VOController.PlayVoiceOver(VoiceoverResources.WELCOME_RANDOM, null);
            }
        }

        AudioManager.Instance.StopMusic(true);

        m_MainMenuUIController.HidePanels(false, true);
        m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = false;

        m_BuilderModeTrayScrollController.SaveBuilderModeData();

        // Stored for the return path, where Initialize and CamaraSetup look up the builder mode by
        // this id.
        ToolProvider.SelectedBuilderModeId = m_BuilderModeTrayScrollController.SelectedItemId;

        m_RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(false);

        m_BuilderModeTrayScrollController.SpaceOutTrayContainers(m_BuilderModeTrayScrollController.SelectedItemId, false);

        DelayCall.BySeconds(0.78f, TransitionToGameScenePostSpaceOut);
    }

    /// <summary>
    /// Second stage. It moves the perspective camera, table and room under the chosen builder mode
    /// with the world pose kept, and makes that camera the scene-transition camera. It leaves the
    /// builder mode as the only registered one, parents it to the flow manager and loads the game
    /// scene additively.
    /// </summary>
    private void TransitionToGameScenePostSpaceOut()
    {
        BuilderMode currentBuilderMode = m_BuilderModeTrayScrollController.SelectedBuilderMode;
        m_PerspectiveCamera.transform.SetParent(currentBuilderMode.transform, true);

        Transform tableTransform = (m_BuilderModeTrayScrollController.GetSelectedComponent() as BuilderModeTrayDataItem).TableTransform;
        tableTransform.SetParent(currentBuilderMode.transform, true);

        currentBuilderMode.TableTransform = tableTransform;

        m_RoomEnvironmentHandler.transform.SetParent(currentBuilderMode.transform, true);
        currentBuilderMode.RoomEnvironmentHandler = m_RoomEnvironmentHandler;

        if (ToolProvider.SceneTransitionCamera != null)
        {
            Destroy(ToolProvider.SceneTransitionCamera.gameObject);
            ToolProvider.SceneTransitionCamera = null;
        }
        ToolProvider.SceneTransitionCamera = m_PerspectiveCamera;
        // After these three calls the registry holds the chosen builder mode as its only entry.
        ToolProvider.RemoveBuilderMode(currentBuilderMode.ID);
        ToolProvider.ClearAllBuilderMode();
        ToolProvider.AddBuilderMode(currentBuilderMode.ID, currentBuilderMode, true);
        // The builder mode leaves this view's hierarchy and moves under the flow manager.
        currentBuilderMode.transform.SetParent(FlowManager.Instance.transform, true);

        BuilderMode.IsDisplayingDebugButtons = true;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(COLOR_RAMP_BLEND_HANDLER_KEY, m_MainMenuBackgroundHandler.BackgroundColorRampHandler);

        if (m_RoomEnvironmentHandler != null)
        {
            parameters.Add(GameEnums.eViewParams.ROOM_ENVIRONMENT_HANDLER.ToString(), m_RoomEnvironmentHandler);
        }

        // A saved quality of LOW, read as an int that defaults to 0, selects the loading variant
        // of the action for both the FTUX and the normal entry.
        if (m_IsFTUX)
        {
            int index = UserPreferences.Load<int>(GameEnums.eUserPreferences.ANDROID_QUALITY.ToString(), 0);
            Benchmark.BenchmarkQuality quality = (Benchmark.BenchmarkQuality)index;

            if (quality == Benchmark.BenchmarkQuality.LOW)
            {
                FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_GAME_SCENE_FTUX_LOADING.ToString(), parameters, null, LoadSceneMode.Additive);
            }
            else
            {
                FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_GAME_SCENE_FTUX.ToString(), parameters, null, LoadSceneMode.Additive);
            }
            
        }
        else
        {
            int index = UserPreferences.Load<int>(GameEnums.eUserPreferences.ANDROID_QUALITY.ToString(), 0);
            Benchmark.BenchmarkQuality quality = (Benchmark.BenchmarkQuality)index;

            if (quality == Benchmark.BenchmarkQuality.LOW)
            {
                FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_GAME_SCENE_LOADING.ToString(), parameters, null, LoadSceneMode.Additive);
            }
            else
            {
                FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_GAME_SCENE.ToString(), parameters, null, LoadSceneMode.Additive);
            }
        }
    }

    /// <summary>
    /// End of the return animation. It copies the colour ramp that came back, swaps the transition
    /// camera for the perspective one, takes the room back and re-runs snap handling. It then
    /// applies FTUX or store scrolling, restores touch, and may show a rating prompt or an
    /// interstitial.
    /// </summary>
    private void OnIntroSequenceEnded()
    {
        m_MainMenuIntroBehaviour.m_OnSequenceEnded = null;
        if (m_Parameters.ContainsKey(COLOR_RAMP_BLEND_HANDLER_KEY) && m_Parameters[COLOR_RAMP_BLEND_HANDLER_KEY] != null)
        {
            ColorRampBlendHandler colorRampBlendHandler = (ColorRampBlendHandler)m_Parameters[COLOR_RAMP_BLEND_HANDLER_KEY];
            m_MainMenuBackgroundHandler.BackgroundColorRampHandler.DuplicateOther(colorRampBlendHandler, clearQueuedTexture: true);
        }

        if (ToolProvider.SceneTransitionCamera != null)
        {
            ToolProvider.SceneTransitionCamera.enabled = false;
            ToolProvider.SceneTransitionCamera.gameObject.SetActive(false);
            m_PerspectiveCamera.gameObject.SetActive(true);
        }

        BuilderMode currentBuilderMode = ToolProvider.GetBuilderMode(ToolProvider.SelectedBuilderModeId);
        if (currentBuilderMode.RoomEnvironmentHandler != null)
        {
            m_RoomEnvironmentHandler = currentBuilderMode.RoomEnvironmentHandler;
            currentBuilderMode.RoomEnvironmentHandler = null;
            m_RoomEnvironmentHandler.transform.SetParent(m_MainMenuBackgroundContainer, false);
            m_RoomEnvironmentHandler.transform.Reset();
            m_RoomEnvironmentHandler.SetDecorationVisibility(false);
            m_RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(true);
        }

        // Forcing the flag makes the next call perform full settle handling for the current item.
        m_StartScrolling = true;
        OnBuilderModeScrollerSnapped(m_BuilderModeTrayScrollController.SelectedItemId);

        bool allowInteraction = true;

        if (Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION)
        {
            allowInteraction = false;
            // Only configuration A allows touches right away; B and C first auto-scroll to their
            // targets.
            switch (Global.FTUXData.CurrentFtuxCompletionConfigurationType)
            {
                case GameEnums.eFtuxCompletionConfigurationType.A:
                    allowInteraction = true;
                    break;

                case GameEnums.eFtuxCompletionConfigurationType.B:
                    m_BuilderModeTrayScrollController.StartAutoScrollingSequence(GameEnums.eBuilderModeIds.EmptyBuilder.ToString(), false);
                    break;

                case GameEnums.eFtuxCompletionConfigurationType.C:
                    m_BuilderModeTrayScrollController.StartAutoScrollingSequence("COUNTRYSIDE_Blueprint1", false);
                    break;
            }
        }
        else if (!string.IsNullOrEmpty(m_ScrollToBoxID))
        {
            m_BuilderModeTrayScrollController.StartAutoScrollingSequence(m_ScrollToBoxID, false);
        }

        if (allowInteraction)
        {
            TouchManager.Instance.IsHandlingTouches = true;
        }

        VerifyRoomSetup();

        m_PerspectiveCamera.transform.localScale = Vector3.one;

        // Only after the first marketing loop and on return from the game scene: the rating prompt
        // is tried first, and an interstitial shows when it does not appear.
        if (Marketing.IsFirstLoopCompleted && FlowManager.Instance.LastActiveViewKey == "GAME_SCENE")
        {
            if (!Marketing.TryShowRateThisApp())
            {
                Marketing.ShowInterstitial(Marketing.InterstitialLocations.Chartboost.MAIN_MENU_FROM_GAME_SCENE);
            }
        }

        m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = true;
    }

    /// <summary>
    /// Saves the tray position, hides panels and opens the age gate after 0.35 s; GainFocus opens
    /// settings if the gate passes.
    /// </summary>
    protected void OnSettingsButtonFired()
    {
        m_SettingsButtonFired = true;
        m_LastTrayLocation = m_BuilderModeTrayScrollController.SelectedItemId;
        m_MainMenuUIController.HidePanels(false, true);

        StartCoroutine(GoToSettings());
    }

    protected IEnumerator GoToSettings()
    {
        yield return new WaitForSeconds(0.35f);
        GenericFunctions.ShowAgeGate();
    }

    /// <summary>
    /// Same 0.35 s delay as settings; on return, Initialize scrolls back to the saved location.
    /// </summary>
    protected void OnCollectionButtonFired()
    {
        m_LastTrayLocation = m_BuilderModeTrayScrollController.SelectedItemId;
        m_MainMenuUIController.HidePanels(false, true);

        StartCoroutine(GoToCollection());
    }

    protected IEnumerator GoToCollection()
    {
        yield return new WaitForSeconds(0.35f);
        FlowManager.Instance.TriggerAction(GameEnums.eFlowAction.GO_TO_COLLECTION.ToString());
    }
    #endregion Scene_TransitionMethods

    #region NativeMovies
    /// <summary>
    /// Returns false without a flow manager or once the launch interstitial flag is set; otherwise
    /// returns true when the last active view is in INTRO_VIDEO_VIEWS.
    /// </summary>
    private bool IsComingFromLaunch()
    {
        if (FlowManager.IsInstanceNull || m_HasPlayedLaunchInterstitial)
        {
            return false;
        }

        return INTRO_VIDEO_VIEWS.Contains(FlowManager.Instance.LastActiveViewKey);
    }
    #endregion NativeMovies

    #region FtuxTransition
    private void OnFTUXLorvoliaBehaviourEnded()
    {
        TransitionToGameScene(false);
    }
    #endregion FtuxTransition

    #region BoxLogic
    private void UpdateBox()
    {
        UnlockStoreBox();
    }

    /// <summary>
    /// Runs on return from the store; m_SelectedBox must be set. A successful purchase repopulates
    /// the tray and pulses the collection button. Each recently unlocked pack found on the tray is
    /// unlocked, then panels show and touches resume.
    /// </summary>
    private void UnlockStoreBox()
    {
        if (m_SelectedBox.IsPurchaseSuccessful)
        {
            m_BuilderModeTrayScrollController.PopulateScrollData(true);
            m_MainMenuUIController.PulseCollectionButton();
        }
        
        for (int i = 0; i < m_RecentlyUnlockedProducts.Count; ++i)
        {
            BuilderModeTrayDataItem data =  m_BuilderModeTrayScrollController.GetBuildmodeTrayDataItem(m_RecentlyUnlockedProducts[i]);

            if (data != null)
            {
                data.UnlockStoreBox(m_RecentlyUnlockedProducts[i]);
            }
        }

        m_MainMenuUIController.ShowPanels(m_BuilderModeTrayScrollController.SelectedItemId, m_BuilderModeTrayScrollController.SelectedItemType, false);

        // Clears the box and the pending list, so the next store visit starts empty.
        m_SelectedBox = null;

        m_RecentlyUnlockedProducts.Clear();
        TouchManager.Instance.IsHandlingTouches = true;
    }

    /// <summary>
    /// Queues the product. When this view is current, the tray rebuilds now if the app has focus,
    /// or on the next focus gain if it does not.
    /// </summary>
    private void OnPurchaseSuccess(string productName)
    {
        List<string> productNames = new List<string>();
        productNames.Add(productName);
        AddListOfPacksToRecentlyUnlockedProducts(productNames);

        if(FlowManager.Instance.CurrentView is MainMenuView) {
            if(Application.isFocused) {
                ForceScrollerRefresh();
            } else {
                m_UpdateScrollerOnApplicationFocusGain = true;
            }
        }
    }

    /// <summary>
    /// Restored names are only queued; they are applied the next time UnlockStoreBox runs.
    /// </summary>
    private void OnRestoreSuccess(List<string> productNames)
    {
        AddListOfPacksToRecentlyUnlockedProducts(productNames);
    }

    /// <summary>
    /// Clears, repopulates and restarts the tray scroll so newly owned items appear.
    /// </summary>
    private void ForceScrollerRefresh() {
        m_BuilderModeTrayScrollController.ClearData(true);
        m_BuilderModeTrayScrollController.PopulateScrollData(true);
        m_BuilderModeTrayScrollController.StartScrollingSequence();
    }

    /// <summary>
    /// A name containing UNLOCK_ALL expands to every pack definition except other UNLOCK_ALL packs.
    /// For example, UNLOCK_ALL with packs A, B and UNLOCK_ALL queues A and B, each only if it is
    /// not free.
    /// </summary>
    private void AddListOfPacksToRecentlyUnlockedProducts(List<string> productNames)
    {
        for (int i = 0; i < productNames.Count; ++i)
        {
            if (productNames[i].Contains("UNLOCK_ALL"))
            {
                List<Pack> packDefinitions = PackDefinition.Instance.Packs.ToList();
                for (int j = 0; j < packDefinitions.Count; ++j)
                {
                    if (packDefinitions[j].Name.Contains("UNLOCK_ALL"))
                    {
                        continue;
                    }
                    AddPackToRecentlyUnlockedProducts(packDefinitions[j].Name);
                }
            }
            else
            {
                AddPackToRecentlyUnlockedProducts(productNames[i]);
            }
        }
    }

    /// <summary>
    /// Skips duplicates and free packs.
    /// </summary>
    private void AddPackToRecentlyUnlockedProducts(string packName)
    {
        if (!m_RecentlyUnlockedProducts.Contains(packName)
            && (!GenericFunctions.IsPackFree(packName)))
        {
            m_RecentlyUnlockedProducts.Add(packName);
        }
    }
    #endregion BoxLogic

    #region BlueprintMethods
    /// <summary>
    /// Runs after inactivity. If no voice-over plays and a builder mode is selected, it plays a
    /// bomb hint about half the time when the bomb panel shows, and otherwise the empty-grid or
    /// saved-map hint. The timer then restarts for 25 s after a hint and 20 s otherwise.
    /// </summary>
    private void OnInactiveHintTimerDone()
    {
        float voiceOverDelayOffset = 0.0f;
        if (!VOController.IsPlaying && m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE)
        {
            if (m_MainMenuUIController.IsBombPanelShown && Random.Range(0.0f, 1.0f) > 0.5f)
            {
                VOController.PlayVoiceOver(VoiceoverResources.BOMB_PROMPT_HINT, null);
            }
            else if (m_BuilderModeTrayScrollController.SelectedItemId.Equals(GameEnums.eBuilderModeIds.EmptyBuilder.ToString()))
            {
                VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE_B, null);
            }
            else
            {
                VOController.PlayVoiceOver(VoiceoverResources.MAIN_MENU_CHOOSE_MAP_INACTIVE, null);
            }
            voiceOverDelayOffset = 5.0f;
        }

        m_MainMenuInactiveTimer.Stop();
        m_MainMenuInactiveTimer.IsHandlingPauseManager = true;
        m_MainMenuInactiveTimer.m_OnDone = OnInactiveHintTimerDone;
        m_MainMenuInactiveTimer.Start(MAIN_MENU_INACTIVE_HINT_TIME + voiceOverDelayOffset);
    }

    /// <summary>
    /// Copies the completed but unacquired blueprints, then marks each one acquired, so the same
    /// query returns them no longer.
    /// </summary>
    private void UpdateBlueprintList()
    {
        List<string> completedButNotAquired = Global.Blueprints.GetBlueprintCompletedButNotAquired();
        m_PayoffBlueprint.Clear();
        m_PayoffBlueprint.AddRange(completedButNotAquired);

        for (int i = 0; i < completedButNotAquired.Count; ++i)
        {
            Global.Blueprints.SetAquired(completedButNotAquired[i], true);
        }
    }

    /// <summary>
    /// Stops the hint timer and voice-over SFX, snaps the tray to the blueprint and hides panels.
    /// It creates the payoff from Resources on first use, then starts it with the backdrop and the
    /// booklet under the selected item.
    /// </summary>
    private void PlayNewBlueprintPayoff()
    {
        m_MainMenuInactiveTimer.Stop();
        AudioManager.Instance.StopVOSFX();
        m_BuilderModeTrayScrollController.StopScroll();
        m_BuilderModeTrayScrollController.SnapToItem(m_BlueprintToAcquired);
        m_MainMenuUIController.HidePanels(false, true);

        if (m_MainMenuBlueprintPayoff == null)
        {
            m_MainMenuBlueprintPayoff = Instantiate(Resources.Load<MainMenuBlueprintPayoff>(MAIN_MENU_BLUEPRINT_PAYOFF_PREFAB_PATH));
            m_MainMenuBlueprintPayoff.transform.parent = transform;
            m_MainMenuBlueprintPayoff.transform.position = MAIN_MENU_BLUEPRINT_PAYOFF_OFFSET;
        }

        m_MainMenuBlueprintPayoff.Init(m_PostStorePayoffBackground, m_BuilderModeTrayScrollController.GetSelectedComponent().m_ToBeDisplayed.GetComponentInChildren<Booklet>());
        // Subscribed for each payoff and removed in OnNewBlueprintPayoffDone, so handlers do not
        // pile up.
        m_MainMenuBlueprintPayoff.m_OnPayoffDone += OnNewBlueprintPayoffDone;
        m_MainMenuBlueprintPayoff.StartPayoffSequence();
    }

    /// <summary>
    /// Shows the booklet panels and opens the booklet, marks any remaining completed blueprints
    /// acquired, clears the target and restarts the 20 s hint timer.
    /// </summary>
    private void OnNewBlueprintPayoffDone()
    {
        m_MainMenuBlueprintPayoff.m_OnPayoffDone -= OnNewBlueprintPayoffDone;

        m_MainMenuUIController.ShowPanels(m_BlueprintToAcquired, BuilderModeTrayDataItem.ItemType.BOOKLET, false);
        m_BuilderModeTrayScrollController.GetSelectedComponent().m_ToBeDisplayed.GetComponentInChildren<Booklet>().Open(false);

        List<string> completedButNotAquired = Global.Blueprints.GetBlueprintCompletedButNotAquired();
        for (int i = 0; i < completedButNotAquired.Count; ++i)
        {
            Global.Blueprints.SetAquired(completedButNotAquired[i], true);
        }

        m_BlueprintToAcquired = string.Empty;

        m_MainMenuInactiveTimer.Stop();
        m_MainMenuInactiveTimer.IsHandlingPauseManager = true;
        m_MainMenuInactiveTimer.m_OnDone = OnInactiveHintTimerDone;
        m_MainMenuInactiveTimer.Start(MAIN_MENU_INACTIVE_HINT_TIME);
    }

    /// <summary>
    /// Plays the pack name, then waits the returned value times 1.15 before the upsell; a return of
    /// 2 gives a wait of 2.3 s.
    /// </summary>
    private void StartPlayingUpsellVO()
    {
        VOController.StopAllVoiceOvers();
        float voiceOverDelayOffset = VOController.PlayPackName(m_BuilderModeTrayScrollController.SelectedItemId) * 1.15f;

        m_CurrentPlayingPackNameVOId = m_BuilderModeTrayScrollController.SelectedItemId;

        m_UpsellWaitTimer.Stop();
        m_UpsellWaitTimer.IsHandlingPauseManager = true;
        m_UpsellWaitTimer.m_OnDone = OnUpsellWaitTimerDone;
        m_UpsellWaitTimer.Start(voiceOverDelayOffset);
    }

    /// <summary>
    /// The upsell plays only while the same item is still selected; otherwise the stored id is
    /// cleared.
    /// </summary>
    private void OnUpsellWaitTimerDone()
    {
        if (!string.IsNullOrEmpty(m_CurrentPlayingPackNameVOId) && m_BuilderModeTrayScrollController.SelectedItemId == m_CurrentPlayingPackNameVOId)
        {
            VOController.PlayUpsellVo(m_BuilderModeTrayScrollController.SelectedItemId);
        }
        else
        {
            m_CurrentPlayingPackNameVOId = string.Empty;
        }
    }

    #endregion BlueprintMethods

    #region Room_Setup
    /// <summary>
    /// Loads the default room prefab if no room is held. It then binds the room's texture offsetter
    /// to the tray, turns its updates on, and places the room under the menu container with a reset
    /// transform and decorations hidden.
    /// </summary>
    private void VerifyRoomSetup()
    {
        if (m_RoomEnvironmentHandler == null)
        {
            m_RoomEnvironmentHandler = Instantiate(Resources.Load<RoomEnvironmentHandler>("Prefabs/BuilderModeTray/RoomBG"));
        }

        m_RoomEnvironmentHandler.ScrollerTextureOffsetter.Initialize(m_BuilderModeTrayScrollController);
        m_RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(true);
        m_RoomEnvironmentHandler.transform.SetParent(m_MainMenuBackgroundContainer, false);
        m_RoomEnvironmentHandler.transform.Reset();
        m_RoomEnvironmentHandler.SetDecorationVisibility(false);
    }

    #endregion Room_Setup

    #region Marketing
    /// <summary>
    /// Stores the marketing component attached to this object for the interstitial calls.
    /// </summary>
    private void InitializeMarketing()
    {
        m_Marketing = gameObject.GetOrAddComponentInstance<MainMenuMarketing>(m_Marketing);
    }

    private void TryShowMarketingInterstitials()
    {
        if (m_Marketing != null)
        {
            m_Marketing.TryShowInterstitial();
        }
    }
    #endregion Marketing

    #region ActionHandling
    /// <summary>
    /// SELECT_PACK with a product passes a distance of 31 (threshold 30 plus 1) to the scroll
    /// callback so scrolling mode starts, then auto-scrolls to the product. The flag suppresses the
    /// next interstitial. If scrolling is already under way, the scroll callback returns early.
    /// </summary>
    public override void HandleAction(string action, Dictionary<string, object> parameters)
    {
        base.HandleAction(action, parameters);

        string product = string.Empty;
        if (parameters.ContainsKey("Product"))
        {
            product = parameters["Product"].ToString();
        }

        bool snapToTarget = false;
        if (parameters.ContainsKey(FlowParameters.SNAP_TO_TARGET))
        {
            snapToTarget = (bool)parameters[FlowParameters.SNAP_TO_TARGET];
        }

        if (action.Equals(FlowActions.SELECT_PACK) && !string.IsNullOrEmpty(product))
        {
            m_SwrveAdButtonFired = true;
            OnBuilderModeScrollerScrolling(product, SELECTED_ITEM_TO_CENTER_THRESHOLD + 1.0f);
            m_BuilderModeTrayScrollController.StartAutoScrollingSequence(product, snapToTarget);
        }
    }
    #endregion ActionHandling

    #region BuildTrayHighlights
    /// <summary>
    /// Only builder modes and booklets that have a table get the highlight. It is re-parented to
    /// the table with a reset local transform, and the flag selects the booklet variant.
    /// </summary>
    private void ActivateBuilderTrayHighlight()
    {
        if (m_BuilderTrayHighlights != null && m_BuilderTrayHighlights.IsInitialized)
        {
            if (m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE
                || m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET)
            {
                BuilderModeTrayDataItem builderMode = m_BuilderModeTrayScrollController.GetSelectedComponent() as BuilderModeTrayDataItem;
                if (builderMode != null && builderMode.TableTransform != null)
                {
                    m_BuilderTrayHighlights.transform.SetParent(builderMode.TableTransform);
                    m_BuilderTrayHighlights.transform.Reset();
                    m_BuilderTrayHighlights.Activate(m_BuilderModeTrayScrollController.SelectedItemType == BuilderModeTrayDataItem.ItemType.BOOKLET);
                }
            }
        }
    }
    #endregion BuildTrayHighlights

    /// <summary>
    /// Toggles only the tray's touch collider; global touch handling stays as it is.
    /// </summary>
    private void DisableTouchController()
    {
        m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = false;
    }

    private void EnableTouchController()
    {
        m_BuilderModeTrayScrollController.TouchControllerCollider.enabled = true;
    }
}
