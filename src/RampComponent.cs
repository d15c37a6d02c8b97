/*
 * Launches trains off a ramp piece and decides where, and whether, they land. When a train on the
 * ramp path hits the launch trigger, the front train's speed picks a small or big jump. The tile
 * under the matching connector anchor is then inspected to build a JumpData holding the jump path,
 * the landing path and a crash flag. The ramp path's connections are rewired so that only the
 * chosen jump path follows it. The JumpData is kept per train until the train reaches the end of
 * the jump path, where OnTrainEndJump either lands the train on the recorded path or crashes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RampComponent : GridObjectComponent
{
    /// <summary>
    /// Minimum dot product between this ramp's and a landing ramp's JumpDirection forward vectors;
    /// when the absolute value is below it, GetJumpToJumpData returns crash data.
    /// </summary>
    protected const float DOT_PRODUCT_ALIGNEMENT_MINIMUM = 0.85f;
    /// <summary>
    /// Edge-anchor distances for multi-tile ramp-to-ramp jumps: a small jump closer than 0.8, or a
    /// big jump closer than 1.8, is forced onto the flat jump path.
    /// </summary>
    protected const float MULTI_TILE_SMALL_JUMP_DISTANCE = 0.8f;
    protected const float MULTI_TILE_BIG_JUMP_DISTANCE = 1.8f;

    public enum eJumpType
    {
        SMALL = 0, 
        BIG
    }

    /// <summary>
    /// Per-launch result of GetJumpData, read back by OnTrainEndJump when the train reaches the end
    /// of the jump path.
    /// </summary>
    public class JumpData
    {
        public GridObject m_LandingGridObject = null;

        public TrackPath m_JumpPath = null;
        public TrackPath m_LandingPath = null;
        /// <summary>
        /// When true, OnTrainEndJump crashes the train whatever the landing path holds.
        /// </summary>
        public bool m_IsCrashing = false;
        /// <summary>
        /// Read by CheckLanding for the driver: landing flat on a stunt piece that has a
        /// RampComponent crashes the rest of the train.
        /// </summary>
        public bool m_LandingOnFlat = false;

        public eJumpType m_JumpType;

        /// <summary>
        /// Jump path length divided by the small ramp-to-ramp path length. For example, a flat path
        /// of length 4 against a ramp path of 5 gives 0.8. Default crash data leaves it at 0.
        /// </summary>
        public float m_LengthRatioComparedToSingleJump = 0f;

        /// <summary>
        /// Tile index of the landing object at launch time. At landing it is compared with the
        /// object's current tile to detect that the object was moved mid-jump. It stays -1 in
        /// default crash data.
        /// </summary>
        public int m_InitialLandingTileIndex = -1;
    }

    [Header("Anchors")]
    [SerializeField]
    protected Transform m_JumpDirection;
    [SerializeField]
    protected Transform m_SmallJumpConnector;
    [SerializeField]
    protected Transform m_BigJumpConnector;
    [SerializeField]
    protected Transform m_RampEdgeAnchor;

    [Header("Jump Events")]
    [SerializeField]
    protected TrackEvent m_JumpTrigger;
    [SerializeField]
    protected TrackEvent m_LaunchTrigger;
    [SerializeField]
    protected TrackEvent m_MidAirTrigger;

    [Header("Jump Paths")]
    [SerializeField]
    protected CustomTrackPath m_RampPath;
    [SerializeField]
    protected CustomTrackPath m_SmallJumpFlat;
    [SerializeField]
    protected CustomTrackPath m_SmallJumpRamp;
    [SerializeField]
    protected CustomTrackPath m_BigJumpFlat;
    [SerializeField]
    protected CustomTrackPath m_BigJumpRamp;

    /// <summary>
    /// Jump data for each train between launch and landing; the entry is removed when the jump
    /// ends.
    /// </summary>
    private Dictionary<BasicTrain, JumpData> m_TrainDatas = new Dictionary<BasicTrain, JumpData>();
    /// <summary>
    /// The four jump paths whose ids are stripped from the ramp path's connections before the
    /// chosen one is added.
    /// </summary>
    private List<CustomTrackPath> m_JumpPaths = new List<CustomTrackPath>();

    public Transform JumpDirection
    {
        get { return m_JumpDirection; }
    }

    public CustomTrackPath RampPath
    {
        get { return m_RampPath; }
    }

    public Transform RampEdgeAnchor
    {
        get { return m_RampEdgeAnchor; }
    }

    #region Main methods

    protected override void Awake()
    {
        base.Awake();

        InitializeJump();
    }

    protected override void OnDestroy()
    {
        if(m_TrainDatas != null)
        {
            m_TrainDatas.Clear();
            m_TrainDatas = null;
        }

        if(m_JumpPaths != null)
        {
            m_JumpPaths.Clear();
            m_JumpPaths = null;
        }

        base.OnDestroy();
    }

    #endregion

    #region Jump Methods

    /// <summary>
    /// Registers the trigger callbacks and fills m_JumpPaths; it runs from Awake, so it precedes
    /// any trigger. The mid-air trigger gets no callback here; it is only enabled and disabled.
    /// </summary>
    protected void InitializeJump()
    {
        m_JumpTrigger.Initialize(OnJumpTriggered);
        m_LaunchTrigger.Initialize(OnLaunchTriggered);

        m_JumpPaths.Add(m_SmallJumpFlat);
        m_JumpPaths.Add(m_SmallJumpRamp);
        m_JumpPaths.Add(m_BigJumpRamp);
        m_JumpPaths.Add(m_BigJumpFlat);
    }

    protected void OnJumpTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("JumpTrigger"));
    }

    protected void OnLaunchTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        // The jump type comes from the front train's speed, so every car of one train launches
        // with the same type.
        eJumpType jumpType = GetJumpType(train);

        JumpData jumpData = GetJumpData(jumpType);
        // Launches are ignored unless the train is currently on this ramp's own path.
        if(jumpData == null || train.CurrentTrackPath != m_RampPath)
        {
            return;
        }

        jumpData.m_JumpType = jumpType;

        // Removes every jump path id already present, so that the ramp path leads only into the
        // path chosen for this launch. Because the connections are shared, each launch rewires
        // them for whatever train comes next.
        for(int i = 0; i < m_JumpPaths.Count; ++i)
        {
            if(m_RampPath.m_ConnectingPaths.Contains(m_JumpPaths[i].m_Id))
            {
                m_RampPath.m_ConnectingPaths.Remove(m_JumpPaths[i].m_Id);
            }
        }

        m_RampPath.m_ConnectingPaths.Add(jumpData.m_JumpPath.m_Id);

        // The train calls OnTrainEndJump when it reaches the end of its current path, which is the
        // end of the jump path.
        train.OnArrivedAtPathEnd = OnTrainEndJump;

        train.Jump(jumpData);

        // Dictionary.Add throws on a duplicate key, so any earlier entry for this train is dropped
        // first.
        if (m_TrainDatas.ContainsKey(train))
        {
            m_TrainDatas.Remove(train);
        }

        m_TrainDatas.Add(train, jumpData);

        // If it's the last train, we need to force a refresh of the train spline so
        // it doesn't clamp on the length of the current track.
        if (train.RearTrainCoupler.GetAttachedTrain() == null)
        {
            train.DoTrainRefresh = true;
        }
    }

    /// <summary>
    /// Outcomes: no stored data, a crash flag, or no landing path each crash the train. A landing
    /// object that is gone or on a different tile than at launch also crashes it. Otherwise the
    /// train lands. The stored entry is removed afterwards, except in the no-data case, which
    /// returns early.
    /// </summary>
    protected void OnTrainEndJump(BasicTrain train)
    {
        // Unity's overloaded equality makes this true once the component is destroyed. A train
        // still holding the callback then returns before touching the dictionary that OnDestroy
        // set to null.
        if (this == null)
        {
            return;
        }

        // The callback is cleared so that a later path end doesn't run the landing logic again.
        train.OnArrivedAtPathEnd = null;

        if(!m_TrainDatas.ContainsKey(train))
        {
            train.CrashTrain();

            return;
        }

        JumpData jumpData = m_TrainDatas[train];

        if(!jumpData.m_IsCrashing)
        {
            if (jumpData.m_LandingPath != null)
            {
                // If the the jump destination was changed while jumping, the train must crash
                if (jumpData.m_LandingGridObject == null || jumpData.m_LandingGridObject.AssociatedTile == null
                || jumpData.m_LandingGridObject.AssociatedTile.TileIndex != jumpData.m_InitialLandingTileIndex)
                {
                    TriggerTrainCrash(train);
                }
                else
                {
                    // Only the driver is placed on the landing path at its current world position
                    // and checked by CheckLanding; other cars just receive the landing path.
                    if (train.IsDriver)
                    {
                        train.InitPosition(jumpData.m_LandingPath, train.transform.position);

                        CheckLanding(train, jumpData.m_LandingOnFlat);
                    }
                    else
                    {
                        train.LandingPath = jumpData.m_LandingPath;
                    }

                    train.OnJumpLanding();

                    train.TrainEventHandler.HandleEvent(new sNotification("JumpEndTrigger"));
                }
            }
            else
            {
                TriggerTrainCrash(train);
            }
        }
        else
        {
            TriggerTrainCrash(train);
        }

        m_TrainDatas.Remove(train);
        jumpData = null;
    }

    /// <summary>
    /// Crashes the cars behind the driver in three cases. One is landing on a ramp with the same
    /// ObjectID as this piece. Another is landing on a STUNT piece without a ramp whose ObjectID is
    /// in TrackHelper.COMPLEX_STUNTS. The last is landing flat on a STUNT ramp. Any other tile
    /// leaves the train running.
    /// </summary>
    protected void CheckLanding(BasicTrain train, bool landingOnFlat)
    {
        bool crash = false;
        BuilderMode builder = ToolProvider.GetCurrentBuilderMode();

        // The tile is looked up from the driver's world position after InitPosition has moved it
        // onto the landing path.
        Tile landingTile = builder.GridHandler.GetTileFromWorldPosition(train.transform.position);

        if (landingTile.SnappedObject != null)
        {
            RampComponent rampComponent = landingTile.SnappedObject.GetGridComponent<RampComponent>();

            if (rampComponent != null && landingTile.SnappedObject.ObjectID == GridObject.ObjectID)
            {
                crash = true;
            }
            else if(landingTile.SnappedObject.GridObjectType == GameEnums.eGridObjectType.STUNT)
            {
                // Doesn't crash on simple stunt track pieces
                if(rampComponent == null)
                {
                    if(TrackHelper.COMPLEX_STUNTS.Contains(landingTile.SnappedObject.ObjectID))
                    {
                        crash = true;
                    }
                }
                else if(landingOnFlat)
                {
                    crash = true;
                }
            }
        }

        if(crash)
        {
            // Walks from the last car forward through the front couplers until it reaches the
            // driver, so the driver itself is not crashed here.
            BasicTrain car = train.GetLastTrain();

            while(car != train && car != null)
            {
                // The next car is read before this one is crashed, so the walk follows the
                // coupling as it stood before CrashTrain.
                BasicTrain next = car.FrontTrainCoupler.GetAttachedTrain();

                // The driver and each crashed car put each other's trigger colliders on their
                // physics exclusion lists, and each side starts a timer that clears its list.
                train.PhysicComponent.PhysicsBehaviour.AddToExclusionList(car.PhysicComponent.PhysicsTriggerBoxCollider);
                car.PhysicComponent.PhysicsBehaviour.AddToExclusionList(train.PhysicComponent.PhysicsTriggerBoxCollider);

                car.CrashTrain();
                car.PhysicComponent.StartExlcusionListClearTimer();

                car = next;
            }

            train.PhysicComponent.StartExlcusionListClearTimer();
        }
    }

    protected void TriggerTrainCrash(BasicTrain train)
    {
        train.CrashTrain();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// A front-train speed factor of 1.75 or more gives BIG; for example, 1.74 gives SMALL.
    /// </summary>
    protected eJumpType GetJumpType(BasicTrain train)
    {
        float currentSpeedFactor = train.GetFrontTrain().CurrentSpeedFactor;

        if(currentSpeedFactor >= 1.75f)
        {
            return eJumpType.BIG;
        }

        return eJumpType.SMALL;
    }

    /// <summary>
    /// Picks the connector for the jump type and inspects the tile under it. It falls back to
    /// default crash data whenever the point is off the grid or the tile has no TRACK or STUNT
    /// object. The same happens if that object has neither a RampComponent nor a
    /// TrackPieceComponent.
    /// </summary>
    protected JumpData GetJumpData(eJumpType jumpType)
    {
        JumpData jumpData = null;

        // Get possible landing tiles
        Vector3 jumpConnector = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpConnector.position : m_BigJumpConnector.position;

        GridObjectComponent rampComponent = null;

        if (ToolProvider.GetCurrentBuilderMode().GridHandler.IsPointWithinGridBound(jumpConnector, false))
        {
            Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(jumpConnector);

            if (tile != null && tile.SnappedObject != null)
            {
                GameEnums.eGridObjectType gridObjectType = tile.SnappedObject.GridObjectType;
                if (gridObjectType == GameEnums.eGridObjectType.TRACK ||
                gridObjectType == GameEnums.eGridObjectType.STUNT)
                {
                    rampComponent = tile.SnappedObject.GetGridComponent(typeof(RampComponent));

                    if (rampComponent != null)
                    {
                        // When either piece spans several tiles, the distance between the two ramp
                        // edges decides forceFlat. For example, a big jump with a distance of 1.5
                        // (below 1.8) is forced flat.
                        if(tile.SnappedObject is MultiGridObject || GridObject is MultiGridObject)
                        {
                            RampComponent landingRampComponent = rampComponent as RampComponent;

                            float distance = Vector3.Distance(m_RampEdgeAnchor.position, landingRampComponent.RampEdgeAnchor.position);

                            bool forceFlat = false;

                            if(jumpType == eJumpType.SMALL)
                            {
                                forceFlat = distance < MULTI_TILE_SMALL_JUMP_DISTANCE;
                            } 
                            else if(jumpType == eJumpType.BIG)
                            {
                                forceFlat = distance < MULTI_TILE_BIG_JUMP_DISTANCE;
                            }

                            jumpData = GetJumpToJumpData(tile, jumpType, landingRampComponent, forceFlat);
                            // This flag overwrites whatever the returned data held, including
                            // default crash data when the ramps are misaligned.
                            jumpData.m_LandingOnFlat = forceFlat;
                        }
                        else
                        {
                            RampComponent landingRampComponent = rampComponent as RampComponent;

                            jumpData = GetJumpToJumpData(tile, jumpType, landingRampComponent);
                            jumpData.m_LandingOnFlat = false;
                        }
                    }
                    else
                    {
                        rampComponent = tile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

                        if (rampComponent != null)
                        {
                            // Landing on a plain track piece always counts as landing flat.
                            jumpData = GetJumpToTrackJumpData(tile, jumpType);
                            jumpData.m_LandingOnFlat = true;
                        }
                        else
                        {
                            jumpData = GetDefaultJumpData(jumpType);
                        }
                    }
                }
                else
                {
                    jumpData = GetDefaultJumpData(jumpType);
                }
            }
            else
            {
                jumpData = GetDefaultJumpData(jumpType);
            }
        }
        else
        {
            jumpData = GetDefaultJumpData(jumpType);
        }

        return jumpData;
    }

    /// <summary>
    /// Builds a flat jump onto a track piece. The piece is asked for the path best oriented to this
    /// ramp's jump direction near the flat path's end anchor. If it finds none, the jump is marked
    /// as crashing.
    /// </summary>
    protected JumpData GetJumpToTrackJumpData(Tile tile, eJumpType jumpType)
    {
        JumpData jumpData = new JumpData();

        TrackPieceComponent trackComponent = tile.SnappedObject.GetGridComponent<TrackPieceComponent>();

        TrackPath jumpToPath = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpFlat : m_BigJumpFlat;

        TrackPath landingPath = trackComponent.GetBestOrientedPath(m_JumpDirection, jumpToPath.m_EndAnchor.m_AnchorPosition, 1.9f);

        jumpData.m_LandingGridObject = tile.SnappedObject;
        jumpData.m_InitialLandingTileIndex = tile.SnappedObject.AssociatedTile.TileIndex;

        jumpData.m_LandingPath = landingPath;
        jumpData.m_IsCrashing = landingPath == null;

        jumpData.m_JumpPath = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpFlat : m_BigJumpFlat;

        // Uses the small ramp path as the unit for the length ratio even for big jumps.
        jumpData.m_LengthRatioComparedToSingleJump = jumpData.m_JumpPath.Length / m_SmallJumpRamp.Length;

        return jumpData;
    }

    /// <summary>
    /// Ramp-to-ramp jump data. If the absolute dot product is below 0.85, the jump crashes. A dot
    /// of at least 0.85 (same facing) or forceFlat uses the flat path. A dot of -0.85 or less uses
    /// the ramp path: for example, a dot of -0.9 without forceFlat picks the ramp path, while 0.5
    /// gives crash data.
    /// </summary>
    protected JumpData GetJumpToJumpData(Tile tile, eJumpType jumpType, RampComponent landingRamp, bool forceFlat = false)
    {
        JumpData jumpData = null;

        float dot = Vector3.Dot(m_JumpDirection.forward, landingRamp.JumpDirection.forward);

        if(Mathf.Abs(dot) < DOT_PRODUCT_ALIGNEMENT_MINIMUM)
        {
            jumpData = GetDefaultJumpData(jumpType);
        }
        else
        {
            jumpData = new JumpData();

            if (dot >= DOT_PRODUCT_ALIGNEMENT_MINIMUM || forceFlat)
            {
                jumpData.m_JumpPath = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpFlat : m_BigJumpFlat;
            }
            else
            {
                jumpData.m_JumpPath = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpRamp : m_BigJumpRamp;
            }

            jumpData.m_LandingGridObject = tile.SnappedObject;
            jumpData.m_InitialLandingTileIndex = tile.SnappedObject.AssociatedTile.TileIndex;
            // The train lands onto the landing ramp's own RampPath.
            jumpData.m_LandingPath = landingRamp.RampPath;
            jumpData.m_IsCrashing = false;
            jumpData.m_LengthRatioComparedToSingleJump = jumpData.m_JumpPath.Length / m_SmallJumpRamp.Length;
        }

        return jumpData;
    }

    /// <summary>
    /// Crash data that still carries a flat jump path for the type, so the train follows a
    /// trajectory before crashing at its end.
    /// </summary>
    protected JumpData GetDefaultJumpData(eJumpType jumpType)
    {
        return new JumpData
        {
            m_LandingPath = null,
            m_IsCrashing = true,
            m_JumpPath = (int)jumpType == (int)eJumpType.SMALL ? m_SmallJumpFlat : m_BigJumpFlat
        };
    }
    #endregion

    #region Track Event Methods

    /// <summary>
    /// The jump and launch triggers are always toggled, while the mid-air trigger is optional and
    /// null-checked.
    /// </summary>
    protected override void EnableTrackEvents()
    {
        base.EnableTrackEvents();

        m_JumpTrigger.Enable();
        m_LaunchTrigger.Enable();

        if(m_MidAirTrigger != null)
        {
            m_MidAirTrigger.Enable();
        }
    }

    protected override void DisableTrackEvents()
    {
        base.DisableTrackEvents();

        m_JumpTrigger.Disable();
        m_LaunchTrigger.Disable();

        if (m_MidAirTrigger != null)
        {
            m_MidAirTrigger.Disable();
        }
    }

    #endregion
}
