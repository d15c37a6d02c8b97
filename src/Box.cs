/*
 * Drives a store pack box through its presentation in a Unity scene. OpenBox loads the pack's toy
 * container and, except for mini packs, a builder preview and booklets. It then animates the lid,
 * toys, builder and booklets in with DOTween. CloseBox reverses those tweens, and their completion
 * callbacks destroy what OpenBox created and return the box to its main-menu pose. A successful
 * purchase instead moves the box to the centre and hands it to a BoxPayoff sequence. Tween handles
 * live in fields, and each is killed before a new one replaces it, so repeated open or close calls
 * don't stack animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia.Extensions;
using TelraTia.PackDefinitionModule;
using TelraTia.Settings.Configurations;
using TelraTia.IxteLio.MainMenu;
using DG.Tweening;
using UnityEngine;

public class Box : MonoBehaviour
{
    protected static readonly Vector3 TOP_END_OPEN_ANGLE = new Vector3(0, 0, -110);
    protected static readonly Vector3 TOP_END_CLOSE_ANGLE = new Vector3(0, 0, 110);
    protected const float LARGE_TOP_BOX_OPEN_Z = 0.9f;
    protected const float SMALL_TOP_BOX_OPEN_Z = 0.8f;
    protected static readonly Vector3 ROTATION_STORE_POSITION = new Vector3(-33, 0, 0);
    protected static readonly Vector3 ROTATION_STORE_PAYOFF = new Vector3(0, 1800f, 0);
    protected static readonly Vector3 GIFT_END_POSITION = new Vector3(0, 900f, 0);

    protected const float CLOSE_BOX_TIME = 1.0f;
    protected const float COLLECTION_ICON_APPEARING_TIME = 0.5f;
    protected const float COLLECTION_ICON_DEAPPEARING_TIME = 0.5f;

    protected const float SCALE_RATIO = (1 / 70f);

    // Hovering
    protected const float HOVER_MAX_POS_Y = 0.2f;
    protected const float HOVER_MIN_POS_Y = 0f;
    protected const float HOVER_TIME = 5f;
    protected const float STOP_HOVER_TIME = 0.25f;

    // Open Box
    protected const float OPEN_BOX_TIME = 1.5f;
    protected const float OPEN_BOX_DELAY = 0.5f;

    // Scale Up
    protected const float SCALE_UP_MIN_DELAY = 0f;
    protected const float SCALE_UP_MAX_DELAY = 0.25f;
    protected const float SCALE_UP_TIME = 0.25f;

    protected const float TOY_SCALE_UP_TIME = 0.5f;
    protected const float TOY_SCALE_UP_DELAY = 0.5f;
    protected const float TOY_SCALE_DOWN_TIME = 0.25f;
    protected const float TOY_SCALE_DOWN_DELAY = 0.5f;

    // Move to End
    protected const float MOVE_MIN_DELAY = 0f;
    protected const float MOVE_DELAY_INCREMENT = 0.1f;
    protected const float MOVE_MAX_DELAY = 0.1f;
    protected const float MOVE_TO_END_POS_TIME = 0.8f;

    // Collection icon punch
    protected const float PUNCH_COLLECTION_POWER = 1.5f;
    protected const float PUCH_COLLECTION_TIME = 0.5f;

    public const float MAIN_MENU_STORE_TRANSITION_TIME = 0.75f;
    protected const string BOX_PAYOFF_PREFAB_PATH = "prefabs/StoreBoxes/BoxPayoff";

    /// <summary>
    /// Listeners raised from tween completions: m_OnBoxOpen after the lid finishes opening,
    /// m_OnBoxClose after it finishes closing, m_OnPayoffDone when the payoff sequence reports
    /// done, and m_OnResetToMainMenuPosition when the box is back at its main-menu pose.
    /// </summary>
    public Action m_OnBoxOpen;
    public Action m_OnBoxClose;
    public Action m_OnPayoffDone;
    public Action m_OnResetToMainMenuPosition;

    [Header("Box Visual and Layer Related")]
    [SerializeField]
    protected Transform m_BoxAnchor = null;
    [SerializeField]
    protected Transform m_TopBoxAnchor = null;
    [SerializeField]
    protected ResourceAssetLoader.Loader m_ContainerAnchorLoader = null;
    [SerializeField]
    protected List<Renderer> m_BoxMeshRenderers = new List<Renderer>();
    [SerializeField]
    protected ParticleSystem m_ExplosionParticles = null;
    [SerializeField]
    protected Transform m_BoxContainer = null;
    [SerializeField]
    protected Transform m_BoxOnlyAnchor = null;
    [SerializeField]
    protected GameObject m_Trails = null;
    [SerializeField]
    protected Transform m_BuilderAnchor = null;
    [SerializeField]
    protected Transform m_BookletsAnchorsContainer = null;

    [SerializeField]
    protected Renderer m_Shadow = null;

    [Header("Animations")]
    [SerializeField]
    protected BoxAnimationHandler m_BoxAnimationHandler = null;

    /// <summary>
    /// Filled by OpenBox from the loaded container's ToyCollection and emptied in OnBoxClose; the
    /// scale tweens act on these entries.
    /// </summary>
    protected List<ToyStoreData> m_Trains = new List<ToyStoreData>();
    protected List<ToyStoreData> m_FreeToys = new List<ToyStoreData>();
    protected List<ToyStoreData> m_BaggedToys = new List<ToyStoreData>();
    protected List<ToyStoreData> m_OtherToys = new List<ToyStoreData>();
    protected List<ToyStoreData> m_BoughtToys = new List<ToyStoreData>();

    protected List<UIPanel> m_DestinationPanels = new List<UIPanel>();

    [SerializeField]
    List<Transform> m_BookletsContainer = new List<Transform>();

    List<Booklet> m_Booklets = new List<Booklet>();

    /// <summary>
    /// Holds whichever hover leg is running; HoverUp and HoverDown overwrite it each time they
    /// start the other leg.
    /// </summary>
    Tweener m_Hover;

    protected Camera m_Camera3d;

    ToysStoreContainer m_ToyContainer = null;

    Coroutine m_BuilderModeLoadingCoroutine = null;

    protected System.Action m_NextPayoffStep;
    protected bool m_IsPurchaseSuccessful;
    protected bool m_IsFromBuilderView = false;

    protected bool m_IsBoxFree;

    protected BuilderMode m_BuilderMode = null;

    /// <summary>
    /// Builder preview scale driven from 0 to 1 and back by m_TweenTo. The OutBack ease can carry
    /// it briefly above 1.
    /// </summary>
    float m_BuilderSclaleRatio = 0;

    Tweener m_TweenTo = null;

    /// <summary>
    /// One scale tween per train. It is rebuilt by ScaleUpTrains and ScaleDownTrains so that a grow
    /// and a shrink never run on the same toy at once.
    /// </summary>
    List<Tweener> m_ScaleTweeners = new List<Tweener>();

    Tweener m_MoveTweener = null;
    Tweener m_RotateTweener = null;

    protected BudgeInternetReachability.OnReacheabiltyChanged m_InternetReachabilityCallback;

    /// <summary>
    /// Builder mode that was current before OpenBox loaded the preview; it is restored after
    /// closing or after the payoff.
    /// </summary>
    BuilderMode m_CachedBuilderMode = null;

    protected BoxPayoff m_BoxPayoff;

    protected string m_PackId = null;

    Transform m_TableTransform = null;

    RoomEnvironmentHandler m_RoomEnvironmentHandler = null;

    public List<UIPanel> ToyDestinationPanels
    {
        set
        {
            m_DestinationPanels = value;
        }
    }

    public bool IsPurchaseSuccessful
    {
        get { return m_IsPurchaseSuccessful; }
    }

    public bool IsFromBuilderView
    {
        get { return m_IsFromBuilderView; }
        set { m_IsFromBuilderView = value; }
    }

    public Transform BoxAnchor
    {
        get { return m_BoxAnchor; }
    }

    public Transform BoxContainer
    {
        get { return m_BoxContainer; }
    }

    /// <summary>
    /// Lazily derived from the GameObject name with Unity's "(Clone)" suffix removed, then cached.
    /// For example, "PACK_A(Clone)" gives "PACK_A". m_PackId stays null until this getter has run
    /// once.
    /// </summary>
    public string PackID
    {
        get 
        {
            if (string.IsNullOrEmpty(m_PackId))
            {
                m_PackId = name.Replace("(Clone)", string.Empty);
            }
            return m_PackId;
        }
    }

    public List<ToyStoreData> Trains
    {
        get
        {
            return m_Trains;
        }
    }

    public Renderer BoxShadow
    {
        get { return m_Shadow; }
    }

    public Transform TableTransform
    {
        get { return m_TableTransform; }
        set { m_TableTransform = value; }
    }

    public RoomEnvironmentHandler RoomEnvironmentHandler
    {
        get { return m_RoomEnvironmentHandler; }
        set { m_RoomEnvironmentHandler = value; }
    }

    float m_InitialTopBoxLocalZ;

    Benchmark.BenchmarkQuality m_Quality;

    /// <summary>
    /// Initial state: trails hidden, not purchased, free-pack check made, and reachability changes
    /// hooked so that the check is repeated. The lid's starting Z is captured here because
    /// RotateTopClose moves the lid back to it. Quality falls back to LOW when no preference is
    /// saved.
    /// </summary>
    protected void Awake()
    {
        m_IsFromBuilderView = false;

        m_Trails.SetActive(false);

        m_IsPurchaseSuccessful = false;

        CheckToSetFree();

        m_InternetReachabilityCallback = OnInternetStatusChanged;
        BudgeInternetReachability.Instance.RegisterCallback(m_InternetReachabilityCallback);
        m_BoxAnimationHandler.InitializeBox(name.Contains("MINI"));
        m_InitialTopBoxLocalZ = m_TopBoxAnchor.transform.localPosition.z;
        int quality = UserPreferences.Load<int>("ANDROID_QUALITY", Benchmark.BenchmarkQuality.LOW);
        m_Quality = (Benchmark.BenchmarkQuality)quality;
    }

    /// <summary>
    /// Clears callbacks and kills every stored tweener so that no completion fires into a destroyed
    /// box. The reachability callback is unregistered only while that singleton still exists.
    /// </summary>
    protected void OnDestroy()
    {
        m_OnBoxOpen = null;
        m_OnBoxClose = null;
        m_OnPayoffDone = null;
        m_NextPayoffStep = null;
        m_OnResetToMainMenuPosition = null;
        if (m_FreeToys != null)
        {
            m_FreeToys.Clear();
            m_FreeToys = null;
        }
        if (m_BaggedToys != null)
        {
            m_BaggedToys.Clear();
            m_BaggedToys = null;
        }
        if (m_Hover != null)
        {
            m_Hover.Kill();
            m_Hover = null;
        }

        if (m_MoveTweener != null)
        {
            m_MoveTweener.Kill();
            m_MoveTweener = null;
        }

        if (m_RotateTweener != null)
        {
            m_RotateTweener.Kill();
            m_RotateTweener = null;
        }

        if (m_ScaleTweeners != null &&
            m_ScaleTweeners.Count > 0)
        {
            for (int index = 0; index < m_ScaleTweeners.Count; index++)
            {
                m_ScaleTweeners[index].Kill();
                m_ScaleTweeners[index] = null;
            }
            m_ScaleTweeners.Clear();
        }

        if (m_TweenTo != null)
        {
            m_TweenTo.Kill();
            m_TweenTo = null;
        }
        if (!BudgeInternetReachability.IsInstanceNull)
        {
            BudgeInternetReachability.Instance.UnRegisterCallback(m_InternetReachabilityCallback);
        }
    }


    public void SetCamera(Camera camera3d)
    {
        m_Camera3d = camera3d;
    }

    /// <summary>
    /// Only mini packs react: their pending move tween is killed.
    /// </summary>
    public void MoveToStore()
    {
        if(name.Contains("MINI_PACK"))
        {
            if (m_MoveTweener != null)
            {
                m_MoveTweener.Kill();
            }
        }
    }
    
    /// <summary>
    /// Must run before CloseBox, because the close completion destroys m_ToyContainer, which is
    /// assigned here. Toys start at zero scale so that ScaleUpTrains grows them from nothing.
    /// </summary>
    public void OpenBox()
    {
        m_CachedBuilderMode = ToolProvider.GetCurrentBuilderMode();
        
        m_ToyContainer = m_ContainerAnchorLoader.LoadAndAssignAssetAsChildren(PackID + "_TOYS", m_ContainerAnchorLoader.transform, true, true).GetComponent<ToysStoreContainer>();

        m_Trains.Clear();
        m_Trains.AddRange(m_ToyContainer.ToyCollection);

        for (int index = 0; index < m_Trains.Count; index++)
        {
            m_Trains[index].transform.localScale = Vector3.zero;
        }

        RotateTopOpen();
        ScaleUpTrains();
        PlayOpenVFX();

        // Mini packs get no builder preview or booklets. Other packs start the booklet holder at
        // height 1.87 and uniform scale 0.75, and OnBoxOpen later animates it to height 1.2, X 0.5
        // and scale 1.
        if(!name.Contains("MINI_PACK"))
        {
            GenerateBuildMode();
            CreateBooklets();
            m_BookletsAnchorsContainer.localPosition = new Vector3(0,1.87f,0);
            m_BookletsAnchorsContainer.localScale = new Vector3(MAIN_MENU_STORE_TRANSITION_TIME,MAIN_MENU_STORE_TRANSITION_TIME,MAIN_MENU_STORE_TRANSITION_TIME);
        }
        UpdateBookletText();
        AudioManager.Instance.PlaySFX("TRSB_Store_BoxPreview");
    }

    /// <summary>
    /// Clears any builder left by a run whose handle is still stored before a new one starts. The
    /// coroutine does all its work before its single yield, so that work happens inside
    /// StartCoroutine. Its own clearing of the handle therefore runs before this method stores the
    /// returned handle.
    /// </summary>
    public void GenerateBuildMode()
    {
        if(m_BuilderModeLoadingCoroutine != null)
        {
            if(m_BuilderMode != null)
            {
                Destroy(m_BuilderMode.gameObject);
            }
            StopCoroutine(m_BuilderModeLoadingCoroutine);
            m_BuilderModeLoadingCoroutine = null;
        }
        m_BuilderModeLoadingCoroutine = StartCoroutine(GenerateBuilderModeCoroutine());
    }

    public IEnumerator GenerateBuilderModeCoroutine()
    {
        if (m_BuilderMode != null)
        {
            Destroy(m_BuilderMode.gameObject);
        }
        m_BuilderMode = BuilderMode.GetEmptyBuilderMode();
        // The builder asset key is the pack name plus "_BUILDER_STORE", for example
        // "PACK_A_BUILDER_STORE".
        m_BuilderMode.Initialize(this.name.Replace("(Clone)", string.Empty) + "_BUILDER_STORE", true, true);
        m_BuilderMode.LoadGrid(false, false);
        m_BuilderMode.transform.parent = m_BuilderAnchor;
        m_BuilderMode.transform.Reset();

        // Grid and gear spawner are hidden so that the builder is only a display model. It starts
        // at scale 0 and grows through ScaleUpBuilder.
        m_BuilderMode.GridHandler.gameObject.SetActive(false);
        m_BuilderMode.GearSpawner.gameObject.SetActive(false);

        m_BuilderMode.UpdateScale(0);
        ScaleUpBuilder();
        m_BuilderModeLoadingCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Touch handling is switched off here and is not switched back on in this class. The trains
    /// and the builder shrink after a 0.5 s delay, and the builder's completion destroys it and the
    /// booklets. On non-LOW quality the booklets return to the pose set by OpenBox.
    /// </summary>
    public void CloseBox()
    {
        TouchManager.Instance.IsHandlingTouches = false;
        StopHovering();
        RotateTopClose();
        ScaleDownTrains();
        ScaleDownBuilder();
        if (m_Quality != Benchmark.BenchmarkQuality.LOW)
        {
            if (m_BookletsAnchorsContainer != null)
            {
                m_BookletsAnchorsContainer.DOComplete();
                m_BookletsAnchorsContainer.DOLocalMoveY(1.87f, 0.3f).SetEase(Ease.Linear);
                m_BookletsAnchorsContainer.DOLocalMoveX(0, 1f).SetEase(Ease.OutQuad);
                m_BookletsAnchorsContainer.DOScale(Vector3.one * MAIN_MENU_STORE_TRANSITION_TIME, 0.3f).SetEase(Ease.Linear);
            }
        }

        if (m_CachedBuilderMode != null)
        {
            ToolProvider.SetCurrentBuilderMode(m_CachedBuilderMode);
        }
    }

    /// <summary>
    /// Runs when the builder shrink completes and destroys the builder preview and every booklet.
    /// CreateBooklets rebuilds the booklets on the next open.
    /// </summary>
    private void OnBuilderScaleDownDone()
    {
        if (m_BuilderMode != null)
        {
            Destroy(m_BuilderMode.gameObject);
        }

        for (int index = 0; index < m_Booklets.Count; index++)
        {
            Destroy(m_Booklets[index].gameObject);
        }

        m_Booklets.Clear();
    }

    /// <summary>
    /// Eases back to local origin and zero rotation over 0.75 s, then raises
    /// m_OnResetToMainMenuPosition. It does nothing once a purchase has succeeded, because the
    /// payoff sequence owns the box from then on.
    /// </summary>
    public void RotateToMainMenu()
    {
        if (m_IsPurchaseSuccessful)
        {
            return;
        }

        transform.DOLocalMove(Vector3.zero, MAIN_MENU_STORE_TRANSITION_TIME);
        transform.DOLocalRotate(Vector3.zero, MAIN_MENU_STORE_TRANSITION_TIME, RotateMode.Fast).OnComplete(OnResetToMainMenuPosition);
    }

    /// <summary>
    /// Stores m_PackId, which is set only after PackID has been read, as OpenBox does, and then
    /// starts the payoff staging.
    /// </summary>
    public void OnPurchaseSuccessful()
    {
        m_IsPurchaseSuccessful = true;
        SaveManager.Instance.Save("NewItemsInCollection", m_PackId);
        PrepareBoxToPayoffSequence();
    }

    public void ChangeBoxMeshLayer(int layer)
    {
        for(int index = 0; index < m_BoxMeshRenderers.Count; index++)
        {
            if(m_BoxMeshRenderers[index] != null)
            {
                m_BoxMeshRenderers[index].gameObject.layer = layer;
            }
        }
    }

    public void OnSelect()
    {
        m_BoxAnimationHandler.OnSelect();
    }

    public void OnDeselect()
    {
        m_BoxAnimationHandler.OnDeselect();
    }

    public void PlayShelfAnimation()
    {
        m_BoxAnimationHandler.PlayShelfAnimation();
    }

    public void StopShelfAnimation(bool resetToInitialState)
    {
        m_BoxAnimationHandler.StopShelfAnimation(resetToInitialState);
    }

    /// <summary>
    /// LocalAxisAdd makes the rotation relative: opening adds -110 degrees on Z and RotateTopClose
    /// adds +110, so a completed open followed by a completed close returns the lid to its start.
    /// The rotation waits 0.5 s while the Z slide starts at once.
    /// </summary>
    protected void RotateTopOpen()
    {
        if (m_RotateTweener != null)
        {
            m_RotateTweener.Kill();
        }
        m_RotateTweener = m_TopBoxAnchor.DOLocalRotate(TOP_END_OPEN_ANGLE, OPEN_BOX_TIME, RotateMode.LocalAxisAdd)
            .OnComplete(OnBoxOpen).SetDelay(OPEN_BOX_DELAY);

        // Mini packs slide the lid to Z 0.8, other packs to Z 0.9.
        float topZ = name.Contains("MINI_PACK") ? SMALL_TOP_BOX_OPEN_Z : LARGE_TOP_BOX_OPEN_Z;
        m_TopBoxAnchor.DOLocalMoveZ(topZ, OPEN_BOX_TIME);
    }

    protected void ScaleUpTrains()
    {
        for (int index = 0; index < m_ScaleTweeners.Count; index++)
        {
            m_ScaleTweeners[index].Kill();
            m_ScaleTweeners[index] = null;
        }
        m_ScaleTweeners.Clear();


        for (int index = 0; index < Trains.Count; index++)
        {
            // Each toy grows from its current scale to 1 over 0.5 s after a 0.5 s delay,
            // overshooting slightly with OutBack.
            var tweener = Trains[index].transform.DOScale(Vector3.one, TOY_SCALE_UP_TIME).SetEase(Ease.OutBack).SetDelay(TOY_SCALE_UP_DELAY);
            m_ScaleTweeners.AddIfNewAndValid(tweener);
        }
    }

    protected void ForceScaleUpTrains()
    {
        for (int index = 0; index < Trains.Count; index++)
        {
            Trains[index].transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Particles are skipped on LOW quality.
    /// </summary>
    protected void PlayOpenVFX()
    {
        if (m_Quality != Benchmark.BenchmarkQuality.LOW)
        {
            m_ExplosionParticles.Play();
        }
    }

    protected void ScaleDownTrains()
    {
        for (int index = 0; index < m_ScaleTweeners.Count; index++)
        {
            m_ScaleTweeners[index].Kill();
            m_ScaleTweeners[index] = null;
        }
        m_ScaleTweeners.Clear();

        for (int index = 0; index < Trains.Count; index++)
        {
            // Each toy shrinks linearly to 0 over 0.25 s after a 0.5 s delay, so the whole shrink
            // ends 0.75 s after closing starts.
            var tweener = Trains[index].transform.DOScale(Vector3.zero, TOY_SCALE_DOWN_TIME).SetEase(Ease.Linear).SetDelay(TOY_SCALE_DOWN_DELAY);
            m_ScaleTweeners.AddIfNewAndValid(tweener);
        }
    }

    protected void RotateTopClose()
    {
        if (m_RotateTweener != null)
        {
            m_RotateTweener.Kill();
        }
        // The rotation takes 1 s while the Z slide back takes 1.5 s, so OnBoxClose can fire before
        // the lid has fully slid home.
        m_RotateTweener = m_TopBoxAnchor.DOLocalRotate(TOP_END_CLOSE_ANGLE, CLOSE_BOX_TIME, RotateMode.LocalAxisAdd)
            .OnComplete(OnBoxClose);
        m_TopBoxAnchor.DOLocalMoveZ(m_InitialTopBoxLocalZ, OPEN_BOX_TIME);
    }

    /// <summary>
    /// Runs when the open rotation completes, about 2 s after OpenBox. On LOW quality the booklets
    /// stay in their closed pose and the box does not hover.
    /// </summary>
    protected void OnBoxOpen()
    {
        if (m_Quality != Benchmark.BenchmarkQuality.LOW)
        {
            if (m_BookletsAnchorsContainer != null)
            {
                m_BookletsAnchorsContainer.DOLocalMoveY(1.2f, 1f).SetEase(Ease.OutBack);
                m_BookletsAnchorsContainer.DOLocalMoveX(0.5f, 1f).SetEase(Ease.OutQuad);
                m_BookletsAnchorsContainer.DOScale(Vector3.one, 1f).SetEase(Ease.OutBack);
            }
            StartHovering();            
        }

        if (m_OnBoxOpen != null)
        {
            m_OnBoxOpen();
        }
    }

    protected void UpdateBookletTitleSize()
    {
        for (int index = 0; index < m_Booklets.Count; index++)
        {
            m_Booklets[index].ForceTextUpdate();
        }
    }

    /// <summary>
    /// Returns the box toward the main menu and destroys the toy container created in OpenBox.
    /// Trains is cleared first so that no list entry refers to destroyed toys.
    /// </summary>
    protected void OnBoxClose()
    {
        RotateToMainMenu();

        Trains.Clear();

        Destroy(m_ToyContainer.gameObject);
        if (m_OnBoxClose != null)
        {
            m_OnBoxClose();
        }

    }

    protected void OnResetToMainMenuPosition()
    {
        if (m_OnResetToMainMenuPosition != null)
        {
            m_OnResetToMainMenuPosition();
        }
    }

    protected void StartHovering()
    {
        HoverUp();
    }

    /// <summary>
    /// Hovering is an endless ping-pong. Each 5 s leg's completion starts the opposite leg, between
    /// heights 0 and 0.2.
    /// </summary>
    protected void HoverUp()
    {
        m_Hover = m_BoxContainer.DOLocalMoveY(HOVER_MAX_POS_Y, HOVER_TIME).OnComplete(HoverDown).SetEase(Ease.InOutQuad);
    }

    protected void HoverDown()
    {
        m_Hover = m_BoxContainer.DOLocalMoveY(HOVER_MIN_POS_Y, HOVER_TIME).OnComplete(HoverUp).SetEase(Ease.InOutQuad);
    }

    /// <summary>
    /// Kill(false) stops the current leg without jumping to its end. The box then eases back to
    /// height 0 over 0.25 s, which also breaks the ping-pong chain.
    /// </summary>
    protected void StopHovering()
    {
        if (m_Hover != null)
        {
            m_Hover.Kill(false);
        }

        m_BoxContainer.DOLocalMoveY(HOVER_MIN_POS_Y, STOP_HOVER_TIME);
    }

    /// <summary>
    /// Runs once per box instance, because the payoff exists afterward. The payoff prefab is placed
    /// at the world origin with zero rotation and unit lossy scale, then parented under the current
    /// view. Its done event is wired before the box starts moving.
    /// </summary>
    protected void PrepareBoxToPayoffSequence()
    {
        if (m_BoxPayoff == null)
        {
            m_BoxPayoff = UnityEngine.Object.Instantiate(Resources.Load<BoxPayoff>(BOX_PAYOFF_PREFAB_PATH));
            m_BoxPayoff.transform.position = new Vector3(0, 0, 0);
            m_BoxPayoff.transform.eulerAngles = Vector3.zero;
            m_BoxPayoff.transform.SetLossyScale(Vector3.one);
            m_BoxPayoff.transform.parent = FlowManager.Instance.CurrentView.transform;
            m_BoxPayoff.Init(this);
            m_BoxPayoff.m_OnBoxPayoffDone += OnBoxPayoffDone;
            MoveBoxToCenter();
        }
    }

    protected void MoveBoxToCenter()
    {
        if (m_BoxPayoff != null)
        {
            m_BoxPayoff.ShowSemiDarkenBackground();
            // Over 1.5 s the box moves to (0, 0, 655.8), tilts 55 degrees on X and grows to 1.5
            // scale. StartBoxPayoff runs only when the move finishes.
            transform.DOMove(new Vector3(0, 0, 655.8f), 1.5f).SetEase(Ease.InOutQuad).OnComplete(StartBoxPayoff);
            transform.DORotate(new Vector3(55, 0, 0), 1.5f).SetEase(Ease.InOutQuad);
            transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 1.5f).SetEase(Ease.InOutQuad);
            AudioManager.Instance.PlaySFX("TRSB_PS_BoxCenter");
        }
    }

    protected void StartBoxPayoff()
    {
        MoveBookletsOut();
        m_BoxPayoff.StartPayoffSequence();
    }

    protected void MoveBookletsOut()
    {
        if (m_BookletsAnchorsContainer != null)
        {
            // Slides the booklets off to the left, to X -5, before the payoff plays.
            m_BookletsAnchorsContainer.DOLocalMoveX(-5, 1f).SetEase(Ease.InQuad);
        }
    }

    /// <summary>
    /// Unsubscribes first so that a repeated done event from the same payoff doesn't run this
    /// twice. It then restores the builder mode cached in OpenBox.
    /// </summary>
    protected void OnBoxPayoffDone()
    {
        m_BoxPayoff.m_OnBoxPayoffDone -= OnBoxPayoffDone;
        if (m_CachedBuilderMode != null)
        {
            ToolProvider.SetCurrentBuilderMode(m_CachedBuilderMode);
        }

        if (m_OnPayoffDone != null)
        {
            m_OnPayoffDone();
        }
    }

    /// <summary>
    /// Creates one booklet per slot in m_BookletsContainer and destroys any booklets left from a
    /// previous open. Slot index 0 becomes booklet level 1.
    /// </summary>
    protected void CreateBooklets()
    {
        for (int index = 0; index < m_Booklets.Count; index++)
        {
            Destroy(m_Booklets[index].gameObject);
        }
        m_Booklets.Clear();
        for (int level = 0; level < m_BookletsContainer.Count; level++)
        {
            m_Booklets.AddIfNewAndValid(CreateBooklet(level));
        }
    }

    protected Booklet CreateBooklet(int level)
    {
        Booklet booklet = null;
        string bookletName = "Prefabs/Booklet/Booklets/BaseBooklet";
        if (!string.IsNullOrEmpty(bookletName))
        {
            booklet = UnityEngine.Object.Instantiate(Resources.Load<Booklet>(bookletName));
            booklet.InitBooklet(PackID, level + 1);
            // worldPositionStays is false and the transform is reset afterward, so each booklet
            // sits exactly at its slot's origin.
            booklet.transform.SetParent(m_BookletsContainer[level], false);
            booklet.transform.Reset();
        }
        return booklet;
    }

    /// <summary>
    /// Leaves m_IsBoxFree false when the internet is unreachable or store product data isn't ready.
    /// Otherwise it tells the main menu which pack is free, but only for a seasonal pack that
    /// PackDefinition marks free. PackID is read before m_PackId in the condition, so the cached id
    /// is filled by then.
    /// </summary>
    protected void CheckToSetFree()
    {
        if (!BudgeInternetReachability.Instance.IsInternetReachable)
        {
            m_IsBoxFree = false;
            return;
        }
       
        if(!InAppStore.Instance.IsProductInformationReady)
        {
            m_IsBoxFree = false;
            return;
        }

        if (MainMenuPromotions.IsSeasonalPack(PackID) && PackDefinition.Instance.IsPackFree(m_PackId))
        {
            MainMenuUIController mainMenuUIController = ToolProvider.GetMainMenuUIController();
            if (mainMenuUIController != null)
            {
                mainMenuUIController.FreePack = PackID;
            }
        }

    }

    /// <summary>
    /// Repeats the free-pack check whenever reachability changes, as registered in Awake.
    /// </summary>
    protected virtual void OnInternetStatusChanged(bool isReachable)
    {
        CheckToSetFree();
    }

    /// <summary>
    /// Tweens a plain float rather than a transform, because the builder is scaled through
    /// UpdateScale. ScaleUpAll pushes each intermediate value into it. Opening and closing share
    /// m_TweenTo, so a close cancels a pending grow and shrinks from wherever the ratio stands, for
    /// example from 0.6 to 0 over 0.25 s.
    /// </summary>
    void ScaleUpBuilder()
    {
        if (m_TweenTo != null)
        {
            m_TweenTo.Kill();
        }
        m_TweenTo = DOTween.To(() => m_BuilderSclaleRatio, x => m_BuilderSclaleRatio = x, 1, TOY_SCALE_UP_TIME)
            .SetEase(Ease.OutBack).OnUpdate(ScaleUpAll).SetDelay(TOY_SCALE_UP_DELAY);
    }

    void ScaleDownBuilder()
    {
        if (m_TweenTo != null)
        {
            m_TweenTo.Kill();
        }
        // On completion the builder and booklets are destroyed, which ties their teardown to the
        // end of the shrink.
        m_TweenTo = DOTween.To(() => m_BuilderSclaleRatio, x => m_BuilderSclaleRatio = x, 0, TOY_SCALE_DOWN_TIME)
            .SetEase(Ease.Linear).OnUpdate(ScaleUpAll).SetDelay(TOY_SCALE_DOWN_DELAY).OnComplete(OnBuilderScaleDownDone);

    }

    private void ScaleUpAll()
    {
        if (m_BuilderMode != null)
        {
            m_BuilderMode.UpdateScale(m_BuilderSclaleRatio);
        }
    }

    /// <summary>
    /// Each booklet is detached while its text updates, then reattached to its recorded parent. The
    /// parents list is indexed in step with m_Booklets. SetParent with one argument keeps world
    /// pose both ways, so the booklets end where they started.
    /// </summary>
    private void UpdateBookletText()
    {
        List<Transform> parents = new List<Transform>();
        for (int index = 0; index < m_Booklets.Count; index++)
        {
            parents.Add(m_Booklets[index].transform.parent);
            m_Booklets[index].transform.SetParent(null);
        }

        UpdateBookletTitleSize();

        for (int index = 0; index < m_Booklets.Count; index++)
        {
            m_Booklets[index].transform.SetParent(parents[index]);
        }
    }
}
