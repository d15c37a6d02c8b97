/*
 * Builds a temporary chain of ghost track pieces that links the track reachable by the nearest
 * driving train to a target gear, and highlights free tiles where a dragged track piece could
 * connect. Grid, train and mode events call the parameterless CreateGhostPath or DeleteGhostPath.
 * The Vector3 overloads stop the nearest driver train, pick a starting anchor on its reachable
 * track and hand off to CalculatePath, which places one piece per recursive call until it reaches
 * the target or MAX_SHOWN_PATH_COUNT units exist. Each placed or reused piece goes into
 * m_GhostPathUnits with any piece it displaced, and m_ChosenAnchors keeps the anchors already
 * walked so the chain cannot step back through them. DeleteGhostPath restores displaced pieces and
 * removes ghost ones; unless called as immediate, it waits on m_DeletionProcessTimer, which Update
 * advances, before an optional rebuild on the next frame. Init must run before any event arrives,
 * and CleanUp or OnDestroy detach the handlers again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This classs is responsible to help the player to build the track easily. It gives the shortest path between the
/// track and the goal.
/// </summary>
public class TrackHelper : SubjectObserver
{
    /// <summary>
    /// A candidate tile for a drag hint. Entries with m_IsSpawnSpot set get a TileHighlight in
    /// CheckForConnectingTrackPieces. The extra tiles of a multi-tile object are stored with the
    /// flag cleared, only so that later candidates overlapping them are rejected.
    /// </summary>
    public class GhostPosition
    {
        /// <summary>
        /// Compared with Unity's approximate Vector3 == when de-duplicating candidates, so the same
        /// tile must yield the same coordinates.
        /// </summary>
        public Vector3 m_Position;

        /// <summary>
        /// AddPositionToAvailableList always overwrites this default with its isSpawnSpot argument.
        /// </summary>
        public bool m_IsSpawnSpot = true;
    }

    // Just a container.
    public class TrackPathCombination
    {
        /// <summary>
        /// Train-side path of the closest pair found by GetNearestTrackPathCombination. It is null,
        /// like m_TrackPath2, when either input list is empty.
        /// </summary>
        public TrackPath m_TrackPath1;

        /// <summary>
        /// Gear-side path of that pair; CreateGhostPath moves its end point to this path's
        /// TrackPiece.
        /// </summary>
        public TrackPath m_TrackPath2;
    }

    // container that holds the ghost grid object it's replacement
    public class GhostPathUnit
    {
        /// <summary>
        /// The piece occupying this step of the path. It is either a newly loaded ghost piece or an
        /// existing piece kept because it already fits; in the second case no replacement data is
        /// recorded.
        /// </summary>
        public GridObject m_GhostGridObject;
        /// <summary>
        /// ID of the piece this step displaced. It is null when nothing was displaced, which makes
        /// DeleteGhostPath skip the restore for this unit.
        /// </summary>
        public string m_ReplacedGridObjectId;
        public Vector3 m_ReplaceGridObjectPosition;
        public Vector3 m_ReplacedGridObjectEulerAngle;
        /// <summary>
        /// Grid anchor position of the displaced piece, followed by every tile anchor of a
        /// MultiGridObject. DeleteGhostPath checks each of these tiles before it reloads the piece.
        /// </summary>
        public List<Vector3> m_ReplacedGridObjectPositions = new List<Vector3>();

        /// <summary>
        /// Copies everything needed to rebuild the displaced piece. CalculatePath builds the unit
        /// before it calls StartDeletionProcess on that piece, so the transform and anchors are
        /// read while the piece is intact. A null replaced object leaves the ID null and the
        /// position list empty.
        /// </summary>
        public GhostPathUnit(GridObject ghostGridObject, GridObject replacedGridObject)
        {
            m_GhostGridObject = ghostGridObject;
            if (replacedGridObject != null)
            {
                m_ReplacedGridObjectId = replacedGridObject.ObjectID;
                m_ReplaceGridObjectPosition = replacedGridObject.transform.position;
                m_ReplacedGridObjectEulerAngle = replacedGridObject.transform.eulerAngles;
                m_ReplacedGridObjectPositions.Add(replacedGridObject.GridAnchor.position);
                if (replacedGridObject is MultiGridObject)
                {
                    MultiGridObject multiReplacedGridObject = replacedGridObject as MultiGridObject;
                    for (int index = 0; index < multiReplacedGridObject.TileAnchors.Count; ++index)
                    {
                        m_ReplacedGridObjectPositions.Add(multiReplacedGridObject.TileAnchors[index].position);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Upper bound on units in one ghost path. CalculatePath recurses only while m_GhostPathUnits
    /// holds fewer than this, so a path stops after its twelfth unit even if the target is farther
    /// away.
    /// </summary>
    protected const int MAX_SHOWN_PATH_COUNT = 12;

    /// <summary>
    /// Resource folder from which CalculatePath loads new ghost pieces by prefab ID.
    /// </summary>
    public const string PREFAB_TRACKS_PATH = "Prefabs/GridObjects/Tracks/";
    public const string PREFAB_STUNTS_PATH = "Prefabs/GridObjects/Stunts/";
    public const string PREFAB_TERRAINS_PATH = "Prefabs/GridObjects/Terrain/";
    /// <summary>
    /// The six prefab IDs CalculatePath can choose for a step: two straights and four turns. Each
    /// is a key of COMPATIBLE_PIECES and COMPLEMENTARY_PIECES, and lookups in those tables assume
    /// the chosen ID is one of them.
    /// </summary>
    public const string STRAIGHT_HORIZONTAL_PREFAB = "StraightHorizontal";
    public const string STRAIGHT_VERTICAL_PREFAB = "StraightVertical";
    public const string BOTTOM_LEFT_TURN_PREFAB = "BottomLeftTurn";
    public const string BOTTOM_RIGHT_TURN_PREFAB = "BottomRightTurn";
    public const string TOP_LEFT_TURN_PREFAB = "TopLeftTurn";
    public const string TOP_RIGHT_TURN_PREFAB = "TopRightTurn";
    /// <summary>
    /// Loaded through Resources.Load and instantiated once per spawn spot in
    /// CheckForConnectingTrackPieces.
    /// </summary>
    public const string TILE_HIGHLIGHT_PATH = "Prefabs/GridObjectHighlight/TileHighlight";

    /// <summary>
    /// When an existing object's ID is listed here, CalculatePath swaps the chosen prefab for a
    /// combined piece from COMPLEMENTARY_PIECES instead of a plain replacement. For each of the six
    /// chosen IDs, its COMPATIBLE_PIECES list and its COMPLEMENTARY_PIECES keys together cover all
    /// fifteen IDs here, so that lookup always finds an entry. An ID added here needs, for every
    /// key, an entry in one of the two tables, or the lookup throws.
    /// </summary>
    public readonly List<string> TRACK_PIECE_IDS = new List<string>() 
    { 
        "BottomLeftTurn", "BottomRightTurn", "BottomTShapeHorizontal", "Cross", "LeftTShapeVertical", "RightTShapeVertical",
        "StraightHorizontal", "StraightVertical", "TopLeftBottomRightTurn", "TopRightBottomLeftVertical", "TopLeftTurn",
        "TopLeftBottomRightHorizontal", "TopRightBottomLeftTurn", "TopRightTurn", "TopTShapeHorizontal"
    };
    /// <summary>
    /// Pieces that never count toward a reachable route: RemovesAllUnacceptableTrackPaths drops
    /// their paths, and IsCurrentTrackPieceAcceptable never keeps them. None of them appears in
    /// COMPATIBLE_PIECES, so a ghost path crossing one of these always replaces it.
    /// </summary>
    public readonly List<string> ALWAYS_INACCEPTABLE_TRACK_PIECES = new List<string>() 
    { 
        "Cross", "StandardRampBottom", "StandardRampLeft", "StandardRampRight", "StandardRampTop", 
        "SpookyCastleRampBottom", "SpookyCastleRampLeft", "SpookyCastleRampRight", "SpookyCastleRampTop"
    };

    /// <summary>
    /// Consulted only when the chosen piece is a straight. An existing object with one of these IDs
    /// is kept if its connection directions include LEFT for a horizontal straight or UP for a
    /// vertical one.
    /// </summary>
    public readonly List<string> TUNNELS_BRIDGES_CRASHWALLS_STATIONS_SPEEDBOOSTS = new List<string>()
    { 
        "PhoneBoothBoosterVertical", "StandardBoostVertical", "CrudeStoneBridgeVertical",
        "CrystalMineVertical", "EngineWashVertical", "FoundryVertical", "GrassHillVertical",
        "GreenSuspensionBridgeVertical", "HollowLogTunnelVertical", "IceBridgeVertical",
        "IceCreamStandVertical", "IceWallVertical", "IceWorkshopVertical", "IglooTunnelVertical",
        "KnapfordStationRoofTunnelVertical", "PaintWorkshopVertical", "PileOfDeadLeavesVertical",
        "PrehistoricRhinoVertical", "RainbowBridgeVertical", "TimberLogsVertical", "TriceratopsSkullTunnelVertical",
        "WaterBalloonsVertical", "WindmillVertical", "NightTimeSwitchVertical", "WoodenBridgeVertical",
        "PostOfficeVertical", "DeliveryBoxes"
    };

    /// <summary>
    /// For each chosen prefab, the existing piece IDs that already carry that route. Such a piece
    /// is reused as the path unit, and nothing is placed or displaced on its tile. Each list also
    /// holds its own key, so a tile that already holds the same piece is kept.
    /// </summary>
    public readonly Dictionary<string, List<string>> COMPATIBLE_PIECES = new Dictionary<string, List<string>>()
    {
        { STRAIGHT_HORIZONTAL_PREFAB, new List<string>()
            {
                STRAIGHT_HORIZONTAL_PREFAB, "BottomTShapeHorizontal", "TopLeftBottomRightHorizontal", "TopTShapeHorizontal", "CurvedCrossing"
            }
        }, 
        { STRAIGHT_VERTICAL_PREFAB, new List<string>()
        {
                STRAIGHT_VERTICAL_PREFAB, "LeftTShapeVertical", "RightTShapeVertical", "TopRightBottomLeftVertical", "CurvedCrossing"
            }
        }, 
        { BOTTOM_LEFT_TURN_PREFAB, new List<string>()
        {
            BOTTOM_LEFT_TURN_PREFAB, "BottomTShapeHorizontal", "LeftTShapeVertical", "TopRightBottomLeftVertical", "TopRightBottomLeftTurn", "CurvedCrossing"
            }
        }, 
        { BOTTOM_RIGHT_TURN_PREFAB, new List<string>()
        {
            BOTTOM_RIGHT_TURN_PREFAB, "BottomTShapeHorizontal", "RightTShapeVertical", "TopLeftBottomRightTurn", "TopLeftBottomRightHorizontal", "CurvedCrossing"
            }
        }, 
        { TOP_LEFT_TURN_PREFAB, new List<string>()
        {
            TOP_LEFT_TURN_PREFAB, "LeftTShapeVertical", "TopLeftBottomRightTurn", "TopLeftBottomRightHorizontal", "TopTShapeHorizontal", "CurvedCrossing"
            }
        }, 
        { TOP_RIGHT_TURN_PREFAB, new List<string>()
        {
            TOP_RIGHT_TURN_PREFAB, "RightTShapeVertical", "TopRightBottomLeftVertical", "TopRightBottomLeftTurn", "TopTShapeHorizontal", "CurvedCrossing"
            }
        }
    };

    /// <summary>
    /// Maps chosen prefab to existing piece ID to the combined piece loaded in its place when the
    /// existing one is neither compatible nor acceptable. For example, laying a StraightVertical
    /// over an existing BottomLeftTurn loads LeftTShapeVertical, and laying either straight over a
    /// Cross loads CurvedCrossing.
    /// </summary>
    public readonly Dictionary<string, Dictionary<string, string>> COMPLEMENTARY_PIECES = new Dictionary<string, Dictionary<string, string>>()
    {
        { STRAIGHT_HORIZONTAL_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_LEFT_TURN_PREFAB, "BottomTShapeHorizontal"},
                { BOTTOM_RIGHT_TURN_PREFAB, "BottomTShapeHorizontal"},
                { TOP_LEFT_TURN_PREFAB, "TopTShapeHorizontal"},
                { TOP_RIGHT_TURN_PREFAB, "TopTShapeHorizontal" },
                { "LeftTShapeVertical", "CurvedCrossing"},
                { "RightTShapeVertical", "CurvedCrossing" },
                { STRAIGHT_VERTICAL_PREFAB, "CurvedCrossing" },
                { "TopLeftBottomRightTurn", "CurvedCrossing" },
                { "TopRightBottomLeftVertical", "CurvedCrossing" },
                { "TopRightBottomLeftTurn", "CurvedCrossing" },
                { "Cross", "CurvedCrossing" },
            }
        },
        
        { STRAIGHT_VERTICAL_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_LEFT_TURN_PREFAB, "LeftTShapeVertical"},
                { BOTTOM_RIGHT_TURN_PREFAB, "RightTShapeVertical"},
                { TOP_LEFT_TURN_PREFAB, "LeftTShapeVertical"},
                { TOP_RIGHT_TURN_PREFAB, "RightTShapeVertical" },
                { "BottomTShapeHorizontal", "CurvedCrossing"},
                { STRAIGHT_HORIZONTAL_PREFAB, "CurvedCrossing" },
                { "TopLeftBottomRightTurn", "CurvedCrossing" },
                { "TopLeftBottomRightHorizontal", "CurvedCrossing" },
                { "TopRightBottomLeftTurn", "CurvedCrossing" },
                { "TopTShapeHorizontal", "CurvedCrossing" },
                { "Cross", "CurvedCrossing" },
            }
        },

        { BOTTOM_LEFT_TURN_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_RIGHT_TURN_PREFAB, "BottomTShapeHorizontal"},
                { "Cross", "CurvedCrossing"},
                { "RightTShapeVertical", "CurvedCrossing"},
                { STRAIGHT_HORIZONTAL_PREFAB, "BottomTShapeHorizontal" },
                { STRAIGHT_VERTICAL_PREFAB, "LeftTShapeVertical" },
                { "TopLeftBottomRightTurn", "CurvedCrossing" },
                { TOP_LEFT_TURN_PREFAB, "LeftTShapeVertical" },
                { "TopLeftBottomRightHorizontal", "CurvedCrossing" },
                { TOP_RIGHT_TURN_PREFAB, "TopRightBottomLeftTurn" },
                { "TopTShapeHorizontal", "CurvedCrossing" },
            }
        },

        { BOTTOM_RIGHT_TURN_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_LEFT_TURN_PREFAB, "BottomTShapeHorizontal"},
                { "Cross", "CurvedCrossing"},
                { "LeftTShapeVertical", "CurvedCrossing"},
                { STRAIGHT_HORIZONTAL_PREFAB, "BottomTShapeHorizontal" },
                { STRAIGHT_VERTICAL_PREFAB, "RightTShapeVertical" },
                { "TopRightBottomLeftVertical", "CurvedCrossing" },
                { TOP_LEFT_TURN_PREFAB, "TopLeftBottomRightTurn" },
                { "TopRightBottomLeftTurn", "CurvedCrossing" },
                { TOP_RIGHT_TURN_PREFAB, "RightTShapeVertical" },
                { "TopTShapeHorizontal", "CurvedCrossing" },
            }
        },

        { TOP_LEFT_TURN_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_LEFT_TURN_PREFAB, "LeftTShapeVertical"},
                { BOTTOM_RIGHT_TURN_PREFAB, "TopLeftBottomRightTurn"},
                { "BottomTShapeHorizontal", "CurvedCrossing"},
                { "Cross", "CurvedCrossing" },
                { "RightTShapeVertical", "CurvedCrossing" },
                { STRAIGHT_HORIZONTAL_PREFAB, "TopTShapeHorizontal" },
                { STRAIGHT_VERTICAL_PREFAB, "LeftTShapeVertical" },
                { "TopRightBottomLeftVertical", "CurvedCrossing" },
                { "TopRightBottomLeftTurn", "CurvedCrossing" },
                { TOP_RIGHT_TURN_PREFAB, "TopTShapeHorizontal" },
            }
        },

        { TOP_RIGHT_TURN_PREFAB, new Dictionary<string, string>()
            {
                { BOTTOM_LEFT_TURN_PREFAB, "TopRightBottomLeftVertical"},
                { BOTTOM_RIGHT_TURN_PREFAB, "RightTShapeVertical"},
                { "BottomTShapeHorizontal", "CurvedCrossing"},
                { "Cross", "CurvedCrossing" },
                { "LeftTShapeVertical", "CurvedCrossing" },
                { STRAIGHT_HORIZONTAL_PREFAB, "TopTShapeHorizontal" },
                { STRAIGHT_VERTICAL_PREFAB, "RightTShapeVertical" },
                { "TopLeftBottomRightTurn", "CurvedCrossing" },
                { TOP_LEFT_TURN_PREFAB, "TopTShapeHorizontal" },
                { "TopLeftBottomRightHorizontal", "CurvedCrossing" },
            }
        }
    };

    public static readonly List<string> COMPLEX_STUNTS = new List<string>
    {
        "DinoSpineRail", "GrassMountain", "StandardWhirlRail", "StandardMRail",
        "StandardLoopVertical", "StandardLoopHorizontal", "StandardSpinRail",
        "SkyscraperDropRail", "SpookyMansion", "GiantGeyserFalls", "IceMountain",
        "WaterslideLoop", "WhirlpoolTube", "FrozenLoop", "Volcano"
    };

    /// <summary>
    /// Per-object snap ratios that GetSnapRatioOnTrack returns regardless of path length.
    /// </summary>
    protected static readonly Dictionary<string, Vector2> GRID_OBJECT_TO_SNAP_RATIO = new Dictionary<string, Vector2>()
    {
        { "IceMountain", new Vector2(0.1f, 0.9f) },
        { "GrassMountain", new Vector2(0.07f, 0.925f) }
    };

    /// <summary>
    /// Returned for objects without an override whose selected path is shorter than
    /// LONG_PATH_MINIMUM_LENGTH.
    /// </summary>
    protected static readonly Vector2 SHORT_PATH_SNAP_RATIO = new Vector2(0.15f, 0.85f);

    /// <summary>
    /// Returned for objects without an override whose selected path Length is at least
    /// LONG_PATH_MINIMUM_LENGTH.
    /// </summary>
    protected static readonly Vector2 LONG_PATH_SNAP_RATIO = new Vector2(0.07f, 0.93f);

    /// <summary>
    /// Compared with TrackPath.Length using &gt;=, so a length of exactly 3 already takes
    /// LONG_PATH_SNAP_RATIO.
    /// </summary>
    protected const float LONG_PATH_MINIMUM_LENGTH = 3;

    // Is this helper active ? This can be set from the UI
    protected bool m_IsGhostPathHelperActive = true;

    // Contains all the generated ghost path info. These are automatically generated by the class.
    // Please don't alter anything here from outside! These should have either the property method
    // as ReadOnly or set throught the property setter. It maintains it's integrity. Alter it 
    // directly at your own risk!
    protected List<GhostPathUnit> m_GhostPathUnits = new List<GhostPathUnit>();

    // Contains the anchors used for the ghost path
    protected List<TrackAnchor> m_ChosenAnchors = new List<TrackAnchor>();

    // Is the path active ?
    protected bool m_IsGhostPathActive;

    // Pointer to the gear currently used to generate the ghost path - Optimization
    protected Gear m_CurrentGearToReach;

    /// <summary>
    /// Set to the train passed to the three-argument CreateGhostPath once the start and end tiles
    /// are found to differ.
    /// </summary>
    protected BasicTrain m_CurrentTrainUsedToCalculateGhostPath;

    /// <summary>
    /// Set true only when RecreateGhostPath restarts a stopped train because no ghost path could be
    /// built. Set false when CreateGhostPath stops the nearest train.
    /// </summary>
    protected bool m_AutomaticTrainRestart;

    /// <summary>
    /// Set by OnReturnButtonFired and reset by Init.
    /// </summary>
    protected bool m_ReturningToMainMenu;

    /// <summary>
    /// True from a non-immediate DeleteGhostPath until the deletion timer fires. While it is set,
    /// further DeleteGhostPath calls only update m_CreateGhostPathAfterDeletion, and Update ticks
    /// the timer.
    /// </summary>
    protected bool m_InDeletingProcess;

    /// <summary>
    /// Tells OnDeletionProcessCompleted whether to schedule RecreateGhostPathOnNextFrame. Each
    /// DeleteGhostPath call overwrites it, so the last request made before the timer fires is the
    /// one honoured.
    /// </summary>
    protected bool m_CreateGhostPathAfterDeletion;

    /// <summary>
    /// Delay between starting a timed deletion and OnDeletionProcessCompleted. Its callback and
    /// pause handling are set in Awake, and only Update advances it.
    /// </summary>
    protected Timer m_DeletionProcessTimer = new Timer(0.70000005f);

    protected List<GridObject> m_CurrentDragHintGhosts = new List<GridObject>();

    /// <summary>
    /// Highlights spawned by CheckForConnectingTrackPieces; EndDragGhostStateHint destroys them and
    /// empties the list.
    /// </summary>
    protected List<TileHighlight> m_TileHighlights = new List<TileHighlight>();

    /// <summary>
    /// Gets or sets a value indicating whether this is ghost path helper active.
    /// </summary>
    public bool IsTrackHelperActive
    {
        get
        {
            return m_IsGhostPathHelperActive;
        }
        set
        {
            // Turning the helper off is always accepted. Turning it on succeeds only once the
            // saved "FTUX_COMPLETED" flag (default false) is true; a refused enable leaves the
            // value and the path untouched. An accepted assignment always fires
            // OnGhostPathHelperActivationStatusChanged, even when the value is unchanged, so
            // setting true twice runs the build callback twice.
            if(!value || SaveManager.Instance.Load("FTUX_COMPLETED", false))
            {
                m_IsGhostPathHelperActive = value;
                OnGhostPathHelperActivationStatusChanged();
            }
        }
    }

    /// <summary>
    /// Returns if there is a path active.
    /// </summary>
    public bool IsGhostPathActive
    {
        get
        {
            return m_IsGhostPathActive;
        }
    }

    /// <summary>
    /// The gear the ghost path currently targets. It is null before a gear is placed and after it
    /// is collected.
    /// </summary>
    public Gear Gear
    {
        get
        {
            return m_CurrentGearToReach;
        }
    }

    public bool InDeletingProcess
    {
        get
        {
            return m_InDeletingProcess;
        }
    }

    /// <summary>
    /// Unity's awake method.
    /// </summary>
    protected void Awake()
    {
        // Registers this instance so other code reaches it through ToolProvider. This happens in
        // Awake, before Init subscribes to builder events.
        ToolProvider.TrackHelper = this;
        // When a timed deletion finishes, OnDeletionProcessCompleted clears m_InDeletingProcess
        // and may schedule a rebuild.
        m_DeletionProcessTimer.m_OnDone = OnDeletionProcessCompleted;
        m_DeletionProcessTimer.IsHandlingPauseManager = true;
    }

    protected void Update()
    {
        // The timer advances only here and only during a timed deletion. An immediate deletion
        // never starts it, so it never reaches OnDeletionProcessCompleted this way.
        if (m_InDeletingProcess)
        {
            m_DeletionProcessTimer.Update();
        }
    }

    /// <summary>
    /// Detaches the same handlers Init attached, each guarded because ToolProvider may return null
    /// at teardown. It then empties and releases the lists before the base class cleanup.
    /// </summary>
    protected override void OnDestroy()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            if (ToolProvider.GetCurrentBuilderMode().TrainController != null)
            {
                ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
            }
            ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttachedToGrid;
            ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved -= OnGridObjectRemovedFromGrid;
        }
        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().m_OnModeSwitch -= OnGameModeSwitch;
        }

        // Once these lists are null, no path, highlight or deletion method may run on this
        // instance, and Init does not recreate them.
        if (m_GhostPathUnits != null)
        {
            m_GhostPathUnits.Clear();
            m_GhostPathUnits = null;
        }

        if (m_ChosenAnchors != null)
        {
            m_ChosenAnchors.Clear();
            m_ChosenAnchors = null;
        }

        if (m_CurrentDragHintGhosts != null)
        {
            m_CurrentDragHintGhosts.Clear();
            m_CurrentDragHintGhosts = null;
        }

        if (m_TileHighlights != null)
        {
            m_TileHighlights.Clear();
            m_TileHighlights = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Performs the same detachment and release as OnDestroy, but while the object lives and
    /// without the base class teardown. Afterwards the lists are null, so this instance must not
    /// build paths or highlights again.
    /// </summary>
    public void CleanUp()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            if (ToolProvider.GetCurrentBuilderMode().TrainController != null)
            {
                ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
            }
            ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttachedToGrid;
            ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved -= OnGridObjectRemovedFromGrid;
        }
        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().m_OnModeSwitch -= OnGameModeSwitch;
        }

        if (m_GhostPathUnits != null)
        {
            m_GhostPathUnits.Clear();
            m_GhostPathUnits = null;
        }

        if (m_ChosenAnchors != null)
        {
            m_ChosenAnchors.Clear();
            m_ChosenAnchors = null;
        }

        if (m_CurrentDragHintGhosts != null)
        {
            m_CurrentDragHintGhosts.Clear();
            m_CurrentDragHintGhosts = null;
        }

        if (m_TileHighlights != null)
        {
            m_TileHighlights.Clear();
            m_TileHighlights = null;
        }
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        // Must run once the current builder mode, its TrainController and the game UI controller
        // exist, since all are used here without null checks. It registers this as an observer of
        // the train controller and hooks the grid attach/remove and mode-switch events.
        m_ReturningToMainMenu = false;
        ToolProvider.GetCurrentBuilderMode().TrainController.RegisterObserver(this);
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnGridObjectAttachedToGrid;
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved += OnGridObjectRemovedFromGrid;
        // Until the saved "FTUX_COMPLETED" flag is true, both active flags are forced off, and the
        // IsTrackHelperActive setter refuses to turn the helper back on.
        if(!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            m_IsGhostPathActive = false;
            m_IsGhostPathHelperActive = false;
        }
        ToolProvider.GetGameUIController().m_OnModeSwitch += OnGameModeSwitch;
    }

    /// <summary>
    /// Highlights every free tile where the dragged piece could connect to an open anchor of a
    /// placed track piece. For each snapped object except the dragged one, its unconnected anchors
    /// are matched against every connection direction of the dragged piece. A match becomes a
    /// candidate when its grid connector lies inside the grid, on a tile that is empty or holds the
    /// dragged object, and not under a ghost unit. Each candidate spawn spot then gets a
    /// TileHighlight.
    /// </summary>
    public void CheckForConnectingTrackPieces(TrackPieceComponent trackPieceComponent)
    {
        List<GhostPosition> availablePositions = new List<GhostPosition>();

        BuilderMode buildermode = ToolProvider.GetCurrentBuilderMode();
        // The dragged piece's directions and anchors are read once. The anchors are passed on for
        // the multi-tile offset calculation.
        List<TrackPieceComponent.TrackConnection.TrackConnectionDirection> allDirections = TrackPieceComponent.TrackConnection.GetAllTrackConnectionDirections(trackPieceComponent);
        List<TrackPieceComponent.ConnectingAnchors> initialConnectingAnchors = trackPieceComponent.ConnectingAnchorList;
        if (buildermode != null)
        {
            List<GridObject> gridObjects = buildermode.SnapGridObjects;
            GridObject m_FirstGridObject = trackPieceComponent.GridObject;
            for (int i = 0; i < gridObjects.Count; ++i)
            {
                // we don't want to include the first grid object
                if (gridObjects[i] != m_FirstGridObject)
                {
                    // Snapped objects without a TrackPieceComponent offer no anchors and are
                    // skipped.
                    TrackPieceComponent nextPlacedTrackPieceComponent = gridObjects[i].GetGridComponent(typeof(TrackPieceComponent)) as TrackPieceComponent;

                    if (nextPlacedTrackPieceComponent != null)
                    {
                        List<TrackPieceComponent.ConnectingAnchors> nextPlaceComponentUnAssignedAnchors = nextPlacedTrackPieceComponent.GetAllUnconnectedAnchors(m_FirstGridObject);
                        for (int j = 0; j < nextPlaceComponentUnAssignedAnchors.Count; ++j)
                        {
                            // Direction of the open anchor, derived from its forward vector and
                            // checked against each direction the dragged piece offers.
                            TrackPieceComponent.TrackConnection.TrackConnectionDirection nextGridObjectTrackDirection = TrackPieceComponent.TrackConnection.GetDirection(nextPlaceComponentUnAssignedAnchors[j].m_TrackAnchor.transform.forward);
                            for (int k = 0; k < allDirections.Count; ++k)
                            {
                                if (TrackPieceComponent.TrackConnection.AreDirectionCompatible(nextGridObjectTrackDirection, allDirections[k]))
                                {
                                    Vector3 currentPosition = nextPlaceComponentUnAssignedAnchors[j].m_GridConnector.transform.position;
                                    if (buildermode.GridHandler.IsPointWithinGridBound(currentPosition, false))
                                    {
                                        Tile tile = buildermode.GridHandler.GetTileFromWorldPosition(currentPosition);
                                        if (tile != null)
                                        {
                                            // A tile holding the dragged object itself counts as
                                            // free, so re-dragging a placed piece can highlight
                                            // its own tile.
                                            if (tile.SnappedObject == null || tile.SnappedObject == m_FirstGridObject)
                                            {
                                                // Tiles under a ghost path unit are not offered, and
                                                // that includes an existing piece the path reused.
                                                if (!IsTileContainsGhostUnit(currentPosition))
                                                {
                                                    // Several anchor and direction matches can produce
                                                    // the same position; the list helpers drop the
                                                    // duplicates.
                                                    AddGridObjectToAvailablePositionList(ref availablePositions, m_FirstGridObject, currentPosition, nextGridObjectTrackDirection, ref initialConnectingAnchors, buildermode);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        for (int i = 0; i < availablePositions.Count; ++i)
        {
            // Only spawn spots are highlighted. The extra tiles of a multi-tile object were stored
            // only to block overlapping candidates.
            if (availablePositions[i].m_IsSpawnSpot)
            {
                TileHighlight tileHighlight = Instantiate(Resources.Load<TileHighlight>(TILE_HIGHLIGHT_PATH));
                tileHighlight.transform.parent = transform;
                Tile assignedTile = buildermode.GridHandler.GetTileFromWorldPosition(availablePositions[i].m_Position);
                if (assignedTile == null)
                    continue;
                // The highlight is placed at the tile's own centre rather than at the raw
                // connector position.
                tileHighlight.InitiliazeHighlight(trackPieceComponent.GridObject, assignedTile.transform.position);
                m_TileHighlights.Add(tileHighlight);
            }
        }
    }

    /// <summary>
    /// Returns true when any recorded unit's object sits on the given position in x and z, within
    /// AreFloatSimilar's tolerance. Null or destroyed unit objects are skipped, and Y is ignored so
    /// height differences do not matter.
    /// </summary>
    public bool IsTileContainsGhostUnit(Vector3 position)
    {
        for (int i = 0; i < m_GhostPathUnits.Count; i++)
        {
            if (m_GhostPathUnits[i].m_GhostGridObject != null && AreVectorSimilar(m_GhostPathUnits[i].m_GhostGridObject.transform.position, position, true))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ends the drag hint: each surviving highlight is stopped and its GameObject destroyed.
    /// Entries already destroyed elsewhere compare equal to null and are skipped.
    /// </summary>
    public void EndDragGhostStateHint()
    {
        for (int i = 0; i < m_TileHighlights.Count; ++i)
        {
            if (m_TileHighlights[i] != null)
            {
                m_TileHighlights[i].StopHighlight();
                Destroy(m_TileHighlights[i].gameObject);
            }
        }

        // Cleared so the next CheckForConnectingTrackPieces starts from an empty list.
        m_TileHighlights.Clear();
    }

    /// <summary>
    /// Called by the IsTrackHelperActive setter on every accepted assignment.
    /// </summary>
    public void OnGhostPathHelperActivationStatusChanged()
    {
        if (m_IsGhostPathHelperActive)
        {
            CreateGhostPath();
        }
        else
        {
            DeleteGhostPath();
        }
    }

    public void OnGhostPathHelperButtonTap()
    {
        // Toggles through the property, so enabling is still subject to the saved flag check.
        IsTrackHelperActive = !IsTrackHelperActive;
        if (IsTrackHelperActive)
        {

        }
    }

    public void OnGearPlacedOnGrid(Gear gear)
    {
        // The property assignment runs the activation callback before the gear is stored.
        // RecreateGhostPath later uses m_CurrentGearToReach as its target and does nothing while
        // it is null.
        IsTrackHelperActive = true;
        m_CurrentGearToReach = gear;
        ShowGhostPathUIPanel();
        CreateGhostPath();
    }

    public void OnGearCollected(Gear gear)
    {
        // The target is cleared first, so a rebuild scheduled by this deletion finds no gear and
        // builds nothing.
        m_CurrentGearToReach = null;
        HideGhostPathUIPanel();
        DeleteGhostPath();
    }

    public void OnTrainDroppedOnTrack(BasicTrain basicTrain)
    {
        // The panel is shown for any Engine, while a build is requested only for a driver train. A
        // train can satisfy either condition, both or neither.
        if (basicTrain is Engine)
        {
            ShowGhostPathUIPanel();
        }
        if (basicTrain.IsDriver)
        {
            CreateGhostPath();
        }
    }

    public void OnTrainRemovedFromGrid(BasicTrain basicTrain)
    {
        // The branch depends on whether any Engine remains on the track, not on the removed train.
        // With an Engine left, the panel stays and a driver's removal requests a build; otherwise
        // the panel is hidden and the path is deleted with the timer.
        if (IsGridContainsEngineOnTrack())
        {
            ShowGhostPathUIPanel();
            if (basicTrain.IsDriver)
            {
                CreateGhostPath();
            }
        }
        else
        {
            HideGhostPathUIPanel();
            DeleteGhostPath();
        }
    }

    public void OnTrainCrashed(BasicTrain basicTrain)
    {
        // Handled the same way as a removal: with an Engine still on track a crashed driver
        // requests a build, otherwise the path is deleted.
        if (IsGridContainsEngineOnTrack())
        {
            ShowGhostPathUIPanel();
            if (basicTrain.IsDriver)
            {
                CreateGhostPath();
            }
        }
        else
        {
            HideGhostPathUIPanel();
            DeleteGhostPath();
        }
    }

    public void OnReturnButtonFired()
    {
        // The field is written directly, which bypasses the setter and its callback. The path is
        // then deleted immediately, with no timer and no rebuild, and async auto-loading is
        // switched off.
        m_IsGhostPathHelperActive = false;
        m_ReturningToMainMenu = true;
        ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = false;
        DeleteGhostPath(false, true);
    }

    public void DeleteGhostPath(bool createGhostPathAfterDeletion = false, bool immediate = false)
    {
        // A rebuild already queued for the end of the frame is cancelled first, so it cannot run
        // against the path being removed.
        StopCoroutine("RecreateGhostPathOnNextFrame");
        // Stored even when a deletion is already in progress, so the running timer's completion
        // uses this latest request.
        m_CreateGhostPathAfterDeletion = createGhostPathAfterDeletion;
        // A second call during a timed deletion does nothing beyond updating the flag above.
        if (!m_InDeletingProcess)
        {
            if (m_IsGhostPathActive)
            {
                // A timed deletion marks itself in progress and starts the timer. An immediate one
                // skips both, so m_InDeletingProcess stays false and OnDeletionProcessCompleted is
                // not called; no rebuild follows even when one was requested.
                if (!immediate)
                {
                    m_InDeletingProcess = true;
                    m_DeletionProcessTimer.Start(); 
                }
                // Walked anchors are discarded, while m_GhostPathUnits keeps its entries until the
                // next path is built.
                m_ChosenAnchors.Clear();
                for (int i = 0; i < m_GhostPathUnits.Count; ++i)
                {
                    if (!string.IsNullOrEmpty(m_GhostPathUnits[i].m_ReplacedGridObjectId))
                    {
                        // A displaced piece is reloaded only if each tile it covered is empty or
                        // holds an object still in ghost state. A real piece placed there since
                        // then blocks the restore.
                        bool canRestoreBackUp = true;
                        GridHandler gridHandler = ToolProvider.GetCurrentBuilderMode().GridHandler;
                        for (int j = 0; j < m_GhostPathUnits[i].m_ReplacedGridObjectPositions.Count; ++j)
                        {
                            GridObject existingObject = gridHandler.GetGridObjectAtWorldPosition(m_GhostPathUnits[i].m_ReplacedGridObjectPositions[j]);
                            if(existingObject != null)
                            {
                                if(!existingObject.AssociatedTile.IsInGhostState)
                                {
                                    canRestoreBackUp = false;
                                }
                            }
                        }

                        if (canRestoreBackUp)
                        {
                            // The piece is rebuilt from its saved ID, position and rotation. It is
                            // then marked as dragged and sent OnTouchEnded at its on-screen point,
                            // the same sequence CalculatePath uses to place ghost pieces.
                            GridObject loadedGridObject = BuilderItemLoader.LoadGridObject(m_GhostPathUnits[i].m_ReplacedGridObjectId, CollectionData.GetPrefabPathForItem(m_GhostPathUnits[i].m_ReplacedGridObjectId), false);
                            loadedGridObject.BuilderMode = ToolProvider.GetCurrentBuilderMode();
                            loadedGridObject.transform.position = m_GhostPathUnits[i].m_ReplaceGridObjectPosition;
                            loadedGridObject.transform.eulerAngles = m_GhostPathUnits[i].m_ReplacedGridObjectEulerAngle;
                            loadedGridObject.IsDragged = true;
                            TouchEvent touchEvent = new TouchEvent();
                            Vector3 point = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.WorldToScreenPoint(m_GhostPathUnits[i].m_ReplaceGridObjectPosition);
                            touchEvent.position = new Vector2(point.x, point.y);
                            loadedGridObject.OnTouchEnded(touchEvent);
                        }
                    }

                    // Only objects whose tile is still in ghost state are removed, so reused
                    // existing pieces stay on the grid. The immediate flag is passed on to each
                    // object's own deletion.
                    if(m_GhostPathUnits[i].m_GhostGridObject != null)
                    {
                        if (m_GhostPathUnits[i].m_GhostGridObject.AssociatedTile.IsInGhostState)
                        {
                            m_GhostPathUnits[i].m_GhostGridObject.StartDeletionProcess(immediate);
                        }
                    }
                }
                // Cleared right after the loop, so later calls see no active path even while the
                // timer is still running.
                m_IsGhostPathActive = false;
            }
            else
            {
                // With no path to remove, completion runs at once, and a requested rebuild is
                // scheduled immediately.
                OnDeletionProcessCompleted();
            }
        }
    }

    /// <summary>
    /// Gets the snap ratio on track.
    /// </summary>
    /// <returns>The snap ratio on track.</returns>
    /// <param name="trackPieceComponent">Track piece component.</param>
    /// <param name="selectedPath">Selected path.</param>
    public static Vector2 GetSnapRatioOnTrack(TrackPieceComponent trackPieceComponent, TrackPath selectedPath)
    {
        // A per-object entry in GRID_OBJECT_TO_SNAP_RATIO takes precedence over path length. For
        // example, IceMountain gets (0.1, 0.9) whatever the path. Any other object gets
        // LONG_PATH_SNAP_RATIO for a path of Length 5 and SHORT_PATH_SNAP_RATIO for Length 2. A
        // null GridObject falls straight through to the length test, which needs a non-null
        // selectedPath.
        if (trackPieceComponent.GridObject != null && GRID_OBJECT_TO_SNAP_RATIO.ContainsKey(trackPieceComponent.GridObject.ObjectID))
        {
            return GRID_OBJECT_TO_SNAP_RATIO[trackPieceComponent.GridObject.ObjectID];
        }
        if (selectedPath.Length >= LONG_PATH_MINIMUM_LENGTH)
        {
            return LONG_PATH_SNAP_RATIO;
        }
        return SHORT_PATH_SNAP_RATIO;
    }

    protected void CreateGhostPath()
    {
    }

    protected void OnDeletionProcessCompleted()
    {
        // Runs from the timer or directly from DeleteGhostPath. The coroutine is started by name
        // so that DeleteGhostPath can cancel it with StopCoroutine using the same name.
        m_InDeletingProcess = false;
        if (m_CreateGhostPathAfterDeletion)
        {
            StartCoroutine("RecreateGhostPathOnNextFrame");
        }
    }

    protected IEnumerator RecreateGhostPathOnNextFrame()
    {
        // The rebuild waits for the end of the current frame, and a DeleteGhostPath call before
        // then stops it.
        yield return new WaitForEndOfFrame();
        RecreateGhostPath();
    }

    protected void RecreateGhostPath()
    {
        // Needs both a target gear and an active helper; otherwise nothing is rebuilt and the
        // panels are left as they are.
        if (m_CurrentGearToReach != null && m_IsGhostPathHelperActive)
        {
            CreateGhostPath(m_CurrentGearToReach.transform.position);
            // A preceding deletion left this false, so it becomes true only if CalculatePath
            // placed at least one unit. It therefore tells whether the rebuild produced a path.
            if (m_IsGhostPathActive)
            {
                ShowGhostPathUIPanel();
            }
            else
            {
                HideGhostPathUIPanel();
                // If no path could be built and the train controller's speed is 0, the train is
                // restarted at target speed 2 and the speed panel opened. CreateGhostPath stops
                // the train before searching. m_AutomaticTrainRestart records that this helper
                // made the restart.
                if (ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed == 0 && ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().TrainSpeedControlPanel)
                {
                    m_AutomaticTrainRestart = true;
                    ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2);
                    ToolProvider.GetGameUIController().TrainSpeedControlPanel.OpenPanel();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when a train can already reach the gear's track. Otherwise it needs a driver
    /// train in the DRIVING state and a speed panel: that train is set to target speed 0, and both
    /// ends are snapped to tile centres before the path is built. If either tile lookup fails, the
    /// train stays stopped and no path is drawn.
    /// </summary>
    protected void CreateGhostPath(Vector3 endPosition)
    {
        if (AreTrainsConnectedToGear(endPosition))
        {
            return;
        }

        BasicTrain nearestTrain = GetNearestTrain(endPosition);
        if (nearestTrain != null && ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().TrainSpeedControlPanel != null)
        {
            m_AutomaticTrainRestart = false;
            ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0);
            ToolProvider.GetGameUIController().TrainSpeedControlPanel.OpenPanel();
            Tile startTile = nearestTrain.GetCurrentTile();
            if (startTile != null)
            {
                Vector3 startPosition = startTile.transform.position;
                Tile endTile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(endPosition);
                if (endTile != null)
                {
                    endPosition = endTile.transform.position;
                    CreateGhostPath(startPosition, endPosition, nearestTrain);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any train's filtered reachable paths share a path with the track piece
    /// under endPosition. With no track piece there, the gear list is empty and the result is
    /// false. The gear list is rebuilt on each pass of the outer loop.
    /// </summary>
    protected bool AreTrainsConnectedToGear(Vector3 endPosition)
    {
        List<BasicTrain> trainList = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;
        for (int i = 0; i < trainList.Count; ++i)
        {
            List<TrackPath> trackPathFromCurrentTrain = trainList[i].GetAllTrackPathsReachableFromCurrentTrackPath();
            trackPathFromCurrentTrain = RemovesAllUnacceptableTrackPaths(trackPathFromCurrentTrain);
            List<TrackPath> trackPathFromGear = GetTrackPathsAtEndPosition(endPosition);
            trackPathFromGear = RemovesAllUnacceptableTrackPaths(trackPathFromGear);
            for (int j = 0; j < trackPathFromGear.Count; ++j)
            {
                if (trackPathFromCurrentTrain.Contains(trackPathFromGear[j]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Among trains that are drivers and in the DRIVING state, returns the one closest to
    /// fromPosition by squared distance, which ranks trains the same as true distance without a
    /// square root. On a tie the earlier train wins. Null entries are logged and skipped. The
    /// result is null when there is no builder mode, no train controller or no qualifying train.
    /// </summary>
    protected BasicTrain GetNearestTrain(Vector3 fromPosition)
    {
        BasicTrain nearestTrain = null;
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
        {
            List<BasicTrain> allTrains = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < allTrains.Count; ++i)
            {
                if (allTrains[i] != null)
                {
                    if (allTrains[i].IsDriver && allTrains[i].CurrentState == BasicTrain.eTrainState.DRIVING)
                    {
                        float currentDistance = (fromPosition - allTrains[i].transform.position).sqrMagnitude;
                        if (currentDistance < nearestDistance)
                        {
                            nearestDistance = currentDistance;
                            nearestTrain = allTrains[i];
                        }
                    }
                }
                else
                {
                    Debug.LogError("There is a train null in the list");
                }
            }
        }
        return nearestTrain;
    }

    /// <summary>
    /// Chooses where the ghost path starts and the point it heads for, then hands off to
    /// CalculatePath. Equal start and end tiles (Y ignored) return before any state is touched.
    /// Otherwise units and anchors are cleared, and the train's filtered reachable paths are
    /// compared with those under the gear; the method stops early if they already share one.
    /// </summary>
    protected void CreateGhostPath(Vector3 startPosition, Vector3 endPosition, BasicTrain train)
    {
        if (AreVectorSimilar(startPosition, endPosition, true))
        {
            return;
        }

        m_CurrentTrainUsedToCalculateGhostPath = train;
        m_GhostPathUnits.Clear();
        m_ChosenAnchors.Clear();
        GridHandler gridHandler = ToolProvider.GetCurrentBuilderMode().GridHandler;
        List<TrackPath> trackPathFromCurrentTrain = train.GetAllTrackPathsReachableFromCurrentTrackPath();
        trackPathFromCurrentTrain = RemovesAllUnacceptableTrackPaths(trackPathFromCurrentTrain);
        List<TrackPath> trackPathFromGear = GetTrackPathsAtEndPosition(endPosition);
        trackPathFromGear = RemovesAllUnacceptableTrackPaths(trackPathFromGear);
        for (int j = 0; j < trackPathFromGear.Count; ++j)
        {
            if (trackPathFromCurrentTrain.Contains(trackPathFromGear[j]))
            {
                return;
            }
        }

        TrackPath nearestTrackPathToGear = null;
        TrackPath nearestTrackPathToGear2 = null;
        // Gear not on track: the path starts from the train's reachable path nearest the gear, and
        // the gear tile stays the end point.
        if (trackPathFromGear.Count == 0)
        {
            nearestTrackPathToGear = GetNearestTrackPathToEndPosition(trackPathFromCurrentTrain, endPosition);
        }
        else
        {
            // Gear on track: every path reachable from the gear is taken, and the closest
            // train/gear pair of paths is chosen. If either side is empty, both stay null and
            // nothing is built.
            List<TrackPath> nextTrackPathFromGear = gridHandler.GetAllTrackPathsReachableFromPosition(endPosition);
            nextTrackPathFromGear = RemovesAllUnacceptableTrackPaths(nextTrackPathFromGear);
            TrackPathCombination trackPathCombination = GetNearestTrackPathCombination(trackPathFromCurrentTrain, nextTrackPathFromGear);
            if (trackPathCombination.m_TrackPath1 != null && trackPathCombination.m_TrackPath2 != null)
            {
                nearestTrackPathToGear = trackPathCombination.m_TrackPath1;
                nearestTrackPathToGear2 = trackPathCombination.m_TrackPath2;
            }
        }
        if (nearestTrackPathToGear != null)
        {
            TrackPiece nearestTrackPieceFromTrain = nearestTrackPathToGear.GetComponentInParent<TrackPiece>();
            TrackPieceComponent nearestTrackPieceComponent = gridHandler.GetTrackPieceComponentAtWorldPosition(nearestTrackPieceFromTrain.transform.position);
            // With a gear-side path chosen, the end point moves from the gear to that path's
            // TrackPiece.
            if (nearestTrackPathToGear2 != null)
            {
                TrackPiece nearestTrackPieceFromGear = nearestTrackPathToGear2.GetComponentInParent<TrackPiece>();
                endPosition = nearestTrackPieceFromGear.transform.position;
            }
            if (nearestTrackPieceComponent != null)
            {
                List<TrackPieceComponent.ConnectingAnchors> connectedAnchors = new List<TrackPieceComponent.ConnectingAnchors>(nearestTrackPieceComponent.ConnectingAnchorList);
                if (connectedAnchors.Count > 0)
                {
                    Tile currentTrainTile = gridHandler.GetTileFromWorldPosition(train.transform.position);
                    // Start anchors are dropped when their connector lies outside the grid, when
                    // they do not belong to the chosen path, or when their connector is on the
                    // train's own tile. Iterating backwards keeps indexes valid while removing.
                    for (int index = connectedAnchors.Count - 1; index >= 0; index--)
                    {
                        if (!gridHandler.IsPointWithinGridBound(connectedAnchors[index].m_GridConnector.position, true) || !connectedAnchors[index].m_TrackAnchor.ContainsTrackPath(nearestTrackPathToGear) || gridHandler.GetTileFromWorldPosition(connectedAnchors[index].m_GridConnector.position) == currentTrainTile)
                        {
                            connectedAnchors.RemoveAt(index);
                        }
                    }
                }

                // The anchor whose connector is nearest the end point by squared distance starts
                // the recursion.
                if (connectedAnchors.Count > 0)
                {
                    TrackPieceComponent.ConnectingAnchors nearestAnchor = null;
                    float nearestDistance = float.MaxValue;
                    for (int index = 0; index < connectedAnchors.Count; index++)
                    {
                        float newDistance = (endPosition - connectedAnchors[index].m_GridConnector.position).sqrMagnitude;
                        if (newDistance < nearestDistance)
                        {
                            nearestAnchor = connectedAnchors[index];
                            nearestDistance = newDistance;
                        }
                    }
                    if (nearestAnchor != null)
                    {
                        CalculatePath(nearestTrackPieceComponent, nearestAnchor, endPosition);
                    }
                }
                else
                {
                    // Fallback when no start anchor survived: the path restarts from the piece
                    // under the train's current path and aims at the gear-reachable path nearest
                    // the train's tile. If there is no such path, the end point stays as it was.
                    // The train-tile filter is not applied this time.
                    nearestTrackPathToGear = train.CurrentTrackPath;
                    nearestTrackPieceFromTrain = nearestTrackPathToGear.GetComponentInParent<TrackPiece>();
                    List<TrackPath> nextTrackPathFromGear = gridHandler.GetAllTrackPathsReachableFromPosition(endPosition);
                    nextTrackPathFromGear = RemovesAllUnacceptableTrackPaths(nextTrackPathFromGear);
                    TrackPath closestTrackPathToTrain = GetNearestTrackPathToEndPosition(nextTrackPathFromGear, startPosition);
                    nearestTrackPathToGear2 = closestTrackPathToTrain;
                    nearestTrackPieceComponent = gridHandler.GetTrackPieceComponentAtWorldPosition(nearestTrackPieceFromTrain.transform.position);
                    if (nearestTrackPathToGear2 != null)
                    {
                        TrackPiece nearestTrackPieceFromGear = nearestTrackPathToGear2.GetComponentInParent<TrackPiece>();
                        endPosition = nearestTrackPieceFromGear.transform.position;
                    }
                    if (nearestTrackPieceComponent != null)
                    {
                        connectedAnchors = new List<TrackPieceComponent.ConnectingAnchors>(nearestTrackPieceComponent.ConnectingAnchorList);
                        if (connectedAnchors.Count > 0)
                        {
                            for (int index = connectedAnchors.Count - 1; index >= 0; index--)
                            {
                                if (!gridHandler.IsPointWithinGridBound(connectedAnchors[index].m_GridConnector.position, true) || !connectedAnchors[index].m_TrackAnchor.ContainsTrackPath(nearestTrackPathToGear))
                                {
                                    connectedAnchors.RemoveAt(index);
                                }
                            }
                        }

                        if (connectedAnchors.Count > 0)
                        {
                            TrackPieceComponent.ConnectingAnchors nearestAnchor = null;
                            float nearestDistance = float.MaxValue;
                            for (int index = 0; index < connectedAnchors.Count; index++)
                            {
                                float newDistance = (endPosition - connectedAnchors[index].m_GridConnector.position).sqrMagnitude;
                                if (newDistance < nearestDistance)
                                {
                                    nearestAnchor = connectedAnchors[index];
                                    nearestDistance = newDistance;
                                }
                            }
                            if (nearestAnchor != null)
                            {
                                CalculatePath(nearestTrackPieceComponent, nearestAnchor, endPosition);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lays one piece per call on the tile beyond anchor, then recurses from that piece toward
    /// endPosition. Each call records its anchor, picks a straight or turn prefab from the anchor's
    /// axis and the offsets to the end, and reuses or replaces whatever is on the tile. It stops on
    /// reaching the end tile, joining a track piece there, running out of exits, finding no prefab,
    /// or hitting MAX_SHOWN_PATH_COUNT.
    /// </summary>
    protected void CalculatePath(TrackPieceComponent startPieceComponent, TrackPieceComponent.ConnectingAnchors anchor, Vector3 endPosition)
    {
        // Adding the anchor to the chosen anchor list
        m_ChosenAnchors.Add(anchor.m_TrackAnchor);

        // we create a ghost grid object for the next tile and add it to our list.
        // we will create either horizontal, vertical, or turn pieces.
        GridHandler gridHandler = ToolProvider.GetCurrentBuilderMode().GridHandler;
        // Horizontal means the anchor faces ±x under Unity's approximate Vector3 equality; any
        // other facing is treated as running along z.
        Vector3 trackPieceDirection = anchor.m_TrackAnchor.transform.forward;
        bool isHorizontal = (trackPieceDirection == Vector3.right || trackPieceDirection == -Vector3.right);

        // getting the (x, z) equivalent position of the closest tile from gear POV
        Vector3 newPosition = new Vector3(anchor.m_GridConnector.position.x, endPosition.y, anchor.m_GridConnector.position.z);
        string gridObjectPrefabID = null;
        GridObject newGridObject = null;
        if (isHorizontal)
        {
            // Reaching the end tile along x finishes the path with a straight.
            if (AreVectorSimilar(newPosition, endPosition))
            {
                gridObjectPrefabID = STRAIGHT_HORIZONTAL_PREFAB;
            }
            else
            {
                // The path keeps going straight while neither the new tile nor the starting piece
                // is level with the end on x and the step brought x closer. Example with unit
                // tiles: a piece at x=0, a connector at x=1 and an end at x=3, z=2 give |1−3|=2 <
                // |0−3|=3, so a straight is placed. From x=2, the connector at x=3 matches the
                // end's x, so a turn is chosen instead.
                if (!AreFloatSimilar(endPosition.x, newPosition.x) && !AreFloatSimilar(startPieceComponent.transform.position.x, endPosition.x) && Mathf.Abs(newPosition.x - endPosition.x) < Mathf.Abs(startPieceComponent.transform.position.x - endPosition.x))
                {
                    gridObjectPrefabID = STRAIGHT_HORIZONTAL_PREFAB;
                }
                else
                {
                    // this is the process of generating a turn path from horizontal to vertical direction
                    bool isNextTileRight = true;
                    // here we determine the next tile is at the right or the left to decide the turn prefab
                    // to be instantiate
                    if (anchor.m_GridConnector.position.x < anchor.m_TrackAnchor.m_AnchorPosition.position.x)
                    {
                        // A connector left of its anchor means the path is travelling toward −x.
                        isNextTileRight = false;
                    }

                    // Determining the class we will create based on the Next Tile's position
                    if (endPosition.z > newPosition.z)
                    {
                        // In the example above the path travels toward +x, and the end's z of 2 is
                        // above the tile's 0, so TopLeftTurn is placed. When the z values are
                        // exactly equal neither branch runs, no ID is set, and the path ends at
                        // this step.
                        gridObjectPrefabID = isNextTileRight ? TOP_LEFT_TURN_PREFAB : TOP_RIGHT_TURN_PREFAB;
                    }
                    else if (endPosition.z < newPosition.z)
                    {
                        gridObjectPrefabID = isNextTileRight ? BOTTOM_LEFT_TURN_PREFAB : BOTTOM_RIGHT_TURN_PREFAB;
                    }
                }
            }
        }
        else
        {
            // The same rules apply along z: a straight finishes on the end tile, another straight
            // follows while z is still closing, and otherwise a turn is picked.
            if (AreVectorSimilar(newPosition, endPosition))
            {
                gridObjectPrefabID = STRAIGHT_VERTICAL_PREFAB;
            }
            else
            {
                if (!AreFloatSimilar(endPosition.z, newPosition.z) && !AreFloatSimilar(startPieceComponent.transform.position.z, endPosition.z) && Mathf.Abs(newPosition.z - endPosition.z) < Mathf.Abs(startPieceComponent.transform.position.z - endPosition.z))
                {
                    gridObjectPrefabID = STRAIGHT_VERTICAL_PREFAB;
                }
                else
                {
                    // this is the process of generating a turn path from vertical to horizontal direction
                    bool isNextTileRight = true;
                    // here we determine the next tile is above or below to decide the turn prefab
                    // to be instantiate
                    if (anchor.m_GridConnector.position.z < anchor.m_TrackAnchor.m_AnchorPosition.position.z)
                    {
                        // A connector below its anchor in z clears the flag; it stays true when
                        // the path travels toward +z.
                        isNextTileRight = false;
                    }

                    // Determining the class we will create based on the Next Tile's position
                    if (endPosition.x > newPosition.x)
                    {
                        // The turn depends on the end's x. Travelling toward +z with a larger end
                        // x gives BottomRightTurn, and travelling toward −z gives TopRightTurn.
                        // Equal x leaves no ID and ends the path.
                        gridObjectPrefabID = isNextTileRight ? BOTTOM_RIGHT_TURN_PREFAB : TOP_RIGHT_TURN_PREFAB;
                    }
                    else if (endPosition.x < newPosition.x)
                    {
                        gridObjectPrefabID = isNextTileRight ? BOTTOM_LEFT_TURN_PREFAB : TOP_LEFT_TURN_PREFAB;
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(gridObjectPrefabID))
        {
            // An object already on the target tile decides between reusing it, swapping in a
            // combined piece, or plain replacement.
            GridObject alreadyExistinGridObject = gridHandler.GetGridObjectAtWorldPosition(newPosition);
            GhostPathUnit unit = null;
            if (alreadyExistinGridObject != null)
            {
                // The object is kept as is when it already carries the chosen route, or when one
                // of its paths continues from the last anchor toward the end. The unit then
                // records no replacement, so deletion leaves it alone.
                if (IsCurrentTrackPieceCompatible(gridObjectPrefabID, alreadyExistinGridObject) || IsCurrentTrackPieceAcceptable(alreadyExistinGridObject, endPosition))
                {
                    newGridObject = alreadyExistinGridObject;
                    unit = new GhostPathUnit(newGridObject, null);
                }
            }
            if (unit == null)
            {
                // A known track piece is swapped for the combined piece listed in
                // COMPLEMENTARY_PIECES under the chosen prefab. Any other object is replaced by
                // the chosen prefab itself.
                if (alreadyExistinGridObject != null && TRACK_PIECE_IDS.Contains(alreadyExistinGridObject.ObjectID))
                {
                    gridObjectPrefabID = COMPLEMENTARY_PIECES[gridObjectPrefabID][alreadyExistinGridObject.ObjectID];
                }
                newGridObject = BuilderItemLoader.LoadGridObject(gridObjectPrefabID, PREFAB_TRACKS_PATH, false);
                // The unit captures the displaced object before that object is deleted immediately
                // below. Reversing these two steps would record a deleted object.
                unit = new GhostPathUnit(newGridObject, alreadyExistinGridObject);
                if (alreadyExistinGridObject != null)
                {
                    alreadyExistinGridObject.StartDeletionProcess(true);
                }
                // The new piece gets its builder mode and ghost state before it is positioned. The
                // simulated touch end at its screen point then drops it onto the tile.
                newGridObject.BuilderMode = ToolProvider.GetCurrentBuilderMode();
                newGridObject.SetToGhostState();
                newGridObject.transform.position = newPosition;
                newGridObject.IsDragged = true;
                TouchEvent touchEvent = new TouchEvent();
                Vector3 point = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.WorldToScreenPoint(newPosition);
                touchEvent.position = new Vector2(point.x, point.y);
                newGridObject.OnTouchEnded(touchEvent);
            }
            // The path counts as active once any unit exists, including a reused existing piece.
            m_IsGhostPathActive = true;
            m_GhostPathUnits.Add(unit);
            // Placing a piece on the end tile ends the recursion.
            if (AreVectorSimilar(newPosition, endPosition))
            {
                return;
            }

            // we get all the anchors that is agains free space and the anchor that is placed at
            TrackPieceComponent newPieceComponent = newGridObject.GetGridComponent<TrackPieceComponent>();
            // Candidate exits of the new piece are filtered: connectors outside the grid are
            // dropped, and so is any anchor lying on a position already walked. This removes the
            // side the path entered by, so the path cannot double back.
            List<TrackPieceComponent.ConnectingAnchors> connectedAnchors = new List<TrackPieceComponent.ConnectingAnchors>(newPieceComponent.ConnectingAnchorList);
            if (connectedAnchors.Count > 0)
            {
                for (int index = connectedAnchors.Count - 1; index >= 0; index--)
                {
                    if (!ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(connectedAnchors[index].m_GridConnector.position, true))
                    {
                        connectedAnchors.RemoveAt(index);
                    }
                    else
                    {
                        for (int anchorIndex = 0; anchorIndex < m_ChosenAnchors.Count; anchorIndex++)
                        {
                            if (AreVectorSimilar(connectedAnchors[index].m_TrackAnchor.m_AnchorPosition.position, m_ChosenAnchors[anchorIndex].m_AnchorPosition.position))
                            {
                                connectedAnchors.RemoveAt(index);
                                break;
                            }
                        }
                    }
                }
            }

            if (connectedAnchors.Count > 0)
            {
                for (int i = 0; i < connectedAnchors.Count; ++i)
                {
                    // If an exit lands on the end tile and the track piece there has an anchor at
                    // the same spot, the ghost path already joins it and stops without placing
                    // more.
                    if (AreVectorSimilar(connectedAnchors[i].m_GridConnector.position, endPosition, true))
                    {
                        TrackPieceComponent newGridTrackComponent = gridHandler.GetTrackPieceComponentAtWorldPosition(endPosition);
                        if (newGridTrackComponent != null)
                        {
                            List<TrackPieceComponent.ConnectingAnchors> otherPiecesConnectingAnchors = newGridTrackComponent.ConnectingAnchorList;
                            for (int j = 0; j < otherPiecesConnectingAnchors.Count; ++j)
                            {
                                if (AreVectorSimilar(otherPiecesConnectingAnchors[j].m_TrackAnchor.m_AnchorPosition.position, connectedAnchors[i].m_TrackAnchor.m_AnchorPosition.position))
                                {
                                    return;
                                }
                            }

                        }
                    }
                }

                // Otherwise the exit nearest the end by squared distance is followed.
                TrackPieceComponent.ConnectingAnchors nearestAnchor = null;
                float nearestDistance = float.MaxValue;
                for (int index = 0; index < connectedAnchors.Count; index++)
                {
                    float newDistance = (endPosition - connectedAnchors[index].m_GridConnector.position).sqrMagnitude;
                    if (newDistance < nearestDistance)
                    {
                        nearestAnchor = connectedAnchors[index];
                        nearestDistance = newDistance;
                    }
                }
                if (nearestAnchor != null)
                {
                    // The recursion stops at MAX_SHOWN_PATH_COUNT units and logs an error instead
                    // of continuing.
                    if (m_GhostPathUnits.Count < MAX_SHOWN_PATH_COUNT)
                    {
                        CalculatePath(newPieceComponent, nearestAnchor, endPosition);
                    }
                    else
                    {
                        Debug.LogError("MAX Ghost path Count Reached");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the existing object's ID is in the chosen prefab's COMPATIBLE_PIECES list.
    /// For straights only, objects in TUNNELS_BRIDGES_CRASHWALLS_STATIONS_SPEEDBOOSTS also qualify
    /// when their connection directions include LEFT (horizontal) or UP (vertical). trackPieceType
    /// must be one of the six COMPATIBLE_PIECES keys, or the lookup throws.
    /// </summary>
    protected bool IsCurrentTrackPieceCompatible(string trackPieceType, GridObject gridObjectOnNextTile)
    {
        bool isCompatible = false;
        if (COMPATIBLE_PIECES[trackPieceType].Contains(gridObjectOnNextTile.ObjectID))
        {
            isCompatible = true;
        }
        else
        {
            if (trackPieceType == STRAIGHT_HORIZONTAL_PREFAB || trackPieceType == STRAIGHT_VERTICAL_PREFAB)
            {
                if (TUNNELS_BRIDGES_CRASHWALLS_STATIONS_SPEEDBOOSTS.Contains(gridObjectOnNextTile.ObjectID))
                {
                    List<TrackPieceComponent.TrackConnection.TrackConnectionDirection> availableTrackPieces = TrackPieceComponent.TrackConnection.GetAllTrackConnectionDirections(gridObjectOnNextTile.GetGridComponent<TrackPieceComponent>());
                    if (trackPieceType == STRAIGHT_HORIZONTAL_PREFAB)
                    {
                        if (availableTrackPieces.Contains(TrackPieceComponent.TrackConnection.TrackConnectionDirection.LEFT))
                        {
                            isCompatible = true;
                        }
                    }
                    else
                    {
                        if (availableTrackPieces.Contains(TrackPieceComponent.TrackConnection.TrackConnectionDirection.UP))
                        {
                            isCompatible = true;
                        }
                    }
                }
            }
        }
        return isCompatible;
    }

    /// <summary>
    /// Returns true when the existing piece can continue the ghost path as it stands. It must not
    /// be in ALWAYS_INACCEPTABLE_TRACK_PIECES and must have a TrackPieceComponent. One of its paths
    /// must have an anchor at the last chosen anchor's position (Y included) whose opposite anchor
    /// faces the end point. The opposite anchor is Anchors[1] when the match is at index 0 and
    /// Anchors[0] otherwise, so each path needs at least two anchors. With no chosen anchor the
    /// result is false.
    /// </summary>
    protected bool IsCurrentTrackPieceAcceptable(GridObject gridObjectOnNextTile, Vector3 endPosition)
    {
        if (m_ChosenAnchors.Count > 0)
        {
            if (!ALWAYS_INACCEPTABLE_TRACK_PIECES.Contains(gridObjectOnNextTile.ObjectID))
            {
                TrackPieceComponent currentTrackComponent = gridObjectOnNextTile.GetGridComponent<TrackPieceComponent>();
                if (currentTrackComponent != null)
                {
                    Vector3 previousAnchorPosition = m_ChosenAnchors[m_ChosenAnchors.Count - 1].transform.position;
                    List<string> currentPathIds = currentTrackComponent.TrackPiece.PathIDs;
                    for (int index = 0; index < currentPathIds.Count; index++)
                    {
                        TrackPath path = TrackController.Instance.GetTrackPath(currentPathIds[index]);
                        if (path != null)
                        {
                            for (int anchorIndex = 0; anchorIndex < path.Anchors.Count; anchorIndex++)
                            {
                                if (AreVectorSimilar(path.Anchors[anchorIndex].transform.position, previousAnchorPosition, false))
                                {
                                    TrackAnchor otherAnchor = (anchorIndex == 0) ? path.Anchors[1] : path.Anchors[0];
                                    if (IsTransformTowardEndPosition(otherAnchor.transform, endPosition))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The anchor faces endPosition when its forward vector opposes the flattened vector from the
    /// end to the anchor. Example: an anchor at (0,0,0) facing +x with an end at (5,0,0) gives the
    /// vector (−1,0,0) and a dot of −1, so the result is true. Facing ±z gives 0 and false. An end
    /// at the anchor's own x and z also gives false, because the vector normalizes to zero.
    /// </summary>
    protected bool IsTransformTowardEndPosition(Transform anchor, Vector3 endPosition)
    {
        Vector3 direction = anchor.forward;
        Vector3 directionToEndPosition = (anchor.position - new Vector3(endPosition.x, anchor.position.y, endPosition.z)).normalized;
        return (Vector3.Dot(direction, directionToEndPosition) < 0);
    }

    /// <summary>
    /// Removes, in place, each path whose parent GridObject is in ALWAYS_INACCEPTABLE_TRACK_PIECES,
    /// and returns the same list instance. Walking backwards keeps the remaining indexes valid.
    /// Every path must have a GridObject parent, since its ID is read without a null check.
    /// </summary>
    protected List<TrackPath> RemovesAllUnacceptableTrackPaths(List<TrackPath> trackPaths)
    {
        if (trackPaths.Count > 0)
        {
            for (var index = trackPaths.Count - 1; index >= 0; index--)
            {
                GridObject gridObject = trackPaths[index].GetComponentInParent<GridObject>();
                if (ALWAYS_INACCEPTABLE_TRACK_PIECES.Contains(gridObject.ObjectID))
                {
                    trackPaths.RemoveAt(index);
                }
            }
        }
        return trackPaths;
    }

    /// <summary>
    /// Compares every train path with every gear path by squared distance between their transforms
    /// and keeps the closest pair. Because the test is &lt;=, a tie goes to the pair found later,
    /// unlike the strict &lt; used by the other nearest searches. An empty list on either side
    /// leaves both fields null.
    /// </summary>
    protected TrackPathCombination GetNearestTrackPathCombination(List<TrackPath> trackPathFromTrain, List<TrackPath> trackPathFromGear)
    {
        float minimumDistance = float.MaxValue;
        TrackPath trackPath1 = null;
        TrackPath trackPath2 = null;
        for (int i = 0; i < trackPathFromTrain.Count; ++i)
        {
            for (int j = 0; j < trackPathFromGear.Count; ++j)
            {
                float distance = (trackPathFromGear[j].transform.position - trackPathFromTrain[i].transform.position).sqrMagnitude;
                if (distance <= minimumDistance)
                {
                    minimumDistance = distance;
                    trackPath1 = trackPathFromTrain[i];
                    trackPath2 = trackPathFromGear[j];
                }
            }
        }
        TrackPathCombination newTrackPathTrackPathCombination = new TrackPathCombination();
        newTrackPathTrackPathCombination.m_TrackPath1 = trackPath1;
        newTrackPathTrackPathCombination.m_TrackPath2 = trackPath2;
        return newTrackPathTrackPathCombination;
    }

    /// <summary>
    /// Returns the nearest path by squared distance to endPosition. On a tie the first wins, and an
    /// empty list gives null.
    /// </summary>
    protected TrackPath GetNearestTrackPathToEndPosition(List<TrackPath> trackPaths, Vector3 endPosition)
    {
        TrackPath nearestTrackPath = null;
        float distance = float.MaxValue;
        for (int i = 0; i < trackPaths.Count; ++i)
        {
            float currentDistance = (endPosition - trackPaths[i].transform.position).sqrMagnitude;
            if (currentDistance < distance)
            {
                distance = currentDistance;
                nearestTrackPath = trackPaths[i];
            }
        }
        return nearestTrackPath;
    }

    /// <summary>
    /// Collects the paths of the track piece under endPosition, looked up by ID from
    /// TrackController and added once each. With no track piece there, the list is empty.
    /// </summary>
    protected List<TrackPath> GetTrackPathsAtEndPosition(Vector3 endPosition)
    {
        List<TrackPath> trackPaths = new List<TrackPath>();
        TrackPieceComponent nextTrackPieceComponent = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTrackPieceComponentAtWorldPosition(endPosition);
        if (nextTrackPieceComponent != null)
        {
            List<string> trackPathIds = nextTrackPieceComponent.TrackPiece.PathIDs;
            for (int i = 0; i < trackPathIds.Count; ++i)
            {
                TrackPath path = TrackController.Instance.GetTrackPath(trackPathIds[i]);
                if (!trackPaths.Contains(path))
                {
                    trackPaths.Add(path);
                }
            }
        }
        return trackPaths;
    }

    /// <summary>
    /// Adds a position unless one equal to it under Vector3 == is already present. The first entry
    /// for a position keeps its spawn flag. The caller's list is modified directly.
    /// </summary>
    protected void AddPositionToAvailableList(ref List<GhostPosition> positions, Vector3 nextPosition, bool isSpawnSpot)
    {
        bool containsPosition = false;
        for (int i = 0; i < positions.Count; ++i)
        {
            if (positions[i].m_Position == nextPosition)
            {
                containsPosition = true;
            }
        }
        if (!containsPosition)
        {
            GhostPosition newPosition = new GhostPosition();
            newPosition.m_Position = nextPosition;
            newPosition.m_IsSpawnSpot = isSpawnSpot;
            positions.Add(newPosition);
        }
    }

    /// <summary>
    /// A position is usable when it lies inside the grid, its tile is empty, missing or holds
    /// currentGridObject, and no stored candidate already has that exact position. Neither ref
    /// argument is reassigned.
    /// </summary>
    protected bool IsPositionValid(ref List<GhostPosition> ghostPositions, ref GridObject currentGridObject, BuilderMode buildermode, Vector3 position)
    {
        if (buildermode.GridHandler.IsPointWithinGridBound(position, true))
        {
            Tile tile = buildermode.GridHandler.GetTileFromWorldPosition(position);
            if (tile != null)
            {
                if (tile.SnappedObject != null && tile.SnappedObject != currentGridObject)
                {
                    return false;
                }
            }
            for (int j = 0; j < ghostPositions.Count; ++j)
            {
                if (ghostPositions[j].m_Position == position)
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A single-tile object adds the connector position directly as a spawn spot. A
    /// MultiGridObject's centre is placed so that its connecting anchor for currentDirection lines
    /// up with the connector; the centre and all tile anchors must be usable, or none is added.
    /// Example: an anchor at (1.5,0,0) facing +x gives the point (1,0,0). With the centre at
    /// (0,0,0) the offset is (−1,0,0), so a connector at (5,0,0) puts the centre at (4,0,0).
    /// </summary>
    protected void AddGridObjectToAvailablePositionList(ref List<GhostPosition> positions, GridObject gridObject, Vector3 position, TrackPieceComponent.TrackConnection.TrackConnectionDirection currentDirection, ref List<TrackPieceComponent.ConnectingAnchors> initialConnectingAnchors, BuilderMode builderMode)
    {
        if (gridObject is MultiGridObject)
        {
            List<Vector3> multiAnchorPosition = new List<Vector3>();
            MultiGridObject multiGridObject = gridObject as MultiGridObject;
            TrackPieceComponent.ConnectingAnchors connectedAnchor = TrackPieceComponent.TrackConnection.GetConnectingAnchorForDirection(currentDirection, initialConnectingAnchors);
            // The point half a unit back from the anchor along its facing.
            Vector3 gridObjectAnchorPosition = connectedAnchor.m_TrackAnchor.transform.position + connectedAnchor.m_TrackAnchor.transform.forward * -0.5f;
            Vector3 anchorOffsetByGridObjectPosition = multiGridObject.transform.position - gridObjectAnchorPosition;
            Vector3 centerPositionOfGridObject = position + anchorOffsetByGridObjectPosition;
            bool containsAllPositions = true;
            if (IsPositionValid(ref positions, ref gridObject, builderMode, centerPositionOfGridObject))
            {
                for (int i = 0; i < multiGridObject.TileAnchors.Count; ++i)
                {
                    // Tile anchor local positions are added to the centre without rotation.
                    Vector3 anchorWorldPosition = centerPositionOfGridObject + multiGridObject.TileAnchors[i].transform.localPosition;
                    if (IsPositionValid(ref positions, ref gridObject, builderMode, anchorWorldPosition))
                    {
                        multiAnchorPosition.Add(anchorWorldPosition);
                    }
                    else
                    {
                        containsAllPositions = false;
                        break;
                    }
                }
            }
            else
            {
                containsAllPositions = false;
            }
            if (containsAllPositions)
            {
                // The centre is the spawn spot; the other tiles are stored only to block overlaps.
                AddPositionToAvailableList(ref positions, centerPositionOfGridObject, true);
                for (int i = 0; i < multiAnchorPosition.Count; ++i)
                {
                    AddPositionToAvailableList(ref positions, multiAnchorPosition[i], false);
                }
            }
        }
        else
        {
            AddPositionToAvailableList(ref positions, position, true);
        }
    }

    /// <summary>
    /// Raises the game mode switch event.
    /// </summary>
    /// <param name="gameMode">Game mode.</param>
    protected void OnGameModeSwitch(GameEnums.eGameMode gameMode)
    {
        // Build mode requests a path. Navigation and showcase modes delete it with the timer and
        // no rebuild, and other modes change nothing.
        if (gameMode == GameEnums.eGameMode.BUILD_MODE)
        {
            CreateGhostPath();
        }
        else if (gameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            DeleteGhostPath();
        }
        else if (gameMode == GameEnums.eGameMode.SHOW_CASE_MODE)
        {
            DeleteGhostPath();
        }
    }

    protected void OnGridObjectAttachedToGrid(GridObject gridObject)
    {
        // Only a real object that snaps to the grid requests a build. The ghost pieces
        // CalculatePath places are in ghost state and do not retrigger it. AssociatedTile must be
        // non-null here.
        if (!gridObject.AssociatedTile.IsInGhostState && gridObject.IsSnappingToGrid)
        {
            CreateGhostPath();
        }
    }

    protected void OnGridObjectRemovedFromGrid(GridObject gridObject)
    {
        // A removal requests a build when the object has no tile, or when its tile is not in ghost
        // state and the object either snaps to the grid or is a vehicle of a driver train. Ghost
        // pieces removed by DeleteGhostPath do not trigger it.
        if (gridObject.AssociatedTile == null || (gridObject.AssociatedTile != null && !gridObject.AssociatedTile.IsInGhostState && (gridObject.IsSnappingToGrid || (gridObject is GridObjectVehicle && (gridObject as GridObjectVehicle).Train.IsDriver))))
        {
            CreateGhostPath();
        }
    }

    protected bool IsGridContainsEngineOnTrack()
    {
        // Returns true for any Engine on track, driver or not; a track holding only other train
        // types counts as having none.
        List<BasicTrain> trainList = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;
        for (int i = 0; i < trainList.Count; ++i)
        {
            if (trainList[i] is Engine)
            {
                return true;
            }
        }
        return false;
    }

    protected void ShowGhostPathUIPanel()
    {
    }

    protected void HideGhostPathUIPanel()
    {
    }

	public override void OnNotify(ISubject aSubject, object aArgs)
	{
		base.OnNotify(aSubject, aArgs);
	}

	#region Utility
	/// <summary>
	/// Function to calculate difference between two positions and return true or false if it is within offset
	/// </summary>
	bool AreVectorSimilar(Vector3 a, Vector3 b, bool ignoreY = false)
	{
		// Compares each axis with AreFloatSimilar, and ignoreY skips the height. Example: (1, 0,
		// 2) and (1.0005, 5, 2) match with ignoreY and fail without it.
		if (!AreFloatSimilar(a.x, b.x))
		{
			return false;
		}
		if(!ignoreY)
		{
			if (!AreFloatSimilar(a.y, b.y))
			{
				return false;
			}
		}
		if (!AreFloatSimilar(a.z, b.z))
		{
			return false;
		}

		return true;
	}

	bool AreFloatSimilar(float a, float b)
	{
		// 1 mm right now, change if necessary for more precision
		float offset = 0.001f;

		// The tolerance of 0.001 is inclusive: 2.0 and 2.0008 match, but 2.0 and 2.002 do not.
		if (Mathf.Abs(b - a) <= offset)
		{
			return true;
		}

		return false;
	}
	#endregion
}
