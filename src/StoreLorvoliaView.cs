/*
 * Runs a store screen that shows one pack box, moves the camera and box into place, and reacts to
 * in-app purchase events. Awake places the panels for the device layout and subscribes to the
 * store's success, cancel and failure events. OnViewLoaded resolves the product, either a pack
 * name or an existing Box, loads or reuses the box, and starts the MoveBoxToPosition coroutine.
 * From then on the Box callbacks drive the flow: opening shows the UI, closing returns the camera
 * to the main menu or closes at once, and payoff ends in CloseView. A reported purchase sets
 * m_BuySuccessed and runs the payoff now if the app has focus, otherwise when focus returns, with
 * a refresh timer retrying a few times.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelraTia.StoreFront;
using TelraTia.StoreFront.Views;
using TelraTia.PackDefinitionModule;
using TelraTia.Voiceovers.VoiceoverResources;
using TelraTia.AgeGates;
using TelraTia.Voiceovers;

/// <summary>
/// All three timers are ticked from Update, so their callbacks (CloseView, TryFocusRefresh,
/// OnVoWaitTimerDone) run inside this component's Update.
/// </summary>
public class StoreLorvoliaView : StoreView {

    /// <summary>
    /// Parameter keys. The value under STORE_PRODUCT_KEY may be a pack name string or a Box that is
    /// already in the scene, and the code branches on which one it finds.
    /// </summary>
    public const string STORE_PRODUCT_KEY = "Product";
    public const string STORE_CAMERA_KEY = "Camera";
    public const string STORE_TOY_DESTINATION_KEY = "ToyDestination";
    /// <summary>
    /// Only the presence of this key is checked: it sets the purchase funnel label to the upsell
    /// source.
    /// </summary>
    public const string STORE_FROM_UPSELL = "FromUpsell";
    public const string STORE_ON_SHOWN_CALLBACK_KEY = "OnStoreShown";
    public const string PURCHASE_USING_DEBUG_KEY = "PurchaseUsingDebug";
    public const string REMOVE_ADS_LOCALIZED_KEY_ANDROID = "ADVERTISEMENT_REMOVES_ADS";
    public const string REMOVE_ADS_LOCALIZED_KEY_IOS = "ADVERTISEMENT_REMOVES_ADS_IOS";
    public const string STORE_MAIN_MENU_SCROLLER_KEY = "MainMenuScroller";
    public const string STORE_COLOR_RAMP_BLEND_HANDLER_KEY = "ColorRampBlendHandler";

    /// <summary>
    /// The store camera starts at the main menu FOV when opened from the main menu and tweens to
    /// the store FOV; other entries set the store FOV directly.
    /// </summary>
    private const float MAIN_MENU_CAMERA_FOV = 45f;
    private const float STORE_CAMERA_FOV = 35f;
    /// <summary>
    /// TryFocusRefresh increments before comparing, so with a 2 s timer it restarts at about 2, 4
    /// and 6 s and reshows the panels on the fourth tick, about 8 s after focus returns.
    /// </summary>
    private const int MAX_STORE_REFRESH_PURCHASE_COUNT = 3;
    private const float STORE_MINI_BOX_FOV = 22f;
    /// <summary>
    /// Offsets added to the store camera position captured at load. OnViewLoadedActions picks one
    /// by mini or full pack, by whether unlock-all is enabled, and by layout mode.
    /// </summary>
    private static readonly Vector3 STORE_BOX_CAMERA_OFFSET = new Vector3(0f, -40f, 0f);
    private static readonly Vector3 STORE_BOX_CAMERA_IPHONE_OFFSET = new Vector3(0f, -60f, 40f);
    private static readonly Vector3 STORE_MINI_BOX_IPAD_CAMERA_OFFSET = new Vector3(60f, -90f, 0f);
    private static readonly Vector3 STORE_MINI_BOX_IPHONE_CAMERA_OFFSET = new Vector3(74.5f, -90f, 0f);
    private static readonly Vector3 STORE_NO_UNLOCK_ALL_CAMERA_OFFSET_IPHONE = new Vector3(74.5f, 0f, 0f);
    private static readonly Vector3 STORE_NO_UNLOCK_ALL_CAMERA_OFFSET_IPAD = new Vector3(-37.25f, 0f, 0f);
    /// <summary>
    /// Assigned to a Vector3 euler angle, so only x, y and z apply: a 28 degree tilt about x.
    /// </summary>
    private static readonly Vector4 STORE_NO_UNLOCK_ALL_CAMERA_ANGLE = new Vector4(28f, 0f, 0f, 0f);
    /// <summary>
    /// Matched with Contains, so names such as MINI_PACK_1 count as mini packs.
    /// </summary>
    private const string MINI_PACK_SUFFIX = "MINI_PACK";
    /// <summary>
    /// Applied to the box only when the store was not opened from the main menu.
    /// </summary>
    private static readonly Vector3 NOT_MAIN_MENU_STORE_BOX_LOCAL_SCALE = new Vector3(0.93f, 0.93f, 0.93f);
    /// <summary>
    /// World-space x shifts applied in Awake and OnViewLoadedActions. A mini pack on iPhone with
    /// unlock-all enabled ends up shifted by 80 + (-10) = 70.
    /// </summary>
    private const float IPHONE_MODE_X_OFFSET = 80f;
    private const float IPHONE_MODE_X_ADDITIONAL_OFFSET = -10f;
    private const float IPAD_MODE_X_OFFSET = 35f;
    /// <summary>
    /// The value under this key is cast to AgeGate.eResult in GainFocus.
    /// </summary>
    private const string AGE_GATE_RESULT = "RESULT";
    /// <summary>
    /// Used both as the tray space-out animation length and as the wait before the box starts
    /// moving.
    /// </summary>
    private const float SCROLLER_SPACE_OUT_DURATION = 0.65f;

    /// <summary>
    /// Appended to a character name to form the three sprite names of the pack title tag.
    /// </summary>
    private const string STORE_PACK_TAG_ICON_SUFFIX = "TitleIcon";
    private const string STORE_PACK_TAG_CENTER_SUFFIX = "TitleCenter";
    private const string STORE_PACK_TAG_END_SUFFIX = "TitleEnd";
    /// <summary>
    /// Offsets from the title text edges, and local-x clamps that keep the icon and end sprites
    /// within fixed bounds.
    /// </summary>
    private static Vector3 PACK_TITLE_ICON_OFFSET = new Vector3(-50f, 0f, 0f);
    private static Vector3 PACK_TITLE_END_OFFSET = new Vector3(30f, 0f, 0f);
    private const float PACK_TITLE_ICON_MIN_LOCAL_X = -368f;
    private const float PACK_TITLE_END_MAX_LOCAL_X = 335f;
    /// <summary>
    /// Both the product id of the unlock-all purchase and a substring excluded when the store picks
    /// a pack by itself.
    /// </summary>
    private const string UNLOCK_ALL_KEY = "UNLOCK_ALL";
    /// <summary>
    /// Pack id to character name for the title tag sprites. Packs missing from this map leave the
    /// sprites as they were.
    /// </summary>
    private static readonly Dictionary<string, string> STORE_PACK_TO_CHARACTERS = new Dictionary<string, string>()
    {
        { "WINTER_WONDERLAND", "Gordon" },
        { "SPOOKY_FOREST", "Percy" },
        { "AQUA_PARK", "Spencer" },
        { "JURASSIC_COVE", "James" },
        { "CITY_BLOCK", "Toby" },
        { "MINI_PACK_1", "IronBert" },
        { "MINI_PACK_2", "Hiro" },
        { "MINI_PACK_3", "Victor" },
        { "MINI_PACK_4", "Millie" }
    };

    [SerializeField]
    private StoreItemManager m_StoreItemManager = null;
    [SerializeField]
    private UIButton m_RestoreButton = null;
    [SerializeField]
    private UIPanel m_RemoveAdsPanel = null;
    [SerializeField]
    private GameObject m_RemoveAdsBanner = null;
    [SerializeField]
    private LocalizedText m_RemoveAdsText = null;
    [SerializeField]
    ResourceAssetLoader.Loader m_BoxLoader = null;
    [SerializeField]
    GameObject m_NoUnlockBoxLoaderGO = null;

    [SerializeField]
    private ActionUIButton m_CloseButton = null;
    [SerializeField]
    private UIPanel m_CloseButtonUIPanel = null;
    [SerializeField]
    private UnlockAllBuyButton m_UnlockAll = null;
    [SerializeField]
    private CustomStoreBuyButton m_StoreButton = null;
    [SerializeField]
    protected Camera m_CameraPerspective = null;
    [SerializeField]
    protected Light m_DirectionalLight = null;
    [SerializeField]
    protected MeshRenderer m_WhiteScreen = null;
    [SerializeField]
    protected Transform m_Foreground = null;
    [SerializeField]
    protected Transform m_RemoveAdsForeground = null;
    [SerializeField]
    protected Transform m_BoxPayoffSemiDarkBackgroundAnchor = null;
    public Transform BoxPayoffSemiDarkBackgroundAnchor
    {
        get { return m_BoxPayoffSemiDarkBackgroundAnchor; }
    }
    [SerializeField]
    protected UIPanel m_PackTitleUIPanel = null;
    [SerializeField]
    protected List<ColorRampBlendHandler> m_UIColorRampHandlers = new List<ColorRampBlendHandler>();
    [SerializeField]
    protected ColorRampBlendHandler m_BackgroundColorRampBlendHandler = null;
    [SerializeField]
    protected GameObject m_UnlockAllContainer = null;
    [SerializeField]
    protected GameObject m_NoUnlockAllForegroundAnchor = null;

    [Header("Room Environment Related Anchors")]
    [SerializeField]
    protected Transform m_TableContainerIpad = null;
    [SerializeField]
    protected Transform m_RoomBackgroundContainerIpad = null;
    [SerializeField]
    protected Transform m_TableContainerIphone = null;
    [SerializeField]
    protected Transform m_RoomBackgroundContainerIphone = null;

    [Header("Store Pack Name Tag Components")]
    [SerializeField]
    protected BudgeSprite m_StorePackIconSprite = null;
    [SerializeField]
    protected BudgeSprite m_StorePackCenterSprite = null;
    [SerializeField]
    protected BudgeSprite m_StorePackEndSprite = null;
    [SerializeField]
    protected MeshRenderer m_PackTitleTextMeshRenderer = null;

    /// <summary>
    /// The box being sold. It is taken from the parameters or loaded in OnViewLoadedActions, and
    /// most handlers below dereference it.
    /// </summary>
    private Box m_Box = null;
    private bool m_IsInitialized = false;
    /// <summary>
    /// Set when a purchase for this box or unlock-all is reported. Read on focus regain and on
    /// refresh ticks, and cleared at the end of OnViewLoadedActions.
    /// </summary>
    private bool m_BuySuccessed = false;
    /// <summary>
    /// Set by a cancel or failure so the next focus regain does not start refresh polling. Cleared
    /// on every focus regain.
    /// </summary>
    private bool m_BuyCancelled = false;
    /// <summary>
    /// Guards TriggerBoxPayoff so the payoff runs at most once per view.
    /// </summary>
    private bool m_IsStorePayoff = false;
    private bool m_ShowDebug = false;
    /// <summary>
    /// Lets OnPurchaseSuccessful defer the payoff until OnApplicationFocus reports focus again.
    /// </summary>
    private bool m_HasApplicationFocus = true;
    private float m_RefreshTryCount = 0;
    /// <summary>
    /// Holds the pack name when the product parameter is a string. It is null when the product is a
    /// Box, because the as-cast fails.
    /// </summary>
    private string m_StoreItemSelected = string.Empty;
    private bool m_TriggeredFromSettings = false;
    /// <summary>
    /// The close timer gets its duration at Start. The refresh timer defaults to 2 s between tries.
    /// </summary>
    private Timer m_CloseViewTimer = new Timer(0f);
    private Timer m_VoUpsellWaitTimer = new Timer(0f);
    private Timer m_RefreshStoreTimer = new Timer(2f);
    /// <summary>
    /// The box's parent before it is moved under the loader, restored in OnBoxClose.
    /// </summary>
    private Transform m_OldParent = null;
    /// <summary>
    /// Camera poses: the main menu pose is copied from the caller's camera, and the store pose is
    /// this view's camera pose captured at load.
    /// </summary>
    private Vector3 m_MainMenuCameraPosition = Vector3.zero;
    private Vector3 m_MainMenuCameraEulerAngle = Vector3.zero;
    private Vector3 m_StoreCameraPosition = Vector3.zero;
    private Vector3 m_StoreCameraEulerAngle = Vector3.zero;
    /// <summary>
    /// Chooses between tweening from and back to the main menu camera and snapping straight to the
    /// store pose.
    /// </summary>
    private bool m_IsComingFromMainMenu = false;
    /// <summary>
    /// Products unlocked by the unlock-all purchase, filled in Awake from the store definition.
    /// </summary>
    private List<string> m_UnlockAllProducts = new List<string>();
    protected Tweener m_WhiteScreenTweener = null;
    /// <summary>
    /// Funnel label sent with a successful purchase. It stays null unless the store came from the
    /// upsell or the game scene.
    /// </summary>
    protected string m_FromViewPurchaseFunnelTelemetry = null;
    protected bool m_PurchasedWithDebug = false;
    private BuilderModeTrayController m_MainMenuBuilderModeScroller = null;
    private Transform m_TableTransform = null;
    private RoomEnvironmentHandler m_RoomEnvironmentHandler = null;

    /// <summary>
    /// Read from configuration in Awake. When false, the unlock-all container is hidden and other
    /// layout anchors and camera offsets are used.
    /// </summary>
    private bool m_UnlockAllEnabled = true;

    protected override void Awake() {
        // Defaults to true when the configuration has no value.
        m_UnlockAllEnabled = ConfigurationManager.Instance.GetBoolValue("UnlockAllEnabled", true);
        if (!m_UnlockAllEnabled) 
            m_UnlockAllContainer.SetActive(false);

        m_RemoveAdsText.ForceRefresh();
        base.Awake();

        // CloseView runs when this timer finishes, and the timer respects the pause manager.
        m_CloseViewTimer.m_OnDone = CloseView;
        m_CloseViewTimer.IsHandlingPauseManager = true;

        if (!InAppStore.IsInstanceNull) {
            // Removing before adding keeps exactly one subscription per handler, even though
            // OnEnable subscribes the same handlers again.
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccessful;
            InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccessful;

            InAppStore.Instance.m_PurchaseCancelled -= OnPurchaseCancelled;
            InAppStore.Instance.m_PurchaseCancelled += OnPurchaseCancelled;

            InAppStore.Instance.m_PurchaseFailed -= OnPurchaseFailed;
            InAppStore.Instance.m_PurchaseFailed += OnPurchaseFailed;
        }

        m_CloseButton.gameObject.SetActive(false);
        m_CloseButton.RegisterObserver(this);
        if (m_RestoreButton != null)
            m_RestoreButton.RegisterObserver(this);

        // A per-renderer material copy, so fading the white screen does not change the shared
        // material asset.
        m_WhiteScreen.material = new Material(m_WhiteScreen.material);
        m_WhiteScreen.gameObject.SetActive(false);

        if(!m_UnlockAllEnabled) {
            // Without unlock-all, the box loader and the bottom panel are placed from dedicated
            // anchors. iPhone shifts the loader by 80, iPad shifts the bottom panel by 35, and the
            // top panel is centred at x 0.
            bool is_iphone_layout = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE;

            // Move the Loader in x-axis when needed
            Vector3 local_pos = m_NoUnlockBoxLoaderGO.transform.position;
            local_pos.x += is_iphone_layout ? IPHONE_MODE_X_OFFSET : 0;
            m_BoxLoader.transform.position = local_pos;

            // Move the ForeGround/BottomPanel in x-axis when needed
            local_pos = m_NoUnlockAllForegroundAnchor.transform.position;
            local_pos.x += is_iphone_layout ? 0 : IPAD_MODE_X_OFFSET;
            m_Foreground.transform.position = local_pos;

            // Move the TopPanel in x-axis with no offset
            local_pos = m_RemoveAdsForeground.transform.position;
            local_pos.x = 0;
            m_RemoveAdsForeground.transform.position = local_pos;
        } else {
            // With unlock-all, only the iPhone layout moves the loader, bottom panel and top
            // panel, each by 80 in x.
            if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE) {
                Vector3 pos = m_BoxLoader.transform.position;
                pos.x += IPHONE_MODE_X_OFFSET;
                m_BoxLoader.transform.position = pos;

                pos = m_Foreground.transform.position;
                pos.x += IPHONE_MODE_X_OFFSET;
                m_Foreground.transform.position = pos;

                pos = m_RemoveAdsForeground.transform.position;
                pos.x += IPHONE_MODE_X_OFFSET;
                m_RemoveAdsForeground.transform.position = pos;
            }
        }

        // Stored so that a purchase of UNLOCK_ALL can unlock the items of every listed pack.
        m_UnlockAllProducts = InAppStore.Instance.GetUnlockableProduct(UNLOCK_ALL_KEY).ProductNamesToUnlock;
    }

    protected virtual void Update() {
        m_VoUpsellWaitTimer.Update();
        m_RefreshStoreTimer.Update();
        m_CloseViewTimer.Update();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        m_StoreItemManager = null;

        if (!BudgeInternetReachability.IsInstanceNull)
            BudgeInternetReachability.Instance.UnRegisterCallback(OnInternetStatusChanged);

        m_VoUpsellWaitTimer.Stop();
        m_VoUpsellWaitTimer.m_OnDone = null;

        // Voiceovers are stopped only for entries that did not come from the main menu.
        if (!VOController.IsInstanceNull && !m_IsComingFromMainMenu)
            VOController.StopAllVoiceOvers();

        if (m_WhiteScreenTweener != null) {
            m_WhiteScreenTweener.Kill(false);
            m_WhiteScreenTweener = null;
        }

        if (!InAppStore.IsInstanceNull) {
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccessful;
            InAppStore.Instance.m_PurchaseCancelled -= OnPurchaseCancelled;
            InAppStore.Instance.m_PurchaseFailed -= OnPurchaseFailed;
        }

        // Clearing m_OnDone keeps a pending refresh from calling back into this destroyed view.
        m_RefreshStoreTimer.Stop();
        m_RefreshStoreTimer.m_OnDone = null;
    }

    private void OnEnable() {
        if (!InAppStore.IsInstanceNull) {
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccessful;
            InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccessful;

            InAppStore.Instance.m_PurchaseCancelled -= OnPurchaseCancelled;
            InAppStore.Instance.m_PurchaseCancelled += OnPurchaseCancelled;

            InAppStore.Instance.m_PurchaseFailed -= OnPurchaseFailed;
            InAppStore.Instance.m_PurchaseFailed += OnPurchaseFailed;
        }

        // Android-style back presses go through the same path as the close button.
        FlowManager.Instance.OnBackButtonPressed = CloseStore;
    }

    private void OnDisable() {
        if (!InAppStore.IsInstanceNull)
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccessful;

        FlowManager.Instance.OnBackButtonPressed = null;
    }

    /// <summary>
    /// Focus changes happen around external purchase dialogs. On return, a reported success runs
    /// the payoff; otherwise, unless the user cancelled or a poll is already running, polling
    /// starts to catch a late success report.
    /// </summary>
    protected void OnApplicationFocus(bool hasFocus) {
        m_HasApplicationFocus = hasFocus;

        if (hasFocus) {
            if (m_BuySuccessed) {
                TriggerBoxPayoff();
            } else if (!m_BuyCancelled && !m_RefreshStoreTimer.IsStarted) {
                m_RefreshStoreTimer.m_OnDone = TryFocusRefresh;
                m_RefreshStoreTimer.IsHandlingPauseManager = true;
                m_RefreshStoreTimer.Start();
            }

            // Cleared so that a later loss and regain of focus can poll again.
            m_BuyCancelled = false;
        }
    }

    /// <summary>
    /// One poll tick: run the payoff if success has arrived, else wait another interval. Once past
    /// the limit, the purchase UI is shown again so the user can retry or close.
    /// </summary>
    protected void TryFocusRefresh() {
        ++m_RefreshTryCount;
        if (m_RefreshTryCount <= MAX_STORE_REFRESH_PURCHASE_COUNT) {
            if (m_BuySuccessed) {
                TriggerBoxPayoff();
            } else {
                m_RefreshStoreTimer.Start();
            }
        } else {
            // The count only returns to zero through CancelRefreshTimer, so after the limit each
            // later focus regain shows the panels on its first tick.
            m_UnlockAll.Show();
            m_PackTitleUIPanel.Show(true, true);
            m_RemoveAdsPanel.Show(true, true);
            m_CloseButtonUIPanel.Show(true, true);
        }
    }

    /// <summary>
    /// Stops polling first so TryFocusRefresh cannot trigger again. PurchaseSuccessActions then
    /// sets m_OnPayoffDone to CloseView before the box starts its payoff.
    /// </summary>
    protected void TriggerBoxPayoff() {
        if (!m_IsStorePayoff) {
            if (m_RefreshStoreTimer.IsStarted) {
                m_RefreshStoreTimer.m_OnDone = null;
                m_RefreshStoreTimer.Stop();
            }

            PurchaseSuccessActions();
            TryHidePanels();
            m_Box.OnPurchaseSuccessful();
            m_IsStorePayoff = true;
        }
    }

    /// <summary>
    /// Checks IsHidden first so panels that are already hidden are not asked to hide again.
    /// </summary>
    protected void TryHidePanels() {
        if (!m_UnlockAll.UIPanel.IsHidden)
            m_UnlockAll.Hide();

        if (!m_CloseButtonUIPanel.IsHidden)
            m_CloseButtonUIPanel.Hide(true, true);

        if (!m_PackTitleUIPanel.IsHidden)
            m_PackTitleUIPanel.Hide(true, true);

        if (!m_RemoveAdsPanel.IsHidden)
            m_RemoveAdsPanel.Hide(true, true);
    }

    public override void OnNotify(ISubject subject, System.Object args) {

        base.OnNotify(subject, args);

        // Only a ButtonFire state from a UIButton subject is handled. The restore path checks
        // connectivity, then purchase restriction, and only then restores.
        if (subject as UIButton != null && args is ButtonComponent.ButtonState && (ButtonComponent.ButtonState)args == ButtonComponent.ButtonState.ButtonFire) {
            if (m_RestoreButton != null && (subject as UIButton) == m_RestoreButton) {
                if (!BudgeInternetReachability.Instance.IsInternetReachable)
                    StoreCallbacks.InternetNotReachable();
                else if (InAppStore.Instance.IsPurchaseRestricted())
                    StoreCallbacks.PurchaseRestricted();
                else
                    InAppStoreController.Instance.RestorePurchases();
            }
            else if (m_CloseButton != null && (subject as UIButton) == m_CloseButton) {
                // The close button shares the back button's path.
                CloseStore();
            }
        }
    }

    /// <summary>
    /// Sets the state and parameters directly instead of calling the base method, forwards focus to
    /// every view component, and then applies an age gate result if one was passed.
    /// </summary>
    public override void GainFocus(Dictionary<string, object> parameters) {

        m_StateId = View.eStateId.OPENING;
        m_Parameters = parameters;

        foreach (ViewComponent vc in m_ViewComponents)
            vc.GainFocus(parameters);

        StartFocusGainingSequence();
        if (parameters.ContainsKey(AGE_GATE_RESULT)) {
            // A failed gate hides all purchase UI and closes the box. OnBoxClose then returns to
            // the main menu or closes the view.
            if ((AgeGate.eResult)parameters[AGE_GATE_RESULT] == AgeGate.eResult.FAILED) {
            
                m_UnlockAll.Hide();
                m_PackTitleUIPanel.Hide(true, true);
                m_RemoveAdsPanel.Hide(true, true);
                m_CloseButtonUIPanel.Hide(true, true);

                m_Box.m_OnBoxClose = new System.Action(OnBoxClose);
                m_Box.CloseBox();

            } else if ((AgeGate.eResult)parameters[AGE_GATE_RESULT] == AgeGate.eResult.PASSED) {
                // A passed gate disables both buy buttons. In this class only CancelPurchase
                // enables them again.
                DisableBuyButtons();
            }
        }
    }

    protected override void OnFocusGain() {
        base.OnFocusGain();
    }

    protected override void OnViewClosed() {

        // Resumes the pause manager when the view closes, and stops music only when returning to
        // the game scene.
        PauseManager.Instance.Resume();
        
        if (!InAppStore.IsInstanceNull)
            InAppStore.Instance.UnregisterObserver(this);

        if (FromViewKey == "GAME_SCENE")
            AudioManager.Instance.StopMusic();

        base.OnViewClosed();
    }

    public override void OnViewLoaded(Dictionary<string, object> parameters) {

        base.OnViewLoaded(parameters);
        // The camera stays off during setup. The main menu path turns it back on at the end of its
        // branch, and every path enables it again one frame later.
        m_CameraPerspective.enabled = false;
        OnViewLoadedInitialization(parameters);
        OnViewLoadedTelemetry(parameters);

        // The remove-ads banner shows only to users who have not paid.
        m_RemoveAdsBanner.SetActive(!GenericFunctions.IsPaidUser());

		// Touches stay off until ActivateBox runs after the box opens.
		TouchManager.Instance.IsHandlingTouches = false;

        AdvertisementHelper.ShowInterstitial("Generic_Store", 0f);

    }

    protected override void OnViewOpened() {
        base.OnViewOpened();

        TouchManager.Instance.IsHandlingTouches = false;
        AudioManager.Instance.SetMusicAsLooping(true);
        AudioManager.Instance.PlayMusic("TM_Main_Menu", true);
        // Opening from settings turns on the directional light and makes CloseView return to
        // settings.
        m_TriggeredFromSettings = (FlowManager.Instance.LastActiveViewKey == "SETTINGS");
        m_DirectionalLight.enabled = m_TriggeredFromSettings;
    }

    /// <summary>
    /// Box close callback. From the main menu it tweens the camera back to the captured main menu
    /// pose, shows the tray again and waits for the box to reset before closing; otherwise it
    /// closes at once.
    /// </summary>
    protected virtual void OnBoxClose() {
        m_Box.transform.parent = m_OldParent;

        if(m_IsComingFromMainMenu) {
            m_CameraPerspective.DOFieldOfView(MAIN_MENU_CAMERA_FOV, BuilderModeView.SCROLLER_SPEED);
            m_CameraPerspective.transform.DOMove(m_MainMenuCameraPosition, BuilderModeView.SCROLLER_SPEED);
            m_CameraPerspective.transform.DORotate(m_MainMenuCameraEulerAngle, BuilderModeView.SCROLLER_SPEED);
            if (m_MainMenuBuilderModeScroller != null)
                m_MainMenuBuilderModeScroller.gameObject.SetActive(true);

            TouchManager.Instance.IsHandlingTouches = false;
            // OnBoxResetToPosition removes itself, so each close adds only one pending handler.
            m_Box.m_OnResetToMainMenuPosition += OnBoxResetToPosition;
        } else {
            CloseView();
        }
    }

    /// <summary>
    /// Once the box is back at its main menu spot, the tray spacing is reset and the view closes
    /// after about 0.75 s through the pause-aware timer.
    /// </summary>
    protected void OnBoxResetToPosition() {
        m_Box.m_OnResetToMainMenuPosition -= OnBoxResetToPosition;
        if(m_MainMenuBuilderModeScroller != null)
            m_MainMenuBuilderModeScroller.ResetSpacedOutTrayContainers(m_Box.PackID, false, SCROLLER_SPACE_OUT_DURATION);
        TouchManager.Instance.IsHandlingTouches = false;
        m_CloseViewTimer.Start(0.74749994f);
    }

    protected virtual void OnViewLoadedTelemetry(Dictionary<string, object> parameters) {
        // The first-served IAP timer ends only once across sessions, guarded by a saved flag.
        bool iAPTimerRecorded = SaveManager.Instance.Load("IAPTimerRecorded", false);
        if (!iAPTimerRecorded) {
            BudgeTelemetryWrapper.EndTimedEvent("Timer.IAPFirstServed");
            SaveManager.Instance.Save("IAPTimerRecorded", true);
        }

        if (FromViewKey == "SETTINGS")
            Telemetry.Settings_StoreBanner_Clicked();

        // The upsell source takes precedence over the game scene for the funnel label.
        if(parameters.ContainsKey(STORE_FROM_UPSELL))
            m_FromViewPurchaseFunnelTelemetry = "Upsell Bag";
        else if(FromViewKey == "GAME_SCENE")
            m_FromViewPurchaseFunnelTelemetry = "EngineShelf";
    }

    /// <summary>
    /// Runs as the box's open callback, once the move tween completes: it shows the close, title
    /// and remove-ads panels and turns touches back on.
    /// </summary>
    protected virtual void ActivateBox() {
        m_ShowDebug = true;

        m_CloseButtonUIPanel.Show(true, true);
        m_CloseButton.gameObject.SetActive(true);

        m_PackTitleUIPanel.Show(true, true);
        m_RemoveAdsPanel.Show(true, true);

		TouchManager.Instance.IsHandlingTouches = true;
    }

    protected void OnViewLoadedInitialization(Dictionary<string, object> parameters) {

        // Captured before any change. It is the base for the camera offsets and the target when a
        // mini pack payoff moves the camera back.
        m_StoreCameraPosition = m_CameraPerspective.transform.position;
        m_StoreCameraEulerAngle = m_CameraPerspective.transform.eulerAngles;

        string packName = String.Empty;
        // The pack name comes from a string product or from a Box's PackID. It stays empty when
        // the key is missing or holds another type.
        if (m_Parameters.ContainsKey(STORE_PRODUCT_KEY) && parameters[STORE_PRODUCT_KEY] != null) {
            if(m_Parameters[STORE_PRODUCT_KEY] is string) {
                packName = m_Parameters[STORE_PRODUCT_KEY] as string;
            } else if(m_Parameters[STORE_PRODUCT_KEY] as Box != null) {
                packName = (m_Parameters[STORE_PRODUCT_KEY] as Box).PackID;
            }
        }

        // Coming from the main menu, the store camera starts at the main menu camera's pose so
        // MoveBoxToPosition can tween from it without a visible jump.
        if(!FlowManager.IsInstanceNull && FlowManager.Instance.LastActiveViewKey == "MAIN_MENU") {
            m_IsComingFromMainMenu = true;

            if (parameters.ContainsKey(STORE_CAMERA_KEY) && parameters[STORE_CAMERA_KEY] != null) {
                m_MainMenuCameraPosition = (parameters[STORE_CAMERA_KEY] as Camera).transform.position;
                m_MainMenuCameraEulerAngle = (parameters[STORE_CAMERA_KEY] as Camera).transform.eulerAngles;

                m_CameraPerspective.fieldOfView = MAIN_MENU_CAMERA_FOV;
                m_CameraPerspective.transform.position = m_MainMenuCameraPosition;
                m_CameraPerspective.transform.eulerAngles = m_MainMenuCameraEulerAngle;
            }

            if (parameters.ContainsKey(STORE_MAIN_MENU_SCROLLER_KEY) && parameters[STORE_MAIN_MENU_SCROLLER_KEY] != null) {
                m_MainMenuBuilderModeScroller = (BuilderModeTrayController)parameters[STORE_MAIN_MENU_SCROLLER_KEY];
            }

            // Panel show and hide animations match the scroller speed so they stay in step with
            // the camera tween.
            m_UnlockAll.SetShowHideDuration(BuilderModeView.SCROLLER_SPEED);
            m_PackTitleUIPanel.m_AnimationDuration = BuilderModeView.SCROLLER_SPEED;
            m_RemoveAdsPanel.m_AnimationDuration = BuilderModeView.SCROLLER_SPEED;

            // The main menu's colour ramp state is copied into the background and UI handlers.
            if (parameters.ContainsKey(STORE_COLOR_RAMP_BLEND_HANDLER_KEY) && parameters[STORE_COLOR_RAMP_BLEND_HANDLER_KEY] != null) {
                if (m_BackgroundColorRampBlendHandler != null) {
                    m_BackgroundColorRampBlendHandler.DuplicateOther((ColorRampBlendHandler)parameters[STORE_COLOR_RAMP_BLEND_HANDLER_KEY]);
                }

                for (int i = 0; i < m_UIColorRampHandlers.Count; ++i) {
                    m_UIColorRampHandlers[i].DuplicateOther((ColorRampBlendHandler)parameters[STORE_COLOR_RAMP_BLEND_HANDLER_KEY]);
                }
            }

            m_CameraPerspective.enabled = true;
        } else 
        {
            m_IsComingFromMainMenu = false;

            // setting texture only if pack is store pack
            if (!string.IsNullOrEmpty(packName)) {
                Texture material = Global.ThemeHelper.GetBackgroundTextureWithId(packName);
                if (m_BackgroundColorRampBlendHandler != null) {
                    m_BackgroundColorRampBlendHandler.ChangeTexture(material);
                }

                material = Global.ThemeHelper.GetGridTextureWithId(packName);
                for (int j = 0; j < m_UIColorRampHandlers.Count; ++j) {
                    m_UIColorRampHandlers[j].Initialize();
                    m_UIColorRampHandlers[j].ChangeTexture(material);
                }
            }
        }
        // A Box passed in brings its own table and room environment, which are reused instead of
        // new instances.
        if (m_Parameters.ContainsKey(STORE_PRODUCT_KEY) && parameters[STORE_PRODUCT_KEY] != null) {
            if (m_Parameters[STORE_PRODUCT_KEY] as Box != null) {
                Box box = m_Parameters[STORE_PRODUCT_KEY] as Box;
                m_TableTransform = box.TableTransform;
                m_RoomEnvironmentHandler = box.RoomEnvironmentHandler;
            }
        }

        // Creates whichever of the table and room environment is still missing, so both exist from
        // here on.
        VerifyRoomEnvironmentSetup();
        DelayCall.ByOneFrame(() => { m_CameraPerspective.enabled = true; });

        if(m_BackgroundColorRampBlendHandler != null)
            m_BackgroundColorRampBlendHandler.gameObject.SetActive(false);

        // The caller's callback runs synchronously, before the box is chosen and moved.
        if (parameters.ContainsKey(STORE_ON_SHOWN_CALLBACK_KEY) && parameters[STORE_ON_SHOWN_CALLBACK_KEY] != null) {
            System.Action OnShownAction = (System.Action)parameters[STORE_ON_SHOWN_CALLBACK_KEY];
            OnShownAction.Invoke();
        }

        OnViewLoadedActions();
    }

    /// <summary>
    /// Resolves the product, prepares the box and camera target, and starts the move. With no
    /// product at all, the view fades out to the main menu.
    /// </summary>
    protected void OnViewLoadedActions() {
        bool needToRefresh = false;
        m_StoreItemSelected = string.Empty;

        // With no product given, the scan skips unlock-all and default packs and keeps the last
        // locked, non-free pack in list order. For packs A locked, B unlocked, C locked, C is
        // chosen.
        if (!m_Parameters.ContainsKey(STORE_PRODUCT_KEY)) {
            string product = string.Empty;
            List<Pack> packs = Singleton<PackDefinition>.Instance.Packs.ToList();
            for (int i = 0; i < packs.Count; i++) {
                if (packs[i].Name.Contains(UNLOCK_ALL_KEY) || packs[i].Name.Contains("DEFAULT_TERRAINS_AND_TRACKS") || packs[i].Name.Contains("DEFAULT")) {
                    continue;
                }
                if (GenericFunctions.IsPackLockedInStore(packs[i].Name) && !GenericFunctions.IsPackFree(packs[i].Name)) {
                    product = packs[i].Name;
                }
            }

            if (!string.IsNullOrEmpty(product)) {
                m_Parameters.Add(STORE_PRODUCT_KEY, product);
            }
        }

        if (m_Parameters.ContainsKey(STORE_PRODUCT_KEY)) {
            // Exactly one of these holds a value, depending on whether the parameter was a Box or
            // a string.
            m_Box = m_Parameters[STORE_PRODUCT_KEY] as Box;
            m_StoreItemSelected = m_Parameters[STORE_PRODUCT_KEY] as string;
			
            bool isMiniBox = false;
            if(m_Box != null) {
                isMiniBox = m_Box.PackID.Contains(MINI_PACK_SUFFIX);
            } else {
                isMiniBox = m_StoreItemSelected.Contains(MINI_PACK_SUFFIX);
            }

            if(Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE && isMiniBox) {
                Vector3 pos = m_BoxLoader.transform.position;
                pos.x += IPHONE_MODE_X_ADDITIONAL_OFFSET;
                m_BoxLoader.transform.position = pos;
            }

            // A string product loads the box prefab under the loader. When not from the main menu,
            // the table and room are parented to it with their local x zeroed, centring them under
            // the box.
            if (m_Box == null) {
                m_Box = m_BoxLoader.LoadAndAssignAssetAsChildren(m_StoreItemSelected, m_BoxLoader.transform, true, true, false).GetComponent<Box>();

                if (!m_IsComingFromMainMenu) {
                    if (m_TableTransform != null)
                        m_TableTransform.SetParent(m_Box.transform, true);

                    if (m_RoomEnvironmentHandler != null)
                        m_RoomEnvironmentHandler.transform.SetParent(m_Box.transform, true);

                    Vector3 localPos = m_TableTransform.localPosition;
                    localPos.x = 0;
                    m_TableTransform.localPosition = localPos;

                    localPos = m_RoomEnvironmentHandler.transform.localPosition;
                    localPos.x = 0;
                    m_RoomEnvironmentHandler.transform.localPosition = localPos;
                }
            }
            // Reparenting under the loader lets MoveBoxToPosition tween the box's local position
            // to zero, which is the loader's spot.
            m_OldParent = m_Box.transform.parent;
            m_Box.transform.parent = m_BoxLoader.transform;

            // Camera targets: a full pack on iPad with unlock-all gets store position + (0, -40,
            // 0) at FOV 35. A mini pack on iPhone gets + (74.5, -90, 0) at FOV 22. Mini packs in
            // other layout modes keep Vector3.zero.
            float fovTo = isMiniBox ? STORE_MINI_BOX_FOV : STORE_CAMERA_FOV;
            Vector3 storeCameraPos = Vector3.zero;
            if (!isMiniBox) {
                if(!m_UnlockAllEnabled) {
                    bool is_iphone_layout = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE;

                    storeCameraPos = m_StoreCameraPosition + (is_iphone_layout ? STORE_NO_UNLOCK_ALL_CAMERA_OFFSET_IPHONE : STORE_NO_UNLOCK_ALL_CAMERA_OFFSET_IPAD);
                    // Without unlock-all, this angle replaces the captured store angle for the
                    // rest of the view, including the tween target.
                    m_StoreCameraEulerAngle = STORE_NO_UNLOCK_ALL_CAMERA_ANGLE;
                }else if(Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE) {
                    storeCameraPos = m_StoreCameraPosition + STORE_BOX_CAMERA_OFFSET;
                }  else {
                    storeCameraPos = m_StoreCameraPosition + STORE_BOX_CAMERA_IPHONE_OFFSET;
                }
            } else {
                if(Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE) {
                    storeCameraPos = m_StoreCameraPosition + STORE_MINI_BOX_IPAD_CAMERA_OFFSET;
                } else if(Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE) {
                    storeCameraPos = m_StoreCameraPosition + STORE_MINI_BOX_IPHONE_CAMERA_OFFSET;
                }
            }

            StartCoroutine(MoveBoxToPosition(storeCameraPos, m_StoreCameraEulerAngle, fovTo));

            m_StoreButton.gameObject.AddComponent<StorePackController>();
            m_StoreButton.InitButton(m_Box.PackID);

            // Handle pack title name tag
            UpdateStorePackNameTagSprites(m_Box.PackID);

            if (!m_IsComingFromMainMenu) {
                VOController.StopAllVoiceOvers();

                // The upsell line waits 1.15 times the pack name clip; a 4 s clip gives a 4.6 s
                // wait.
                float clipLength = VOController.PlayPackName(m_StoreButton.name) * 1.15f;

                m_VoUpsellWaitTimer.Stop();
                m_VoUpsellWaitTimer.IsHandlingPauseManager = true;
                m_VoUpsellWaitTimer.m_OnDone = OnVoWaitTimerDone;

                m_VoUpsellWaitTimer.Start(clipLength);
            }
        } else {
            // Fades the white screen and goes to the main menu; the return skips all of the box
            // setup below.
            CloseViewWithDelay(0.5f);
            return;
        }

        m_Box.SetCamera(m_CameraPerspective);
        
        if (m_Parameters.ContainsKey(STORE_TOY_DESTINATION_KEY))
            m_Box.ToyDestinationPanels = (m_Parameters[STORE_TOY_DESTINATION_KEY] as GameObject).GetComponentsInChildren<UIPanel>().ToList();

        InitStoreData();

        // The store item manager is started with needToRefresh, which stays false here.
        if (m_StoreItemManager != null)
            m_StoreItemManager.StartOpeningSequence(needToRefresh);

        // A FROM value containing GAME_SCENE marks the box as opened from the builder view.
        if(m_Parameters.ContainsKey("FROM")) {
            string fromView = m_Parameters["FROM"] as string;
            if(!string.IsNullOrEmpty(fromView) && fromView.Contains("GAME_SCENE")) {
                m_Box.IsFromBuilderView = true;
            }
        }

        // Registered after setup. OnDestroy removes the internet callback, and OnViewClosed
        // removes the observer.
        BudgeInternetReachability.Instance.RegisterCallback(OnInternetStatusChanged);
        InAppStore.Instance.RegisterObserver(this);

        // Reset, just in case
        m_BuySuccessed = false;
    }

    /// <summary>
    /// Stops any refresh polling, hides the purchase UI and closes the box. Its close callback, set
    /// in MoveBoxToPosition, then runs OnBoxClose.
    /// </summary>
    private void CloseStore() {
        if (m_RefreshStoreTimer != null && m_RefreshStoreTimer.IsStarted) {
            m_RefreshStoreTimer.m_OnDone = null;
            m_RefreshStoreTimer.Stop();
        }

        m_UnlockAll.Hide();
        m_PackTitleUIPanel.Hide(true, true);
        m_RemoveAdsPanel.Hide(true, true);
        m_CloseButtonUIPanel.Hide(true, true);
        m_Box.CloseBox();
    }

    /// <summary>
    /// Coroutine. From the main menu it first spaces out the tray and waits for that animation. It
    /// then tweens the box to the loader origin and opens it when the tween completes, which calls
    /// ActivateBox.
    /// </summary>
    IEnumerator MoveBoxToPosition(Vector3 storeCameraPosition, Vector3 storeCameraEulerAngle, float storeCameraFOV) {
        if (m_IsComingFromMainMenu && m_MainMenuBuilderModeScroller != null) {
            m_MainMenuBuilderModeScroller.SpaceOutTrayContainers(m_Box.PackID, false, SCROLLER_SPACE_OUT_DURATION);
            yield return new WaitForSeconds(SCROLLER_SPACE_OUT_DURATION);
        }

        // Half a second from other views, the scroller speed from the main menu.
        float trainsitionDuration = m_IsComingFromMainMenu ? BuilderModeView.SCROLLER_SPEED : 0.5f;

        m_Box.transform.DOLocalMove(Vector3.zero, trainsitionDuration).OnComplete(m_Box.OpenBox).SetEase(Ease.Linear);
        m_Box.transform.DOLocalRotate(Vector3.zero, trainsitionDuration);
        m_Box.MoveToStore();

        // Assigned in the same frame the tweens start, so they are in place before OnComplete
        // calls OpenBox.
        m_Box.m_OnBoxClose = new System.Action(OnBoxClose);
        m_Box.m_OnBoxOpen = new System.Action(ActivateBox);

        m_UnlockAll.Show();

        // Other entries snap the camera to the target pose and shrink the box. The main menu entry
        // resets to the main menu pose and tweens FOV, position and rotation to the target
        // together.
        if (!m_IsComingFromMainMenu) {
            m_CameraPerspective.fieldOfView = storeCameraFOV;
            m_CameraPerspective.transform.position = storeCameraPosition;
            m_CameraPerspective.transform.eulerAngles = storeCameraEulerAngle;

            m_Box.transform.localScale = NOT_MAIN_MENU_STORE_BOX_LOCAL_SCALE;
        } else {
            m_CameraPerspective.fieldOfView = MAIN_MENU_CAMERA_FOV;

            m_CameraPerspective.DOFieldOfView(storeCameraFOV, BuilderModeView.SCROLLER_SPEED);

            m_CameraPerspective.transform.position = m_MainMenuCameraPosition;
            m_CameraPerspective.transform.DOMove(storeCameraPosition, BuilderModeView.SCROLLER_SPEED);

            m_CameraPerspective.transform.eulerAngles = m_MainMenuCameraEulerAngle;
            m_CameraPerspective.transform.DORotate(storeCameraEulerAngle, BuilderModeView.SCROLLER_SPEED);
        }
    }

    /// <summary>
    /// One-shot flag set on the first load; later calls return at once.
    /// </summary>
    void InitStoreData() {
        if (m_IsInitialized)
            return;
        m_IsInitialized = true;
    }

    void OnApplicationPause(bool pauseStatus) {
        // On resume, the store is refreshed only when no purchase is still pending.
        if(!pauseStatus && !InAppStore.Instance.ArePurchasesPending) {
            InAppStore.Instance.UpdateStore();
        }
    }

    void OnInternetStatusChanged(bool isEnabled) {
    }

    /// <summary>
    /// Looks up the pack containing the given item name and returns the names of all its items.
    /// </summary>
    List<string> GetPackItems(string itemName) {
        List<string> itemNames = new List<string>();
        Pack pack = Singleton<PackDefinition>.Instance.GetPackForItem(itemName);
        foreach(PackItem packItem in pack.Items) {
            itemNames.Add(packItem.Name);
        }

        return itemNames;
    }

    /// <summary>
    /// Items are unlocked for any reported product, a single pack or every unlock-all pack. The
    /// payoff runs only if the product is this box's pack or unlock-all, so a restore of another
    /// pack unlocks silently.
    /// </summary>
    void OnPurchaseSuccessful(string productName) {
        if(productName != UNLOCK_ALL_KEY) {
            List<string> itemNames = GetPackItems(productName);

            for (int i = 0; i < itemNames.Count; i++) {
                Singleton<WinnableObjectManager>.Instance.AddUnlockedItem(itemNames[i]);
            }
        } else {

            for(int i = 0; i < m_UnlockAllProducts.Count; ++i){
                List<string> itemNames = GetPackItems(m_UnlockAllProducts[i]);

                for (int j = 0; j < itemNames.Count; j++) {
                    Singleton<WinnableObjectManager>.Instance.AddUnlockedItem(itemNames[j]);
                }
            }
        }

        if(m_Box.PackID == productName || productName == UNLOCK_ALL_KEY) {

            GenericFunctions.UpdateStoreSettingsConfigurations();
            Telemetry.PurchaseFunnel(m_FromViewPurchaseFunnelTelemetry);
            Telemetry.Upsell_Seen_Before_Purchase(SaveManager.Instance.Load("UPSELL_SEEN_KEY", false).ToString());

            m_BuySuccessed = true;
            m_CloseButtonUIPanel.Hide(true, true);
            // Touch on the close button is turned off so the store cannot be closed during the
            // payoff.
            m_CloseButton.TouchHandler.m_IsEnabled = false;

            // Without focus, the payoff waits for OnApplicationFocus, which sees m_BuySuccessed.
            if (m_HasApplicationFocus)
                TriggerBoxPayoff();
        }
    }

    /// <summary>
    /// Failure and cancel share the same handling.
    /// </summary>
    void OnPurchaseFailed(string productName) {
        CancelPurchase();
    }

    void OnPurchaseCancelled(string productName) {
        CancelPurchase();
    }

    /// <summary>
    /// Flags the cancel so the next focus regain does not poll, stops polling with the count reset,
    /// and re-enables the buy buttons.
    /// </summary>
    void CancelPurchase() {
        m_BuyCancelled = true;
        CancelRefreshTimer();
        EnableBuyButtons();
    }

    protected void CancelRefreshTimer() {
        m_RefreshStoreTimer.Stop();
        m_RefreshTryCount = 0;
    }

    void DisableBuyButtons() {
        m_StoreButton.UIButton.SetEnabled(false);
        m_UnlockAll.UIButton.SetEnabled(false);
    }

    void EnableBuyButtons() {
        m_StoreButton.UIButton.SetEnabled(true);
        m_UnlockAll.UIButton.SetEnabled(true);
    }

    /// <summary>
    /// The debug path marks the purchase as debug, so CloseView refreshes the winnable objects and
    /// reports the flag on close.
    /// </summary>
    void OnPurchaseSuccessfulDebug(string productName) {
        m_PurchasedWithDebug = true;
        OnPurchaseSuccessful(productName);
        PurchaseSuccessActions();
    }

    void OnVoWaitTimerDone() {
        if (!m_IsComingFromMainMenu)
            VOController.PlayUpsellVo(m_Box.name.Replace("(Clone)", string.Empty));
    }

    /// <summary>
    /// Marks completed blueprints as acquired, removes the box callbacks, then returns to settings
    /// or closes the flow with the debug flag and, from the main menu, the box.
    /// </summary>
    void CloseView() {
        // Inefficient, we need to refresh these blueprint Settings, as all of them are "Aquired" until they get purchased.
        List<string> completedBlueprints = Global.Blueprints.GetBlueprintCompletedButNotAquired();

        bool onlyUnlockMinis = false;
        // After a full (non-mini) pack purchase from the main menu, blueprints whose names contain
        // that pack id stay unacquired and all others are set.
        if(m_Box.IsPurchaseSuccessful && m_IsComingFromMainMenu && !m_Box.PackID.Contains("MINI")) {
            onlyUnlockMinis = true;
        }

        for (int i = 0; i < completedBlueprints.Count; i++) {
            if(!onlyUnlockMinis || !completedBlueprints[i].Contains(m_Box.PackID))
                Global.Blueprints.SetAquired(completedBlueprints[i], true);
        }

        if (m_Box != null) {
            m_Box.m_OnBoxOpen -= ActivateBox;
            m_Box.m_OnBoxClose -= OnBoxClose;
            m_Box.m_OnPayoffDone -= CloseView;
            m_Box.m_OnResetToMainMenuPosition -= OnBoxResetToPosition;
        }

        if(m_PurchasedWithDebug)
            Singleton<WinnableObjectManager>.Instance.Refresh();

        if(m_TriggeredFromSettings) {
            FlowManager.Instance.TriggerAction("GO_TO_SETTINGS");
        } else {
            Dictionary<string, object> closeParams = new Dictionary<string, object>();
            closeParams.Add(PURCHASE_USING_DEBUG_KEY, m_PurchasedWithDebug);
            if (m_IsComingFromMainMenu && m_Box != null)
                closeParams.Add("MainMenuStoreBox", m_Box);

            FlowManager.Instance.TriggerAction(FLOW_CLOSE_KEY, closeParams);
        }
    }

    /// <summary>
    /// Shows the white overlay at full white, fades its alpha to 0 over the duration, then goes to
    /// the main menu. An earlier fade is killed first.
    /// </summary>
    void CloseViewWithDelay(float duration) {
        m_WhiteScreen.gameObject.SetActive(true);
        m_WhiteScreen.material.color = Color.white;

        if (m_WhiteScreenTweener != null)
            m_WhiteScreenTweener.Kill(false);

        m_WhiteScreenTweener = m_WhiteScreen.material.DOFade(0, duration).SetEase(Ease.Linear).OnComplete(() => { FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU"); });
    }

    void PurchaseSuccessActions() {
        // When another view is current, that view is closed first.
        if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView as StoreLorvoliaView == null) {
            // Close if we have opened Store view from another view
            FlowManager.Instance.TriggerAction(FLOW_CLOSE_KEY);
        }

        m_ShowDebug = false;
        m_RemoveAdsBanner.SetActive(!GenericFunctions.IsPaidUser());

        AudioManager.Instance.PlaySFX();
        AudioManager.Instance.PlaySFX("TRSB_Store_PurchaseComplete");

        // The box's payoff completion will close this view.
        m_Box.m_OnPayoffDone = new System.Action(CloseView);

        m_UnlockAll.Hide();
        m_PackTitleUIPanel.Hide(true, true);
        m_RemoveAdsPanel.Hide(true, true);

        m_Foreground.gameObject.SetActive(false);

        VOController.StopAllVoiceOvers();
        m_VoUpsellWaitTimer.Stop();
        m_VoUpsellWaitTimer.m_OnDone = null;

        VOController.PlayVoiceOver("GOOD_ACTION_CHEER_2", null);

        // For mini packs, the camera eases back to the captured store position over half a second.
        if (m_Box.PackID.Contains(MINI_PACK_SUFFIX))
            m_CameraPerspective.transform.DOMove(m_StoreCameraPosition, 0.5f);

        // Parented to the box so the table and room move with the box during the payoff.
        m_TableTransform.SetParent(m_Box.transform, true);
        m_RoomEnvironmentHandler.transform.SetParent(m_Box.transform, true);
    }

    /// <summary>
    /// Instantiates the table and room background from Resources when missing, puts them under the
    /// container for the layout mode without keeping world position, resets their transforms, and
    /// hides room decorations.
    /// </summary>
    void VerifyRoomEnvironmentSetup() {
        if (m_TableTransform == null) {
            m_TableTransform = GameObject.Instantiate(Resources.Load<Transform>("Prefabs/BuilderModeTray/Table"));
            if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE) {
                m_TableTransform.SetParent(m_TableContainerIpad, false);
            } else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE) {
                m_TableTransform.SetParent(m_TableContainerIphone, false);
            }

            m_TableTransform.Reset();
        }

        if (m_RoomEnvironmentHandler == null) {
            m_RoomEnvironmentHandler = GameObject.Instantiate(Resources.Load<RoomEnvironmentHandler>("Prefabs/BuilderModeTray/RoomBG"));
            if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE) {
                m_RoomEnvironmentHandler.transform.SetParent(m_RoomBackgroundContainerIpad, false);
            } else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE) {
                m_RoomEnvironmentHandler.transform.SetParent(m_RoomBackgroundContainerIphone, false);
            }

            m_RoomEnvironmentHandler.transform.Reset();
        }

        m_RoomEnvironmentHandler.SetDecorationVisibility(false);
    }

    /// <summary>
    /// Swaps the tag sprites to the pack's character and fits them to the title text: the icon goes
    /// 50 left of the text's left edge (local x at least -368), and the end goes 30 right of its
    /// right edge (local x at most 335).
    /// </summary>
    private void UpdateStorePackNameTagSprites(string packId) {
        if (STORE_PACK_TO_CHARACTERS.ContainsKey(packId)) {
            string charName = STORE_PACK_TO_CHARACTERS[packId];
            
            // Swap sprites
            m_StorePackIconSprite.SwitchSprite(charName + STORE_PACK_TAG_ICON_SUFFIX);
            m_StorePackCenterSprite.SwitchSprite(charName + STORE_PACK_TAG_CENTER_SUFFIX);
            m_StorePackEndSprite.SwitchSprite(charName + STORE_PACK_TAG_END_SUFFIX);

            // Scale and position the sprites
            float sizeRatioBefore = Mathf.Abs(m_StorePackEndSprite.transform.position.x - m_StorePackIconSprite.transform.position.x);
            Vector3 oldCenterScale = m_StorePackCenterSprite.transform.localScale;

            // Icon
            Vector3 packIconPos = m_StorePackIconSprite.transform.position;
            packIconPos.x = m_PackTitleTextMeshRenderer.bounds.center.x - m_PackTitleTextMeshRenderer.bounds.extents.x;
            packIconPos += PACK_TITLE_ICON_OFFSET;
            m_StorePackIconSprite.transform.position = packIconPos;

            // Icon(min pos edge case)
            if(m_StorePackIconSprite.transform.localPosition.x < PACK_TITLE_ICON_MIN_LOCAL_X) {
                Vector3 packIconLocalPos = m_StorePackIconSprite.transform.localPosition;
                packIconLocalPos.x = PACK_TITLE_ICON_MIN_LOCAL_X;
                m_StorePackIconSprite.transform.localPosition = packIconLocalPos;
            }

            // End
            Vector3 packEndPos = m_StorePackEndSprite.transform.position;
            packEndPos.x = m_PackTitleTextMeshRenderer.bounds.center.x + m_PackTitleTextMeshRenderer.bounds.extents.x;
            packEndPos += PACK_TITLE_END_OFFSET;
            m_StorePackEndSprite.transform.position = packEndPos;

            //End(max pos edge case)
            if(m_StorePackEndSprite.transform.localPosition.x > PACK_TITLE_END_MAX_LOCAL_X) {
                Vector3 packIconLocalPos = m_StorePackEndSprite.transform.localPosition;
                packIconLocalPos.x = PACK_TITLE_END_MAX_LOCAL_X;
                m_StorePackEndSprite.transform.localPosition = packIconLocalPos;
            }

            // Center:
            float sizeRatioAfter = Mathf.Abs(m_StorePackEndSprite.transform.position.x - m_StorePackIconSprite.transform.position.x);

            // Try to scale center until it is in the middle.
            Vector3 newCenterScale = oldCenterScale * (sizeRatioAfter / sizeRatioBefore);
            newCenterScale.y = 1;
            newCenterScale.z = 1;

            // Set Scale
            m_StorePackCenterSprite.transform.localScale = newCenterScale;
        }
    }
}
