/*
 * Tracks every object placed on a build grid, keeping snapped objects and free objects in separate
 * lists, and reacts to attach, remove and drag events. Each event updates the builder camera
 * framing, per-pack item counts and the looping ambience sound. Initialize must run first: it
 * registers with the grid loader and ToolProvider and creates the camera, controllers and effect
 * pool. InitializeForGameScene then adds ambience, aerial objects, the room environment and a
 * listener for UI mode switches. In blueprint grids, ghost objects are shown, hidden and
 * highlighted, and TouchManager input is turned off until a ghost animation reports completion.
 * OnNotify handles grid-loaded and asset auto-load events.
 */
using TelraTia.Extensions;
using TelraTia.PackDefinitionModule;
using TelraTia.Settings.Configurations;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuilderMode : SubjectObserver
{
	/// <summary>
	/// Holds how many snapped items on the grid belong to one store pack. Entries are created and
	/// incremented only by HandleStorePackDataAddition. MajorityItemPack and UpdateAmbienceSFX read
	/// them, and the whole dictionary is passed to the aerial objects controller.
	/// </summary>
	public class StorePackData
	{
		public string m_PackName { get; set; }

		public int m_ItemsOnGrid { get; set; }

		public StorePackData(string packName, int itemsOnGrid)
		{
			m_PackName = packName;
			m_ItemsOnGrid = itemsOnGrid;
		}
	}

	/// <summary>
	/// Instantiated once by InitializeForGameScene, the first time no ambience controller exists
	/// yet.
	/// </summary>
	private const string AMBIENCE_CONTROLLER_PATH = "Prefabs/Ambience/AmbienceController";

	private const string IPAD_BUILDER_MODE_PATH = "Prefabs/BuilderMode/BuilderModeIPad";

	private const string IPHONE_BUILDER_MODE_PATH = "Prefabs/BuilderMode/BuilderModeIPhone";

	private const string BUILDER_CAMERA_PATH = "Prefabs/BuilderMode/BuilderCamera";

	public const string BLUEPRINT_PAYOFF_PARTICLES_PATH = "Prefabs/Blueprint/GridObjectPlacementPayoff";

	protected const string OVER_LIMIT_PARTICLE_SYSTEM_PATH = "Prefabs/VFX/OverLimitEffect";

	/// <summary>
	/// When BuilderTrayLayoutMode is 0, OnGridObjectAttachedToGrid plays a cheer voice-over once
	/// the snapped count reaches this value.
	/// </summary>
	private const int IPAD_MAX_SNAPPED_GRID_OBJECT = 54;

	/// <summary>
	/// The cheer threshold for every BuilderTrayLayoutMode other than 0.
	/// </summary>
	private const int IPHONE_MAX_SNAPPED_GRID_OBJECT = 40;

	/// <summary>
	/// Delay in seconds passed to HideGhost by both HideGhostTiles and HideGhostFreeObjects.
	/// </summary>
	private const float DELAY_BEFORE_HIDING_BLUEPRINT_GHOSTS = 2.5f;

	/// <summary>
	/// Every helper in STORE_PACK_NAME_TO_SFX uses this tag, and UpdateAmbienceSFX passes it to
	/// IsLoopingSFXPlaying.
	/// </summary>
	public const string AMBIENCE_LOOPING_SFX_TAG = "AmbienceSFX";

	/// <summary>
	/// Maps a store pack name, as counted in m_StorePackDatas, to its start/loop/end ambience set.
	/// When the majority pack has no entry here, UpdateAmbienceSFX changes nothing and the current
	/// ambience keeps playing.
	/// </summary>
	private static readonly Dictionary<string, AudioManager.LoopingSFXHelper> STORE_PACK_NAME_TO_SFX = new Dictionary<string, AudioManager.LoopingSFXHelper>
	{
		{
			"COUNTRYSIDE",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_Countryside_START", "TRSB_AMB_Countryside_LOOP", "TRSB_AMB_Countryside_END", "AmbienceSFX")
		},
		{
			"WINTER_WONDERLAND",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_Winter_START", "TRSB_AMB_Winter_LOOP", "TRSB_AMB_Winter_END", "AmbienceSFX")
		},
		{
			"AQUA_PARK",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_WaterPark_START", "TRSB_AMB_WaterPark_LOOP", "TRSB_AMB_WaterPark_END", "AmbienceSFX")
		},
		{
			"JURASSIC_COVE",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_Jurrassic_START", "TRSB_AMB_Jurrassic_LOOP", "TRSB_AMB_Jurrassic_END", "AmbienceSFX")
		},
		{
			"SPOOKY_FOREST",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_Spooky_START", "TRSB_AMB_Spooky_LOOP", "TRSB_AMB_Spooky_END", "AmbienceSFX")
		},
		{
			"CITY_BLOCK",
			new AudioManager.LoopingSFXHelper("TRSB_AMB_City_START", "TRSB_AMB_City_LOOP", "TRSB_AMB_City_END", "AmbienceSFX")
		}
	};

	private const string ARIAL_OBJECT_CONTROLLER_PATH = "Prefabs/AerialObjects/AerialObjectController";

	public static bool IsDisplayingDebugButtons = true;

	[Header("Attributes")]
	[SerializeField]
	protected string m_ID = "DefaultBuilder";

	[Header("Properties")]
	[SerializeField]
	protected bool m_CanEditGrid = true;

	[SerializeField]
	protected bool m_ShowTrackID = true;

	[Header("VFX")]
	[SerializeField]
	protected Color m_WithinBounds = Color.green;

	[SerializeField]
	protected Color m_OutsideBounds = Color.red;

	[Header("Components")]
	[SerializeField]
	protected Grid m_Grid;

	[SerializeField]
	protected GridHandler m_GridHandler;

	[SerializeField]
	protected GearSpawner m_GearSpawner;

	[SerializeField]
	private TrainController m_TrainController;

	[SerializeField]
	private WeatherController m_WeatherController;

	[SerializeField]
	private PhysicsController m_PhysicsController;

	[SerializeField]
	private GearController m_GearController;

	[Header("Anchors")]
	[SerializeField]
	protected Transform m_SnapPiecesContainer;

	[SerializeField]
	protected Transform m_FreeStylePiecesContainer;

	[Header("Room Environment Related Anchors")]
	[SerializeField]
	protected Transform m_TableContainer;

	[SerializeField]
	protected Transform m_BlueprintTableContainer;

	[SerializeField]
	protected Transform m_RoomBackgroundContainer;

	[SerializeField]
	protected Transform m_BlueprintRoomBackgroundContainer;

	[SerializeField]
	protected GridLoader m_GridLoader;

	[SerializeField]
	protected GameObject m_ARShadowReceiver;

	[Header("Color Theme Components")]
	[SerializeField]
	protected BuilderModeThemeHandler m_BuilderModeThemehandler;

	[SerializeField]
	protected GridMeshChanger m_GridMeshChanger;

	/// <summary>
	/// These four callbacks are set to null by CleanUpCallbacks and by OnDestroy.
	/// </summary>
	public System.Action<GridObject> m_OnGridObjectAttached;

	public System.Action<GridObject> m_OnGridObjectDragged;

	public System.Action<GridObject> m_OnGridObjectRemoved;

	public System.Action m_OnStoreDataUpdated;

	protected bool m_IsBuildModeActive;

	/// <summary>
	/// Created, or reused if one already exists, by Initialize when initializeBuilderCamera is
	/// true. Most camera-related methods dereference it without a null check.
	/// </summary>
	protected BuilderCamera m_BuilderCamera;

	protected AmbienceController m_AmbienceController;

	/// <summary>
	/// Filled in by OnNotify when the auto loader reports that a LoopPayoffProb object has loaded.
	/// </summary>
	protected LoopPayoffProb m_LoopPayoff;

	[SerializeField]
	protected ResourceAssetLoader.AutoLoader m_LoopPayoffLoader;

	protected Vector3 m_InitialBuilderModeAnchorLocalPosition;

	/// <summary>
	/// Snapped objects in attach order. This list drives camera framing, store-pack counts, the
	/// cheer threshold and the toy limit. Adds are not checked for duplicates.
	/// </summary>
	protected List<GridObject> m_SnapGridObjects = new List<GridObject>();

	/// <summary>
	/// Free (non-snapping) objects. OnGridObjectAttachedToGrid adds an object only if it is not
	/// already present.
	/// </summary>
	protected List<GridObject> m_FreeGridObjects = new List<GridObject>();

	/// <summary>
	/// Objects currently being dragged. Entries can be destroyed objects, which the
	/// DraggedGridObjectsCount getter prunes.
	/// </summary>
	protected List<GridObject> m_DraggedGridObject = new List<GridObject>();

	protected List<GridObject> m_TouchedGridObject = new List<GridObject>();

	/// <summary>
	/// Rebuilt from scratch by each UpdateStorePackDatas call. The dictionary instance itself is
	/// kept and cleared, never replaced.
	/// </summary>
	protected Dictionary<string, StorePackData> m_StorePackDatas = new Dictionary<string, StorePackData>();

	/// <summary>
	/// IDs accumulate across HighlightGhostObjects calls and are added without a duplicate check.
	/// RemoveHighlightedGridObject removes one occurrence per call.
	/// </summary>
	private List<string> m_HighlightedGhostObjectsIDs = new List<string>();

	/// <summary>
	/// Ghosts shown through ShowGhostObject. UpdateScale rescales them, and HideVisibleGhostObjects
	/// empties the list.
	/// </summary>
	private List<GridObject> m_VisibleGhostObjects = new List<GridObject>();

	private Shader m_OverWorldMaterial;

	private StationHandler m_StationHandler = new StationHandler();

	/// <summary>
	/// Dirty flag. Attach, remove and out-of-grid events set it; Initialize and the GridLoaded
	/// notification clear it. SaveGrid writes the grid only while it is set.
	/// </summary>
	private bool m_HasBuilderModeChanged;

	private ParticleSystem m_BlueprintPayoffParticleSystem;

	/// <summary>
	/// Pack whose ambience loop was last started. An empty string means no ambience is selected.
	/// </summary>
	private string m_CurrentAmbiencePack;

	/// <summary>
	/// Checked only by UpdateCameraZoom.
	/// </summary>
	protected bool m_IsCameraAutoZooming = true;

	private bool m_NeedRoomEnvironment = true;

	/// <summary>
	/// Captured at the end of Initialize. UpdateRoomEnvironmentBasedOnMode offsets the grid visual
	/// from this position.
	/// </summary>
	private Vector3 m_InitialGridVisualLocalPosition = Vector3.zero;

	private AerialObjectsController m_AerialObjectsController;

	/// <summary>
	/// Pool of over-limit effects, handed to objects that exceed the toy limit. It is built once in
	/// Initialize under m_OverLimitVFXPoolAnchor.
	/// </summary>
	private VFXPool m_OverLimitVFXPool;

	private GameObject m_OverLimitVFXPoolAnchor;

	private Transform m_TableTransform;

	private RoomEnvironmentHandler m_RoomEnvironmentHandler;

	/// <summary>
	/// Kept so the mode-switch handler can be unsubscribed in CleanUpCallbacks and OnDestroy.
	/// SaveGrid also reads its GameMode.
	/// </summary>
	private GameUIController m_GameUIControllerToListen;

	/// <summary>
	/// Set by InitializeForGameScene. While true, CleanUpCallbacks does nothing unless it is
	/// forced.
	/// </summary>
	private bool m_HasInitializedForGameScene;

	/// <summary>
	/// Prefab assets loaded by PreloadBuilderModes, not scene instances. GetEmptyBuilderMode
	/// instantiates copies of them.
	/// </summary>
	private static BuilderMode m_IpadBuildMode;

	private static BuilderMode m_IphoneBuildMode;

	/// <summary>
	/// Read from the stored preference in Awake, defaulting to LOW. It selects the toy limit in
	/// CheckDecorationReachLimit.
	/// </summary>
	private Benchmark.BenchmarkQuality m_Quality;

	public string ID => m_ID;

	public Grid Grid => m_Grid;

	public GridMeshChanger GridMeshChanger => m_GridMeshChanger;

	public GridHandler GridHandler => m_GridHandler;

	public GearSpawner GearSpawner => m_GearSpawner;

	public GearController GearController => m_GearController;

	public Transform SnapPiecesContainer => m_SnapPiecesContainer;

	public Transform FreeStylePiecesContainer => m_FreeStylePiecesContainer;

	public bool CanEditGrid
	{
		get
		{
			return m_CanEditGrid;
		}
		set
		{
			m_CanEditGrid = value;
		}
	}

	public bool ShowTrackID => m_ShowTrackID;

	public BuilderCamera BuilderCamera => m_BuilderCamera;

	public TrainController TrainController => m_TrainController;

	public WeatherController WeatherController => m_WeatherController;

	public PhysicsController PhysicsController => m_PhysicsController;

	public List<GridObject> FreeGridObjects => m_FreeGridObjects;

	public bool IsBuildModeActive => m_IsBuildModeActive;

	public bool IsVisualLoaded => m_GridLoader.IsVisualLoaded;

	public Shader OverWorldMaterial => m_OverWorldMaterial;

	public List<GridObject> SnapGridObjects => m_SnapGridObjects;

	public LoopPayoffProb LoopPayoff => m_LoopPayoff;

	public AmbienceController AmbienceController => m_AmbienceController;

	public bool HasBuilderModeChanged
	{
		get
		{
			return m_HasBuilderModeChanged;
		}
		set
		{
			m_HasBuilderModeChanged = value;
		}
	}

	/// <summary>
	/// Removes destroyed entries from the live list before counting, walking backwards so RemoveAt
	/// does not shift unvisited items. Reading this property therefore changes m_DraggedGridObject.
	/// </summary>
	public int DraggedGridObjectsCount
	{
		get
		{
			if (m_DraggedGridObject.Count > 0)
			{
				for (int i = m_DraggedGridObject.Count - 1; i >= 0; i--)
				{
					if (m_DraggedGridObject[i] == null)
					{
						m_DraggedGridObject.RemoveAt(i);
					}
				}
			}
			return m_DraggedGridObject.Count;
		}
	}

	/// <summary>
	/// Prunes destroyed entries, then returns the live list itself, so callers that change the
	/// result change this builder's state.
	/// </summary>
	public List<GridObject> TouchedGridObject
	{
		get
		{
			for (int i = m_TouchedGridObject.Count - 1; i >= 0; i--)
			{
				if (m_TouchedGridObject[i] == null)
				{
					m_TouchedGridObject.RemoveAt(i);
				}
			}
			return m_TouchedGridObject;
		}
	}

	public StationHandler StationHandler => m_StationHandler;

	public GridLoader GridLoader => m_GridLoader;

	public bool IsBlueprint => m_GridLoader.IsBlueprint;

	/// <summary>
	/// Created lazily on first access and parented to this object. It is placed 50000 units along
	/// +x until a caller moves it.
	/// </summary>
	public ParticleSystem BlueprintGridObjectPlacementParticleSystem
	{
		get
		{
			if (m_BlueprintPayoffParticleSystem == null)
			{
				m_BlueprintPayoffParticleSystem = UnityEngine.Object.Instantiate(Resources.Load<ParticleSystem>("Prefabs/Blueprint/GridObjectPlacementPayoff"));
				m_BlueprintPayoffParticleSystem.transform.parent = base.transform;
				m_BlueprintPayoffParticleSystem.transform.position = Vector3.right * 50000f;
			}
			return m_BlueprintPayoffParticleSystem;
		}
	}

	public Vector3 InitialBuilderModeAnchorLocalPosition
	{
		get
		{
			return m_InitialBuilderModeAnchorLocalPosition;
		}
		set
		{
			m_InitialBuilderModeAnchorLocalPosition = value;
		}
	}

	public GameObject ARShadowReceiver => m_ARShadowReceiver;

	public bool IsCameraAutoZooming
	{
		get
		{
			return m_IsCameraAutoZooming;
		}
		set
		{
			m_IsCameraAutoZooming = value;
		}
	}

	/// <summary>
	/// Returns the pack with the largest positive item count, or an empty string if no pack has
	/// items. A later pack replaces the candidate only with a strictly larger count, so ties keep
	/// the one enumerated first. Example {A:2, B:5, C:5}: A is taken (2 &gt; 0), then B (5 &gt; 2),
	/// and C is skipped (5 is not &gt; 5), giving B.
	/// </summary>
	public string MajorityItemPack
	{
		get
		{
			string result = string.Empty;
			List<string> list = m_StorePackDatas.Keys.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				if (m_StorePackDatas[list[i]].m_ItemsOnGrid > 0 && (!m_StorePackDatas.ContainsKey(result) || m_StorePackDatas[list[i]].m_ItemsOnGrid > m_StorePackDatas[result].m_ItemsOnGrid))
				{
					result = list[i];
				}
			}
			return result;
		}
	}

	public Transform TableTransform
	{
		get
		{
			return m_TableTransform;
		}
		set
		{
			m_TableTransform = value;
		}
	}

	public RoomEnvironmentHandler RoomEnvironmentHandler
	{
		get
		{
			return m_RoomEnvironmentHandler;
		}
		set
		{
			m_RoomEnvironmentHandler = value;
		}
	}

	public bool NeedRoomEnvironment
	{
		get
		{
			return m_NeedRoomEnvironment;
		}
		set
		{
			m_NeedRoomEnvironment = value;
		}
	}

	public BuilderModeThemeHandler ThemeHandler => m_BuilderModeThemehandler;

	protected virtual void OnGUI()
	{
	}

	/// <summary>
	/// Builds a gold-ingots wagon on the current builder mode. The wagon is parented at its local
	/// origin and the builder is registered as its observer before LoadToGrid runs. A current
	/// builder mode must already be set, for example by LoadGrid.
	/// </summary>
	public static void CreateWagon()
	{
		GridObjectVehicle gridObjectVehicle = UnityEngine.Object.Instantiate(Resources.Load<GridObjectVehicle>("Prefabs/GridObjects/Wagons/BaseWagon"));
		gridObjectVehicle.BuilderMode = ToolProvider.GetCurrentBuilderMode();
		gridObjectVehicle.transform.parent = gridObjectVehicle.BuilderMode.transform;
		gridObjectVehicle.transform.localPosition = Vector3.zero;
		GameEnums.eWagonId eWagonId = GameEnums.eWagonId.GOLD_INGOTS;
		gridObjectVehicle.InitializeTrain(eWagonId.ToString());
		gridObjectVehicle.RegisterObserver(gridObjectVehicle.BuilderMode);
		gridObjectVehicle.LoadToGrid(false, false);
	}

	protected virtual void Awake()
	{
		// Falls back to the first AutoLoader among the children when none is assigned. Registering
		// makes OnNotify receive its AUTO_LOAD_COMPLETE notification.
		if (m_LoopPayoffLoader == null)
		{
			m_LoopPayoffLoader = GetComponentInChildren<ResourceAssetLoader.AutoLoader>();
		}
		if (m_LoopPayoffLoader != null)
		{
			m_LoopPayoffLoader.RegisterObserver(this);
		}
		int quality = UserPreferences.Load<int>("ANDROID_QUALITY", Benchmark.BenchmarkQuality.LOW);
		m_Quality = (Benchmark.BenchmarkQuality)quality;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clears the station list before m_StationHandler is set to null, since the handler cannot
		// be reached afterward.
		m_StationHandler.WagonForStationList.Clear();
		m_GridLoader.UnregisterObserver(this);
		m_TrainController = null;
		m_WeatherController = null;
		m_StationHandler = null;
		// Unregisters only when the ToolProvider entry under m_ID is this instance, so another
		// builder registered later under the same ID stays registered.
		if (ToolProvider.GetBuilderMode(m_ID) != null && ToolProvider.GetBuilderMode(m_ID) == this)
		{
			ToolProvider.RemoveBuilderMode(m_ID);
		}
		m_OnGridObjectAttached = null;
		m_OnGridObjectDragged = null;
		m_OnGridObjectRemoved = null;
		m_OnStoreDataUpdated = null;
		// The lists are set to null here, so list-based members must not be called on this
		// instance after destruction.
		if (m_SnapGridObjects != null)
		{
			m_SnapGridObjects.Clear();
			m_SnapGridObjects = null;
		}
		if (m_FreeGridObjects != null)
		{
			m_FreeGridObjects.Clear();
			m_FreeGridObjects = null;
		}
		if (m_DraggedGridObject != null)
		{
			m_DraggedGridObject.Clear();
			m_DraggedGridObject = null;
		}
		if (m_TouchedGridObject != null)
		{
			m_TouchedGridObject.Clear();
			m_TouchedGridObject = null;
		}
		if (m_VisibleGhostObjects != null)
		{
			m_VisibleGhostObjects.Clear();
			m_VisibleGhostObjects = null;
		}
		if (m_HighlightedGhostObjectsIDs != null)
		{
			m_HighlightedGhostObjectsIDs.Clear();
			m_HighlightedGhostObjectsIDs = null;
		}
		if (m_GameUIControllerToListen != null)
		{
			m_GameUIControllerToListen.m_OnModeSwitch -= UpdateRoomEnvironmentBasedOnMode;
		}
	}

	/// <summary>
	/// Only entries of type TRAIN that have an Engine component can match. Destroyed entries are
	/// skipped.
	/// </summary>
	public bool IsObjectDragged(GameEnums.eEngineId engineID)
	{
		for (int i = 0; i < m_DraggedGridObject.Count; i++)
		{
			if (!(m_DraggedGridObject[i] != null) || m_DraggedGridObject[i].GridObjectType != GameEnums.eGridObjectType.TRAIN)
			{
				continue;
			}
			Engine engine = m_DraggedGridObject[i].GetComponent<Engine>();
			if (engine != null && engine.EngineId == engineID)
			{
				return true;
			}
		}
		return false;
	}

	public void CleanUpCallbacks(bool clearEvenIfInitializedInGameScene = false)
	{
		// After InitializeForGameScene, only a call with clearEvenIfInitializedInGameScene set
		// clears anything. A clearing call resets the flag, so the next unforced call clears
		// again.
		if (!m_HasInitializedForGameScene || clearEvenIfInitializedInGameScene)
		{
			m_OnGridObjectAttached = null;
			m_OnGridObjectDragged = null;
			m_OnGridObjectRemoved = null;
			m_OnStoreDataUpdated = null;
			if (m_BuilderCamera != null)
			{
				m_BuilderCamera.CleanUpCallbacks();
			}
			if (m_GearSpawner != null)
			{
				m_GearSpawner.CleanupCallbacks();
			}
			if (m_GameUIControllerToListen != null)
			{
				m_GameUIControllerToListen.m_OnModeSwitch -= UpdateRoomEnvironmentBasedOnMode;
			}
			m_HasInitializedForGameScene = false;
		}
	}

	/// <summary>
	/// Must run before GetEmptyBuilderMode, which instantiates the prefabs loaded here.
	/// </summary>
	public static void PreloadBuilderModes()
	{
		m_IpadBuildMode = Resources.Load<BuilderMode>("Prefabs/BuilderMode/BuilderModeIPad");
		m_IphoneBuildMode = Resources.Load<BuilderMode>("Prefabs/BuilderMode/BuilderModeIPhone");
	}

	public static BuilderMode GetEmptyBuilderMode()
	{
		BuilderMode builderMode = null;
		// BuilderTrayLayoutMode 0 selects the iPad prefab; any other value selects the iPhone
		// prefab. The returned copy is not initialized.
		builderMode = ((Global.Device.BuilderTrayLayoutMode != 0) ? UnityEngine.Object.Instantiate(m_IphoneBuildMode) : UnityEngine.Object.Instantiate(m_IpadBuildMode));
		if (builderMode == null)
		{
			Debug.LogError("Could not create empty builder mode!");
		}
		return builderMode;
	}

	public void Initialize(string builderId, bool disableCameraOnStart = false, bool initializeBuilderCamera = true)
	{
		// Registering as an observer first lets the GridLoaded notification reach OnNotify once a
		// load starts.
		m_GridLoader.RegisterObserver(this);
		m_ID = builderId;
		m_HasBuilderModeChanged = false;
		// A builder with the ID "EmptyBuilder" is never added to the ToolProvider registry.
		if (m_ID != "EmptyBuilder")
		{
			ToolProvider.AddBuilderMode(m_ID, this);
		}
		if (initializeBuilderCamera)
		{
			if (m_BuilderCamera == null)
			{
				m_BuilderCamera = UnityEngine.Object.Instantiate(Resources.Load<BuilderCamera>("Prefabs/BuilderMode/BuilderCamera"));
			}
			// The camera is reparented with an identity local transform each call, so a reused
			// camera is reset too.
			m_BuilderCamera.transform.parent = base.transform;
			m_BuilderCamera.transform.localPosition = Vector3.zero;
			m_BuilderCamera.transform.localRotation = default(Quaternion);
			m_BuilderCamera.transform.localScale = Vector3.one;
			m_BuilderCamera.InitializeCamera(m_Grid, m_GridHandler);
			GridHandler.BuildCamera = m_BuilderCamera.Camera;
			SetBuilderCameraStatus(!disableCameraOnStart);
			RegisterObserver(m_BuilderCamera);
		}
		if (m_OverWorldMaterial == null)
		{
			m_OverWorldMaterial = Shader.Find(Global.UI.WORLD_OVER_MATERIAL);
		}
		if (m_TrainController == null)
		{
			m_TrainController = GetComponentInChildren<TrainController>();
		}
		if (m_TrainController != null)
		{
			m_TrainController.Initialize();
		}
		if (m_WeatherController == null)
		{
			m_WeatherController = GetComponentInChildren<WeatherController>();
		}
		// Gear progress is loaded only when a FlowManager exists, defaulting to 0 collected and 3
		// needed. The confirmed count starts equal to the collected count.
		if (!FlowManager.IsInstanceNull)
		{
			m_GearController.CollectedGears = SaveManager.Instance.Load("GearCollected", 0);
			m_GearController.GearsCollectedConfirmed = m_GearController.CollectedGears;
			m_GearController.GearsNeeded = SaveManager.Instance.Load("GearNeeded", 3);
			if (m_GearSpawner != null)
			{
				m_GearSpawner.Initialize();
			}
		}
		if (m_ARShadowReceiver != null)
		{
			m_ARShadowReceiver.SetActive(false);
		}
		// A new anchor object is created on every call. The pool is built only when absent, so it
		// stays bound to the anchor from the first call.
		m_OverLimitVFXPoolAnchor = new GameObject("OverLimitVFXPoolContainer");
		m_OverLimitVFXPoolAnchor.transform.SetParent(base.transform);
		m_OverLimitVFXPoolAnchor.transform.localPosition = Vector3.zero;
		m_OverLimitVFXPoolAnchor.transform.localScale = Vector3.one;
		m_OverLimitVFXPoolAnchor.transform.localEulerAngles = Vector3.zero;
		if (m_OverLimitVFXPool == null)
		{
			m_OverLimitVFXPool = new VFXPool();
			m_OverLimitVFXPool.Initialize("Prefabs/VFX/OverLimitEffect", m_OverLimitVFXPoolAnchor.transform);
		}
		m_BuilderModeThemehandler.Initialize(this);
		m_GridMeshChanger.Initialized(m_Grid.GridVisual);
		m_InitialGridVisualLocalPosition = m_Grid.GridVisual.transform.localPosition;
	}

	/// <summary>
	/// Must follow Initialize, because the camera, theme handler and gear spawner are used without
	/// null checks. The ambience controller is created once, as a sibling placed 0.15 below this
	/// object.
	/// </summary>
	public void InitializeForGameScene(GameUIController gameUIController = null, bool playIntroSequence = false, float introDuration = 0f)
	{
		if (m_AmbienceController == null)
		{
			m_AmbienceController = UnityEngine.Object.Instantiate(Resources.Load<AmbienceController>("Prefabs/Ambience/AmbienceController"));
			m_AmbienceController.transform.parent = base.transform.parent;
			m_AmbienceController.transform.localPosition = base.transform.localPosition + new Vector3(0f, -0.15f, 0f);
			m_AmbienceController.transform.localEulerAngles = Vector3.zero;
			m_AmbienceController.Init(playIntroSequence, introDuration);
		}
		// Outside blueprints the camera frames the snapped objects. In blueprints the ghosts are
		// hidden instead, after a delay.
		if (!IsBlueprint)
		{
			m_BuilderCamera.UpdateCamera(m_SnapGridObjects);
		}
		if (IsBlueprint)
		{
			HideGhostTiles();
			HideGhostFreeObjects();
		}
		StartAerialController();
		UpdateAmbienceSFX();
		if (ToolProvider.GridPainter != null)
		{
			ToolProvider.GridPainter.m_OnPaintingStarted += OnGridPainterChangedObject;
		}
		NotifyObservers(new sNotification("StartInactivity", this));
		m_BuilderModeThemehandler.InitializeForGameScene(gameUIController);
		m_GearSpawner.InitializeForGameScene(gameUIController);
		VerifyRoomEnvironmentSetup();
		// The handler is removed before it is added, so repeated calls leave one subscription.
		if (gameUIController != null)
		{
			m_GameUIControllerToListen = gameUIController;
			m_GameUIControllerToListen.m_OnModeSwitch -= UpdateRoomEnvironmentBasedOnMode;
			m_GameUIControllerToListen.m_OnModeSwitch += UpdateRoomEnvironmentBasedOnMode;
		}
		m_GearSpawner.ShowGearVisualOnGrid();
		m_HasInitializedForGameScene = true;
	}

	/// <summary>
	/// Outside blueprints a stray object always falls. In a blueprint, an object not over any tile
	/// falls, and a non-toy over a tile jiggles. A toy jiggles only if the tile's snapped object
	/// has an active terrain component. For a multi-terrain component, the terrain at the tile's
	/// own centre must also exist and be active.
	/// </summary>
	public void OnGridObjectOutsideOfGrid(GridObject gridObject)
	{
		if (!(gridObject != null))
		{
			return;
		}
		m_HasBuilderModeChanged = true;
		// Removing the object runs the camera, pack-count and ambience updates before the
		// animation starts.
		RemoveGridObjectFromList(gridObject);
		if (IsBlueprint)
		{
			Tile tileFromWorldPosition = m_GridHandler.GetTileFromWorldPosition(gridObject.transform.position);
			bool isValidSpot = tileFromWorldPosition != null;
			if (tileFromWorldPosition != null && gridObject.GridObjectType == GameEnums.eGridObjectType.TOY)
			{
				isValidSpot = false;
				if (tileFromWorldPosition.SnappedObject != null && tileFromWorldPosition.SnappedObject.TerrainComponent != null && tileFromWorldPosition.SnappedObject.TerrainComponent.gameObject.activeSelf)
				{
					isValidSpot = true;
					if (tileFromWorldPosition.SnappedObject.TerrainComponent is MultiTerrainComponent multiTerrainComponent)
					{
						TerrainComponent terrainFromWorldPosition = multiTerrainComponent.GetTerrainFromWorldPosition(tileFromWorldPosition.transform.position);
						isValidSpot = (terrainFromWorldPosition != null && terrainFromWorldPosition.gameObject.activeSelf);
					}
				}
			}
			if (isValidSpot)
			{
				GridObjectJiggle(gridObject);
			}
			else
			{
				GridObjectFall(gridObject);
			}
		}
		else
		{
			GridObjectFall(gridObject);
		}
	}

	protected void GridObjectFall(GridObject gridObject)
	{
		// The object drops 10 units along world y over 0.6 s on a ghost tile, or 1 s otherwise,
		// and is destroyed when the tween completes.
		bool isGhostTile = gridObject.AssociatedTile != null && gridObject.AssociatedTile.IsInGhostState;
		Vector3 endValue = gridObject.transform.position + new Vector3(0f, -10f, 0f);
		gridObject.transform.DOMove(endValue, isGhostTile ? 0.6f : 1f).SetEase(Ease.InQuad).OnComplete(gridObject.DestroyGridObject);
	}

	protected void GridObjectJiggle(GridObject gridObject)
	{
		// Rotates +15, -30, +30 and -15 degrees about world z, a net zero over 0.6 s. It then
		// shrinks to zero over 0.2 s and destroys the object; the wrong-piece sound plays at the
		// start.
		DOTween.Sequence().Append(gridObject.transform.DORotate(Vector3.forward * 15f, 0.1f, RotateMode.WorldAxisAdd).SetEase(Ease.Linear)).Append(gridObject.transform.DORotate(Vector3.forward * -30f, 0.2f, RotateMode.WorldAxisAdd).SetEase(Ease.OutQuad))
			.Append(gridObject.transform.DORotate(Vector3.forward * 30f, 0.2f, RotateMode.WorldAxisAdd).SetEase(Ease.OutQuad))
			.Append(gridObject.transform.DORotate(Vector3.forward * -15f, 0.1f, RotateMode.WorldAxisAdd).SetEase(Ease.OutQuad))
			.Append(gridObject.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.OutQuad).OnComplete(gridObject.DestroyGridObject));
		AudioManager.Instance.PlaySFX("TRSB_BP_WrongPiece", false);
	}

	public void OnGridObjectAttachedToGrid(GridObject gridObject)
	{
		m_HasBuilderModeChanged = true;
		// Snapped objects are appended without a duplicate check, while free objects are checked
		// before adding.
		if (gridObject.IsSnappingToGrid)
		{
			m_SnapGridObjects.Add(gridObject);
			// The cheer plays on every snapped attach at or above the threshold, and only in
			// BuilderView. Example on the non-zero layout: the 40th snapped object and each one
			// after it trigger the cheer.
			int maxSnappedGridObjects = (Global.Device.BuilderTrayLayoutMode == 0) ? IPAD_MAX_SNAPPED_GRID_OBJECT : IPHONE_MAX_SNAPPED_GRID_OBJECT;
			if (m_SnapGridObjects.Count >= maxSnappedGridObjects && !FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView != null && FlowManager.Instance.CurrentView is BuilderView)
			{
				VOController.PlayCheerVo();
			}
			if (!IsBlueprint)
			{
				m_BuilderCamera.UpdateCamera(m_SnapGridObjects);
			}
		}
		else if (!m_FreeGridObjects.Contains(gridObject))
		{
			m_FreeGridObjects.Add(gridObject);
		}
		// Pack counts are rebuilt before the ambience update, which reads them, and before the
		// attach callback and the limit check run.
		UpdateStorePackDatas();
		UpdateAmbienceSFX();
		if (m_OnGridObjectAttached != null)
		{
			m_OnGridObjectAttached(gridObject);
		}
		// The object is already in its list at this point, so it counts toward the limit that
		// removes it.
		if (CheckDecorationReachLimit(gridObject))
		{
			gridObject.StartOverLimitDeletionProcess(m_OverLimitVFXPool.GetNext());
		}
	}

	public void RemoveGridObjectFromList(GridObject gridObject, bool updateCamera = true)
	{
		m_HasBuilderModeChanged = true;
		if (gridObject.IsSnappingToGrid)
		{
			if (m_SnapGridObjects.Contains(gridObject))
			{
				m_SnapGridObjects.Remove(gridObject);
			}
			if (!IsBlueprint)
			{
				// A caller removing many objects can pass updateCamera false. The camera still
				// reframes when the last snapped object is removed and the list becomes empty.
				if (updateCamera || m_SnapGridObjects.Count == 0)
				{
					m_BuilderCamera.UpdateCamera(m_SnapGridObjects);
				}
			}
		}
		else
		{
			RemoveFreeGridObjectFromList(gridObject);
		}
		UpdateStorePackDatas();
		UpdateAmbienceSFX();
		if (m_OnGridObjectRemoved != null)
		{
			m_OnGridObjectRemoved(gridObject);
		}
	}

	public void RemoveFreeGridObjectFromList(GridObject gridObject)
	{
		if (m_FreeGridObjects != null && m_FreeGridObjects.Contains(gridObject))
		{
			m_FreeGridObjects.Remove(gridObject);
		}
	}

	public void OnGridObjectDragged(GridObject gridObject)
	{
		// Depends on ToolProvider.GetGameUIController() returning a controller. Inactivity
		// tracking is not stopped while a tray hint is playing.
		if (!ToolProvider.GetGameUIController().TrayController.ScrollItemController.HintIsPlaying)
		{
			NotifyObservers(new sNotification("StopInactivity", this));
		}
		if (!m_DraggedGridObject.Contains(gridObject))
		{
			m_DraggedGridObject.Add(gridObject);
		}
		if (!IsBlueprint)
		{
			// The camera drag receives the snapped count and the whole dragged list, not only this
			// object.
			m_BuilderCamera.DragCamera(m_SnapGridObjects.Count, m_DraggedGridObject);
		}
		m_BuilderCamera.SetHighLightedCameraStatus(true);
		if (m_OnGridObjectDragged != null)
		{
			m_OnGridObjectDragged(gridObject);
		}
	}

	public void OnGridObjectDragEnded(GridObject gridObject)
	{
		NotifyObservers(new sNotification("StartInactivity", this));
		if (m_DraggedGridObject.Contains(gridObject))
		{
			m_DraggedGridObject.Remove(gridObject);
		}
		if (!IsBlueprint)
		{
			m_BuilderCamera.StopCameraDrag();
		}
		// Dropping a free object reframes the camera. Snapped objects reframe through the attach
		// or remove path instead.
		if (!gridObject.IsSnappingToGrid && !IsBlueprint)
		{
			m_BuilderCamera.UpdateCamera(m_SnapGridObjects);
		}
		// The highlighted camera stays on until every concurrent drag has ended.
		if (m_DraggedGridObject.Count <= 0)
		{
			m_BuilderCamera.SetHighLightedCameraStatus(false);
		}
	}

	public void LoadGrid(bool firstInstallBlueprintSetup = false, bool setAsCurrentBuilderMode = true, bool unloadUnusedAssets = true)
	{
		// The grid is loaded while this object is unparented at the world origin, with zero
		// rotation and unit scale. The saved parent and local transform are restored afterward.
		Transform parent = base.transform.parent;
		Vector3 localPosition = base.transform.localPosition;
		Vector3 localEulerAngles = base.transform.localEulerAngles;
		Vector3 localScale = base.transform.localScale;
		base.transform.SetParent(null);
		base.transform.position = Vector3.zero;
		base.transform.localEulerAngles = Vector3.zero;
		base.transform.localScale = Vector3.one;
		if (setAsCurrentBuilderMode)
		{
			ToolProvider.SetCurrentBuilderMode(this);
		}
		m_GridLoader.LoadGrid(false, firstInstallBlueprintSetup, unloadUnusedAssets);
		// In blueprints the blueprint controller is reset after the grid has loaded.
		if (IsBlueprint)
		{
			SingletonComponent<BlueprintController>.Instance.Reset();
		}
		base.transform.SetParent(parent);
		base.transform.localPosition = localPosition;
		base.transform.localEulerAngles = localEulerAngles;
		base.transform.localScale = localScale;
		m_WeatherController.Enable();
		m_GearSpawner.HideGearOnGrid();
	}

	public void LoadEmptyGrid()
	{
		m_GridLoader.LoadEmptyGrid();
	}

	/// <summary>
	/// Needs m_GameUIControllerToListen, which InitializeForGameScene sets when given a controller.
	/// Nothing is saved in AR mode. Before FTUX completes, saving happens only with saveDuringFTUX.
	/// </summary>
	public void SaveGrid(bool saveGearInfo = true, bool saveDuringFTUX = false)
	{
		if (m_GameUIControllerToListen.GameMode == GameEnums.eGameMode.AR_MODE)
		{
			return;
		}
		if (!SaveManager.Instance.Load("FTUX_COMPLETED", false) && !saveDuringFTUX)
		{
			return;
		}
		// The grid is written only when something changed, but LastSavedBuilderId is stored on
		// every call that passes the checks above.
		if (m_HasBuilderModeChanged)
		{
			m_GridLoader.SaveGrid(saveGearInfo);
		}
		SaveManager.Instance.Save("LastSavedBuilderId", m_ID);
	}

	public void ClearGrid(bool unloadUnusedObjects = true)
	{
		m_GridLoader.ClearGrid(unloadUnusedObjects);
		m_WeatherController.Disable();
	}

	/// <summary>
	/// Room decorations are made visible whether isActive is true or false.
	/// </summary>
	public void ActivateBuildMode(bool isActive)
	{
		m_IsBuildModeActive = isActive;
		if (m_RoomEnvironmentHandler != null)
		{
			m_RoomEnvironmentHandler.SetDecorationVisibility(true);
		}
	}

	public void UpdateCameraZoom(float customSpeedRatio = -1f)
	{
		// A customSpeedRatio of -1 is passed through unchanged to UpdateCamera.
		if (m_BuilderCamera != null && !IsBlueprint && m_IsCameraAutoZooming)
		{
			m_BuilderCamera.UpdateCamera(m_SnapGridObjects, customSpeedRatio);
		}
	}

	public Color GetHighlightColor(bool inGridBounds)
	{
		if (!inGridBounds)
		{
			return m_OutsideBounds;
		}
		return m_WithinBounds;
	}

	public void SetBuilderCameraStatus(bool isActivated)
	{
		// Disables the camera component and its GameObject together. Enabling also restarts
		// inactivity tracking.
		m_BuilderCamera.Camera.enabled = isActivated;
		m_BuilderCamera.gameObject.SetActive(isActivated);
		if (isActivated)
		{
			NotifyObservers(new sNotification("StartInactivity", this));
		}
	}

	/// <summary>
	/// Applies scaleRatio to the vertical scale of snapped objects, free objects and visible
	/// ghosts. For trains, a ratio of 0.05 or more reactivates them and sets a y scale; example:
	/// 0.5 gives (1, 0.5, 1). Below 0.05, active trains collapse to zero scale but stay active, and
	/// inactive ones are left alone.
	/// </summary>
	public void UpdateScale(float scaleRatio)
	{
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			if (m_SnapGridObjects[i] != null)
			{
				m_SnapGridObjects[i].UpdateVerticalScale(scaleRatio);
			}
		}
		for (int j = 0; j < m_FreeGridObjects.Count; j++)
		{
			if (m_FreeGridObjects[j] != null)
			{
				m_FreeGridObjects[j].UpdateVerticalScale(scaleRatio);
			}
		}
		List<BasicTrain> trainsOnGrid = m_TrainController.TrainsOnGrid;
		for (int k = 0; k < trainsOnGrid.Count; k++)
		{
			if (trainsOnGrid[k] != null)
			{
				if (scaleRatio >= 0.05f)
				{
					if (!trainsOnGrid[k].gameObject.activeSelf)
					{
						trainsOnGrid[k].gameObject.SetActive(true);
					}
					Vector3 localScale = new Vector3(1f, 1f * scaleRatio, 1f);
					trainsOnGrid[k].transform.localScale = localScale;
				}
				else if (trainsOnGrid[k].gameObject.activeSelf)
				{
					Vector3 localScale2 = new Vector3(0f, 0f, 0f);
					trainsOnGrid[k].transform.localScale = localScale2;
				}
			}
		}
		for (int m = 0; m < m_VisibleGhostObjects.Count; m++)
		{
			if (m_VisibleGhostObjects[m] != null)
			{
				m_VisibleGhostObjects[m].UpdateVerticalScale(scaleRatio);
			}
		}
	}

	/// <summary>
	/// Returns tiles with nothing snapped, in grid order.
	/// </summary>
	public List<Tile> GetEmptyTiles()
	{
		List<Tile> tileList = m_GridHandler.Grid.TileList;
		List<Tile> list = new List<Tile>();
		for (int i = 0; i < tileList.Count; i++)
		{
			if (tileList[i].SnappedObject == null)
			{
				list.Add(tileList[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Keeps tiles whose centre falls in the central viewport box from 0.15 to 0.85 on both axes.
	/// </summary>
	public List<Tile> GetTileOnScreen(List<Tile> tiles)
	{
		List<Tile> list = new List<Tile>();
		for (int i = 0; i < tiles.Count; i++)
		{
			if (isInScreenRation(tiles[i].transform.position, 0.15f, 0.85f))
			{
				list.Add(tiles[i]);
			}
		}
		return list;
	}

	public List<Tile> GetAllTilesOnScreen()
	{
		return GetTileOnScreen(m_GridHandler.GridTiles);
	}

	/// <summary>
	/// Uses one-based numbering, but the check requires Count &gt; index, so it accepts 1 through
	/// Count-1. Example with 10 tiles: index 1 gives [0], index 9 gives [8], and index 0 or 10
	/// gives null.
	/// </summary>
	public Tile GetTileByIndex(int index)
	{
		int zeroBasedIndex = index - 1;
		if (zeroBasedIndex >= 0 && m_GridHandler.GridTiles.Count > index)
		{
			return m_GridHandler.GridTiles[zeroBasedIndex];
		}
		return null;
	}

	/// <summary>
	/// Walks backwards and removes destroyed entries from the caller's list, so the input is
	/// changed. The result comes out in reverse order.
	/// </summary>
	public List<GridObject> GetGridObjectInScreen(List<GridObject> gridObjects)
	{
		List<GridObject> list = new List<GridObject>();
		if (gridObjects == null || gridObjects.Count == 0)
		{
			return list;
		}
		for (int i = gridObjects.Count - 1; i >= 0; i--)
		{
			if (gridObjects[i] != null)
			{
				if (isInScreenRation(gridObjects[i].transform.position, 0.15f, 0.85f))
				{
					list.Add(gridObjects[i]);
				}
			}
			else
			{
				gridObjects.RemoveAt(i);
			}
		}
		return list;
	}

	/// <summary>
	/// Both bounds are inclusive on x and y. The viewport z (depth) is not checked.
	/// </summary>
	public bool isInScreenRation(Vector3 pos, float minRangeRatio = 0f, float MaxRangeRatio = 1f)
	{
		Vector3 viewportPoint = BuilderCamera.Camera.WorldToViewportPoint(pos);
		if (viewportPoint.x <= MaxRangeRatio && viewportPoint.x >= minRangeRatio && viewportPoint.y <= MaxRangeRatio)
		{
			return viewportPoint.y >= minRangeRatio;
		}
		return false;
	}

	/// <summary>
	/// Only snapped track pieces with at least one bumper are examined. Each connecting anchor's
	/// connector position that lies inside the grid and lands on an empty tile contributes that
	/// tile through AddIfNewAndValid.
	/// </summary>
	public List<Tile> GetEmptyTilesNextToBumpers()
	{
		List<Tile> tileList = m_GridHandler.Grid.TileList;
		List<Tile> list = new List<Tile>();
		for (int i = 0; i < tileList.Count; i++)
		{
			if (!(tileList[i].SnappedObject != null))
			{
				continue;
			}
			TrackPieceComponent trackComponent = (TrackPieceComponent)tileList[i].SnappedObject.GetGridComponent(typeof(TrackPieceComponent));
			if (!(trackComponent != null) || trackComponent.Bumpers.Count <= 0)
			{
				continue;
			}
			for (int j = 0; j < trackComponent.ConnectingAnchorList.Count; j++)
			{
				Vector3 position = trackComponent.ConnectingAnchorList[j].m_GridConnector.transform.position;
				if (m_GridHandler.IsPointWithinGridBound(position))
				{
					Tile tileFromWorldPosition = m_GridHandler.GetTileFromWorldPosition(position);
					if (tileFromWorldPosition != null && tileFromWorldPosition.SnappedObject == null)
					{
						list.AddIfNewAndValid(tileFromWorldPosition);
					}
				}
			}
		}
		return list;
	}

	public void SetActiveTouchHandler(bool activate)
	{
		if (activate)
		{
			m_BuilderCamera.BuilderCameraTouchHander.ActivateTouch();
		}
		else
		{
			m_BuilderCamera.BuilderCameraTouchHander.DeactivateTouch();
		}
	}

	public List<T> GetAllGridObjectComponentsOfType<T>(bool isSnapped) where T : GridObjectComponent
	{
		List<T> list = new List<T>();
		// isSnapped selects which list is scanned; objects without a component of type T are
		// skipped.
		List<GridObject> gridObjects = isSnapped ? m_SnapGridObjects : m_FreeGridObjects;
		for (int i = 0; i < gridObjects.Count; i++)
		{
			T gridComponent = gridObjects[i].GetGridComponent<T>();
			if (gridComponent != null)
			{
				list.Add(gridComponent);
			}
		}
		return list;
	}

	/// <summary>
	/// Blueprint only. For TOY, every free object of that type shows its ghost. For TERRAIN, every
	/// tile ghost with a terrain component is shown. For TRACK or STUNT, tile ghosts of the same
	/// type are shown. Other types show nothing.
	/// </summary>
	public void ShowGhostObject(string objectID, GameEnums.eGridObjectType gridObjectType)
	{
		if (!IsBlueprint)
		{
			return;
		}
		if (gridObjectType == GameEnums.eGridObjectType.TOY)
		{
			for (int i = 0; i < m_FreeGridObjects.Count; i++)
			{
				GridObject gridObject = m_FreeGridObjects[i];
				if (gridObject.GridObjectType == gridObjectType)
				{
					gridObject.ShowGhost(0f, null, gridObjectType);
					m_VisibleGhostObjects.AddIfNewAndValid(gridObject);
				}
			}
			return;
		}
		foreach (Tile gridTile in m_GridHandler.GridTiles)
		{
			if (gridTile.GhostObject == null)
			{
				continue;
			}
			if (gridObjectType == GameEnums.eGridObjectType.TERRAIN)
			{
				if (gridTile.GhostObject.TerrainComponent != null)
				{
					ShowGhostForTile(gridTile, gridObjectType);
				}
				continue;
			}
			if (gridObjectType != GameEnums.eGridObjectType.TRACK && gridObjectType != GameEnums.eGridObjectType.STUNT)
			{
				continue;
			}
			if (gridTile.GhostObject.GridObjectType == gridObjectType)
			{
				ShowGhostForTile(gridTile, gridObjectType);
			}
		}
	}

	public void HighlightGhostObjects(string objectID, GameEnums.eGridObjectType gridObjectType)
	{
		if (!IsBlueprint)
		{
			return;
		}
		// "HideMe" is not recorded, but the highlight refresh below still runs for it.
		if (objectID != "HideMe")
		{
			m_HighlightedGhostObjectsIDs.Add(objectID);
		}
		// Toys are highlighted from the accumulated ID list, not only the current objectID.
		if (gridObjectType == GameEnums.eGridObjectType.TOY)
		{
			for (int i = 0; i < m_FreeGridObjects.Count; i++)
			{
				GridObject gridObject = m_FreeGridObjects[i];
				bool highlighted = m_HighlightedGhostObjectsIDs.Contains(gridObject.ObjectID);
				gridObject.SetGhostHighlight(highlighted);
			}
			return;
		}
		// Each ghost object is assumed to have a terrain component; tiles without a ghost are
		// skipped.
		foreach (Tile gridTile in m_GridHandler.GridTiles)
		{
			if (gridTile.GhostObject == null)
			{
				continue;
			}
			// Terrain highlighting compares each terrain type's asset name with the current
			// objectID only. A multi-terrain ghost sets each of its terrains separately.
			if (gridObjectType == GameEnums.eGridObjectType.TERRAIN)
			{
				if (gridTile.GhostObject.TerrainComponent is MultiTerrainComponent multiTerrainComponent)
				{
					foreach (TerrainComponent terrain in multiTerrainComponent.Terrains)
					{
						terrain.SetGhostHighlight(terrain.TerrainType.ToString().EnumToAssetName() == objectID);
					}
				}
				else if (gridTile.GhostObject.TerrainComponent.TerrainType.ToString().EnumToAssetName() == objectID)
				{
					gridTile.GhostObject.SetGhostHighlight(true);
				}
				else
				{
					gridTile.GhostObject.SetGhostHighlight(false);
				}
			}
			else if (m_HighlightedGhostObjectsIDs.Contains(gridTile.GhostObject.ObjectID))
			{
				gridTile.GhostObject.SetGhostHighlight(true);
			}
			else if (gridTile.GhostObject.TerrainComponent is MultiTerrainComponent multiTerrainComponent2)
			{
				foreach (TerrainComponent terrain2 in multiTerrainComponent2.Terrains)
				{
					terrain2.SetGhostHighlight(terrain2.TerrainType.ToString().EnumToAssetName() == objectID);
				}
			}
			else if (gridTile.GhostObject.TerrainComponent.TerrainType.ToString().EnumToAssetName() == objectID)
			{
				gridTile.GhostObject.SetGhostHighlight(true);
			}
			else
			{
				gridTile.GhostObject.SetGhostHighlight(false);
			}
		}
	}

	public void HideVisibleGhostObjects(GameEnums.eGridObjectType gridObjectType)
	{
		if (!IsBlueprint)
		{
			return;
		}
		// Hides ghosts of the given type, or any ghost with a terrain component when the type is
		// TERRAIN. The whole list is cleared afterward, whichever entries matched.
		foreach (GridObject visibleGhostObject in m_VisibleGhostObjects)
		{
			if (visibleGhostObject.GridObjectType == gridObjectType || (gridObjectType == GameEnums.eGridObjectType.TERRAIN && visibleGhostObject.TerrainComponent != null))
			{
				visibleGhostObject.HideGhost(0f, null, gridObjectType);
			}
		}
		m_VisibleGhostObjects.Clear();
	}

	public void ShowAllGhostObjects()
	{
		if (IsBlueprint)
		{
			ShowGhostTiles();
			ShowGhostFreeObjects();
		}
	}

	/// <summary>
	/// Counts only snapped objects. Non-terrain objects count toward the pack that PackDefinition
	/// reports, excluding DEFAULT_TERRAINS_AND_TRACKS. Terrains count only when their type appears
	/// in TERRAIN_TYPES_TO_PACKS. Example: two snapped items from pack P plus one mapped terrain of
	/// pack Q give {P:2, Q:1}.
	/// </summary>
	public void UpdateStorePackDatas()
	{
		m_StorePackDatas.Clear();
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			GridObject gridObject = m_SnapGridObjects[i];
			if (gridObject.GridObjectType != GameEnums.eGridObjectType.TERRAIN)
			{
				string name = Singleton<PackDefinition>.Instance.GetPackForItem(gridObject.ObjectID.AssetNameToEnum()).Name;
				if (name != "DEFAULT_TERRAINS_AND_TRACKS")
				{
					HandleStorePackDataAddition(name);
				}
			}
			else if (gridObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN && gridObject.TerrainComponent != null)
			{
				GameEnums.eTerrainType terrainType = gridObject.TerrainComponent.TerrainType;
				if (Global.BuilderModeSaveData.TERRAIN_TYPES_TO_PACKS.ContainsKey(terrainType))
				{
					string packName = Global.BuilderModeSaveData.TERRAIN_TYPES_TO_PACKS[terrainType];
					HandleStorePackDataAddition(packName);
				}
			}
		}
		if (m_OnStoreDataUpdated != null)
		{
			m_OnStoreDataUpdated();
		}
	}

	public void CleanUpAerialObjects()
	{
		if (m_AerialObjectsController != null)
		{
			m_AerialObjectsController.StopAllAerialObjects();
			UnityEngine.Object.Destroy(m_AerialObjectsController.gameObject);
		}
		m_AerialObjectsController = null;
	}

	public void StartAerialController()
	{
		// Creates the controller once, after FTUX. A blueprint grid also needs the save flag
		// stored under m_ID to be true. An existing controller that is inactive restarts its spawn
		// timer with 45.
		if (m_AerialObjectsController == null && SaveManager.Instance.Load("FTUX_COMPLETED", false) && (!IsBlueprint || SaveManager.Instance.Load(m_ID, false)))
		{
			m_AerialObjectsController = UnityEngine.Object.Instantiate(Resources.Load<AerialObjectsController>("Prefabs/AerialObjects/AerialObjectController"));
			m_AerialObjectsController.transform.SetParent(base.transform, true);
			m_AerialObjectsController.Initialize(m_StorePackDatas);
		}
		else if (m_AerialObjectsController != null && !m_AerialObjectsController.IsActive)
		{
			m_AerialObjectsController.StartSpawnTimer(45f);
		}
	}

	public void OnClosingBuilderView()
	{
		// Forces the callback cleanup even after game-scene initialization, then drops the painter
		// subscription added in InitializeForGameScene.
		CleanUpCallbacks(true);
		if (ToolProvider.GridPainter != null)
		{
			ToolProvider.GridPainter.m_OnPaintingStarted -= OnGridPainterChangedObject;
		}
	}

	public void EnableTerrainCastShadow()
	{
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			if (m_SnapGridObjects[i] != null)
			{
				m_SnapGridObjects[i].EnableTerrainCastShadow();
			}
		}
	}

	public void DisableTerrainCastShadow()
	{
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			if (m_SnapGridObjects[i] != null)
			{
				m_SnapGridObjects[i].DisableTerrainCastShadow();
			}
		}
	}

	/// <summary>
	/// Counts matching objects in both the snapped and free lists. Returns true when the total
	/// reaches objectNumber; example: 31 toys with objectNumber 31 gives true.
	/// </summary>
	public bool CheckGridObjectCount(GameEnums.eGridObjectType gridObjectType, int objectNumber = 1)
	{
		int count = 0;
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			if (m_SnapGridObjects[i].GridObjectType == gridObjectType)
			{
				count++;
			}
		}
		for (int j = 0; j < m_FreeGridObjects.Count; j++)
		{
			if (m_FreeGridObjects[j].GridObjectType == gridObjectType)
			{
				count++;
			}
		}
		if (count >= objectNumber)
		{
			return true;
		}
		return false;
	}

	public void ResetAllStationCraftRepresentation()
	{
		for (int i = 0; i < m_SnapGridObjects.Count; i++)
		{
			BaseStation gridComponent = m_SnapGridObjects[i].GetGridComponent<BaseStation>();
			if (gridComponent != null)
			{
				gridComponent.ResetCraft(true);
			}
		}
	}

	public void SetRoomEnvironmentVisuals(bool setVisible)
	{
		if (m_TableTransform != null)
		{
			m_TableTransform.gameObject.SetActive(setVisible);
		}
		if (m_RoomEnvironmentHandler != null)
		{
			m_RoomEnvironmentHandler.gameObject.SetActive(setVisible);
		}
	}

	public void RemoveHighlightedGridObject(GridObject gridObject)
	{
		if (gridObject != null && m_HighlightedGhostObjectsIDs != null && m_HighlightedGhostObjectsIDs.Contains(gridObject.ObjectID))
		{
			m_HighlightedGhostObjectsIDs.Remove(gridObject.ObjectID);
		}
	}

	public void PrepareForTransitionToMainMenu()
	{
		if (m_RoomEnvironmentHandler != null)
		{
			m_RoomEnvironmentHandler.SetDecorationVisibility(false);
		}
		// Turns off touch handling globally. Within this class, only the ghost show and hide paths
		// turn it back on.
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
	}

	public void ClearAllDraggedObjects()
	{
		// Each dragged object starts its own deletion before the list is cleared, and the drag
		// hint and camera highlight are then reset.
		for (int i = 0; i < m_DraggedGridObject.Count; i++)
		{
			if (m_DraggedGridObject[i] != null)
			{
				m_DraggedGridObject[i].StartDeletionProcess(true);
			}
		}
		m_DraggedGridObject.Clear();
		if (ToolProvider.TrackHelper != null)
		{
			ToolProvider.TrackHelper.EndDragGhostStateHint();
		}
		m_BuilderCamera.SetHighLightedCameraStatus(false);
	}

	private void OnGridDoneLoading()
	{
		// The loading screen is hidden only when BuilderView is the current view. Pack counts are
		// rebuilt on every load.
		if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView is BuilderView)
		{
			SingletonComponent<TMLoadingScreen>.Instance.Hide(OnLoadingScreenHidden);
		}
		UpdateStorePackDatas();
	}

	private void OnLoadingScreenHidden()
	{
	}

	private void HideGhostTiles()
	{
		List<Tile> gridTiles = m_GridHandler.GridTiles;
		List<string> remainingUnplacedObjects = SingletonComponent<BlueprintController>.Instance.GetRemainingUnplacedObjects();
		// TRACK and STUNT ghosts are listed first. TRACK is dropped once every terrain is placed,
		// and STUNT is also dropped once every track is placed. The list is passed to each
		// HideGhost call.
		List<GameEnums.eGridObjectType> list = new List<GameEnums.eGridObjectType>();
		list.Add(GameEnums.eGridObjectType.TRACK);
		list.Add(GameEnums.eGridObjectType.STUNT);
		if (SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(remainingUnplacedObjects, GameEnums.eGridObjectType.TERRAIN))
		{
			list.Remove(GameEnums.eGridObjectType.TRACK);
			if (SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(remainingUnplacedObjects, GameEnums.eGridObjectType.TRACK))
			{
				list.Remove(GameEnums.eGridObjectType.STUNT);
			}
		}
		bool hasCallback = false;
		for (int i = 0; i < gridTiles.Count; i++)
		{
			// Only the first tile with a ghost carries the callback that turns touches back on, so
			// input comes back once, after the 2.5 s hide. That ghost is used without an active
			// check.
			if (!hasCallback && gridTiles[i].GhostObject != null)
			{
				hasCallback = true;
				gridTiles[i].GhostObject.HideGhost(DELAY_BEFORE_HIDING_BLUEPRINT_GHOSTS, delegate
				{
					SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
				}, list.ToArray());
			}
			else if (gridTiles[i].GhostObject != null && gridTiles[i].GhostObject.gameObject.activeSelf)
			{
				gridTiles[i].GhostObject.HideGhost(DELAY_BEFORE_HIDING_BLUEPRINT_GHOSTS, null, list.ToArray());
			}
		}
		// When tiles exist but none has a ghost, no callback is pending, so touches are turned
		// back on at once.
		if (!hasCallback && gridTiles.Count > 0)
		{
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
		}
	}

	private void HideGhostFreeObjects()
	{
		List<string> remainingUnplacedObjects = SingletonComponent<BlueprintController>.Instance.GetRemainingUnplacedObjects();
		List<GameEnums.eGridObjectType> list = new List<GameEnums.eGridObjectType>();
		// TOY is listed unless every terrain, track and stunt object is placed. The first free
		// object carries the callback that turns touches back on.
		if (!SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(remainingUnplacedObjects, GameEnums.eGridObjectType.TERRAIN) || !SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(remainingUnplacedObjects, GameEnums.eGridObjectType.TRACK) || !SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(remainingUnplacedObjects, GameEnums.eGridObjectType.STUNT))
		{
			list.Add(GameEnums.eGridObjectType.TOY);
		}
		for (int i = 0; i < FreeGridObjects.Count; i++)
		{
			if (i == 0)
			{
				FreeGridObjects[i].HideGhost(DELAY_BEFORE_HIDING_BLUEPRINT_GHOSTS, delegate
				{
					SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
				}, list.ToArray());
			}
			else
			{
				FreeGridObjects[i].HideGhost(DELAY_BEFORE_HIDING_BLUEPRINT_GHOSTS, null, list.ToArray());
			}
		}
	}

	private void ShowGhostTiles()
	{
		List<Tile> gridTiles = m_GridHandler.GridTiles;
		if (gridTiles.Count > 0)
		{
			// Touches are blocked while ghosts appear and come back through the first ghost's
			// callback; with no tiles they are never blocked.
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
		}
		bool hasCallback = false;
		for (int i = 0; i < gridTiles.Count; i++)
		{
			if (!hasCallback && gridTiles[i].GhostObject != null)
			{
				hasCallback = true;
				gridTiles[i].GhostObject.ShowGhost(0f, delegate
				{
					SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
				}, GameEnums.eGridObjectType.STUNT, GameEnums.eGridObjectType.TRACK, GameEnums.eGridObjectType.TERRAIN);
			}
			else if (gridTiles[i].GhostObject != null && gridTiles[i].GhostObject.gameObject.activeSelf)
			{
				gridTiles[i].GhostObject.ShowGhost(0f, null, GameEnums.eGridObjectType.STUNT, GameEnums.eGridObjectType.TRACK, GameEnums.eGridObjectType.TERRAIN);
			}
		}
		// No tile had a ghost, so no callback will run; touches are turned back on directly.
		if (!hasCallback && gridTiles.Count > 0)
		{
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
		}
	}

	private void EarnAllItemsForThisBuilder()
	{
		foreach (GridObject snapGridObject in m_SnapGridObjects)
		{
			GenericFunctions.SaveUnlockedItem(snapGridObject.ObjectID);
		}
		foreach (GridObject freeGridObject in m_FreeGridObjects)
		{
			GenericFunctions.SaveUnlockedItem(freeGridObject.ObjectID);
		}
		Singleton<WinnableObjectManager>.Instance.Refresh();
	}

	private void ShowGhostFreeObjects()
	{
		// Touches are blocked only when free objects exist. The first object's ghost-shown
		// callback turns them back on.
		if (FreeGridObjects.Count > 0)
		{
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
		}
		for (int i = 0; i < FreeGridObjects.Count; i++)
		{
			if (i == 0)
			{
				FreeGridObjects[i].ShowGhost(0f, delegate
				{
					SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
				}, GameEnums.eGridObjectType.TOY);
			}
			else
			{
				FreeGridObjects[i].ShowGhost(0f, null, GameEnums.eGridObjectType.TOY);
			}
		}
	}

	private void ShowGhostForTile(Tile tile, GameEnums.eGridObjectType typeToShow)
	{
		// The shown ghost is also tracked so UpdateScale and HideVisibleGhostObjects can reach it.
		tile.GhostObject.ShowGhost(0f, null, typeToShow);
		m_VisibleGhostObjects.AddIfNewAndValid(tile.GhostObject);
	}

	private void UpdateAmbienceSFX()
	{
		// Ambience is managed only while BuilderView is current and this builder is the current
		// one. Otherwise any playing pack ambience is stopped.
		if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView is BuilderView && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode() == this)
		{
			string majorityPack = string.Empty;
			List<string> list = m_StorePackDatas.Keys.ToList();
			// Picks the pack with the largest positive count, with ties keeping the first
			// enumerated. Example {A:3, B:3, C:4} gives C.
			for (int i = 0; i < list.Count; i++)
			{
				if (string.IsNullOrEmpty(majorityPack) || !m_StorePackDatas.ContainsKey(majorityPack))
				{
					if (m_StorePackDatas[list[i]].m_ItemsOnGrid > 0)
					{
						majorityPack = list[i];
					}
				}
				else if (m_StorePackDatas[list[i]].m_ItemsOnGrid > m_StorePackDatas[majorityPack].m_ItemsOnGrid)
				{
					majorityPack = list[i];
				}
			}
			if (!string.IsNullOrEmpty(majorityPack) && STORE_PACK_NAME_TO_SFX.ContainsKey(majorityPack))
			{
				// For the same pack, the loop restarts only if nothing with the ambience tag is
				// playing. A new pack starts its own loop.
				if (m_CurrentAmbiencePack == majorityPack)
				{
					if (!AudioManager.Instance.IsLoopingSFXPlaying("AmbienceSFX"))
					{
						STORE_PACK_NAME_TO_SFX[m_CurrentAmbiencePack].PlayLoopingSFX(true);
					}
				}
				else
				{
					m_CurrentAmbiencePack = majorityPack;
					STORE_PACK_NAME_TO_SFX[m_CurrentAmbiencePack].PlayLoopingSFX(true);
				}
			}
			else if (string.IsNullOrEmpty(majorityPack))
			{
				if (!string.IsNullOrEmpty(m_CurrentAmbiencePack) && STORE_PACK_NAME_TO_SFX.ContainsKey(m_CurrentAmbiencePack))
				{
					STORE_PACK_NAME_TO_SFX[m_CurrentAmbiencePack].StopLoopingSFX();
				}
				m_CurrentAmbiencePack = string.Empty;
			}
		}
		else if (!string.IsNullOrEmpty(m_CurrentAmbiencePack) && STORE_PACK_NAME_TO_SFX.ContainsKey(m_CurrentAmbiencePack))
		{
			STORE_PACK_NAME_TO_SFX[m_CurrentAmbiencePack].StopLoopingSFX();
			m_CurrentAmbiencePack = string.Empty;
		}
	}

	private void OnGridPainterChangedObject()
	{
		UpdateStorePackDatas();
		UpdateAmbienceSFX();
	}

	/// <summary>
	/// Applies only to toys outside blueprints, while an FTUX controller exists and is not active.
	/// Toys in both lists count. LOW quality trips at 31 and other qualities at 101, so on LOW the
	/// 31st toy starts its deletion and 30 remain.
	/// </summary>
	private bool CheckDecorationReachLimit(GridObject gridObject)
	{
		if (gridObject.GridObjectType == GameEnums.eGridObjectType.TOY && ToolProvider.GetBuilderModeFtuxController() != null && !ToolProvider.GetBuilderModeFtuxController().FtuxActivated && !IsBlueprint)
		{
			if (m_Quality == Benchmark.BenchmarkQuality.LOW)
			{
				if (CheckGridObjectCount(GameEnums.eGridObjectType.TOY, 31))
				{
					return true;
				}
			}
			else if (CheckGridObjectCount(GameEnums.eGridObjectType.TOY, 101))
			{
				return true;
			}
		}
		return false;
	}

	private void VerifyRoomEnvironmentSetup()
	{
		if (!m_NeedRoomEnvironment)
		{
			return;
		}
		// The table and room background are created once. Their container is chosen by IsBlueprint
		// at creation time and is not changed later.
		if (m_TableTransform == null)
		{
			m_TableTransform = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/BuilderModeTray/Table"));
			if (IsBlueprint)
			{
				m_TableTransform.SetParent(m_BlueprintTableContainer, false);
			}
			else
			{
				m_TableTransform.SetParent(m_TableContainer, false);
			}
			m_TableTransform.Reset();
		}
		if (m_RoomEnvironmentHandler == null)
		{
			m_RoomEnvironmentHandler = UnityEngine.Object.Instantiate(Resources.Load<RoomEnvironmentHandler>("Prefabs/BuilderModeTray/RoomBG"));
			if (IsBlueprint)
			{
				m_RoomEnvironmentHandler.transform.SetParent(m_BlueprintRoomBackgroundContainer, false);
			}
			else
			{
				m_RoomEnvironmentHandler.transform.SetParent(m_RoomBackgroundContainer, false);
			}
			m_RoomEnvironmentHandler.transform.Reset();
		}
	}

	private void UpdateRoomEnvironmentBasedOnMode(GameEnums.eGameMode currentGameMode)
	{
		// AR and navigation modes hide the table and room. Showcase mode hides them only during a
		// blueprint payoff, and every other case shows them.
		if (currentGameMode == GameEnums.eGameMode.AR_MODE || currentGameMode == GameEnums.eGameMode.NAVIGATION_MODE)
		{
			SetRoomEnvironmentVisuals(false);
		}
		else if (currentGameMode == GameEnums.eGameMode.SHOW_CASE_MODE && IsBlueprint && SingletonComponent<BlueprintController>.Instance.IsInBlueprintPayoff)
		{
			SetRoomEnvironmentVisuals(false);
		}
		else
		{
			SetRoomEnvironmentVisuals(true);
		}
		// In showcase mode the grid visual sits 0.0025 above its initial local position; otherwise
		// it returns to that position.
		if (currentGameMode == GameEnums.eGameMode.SHOW_CASE_MODE)
		{
			m_GridHandler.Grid.GridVisual.transform.localPosition = m_InitialGridVisualLocalPosition + Vector3.up * 0.0025f;
		}
		else
		{
			m_GridHandler.Grid.GridVisual.transform.localPosition = m_InitialGridVisualLocalPosition;
		}
	}

	private void HandleStorePackDataAddition(string packName)
	{
		// The first item of a pack creates its entry with a count of 1, and later items increment
		// it.
		if (m_StorePackDatas.ContainsKey(packName))
		{
			m_StorePackDatas[packName].m_ItemsOnGrid++;
		}
		else
		{
			m_StorePackDatas.Add(packName, new StorePackData(packName, 1));
		}
	}

	public override void OnNotify(ISubject aSubject, object aArgs)
	{
		base.OnNotify(aSubject, aArgs);
		// The dirty flag is cleared after load handling, so a freshly loaded grid is not rewritten
		// by SaveGrid until something changes.
		if (aSubject is GridLoader && string.Equals(((sNotification)aArgs).Key, "GridLoaded"))
		{
			OnGridDoneLoading();
			m_HasBuilderModeChanged = false;
		}
		if (aSubject is ResourceAssetLoader.AutoLoader autoLoader)
		{
			sNotification sNotification = (sNotification)aArgs;
			// Only an auto-load whose first argument is a GameObject named LoopPayoffProb sets
			// m_LoopPayoff. Its component is searched for among the auto loader's children.
			if (sNotification.Key == "AUTO_LOAD_COMPLETE" && (sNotification.args[0] as GameObject).name == "LoopPayoffProb")
			{
				m_LoopPayoff = autoLoader.GetComponentInChildren<LoopPayoffProb>();
			}
		}
	}
}
