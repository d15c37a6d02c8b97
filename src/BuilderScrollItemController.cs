using TelraTia.Extensions;
using TelraTia.Voiceovers;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implementation of Draggable Scroll Item Controller for Builder
/// <seealso cref="DraggableScrollItemController"/>
/// </summary>
public class BuilderScrollItemController : DraggableScrollItemController {
    /// <summary>
    /// Keeps the sprite colour but drops it to 20% opacity, marking blueprint pieces that are no
    /// longer needed.
    /// </summary>
    protected static readonly Color BLUE_PRINT_ITEM_UNAVAILABLE = new Color(1f, 1f, 1f, 0.2f);

    private const string LOCKED_ICON_SPRITE_NAME = "Lock";
    private const string LOCKED_SKIN_SPRITE_NAME = "SkinLocked";
    /// <summary>
    /// Seconds between periodic drag hints; also the first delay after StartHintTimer.
    /// </summary>
    protected const float INITIAL_HINT = 10.0f;

    // Time waited for swipe hint after last scroll action
    private const float SCROLL_DRAG_HINT_TIME = 60.0f;

    // Terrain tray clipping limits per number of containers

    // Iphone
    private static readonly Dictionary<int, Vector2> WEATHER_TRAY_LIMITS_PER_CONTAINERS_IPHONE = new Dictionary<int, Vector2> {
        { 2, new Vector2(-150.0f, 150.0f) },
        { 3, new Vector2(-225.0f, 225.0f) },
        { 4, new Vector2(-300.0f, 300.0f) },
        { 5, new Vector2(-350.0f, 350.0f) },
        { 6, new Vector2(-475.0f, 475.0f) },
        { 7, new Vector2(-525.0f, 525.0f) },
        { 8, new Vector2(-600.0f, 600.0f) },
    };

    // Ipad
    private static readonly Dictionary<int, Vector2> WEATHER_TRAY_LIMITS_PER_CONTAINERS_IPAD = new Dictionary<int, Vector2> {
        { 2, new Vector2(-150.0f, 150.0f) },
        { 3, new Vector2(-225.0f, 225.0f) },
        { 4, new Vector2(-300.0f, 300.0f) },
        { 5, new Vector2(-350.0f, 350.0f) },
        { 6, new Vector2(-475.0f, 475.0f) }, // no seventh container for tray
    };

    // This is used to set distance for train tray, TRACK_TRAY, STUNT_TRAY, and TOY_TRAY
    private const float ENGINE_TRAY_PADDING = 75.0f;
    /// <summary>
    /// UpdatePaddingDistance uses ENGINE_TRAY_PADDING only for TRAIN; every other tray, TERRAIN
    /// included, gets this value.
    /// </summary>
    private const float OTHER_TRAY_PADDING = 45.0f;

    //Assets
    protected DragHint m_Hint;
    protected TerrainPainterDragHint m_PainterHint = null;

    [SerializeField]
    protected ResourceAssetLoader.AutoLoader m_HintLoader = null;

    [SerializeField]
    protected ResourceAssetLoader.AutoLoader m_TerrainPainterHintLoader = null;

    // Background renderer for TERRAIN tray
    [SerializeField]
    protected MeshRenderer m_PainterModeTrayBackground;

    //Hint
    protected Timer m_HintTimer = new Timer(INITIAL_HINT);

    //========================= DO NOT COMMENT OUT, Builder uses this instead of regular ScrollDataItem and DataItemPrefab for Scroll Data class. =========================
    //======================= WILL BE USED FOR BUILDER ONLY =======================
    [Header("Scroll Data Item to Spawn"), SerializeField]
    private BuilderScrollDataItem m_DataItemPrefab = null;

    [SerializeField]
    private ResourceAssetLoader.Loader m_AppearingParticlesSystemLoader = null;

    private List<string> m_AppearingItem = new List<string>();
    private List<ParticleSystem> m_AppearingParticles = new List<ParticleSystem>();
    /// <summary>
    /// Round-robin index into m_AppearingParticles; it wraps to 0 at the pool size.
    /// </summary>
    private int m_NbParticleStarted;

    /// <summary>
    /// True only while a ReturnToTray pass runs, so UpdateReturnToTray does not start a second one.
    /// </summary>
    private bool m_IsAppearing;
    /// <summary>
    /// Set when a return was requested while inactive; OnEnable consumes it.
    /// </summary>
    private bool m_NeedAppearing;

    // Whether Init got called
    private bool m_IsInit;
    /// <summary>
    /// A typed cache of m_ItemContainers holding only BuilderDraggableItemContainer entries. Its
    /// indices can differ from m_ItemContainers when some containers lack that component.
    /// </summary>
    private List<BuilderDraggableItemContainer> m_BuilderItemContainers = new List<BuilderDraggableItemContainer>();

    /// <summary>
    /// Timer for enabling scroll swipe hint
    /// Restarts whenever scrolling occurs
    /// </summary>
    private Timer m_TrayScrollHintTimer = new Timer(0f);

    /// <summary>
    /// Action that is called when showcase animation is done
    /// </summary>
    private Action m_OnScrollerItemShowcaseAnimationDone;

    /// <summary>
    /// Set when a new tray is instantiated and update of ui layout is needed
    /// </summary>
    private bool m_ShouldUpdateItemSize;

    //Determine when to show hint for scrolling
    public bool HintIsPlaying { get { return (m_Hint != null && m_Hint.IsPlaying); } }
    public bool HintIsDragStarted { get { return (m_Hint != null && m_Hint.IsDragStarted); } }

    public GridObject HintGridObject {
        get {
            if (m_Hint != null) {
                return m_Hint.HintGridObject;
            }

            return null;
        }
    }

    public BuilderDraggableItemContainer HintItemContainer {
        get {
            if (m_Hint != null) {
                return m_Hint.HintItemContainer;
            }

            return null;
        }
    }

    //Non generic Tray type specific vars
    [SerializeField]
    protected RepositionToResizeCam m_LeftLimitRepositionToCam;

    [SerializeField]
    protected RepositionToResizeCam m_RightLimitRepositionToCam;

    protected Vector3 m_InitialLeftLimitLocalPosition;
    protected Vector3 m_InitialRightLimitLocalPosition;

    /// <summary>
    /// TERRAIN has no entry, so ShakeHintItemIds is null on that tray.
    /// </summary>
    private Dictionary<GameEnums.eGridObjectType, List<string>> m_ShakeHintItemPerTrayType = new Dictionary<GameEnums.eGridObjectType, List<string>> {
        { GameEnums.eGridObjectType.TRAIN, new List<string>() },
        { GameEnums.eGridObjectType.TRACK, new List<string>() },
        { GameEnums.eGridObjectType.STUNT, new List<string>() },
        { GameEnums.eGridObjectType.TOY, new List<string>() },
    };

#region Properties

    public Dictionary<GameEnums.eGridObjectType, List<string>> ShakeHintItemPerTrayType { get { return m_ShakeHintItemPerTrayType; } }

    public List<string> ShakeHintItemIds {
        get {
            GameEnums.eGridObjectType trayId = ToolProvider.GetGameUIController().CurrentTrayID;
            // Evaluated on every access against the current tray; callers must handle null.
            if (m_ShakeHintItemPerTrayType.ContainsKey(trayId) && m_ShakeHintItemPerTrayType[trayId] != null)
                return m_ShakeHintItemPerTrayType[trayId];
            else
                return null;
        }
    }

#endregion
#region Unity Functions

    protected override void Awake() {
        base.Awake();

        //Sets the auto loader if it wasn't set in the editor
        if (m_HintLoader == null) {
            m_HintLoader = GetComponentInChildren<ResourceAssetLoader.AutoLoader>();
        }

        //Listen for autoloader events
        if (m_HintLoader != null) {
            // AUTO_LOAD_COMPLETE in OnNotify is the only place m_Hint and m_PainterHint are
            // assigned, so both stay null until loading completes.
            m_HintLoader.RegisterObserver(this);
        }

        if (m_TerrainPainterHintLoader != null) {
            m_TerrainPainterHintLoader.RegisterObserver(this);
        }

        m_HintTimer.IsHandlingPauseManager = true;
        // PlayHint restarts this timer itself, which makes the drag hint repeat every INITIAL_HINT
        // seconds.
        m_HintTimer.m_OnDone = PlayHint;

        // A pool of three return-to-tray particle systems used round-robin, so up to three returns
        // can overlap. m_AppearingParticlesSystemLoader must be assigned.
        for (int i = 0; i < 3; i++) {
            m_AppearingParticles.Add(m_AppearingParticlesSystemLoader.LoadAndAssignAssetAsChildren("TrainAppearing", m_AppearingParticlesSystemLoader.transform).GetComponent<ParticleSystem>());
        }

        // The clipping positions are saved after both refreshes. UpdateScrollerLimits restores
        // these saved positions before applying per-tray limits.
        m_LeftLimitRepositionToCam.Refresh(true);
        m_RightLimitRepositionToCam.Refresh(true);
        m_InitialLeftLimitLocalPosition = m_BeginClippingPoint.transform.localPosition;
        m_InitialRightLimitLocalPosition = m_EndClippingPoint.transform.localPosition;
    }

    protected virtual void OnEnable() {
        if (m_NeedAppearing) {
            m_NeedAppearing = false;
            ReturnToTray();
        }

        // Stopping first makes every enable restart the full 60 s wait before the swipe hint.
        m_TrayScrollHintTimer.Stop();
        m_TrayScrollHintTimer.IsHandlingPauseManager = true;
        m_TrayScrollHintTimer.m_OnDone = OnTrayScrollHintTimerDone;
        m_TrayScrollHintTimer.Start(SCROLL_DRAG_HINT_TIME);
    }

    protected override void OnDestroy() {
        // Reparents particles back under this object before teardown, since they may still sit
        // under item displays.
        ResetParticlesParents();

        if (ToolProvider.GetCurrentBuilderMode() != null) {
            UnregisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
        }

        if (m_HintLoader != null) {
            m_HintLoader.UnregisterObserver(this);
        }

        if (m_TerrainPainterHintLoader != null) {
            m_TerrainPainterHintLoader.UnregisterObserver(this);
        }

        m_TrayScrollHintTimer.Stop();
        // The callback is cleared so a later timer tick cannot call into a destroyed controller.
        m_TrayScrollHintTimer.m_OnDone = null;

        if (m_AppearingParticles != null) {
            m_AppearingParticles.Clear();
            m_AppearingParticles = null;
        }

        if (m_BuilderItemContainers != null) {
            m_BuilderItemContainers.Clear();
            m_BuilderItemContainers = null;
        }

        m_OnScrollerItemShowcaseAnimationDone = null;

        base.OnDestroy();
    }

    protected override void Update() {
        base.Update();

        // Timers do not advance while paused.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused) {
            return;
        }

        // Scroll controller update happens in handle AR mode
        if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.AR_MODE) {
            return;
        }

        // Timers
        m_HintTimer.Update();
        m_TrayScrollHintTimer.Update();

        // When a new tray has been instantiated, update selection states and vfx
        if (m_ShouldUpdateItemSize && ToolProvider.GetGameUIController() != null && !ToolProvider.GetGameUIController().TrayController.IsHidden) {
            UpdateTerrainItemVisuals();
            UpdateTerrainForPaiting();
        } else {
            ToolProvider.GridPainter.StopPainting();
        }
    }

    protected override void Initialize(bool force = false) {
        // The base initialises once unless forced. The scroll behaviour's pause flag is set after
        // the base has created it.
        if (!m_IsInitialized || force) {
            base.Initialize(force);

            //Determine wether to handle pause manager
            if (m_ScrollBehaviour != null) {
                m_ScrollBehaviour.IsHandlingPauseManager = true;
            }
        }
    }
#endregion

#region Public Functions

    /// <summary>
    /// Returns the availability of an itemId within the tray
    /// </summary>
    /// <param name="itemId">Id of the tray item</param>
    /// <returns></returns>
    public bool GetTrayItemAvailability(string itemId) {
        List<ScrollDataItem> trayDataItems = m_ScrollData.m_ComponentList;

        for (int i = 0; i < trayDataItems.Count; i++) {
            if (trayDataItems[i] != null && trayDataItems[i].ItemId == itemId) {
                return ((trayDataItems[i] as BuilderScrollDataItem).IsItemAvailable);
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the availability of an itemId within the tray
    /// </summary>
    /// <param name="itemId">Id of the tray item</param>
    /// <param name="isAvailable">Availability of the item</param>
    /// <returns></returns>
    public void SetTrayItemAvailability(string itemId, bool isAvailable) {
        List<ScrollDataItem> trayDataItems = m_ScrollData.m_ComponentList;

        for (int i = 0; i < trayDataItems.Count; i++) {
            if (trayDataItems[i] != null && trayDataItems[i].ItemId == itemId) {
                (trayDataItems[i] as BuilderScrollDataItem).SetItemAvailability(isAvailable);
            }
        }

        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            if (m_BuilderItemContainers[i] != null && m_BuilderItemContainers[i].ScrollDataItem != null && (m_BuilderItemContainers[i].ScrollDataItem as BuilderScrollDataItem).ItemId == itemId) {
                m_BuilderItemContainers[i].SetItemAvailability(isAvailable);
            }
        }
    }

    //Return true if there are units available for placement for a given tile
    public bool UpdateTrayForBlueprintMode() {
        // Stays true unless some data item is still unplaced in the blueprint. It also stays true
        // on the TRAIN tray and outside blueprint mode.
        bool currentIconAvailable = true;

        if (ToolProvider.GetGameUIController().TrayController.CurrentTrayID != GameEnums.eGridObjectType.TRAIN) {
            List<string> remainingItemsOnBlueprint = null;

            if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().IsBlueprint) {
                //Determine missing pieces in blueprint
                remainingItemsOnBlueprint = SingletonComponent<BlueprintController>.Instance.GetRemainingUnplacedObjects();

                List<ScrollDataItem> allDataItems = m_ScrollData.m_ComponentList;
                for (int i = 0; i < allDataItems.Count; i++) {
                    if (allDataItems[i] != null) {
                        // Items absent from the remaining list are faded to 20% alpha, made
                        // undraggable and disabled. Nothing here re-enables them; only
                        // repopulating the tray recreates them.
                        if (!remainingItemsOnBlueprint.Contains(allDataItems[i].ItemId)) {
                            (allDataItems[i] as BuilderScrollDataItem).IconSprite.color = BLUE_PRINT_ITEM_UNAVAILABLE;
                            (allDataItems[i] as BuilderScrollDataItem).m_IsDraggable = false;
                            (allDataItems[i] as BuilderScrollDataItem).IsDisabled = true;
                        } else {
                            currentIconAvailable = false;
                        }
                    }
                }

                // The container visuals are tinted separately because the data item's icon and the
                // container's sprites are distinct renderers.
                for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
                    if (m_BuilderItemContainers[i] != null) {
                        if (!remainingItemsOnBlueprint.Contains(m_BuilderItemContainers[i].ScrollDataItem.ItemId)) {
                            //Disable Tiles
                            m_BuilderItemContainers[i].GetComponentsInChildren<BudgeSprite>(true).ForEach(x => x.color = BLUE_PRINT_ITEM_UNAVAILABLE);
                            (m_BuilderItemContainers[i].ScrollDataItem as BuilderScrollDataItem).m_IsDraggable = false;
                            (m_BuilderItemContainers[i].ScrollDataItem as BuilderScrollDataItem).IsDisabled = true;
                        }
                    }
                }

                // Change current selection if all visible items are unavailable
                if (!currentIconAvailable && AreAllVisibleItemsDisabled()) {
                    List<ScrollDataItem> allItems = this.ScrollData.ComponentList;
                    int index;
                    for (index = 0; index < allItems.Count; index++) {
                        if (!(allItems[index] as BuilderScrollDataItem).IsDisabled) {
                            ScrollTo(2000.0f, allItems[index].ItemId);
                            break;
                        }
                    }
                } else if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN && (GetSelectedComponent() as BuilderScrollDataItem).IsDisabled) {
                    List<ScrollDataItem> allItems = this.ScrollData.ComponentList;
                    int index;
                    for (index = 0; index < allItems.Count; index++) {
                        if (!(allItems[index] as BuilderScrollDataItem).IsDisabled) {
                            ScrollTo(2000.0f, allItems[index].ItemId);
                            break;
                        }
                    }
                }
            }
        }

        return currentIconAvailable;
    }

    /// <summary>
    /// Returns whether all adjacent scroll indexes are disabled
    /// Used to determine if player can scroll around the tray
    /// </summary>
    /// <returns></returns>
    public bool AreAllVisibleItemsDisabled() {
        Initialize();

        // -1 means no selection has been resolved yet.
        if (m_SelectedIndex == -1) {
            FindSelectedComponent();
        }

        // An empty tray counts as all disabled.
        if (m_ScrollData == null || m_ScrollData.m_ComponentList == null || m_ScrollData.m_ComponentList.Count == 0) {
            return true;
        }

        bool areAllDisabled = true;

        // Draggable container may keep shifting scroll indices
        int actualSelectedIndex = m_ScrollItemReferenceIndex[m_SelectedIndex];

        // If at least one container is available, return false
        for (int i = actualSelectedIndex - 2; i < actualSelectedIndex + 2; i++) {
            int index = i;

            // A negative index wraps from the end: with 10 items, -1 becomes 9.
            if (index < 0 && Mathf.Abs(index) < m_ScrollData.m_ComponentList.Count) {
                index = m_ScrollData.m_ComponentList.Count + index;
            } else if (index >= m_ScrollData.m_ComponentList.Count) {
                index = (m_ScrollData.m_ComponentList.Count + index) % m_ScrollData.m_ComponentList.Count;
            } else if (index < 0 && Mathf.Abs(index) >= m_ScrollData.m_ComponentList.Count) {
                continue;
            }

            BuilderScrollDataItem scrollItem = m_ScrollData.m_ComponentList[index] as BuilderScrollDataItem;
            if (!scrollItem.IsDisabled) {
                areAllDisabled = false;
                break;
            }
        }

        return areAllDisabled;
    }

    //Pass in lists of all assets and what should be added to the scroll item
    /// <summary>
    /// Populates the list with all item from a sprite atlas
    /// </summary>
    /// <param name="atlasData">A sprite  atlas data object that contains references to available sprites</param>
    public void PopulateScrollData(BudgeSpriteAtlasData atlasData) {
        StopHint();
        // Destroys containers too, because the new tray may need a different container count.
        ClearData(true);

        List<string> availableSortedNames = GetAvailableSortedNames(atlasData);

        for (int i = 0; i < availableSortedNames.Count; i++) {
            bool isLocked = false;
            bool isLockedInStore = false;

            // if user should know that item exists but it's locked
            isLocked = IsItemLocked(availableSortedNames[i]) || availableSortedNames[i] == LOCKED_SKIN_SPRITE_NAME;

            // if item is only locked in store and not playable yet
            isLockedInStore = availableSortedNames[i] != LOCKED_SKIN_SPRITE_NAME && IsItemLocked(availableSortedNames[i]);

            BuilderScrollDataItem spawnedPrefab = Instantiate(m_DataItemPrefab);
            spawnedPrefab.Initialize(availableSortedNames[i], atlasData, isLocked, isLockedInStore, availableSortedNames[i], Singleton<WinnableObjectManager>.Instance.WinnableItem);
            // Parented under m_ScrollData, so ClearData's destroy pass reaches it.
            spawnedPrefab.transform.SetParent(m_ScrollData.transform);

            m_ScrollData.ComponentList.Add(spawnedPrefab);
        }

        // The limits depend only on the item count and must be set before the layout is
        // initialised.
        UpdateScrollerLimits(m_ScrollData.ComponentList.Count);

        //Init new data with set component list
        m_ScrollData.Initialization(true);

        //Destroys and reinitializes the scroll controller. May result in a separate call to ForceInitialize if being used by ScreenController
        ResetScrollController();

        // Non-scrollable trays start at the first item without even spacing. Scrollable trays
        // centre the selection and space evenly.
        if (!IsScrollable) {
            m_FirstItemAtBegin = true;
            m_ForceAlignToCenter = false;
            m_EvenlySpaceNonScrollable = false;
        } else {
            m_FirstItemAtBegin = false;
            m_ForceAlignToCenter = true;
            m_EvenlySpaceNonScrollable = true;
        }

        // TERRAIN snaps to items, and m_ShouldUpdateItemSize turns on the per-frame scaling and
        // painting in Update.
        if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN) {
            m_SnapItems = true;
            m_ShouldUpdateItemSize = true;

            // Used for FTUX animation on first load
            if (!SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
                m_FirstItemAtBegin = false;
                m_ForceAlignToCenter = true;
                m_EvenlySpaceNonScrollable = false;
            }
        } else {
            m_SnapItems = false;
            m_ShouldUpdateItemSize = false;
        }

        // Padding is set before the second reset so the rebuilt layout uses it.
        UpdatePaddingDistance();

        //Re-initialize data once again in case anything was missed
        ResetScrollController();

        //Refresh train check to make sure the correct skin is on the button
        UpdateTrainIconAvailabilities(ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds);

        //If the controller hasn't been Initialized, Register for notifications from the builder mode
        if (!m_IsInit) {
            m_IsInit = true;
            RegisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
        }

        // Render or unrender painter tray background should be done after enabling ui elements
        if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN && m_PainterModeTrayBackground != null) {
            m_PainterModeTrayBackground.enabled = true;
        } else if (m_PainterModeTrayBackground != null) {
            m_PainterModeTrayBackground.enabled = false;
        }

        // Runs last because the resets recreate containers, and the blueprint tint must land on
        // the current ones.
        if (ToolProvider.GetCurrentBuilderMode().IsBlueprint && ToolProvider.GetGameUIController().CurrentTrayID != GameEnums.eGridObjectType.TRAIN) {
            UpdateTrayForBlueprintMode();
        }
    }

    /// <summary>
    /// If true, should also destroy already loaded containers
    /// Used for large tray replacement when dependent scroll manager is ConstrainedMovement
    /// </summary>
    /// <param name="clearContainers">Boolean to clear all existing containers</param>
    public void ClearData(bool clearContainers = false) {
        StopHint();
        // Particles must be moved back before the item objects are destroyed. ReturnToTray parents
        // them under item displays, and they would be destroyed along with those items.
        ResetParticlesParents();

        //clear
        for (int i = 0; i < m_ScrollData.ComponentList.Count; i++) {
            // Destroy is deferred to the end of the frame; the list is emptied right after.
            GameObject.Destroy(m_ScrollData.ComponentList[i].gameObject);
        }

        //Clear objects if the component list is auto populated
        m_ScrollData.ComponentList.Clear();

        //Destroy containers for tray changes
        if (clearContainers) {
            // m_BuilderItemContainers is not rebuilt here. It is refreshed when the base class
            // creates or swaps containers, and loops over it skip null entries.
            for (int i = 0; i < m_ItemContainers.Count; i++) {
                GameObject.Destroy(m_ItemContainers[i].gameObject);
            }

            m_ItemContainers.Clear();
        }
    }

    //Moved similar function to figure out trains on grid instead of from their progress bars
    //EnginesOnTrack seems to be totally different from the grid item ids, which don't need to be reordered
    //EnginesOnTrack - item ids of engines currently on the track. Used for AR when there are no progress bars, but you need to see which engines are placed WITHOUT having to drag to find out
    public void UpdateTrainIconAvailabilities(List<GameEnums.eEngineId> trainsOnTracks) {
        // Only the TRAIN tray has engine skins; a null list is ignored.
        if (trainsOnTracks != null && ToolProvider.GetGameUIController().TrayController.CurrentTrayID == GameEnums.eGridObjectType.TRAIN) {
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++) {
              BuilderScrollDataItem item = null;

                if (m_ScrollData.ComponentList[i] != null) {
                    item = m_ScrollData.ComponentList[i] as BuilderScrollDataItem;
                }

                if (item != null) {
                    item.UpdateTrainSkinAvailability(trainsOnTracks);
                }
            }
        }
    }

    public void UpdateReturnToTray(string itemId) {
        m_AppearingItem.Add(itemId);

        // ReturnToTray drains the queue recursively, so an id added while a pass is running is
        // picked up by that pass instead of starting a second one.
        if (!m_IsAppearing) {
            ReturnToTray();
        }
    }

    public void ReturnToTray() {
        //save youself for later
        if (!gameObject.activeInHierarchy) {
            m_NeedAppearing = true;
            return;
        }

        // An empty queue ends the recursion.
        if (m_AppearingItem.Count == 0) return;

        m_IsAppearing = true;

        if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TRAIN) {
            ScrollDataItem item = null;

            // The first item matching the queue head is used; when none matches, no particle
            // plays.
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++) {
                if (m_ScrollData.ComponentList[i].ItemId == m_AppearingItem[0]) {
                    item = m_ScrollData.ComponentList[i];
                    break;
                }
            }

            if (m_AppearingParticles[m_NbParticleStarted] != null && item != null && item.m_ToBeDisplayed != null) {
                m_AppearingParticles[m_NbParticleStarted].transform.SetParent(item.m_ToBeDisplayed.transform, false);
                m_AppearingParticles[m_NbParticleStarted].transform.localPosition = Vector3.zero;
                m_AppearingParticles[m_NbParticleStarted].Play();
            }

            // The index advances even when nothing was played, cycling through the particle pool.
            // With three systems, the fourth return reuses the first.
            m_NbParticleStarted++;
            if (m_NbParticleStarted >= m_AppearingParticles.Count) {
                m_NbParticleStarted = 0;
            }
        } else {
            // Other trays get the live queue rather than a copy, one call per queued id with the
            // list shrinking each time. For example, a queue of [a, b] calls TrainAppearing([a,
            // b]) and then TrainAppearing([b]).
            ToolProvider.GetGameUIController().TrayTabsController.TrainAppearing(m_AppearingItem);
        }

        // The head is removed only after the effect call. The recursion below then handles the
        // next id, so recursion depth equals the queue length.
        m_AppearingItem.Remove(m_AppearingItem[0]);
        if (m_AppearingItem.Count > 0) {
            ReturnToTray();
        }

        m_IsAppearing = false;
    }

    /// <summary>
    /// Starts or restarts hint timer for periodic hint play
    /// </summary>
    public void StartHintTimer() {
        m_HintTimer.Start(INITIAL_HINT);
    }

    /// <summary>
    /// Plays hint by first container within screen pos
    /// </summary>
    /// <param name="destinationIndex">Tile index to snap to. Will ignore if invalid</param>
    /// <param name="approximateContainerPosition">Position to consider</param>
    public void PlayDragHint(Vector3 approximateContainerPosition = default(Vector3), int destinationIndex = -1, Action onDone = null) {
        //Find container
        ItemContainer container = GetItemContainerBefore(approximateContainerPosition, string.Empty);

        //Play drag hint
        PlayDragHintByContainer(container, destinationIndex, onDone);
    }

    public void PlayDragHint(string itemId, int destinationTileIndex = -1, Action onDone = null) {
        //Find container
        ItemContainer container = null;

        // No break, so the last matching container is used.
        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            if (m_BuilderItemContainers[i] != null && m_BuilderItemContainers[i].ScrollDataItem.ItemId == itemId) {
                container = m_BuilderItemContainers[i]; //Grab first draggable item as reference
            }
        }

        //Play drag hint
        if (container != null) {
            PlayDragHintByContainer(container, destinationTileIndex, onDone);
        } else {
            // Without a matching container, the hint falls back to the container before the world
            // origin.
            PlayDragHint(Vector3.zero, destinationTileIndex, onDone);
        }
    }

    /// <summary>
    /// Plays hint drawn by painter between two positions
    /// </summary>
    /// <param name="startPosition">Starting position to play particles</param>
    /// <param name="endPosition">Ending position to play particles</param>
    public void PlayPainterHint(Vector3 startPosition, Vector3 endPosition, Action onDone = null) {
        // Nothing plays while the painter is already painting, and onDone is then never attached.
        if (m_PainterHint != null && !ToolProvider.GridPainter.IsPainting) {
            m_PainterHint.Play(startPosition, endPosition);

            if (onDone != null) {
                m_PainterHint.m_OnDone += onDone;
            }
        }
    }

    /// <summary>
    /// Stops drag hint if it's playing
    /// </summary>
    public virtual void StopHint(bool stopTimer = false) {
        if (stopTimer) {
            m_HintTimer.Stop();
        }

        if (m_Hint != null) {
            m_Hint.Stop();
        }

        // Stop painter hint
        if (m_PainterHint != null && m_PainterHint.IsPlaying) {
            m_PainterHint.Stop();
        }
    }

    public override void UpdateItemContainersList(ref GameObject newContainerObj, ref GameObject oldContainerObj) {
        base.UpdateItemContainersList(ref newContainerObj, ref oldContainerObj);
        RefreshBuilderItemContainers();
    }

    /// <summary>
    /// Plays sequential showcase animations of item containers 
    /// </summary>
    /// <param name="onShowcaseAnimationDone">Action to be called when all animations are done</param>
    public void PlayItemShowcaseAnimation(Action onShowcaseAnimationDone = null) {
        // A null argument keeps whatever callback is already stored.
        if (onShowcaseAnimationDone != null) {
            m_OnScrollerItemShowcaseAnimationDone = onShowcaseAnimationDone;
        }

        this.StartStoppableCoroutine(StartItemShowcaseAnimation(), true);
    }

    /// <summary>
    /// Setup the initial state of item showcase animation
    /// </summary>
    public void SetupItemShowcaseAnimation() {
        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            // Hides the items at zero scale until PlayItemShowcaseAnimation grows them back.
            if (m_BuilderItemContainers[i].ScrollDataItem != null) {
                m_BuilderItemContainers[i].ScrollDataItem.m_ToBeDisplayed.transform.localScale = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Plays shake animation for items currently specified in system
    /// Used for level progression
    /// </summary>
    public void PlayShakeHints() {
        if (ShakeHintItemIds != null) {
            for (int i = 0; i < ShakeHintItemIds.Count; i++) {
                string itemId = ShakeHintItemIds[i];

                //Locate container from id and play shake hint
                for (int j = 0; j < m_BuilderItemContainers.Count; j++) {
                    // Every container with the id shakes, not only the first.
                    if (m_BuilderItemContainers[j].m_ItemId == itemId) {
                        m_BuilderItemContainers[j].PlayShakeHint();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes the ItemTried flag for the item with the specified itemId. Note: Works only for FTUX, as it controls the incrementer button
    /// </summary>
    /// <param name="itemId">Identifyer of data items</param>
    /// <param name="itemTried">Value to set the IsItemPlaced flag to </param>
    public void SetItemTriedValue(string itemId, bool itemTried) {
        List<ScrollDataItem> trayDataItems = m_ScrollData.m_ComponentList;

        for (int i = 0; i < trayDataItems.Count; i++) {
            if (trayDataItems[i].ItemId == itemId) {
                (trayDataItems[i] as BuilderScrollDataItem).ItemTried = itemTried;
            }
        }
    }

#endregion

    //Only need to tell observers when one of the item containers has been touched
    // We only set this object as an observer for containers we need to know about
    public override void OnNotify(ISubject subject, object args) {
        base.OnNotify(subject, args);

        if (subject is ItemContainer) {
            ItemContainer itemContainer = (ItemContainer)subject;

            // Touching or moving a container counts as scrolling, which pushes back both hint
            // timers.
            if (itemContainer.TouchState == ItemContainer.TouchStates.TouchStart || itemContainer.TouchState == ItemContainer.TouchStates.TouchMove) {
                OnTrayStartScrolling();
            }
        } else if (subject is ResourceAssetLoader.AutoLoader) {
            sNotification sNotificationArgs = (sNotification)args;

            if (string.Equals(sNotificationArgs.Key, "AUTO_LOAD_COMPLETE")) {
                // The painter hint is checked first, so an object carrying both components becomes
                // m_PainterHint. Both loaders report through here, so it does not matter which
                // loader is found in Awake.
                TerrainPainterDragHint terrainPainter = (sNotificationArgs.args[0] as GameObject).GetComponent<TerrainPainterDragHint>();
                if (terrainPainter == null) {
                    DragHint hint = (sNotificationArgs.args[0] as GameObject).GetComponent<DragHint>();
                    if (hint != null) {
                        m_Hint = hint;
                    }
                } else {
                    m_PainterHint = terrainPainter;
                }
            }
        }
    }

    public override void NotifyObservers(object args) {
        base.NotifyObservers(args);

        if (args is BaseItemController.eNotifyState) {
            BaseItemController.eNotifyState notificationState = (BaseItemController.eNotifyState)args;

            switch (notificationState) {
            case BaseItemController.eNotifyState.SCROLL_STARTED:
                OnTrayStartScrolling();
                break;
            case BaseItemController.eNotifyState.ITEM_SELECTED:
            case BaseItemController.eNotifyState.ITEM_SNAPPED:
            case BaseItemController.eNotifyState.SCROLL_FINISHED:
                // Highlights the whole group (blocks x 3 for example) of the selected item.
                if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().TrayController != null
                    && ToolProvider.GetGameUIController().TrayController.CurrentTrayID == GameEnums.eGridObjectType.TERRAIN) {
                    // Highlights the matching ghost objects on the grid for the selected TERRAIN
                    // item.
                    ToolProvider.GetCurrentBuilderMode().HighlightGhostObjects(GetSelectedComponent().ItemId, GameEnums.eGridObjectType.TERRAIN);
                }
                break;
            }
        } else if (args is ScrollTouchController) {
            switch (((ScrollTouchController)args).TouchState) {
            case ScrollTouchController.TouchStates.TouchEnd:
                // Snaps only when the finger lifts with no scroll in progress, so inertial
                // scrolling finishes on its own.
                if (ToolProvider.GetGameUIController().TrayController.CurrentTrayID == GameEnums.eGridObjectType.TERRAIN && !IsScrolling) {
                    ScrollToNearest();
                }
                break;
            case ScrollTouchController.TouchStates.TouchStart:
            case ScrollTouchController.TouchStates.TouchMove:
                OnTrayStartScrolling();
                break;
            }
        }
    }

    public void Highlight(string itemID) {
        if (m_BuilderItemContainers == null) {
            return;
        }

        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            if (m_BuilderItemContainers[i] != null && m_BuilderItemContainers[i].m_ItemId == itemID) {
                m_BuilderItemContainers[i].Highlight();
            }
        }
    }

    /// <summary>
    /// Creates a new container using BuilderDraggableItemContainer implementation
    /// </summary>
    /// <param name="itemContainerName">The name of the container to be created</param>
    protected override void CreateItemContainer(string itemContainerName) {
        // Non-draggable trays use the base container; only draggable ones get the builder type.
        if (!m_ItemContainerIsDraggable) {
            base.CreateItemContainer(itemContainerName);
        } else {
            GameObject containerObj = new GameObject(itemContainerName);
            BuilderDraggableItemContainer container = null;

            container = containerObj.AddComponent<BuilderDraggableItemContainer>();
            container.m_IsVertical = m_IsVertical;
            container.m_DragDeltaTolerance = m_ItemDragDeltaTolerance;
            container.ScrollController = this;
            container.ItemContainersManager = m_ItemContainersManager;
            container.TouchPriority = m_TouchPriority;
            container.m_AutoDestroy = m_AutoDestroyDraggableItemContainer;
            container.m_HandleTouchesOutOfBounds = m_HandleTouchesOutOfBounds;
            container.HandleMultipleTouch = m_HandleMultipleTouch;

            GameObject trayContainersManager = m_ItemContainersManager != null ? m_ItemContainersManager.gameObject : gameObject;

            containerObj.transform.parent = trayContainersManager.transform;
            containerObj.transform.localPosition = Vector3.zero;
            containerObj.transform.localEulerAngles = Vector3.zero;
            containerObj.transform.localScale = Vector3.one;
            // The collider is what receives touches on the container.
            containerObj.AddComponent<BoxCollider>();

            // The typed cache is rebuilt by the CreateItemContainers and IncreaseContainerSize
            // overrides after this.
            m_ItemContainers.Add(containerObj);
        }
    }

    /// <summary>
    /// Plays the drag or painter hint matching the current tray
    /// </summary>
    protected virtual void PlayHint() {
        // Find available containers and play drag hint
        if (m_Hint != null && SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
            //Restart timer first
            StartHintTimer();

            // Do not play outside of builder mode or when the tray is hidden
            if (ToolProvider.GetGameUIController() == null || ToolProvider.GetGameUIController().GameMode != GameEnums.eGameMode.BUILD_MODE
                || ToolProvider.GetGameUIController().TrayController.IsHidden || FlowManager.IsInstanceNull
                || FlowManager.Instance.CurrentView as BuilderView == null) {
                // The timer has already restarted, so a hint skipped here is retried after another
                // INITIAL_HINT seconds.
                return;
            }

            GameEnums.eGridObjectType trayType = ToolProvider.GetGameUIController().CurrentTrayID;
            if (trayType == GameEnums.eGridObjectType.TRAIN) {
                // Do not play if reached max engines on grid
                if (ToolProvider.GetCurrentBuilderMode().TrainController.NumbreEnginOnGrid >= 3) {
                    return;
                }
            } else if (trayType == GameEnums.eGridObjectType.TOY) {
                // switch to track tray
                if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint) {
                    // The TOY tray does not drag-hint itself; it hints the TRACK tab button
                    // instead, and does nothing in blueprint mode.
                    ToolProvider.GetGameUIController().TrayTabsController.PlayHint(TrayTabsController.TRAY_ID_TO_BUTTON_ID[GameEnums.eGridObjectType.TRACK]);
                }

                return;
            } else if (trayType == GameEnums.eGridObjectType.TERRAIN) {
                // Play painter hint between two ends of the screen
                List<Tile> screenTile = ToolProvider.GetCurrentBuilderMode().Grid.TileList;
                // The painter hint sweeps from the first tile in the grid's TileList to the last,
                // so the list must not be empty.
                Vector3 startPosition = screenTile[0].transform.position;
                Vector3 endPosition = screenTile[screenTile.Count - 1].transform.position;

                PlayPainterHint(startPosition, endPosition);
                return;
            } else if (trayType == GameEnums.eGridObjectType.TRACK || trayType == GameEnums.eGridObjectType.STUNT) {
                if (ToolProvider.GetCurrentBuilderMode().IsBlueprint) {
                    // Blueprint mode does not need hints to guide users
                    return;
                }
            }

            List<ItemContainer> availableContainers = new List<ItemContainer>();
            string assetNameToEnum = string.Empty;

            //Find available containers
            for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
                if (m_BuilderItemContainers[i] == null) {
                    continue;
                }

                // Unavailable builder items are skipped; data items of other types fall through to
                // the checks below.
                if (m_BuilderItemContainers[i].ScrollDataItem as BuilderScrollDataItem != null && !(m_BuilderItemContainers[i].ScrollDataItem as BuilderScrollDataItem).IsItemAvailable) {
                    continue;
                }

                assetNameToEnum = m_BuilderItemContainers[i].ScrollDataItem.ItemId.AssetNameToEnum();

                // Only play hints for unlocked items that are on the screen. could be ignored for other types in the future
                float itemXPos = m_BuilderItemContainers[i].transform.position.x;
                // "On screen" compares world x only, strictly between the two clipping points.
                bool isWithinLowerLimit = itemXPos > BeginClippingPoint.position.x;
                bool isWithinUpperLimit = itemXPos < EndClippingPoint.position.x;
                bool isOnScreen = isWithinLowerLimit && isWithinUpperLimit;

                if (!GenericFunctions.IsItemLockedInStore(assetNameToEnum) && isOnScreen) {
                    availableContainers.Add(m_BuilderItemContainers[i]);
                }
            }

            //Play drag hint
            if (availableContainers.Count > 0) {
                // The integer Random.Range excludes its upper bound, so it picks from 0 to Count -
                // 1.
                ItemContainer container = availableContainers[UnityEngine.Random.Range(0, availableContainers.Count)];
                Vector3 endPosition = GetEndPosition();

                // (-1, -1, -1) marks "no target". Only x is tested, so a real target must have
                // world x greater than -1 to be used.
                if (endPosition.x > -1) {
                    m_Hint.Play(container as BuilderDraggableItemContainer, endPosition);
                    // The drag voiceover plays at most once per VOData flag and never over another
                    // voiceover.
                    if (!Global.VOData.DRAG_HINT_PLAYED && !VOController.IsPlaying) {
                        VOController.PlayVoiceOver("HINT_DRAG_BLOCK");
                        Global.VOData.DRAG_HINT_PLAYED = true;
                    }
                }
            }
        }
    }

    //Gets gridObjects that are able to have a train piece dragged to it
    protected Vector3 GetEndPosition() {
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GameEnums.eGridObjectType trayType = ToolProvider.GetGameUIController().CurrentTrayID;

        // Order of preference: an empty tile next to a bumper, then any empty tile, then, for
        // STUNT only, any grid tile. Each must be on screen.
        if (trayType == GameEnums.eGridObjectType.STUNT || trayType == GameEnums.eGridObjectType.TRACK) {
            //Find open bumper tiles on screen
            List<Tile> bumperTilesOnScreen = new List<Tile>();
            List<Tile> bumperTiles = builderMode.GetEmptyTilesNextToBumpers();
            if (bumperTiles.Count > 0) {
                bumperTilesOnScreen = builderMode.GetTileOnScreen(bumperTiles);
                if (bumperTilesOnScreen.Count > 0) {
                    return bumperTilesOnScreen[UnityEngine.Random.Range(0, bumperTilesOnScreen.Count)].transform.position;
                }
            }

            //Find open tiles on screen
            List<Tile> tilesOnScreen = new List<Tile>();
            List<Tile> tiles = builderMode.GetEmptyTiles();

            if (tiles.Count > 0) {
                tilesOnScreen = builderMode.GetTileOnScreen(tiles);

                if (tilesOnScreen.Count > 0) {
                    return tilesOnScreen[UnityEngine.Random.Range(0, tilesOnScreen.Count)].transform.position;
                }
            } else {
                // The STUNT fallback runs only when there are no empty tiles at all. If empty
                // tiles exist but none is on screen, the result is (-1, -1, -1).
                if (trayType == GameEnums.eGridObjectType.STUNT) {
                    tiles = builderMode.GridHandler.GridTiles;
                    if (tiles.Count > 0) {
                        tilesOnScreen = builderMode.GetTileOnScreen(tiles);
                        if (tilesOnScreen.Count > 0) {
                            return tilesOnScreen[UnityEngine.Random.Range(0, tilesOnScreen.Count)].transform.position;
                        }
                    }
                }
            }

            return new Vector3(-1f, -1f, -1f); //There was no valid item currently on screen
        }

        List<GridObject> snapGridObjects = builderMode.SnapGridObjects;
        List<GridObject> onScreenGridObjects = builderMode.GetGridObjectInScreen(snapGridObjects);

        if (snapGridObjects.Count > 0) {
            // TRAIN hints target only on-screen objects that carry a TrackPieceComponent.
            if (trayType == GameEnums.eGridObjectType.TRAIN) {
                List<GridObjectComponent> validEndPostionReferences = new List<GridObjectComponent>();

                for (int i = 0; i < onScreenGridObjects.Count; i++) {
                    GridObjectComponent component = onScreenGridObjects[i].GetGridComponent(typeof(TrackPieceComponent));

                    if (component != null) {
                        validEndPostionReferences.Add(component);
                    }
                }

                if (validEndPostionReferences.Count > 0) {
                    return validEndPostionReferences[UnityEngine.Random.Range(0, validEndPostionReferences.Count)].transform.position;
                }

                return new Vector3(-1f, -1f, -1f); //There was no valid item currently on screen
            } else if (onScreenGridObjects.Count > 0) {
                return onScreenGridObjects[UnityEngine.Random.Range(0, onScreenGridObjects.Count)].transform.position;
            }
        }

        // With no snap objects, TOY and TRAIN have no target. Other trays fall back to the
        // camera's middle tile.
        if (trayType == GameEnums.eGridObjectType.TOY || trayType == GameEnums.eGridObjectType.TRAIN) {
            return new Vector3(-1f, -1f, -1f); //There was no valid item currently on screen
        }

        return builderMode.BuilderCamera.GetMiddleTilePos();
    }

    /// <summary>
    /// Reset all particles spawned by train return animation
    /// </summary>
    protected virtual void ResetParticlesParents() {
        if (m_AppearingParticles != null) {
            for (int i = 0; i < m_AppearingParticles.Count; i++) {
                if (m_AppearingParticles[i] != null) {
                    m_AppearingParticles[i].transform.SetParent(transform);
                    m_AppearingParticles[i].Stop();
                    m_AppearingParticles[i].Clear();
                }
            }
        }
    }

    // Overriden to cast containers to builder draggable item containers
    protected override void CreateItemContainers()
    {
        base.CreateItemContainers();

        RefreshBuilderItemContainers();
    }

    protected override void IncreaseContainerSize(int newNbItemContainerAmount)
    {
        base.IncreaseContainerSize(newNbItemContainerAmount);

        RefreshBuilderItemContainers();
    }

    public override void ScrollTo(float velocity, int index, bool scrollToClosest = true, bool ignoreCurrentIndex = false)
    {
        base.ScrollTo(velocity, index, scrollToClosest, ignoreCurrentIndex);

        if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN)
        {
            // This also fires on programmatic jumps, such as those in UpdateTrayForBlueprintMode.
            AudioManager.Instance.PlaySFX("TRSB_UI_TraySnap", false, 0f, 1f);
        }
    }

    //Utility function to populate the items in the main asset list using items in the sorted list
    private List<string> GetAvailableSortedNames(BudgeSpriteAtlasData atlasData) {
        // TRACK is used when there is no UI controller.
        GameEnums.eGridObjectType trayID = GameEnums.eGridObjectType.TRACK;

        if (ToolProvider.GetGameUIController() != null) {
            trayID = ToolProvider.GetGameUIController().CurrentTrayID;
        }

        // The Dictionary indexer throws KeyNotFoundException if the tray id has no definition key.
        string jsonKey = Global.TrayItemData.TRAYS_DEFINITION_KEYS[trayID];
        ArrayList jsonValue = Global.Utilities.JsonUtilities.GetArrayListFromJson("Configs/TraysDefinition", jsonKey);

        List<string> orderedSpriteList = new List<string>();
        List<string> classicList = new List<string>(); //Classic train always goes at the end

        List<string> bagItems = Singleton<WinnableObjectManager>.Instance.BaggedItems;
        // Go through the source while pushing available items to destination list

        for (int i = 0; i < jsonValue.Count; i++) {
            string itemId = (string)jsonValue[i];

            // Filter for ftux
            if (!SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
                GameEnums.eBuilderModeFTUXType currentFtuxType = GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS;

                if (ToolProvider.GetBuilderModeFtuxController() != null) {
                    currentFtuxType = ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType;
                }

                // Check if item is in given ftux type 
                if (trayID == GameEnums.eGridObjectType.TRACK && Global.FTUXData.FTUX_TYPE_TO_TRACK_TRAY_ITEMS.ContainsKey(currentFtuxType)) {
                    if (!Global.FTUXData.FTUX_TYPE_TO_TRACK_TRAY_ITEMS[currentFtuxType].Contains(itemId)) {
                        continue;
                    }
                } else if (!Global.FTUXData.FTUX_TRAY_ITEMS[trayID].Contains(itemId)) {
                    continue;
                }
            }

            //Check if atlas has the item
            if (atlasData.Sprites.Contains(itemId)) {
                //Check locked state
                if (IsItemLocked(itemId)) {
                    //Special case for train - show locked version of user found a train locked.
                    if (trayID == GameEnums.eGridObjectType.TRAIN && IsTrainClassic(itemId)) {
                        classicList.AddIfNewAndValid(itemId);
                    }
                } else {
                    //Check for skins
                    if (trayID == GameEnums.eGridObjectType.TRAIN) {
                        if (GenericFunctions.IsTrainSkinUnlocked(itemId)) {
                            orderedSpriteList.AddIfNewAndValid(itemId);
                        }
                    } else {
                        // If not trying level then don't show winned items for first time
                        if ((!bagItems.Contains(itemId) || !SaveManager.Instance.Load("FTUX_COMPLETED", false)) && ToolProvider.GetCurrentBuilderMode() != null) {
                            // In blueprint mode, only items the blueprint's sorted grid items use
                            // for this tray are listed.
                            if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint || (ToolProvider.GetCurrentBuilderMode().IsBlueprint && SingletonComponent<BlueprintController>.Instance.SortedGridItems[trayID].Contains(itemId))) {
                                orderedSpriteList.AddIfNewAndValid(itemId);
                            }
                        }
                    }
                }
            }
        }

        for (int j = 0; j <  classicList.Count; j++) {
            orderedSpriteList.Add(classicList[j]);
        }

        return orderedSpriteList;
    }

    private bool IsItemLocked(string assetName) {
        return GenericFunctions.IsItemLockedInStore(assetName.AssetNameToEnum());
    }

    private bool IsTrainClassic(string assetName) {
        // An ordinal, case-sensitive substring test.
        return assetName.Contains("Classic");
    }

    protected override void OnItemContainerTouchStart(ItemContainer itemContainer)
    {
        // Only a hint whose drag has already started is stopped. A hint still waiting to drag
        // keeps playing.
        if(HintIsDragStarted)
            StopHint();

        base.OnItemContainerTouchStart(itemContainer);

        // Resets inactivity manager
        if(!HintIsPlaying)
        {
            // The inactivity reset is suppressed while a hint is playing, so a hint-driven touch
            // does not count as player activity.
            NotifyObservers(new sNotification("StopInactivity", this));
        }
    }

    protected override void OnItemContainerTouchEnd(ItemContainer itemContainer)
    {
        base.OnItemContainerTouchEnd(itemContainer);

        // Resets inactivity manager
        if(!HintIsPlaying)
        {
            NotifyObservers(new sNotification("StartInactivity", this));
        }
    }

    private void RefreshBuilderItemContainers()
    {
        // GetComponentInChildren also checks the container object itself.
        m_BuilderItemContainers.Clear();

        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            BuilderDraggableItemContainer builderDraggableItemContainer = m_ItemContainers[i].GetComponentInChildren<BuilderDraggableItemContainer>();
            if (builderDraggableItemContainer != null)
            {
                m_BuilderItemContainers.Add(builderDraggableItemContainer);
            }
        }
    }

    private void PlayDragHintByContainer(ItemContainer itemContainer, int destinationTileIndex = -1, Action onDone = null)
    {
        if (m_Hint != null)
        {
            // Any running hint is stopped before a new one, so only one drag hint plays at a time.
            StopHint();

            //Don't play hint right after a scroll, which can cause it to play over the wrong item, and hint behaves weird
            if (m_ScrollBehaviour.IsScrolling || m_ScrollBehaviour.Displacement > Mathf.Epsilon)
            {
                // The hint is skipped while the tray moves, including residual displacement, so it
                // does not start from a container that is still sliding.
                return;
            }

            // The default target is computed first. If the requested tile index is not on screen,
            // that default is kept.
            Vector3 endPosition = GetEndPosition();

            //Find target tile by index instead if specified, more specific way to snap drag hint to another tile
            if (destinationTileIndex >= 0)
            {
                List<Tile> tilesOnScreen = ToolProvider.GetCurrentBuilderMode().GetAllTilesOnScreen();

                for (int i = 0; i < tilesOnScreen.Count; i++)
                {
                    if (tilesOnScreen[i].TileIndex == destinationTileIndex)
                    {
                        endPosition = tilesOnScreen[i].transform.position;
                        break;
                    }
                }
            }

            if (endPosition.x > -1)
            {
                m_Hint.Play(itemContainer as BuilderDraggableItemContainer, endPosition);

                if (onDone != null)
                {
                    m_Hint.m_OnDone += onDone;
                }
            }
        }
    }

    private void OnTrayStartScrolling()
    {
        // Only running timers restart, so a stopped hint timer stays stopped.
        if (m_HintTimer.IsStarted)
        {
            m_HintTimer.Restart();
        }

        //Also restart other tray scroll hint timer to reset waiting time for scroll swipe hint
        if (m_TrayScrollHintTimer.IsStarted)
        {
            m_TrayScrollHintTimer.Restart();
        }
    }

    private void OnTrayScrollHintTimerDone() {
        // Make sure game has loaded and game is in builder mode
        if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE) {
            VOController.PlayTraySwipeHint();
        }

        // Restart timer
        m_TrayScrollHintTimer.Start(SCROLL_DRAG_HINT_TIME);
    }

    /// <summary>
    /// Implementation to sequentially play item showcase animations
    /// </summary>
    /// <returns>Enumeration of animations</returns>
    private IEnumerator StartItemShowcaseAnimation() {
        // NOTE: Ideally app wouldn't be able to take touch inputs all together, however in this context prohibiting drags would already accomplish the purpose
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

        // Set default scale to zero
        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            if (m_BuilderItemContainers[i].ScrollDataItem != null) {
                m_BuilderItemContainers[i].ScrollDataItem.m_ToBeDisplayed.transform.localScale = Vector3.zero;
            }
        }

        for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
            if (m_BuilderItemContainers[i].ScrollDataItem != null) {
                // Each sequence lasts 0.3 s scale plus 0.6 s punch, 0.9 s in total, while the next
                // starts after 0.35 s, so they overlap. With 4 containers, touches return after
                // 1.4 s, and the last punch runs about 0.55 s beyond that.
                Sequence presentAnimation = DOTween.Sequence();

                presentAnimation.Append(m_BuilderItemContainers[i].ScrollDataItem.m_ToBeDisplayed.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad));
                // The punch adds half the unit scale, with 5 vibrations and 0.1 elasticity.
                presentAnimation.Append(m_BuilderItemContainers[i].ScrollDataItem.m_ToBeDisplayed.transform.DOPunchScale(Vector3.one * 0.5f, 0.6f, 5, 0.1f));
            }

            // The wait runs for every container, including those without a data item, so the total
            // time is 0.35 s times the container count.
            yield return new WaitForSeconds(0.35f);
        }

        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

        if (m_OnScrollerItemShowcaseAnimationDone != null) {
            m_OnScrollerItemShowcaseAnimationDone();
        }

        // Cleared after the call, so each callback fires once.
        m_OnScrollerItemShowcaseAnimationDone = null;
    }

    /// <summary>
    /// Updates the scroller clipping limits for the terrain tray based on the number of containers
    /// </summary>
    /// <param name="numberOfContainers"></param>
    private void UpdateScrollerLimits(int numberOfContainers) {
        // Contain back in case it changed between trays
        m_BeginClippingPoint.transform.localPosition = m_InitialLeftLimitLocalPosition;
        m_EndClippingPoint.transform.localPosition = m_InitialRightLimitLocalPosition;

        if (ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TERRAIN) {
            // The iPad table stops at 6 containers. On either device, a count with no entry keeps
            // the saved positions.
            Dictionary<int, Vector2> relativeBoundaryDistanceDictionary = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE ? WEATHER_TRAY_LIMITS_PER_CONTAINERS_IPAD : WEATHER_TRAY_LIMITS_PER_CONTAINERS_IPHONE;

            if (relativeBoundaryDistanceDictionary.ContainsKey(numberOfContainers)) {
                Vector3 beginClippingPointTransform = m_BeginClippingPoint.transform.localPosition;
                Vector3 endClippingPointTransform = m_EndClippingPoint.transform.localPosition;

                // Only x changes, and the limits are symmetric about zero. For example, 3
                // containers give -225 to 225.
                beginClippingPointTransform.x = relativeBoundaryDistanceDictionary[numberOfContainers].x;
                endClippingPointTransform.x = relativeBoundaryDistanceDictionary[numberOfContainers].y;

                BeginClippingPoint.transform.localPosition = beginClippingPointTransform;
                EndClippingPoint.transform.localPosition = endClippingPointTransform;
            }
        }
    }

    private void UpdateTerrainItemVisuals() {
        if (m_BuilderItemContainers != null) {
            for (int i = 0; i < m_BuilderItemContainers.Count; i++) {
                // Scale up both item's and builder gesture icon
                if (m_BuilderItemContainers[i] != null && m_BuilderItemContainers[i].ScrollDataItem != null && m_BuilderItemContainers[i].ScrollDataItem is BuilderScrollDataItem) {
                    // The container index i is compared with m_SelectedIndex directly; only the
                    // selected item is scaled up.
                    if (i == m_SelectedIndex) {
                        ((BuilderScrollDataItem)m_BuilderItemContainers[i].ScrollDataItem).ScaleUp();
                    } else {
                        ((BuilderScrollDataItem)m_BuilderItemContainers[i].ScrollDataItem).ResetScale();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts painting effect for terrain items
    /// </summary>
    private void UpdateTerrainForPaiting() {
        // Uses m_SelectedIndex directly as an index into m_BuilderItemContainers, so it must be a
        // valid container index whenever Update reaches this on the TERRAIN tray.
        BuilderScrollDataItem scrollDataItem = (BuilderScrollDataItem)m_BuilderItemContainers[m_SelectedIndex].ScrollDataItem;

        // Only paint if fully scaled (meaning item is at selected scroll position)
        if (scrollDataItem.IsItemAtSelectedState) {
            // Painting starts only once the selected item reports its fully scaled state.
            ToolProvider.GridPainter.StartPainting(scrollDataItem.ItemId, true);
        }
    }

    /// <summary>
    /// Update distance between item container based on tray type
    /// </summary>
    private void UpdatePaddingDistance() {
        // 75 for the engine tray, 45 for every other tray.
        if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().CurrentTrayID == GameEnums.eGridObjectType.TRAIN) {
            m_FixedPadding = ENGINE_TRAY_PADDING;
        } else {
            m_FixedPadding = OTHER_TRAY_PADDING;
        }
    }
}
