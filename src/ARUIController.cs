/*
 * Drives the on-screen UI of AR mode: it observes five buttons and the zoom and hit-test events of
 * the ARController's tools, and shows or hides the activation, return, lock, picture, zoom and
 * reminder panels as the AR state changes. Init must run once before any other call, because it
 * wires those subscriptions and caches the transforms that later animations reset to. Outside code
 * calls the public entry points (OnARActivation, OnARDeactivation, OnPayoffStart and OnPayoffDone,
 * and the treasure panel show and hide methods), while lock events from the hit controller swap
 * the lock button sprites and an initializing spinner. Three Timers ticked in Update drive an
 * alternating call-to-action voice over, a repeating tablet animation on the activation button,
 * and the hiding of the locked-mode buttons after a period without input. DOTween sequences
 * animate the treasure icon, the reminder magnifier and the tablet sprite, and each is killed
 * before a replacement starts and again in OnDestroy.
 */
using TelraTia.Voiceovers;
using TelraTia.Extensions;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

/// <summary>
/// Subject <see cref="SubjectObserver"/>A UI controller for AR.
/// </summary>
public class ARUIController : SubjectObserver
{
    // Const related to big hint.
    private static readonly Vector3 BIG_HINT_MAX_SIZE = new Vector3(16.0f, 16.0f, 1.0f);
    /// <summary>
    /// StartTreasureIconTweenSequence sets the glow hint to BIG_HINT_MAX_SIZE, then shrinks it to
    /// zero over this many seconds.
    /// </summary>
    private const float BIG_HINT_DURATION = 1.5f;

    #region AnimationRelated
    // Sprite names related to ARAnimation of IPad.
    protected const string IPAD_AR_LETTER_SPRITE_NAME = "AR_Letters_Invert";
    protected const string IPAD_AR_BUTTON_UP_SPRITE_NAME = "AR_Up_Invert";
    protected const string IPAD_AR_BUTTON_DOWN_SPRITE_NAME = "AR_Down_Invert";

    // Sprite names related to ARAnimation of IPhone.
    protected const string IPHONE_AR_LETTER_SPRITE_NAME = "AR_Letters";
    protected const string IPHONE_AR_BUTTON_UP_SPRITE_NAME = "AR_Up";
    protected const string IPHONE_AR_BUTTON_DOWN_SPRITE_NAME = "AR_Down";

    // AR Button anim vars
    protected static readonly Vector3 AR_BUTTON_TABLET_LEFT_LOCAL_POSITION = new Vector3(-20.0f, 17.0f, -3.0f);
    /// <summary>
    /// The idle animation moves the tablet sprite from left to center, then right, center and left
    /// again. Only x and y are tweened, so z keeps the -3 that ResetTabletSpriteAndWorldSpaceMask
    /// sets.
    /// </summary>
    protected static readonly Vector3 AR_BUTTON_TABLET_CENTER_LOCAL_POSITION = new Vector3(0.0f, 5.0f, -3.0f);
    protected static readonly Vector3 AR_BUTTON_TABLET_RIGHT_LOCAL_POSITION = new Vector3(20.0f, 17.0f, -3.0f);

    // Orangermask to Show Tablet vars
    protected static readonly Vector3 AR_WORLD_SPACE_MASK_MAX_SCALE = new Vector3(1.5f, 1.5f, 1.0f);
    /// <summary>
    /// These are starting scales for an idle run. The animation tweens the mask and the tablet
    /// sprite down from them to the resting scales cached in Init, and back up to them at the end.
    /// </summary>
    protected static readonly Vector3 AR_BUTTON_TABLET_SPRITE_MAX_SCALE = new Vector3(1.5f, 1.5f, 1.0f);

    // 25% of Actual 3D UIButtons Worldmask. Hard coded purely by eye because of lack of MeshBounds calc in Editor
    protected static readonly Vector3 AR_BUTTON_WORLD_MASK_IPAD_SCALE = new Vector3(0.35f, 0.3f, 1.0f);
    /// <summary>
    /// Init picks one of these for the world-space mask by layout mode: landscape gets the IPad
    /// value and any other mode gets the IPhone value. The chosen value then becomes the mask's
    /// cached resting scale.
    /// </summary>
    protected static readonly Vector3 AR_BUTTON_WORLD_MASK_IPHONE_SCALE = new Vector3(0.4f, 0.4f, 1.0f);

    // Time related const
    protected const float AR_BUTTON_TABLET_MOVE_DURATION = 1.0f;
    /// <summary>
    /// Used both as the pause before the tablet fades out and as the delay before the train sprite
    /// starts shrinking in TreasurePanelShowSequence.
    /// </summary>
    protected const float AR_BUTTON_TABLET_MOVE_WAIT_TIME = 0.25f;
    /// <summary>
    /// Wait before the next idle run once a run completes, and after the treasure panel hides.
    /// </summary>
    protected const float AR_BUTTON_ANIM_TIMER_WAIT_TIME = 15.0f;
    /// <summary>
    /// Wait before the first idle run after ShowARActivationPanel reveals a hidden panel.
    /// </summary>
    protected const float AR_BUTTON_ANIM_TIMER_FIRST_WAIT_TIME = 1.0f;
    /// <summary>
    /// Wait before the idle animation resumes after the treasure panel has finished showing.
    /// </summary>
    protected const float AR_BUTTON_ANIM_TIMER_CHEST_SPAWN_WAIT_TIME = 3.5f;

    // Length of Vanishing Screen
    protected const float VANISH_UI_DELAY = 5.0f;

    // ARReminder
    protected static readonly Vector3 AR_REMINDER_TARGET_MAX_SCALE = new Vector3(2.0f, 2.0f, 1.0f);

    #region Particle Related
    // ChestHintParticle
    protected const string CHEST_HINT_PREFAB_PATH = "Prefabs/ParticleEffects/ChestHintParticles";
    /// <summary>
    /// Applied after the particles are parented to a chest, so the scale is relative to that
    /// chest's transform.
    /// </summary>
    protected static readonly Vector3 AR_CHEST_HINT_PARTICLES_SCALE = new Vector3(15.0f, 15.0f, 15.0f);
    #endregion
    #endregion
    #region SERIALIZE_FIELDS

    /// <summary>
    /// Init registers each UIButton below as a subject of this observer, so their fire events
    /// arrive in OnNotify. The panels around the buttons are shown and hidden as whole units.
    /// </summary>
    [SerializeField]
    private UIButtonPanel m_ARActivationUIPanel = null;
    [SerializeField]
    private UIButton m_ARActivationButton = null;
    [SerializeField]
    private UIButtonPanel m_ARReturnUIPanel = null;
    [SerializeField]
    private UIButton m_ARReturnButton = null;
    [SerializeField]
    private UIButtonPanel m_ARLockUIPanel = null;
    [SerializeField]
    private UIButton m_ARLockButton = null;
    /// <summary>
    /// SetARLockColliderSize resizes this collider. It is 10000 x 10000 while no surface is locked,
    /// so taps across the screen land on the lock button, and 110 x 110 once locked.
    /// </summary>
    [SerializeField]
    private BoxCollider m_ARLockCollider = null;
    /// <summary>
    /// Switched between the green grid sprites (lockable or unlocked) and the plain grid sprite
    /// (locked) by the hit controller's events.
    /// </summary>
    [SerializeField]
    private BudgeSprite m_ARLockButtonSprite = null;
    [SerializeField]
    private UIARZoomScroller m_UIARZoomScroller = null;
    [SerializeField]
    private UIButtonPanel m_ARPictureUIPanel = null;
    [SerializeField]
    private UIButton m_ARPictureButton = null;
    [SerializeField]
    private ARTreasureHuntProgressionUI m_ARTreasureHuntProgressionUI = null;
    /// <summary>
    /// Init gives both the zoom scroller and the pinch controller this instance. Show/Hide and
    /// Activate/Deactivate are always called on them together.
    /// </summary>
    [SerializeField]
    private ARZoomPinchController m_ARZoomPinchController = null;

    [Header("AR Reminder Button Components")]
    [SerializeField]
    private Transform m_ARReminderContainer = null;
    /// <summary>
    /// Only the local x of the two anchors is read; the reminder container slides horizontally
    /// between them.
    /// </summary>
    [SerializeField]
    protected Transform m_ARReminderVanishedAnchor = null;
    [SerializeField]
    protected Transform m_ARReminderUnvanishedAnchor = null;
    [SerializeField]
    private UIButtonPanel m_ARReminderPanel = null;
    [SerializeField]
    private UIButton m_ARReminderbutton = null;
    /// <summary>
    /// Init caches this sprite's local position and scale before any tween runs.
    /// StopARReminderAnimation restores both from that cache.
    /// </summary>
    [SerializeField]
    private BudgeSprite m_ARReminderMagnifierSprite = null;

    [Header("AR Chest Hint Components")]
    [SerializeField]
    private ParticleSystem m_ARChestHintParticles = null;

    [Header("AR Activation Button Components")]
    [SerializeField]
    private BudgeSprite m_ARTabletSprite = null;
    /// <summary>
    /// Shrunk and then deactivated while the treasure panel shows. It is reactivated and grown back
    /// to scale one when the panel hides.
    /// </summary>
    [SerializeField]
    private Transform m_TrainSpriteAnchor = null;
    /// <summary>
    /// Init sets this to a device-specific scale and caches that scale as the resting size the idle
    /// animation returns the mask to.
    /// </summary>
    [SerializeField]
    private Transform m_WorldSpaceMaskAnchor = null;

    [Header("Treasure Panel Components")]
    [SerializeField]
    private UIPanel m_TreasureIconPanel = null;
    [SerializeField]
    private Transform m_TreasureIconTransform = null;
    [SerializeField]
    private Transform m_TreasureIconGlowHint = null;
    /// <summary>
    /// Start color for the chest hint particles when the current builder mode's MajorityItemPack is
    /// anything other than "COUNTRYSIDE"; the next field is used for "COUNTRYSIDE".
    /// </summary>
    [SerializeField]
    private Color m_NonCountrySideHintColor;
    [SerializeField]
    private Color m_CountrySideHintColor;

    [Header("Color Themed UI Elements")]
    [SerializeField]
    private List<ColorRampBlendHandler> m_UIColorRampHandlers = new List<ColorRampBlendHandler>();
    [Header("Lock Impossible Related Components")]
    [SerializeField]
    private BudgeSprite m_LockImpossibleSprite = null;
    /// <summary>
    /// Init enables exactly one of these two renderers, chosen by layout mode.
    /// </summary>
    [SerializeField]
    private MeshRenderer m_IpadLockImpossibleRenderer = null;
    [SerializeField]
    private MeshRenderer m_IphoneLockImpossibleRenderer = null;

    /// <summary>
    /// Shown and spun endlessly by SetInitializationDisplayStatus(true) while tracking reports it
    /// is initializing.
    /// </summary>
    [SerializeField]
    private Transform m_InitializingSpriteTransform = null;

    [Header("Device Specific Anchors")]
    [SerializeField]
    private Transform m_ARActivationButtonAnchorIPad = null;
    [SerializeField]
    private Transform m_ARActivationButtonAnchorIPhone = null;

    [Header("ARCore UI Elements")]
    [SerializeField]
    private List<UIPanel> m_ARCorePanels = null;
    /// <summary>
    /// Optional. Its animation starts when locking becomes impossible and stops when it becomes
    /// possible; both calls are skipped if it is null.
    /// </summary>
    [SerializeField]
    private ARCoreTableUI m_ARCoreTableUI = null;
    #endregion

    /// <summary>
    /// Makes Init run its setup only once; later calls do nothing, so the event handlers are never
    /// added twice.
    /// </summary>
    protected bool m_IsInit = false;
    protected ARController m_ARController = null;

    /// <summary>
    /// Looping glow-and-punch sequence on the treasure icon. It restarts itself every cycle until
    /// StopTreasureIconTweenSequence kills it.
    /// </summary>
    protected DG.Tweening.Sequence m_TreasureIconTweenSequence = null;
    /// <summary>
    /// Looping magnifier pulse on the reminder button, which PlayARReminderAnimation replays from
    /// its own OnComplete.
    /// </summary>
    protected DG.Tweening.Sequence m_MagnifierTweenSequence = null;
    protected Vector3[] m_MagnifierPath = null;
    protected Vector3 m_InitialMagnifierLocalPosition = Vector3.zero;
    protected Vector3 m_InitialMagnifierLocalScale = Vector3.zero;
    /// <summary>
    /// Cached in Init so StopTreasureIconTweenSequence can put the icon back after a punch tween is
    /// killed mid-way.
    /// </summary>
    protected Vector3 m_OriginalChestIconLocalPosition = Vector3.zero;

    /// <summary>
    /// The show and hide sequences each stop the other's coroutine before starting, so at most one
    /// of them is usually in flight. Each clears its own field when it finishes.
    /// </summary>
    protected TelraTia.Extensions.StoppableCoroutine m_TreasureShowCoroutine = null;
    protected TelraTia.Extensions.StoppableCoroutine m_TreasureHideCoroutine = null;

    /// <summary>
    /// The lock collider's two sizes: small once locked, big (screen-covering) while unlocked or
    /// right after activation.
    /// </summary>
    protected readonly Vector3 AR_LOCK_COLLIDER_SMALL_SIZE = new Vector3(110.0f, 110.0f, 0.1f);
    protected readonly Vector3 AR_LOCK_COLLIDER_BIG_SIZE = new Vector3(10000.0f, 10000.0f, 0.1f);

    // Call to Action for AR
    protected Timer m_CallToActionTimer = new Timer(0.0f);

    // Button Vanish on Screen
    protected Timer m_VanishButtonsTimer = new Timer(VANISH_UI_DELAY);
    /// <summary>
    /// VanishUI sets this flag and UnvanishUI clears it. OnScreenTouch reads it so the first touch
    /// after the buttons vanish brings them back.
    /// </summary>
    protected bool m_IsUIVanished = false;

    /// <summary>
    /// Gets flag for AR activation button showing state.
    /// </summary>
    public bool IsActivationPanelShown
    {
        get
        {
            return m_ARActivationUIPanel.IsHidden == false;
        }
    }

    /// <summary>
    /// Gets flag for treasure indicator showing state.
    /// </summary>
    public bool IsTeasurePanelShown
    {
        get
        {
            return m_TreasureIconPanel.IsHidden == false;
        }
    }

    /// <summary>
    /// Gets <see cref="ARTreasureHuntProgressionUI"/>.
    /// </summary>
    public ARTreasureHuntProgressionUI ARTreasureHuntProgressionUI
    {
        get
        {
            return m_ARTreasureHuntProgressionUI;
        }
    }

    /// <summary>
    /// Gets the list of UI ColorRampHandlers.
    /// </summary>
    public List<ColorRampBlendHandler> UIColorRampHandlers
    {
        get
        {
            return m_UIColorRampHandlers;
        }
    }

    /// <summary>
    /// Gets duration of AR animation in seconds.
    /// </summary>
    public float ARActivationAnimationDuration
    {
        get
        {
            // Returns 0 when the panel is already hidden; otherwise returns the panel's own
            // m_AnimationDuration.
            return m_ARActivationUIPanel.IsHidden ? 0.0f : m_ARActivationUIPanel.m_AnimationDuration;
        }
    }

    /// <summary>
    /// Resting scales recorded in Init after the device-specific scale is applied. The idle
    /// animation tweens back to them.
    /// </summary>
    private Vector3 m_ARWorldSpaceMaskInitialScale = Vector3.zero;
    private Vector3 m_ARTabletSpriteInitialScale = Vector3.zero;
    /// <summary>
    /// Fires StartARButtonIdleAnimation. Its wait is chosen per call: 1 s on first show, 3.5 s
    /// after the treasure panel shows, and 15 s between runs.
    /// </summary>
    private Timer m_ARButtonIdleAnimTimer = new Timer(0.0f);
    private Sequence m_ARButtonTabletMovingSequence = null;

    //flag checked only after take a photo of AR.
    protected bool m_IsTreasureHuntUIActiveBeforePhoto = false;

    /// <summary>
    /// Endless spin of the initializing sprite. It is kept so that every status change can kill it
    /// first.
    /// </summary>
    private Tweener m_InitializationTween = null;
    /// <summary>
    /// The reminder container's current horizontal slide. Each new slide kills this one so two
    /// slides never drive x at once.
    /// </summary>
    private Tweener m_ARReminderContainerTween = null;

    /// <summary>
    /// Updates timers.
    /// </summary>
    protected void Update()
    {
        // Ticks the three timers once per frame. This class advances them nowhere else, so their
        // waits count only while this component updates.
        m_CallToActionTimer.Update();
        m_VanishButtonsTimer.Update();
        m_ARButtonIdleAnimTimer.Update();
    }

    /// <summary>
    /// Teardown event called to reset all events and make sure its removed correctly from the update pool.
    /// </summary>
    protected override void OnDestroy()
    {
        // Base teardown runs first. The timers below are stopped and their m_OnDone callbacks
        // cleared, so a pending wait cannot call back into this destroyed object.
        base.OnDestroy();

        m_CallToActionTimer.Stop();
        m_CallToActionTimer.m_OnDone = null;

        m_ARButtonIdleAnimTimer.Stop();
        m_ARButtonIdleAnimTimer.m_OnDone = null;

        // Every DOTween sequence or tweener held by this class is killed and its field cleared, so
        // none of them keeps animating transforms after teardown.
        if (m_TreasureIconTweenSequence != null)
        {
            m_TreasureIconTweenSequence.Kill();
            m_TreasureIconTweenSequence = null;
        }
        if (m_MagnifierTweenSequence != null)
        {
            m_MagnifierTweenSequence.Kill();
            m_MagnifierTweenSequence = null;
        }
        if (m_ARButtonTabletMovingSequence != null)
        {
            m_ARButtonTabletMovingSequence.Kill();
            m_ARButtonTabletMovingSequence = null;
        }
        if (m_InitializationTween != null)
        {
            m_InitializationTween.Kill();
            m_InitializationTween = null;
        }
        if (m_ARReminderContainerTween != null)
        {
            m_ARReminderContainerTween.Kill();
            m_ARReminderContainerTween = null;
        }
    }

    /// <summary>
    /// Initializes <see cref="ARUIController"/>.
    /// </summary>
    /// <param name="arController">Arcontroller.</param>
    public void Init(ARController arController)
    {
        if (m_IsInit == false)
        {
            m_IsInit = true;
            m_ARController = arController;

            // Registering all five buttons here is what makes OnNotify receive their ButtonFire
            // states. Before Init, button presses reach nothing.
            m_ARActivationButton.RegisterObserver(this);
            m_ARReturnButton.RegisterObserver(this);
            m_ARLockButton.RegisterObserver(this);
            m_ARPictureButton.RegisterObserver(this);
            m_ARReminderbutton.RegisterObserver(this);

            m_UIARZoomScroller.Init(this);

            m_ARTreasureHuntProgressionUI.Init();

            m_ARZoomPinchController.Init(this);

            // The zoom scroller mirrors the camera scale's limits through these three handlers.
            m_ARController.ARToolsController.ARCameraWorldScale.m_OnMaxZoomReached += OnMaxZoomReached;
            m_ARController.ARToolsController.ARCameraWorldScale.m_OnMinZoomReached += OnMinZoomReached;
            m_ARController.ARToolsController.ARCameraWorldScale.m_OnOtherZoomReached += OnOtherZoomReached;

            m_LockImpossibleSprite.gameObject.SetActive(false);

            // Called with the default immediate = false, so the ARCore panels play their normal
            // hide.
            HideARCoreUI();

            // Starts with the spinner hidden; it appears only when OnLockImpossible reports an
            // initializing tracking state.
            SetInitializationDisplayStatus(false);

            // These four hit-controller events drive the lock panel, the sprites and the vanish
            // timer through OnLockPossible, OnLockImpossible, OnLocked and OnUnlocked.
            m_ARController.ARToolsController.ARHitController.m_OnLockPossible += OnLockPossible;
            m_ARController.ARToolsController.ARHitController.m_OnLockImpossible += OnLockImpossible;
            m_ARController.ARToolsController.ARHitController.m_OnLocked += OnLocked;
            m_ARController.ARToolsController.ARHitController.m_OnUnlocked += OnUnlocked;

            
            // Init for ARReminder anim
            m_MagnifierPath = new Vector3[5];
            // Five points at distance 35 around the origin, with the first and last equal.
            m_MagnifierPath[0] = new Vector3(0.0f , 35.0f , -0.1f);
            m_MagnifierPath[1] = new Vector3(-35.0f , 0.0f , -0.1f);
            m_MagnifierPath[2] = new Vector3(0.0f , -35.0f , -0.1f);
            m_MagnifierPath[3] = new Vector3(35.0f , 0.0f , -0.1f);
            m_MagnifierPath[4] = new Vector3(0.0f , 35.0f , -0.1f);

            // Cached before any animation has touched the magnifier, so StopARReminderAnimation
            // always returns it to its authored pose.
            m_InitialMagnifierLocalPosition = m_ARReminderMagnifierSprite.transform.localPosition;
            m_InitialMagnifierLocalScale = m_ARReminderMagnifierSprite.transform.localScale;

            // Init for Highlight Animation
            m_OriginalChestIconLocalPosition = m_TreasureIconTransform.localPosition;
            
            // Attach ARUI for correct anchor on IPad and IPhone
            Transform arActivationButtonAnchor = null;

            // Landscape tray layout takes the IPad scale, renderer and anchor; every other layout
            // takes the IPhone ones.
            if (Global.Device.BuilderTrayLayoutMode == ORIENTATION_MODE.LANDSCAPE)
            {
                m_WorldSpaceMaskAnchor.transform.localScale = AR_BUTTON_WORLD_MASK_IPAD_SCALE;
                m_IphoneLockImpossibleRenderer.enabled = false;
                m_IpadLockImpossibleRenderer.enabled = true;
                arActivationButtonAnchor = m_ARActivationButtonAnchorIPad;
            }
            else
            {
                m_WorldSpaceMaskAnchor.transform.localScale = AR_BUTTON_WORLD_MASK_IPHONE_SCALE;
                m_IphoneLockImpossibleRenderer.enabled = true;
                m_IpadLockImpossibleRenderer.enabled = false;
                arActivationButtonAnchor = m_ARActivationButtonAnchorIPhone;
            }

            // Reparenting with a zero local position and unit scale places the activation panel
            // exactly on the chosen anchor. If either reference is null, the panel stays where the
            // scene put it.
            if ((arActivationButtonAnchor != null) && (m_ARActivationUIPanel != null))
            {
                m_ARActivationUIPanel.transform.SetParent(arActivationButtonAnchor);
                m_ARActivationUIPanel.transform.localPosition = Vector3.zero;
                m_ARActivationUIPanel.transform.localScale = Vector3.one;
            }

            // Must come after the device-specific scale is assigned above, because the idle
            // animation returns the mask to this cached value.
            m_ARWorldSpaceMaskInitialScale = m_WorldSpaceMaskAnchor.transform.localScale;
            m_ARTabletSpriteInitialScale = m_ARTabletSprite.transform.localScale;

            m_ARButtonIdleAnimTimer.IsHandlingPauseManager = true;
            m_TreasureIconGlowHint.gameObject.SetActive(false);

            // CallToAction
            m_VanishButtonsTimer.m_OnDone = VanishUI;
            // With VANISH_UI_DELAY = 5, the locked-mode buttons hide 5 s after the last
            // RestartVanishTimer call unless StopVanishTimer runs first.
            m_VanishButtonsTimer.IsHandlingPauseManager = true;
        }
    }

    /// <summary>
    /// Shows AR activation panel. It`s a public entry point for showing the AR activation and disabling the Builder Tray.
    /// </summary>
    public void ShowARActivationPanel()
    {
        // Acts only when the panel is hidden, so repeated calls neither replay the show nor
        // restart the idle timer.
        if (m_ARActivationUIPanel.IsHidden == true)
        {
            m_ARActivationUIPanel.Show();
            // Puts the tablet sprite and mask in their starting pose before the first idle run 1 s
            // later.
            ResetTabletSpriteAndWorldSpaceMask();
            StartARButtonIdleAnimTimer(AR_BUTTON_ANIM_TIMER_FIRST_WAIT_TIME);
        }
    }

    /// <summary>
    /// Povides flow control for showing ARUI when locked mode happens.
    /// </summary>
    public void ShowAllARInLockedModeUI()
    {
        // Restores every locked-mode control at once, including sliding the reminder back
        // on-screen and restarting its pulse.
        m_ARReturnUIPanel.Show();
        MoveARReminderToUnvanishedPosition();
        m_ARLockUIPanel.Show();
        m_UIARZoomScroller.Show();
        m_ARZoomPinchController.Activate();
        m_ARPictureUIPanel.Show();
        m_ARReminderPanel.Show();

        PlayARReminderAnimation();
    }

    /// <summary>
    /// Hides all AR UI.
    /// </summary>
    public void HideAllARUI()
    {
        // HideUIActivationPanel also kills the idle tablet animation and its timer. The spinner
        // and the lock-impossible sprite are cleared as well, so nothing from scanning stays on
        // screen.
        HideUIActivationPanel();
        m_ARReturnUIPanel.Hide();
        m_ARLockUIPanel.Hide();
        m_UIARZoomScroller.Hide();
        m_ARZoomPinchController.Deactivate();
        m_ARPictureUIPanel.Hide();
        m_ARReminderPanel.Hide();
        StopARReminderAnimation();

        StopTreasureIconTweenSequence();

        m_LockImpossibleSprite.gameObject.SetActive(false);

        SetInitializationDisplayStatus(false);
    }

    /// <summary>
    /// Provides control flow to disable all UI when ARMode is activated.
    /// </summary>
    public void OnARActivation()
    {
        StopTreasureIconTweenSequence();
        HideUIActivationPanel();
        // The big collider is set before any surface is locked, so a tap across the screen counts
        // as the lock button.
        SetARLockColliderSize(true);
        m_ARReturnUIPanel.Show();
        MoveARReminderToUnvanishedPosition();
        m_UIARZoomScroller.Hide();
        m_ARZoomPinchController.Deactivate();
        m_ARPictureUIPanel.Hide();

        // The ARCore scanning panels stay up until OnLock hides them.
        ShowARCoreUI();
    }

    /// <summary>
    /// Provides control flow to disable all UI when ARMode is deactivated.
    /// </summary>
    public void OnARDeactivation()
    {
        // Brings back the activation panel and, if it was hidden, restarts its idle animation with
        // the 1 s first wait.
        ShowARActivationPanel();
        m_ARReturnUIPanel.Hide();
        m_ARLockUIPanel.Hide();
        m_UIARZoomScroller.Hide();
        m_ARZoomPinchController.Deactivate();
        m_ARPictureUIPanel.Hide();
        m_ARReminderPanel.Hide();
        StopARReminderAnimation();

        m_LockImpossibleSprite.gameObject.SetActive(false);

        SetInitializationDisplayStatus(false);

        // Passes false, so the ARCore panels play their normal hide, the same as the default.
        HideARCoreUI(false);
    }

    /// <summary>
    /// Provides control flow to disable all UI when Payoff starts.
    /// </summary>
    public void OnPayoffStart()
    {
        m_ARReturnUIPanel.Hide();
        m_ARLockUIPanel.Hide();
        m_UIARZoomScroller.Hide();
        m_ARZoomPinchController.Deactivate();
        m_ARPictureUIPanel.Hide();
        m_ARReminderPanel.Hide();
        StopARReminderAnimation();

        // The particles may still be null here if the reminder button has never been fired.
        // StopEmittingAndClear also removes particles that are already alive.
        if (m_ARChestHintParticles != null)
        {
            m_ARChestHintParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
    
    /// <summary>
    /// Provides control flow to enable all UI when Paoyoff starts. 
    /// </summary>
    public void OnPayoffDone()
    {
        // Restores the locked-mode controls after the payoff, but the reminder panel and its pulse
        // stay hidden.
        m_ARReturnUIPanel.Show();
        MoveARReminderToUnvanishedPosition();
        m_ARLockUIPanel.Show();
        m_UIARZoomScroller.Show();
        m_ARZoomPinchController.Activate();
        m_ARPictureUIPanel.Show();
    }

    /// <summary>
    /// Shows the treasure icon panel.
    /// </summary>
    public void ShowTreasureIconPanel()
    {
        // Does nothing while AR is active. Outside AR, a panel that is already visible is also
        // left alone.
        if (m_ARController.IsActive == false)
        {
            if (m_TreasureIconPanel.IsHidden == false)
            {
                return;
            }

            // A running hide sequence is stopped first so it cannot hide the panel after this show
            // begins.
            if (m_TreasureHideCoroutine != null)
            {
                StopCoroutine(m_TreasureHideCoroutine);
                m_TreasureHideCoroutine = null;
            }

            m_TreasureShowCoroutine = this.StartStoppableCoroutine(TreasurePanelShowSequence());
            AudioManager.Instance.PlaySFX("TRSB_AR_ButtonChestIN");
        }
    }

    /// <summary>
    /// Hides the treasure icon panel.
    /// </summary>
    public void HideTreasureIconPanel()
    {
        // Mirror of ShowTreasureIconPanel: it returns if the panel is already hidden and stops a
        // running show sequence before starting the hide.
        if (m_TreasureIconPanel.IsHidden)
        {
            return;
        }

        if (m_TreasureShowCoroutine != null)
        {
            StopCoroutine(m_TreasureShowCoroutine);
            m_TreasureShowCoroutine = null;
        }

        m_TreasureHideCoroutine = this.StartStoppableCoroutine(TreasurePanelHideSequence());
        AudioManager.Instance.PlaySFX("TRSB_AR_ButtonChestOUT");
    }

    /// <summary>
    /// Call when Treasure Chest Spawned.
    /// </summary>
    public void OnTreasureChestSpawned()
    {
        // Reveals the reminder button and starts its looping magnifier pulse once a chest exists
        // to point at.
        m_ARReminderPanel.Show();
        PlayARReminderAnimation();
    }

    /// <summary>
    /// Any slider movement counts as user activity and pushes back the auto-hide of the locked-mode
    /// buttons.
    /// </summary>
    public void OnZoomSliderMoved(float ratio)
    {
        m_ARController.OnZoomSliderMoved(ratio);
        RestartVanishTimer();
    }

    public void OnScreenTouch()
    {
        // If the buttons have vanished, the touch brings them back. Either way it restarts the 5 s
        // vanish countdown.
        if(m_IsUIVanished == true)
        {
            UnvanishUI();
        }

        RestartVanishTimer();
    }

    #region ButtonsControler
    /// <summary>
    /// This updates the UI grid size; it will always revert to the original.
    /// </summary>
    public void ResetGridScale()
    {
        m_UIARZoomScroller.ResetGridScale();
    }
    #endregion

    /// <summary>
    /// Implements SubjectObserver.OnNotify: here we process the observer calls.
    /// </summary>
    /// <param name="aSubject">The calling subject</param>
    /// <param name="aArgs">Optional arguments</param>
    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        base.OnNotify(aSubject, aArgs);

        if (aSubject is UIButton)
        {
            // Button subjects must pass a ButtonComponent.ButtonState as aArgs; of those states,
            // only ButtonFire is handled.
            if ((ButtonComponent.ButtonState)aArgs == ButtonComponent.ButtonState.ButtonFire)
            {
                if ((aSubject as UIButton) == m_ARActivationButton)
                {
                    m_ARController.OnARActivationButtonFired();
                }
                else if ((aSubject as UIButton) == m_ARReturnButton)
                {
                    // Stops the vanish countdown so the buttons cannot vanish during the return to
                    // non-AR.
                    StopVanishTimer();
                    m_ARController.OnARReturnButtonFired();
                }
                else if ((aSubject as UIButton) == m_ARLockButton)
                {
                    // If the surface is already locked, the press unlocks it; if it is lockable,
                    // the press locks it. Otherwise the user hears a voice prompt saying the
                    // surface is not valid.
                    if (m_ARController.ARToolsController.ARHitController.IsLocked ||
                        m_ARController.ARToolsController.ARHitController.IsLockable)
                    {
                        OnARLockButtonFired();
                    }
                    else if(m_ARController.ARToolsController.ARHitController.IsLockable == false)
                    {
                        OnARLockButtonFiredFailed();
                    }
                }
                else if ((aSubject as UIButton) == m_ARPictureButton)
                {
                    //hide treasure hint ui
                    m_IsTreasureHuntUIActiveBeforePhoto = m_ARTreasureHuntProgressionUI.IsUIActive;
                    // Remembers whether the treasure hunt progress UI was up, then hides it for
                    // the photo. OnPhotoTaken restores it only if it was active.
                    m_ARTreasureHuntProgressionUI.Deactivate();
                    // The picture button stays disabled until OnPhotoTaken, so a second press
                    // cannot start another capture.
                    m_ARPictureButton.SetEnabled(false);
                    m_ARController.OnPictureButtonFired();
                    // Both a finished photo and a cancelled one go to OnPhotoTaken, which
                    // unsubscribes from both events, so each press adds exactly one pair of
                    // handlers.
                    m_ARController.ARToolsController.m_OnPictureTaken += OnPhotoTaken;
                    m_ARController.ARToolsController.m_OnPictureCanceled += OnPhotoTaken;

                    StopVanishTimer();
                }
                else if ((aSubject as UIButton) == m_ARReminderbutton)
                {
                    OnARReminderButtonFired();
                }
            }
        }
    }

    /// <summary>
    /// Runs the same unlock flow as the lock button, but stops the vanish countdown first.
    /// </summary>
    public void ForceUnlock()
    {
        StopVanishTimer();
        OnUnlock();
    }

    #region EventCallbacks
    /// <summary>
    /// Decides whether locked mode or unlock mode should be executed.
    /// Provides flow control.
    /// </summary>
    protected void OnARLockButtonFired()
    {
        // A single button toggles between the two modes based on the hit controller's current
        // IsLocked.
        if (m_ARController.ARToolsController.ARHitController.IsLocked)
        {
            OnUnlock();
        }
        else
        {
            OnLock();
        }
    }

    /// <summary>
    /// Provides flow control when locked mode happens.
    /// </summary>
    protected void OnLock()
    {
        // Locking reveals the zoom and picture controls and shrinks the lock collider back to
        // button size.
        m_UIARZoomScroller.Show();
        m_ARZoomPinchController.Activate();
        m_ARPictureUIPanel.Show();
        SetARLockColliderSize(false);

        // When a treasure is active, any playing voice over is cut off, the find-the-treasure
        // prompt plays, and the reminder button appears with its pulse.
        if (ARController.Instance.ARToolsController.TreasureHuntController.IsTreasureActive == true)
        {
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver("AR_HUNT_FIND_RANDOM", null);

            m_ARReminderPanel.Show();

            PlayARReminderAnimation();
        }

        // The ARController is notified only after the UI has switched to locked mode. The ARCore
        // scanning panels are then hidden.
        m_ARController.OnLockButtonFired();

        HideARCoreUI();
    }

    /// <summary>
    ///  Provides flow control when unlocked mode happens.
    /// </summary>
    protected void OnUnlock()
    {
        // Notifies the ARController first, then reverses OnLock: zoom, picture and reminder hide,
        // and the lock collider grows back to cover the screen.
        m_ARController.OnUnlockButtonFired();
        
        m_UIARZoomScroller.Hide();
        m_ARZoomPinchController.Deactivate();
        m_ARPictureUIPanel.Hide();
        SetARLockColliderSize(true);

        m_ARReminderPanel.Hide();
        StopARReminderAnimation();

        m_ARTreasureHuntProgressionUI.Hide();

        // Scanning resumes, so the ARCore panels come back.
        ShowARCoreUI();
    }

    /// <summary>
    /// Produce VO saying that the user should lock the surface
    /// </summary>
    protected void OnARLockButtonFiredFailed()
    {
        VOController.PlayVoiceOver("AR_SURFACE_NOT_VALID", null);
    }

    /// <summary>
    /// Set the size of the lock button collider to its default state or to cover the whole of the screen.
    /// </summary>
    /// <param name="big">If true the collider will cover the whole screen.</param>
    protected void SetARLockColliderSize(bool big)
    {
        // true selects AR_LOCK_COLLIDER_BIG_SIZE (10000 x 10000); false selects
        // AR_LOCK_COLLIDER_SMALL_SIZE (110 x 110).
        if (big == true)
        {
            m_ARLockCollider.size = AR_LOCK_COLLIDER_BIG_SIZE;
        }
        else
        {
            m_ARLockCollider.size = AR_LOCK_COLLIDER_SMALL_SIZE;
        }
    }

    /// <summary>
    /// Invoked when zoom maximum level has been reached.
    /// </summary>
    protected void OnMaxZoomReached()
    {
        // These three handlers only forward the camera-scale limit events to the zoom scroller.
        m_UIARZoomScroller.OnMaxZoomReached();
    }

    /// <summary>
    /// Invoked when zoom minimum level has been reached.
    /// </summary>
    protected void OnMinZoomReached()
    {
        m_UIARZoomScroller.OnMinZoomReached();
    }

    /// <summary>
    /// Invoked when zoom normal zooming state occurs.
    /// </summary>
    protected void OnOtherZoomReached()
    {
        m_UIARZoomScroller.OnOtherZoomReached();
    }

    /// <summary>
    /// Invoked when there is a ground detected that is locable.
    /// </summary>
    protected void OnLockPossible()
    {
        // A lockable surface clears both scanning indicators and shows the lock button.
        m_LockImpossibleSprite.gameObject.SetActive(false);

        SetInitializationDisplayStatus(false);

        m_ARLockUIPanel.Show();

        // Stops the ARCore table animation that OnLockImpossible started.
        StopARCoreUI();

        // The up and down sprite names are updated along with the current sprite, so later presses
        // keep showing the green variants.
        m_ARLockButton.m_ButtonUpSpriteName = "GridGeen_Button";
        m_ARLockButton.m_ButtonDownSpriteName = "GridGeenPress_Button";
        m_ARLockButtonSprite.SwitchSprite("GridGeen_Button");
    }

    /// <summary>
    /// Invoked when there is no ground detected that is locable.
    /// </summary>
    protected void OnLockImpossible()
    {
        // Without a lockable surface the lock panel hides and the ARCore table animation starts.
        m_ARLockUIPanel.Hide();

        StartARCoreUI();

        // While tracking is still initializing, only the spinner shows. For any other reason, the
        // lock-impossible sprite shows instead.
        if (m_ARController.ARToolsController.ARHitController.ARTrackingStateReason == ARTrackingStateReason.ARTrackingStateReasonInitializing)
        {
            m_LockImpossibleSprite.gameObject.SetActive(false);
            SetInitializationDisplayStatus(true);
        }
        else
        {
            m_LockImpossibleSprite.gameObject.SetActive(true);
            SetInitializationDisplayStatus(false);
        }
    }

    /// <summary>
    /// Invoked when there is a ground detected and is being locked to.
    /// </summary>
    protected void OnLocked()
    {
        // Switches the lock button to the plain grid sprites. It also starts the 5 s vanish
        // countdown, because locked mode is when buttons can auto-hide.
        m_ARLockButton.m_ButtonUpSpriteName = "Grid_Button";
        m_ARLockButton.m_ButtonDownSpriteName = "GridPress_Button";
        m_ARLockButtonSprite.SwitchSprite("Grid_Button");
        RestartVanishTimer();
    }

    /// <summary>
    /// Invoked when there is a ground detected and the process of locking was released.
    /// </summary>
    protected void OnUnlocked()
    {
        // Returns the lock button to the green sprites and cancels the vanish countdown, so
        // buttons do not vanish while the surface is unlocked.
        m_ARLockButton.m_ButtonUpSpriteName = "GridGeen_Button";
        m_ARLockButton.m_ButtonDownSpriteName = "GridGeenPress_Button";
        m_ARLockButtonSprite.SwitchSprite("GridGeen_Button");
        StopVanishTimer();
    }

    /// <summary>
    /// Invoked when we take or cancel the photo.
    /// </summary>
    protected void OnPhotoTaken()
    {
        // Both events were subscribed with this same handler, so both are removed here whichever
        // one fired.
        m_ARController.ARToolsController.m_OnPictureTaken -= OnPhotoTaken;
        m_ARController.ARToolsController.m_OnPictureCanceled -= OnPhotoTaken;

        if (m_IsTreasureHuntUIActiveBeforePhoto == true)
        {
            m_ARTreasureHuntProgressionUI.Activate();
        }

        // Re-enables the picture button disabled in OnNotify, and restarts the vanish countdown
        // from the end of the photo.
        m_ARPictureButton.SetEnabled(true);
        RestartVanishTimer();
    }
    #endregion

    #region Animations
    /// <summary>
    /// Stops and resets any previous cycle first. The glow and punch run only while both the
    /// treasure panel and the activation panel are visible. One cycle is then 0.75 s wait, 1.5 s
    /// glow shrink, 1 s punch, and the 60 s interval, so the icon is highlighted about every 63.25
    /// s. Otherwise each cycle is a bare 60 s wait before the check repeats.
    /// </summary>
    protected void StartTreasureIconTweenSequence()
    {
        StopTreasureIconTweenSequence();

        m_TreasureIconTweenSequence = DOTween.Sequence();

        if (!m_TreasureIconPanel.IsHidden && !m_ARActivationUIPanel.IsHidden)
        {
            m_TreasureIconGlowHint.gameObject.SetActive(true);
            m_TreasureIconGlowHint.localScale = BIG_HINT_MAX_SIZE;

            m_TreasureIconTweenSequence.AppendInterval(0.75f);
            m_TreasureIconTweenSequence.Append(m_TreasureIconGlowHint.DOScale(0.0f, BIG_HINT_DURATION));
            // A 15 degree z punch with 3 vibrations and elasticity 1, joined so it plays at the
            // same time as a 0.35 scale punch with 2 vibrations over the same 1 s.
            m_TreasureIconTweenSequence.Append(m_TreasureIconTransform.DOPunchRotation(new Vector3(0, 0, 15.0f), 1.0f, 3, 1.0f));
            m_TreasureIconTweenSequence.Join(m_TreasureIconTransform.DOPunchScale(new Vector3(0.35f, 0.35f, 0), 1.0f, 2, 0.15f));
        }

        m_TreasureIconTweenSequence.AppendInterval(60.0f).OnComplete(StartTreasureIconTweenSequence);
    }

    /// <summary>
    /// Killing a punch tween mid-way can leave the icon displaced, rotated or scaled. Position,
    /// rotation and scale are therefore always reset to the cached position, zero and one, and the
    /// glow hint is hidden.
    /// </summary>
    protected void StopTreasureIconTweenSequence()
    {
        if (m_TreasureIconTweenSequence != null)
        {
            m_TreasureIconTweenSequence.Kill();
            m_TreasureIconTweenSequence = null;
        }

        m_TreasureIconTransform.transform.localPosition = m_OriginalChestIconLocalPosition;
        m_TreasureIconTransform.transform.localEulerAngles = Vector3.zero;
        m_TreasureIconTransform.transform.localScale = Vector3.one;
        m_TreasureIconGlowHint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing unless the treasure panel and the activation panel are both visible and the
    /// call-to-action timer is not already running.
    /// </summary>
    protected void PlayCallToActionVO()
    {
        if (m_TreasureIconPanel.IsHidden || m_ARActivationUIPanel.IsHidden || m_CallToActionTimer.IsStarted == true)
        {
            return;
        }

        // The value returned by PlayTreasureHuntCallToActionVO is scaled by 1.15 and padded by 20.
        // For a return of 4, the next prompt comes after 4 * 1.15 + 20 = 24.6 s.
        float timeOfVO = VOController.PlayTreasureHuntCallToActionVO() * 1.15f + 20.0f;
        m_CallToActionTimer.Stop();
        m_CallToActionTimer.IsHandlingPauseManager = true;
        m_CallToActionTimer.Start(timeOfVO);
        m_CallToActionTimer.m_OnDone = OnCallToActionTimerDone;
    }

    /// <summary>
    /// Applies the same guard, then plays the tap prompt and schedules PlayCallToActionVO after 20
    /// s. The two voice overs alternate while both panels stay visible. TreasurePanelHideSequence
    /// breaks the chain by stopping the timer and clearing m_OnDone.
    /// </summary>
    protected void OnCallToActionTimerDone()
    {
        if (m_TreasureIconPanel.IsHidden || m_ARActivationUIPanel.IsHidden || m_CallToActionTimer.IsStarted == true)
        {
            return;
        }

        VOController.PlayVoiceOver("AR_CALL_TO_TAP", null);
        m_CallToActionTimer.Stop();
        m_CallToActionTimer.IsHandlingPauseManager = true;
        m_CallToActionTimer.Start(20.0f);
        m_CallToActionTimer.m_OnDone = PlayCallToActionVO;
    }

    protected void OnARReminderButtonFired()
    {
        // RandomActivatedChest may be null, in which case the particles are created but not
        // played.
        Treasure chest = m_ARController.ARToolsController.TreasureHuntController.RandomActivatedChest;
        if (m_ARChestHintParticles == null)
        {
            m_ARChestHintParticles = MonoBehaviour.Instantiate(Resources.Load<ParticleSystem>(CHEST_HINT_PREFAB_PATH));
        }

        // Playing only when the particles are idle means repeated taps during an effect do not
        // restart it or move it to another chest.
        if (chest != null && m_ARChestHintParticles.isPlaying == false)
        {
            // worldPositionStays is false, so the particles take the chest's space. After the
            // Reset call, the local scale is set explicitly to 15 on each axis.
            m_ARChestHintParticles.transform.SetParent(chest.transform, false);
            m_ARChestHintParticles.transform.Reset();
            m_ARChestHintParticles.transform.localScale = AR_CHEST_HINT_PARTICLES_SCALE;

            // GetCurrentBuilderMode is checked for null first. Without a builder mode, the
            // non-countryside color is used.
            if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().MajorityItemPack ==
                "COUNTRYSIDE")
            {
                // MainModule is a struct that writes through to the particle system, so setting
                // startColor on this local copy changes the particles.
                ParticleSystem.MainModule arChestParticles = m_ARChestHintParticles.main;
                arChestParticles.startColor = m_CountrySideHintColor;
            }
            else
            {
                ParticleSystem.MainModule arChestParticles = m_ARChestHintParticles.main;
                arChestParticles.startColor = m_NonCountrySideHintColor;
            }
            
            m_ARChestHintParticles.Play();
        }
    }

    /// <summary>
    /// Each cycle is a 1 s delay, a 0.5 s scale-up to 2, a 0.5 s -90 degree z turn and a 0.5 s
    /// scale-down, 2.5 s in all, before it calls itself again. The turn is added to the current
    /// rotation and the stop method resets only scale and position, so four cycles make a full
    /// turn.
    /// </summary>
    protected void PlayARReminderAnimation()
    {
        StopARReminderAnimation();
        m_ARReminderMagnifierSprite.transform.localScale = m_InitialMagnifierLocalScale;
        
        m_MagnifierTweenSequence = DOTween.Sequence();
        m_MagnifierTweenSequence.Append(m_ARReminderMagnifierSprite.transform.DOScale(AR_REMINDER_TARGET_MAX_SCALE, 0.5f));
        m_MagnifierTweenSequence.Append(m_ARReminderMagnifierSprite.transform.DOLocalRotate(Vector3.forward * -90.0f, 0.5f, RotateMode.LocalAxisAdd));
        m_MagnifierTweenSequence.Append(m_ARReminderMagnifierSprite.transform.DOScale(m_InitialMagnifierLocalScale, 0.5f));
        m_MagnifierTweenSequence.SetDelay(1.0f);
        m_MagnifierTweenSequence.OnComplete(PlayARReminderAnimation);
        m_MagnifierTweenSequence.Play();
    }

    protected void StopARReminderAnimation()
    {
        if (m_MagnifierTweenSequence != null)
        {
            m_MagnifierTweenSequence.Kill();
            m_MagnifierTweenSequence = null;
        }

        // Restores scale and position from the values cached in Init; rotation is left as the last
        // cycle left it.
        m_ARReminderMagnifierSprite.transform.localScale = m_InitialMagnifierLocalScale;
        m_ARReminderMagnifierSprite.transform.localPosition = m_InitialMagnifierLocalPosition;
    }
    #endregion

    /// <summary>
    /// Stops the tablet idle animation and shows the panel. After 0.25 s the train sprite shrinks
    /// to zero over half the panel's animation duration, and the coroutine waits 1.15 times that
    /// duration. For a 0.4 s panel: the shrink runs from 0.25 s to 0.45 s and the wait ends at 0.46
    /// s.
    /// </summary>
    protected IEnumerator TreasurePanelShowSequence()
    {
        StopARButtonIdleAnimAndTimer();

        m_TreasureIconPanel.Show();
        m_TrainSpriteAnchor.transform.DOScale(Vector3.zero, m_TreasureIconPanel.m_AnimationDuration * 0.5f).SetDelay(AR_BUTTON_TABLET_MOVE_WAIT_TIME);

        yield return new WaitForSeconds(m_TreasureIconPanel.m_AnimationDuration * 1.15f);

        // Runs after the panel is visible, because the glow and punch play only when the treasure
        // panel is shown.
        StartTreasureIconTweenSequence();

        m_TrainSpriteAnchor.gameObject.SetActive(false);
        PlayCallToActionVO();
        m_TreasureShowCoroutine = null;

        // The coroutine handle is cleared before the idle timer restarts with the 3.5 s
        // chest-spawn wait.
        StartARButtonIdleAnimTimer(AR_BUTTON_ANIM_TIMER_CHEST_SPAWN_WAIT_TIME);
    }

    protected IEnumerator TreasurePanelHideSequence()
    {
        // Stopping the timer and clearing its callback ends the alternating call-to-action voice
        // overs.
        m_CallToActionTimer.Stop();
        m_CallToActionTimer.m_OnDone = null;

        StopARButtonIdleAnimAndTimer();

        // The train sprite is reactivated while still at scale zero, then grows back to one as the
        // panel hides after a 0.5 s wait.
        m_TrainSpriteAnchor.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        StopTreasureIconTweenSequence();

        m_TreasureIconPanel.Hide();
        m_TrainSpriteAnchor.transform.DOScale(Vector3.one, m_TreasureIconPanel.m_AnimationDuration);

        m_TreasureHideCoroutine = null;

        // Idle animation resumes on the regular 15 s wait once the panel is gone.
        StartARButtonIdleAnimTimer(AR_BUTTON_ANIM_TIMER_WAIT_TIME);
    }

    #region ButtonVanishingController
    protected void RestartVanishTimer()
    {
        // Started without a value; the timer was constructed with VANISH_UI_DELAY, 5 s.
        m_VanishButtonsTimer.Start();
    }

    protected void StopVanishTimer()
    {
        m_VanishButtonsTimer.Stop();
    }

    /// <summary>
    /// Hides the return, lock, zoom and picture panels and slides the reminder to its vanished x.
    /// The pinch controller stays active and the reminder panel stays shown.
    /// </summary>
    protected void VanishUI()
    {
        m_IsUIVanished = true;

        m_ARReturnUIPanel.Hide();

        MoveARReminderToVanishedPosition();

        m_ARLockUIPanel.Hide();
        m_UIARZoomScroller.Hide();
        m_ARPictureUIPanel.Hide();
    }

    /// <summary>
    /// Exact reverse of VanishUI, triggered from OnScreenTouch.
    /// </summary>
    protected void UnvanishUI()
    {
        m_IsUIVanished = false;

        m_ARReturnUIPanel.Show();

        MoveARReminderToUnvanishedPosition();

        m_ARLockUIPanel.Show();
        m_UIARZoomScroller.Show();
        m_ARPictureUIPanel.Show();
    }

    protected void MoveARReminderToVanishedPosition()
    {
        // Kills a running slide so the new 0.3 s InOutQuad move starts from wherever the container
        // currently is.
        if (m_ARReminderContainerTween != null)
        {
            m_ARReminderContainerTween.Kill();
        }

        m_ARReminderContainerTween = m_ARReminderContainer.transform.DOLocalMoveX(m_ARReminderVanishedAnchor.localPosition.x, 0.3f).SetEase(Ease.InOutQuad);
    }

    protected void MoveARReminderToUnvanishedPosition()
    {
        if (m_ARReminderContainerTween != null)
        {
            m_ARReminderContainerTween.Kill();
        }

        m_ARReminderContainerTween = m_ARReminderContainer.transform.DOLocalMoveX(m_ARReminderUnvanishedAnchor.localPosition.x, 0.3f).SetEase(Ease.InOutQuad);
    }
    #endregion

    protected void HideUIActivationPanel()
    {
        // Hiding the activation panel always stops the tablet idle animation too, and resets its
        // pose.
        m_ARActivationUIPanel.Hide();
        StopARButtonIdleAnimAndTimer();
    }

    #region AR_BUTTON_ANIM_UI_LOGIC

    private void StartARButtonIdleAnimTimer(float timerValue)
    {
        // The callback is reassigned on every start. Each completed animation returns here with 15
        // s, so the loop runs timer, then animation, then timer, until
        // StopARButtonIdleAnimAndTimer breaks it.
        m_ARButtonIdleAnimTimer.m_OnDone = StartARButtonIdleAnimation;
        m_ARButtonIdleAnimTimer.Start(timerValue);
    }

    private void OnARButtonIdleAnimationComplete()
    {
        StartARButtonIdleAnimTimer(AR_BUTTON_ANIM_TIMER_WAIT_TIME);
    }

    private void ResetTabletSpriteAndWorldSpaceMask()
    {
        // Starting pose: at the left point, oversized and fully transparent, with the mask also
        // oversized.
        m_ARTabletSprite.transform.localPosition = AR_BUTTON_TABLET_LEFT_LOCAL_POSITION;
        m_ARTabletSprite.transform.localScale = AR_BUTTON_TABLET_SPRITE_MAX_SCALE;
        m_ARTabletSprite.Alpha = 0.0f;

        m_WorldSpaceMaskAnchor.localScale = AR_WORLD_SPACE_MASK_MAX_SCALE;
    }

    private void StartARButtonIdleAnimation()
    {
        // Stopping first also resets the pose, so every run starts from the same left, invisible,
        // oversized state.
        StopARButtonIdleAnimAndTimer();

        // One run is 1 s appear, four 1 s moves, a 0.25 s pause and 1 s disappear: 6.25 s,
        // followed by the 15 s timer wait.
        float AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER = AR_BUTTON_TABLET_MOVE_DURATION;

        m_ARButtonTabletMovingSequence = DOTween.Sequence();

        // Tabletsprite apperance
        m_ARButtonTabletMovingSequence.Append(DOTween.To(() => { return m_ARTabletSprite.Alpha; }, x => { m_ARTabletSprite.Alpha = x; }, 1.0f, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));
        // Joined, so the fade-in, the shrink to the resting scale and the mask shrink below all
        // play over the same 1 s.
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOScale(m_ARTabletSpriteInitialScale, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));

        // Mask apperance
        m_ARButtonTabletMovingSequence.Join(m_WorldSpaceMaskAnchor.DOScale(m_ARWorldSpaceMaskInitialScale, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));

        // Tablet Sprite moving from left to center
        m_ARButtonTabletMovingSequence.Append(m_ARTabletSprite.transform.DOLocalMoveX(AR_BUTTON_TABLET_CENTER_LOCAL_POSITION.x, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOLocalMoveY(AR_BUTTON_TABLET_CENTER_LOCAL_POSITION.y, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));

        // Tablet Sprite moving to right direction
        m_ARButtonTabletMovingSequence.Append(m_ARTabletSprite.transform.DOLocalMoveX(AR_BUTTON_TABLET_RIGHT_LOCAL_POSITION.x, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOLocalMoveY(AR_BUTTON_TABLET_RIGHT_LOCAL_POSITION.y, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));

        // Tablet Sprite back to center from right
        m_ARButtonTabletMovingSequence.Append(m_ARTabletSprite.transform.DOLocalMoveX(AR_BUTTON_TABLET_CENTER_LOCAL_POSITION.x, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOLocalMoveY(AR_BUTTON_TABLET_CENTER_LOCAL_POSITION.y, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));

        // Tablet Sprite back to left again
        m_ARButtonTabletMovingSequence.Append(m_ARTabletSprite.transform.DOLocalMoveX(AR_BUTTON_TABLET_LEFT_LOCAL_POSITION.x, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOLocalMoveY(AR_BUTTON_TABLET_LEFT_LOCAL_POSITION.y, AR_BUTTON_TABLET_MOVE_DURATION).SetEase(Ease.Linear));
        m_ARButtonTabletMovingSequence.AppendInterval(AR_BUTTON_TABLET_MOVE_WAIT_TIME);

        // Tablet Sprite disappearance
        m_ARButtonTabletMovingSequence.Append(DOTween.To(() => { return m_ARTabletSprite.Alpha; }, x => { m_ARTabletSprite.Alpha = x; }, 0.0f, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));
        m_ARButtonTabletMovingSequence.Join(m_ARTabletSprite.transform.DOScale(AR_BUTTON_TABLET_SPRITE_MAX_SCALE, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));

        // Mask disappearance
        m_ARButtonTabletMovingSequence.Join(m_WorldSpaceMaskAnchor.DOScale(AR_WORLD_SPACE_MASK_MAX_SCALE, AR_BUTTON_TABLET_MOVE_DURATION_PER_TWEENER));

        // Callback
        m_ARButtonTabletMovingSequence.OnComplete(OnARButtonIdleAnimationComplete);
    }

    private void StopARButtonIdleAnimAndTimer()
    {
        // Kills the sequence without its OnComplete, so no new timer is scheduled. It then resets
        // the pose and stops any pending timer.
        if (m_ARButtonTabletMovingSequence != null)
        {
            m_ARButtonTabletMovingSequence.Kill();
            m_ARButtonTabletMovingSequence = null;
        }

        ResetTabletSpriteAndWorldSpaceMask();
        m_ARButtonIdleAnimTimer.Stop();
    }
    #endregion

    private void SetInitializationDisplayStatus(bool activate)
    {
        // Any running spin is killed first, so repeated activate calls never stack two rotations.
        if (m_InitializationTween != null)
        {
            m_InitializationTween.Kill();
            m_InitializationTween = null;
        }

        if (activate == true)
        {
            m_InitializingSpriteTransform.gameObject.SetActive(true);
            // Rotates -360 degrees every 0.5 s, looping forever and adding to the rotation each
            // time, until the next status change kills it.
            m_InitializationTween = m_InitializingSpriteTransform.DOLocalRotate(Vector3.forward * -360.0f, 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetRelative(true).SetLoops(-1, LoopType.Incremental);
        }
        else
        {
            m_InitializingSpriteTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the ARCore UI.
    /// </summary>
    private void ShowARCoreUI()
    {
        // Null entries are skipped, so the list may contain gaps.
        for (int i = 0; i < m_ARCorePanels.Count; ++i)
        {
            UIPanel arCoreUIPanel = m_ARCorePanels[i];
            if (arCoreUIPanel != null)
            {
                arCoreUIPanel.Show();
            }
        }
    }

    /// <summary>
    /// Hides the ARCore UI.
    /// </summary>
    private void HideARCoreUI(bool immediate = false)
    {
        for (int i = 0; i < m_ARCorePanels.Count; ++i)
        {
            UIPanel arCoreUIPanel = m_ARCorePanels[i];
            if (arCoreUIPanel != null)
            {
                // immediate selects HideImmediate over the panel's normal animated Hide.
                if (immediate)
                {
                    arCoreUIPanel.HideImmediate();
                }
                else
                {
                    arCoreUIPanel.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Starts the ARCore UI animation.
    /// </summary>
    private void StartARCoreUI()
    {
        // The table UI is optional; when it is null, starting and stopping its animation do
        // nothing.
        if (m_ARCoreTableUI != null)
        {
            m_ARCoreTableUI.StartAnimation();
        }
    }

    /// <summary>
    /// Stops the ARCore UI animation.
    /// </summary>
    private void StopARCoreUI()
    {
        if (m_ARCoreTableUI != null)
        {
            m_ARCoreTableUI.StopAnimation();
        }
    }
}
