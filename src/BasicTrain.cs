/*
 * Moves one train car along track paths and chains it with other cars into a convoy through a
 * front and a rear TrainCoupler. The car with nothing on its front coupler is the driver: its
 * MoveBy scales the requested distance by its speed factor and event factor, then passes that
 * scaled distance to every other non-null car in the convoy. Followers take their next path from
 * the car ahead. Notifications reach OnNotify through the TrainEventHandler and switch the car
 * into stunt actions, turnarounds, boosts or wagon attachment. CrashTrain, TurnAround and
 * TryAttachToTrack move cars on and off the track and keep the TrainController's driver
 * registration up to date.
 */
using TelraTia.Extensions;
using TelraTia.Utilities;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * Train class for all types of trains of base game: Engine, Cannon, Wagon, Drill.
 * Contains logic for attaching and refreshing trains after path changes.
*/
public class BasicTrain : VehicleBase
{
    #region Constants
    /// <summary>
    /// Base multiplier for every speed calculation. It is the starting term of the driver's speed
    /// factor and the value the event speed factor and its target are reset to.
    /// </summary>
    public const float NORMAL_SPEED_FACTOR = 1;
    public const float BASE_SPEED_FOR_ANIMATION_DURATION = 2;
    /// <summary>
    /// Cap on cars per convoy, checked by CanAttachTrain. AttachStationWagon also uses it in its
    /// free-track margin: 0.4 × 4 × Length, which is 1.6 car lengths.
    /// </summary>
    public const int MAXIMUM_CONVOY_LENGHT = 4;

    /// <summary>
    /// Duration handed to the despawn Timer that CrashTrain starts when a car crashes while still
    /// on a track piece; DespawnTrain runs when it finishes.
    /// </summary>
    protected const float DESPAWN_DELAY = 5f;
    /// <summary>
    /// Fraction of the current path that the last car of a convoy must have covered before
    /// LateUpdate runs RefreshWholeTrain. For example, on a path of length 2 the refresh fires once
    /// m_CurrentDistance reaches 0.4.
    /// </summary>
    protected const float TRAIN_REFRESH_ON_TRACK_RATIO = 0.2f;
    /// <summary>
    /// TryAttachToTrack crashes this car instead of attaching it if any other train on track stands
    /// closer than this.
    /// </summary>
    protected const float MINIMUM_DISTANCE_BETWEEN_TRAINS = 0.2f;
    /// <summary>
    /// Used in three ways. It is the deceleration per toy in SetToyCollisionSpeed, the per-car
    /// margin factor in AttachStationWagon's free-track test, and the largest
    /// rear-coupler-to-bumper distance that blocks spawning a station wagon.
    /// </summary>
    protected const float MINIMUM_DISTANCE_TO_SPAWN_WAGON = 0.4f;

    /// <summary>
    /// Named fallback sounds. CrashTrain picks one at random for ordinary terrain when
    /// m_DefaultCrashClips is null or empty.
    /// </summary>
    protected static readonly List<string> CRASH_ON_GROUND_SFXS = new List<string>() { "TRSB_Nav_Crash_1", "TRSB_Nav_Crash_2", "TRSB_Nav_Crash_3" };
    #endregion
    #region Static Variables
    #endregion
    #region Editor Variables
    [Header("Parameters")]
    protected string m_TrainId = null;

    /// <summary>
    /// True when the front coupler has no attached car. UpdateDriverStatus recomputes it, and it
    /// decides whether MoveBy applies speed factors and drives the rest of the convoy.
    /// </summary>
    [Header("Debug"), ReadOnlyAttribute]
    [SerializeField]
    protected bool m_IsDriver = false;

    /// <summary>
    /// Falls back to GetComponent in Awake. Its BuilderMode supplies the TrainController and
    /// GridHandler used throughout this class.
    /// </summary>
    [Header("Components")]
    [SerializeField]
    protected GridObjectVehicle m_GridObject = null;
    [SerializeField]
    protected TrainWheelsAnimationController m_TrainWheelsController = null;
    [SerializeField]
    protected TrainAnimationController m_TrainAnimationController = null;

    /// <summary>
    /// If not assigned, Awake looks for one in the children or adds one. This car then registers
    /// with it, so OnNotify receives the handler's notifications.
    /// </summary>
    [Header("Event Handling")]
    [SerializeField]
    protected TrainEventHandler m_TrainEventHandler = null;

    /// <summary>
    /// Receives the "FallTrigger" or "CrashTrigger" behaviour from CrashTrain, depending on whether
    /// a track piece lies under the car.
    /// </summary>
    [Header("Physics")]
    [SerializeField]
    protected PhysicsComponent m_PhysicComponent;

    [Header("VFX")]
    [SerializeField]
    protected TrainVFXController m_TrainVFXController = null;
    
    /// <summary>
    /// The water and lava clips replace named fallback sounds when assigned. One default clip is
    /// picked at random for other terrain.
    /// </summary>
    [Header("SFX")]
    [SerializeField]
    protected AudioClip m_WaterCrashClip = null;
    [SerializeField]
    protected AudioClip m_LavaCrashClip = null;
    [SerializeField]
    protected List<AudioClip> m_DefaultCrashClips = null;

    /// <summary>
    /// Only DRIVING and ACTION let MoveBy advance the car. TURN, CRASHED and DRAGGED make MoveBy
    /// return false at once, and NONE also produces no movement.
    /// </summary>
    [Header("Train State")]
    [ReadOnlyAttribute]
    [SerializeField]
    protected eTrainState m_CurrentTrainState = eTrainState.NONE;
    #endregion

    #region Private Protected Variables
    /// <summary>
    /// Which stunt is running while the state is ACTION. TurnAround crashes the car instead of
    /// turning it when this is JUMP.
    /// </summary>
    protected eActionType m_CurrentActionType = default;

    /// <summary>
    /// One-shot callback, cleared right after it fires. It fires either when MoveBy reports no
    /// movement or in GetNextTrackPath when a follower ends its action behind a driving car.
    /// </summary>
    protected Action<BasicTrain> m_OnArrivedAtPathEnd = null;
    /// <summary>
    /// Set for the duration of a skyscraper stunt. While it is set, the driver scales distances
    /// only by the event factor and ignores m_CurrentSpeedFactor.
    /// </summary>
    protected bool m_IgnoreCurrentSpeedFactor = false;

    /// <summary>
    /// Extra speed added by engines: 0.25 for each engine beyond the first. Recomputed only on the
    /// driver in UpdateSpeedFactor.
    /// </summary>
    protected float m_EngineAccelerationFactor = default;
    /// <summary>
    /// Set by SetToyCollisionSpeed as number of toys × 0.4. Each call replaces the old value rather
    /// than adding to it.
    /// </summary>
    protected float m_ToyDecelerationFactor = default;
    /// <summary>
    /// Sum of the m_SpeedBoostFactor of all active boosts, rebuilt on every UpdateSpeedFactor call.
    /// </summary>
    protected float m_BoostAccelerationFactor = default;
    protected float m_WagonDecelerationFactor = default;

    /// <summary>
    /// Active boosts. AddBooster keeps at most three, and UpdateSpeedBoosts counts their durations
    /// down every unpaused frame.
    /// </summary>
    protected List<SpeedBoostData> m_CurrentSpeedBoosts = new List<SpeedBoostData>();

    /// <summary>
    /// Followers are held at 1. The driver's value is clamped to 0–2.25 by UpdateSpeedFactor, and
    /// TurnAround sets it to 0 until the next update.
    /// </summary>
    protected float m_CurrentSpeedFactor = NORMAL_SPEED_FACTOR;
    /// <summary>
    /// Current event multiplier. UpdateEventSpeedFactor moves it toward m_TargetEventSpeedFactor
    /// with SmoothDamp, using m_EventSpeedCurrentVelocity as the damping state and
    /// m_EventSpeedSmoothTime as the smoothing time.
    /// </summary>
    protected float m_EventSpeedFactor = NORMAL_SPEED_FACTOR;
    protected float m_TargetEventSpeedFactor = NORMAL_SPEED_FACTOR;
    protected float m_EventSpeedCurrentVelocity = default;
    protected float m_EventSpeedSmoothTime = 0.3f;

    /// <summary>
    /// Path the car was on when TurnAround ran. AttachVehicleToTrack prefers a path with the same
    /// id and clears this field after using it.
    /// </summary>
    protected TrackPath m_LastValidPath = null;
    /// <summary>
    /// Holds a speed, not a distance: the requested distance divided by Time.deltaTime, exposed as
    /// CurrentSpeed. For example, 0.05 over a 0.02 s frame stores 2.5.
    /// </summary>
    protected float m_LastMovingDistance = 0;

    /// <summary>
    /// Wagon and engine counts are refreshed only on the driver by UpdateSpeedFactor. m_Length is
    /// the coupler-to-coupler distance measured in Awake.
    /// </summary>
    protected int m_NbWagons = 0;
    protected int m_NbEngines = 0;
    protected float m_Length = default;

    /// <summary>
    /// Requests a convoy refresh. LateUpdate acts on it only on the last car, once it is far enough
    /// along its path, and RefreshWholeTrain clears it.
    /// </summary>
    protected bool m_DoTrainRefresh = false;

    /// <summary>
    /// Set by Jump and cleared by OnJumpEnd or CrashTrain.
    /// </summary>
    protected RampComponent.JumpData m_JumpData = null;

    /// <summary>
    /// Position and yaw copied every frame while DRIVING, so they keep the last on-track pose
    /// during actions and after crashes.
    /// </summary>
    protected Vector3 m_LastSavablePosition = Vector3.zero;
    protected float m_LastSavableEulerRotation = 0f;
    protected bool m_TrainIsMoving = false;
    protected bool m_HasTrainPhysicallyMoved = false;

    /// <summary>
    /// While set, the train renderers are hidden. DeactivateAllVFX, DeactivateWarpspaceMode and
    /// CrashTrain clear it and show the renderers again.
    /// </summary>
    protected bool m_IsInWarpspaceMode = false;
    protected TrackPath m_LandingPath = null;

    /// <summary>
    /// Built once in Awake and reused for every start and stop transition in MoveBy.
    /// </summary>
    protected sNotification m_StartedMovingNotification = default(sNotification);
    protected sNotification m_StoppedMovingNotification = default(sNotification);
    #endregion
    #region Protected Components
    /// <summary>
    /// Disabled in Awake. MoveBy, SetState, AttachTrain, AttachVehicleToTrack and CrashTrain switch
    /// it with the movement state.
    /// </summary>
    [SerializeField]
    protected BoxCollider m_TrainCollider = null;
    [Header("TrainCouplers")]
    [SerializeField]
    private TrainCoupler m_FrontTrainCoupler = null;
    [SerializeField]
    private TrainCoupler m_RearTrainCoupler = null;
    [SerializeField]
    protected TrainBuilder m_TrainBuilder = null;

    /// <summary>
    /// Created on first use in CrashTrain and reused afterwards. Update advances it while it is
    /// started, and dragging the car stops it.
    /// </summary>
    private Timer m_DespawnTimer = null;
    #endregion
    #region Structure
    /// <summary>
    /// Life-cycle states of a car. ACTION covers every stunt listed in eActionType.
    /// </summary>
    public enum eTrainState
    {
        NONE,
        DRIVING,
        ACTION,
        CRASHED,
        TURN,
        DRAGGED
    }

    public enum eActionType
    {
        NONE,
        JUMP,
        SPIN,
        SPIN_UPWARD,
        GRIND,
        SKYSCRAPER,
        WHIRLPOOL_TUBE
    }
    #endregion

    #region Properties
    public virtual string TrainId
    {
        get { return m_TrainId; }
        set { m_TrainId = value; }
    }

    public bool IsDriver
    {
        get { return m_IsDriver; }
        set { m_IsDriver = value; }
    }

    public Action<BasicTrain> OnArrivedAtPathEnd
    {
        set { m_OnArrivedAtPathEnd = value; }
    }

    public TrainEventHandler TrainEventHandler
    {
        get { return m_TrainEventHandler; }
    }

    public PhysicsComponent PhysicComponent
    {
        get { return m_PhysicComponent; }
    }

    public TrainVFXController TrainVFXController
    {
        get { return m_TrainVFXController; }
    }

    public TrainCoupler RearTrainCoupler
    {
        get { return m_RearTrainCoupler; }
    }

    public TrainCoupler FrontTrainCoupler
    {
        get { return m_FrontTrainCoupler; }
    }

    public eTrainState CurrentState
    {
        get { return m_CurrentTrainState; }
    }

    public eActionType CurrentActionType
    {
        get { return m_CurrentActionType; }
    }

    public GridObjectVehicle GridObject
    {
        get { return m_GridObject; }
    }

    public int EngineCount
    {
        get { return m_NbEngines; }
    }

    /// <summary>
    /// Asks the driver, because only the driver's m_NbEngines is refreshed by UpdateSpeedFactor.
    /// </summary>
    public bool HasEngines
    {
        get { return GetFrontTrain().EngineCount > 0; }
    }

    public TrackPath PreviousTrackPath
    {
        get { return m_LastValidPath; }
    }

    public float CurrentSpeedFactor
    {
        get { return m_CurrentSpeedFactor; }
    }

    public float Length
    {
        get { return m_Length; }
    }

    /// <summary>
    /// Multiplies the car count by this car's own Length. For example, 3 cars with this car
    /// measuring 0.9 give 2.7.
    /// </summary>
    public float TotalLength
    {
        get
        {
            List<BasicTrain> trains;
            GetAllTrains(out trains);
            return trains.Count * Length;
        }
    }

    public RampComponent.JumpData JumpData
    {
        get { return m_JumpData; }
    }

    /// <summary>
    /// Settable so that DetachRearTrain can hand its speed to the car it releases.
    /// MoveWithLastCorrectSpeed then keeps that car moving at this value.
    /// </summary>
    public float CurrentSpeed
    {
        get { return m_LastMovingDistance; }
        set { m_LastMovingDistance = value; }
    }

    public Vector3 LastSavablePosition
    {
        get { return m_LastSavablePosition; }
    }

    public float LastSavableEulerRotation
    {
        get { return m_LastSavableEulerRotation; }
    }

    public bool TrainIsMoving
    {
        get { return m_TrainIsMoving; }
    }

    public TrackPath LandingPath
    {
        get { return m_LandingPath; }
        set { m_LandingPath = value; }
    }

    public bool DoTrainRefresh
    {
        get { return m_DoTrainRefresh; }
        set { m_DoTrainRefresh = value; }
    }

    public bool HasTrainPhysicallyMoved
    {
        get { return m_HasTrainPhysicallyMoved; }
    }

    public TrainAnimationController TrainAnimationController
    {
        get { return m_TrainAnimationController; }
    }

    #endregion

    #region Public and Protected Methods

    /* ------------------------------------------- Unity Methods. ------------------------------------------------- */
    protected virtual void Awake()
    {
        // Fallback order: the serialized reference, then a handler in the children, then a newly
        // added one.
        if (m_TrainEventHandler == null)
        {
            m_TrainEventHandler = GetComponentInChildren<TrainEventHandler>();
            if (m_TrainEventHandler == null)
            {
                m_TrainEventHandler = gameObject.AddComponent<TrainEventHandler>();
            }
        }

        if (m_TrainCollider == null)
        {
            m_TrainCollider = GetComponent<BoxCollider>();
        }
        // The collider stays off until the car starts moving or is attached.
        m_TrainCollider.enabled = false;

        if (m_GridObject == null)
        {
            m_GridObject = GetComponent<GridObjectVehicle>();
        }

        m_StartedMovingNotification = new sNotification("TrainStartedMoving", this);
        m_StoppedMovingNotification = new sNotification("TrainStoppedMoving", this);

        // Measured from the couplers' world positions at this moment. TotalLength and
        // AttachStationWagon rely on this value.
        m_Length = Vector3.Distance(FrontTrainCoupler.transform.position, RearTrainCoupler.transform.position);

        // Registering makes this car's OnNotify receive every event the handler raises.
        m_TrainEventHandler.RegisterObserver(this);
    }

    protected override void Start()
    {
        base.Start();
        // Each grid object component is registered with the same handler, so it receives the same
        // events as the car. OnDestroy unregisters them.
        List<GridObjectComponent> gridObjectComponents = GridObject.GridObjectComponents;
        for (int i = 0; i < gridObjectComponents.Count; i++)
        {
            TrainEventHandler.RegisterObserver(gridObjectComponents[i]);
        }

        // The appear effect is skipped while the current view is a StoreLorvoliaView.
        if (m_TrainVFXController != null && !(FlowManager.Instance.CurrentView is StoreLorvoliaView))
        {
            m_TrainVFXController.ActivateVFX(eTrainVFXType.APPEAR);
        }
        // Seeds the last known position so that LateUpdate's movement check starts from the spawn
        // pose.
        m_PreviousTrainPosition = transform.position;
        m_HasTrainPhysicallyMoved = false;
    }

    protected void Update()
    {
        // A paused game freezes everything here, including boost countdowns and event speed
        // smoothing.
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            return;
        
        if (m_DespawnTimer != null && m_DespawnTimer.IsStarted)
        {
            // Dragging a crashed car stops its pending despawn before the timer is advanced this
            // frame.
            if (GridObject.IsDragged)
            {
                m_DespawnTimer.Stop();
            }

            m_DespawnTimer.Update();
        }

        if (CurrentState == eTrainState.DRIVING)
        {
            UpdateLastSavableCoordinates();
        }

        // Boosts count down first, then the event factor eases, so the next MoveBy sees both
        // updates.
        UpdateSpeedBoosts();
        UpdateEventSpeedFactor();
    }

    protected Vector3 m_PreviousTrainPosition = Vector3.zero;

    /// <summary>
    /// Reused buffer. GetAllTrackPathsReachableFromCurrentTrackPath returns this same list instance
    /// on every call, so each call overwrites the previous result.
    /// </summary>
    protected List<TrackPath> m_ReachableTrackPath = new List<TrackPath>();

    protected void LateUpdate()
    {
        // Every driving car whose rear car is also driving asks its rear coupler to reposition
        // that car. Along the chain, this keeps each car aligned with the one ahead.
        if (CurrentState == BasicTrain.eTrainState.DRIVING && m_RearTrainCoupler.HasAttachedTrain && m_RearTrainCoupler.GetAttachedTrain().CurrentState == BasicTrain.eTrainState.DRIVING)
        {
            m_RearTrainCoupler.CheckAndReposition();
        }

        // Only the last car of a convoy checks the refresh request, and only after it has covered
        // the TRAIN_REFRESH_ON_TRACK_RATIO fraction of its current path.
        if (m_RearTrainCoupler.HasAttachedTrain == false && m_DoTrainRefresh && m_CurrentTrackPath != null)
        {
            float pathDistanceRatio = m_CurrentDistance / m_CurrentTrackPath.Length;
            if (pathDistanceRatio >= TRAIN_REFRESH_ON_TRACK_RATIO)
            {
                RefreshWholeTrain();
            }
        }

        // True only on frames where the transform moved since the previous LateUpdate; a single
        // still frame resets it.
        if (m_PreviousTrainPosition != transform.position)
        {
            m_HasTrainPhysicallyMoved = true;
            m_PreviousTrainPosition = transform.position;
        }
        else
        {
            m_HasTrainPhysicallyMoved = false;
        }
    }

    protected override void OnDestroy()
    {
        // Stopping the timer first prevents DespawnTrain from running on a destroyed car.
        if (m_DespawnTimer != null)
        {
            m_DespawnTimer.Stop();
            m_DespawnTimer = null;
        }

        // Detaching updates driver registration through the TrainController, so it is attempted
        // only while the builder mode and controller can still be reached.
        if (m_GridObject != null && m_GridObject.BuilderMode != null && m_GridObject.BuilderMode.TrainController != null)
        {
            DetachFromTrain();
        }

        // Mirrors the registration done in Start and Awake, so the handler no longer notifies this
        // car or its components.
        List<GridObjectComponent> gridObjectComponents = GridObject.GridObjectComponents;
        for (int i = 0; i < gridObjectComponents.Count; i++)
        {
            TrainEventHandler.UnregisterObserver(gridObjectComponents[i]);
        }
        m_TrainEventHandler.UnregisterObserver(this);
        m_OnArrivedAtPathEnd = null;

        if (m_CurrentSpeedBoosts != null)
        {
            m_CurrentSpeedBoosts.Clear();
            m_CurrentSpeedBoosts = null;
        }

        if (m_ReachableTrackPath != null)
        {
            m_ReachableTrackPath.Clear();
            m_ReachableTrackPath = null;
        }

        base.OnDestroy();
    }
    /* ------------------------------------------- Unity Methods. ------------------------------------------------- */

    public void UpdateLastSavableCoordinates()
    {
        m_LastSavablePosition = transform.position;
        // Only the yaw is kept; pitch and roll from stunts are not saved.
        m_LastSavableEulerRotation = transform.eulerAngles.y;
    }

    public void DisableAnimationsAndContainer()
    {
        // Stops the current animation with a return to the default pose, then disables the
        // controller and deactivates its game object.
        m_TrainAnimationController.StopAnimation(true);
        m_TrainAnimationController.enabled = false;
        m_TrainAnimationController.gameObject.SetActive(false);
    }

    public virtual void AddBooster(eTrainVFXType vfx)
    {
        // Up to three boosts stack, each starting its effect on every car. A fourth request
        // refreshes the boost with the least time left instead, and turns on no new effect.
        if (m_CurrentSpeedBoosts.Count < 3)
        {
            SpeedBoostData speedBoostData = new SpeedBoostData();
            m_CurrentSpeedBoosts.Add(speedBoostData);
            m_TrainVFXController.ActivateVFX(vfx);

            List<BasicTrain> baseTrains;
            GetAllTrains(out baseTrains);
            for (int i =0; i < baseTrains.Count; i++)
            {
                if (baseTrains[i] != this)
                {
                    baseTrains[i].TrainVFXController.ActivateVFX(vfx);
                }
            }
        }
        else
        {
            ReplaceOldestSpeedBoost();
        }

        // The speed factor is recomputed in both cases, so a refreshed boost takes effect
        // immediately.
        UpdateSpeedFactor();
    }

    protected virtual void ReplaceOldestSpeedBoost()
    {
        // Picks the boost with the smallest remaining m_Duration, with ties going to the lower
        // index. For example, durations 4.1, 1.2 and 2.5 select index 1, which is then Reset.
        float minDuration = float.MaxValue;
        int oldestIndex = -1;

        for (int i = 0; i < m_CurrentSpeedBoosts.Count; i++)
        {
            if (m_CurrentSpeedBoosts[i].m_Duration < minDuration)
            {
                minDuration = m_CurrentSpeedBoosts[i].m_Duration;
                oldestIndex = i;
            }
        }

        if (oldestIndex != -1)
        {
            m_CurrentSpeedBoosts[oldestIndex].Reset();
        }
    }

    public virtual bool ForceMoveByWithNoSpeedFactor(float distance)
    {
        // Forces the speed factor to 1 for this one move and restores it afterwards. The event
        // factor still applies, and followers receive distance × 1 × event factor.
        float lastSpeedFactor = m_CurrentSpeedFactor;
        m_CurrentSpeedFactor = 1f;
        bool returnValue = MoveBy(distance);
        m_CurrentSpeedFactor = lastSpeedFactor;
        return returnValue;
    }

    public override bool MoveBy(float distance)
    {
        // Blocked states report not moving, return false and move no followers. The start/stop
        // transition code below is skipped.
        if (CurrentState == eTrainState.TURN || CurrentState == eTrainState.CRASHED || CurrentState == eTrainState.DRAGGED)
        {
            m_TrainIsMoving = false;
            return false;
        }

        float moveByDistance = distance;
        bool isMoving = false;

        // update state in case back train is detached
        if (IsDriver && FrontTrainCoupler != null && FrontTrainCoupler.HasAttachedTrain)
        {
            UpdateTrainStatus();
        }

        // A negative distance means moving backwards; the flag is set from the sign before the
        // base class is called.
        m_IsGoingBackwards = moveByDistance < 0f;

        if (m_CurrentTrainState == eTrainState.DRIVING || m_CurrentTrainState == eTrainState.ACTION)
        {
            // Only the driver scales by its factors. Followers move exactly the distance they are
            // given, which the driver has already scaled. For example, with a speed factor 1.25
            // and event factor 1, a request of 0.1 moves the driver 0.125 and each follower is
            // passed 0.125.
            if (m_IsDriver)
            {
                if (m_IgnoreCurrentSpeedFactor)
                {
                    isMoving = base.MoveBy(moveByDistance * m_EventSpeedFactor);
                }
                else
                {
                    isMoving = base.MoveBy(moveByDistance * m_CurrentSpeedFactor * m_EventSpeedFactor);
                }
            }
            else
            {
                isMoving = base.MoveBy(moveByDistance);
            }
        }

        // moving status changed
        if (m_TrainIsMoving != isMoving)
        {
            if (isMoving)
            {
                if (this.TrainEventHandler != null)
                {
                    this.TrainEventHandler.HandleEvent(m_StartedMovingNotification);
                }

                if (m_TrainCollider != null)
                {
                    m_TrainCollider.enabled = true;
                }

                if (m_TrainAnimationController != null)
                {
                    m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.DRIVING, null);
                }
            }
            else
            {
                if (this.TrainEventHandler != null)
                {
                    this.TrainEventHandler.HandleEvent(m_StoppedMovingNotification);
                }

                if (m_TrainAnimationController != null)
                {
                    m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.IDLE, null);
                }

                if (m_TrainCollider != null)
                {
                    m_TrainCollider.enabled = false;
                }
            }

            m_TrainIsMoving = isMoving;
        }

        // The callback fires once, the first time the base move reports no progress, for example
        // at the end of a path.
        if (!isMoving && m_OnArrivedAtPathEnd != null)
        {
            m_OnArrivedAtPathEnd.Invoke(this);
            m_OnArrivedAtPathEnd = null;
        }

        // Wheels and animation follow the requested distance, not the base result. A non-zero
        // request spins the wheels at m_CurrentSpeedFactor (1 on followers) and plays driving
        // unless a stunt in ACTION owns the animation.
        if (distance != 0)
        {
            if (m_TrainWheelsController != null)
            {
                m_TrainWheelsController.RotateWheels(m_CurrentSpeedFactor);
            }

            if (m_CurrentTrainState != eTrainState.ACTION)
            {
                if (m_TrainAnimationController != null)
                {
                    m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.DRIVING, null);
                }
            }
        }
        else
        {
            if (m_TrainWheelsController != null)
            {
                m_TrainWheelsController.RotateWheels(0f);
            }

            if (m_TrainAnimationController != null)
            {
                m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.IDLE, null);
            }
        }

        // The driver pushes the same scaled step to every other non-null car of the convoy, in
        // front-to-back order.
        if (m_IsDriver)
        {
            List<BasicTrain> baseTrains;
            GetAllTrains(out baseTrains);
            if (baseTrains != null)
            {
                for (int i = 0; i < baseTrains.Count; i++)
                {
                    if (baseTrains[i] != null && baseTrains[i] != this)
                    {
                        if (m_IgnoreCurrentSpeedFactor)
                        {
                            baseTrains[i].MoveBy(moveByDistance * m_EventSpeedFactor);
                        }
                        else
                        {
                            baseTrains[i].MoveBy(moveByDistance * m_CurrentSpeedFactor * m_EventSpeedFactor);
                        }
                    }
                }
            }
        }

        // Stored as units per second from the unscaled requested distance. For example, 0.05 in a
        // 1/60 s frame gives 3.
        m_LastMovingDistance = distance / Time.deltaTime;
        return isMoving;
    }

    public bool MoveWithLastCorrectSpeed()
    {
        // With physics disabled the car does not move and the method returns false.
        if (PhysicsController.PhysicsEnabled == false)
        {
            return false;
        }

        // If no speed has been recorded yet, the TrainController's current speed is used. The step
        // is then speed × deltaTime, for example 3 × 0.02 = 0.06.
        if (m_LastMovingDistance == 0)
        {
            m_LastMovingDistance = GridObject.BuilderMode.TrainController.CurrentSpeed;
        }

        return MoveBy(m_LastMovingDistance * Time.deltaTime);
    }

    public virtual void DetachFromTrackPath()
    {
        // Unity's overloaded equality makes this true for a destroyed component, so calls on a
        // destroyed car do nothing.
        if (this == null)
        {
            return;
        }

        // Leaves the car without a path or distance, collider off, wheels stopped and idle.
        // Callers set the state themselves.
        m_CurrentTrackPath = null;
        m_CurrentDistance = 0;
        m_TrainCollider.enabled = false;

        m_TrainWheelsController.RotateWheels(0f);
        m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.IDLE, null);
    }

    public virtual void DeactivateAllVFX()
    {
        if(m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateAllVFX();
        }

        // Leaving warpspace here shows the renderers again, so a car is not left invisible after
        // its effects are cleared.
        if (m_IsInWarpspaceMode)
        {
            m_IsInWarpspaceMode = false;
            m_TrainBuilder.ShowRenderers();
        }
    }

    public virtual void SetToyCollisionSpeed(float nbToysImplied)
    {
        // Only the driver takes toy slowdowns. For example, with one engine one toy gives 1 − 0.4
        // = 0.6, and three toys give −0.2, which UpdateSpeedFactor clamps to 0.
        if(IsDriver == false)
        {
            return;
        }

        m_ToyDecelerationFactor = nbToysImplied * MINIMUM_DISTANCE_TO_SPAWN_WAGON;
        UpdateSpeedFactor();
    }

    public void AttachVehicleToTrack(TrackPieceComponent trackPieceComponent, Action onNoPathAvailable = null)
    {
        GenericFunctions.CheckForOverflow(5);
        // Looks up a TrackPath through the TrackController for every path id of the piece.
        List<string> pathIds = trackPieceComponent.TrackPiece.PathIDs;
        List<TrackPath> availablePaths = new List<TrackPath>();

        for (int i = 0; i < pathIds.Count; i++)
        {
            availablePaths.Add(TrackController.Instance.GetTrackPath(pathIds[i]));
        }

        // With no paths, the callback runs and the car's state is left unchanged. TryAttachToTrack
        // passes CrashTrain here.
        if (availablePaths.Count == 0)
        {
            if (onNoPathAvailable != null)
            {
                onNoPathAvailable();
                onNoPathAvailable = null;
            }
            return;
        }

        TrackPath pathToAttach = availablePaths[0];

        // After a turnaround, a path with the same id as the one left is preferred. The remembered
        // path is consumed either way.
        if (m_LastValidPath != null)
        {
            for (int i = 0; i < availablePaths.Count; i++)
            {
                TrackPath availablePath = availablePaths[i];
                if (m_LastValidPath.m_Id == availablePath.m_Id)
                {
                    pathToAttach = availablePath;
                    break;
                }
            }

            m_LastValidPath = null;
        }
        else if (availablePaths.Count > 1)
        {
            for (int i = 1; i < availablePaths.Count; i++)
            {
                if (pathToAttach != availablePaths[i] &&
                    Vector3.Distance(transform.position, availablePaths[i].GetPointOnPath(availablePaths[i].GetNearestPoint(transform.position, 0.1f), Space.World)) <
                    Vector3.Distance(transform.position, pathToAttach.GetPointOnPath(pathToAttach.GetNearestPoint(transform.position, 0.1f), Space.World)))
                {
                    pathToAttach = availablePaths[i];
                }
            }
        }

        // The nearest sample is clamped into the snap ratio range returned by TrackHelper, so the
        // car lands within the allowed stretch of this piece. For example, a sample of 0.95 with a
        // range of (0.1, 0.9) becomes 0.9. The car is moved there before InitPosition.
        float curveSample = pathToAttach.GetNearestPoint(transform.position, 0.1f);
        Vector2 snapRatioOnTrack = TrackHelper.GetSnapRatioOnTrack(trackPieceComponent, pathToAttach);
        transform.position = pathToAttach.GetPointOnPath(Mathf.Clamp(curveSample, snapRatioOnTrack.x, snapRatioOnTrack.y), Space.World);
        InitPosition(pathToAttach, transform.position);

        m_CurrentTrainState = eTrainState.DRIVING;
        m_CurrentActionType = eActionType.NONE;
        // The collider is enabled only if the convoy speed is not approximately zero.
        m_TrainCollider.enabled = !Mathf.Approximately(GridObject.BuilderMode.TrainController.CurrentSpeed, 0);

        m_TrainEventHandler.HandleEvent(new sNotification("AttachOnTrackEvent"));

        if (ToolProvider.TrackHelper != null)
        {
            ToolProvider.TrackHelper.OnTrainDroppedOnTrack(this);
        }
    }

    /* Triggered by jump points on track or by brake point on a train on another.*/
    public virtual void Jump(RampComponent.JumpData jumpData)
    {
        m_JumpData = jumpData;

        // Timings use the driver's speed factor, so a faster convoy plays shorter stunts.
        float driverSpeedFactor = GetFrontTrain().CurrentSpeedFactor;
        GameEnums.eTrainAnimationId animationId = GetRandomJumpStuntAnimationId(jumpData);
        if (animationId != GameEnums.eTrainAnimationId.NONE)
        {
            float baseSpeedRatio = NORMAL_SPEED_FACTOR;
            // Durations scale by 1/factor × the jump's length ratio, and delays by 1/factor only.
            // For example, factor 1.25 and ratio 2 give a duration multiplier of 1.6 and a delay
            // multiplier of 0.8.
            float durationMultiplier = baseSpeedRatio * (1f / driverSpeedFactor);
            float delayDurationMultiplier = durationMultiplier;
            durationMultiplier *= jumpData.m_LengthRatioComparedToSingleJump;

            TrainAnimationData.TrainAnimationDataModifier animationModifier;

            // A flat landing uses the longer modifier constructor with a fixed (-55, 0, 0) vector.
            // Other jumps keep only the two multipliers.
            if (jumpData.m_LandingOnFlat)
            {
                animationModifier = new TrainAnimationData.TrainAnimationDataModifier(durationMultiplier, delayDurationMultiplier, Vector3.zero, new Vector3(-55f, 0f, 0), Vector3.zero);
            }
            else
            {
                animationModifier = new TrainAnimationData.TrainAnimationDataModifier(durationMultiplier, delayDurationMultiplier);
            }

            m_TrainAnimationController.PlayAnimation(animationId, animationModifier);
        }
    }

    public void AttachTrain(BasicTrain train)
    {
        // Rejected when the convoy already holds MAXIMUM_CONVOY_LENGHT cars or this car is in
        // ACTION.
        if(CanAttachTrain() == false)
        {
            return;
        }

        // Neither car may be in the middle of a turnaround. On success, the collider is enabled
        // and the convoy re-elects its driver.
        if (m_CurrentTrainState != eTrainState.TURN && train.CurrentState != eTrainState.TURN)
        {
            if (m_RearTrainCoupler.AttachTrain(train, false))
            {
                m_TrainCollider.enabled = true;
                UpdateTrainStatus(); // set new driver
            }
        }
    }

    public void DetachFromTrain()
    {
        // parent
        DetachFromFrontTrain();
        // child
        DetachRearTrain();

        ResetEventSpeedFactor();
        ClearSpeedBoosts();

        m_IgnoreCurrentSpeedFactor = false;
    }

    public void DetachFromFrontTrain()
    {
        // The link is broken by the front car dropping its rear car, so the front car's rear
        // coupler handles the detachment.
        if (FrontTrainCoupler.HasAttachedTrain)
        {
            BasicTrain frontTrain = FrontTrainCoupler.GetAttachedTrain();
            frontTrain.DetachRearTrain();
        }
    }

    public void DetachRearTrain()
    {
        if (RearTrainCoupler.HasAttachedTrain)
        {
            BasicTrain attachedTrain = RearTrainCoupler.GetAttachedTrain();
            // The released car inherits this car's speed before the link is cut, so it can keep
            // moving at the same rate.
            attachedTrain.CurrentSpeed = CurrentSpeed;
            RearTrainCoupler.DetachTrain();
        }

        // Runs even when nothing was attached, so driver status and speed factor are always
        // re-evaluated.
        UpdateTrainStatus();
    }

    public void UpdateTrainStatus()
    {
        // Recomputation always runs on the convoy's front car, whichever car triggered it.
        BasicTrain driverWagon = GetFrontTrain();
        if (driverWagon != null)
        {
            driverWagon.UpdateDriverStatus();
            driverWagon.UpdateSpeedFactor();
        }
    }

    public void UpdateDriverStatus(bool propagate = true)
    {
        bool oldDriverStatus = m_IsDriver;

        // A car is the driver exactly when nothing is attached to its front coupler.
        m_IsDriver = !m_FrontTrainCoupler.HasAttachedTrain;

        // The other cars are updated with propagate set to false, so the update does not recurse
        // back through the convoy.
        if (propagate)
        {
            List<BasicTrain> baseTrains;
            GetAllTrains(out baseTrains);
            for (int i = 0; i < baseTrains.Count; i++)
            {
                if (baseTrains[i] != this)
                {
                    baseTrains[i].UpdateDriverStatus(false);
                }
            }
        }

        // update build mode trains
        if (m_IsDriver != oldDriverStatus)
        {
            TrainController trainController = m_GridObject.BuilderMode.TrainController;
            if (m_IsDriver)
            {
                trainController.RegisterDriver(this);
            }
            else
            {
                trainController.UnregisterDriver(this);
            }
        }
    }

    public int CalculateTrainsOfTypeCount<T>()
    {
        int count = 0;

        List<BasicTrain> baseTrains;
        GetAllTrains(out baseTrains);

        for (int i = 0; i < baseTrains.Count; i++)
        {
            BasicTrain basicTrain = baseTrains[i];
            // Exact type comparison, so subclasses of T are not counted.
            if (basicTrain.GetType() == typeof(T))
            {
                count += 1;
            }
        }

        return count;
    }

    public BasicTrain GetLastTrain()
    {
        List<BasicTrain> basetrains;
        GetAllTrains(out basetrains);
        for (int i = 0; i < basetrains.Count; i++)
        {
            // Returns the first car, walking front to back, whose rear coupler is empty. If none
            // is found it returns this car.
            if (basetrains[i].RearTrainCoupler.HasAttachedTrain == false)
            {
                return basetrains[i];
            }
        }

        return this;
    }

    public void ClearSpeedBoosts()
    {
        // Does nothing when no boost is active. Otherwise it turns off the boost-related effects
        // on this car only.
        if (m_CurrentSpeedBoosts != null && m_CurrentSpeedBoosts.Count > 0)
        {
            m_CurrentSpeedBoosts.Clear();

            m_TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST_CAPE);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.LIGHTNING);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.WARPSPACE_TRAILS);
        }
    }

    public virtual void SetState(eTrainState nextState, bool propagateState)
    {
        // With propagation, the state cascades recursively down the rear couplers. Each car then
        // derives its moving flag and collider from its own new state.
        m_CurrentTrainState = nextState;

        if (m_RearTrainCoupler.HasAttachedTrain && propagateState)
        {
            m_RearTrainCoupler.GetAttachedTrain().SetState(nextState, propagateState);
        }

        m_TrainIsMoving = m_CurrentTrainState == eTrainState.ACTION || m_CurrentTrainState == eTrainState.DRIVING;
        m_TrainCollider.enabled = m_TrainIsMoving;
    }

    public virtual void OnJumpLanding()
    {
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.ActivateVFX(eTrainVFXType.LEFT_LANDING_SPARKS);
            m_TrainVFXController.ActivateVFX(eTrainVFXType.RIGHT_LANDING_SPARKS);
        }

        // A positive speed factor resumes driving after the landing; otherwise the car goes idle.
        if (m_CurrentSpeedFactor > 0)
        {
            m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.DRIVING, null);
        }
        else
        {
            m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.IDLE, null);
        }
    }

    public virtual void PlayDrivingAnimation()
    {
        m_TrainAnimationController.PlayAnimation(GameEnums.eTrainAnimationId.DRIVING, null);
    }

    public virtual void OnSpeedEventTriggered(SpeedTrackEvent speedTrackEvent)
    {
        // Only the target and smoothing time are stored. The driver's Update eases toward the
        // target frame by frame.
        m_TargetEventSpeedFactor = speedTrackEvent.TargetSpeedFactor;
        m_EventSpeedSmoothTime = speedTrackEvent.SmoothTime;
    }

    public virtual void SetSpeedEventFactor(float targetSpeedFactor, float smoothTime)
    {
        m_TargetEventSpeedFactor = targetSpeedFactor;
        m_EventSpeedSmoothTime = smoothTime;
    }

    public virtual void OnTrainEventStartVFX(eTrainVFXType vfx)
    {
        if(m_TrainVFXController != null)
        {
            m_TrainVFXController.ActivateVFX(vfx);
        }
    }

    public virtual void OnTrainEventEndVFX(eTrainVFXType vfx)
    {
        if(m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateVFX(vfx);
        }
    }

    public virtual List<TrackPath> GetAllTrackPathsReachableFromCurrentTrackPath()
    {
        // Depth-first collection starting from the current path. The Contains check stops
        // revisits, so connection loops terminate.
        m_ReachableTrackPath.Clear();

        if (m_CurrentTrackPath != null)
        {
            m_ReachableTrackPath.Add(m_CurrentTrackPath);
            AddConnectedTrackPathsToReachableTrackPath(m_CurrentTrackPath);
        }

        return m_ReachableTrackPath;
    }

    protected void AddConnectedTrackPathsToReachableTrackPath(TrackPath trackPath)
    {
        // Each newly found path is added before recursing into its own connections. Ids the
        // TrackController cannot resolve are skipped.
        for (int i = 0; i < trackPath.m_ConnectingPaths.Count; i++)
        {
            TrackPath connectedTrackPathComponent = TrackController.Instance.GetTrackPath(trackPath.m_ConnectingPaths[i]);

            if (connectedTrackPathComponent != null && !m_ReachableTrackPath.Contains(connectedTrackPathComponent))
            {
                m_ReachableTrackPath.Add(connectedTrackPathComponent);
                AddConnectedTrackPathsToReachableTrackPath(connectedTrackPathComponent);
            }
        }
    }

    /* Calculates direction of driver by comparing it to built path. */
    public override void UpdatePathDirectionNormal()
    {
        if (m_CurrentTrackPath != null)
        {
            BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();

            if (builderMode != null)
            {
                Tile tile = builderMode.GridHandler.GetTileFromWorldPosition(transform.position);
                // Only complex stunt pieces get this custom direction logic; everything else uses
                // the base calculation.
                if(tile.SnappedObject != null  && TrackHelper.COMPLEX_STUNTS.Contains(tile.SnappedObject.ObjectID))
                {
                    Vector3 trainForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
                    float dotStartForward = Vector3.Dot(trainForward, m_CurrentTrackPath.m_StartAnchor.m_AnchorPosition.forward);
                    float dotEndForward = Vector3.Dot(trainForward, m_CurrentTrackPath.m_EndAnchor.m_AnchorPosition.forward);

                    // The train's flattened forward is compared with each anchor's forward.
                    // Opposing the start anchor by a dot below −0.3 means heading to the end, and
                    // opposing the end anchor means heading to the start.
                    if (dotStartForward < -0.3f )
                    {
                        m_IsTowardEnd = true;
                    }
                    else  if (dotEndForward < -0.3f)
                    {
                        m_IsTowardEnd = false;
                    }
                    else
                    {
                        // calculate distance of current checkpoint with next general discovered checkpoints
                        float distanceBetweenStartAnchorAndCurrentPosition = Vector3.Distance(transform.position, m_CurrentTrackPath.m_StartAnchor.m_AnchorPosition.position);
                        float distanceBetweenEndAnchorAndCurrentPosition = Vector3.Distance(transform.position, m_CurrentTrackPath.m_EndAnchor.m_AnchorPosition.position);
                        // When neither dot is decisive, for example a perpendicular heading with
                        // dot 0, the car counts as heading to the end if it stands closer to the
                        // start anchor.
                        m_IsTowardEnd = distanceBetweenEndAnchorAndCurrentPosition > distanceBetweenStartAnchorAndCurrentPosition ? true : false;
                    }
                }
                else
                {
                    base.UpdatePathDirectionNormal();
                }
            }
        }
    }

    /* When train on track path changes, this method refreshes whole train
     * and sets path and current distance for all carriages in convoy.
     */
    protected void RefreshWholeTrain()
    {
        // The front car is obtained from the TrainController. Its rear coupler refreshes the chain
        // only while the second car is driving or performing an action.
        BasicTrain frontTrain = ToolProvider.GetCurrentBuilderMode().TrainController.GetFrontTrain(this);
       
        if (frontTrain.RearTrainCoupler.HasAttachedTrain == true)
        {
            if (frontTrain.RearTrainCoupler.GetAttachedTrain().CurrentState == eTrainState.DRIVING ||
                frontTrain.RearTrainCoupler.GetAttachedTrain().CurrentState == eTrainState.ACTION)
            {
                frontTrain.RearTrainCoupler.RefreshAndReposition();
            }
        }

        // The request is cleared even when no refresh ran, so it is not retried every frame.
        m_DoTrainRefresh = false;
    }

    /* Updates trains behaviours for cases of attach train behind, training
     * in station mode or driving in turn mode.
     */
    protected override TrackPath GetNextTrackPath()
    {
        // A follower takes the front car's current path as its next path.
        if (m_IsDriver == false && FrontTrainCoupler.GetAttachedTrain() != null)
        {
            // When this follower is still in ACTION but the car ahead is already driving, the
            // pending callback fires once. If it leaves a landing path set, that path is used
            // instead.
            if (m_CurrentTrainState == BasicTrain.eTrainState.ACTION &&
                FrontTrainCoupler.GetAttachedTrain().CurrentState == BasicTrain.eTrainState.DRIVING)
            {
                if(m_OnArrivedAtPathEnd != null)
                {
                    m_OnArrivedAtPathEnd(this);
                    m_OnArrivedAtPathEnd = null;

                    if (m_LandingPath != null)
                    {
                        return m_LandingPath;
                    }
                }
            }

            if (FrontTrainCoupler.GetAttachedTrain() != null)
            {
                return FrontTrainCoupler.GetAttachedTrain().CurrentTrackPath;
            }
        }

        return base.GetNextTrackPath();
    }

    public virtual Tile GetCurrentTile()
    {
        // Followers delegate up the chain, so every car reports the tile under the driver.
        if (m_IsDriver == false)
        {
            return FrontTrainCoupler.GetAttachedTrain().GetCurrentTile();
        }

        Tile tile = m_GridObject.BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);
        if (tile != null)
        {
            return tile;
        }

        return null;
    }

    public virtual Tile GetNextTile()
    {
        if (m_IsDriver == false)
        {
            return FrontTrainCoupler.GetAttachedTrain().GetNextTile();
        }

        // The driver scans the anchors of its current path. At the first anchor facing away from
        // or across the train's forward (dot ≤ 0), it samples the tile half a unit back along that
        // anchor's forward and returns it if found.
        Vector3 trainForward = transform.forward;
        for (int i = 0; i < m_CurrentTrackPath.Anchors.Count; i++)
        {
            Vector3 pathForward = m_CurrentTrackPath.Anchors[i].transform.forward;
            float dot = Vector3.Dot(trainForward, pathForward);

            if (dot <= 0)
            {
                Vector3 position = m_CurrentTrackPath.Anchors[i].transform.position + (pathForward * -0.5f);
                Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(position);
                if (tile != null)
                {
                    {
                        return tile;
                    }
                }
            }
        }
        return null;
    }

    public virtual void TurnAround(string trigger)
    {
        // A crashed car ignores turnarounds, and a car in the middle of a jump crashes instead of
        // turning.
        if (m_CurrentTrainState == eTrainState.CRASHED)
        {
            return;
        }

        if (m_CurrentTrainState == eTrainState.ACTION && m_CurrentActionType == eActionType.JUMP)
        {
            CrashTrain();
            return;
        }

        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(transform.position);
            if (tile != null)
            {
                // On a ramp tile, only a driver that is not a Wagon may turn; followers and wagons
                // crash instead.
                if (tile.SnappedObject != null && tile.SnappedObject.GetGridComponent<RampComponent>() != null)
                {
                    if (IsDriver == false || this is Wagon)
                    {
                        CrashTrain();
                        return;
                    }
                }
            }
        }

        // The path is remembered so that reattachment prefers it. The car is then taken off the
        // track with zero speed in the TURN state until TryAttachToTrack runs.
        m_LastValidPath = m_CurrentTrackPath;
        m_CurrentTrainState = eTrainState.TURN;
        m_CurrentActionType = default;
        DetachFromTrackPath();
        m_CurrentSpeedFactor = 0f;

        // The driver makes every other car turn too, then swaps its own couplers, which also swaps
        // those of the rest so the rear becomes the front.
        if (m_IsDriver)
        {
            List<BasicTrain> baseTrains;
            GetAllTrains(out baseTrains);
            for (int i = 0; i < baseTrains.Count; i++)
            {
                if (baseTrains[i] != this)
                {
                    baseTrains[i].TurnAround(trigger);
                }
            }

            SwapCouplersAttach();
        }
        else if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().NavigationHandler != null && ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera != null)
        {
            NavigationCamera navigationCamera = ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera;
            if (navigationCamera.IsNavigationModeActive && navigationCamera.SelectedTrain != null && navigationCamera.SelectedTrain == this)
            {
                if (string.Equals(trigger, "BumperTrigger"))
                {
                    navigationCamera.OnBumperCollision(null);
                }
                else if(string.Equals(trigger, "FaceOffEvent"))
                {
                    navigationCamera.OnFaceOff();
                }
            }
        }

        // Under a rooftop object the car spins in place for twice the time without hopping.
        bool isUnderSolidObject = IsTrainUnderSolidObject();

        if (string.Equals(trigger, "BumperTrigger"))
        {
            if (isUnderSolidObject == false)
            {
                // An Engine spins 540° (a net half turn) with a 0.5 hop, and other cars spin 180°
                // with a 0.1 hop. The yoyo hop runs 0.333 s up and 0.333 s down, then
                // TryAttachToTrack.
                if (GetType() == typeof(Engine))
                {
                    transform.DORotate(new Vector3(0, 180 * 3, 0), 0.333f, RotateMode.LocalAxisAdd);
                    transform.DOLocalMove(transform.localPosition + (0.5f * Vector3.up), 0.333f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo).OnComplete(TryAttachToTrack);
                }
                else
                {
                    transform.DORotate(new Vector3(0, 180 * 1, 0), 0.333f, RotateMode.LocalAxisAdd);
                    transform.DOLocalMove(transform.localPosition + (0.1f * Vector3.up), 0.333f).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo).OnComplete(TryAttachToTrack);
                }
            }
            else
            {
                if (GetType() == typeof(Engine))
                {
                    transform.DORotate(new Vector3(0, 180 * 3, 0), 0.333f * 2, RotateMode.WorldAxisAdd).OnComplete(TryAttachToTrack);
                }
                else
                {
                    transform.DORotate(new Vector3(0, 180, 0), 0.333f * 2, RotateMode.WorldAxisAdd).OnComplete(TryAttachToTrack);
                }
            }

            if (m_TrainVFXController != null)
            {
                m_TrainVFXController.ActivateVFX(eTrainVFXType.FACE_COLLISION);
            }
        }
        else if (string.Equals(trigger, "FaceOffEvent"))
        {
            if (isUnderSolidObject == false)
            {
                // A face-off turns every car type 180° with a 0.3 hop. Under a roof the car only
                // rotates, over 0.666 s.
                transform.DORotate(new Vector3(0, 180, 0), 0.333f, RotateMode.WorldAxisAdd);
                transform.DOLocalMove(transform.localPosition + (0.3f * Vector3.up), 0.333f).SetLoops(2, LoopType.Yoyo).OnComplete(TryAttachToTrack);
            }
            else
            {
                transform.DORotate(new Vector3(0, 180, 0), 0.333f * 2, RotateMode.WorldAxisAdd).OnComplete(TryAttachToTrack);
            }

            if (m_TrainVFXController != null)
            {
                m_TrainVFXController.ActivateVFX(eTrainVFXType.FACE_COLLISION);
            }
        }
    }

    protected virtual bool IsTrainUnderSolidObject()
    {
        GridHandler gridHandler = ToolProvider.GetCurrentBuilderMode().GridHandler;

        // Checks the tiles under the front and rear couplers. A coupler outside the grid bounds is
        // skipped, and either coupler over a rooftop object is enough.
        if (gridHandler.IsPointWithinGridBound(m_FrontTrainCoupler.transform.position, true))
        {
            Tile tile = gridHandler.GetTileFromWorldPosition(m_FrontTrainCoupler.transform.position);
            if (tile != null)
            {
                GridObject gridObject = tile.SnappedObject;

                if (gridObject != null && Global.GridObjectData.ROOFTOP_GRID_OBJECTS.Contains(gridObject.ObjectID))
                {
                    return true;
                }
            }
        }

        if (gridHandler.IsPointWithinGridBound(m_RearTrainCoupler.transform.position, true))
        {
            Tile tile = gridHandler.GetTileFromWorldPosition(m_RearTrainCoupler.transform.position);
            if (tile != null)
            {
                GridObject gridObject = tile.SnappedObject;

                if (gridObject != null && Global.GridObjectData.ROOFTOP_GRID_OBJECTS.Contains(gridObject.ObjectID))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public virtual void SwapCouplersAttach()
    {
        // Both neighbours are read before any rewiring. The rear coupler then links to the former
        // front neighbour's front coupler, and the front coupler links to the former rear
        // neighbour's rear coupler.
        BasicTrain wagonFront = FrontTrainCoupler.GetAttachedTrain();
        BasicTrain wagonBack = RearTrainCoupler.GetAttachedTrain();

        List<BasicTrain> baseTrains = null;

        // The convoy list is collected before swapping, because GetAllTrains walks the couplers
        // that the swap changes.
        if (m_IsDriver)
        {
            GetAllTrains(out baseTrains);
        }

        if (wagonFront == null)
        {
            RearTrainCoupler.AttachCoupler(null);
        }
        else
        {
            RearTrainCoupler.AttachCoupler(wagonFront.FrontTrainCoupler);
        }

        if (wagonBack == null)
        {
            FrontTrainCoupler.AttachCoupler(null);
        }
        else
        {
            FrontTrainCoupler.AttachCoupler(wagonBack.RearTrainCoupler);
        }

        ClearDestinationPathIds();

        if (m_IsDriver)
        {
            // Only the driver cascades the swap. The other cars are visited from back to front,
            // skipping the driver, and the new driver is elected afterwards.
            for (int i = baseTrains.Count - 1; i >= 0; --i)
            {
                if (baseTrains[i] != this)
                {
                    baseTrains[i].SwapCouplersAttach();
                }
            }

            UpdateTrainStatus();
            UpdateSpeedFactor();
        }
    }

    public int GetTrainLength()
    {
        List<BasicTrain> baseTrains;
        GetAllTrains(out baseTrains);

        if (baseTrains != null)
        {
            return baseTrains.Count;
        }

        return 0;
    }

    public void GetAllTrains(out List<BasicTrain> baseTrains)
    {
        // Walks forward to the front car, then rearward, collecting cars in front-to-back order.
        GenericFunctions.CheckForOverflow(15);
        baseTrains = new List<BasicTrain>();
        BasicTrain search = GetFrontTrain();
        baseTrains.Add(search);

        bool freezed = false;

        // iterate on back wagons when driver is found
        while (search.RearTrainCoupler.HasAttachedTrain)
        {
            search = search.RearTrainCoupler.GetAttachedTrain();
            // A car seen twice means the couplers form a loop. Every collected car validates both
            // couplers, and the walk restarts on the corrected links.
            if (baseTrains.Contains(search))
            {
                freezed = true;
                break;
            }

            baseTrains.Add(search);
        }

        if (freezed)
        {
            for (int i = 0; i < baseTrains.Count; i++)
            {
                baseTrains[i].RearTrainCoupler.Validate();
                baseTrains[i].FrontTrainCoupler.Validate();
            }

            baseTrains.Clear();
            GetAllTrains(out baseTrains);
        }
    }

    public bool IsAlone()
    {
        return !FrontTrainCoupler.HasAttachedTrain && !RearTrainCoupler.HasAttachedTrain;
    }

    /* Get driver of train of type of wagon. */
    public BasicTrain GetFrontTrain()
    {
        // Walks front couplers until an empty one is found.
        BasicTrain search = this;
        List<BasicTrain> check = new List<BasicTrain>();
        check.Add(search);

        bool frozen = false;

        // iterate on front wagons until driver found
        while (search.FrontTrainCoupler.HasAttachedTrain)
        {
            search = search.FrontTrainCoupler.GetAttachedTrain();

            // On a loop, all visited cars validate their couplers and this car is returned as its
            // own front.
            if(check.Contains(search))
            {
                frozen = true;
                break;
            }
            check.Add(search);

        }

        if(frozen)
        {
            for (int i = 0; i < check.Count; i++)
            {
                check[i].RearTrainCoupler.Validate();
                check[i].FrontTrainCoupler.Validate();
            }

            check.Clear();
            return this;
        }

        return search;
    }

    public virtual void TryAttachToTrack()
    {
        // Off the grid there is no tile, and the method returns without crashing.
        if (m_CurrentTrainState == eTrainState.CRASHED)
            return;
        
        Tile tile = m_GridObject.BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);

        if (tile == null)
        {
            return;
        }

        // check podium tile for track
        if (tile.SnappedObject != null)
        {

            TrackPieceComponent trackPieceComponent = (TrackPieceComponent)tile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

            if (trackPieceComponent != null)
            {
                // Dropping within MINIMUM_DISTANCE_BETWEEN_TRAINS of any other train on track is a
                // crash, like landing on a tile without track.
                List<BasicTrain> trains = ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnTrack;

                for (int i = 0; i < trains.Count; i++)
                {
                    if (trains[i] != null)
                    {
                        if (trains[i] == this)
                        {
                            continue;
                        }

                        if (Vector3.Distance(transform.position, trains[i].transform.position) < MINIMUM_DISTANCE_BETWEEN_TRAINS)
                        {
                            CrashTrain();
                            return;
                        }
                    }
                }

                // CrashTrain is passed as the no-path callback, so a track piece without paths
                // also crashes the car.
                AttachVehicleToTrack(trackPieceComponent, CrashTrain);
            }
            else // no track crash
            {
                CrashTrain();
            }
        }
        else // no track crash
        {
            CrashTrain();
        }
    }

    [ContextMenu("ForceCrashTrain")]
    public void CrashTrain()
    {
        // The state becomes CRASHED only in the on-track branch below, so only that branch stops
        // repeated crashes.
        if (CurrentState == eTrainState.CRASHED)
        {
            return;
        }

        // Looping sounds are stopped first, then the car is removed from the TrainController and
        // its driver registration is dropped.
        AudioManager.Instance.StopAllLooping3DSFXUnderTransform(transform);

        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrain(this);
        }

        if (m_IsDriver && m_GridObject != null && m_GridObject.BuilderMode != null)
        {
            m_GridObject.BuilderMode.TrainController.UnregisterDriver(this);
        }

        m_TrainIsMoving = false;
        m_JumpData = null;
        DetachFromTrackPath();

        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateAllVFX();
            m_TrainVFXController.ActivateVFX(eTrainVFXType.CRASH_TRAIN);
        }

        if(m_IsInWarpspaceMode && m_TrainBuilder != null)
        {
            m_IsInWarpspaceMode = false;
            m_TrainBuilder.ShowRenderers();
        }

        Tile tile = null; // DO NOT DELETE
        bool useTileFallSfx = false;
        if (m_GridObject != null && m_GridObject.BuilderMode != null)
        {
            tile = m_GridObject.BuilderMode.GridHandler.GetTileFromWorldPosition(transform.position);
        }

        // No tile means the car is off the grid: it leaves the convoy and falls, and plays the
        // tile-fall sound.
        if (tile == null)
        {
            DetachFromTrain();

            m_TrainCollider.enabled = false;
            if (PhysicComponent != null)
            {
                PhysicComponent.TriggerSpecialPhysicsBehaviour("FallTrigger");
            }

            useTileFallSfx = true;
        }
        else
        {
            // A tile without a track piece also makes the car detach and fall.
            if (tile.SnappedObject == null || tile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent)) == null)
            {
                DetachFromTrain();

                m_TrainCollider.enabled = false;
                if (PhysicComponent != null)
                {
                    PhysicComponent.TriggerSpecialPhysicsBehaviour("FallTrigger");
                }
            }
            else
            {
                // On a track piece the car stays solid and starts the despawn countdown. It
                // becomes CRASHED with its path cleared, then crashes its rear chain.
                m_TrainCollider.enabled = true;
                m_DespawnTimer = m_DespawnTimer ?? new Timer(DESPAWN_DELAY);
                m_DespawnTimer.m_OnDone = DespawnTrain;
                m_DespawnTimer.IsHandlingPauseManager = true;
                m_DespawnTimer.Start();

                m_CurrentTrackPath = null;
                m_CurrentTrainState = eTrainState.CRASHED;
                m_CurrentActionType = eActionType.NONE;

                if (ToolProvider.TrackHelper != null)
                {
                    ToolProvider.TrackHelper.OnTrainCrashed(this);
                }

                if (PhysicComponent != null)
                {
                    PhysicComponent.TriggerSpecialPhysicsBehaviour("CrashTrigger");
                }

                CrashChildren(); // on purpose
            }

            // The crash sound depends on terrain: water or beach water, lava, or anything else. A
            // tile object without a terrain component falls back to the tile-fall sound.
            if (tile.SnappedObject != null && tile.SnappedObject.TerrainComponent != null)
            {
                if (tile.SnappedObject.TerrainComponent.TerrainType == GameEnums.eTerrainType.WATER ||
                    tile.SnappedObject.TerrainComponent.TerrainType == GameEnums.eTerrainType.BEACH_WATER)
                {
                    if (m_WaterCrashClip != null)
                    {
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, m_WaterCrashClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                    else
                    {
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Nav_CrashWater", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                }
                else if (tile.SnappedObject.TerrainComponent.TerrainType == GameEnums.eTerrainType.LAVA)
                {
                    if (m_LavaCrashClip != null)
                    {
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, m_LavaCrashClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                    else
                    {
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Nav_CrashLava", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                }
                else
                {
                    if (m_DefaultCrashClips != null && m_DefaultCrashClips.Count > 0)
                    {
                        AudioClip defaultCrashClip = m_DefaultCrashClips[UnityEngine.Random.Range(0, m_DefaultCrashClips.Count)];
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, defaultCrashClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                    else
                    {
                        string crashClip = CRASH_ON_GROUND_SFXS[UnityEngine.Random.Range(0, CRASH_ON_GROUND_SFXS.Count)];
                        AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, crashClip, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
                    }
                }
            }
            else
            {
                useTileFallSfx = true;
            }
        }
        

        if (useTileFallSfx)
        {
            AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Builder_TileFall", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
        }

        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().OnTrainCrash(this);
        }

        // When no engines remain on track, a voice line plays. The first time in a session it is
        // the sequence; later crashes play the single line.
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds.Count < 1)
        {
            if (VOController.HasNoMoreTrainBPlayedThisSession)
            {
                VOController.PlayVoiceOver("DRIVER_NO_MORE_ENGINE_A", null);
            }
            else
            {
                VOController.HasNoMoreTrainBPlayedThisSession = true;
                VOController.PlayVoiceOver("DRIVER_NO_MORE_ENGINE_SEQUENCE", null);
            }
        }
    }

    protected virtual void CrashChildren()
    {
        // The rear car crashes first. Its own CrashTrain continues down the chain when it is on
        // track, and this car then detaches from both sides.
        if (m_RearTrainCoupler.HasAttachedTrain)
        {
            m_RearTrainCoupler.GetAttachedTrain().CrashTrain();
        }

        DetachFromTrain();
    }

    public virtual void Instant180()
    {
        // Each car is rotated 180° about its own vertical axis, its destinations are cleared, and
        // it is reattached where it stands.
        List<BasicTrain> baseTrains;
        GetAllTrains(out baseTrains);
        for (int i = 0; i < baseTrains.Count; i++)
        {
            baseTrains[i].transform.RotateAround(baseTrains[i].transform.position, Vector3.up, 180);
            baseTrains[i].ClearDestinationPathIds();
            baseTrains[i].DetachFromTrackPath();
            baseTrains[i].TryAttachToTrack();
        }

        // The couplers are then swapped. The swap reaches the other cars only when this car is the
        // driver.
        SwapCouplersAttach();
        UpdateTrainStatus();
    }

    #endregion

    #region Private Methods
    protected GameEnums.eTrainAnimationId GetRandomJumpStuntAnimationId(RampComponent.JumpData jumpData)
    {
        GameEnums.eTrainAnimationId animationId = GameEnums.eTrainAnimationId.NONE;

        // Flat landings always use the plain jump. Otherwise the roll picks the animation: up to
        // 0.15 plain, 0.35 barrel roll, 0.55 backflip, 0.75 frontflip, anything higher a 360. For
        // example, a roll of 0.5 gives a backflip.
        if (jumpData.m_LandingOnFlat)
        {
            animationId = GameEnums.eTrainAnimationId.JUMP_NOTHING;
        }
        else
        {
            float randomNumber = UnityEngine.Random.Range(0f, 1f);
            if (randomNumber <= 0.15f)
            {
                animationId = GameEnums.eTrainAnimationId.JUMP_NOTHING;
            }
            else if (randomNumber <= 0.35f)
            {
                animationId = GameEnums.eTrainAnimationId.JUMP_BARREL_ROLL;
            }
            else if (randomNumber <= 0.55f)
            {
                animationId = GameEnums.eTrainAnimationId.JUMP_BACKFLIP;
            }
            else if (randomNumber <= 0.75f)
            {
                animationId = GameEnums.eTrainAnimationId.JUMP_FRONTFLIP;
            }
            else
            {
                animationId = GameEnums.eTrainAnimationId.JUMP_360; // 25%
            }
        }
        return animationId;
    }

    public List<TrackPath> GetAllTracksUnderConvoy()
    {
        List<BasicTrain> trains;
        GetAllTrains(out trains);

        List<TrackPath> trackPaths = new List<TrackPath>();
        TrackPieceComponent trackPieceComponent = null;
        TrackPath trackPath = null;
        Tile tile = null;

        for (int i = 0; i < trains.Count; i++)
        {
            // A car off the grid destroys this grid object and aborts with null. A car on an empty
            // tile also aborts, and a tile without track is skipped.
            tile = m_GridObject.BuilderMode.GridHandler.GetTileFromWorldPosition(trains[i].transform.position);

            if (tile == null)
            {
                GridObject.DestroyGridObject();
                return null;
            }
            else
            {
                if (tile.SnappedObject == null)
                {
                    return null;
                }

                trackPieceComponent = (TrackPieceComponent)tile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

                if (trackPieceComponent == null)
                {
                    continue;
                }
                else
                {
                    List<TrackPieceComponent.ConnectingAnchors> anchors = trackPieceComponent.ConnectingAnchorList;

                    // For each neighbouring track piece reached through a connecting anchor, its
                    // anchor paths whose ids appear in this piece's connecting path ids are added.
                    for (int j = 0; j < anchors.Count; j++)
                    {
                        Transform anchor = anchors[j].m_GridConnector.transform;
                        Tile checkTile = m_GridObject.BuilderMode.GridHandler.GetTileFromWorldPosition(anchor.position);

                        if (checkTile == null || checkTile.SnappedObject == null)
                        {
                            continue;
                        }

                        TrackPieceComponent trackConnectedComponent = (TrackPieceComponent)checkTile.SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

                        if (trackConnectedComponent == null)
                        {
                            continue;
                        }

                        List<TrackAnchor> checkAnchors = trackConnectedComponent.TrackPiece.m_AnchorPoints;
                        for (int k = 0; k < checkAnchors.Count; k++)
                        {
                            if (trackPieceComponent.TrackPiece.GetConnectingPathIDs().Contains(checkAnchors[k].GetTrackPath(null, false).m_Id))
                            {
                                trackPaths.AddIfNewAndValid(checkAnchors[k].GetTrackPath(null, false));
                            }
                        }
                    }

                    // Each car's own current path is added as well.
                    trackPath = trains[i].CurrentTrackPath;
                    trackPaths.AddIfNewAndValid(trackPath);
                }
            }
        }

        return trackPaths;
    }

    public void RefreshCurrentTrack()
    {
        // A driving driver that has lost its path tries to reattach. A driver in ACTION without a
        // path crashes.
        if (CurrentState == eTrainState.DRIVING && m_IsDriver)
        {
            if (m_CurrentTrackPath == null)
            {
                TryAttachToTrack();
            }
        }
        else if (CurrentState == eTrainState.ACTION && m_IsDriver)
        {
            if (m_CurrentTrackPath == null)
            {
                CrashTrain();
            }
        }
    }

    #region Despawn
    protected void DespawnTrain()
    {
        // Touch input is disabled before the self-destroy coroutine starts, so the car can no
        // longer be grabbed.
        if (GridObject != null)
        {
            GridObject.ActivateTouchCollider(false);
            this.StartStoppableCoroutine(PlaySelfDestroy(), true);
        }
    }

    private void UpdateSpeedBoosts()
    {
        bool hasChange = false;

        List<SpeedBoostData> speedBoostToRemove = new List<SpeedBoostData>();

        for(int i = 0; i < m_CurrentSpeedBoosts.Count; i++)
        {
            // Each boost loses the frame's time. The loop stops at the first expired boost, so
            // boosts after it are not decremented that frame.
            m_CurrentSpeedBoosts[i].m_Duration -= Time.deltaTime;
            if (m_CurrentSpeedBoosts[i].m_Duration <= 0)
            {
                speedBoostToRemove.Add(m_CurrentSpeedBoosts[i]);
                break;
            }
            else if (m_CurrentSpeedBoosts[i].m_Duration <= 3f)
            {
                // In the last 3 seconds a boost fades linearly from 0.75. For example, 1.5 s left
                // gives 0.75 × 0.5 = 0.375.
                m_CurrentSpeedBoosts[i].m_SpeedBoostFactor = 0.75f * (Mathf.Clamp01(m_CurrentSpeedBoosts[i].m_Duration/3f));
                hasChange = true;
            }
        }

        for (int i = 0; i < speedBoostToRemove.Count; i++)
        {
            m_CurrentSpeedBoosts.Remove(speedBoostToRemove[i]);
            // Once the last boost is gone, the boost effects are switched off on every car of the
            // convoy.
            if (m_CurrentSpeedBoosts.Count == 0)
            {
                m_TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST);
                m_TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST_CAPE);
                m_TrainVFXController.DeactivateVFX(eTrainVFXType.LIGHTNING);
                m_TrainVFXController.DeactivateVFX(eTrainVFXType.WARPSPACE_TRAILS);

                List<BasicTrain> baseTrains;
                GetAllTrains(out baseTrains);
                for (int j = 0; j < baseTrains.Count; j++)
                {
                    if (baseTrains[j] != this)
                    {
                        baseTrains[j].TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST);
                        baseTrains[j].TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST_CAPE);
                        baseTrains[j].TrainVFXController.DeactivateVFX(eTrainVFXType.LIGHTNING);
                        baseTrains[j].TrainVFXController.DeactivateVFX(eTrainVFXType.WARPSPACE_TRAILS);
                    }
                } 
            }
        }

        // The speed factor is recomputed only if a boost expired or faded this frame.
        if(speedBoostToRemove.Count != 0 || hasChange)
        {
            UpdateSpeedFactor();
        }

    }

    private void UpdateSpeedFactor()
    {
        // Followers always keep 1 because the driver's MoveBy has already scaled their distance.
        if (m_IsDriver == false)
        {
            m_CurrentSpeedFactor = 1f;
            return;
        }

        if (m_IsDriver)
        {
            m_BoostAccelerationFactor = 0f;
            if (m_CurrentSpeedBoosts != null)
            {
                for (int i = 0; i < m_CurrentSpeedBoosts.Count; i++)
                {
                    m_BoostAccelerationFactor += m_CurrentSpeedBoosts[i].m_SpeedBoostFactor;
                }
            }

            m_NbWagons = CalculateTrainsOfTypeCount<Wagon>();
            m_NbEngines = CalculateTrainsOfTypeCount<Engine>();

            // Each engine beyond the first adds 0.25, so three engines add 0.5. The wagon term
            // multiplies by 0.0 and is always 0.
            m_EngineAccelerationFactor = (m_NbEngines != 0 ? m_NbEngines - 1 : 0) * 0.25f;
            m_WagonDecelerationFactor = m_NbWagons * 0.0f; // kept system
        }
        
        // The base is clamped to 0–1.5 before boosts are added, and the total to 0–2.25. For
        // example, two engines and two full boosts give 1.25 + 1.5 = 2.75, which is clamped to
        // 2.25.
        m_CurrentSpeedFactor = Mathf.Clamp(NORMAL_SPEED_FACTOR - m_ToyDecelerationFactor - m_WagonDecelerationFactor + m_EngineAccelerationFactor, 0f, 1.5f);
        m_CurrentSpeedFactor = Mathf.Clamp(m_CurrentSpeedFactor + m_BoostAccelerationFactor, 0f, 2.25f);
    }
    #endregion

    protected virtual void UpdateEventSpeedFactor()
    {
        if (m_IsDriver)
        {
            // Only the driver eases its event factor, because only the driver applies it in
            // MoveBy.
            m_EventSpeedFactor = Mathf.SmoothDamp(m_EventSpeedFactor, m_TargetEventSpeedFactor, ref m_EventSpeedCurrentVelocity, m_EventSpeedSmoothTime);
        }
    }

    protected virtual void ResetEventSpeedFactor()
    {
        // Restores the event multiplier, its target and smoothing state to their defaults so a
        // detached car starts neutral.
        m_EventSpeedFactor = NORMAL_SPEED_FACTOR;
        m_TargetEventSpeedFactor = NORMAL_SPEED_FACTOR;
        m_EventSpeedCurrentVelocity = 0f;
        m_EventSpeedSmoothTime = 0.3f;
    }

    #endregion
    #region Methods of Interfaces
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // The args are cast to sNotification, and each key selects one handler.
        sNotification notification = (sNotification)args;

        if (string.Equals(notification.Key, "BumperTrigger"))
        {
            TurnAround(notification.Key);
        }
        else if (string.Equals(notification.Key, "FaceOffEvent"))
        {
            // In a face-off, a car in ACTION crashes. A car tilted so its up vector's dot with
            // world up is below 0.85, about 32°, also crashes. Otherwise it turns around, and the
            // hit sound plays in every case.
            float dot = Vector3.Dot(transform.up, Vector3.up);
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                CrashTrain();
            }
            else if(dot < 0.85f)
            {
                CrashTrain();
            }
            else
            {
                TurnAround(notification.Key);
            }

            AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_Nav_EngineHit", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
        }
        else if (string.Equals(notification.Key, "AttachTrainEvent"))
        {
            // The first argument is the car to attach behind this one.
            BasicTrain otherTrain = (BasicTrain)notification.args[0];
            AttachTrain(otherTrain);
        }
        else if (string.Equals(notification.Key, "SpeedBoostTrigger"))
        {
            // The first argument is the number of boosts to add and the second is the effect each
            // one shows. Values above three only refresh the oldest boost.
            int numberOfBoostToApply = (int)notification.args[0];
            eTrainVFXType vfx = (eTrainVFXType)notification.args[1];

            for (int i = 0; i < numberOfBoostToApply; i++)
            {
                AddBooster(vfx);
            }
        }
        else if (string.Equals(notification.Key, "WarpspaceGateBoosterStart"))
        {
            ActivateWarpspaceMode();
        }
        else if (string.Equals(notification.Key, "WarpspaceGateBoosterEnd"))
        {
            int numberOfBoostToApply = (int)notification.args[0];
            eTrainVFXType vfx = (eTrainVFXType)notification.args[1];

            for (int i = 0; i < numberOfBoostToApply; i++)
            {
                AddBooster(vfx);
            }

            DeactivateWarpspaceMode();
        }
        else if (string.Equals(notification.Key, "JumpTrigger"))
        {
            OnJumpStart();
        }
        else if (string.Equals(notification.Key, "JumpEndTrigger"))
        {
            // End triggers act only while in ACTION, so an end without a matching start does not
            // reset the state.
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnJumpEnd();
            }
        }
        else if (string.Equals(notification.Key, "SpinTrigger"))
        {
            OnSpinStart();
        }
        else if (string.Equals(notification.Key, "SpinEndTrigger"))
        {
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnSpinEnd();
            }
        }
        else if (string.Equals(notification.Key, "SpinUpwardTrigger"))
        {
            OnSpinUpwardStart();
        }
        else if (string.Equals(notification.Key, "SpinUpwardEndTrigger"))
        {
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnSpinUpwardEnd();
            }
        }
        else if (string.Equals(notification.Key, "WhirlpoolTubeTrigger"))
        {
            OnWhirlpoolTubeStart();
        }
        else if (string.Equals(notification.Key, "WhirlpoolTubeEndTrigger"))
        {
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnWhirlpoolTubeEnd();
            }
        }
        else if (string.Equals(notification.Key, "SkyscraperTrigger"))
        {
            OnSkyscraperStart();
        }
        else if (string.Equals(notification.Key, "SkyscraperEndTrigger"))
        {
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnSkyscraperEnd();
            }
        }
        else if (string.Equals(notification.Key, "GrindTrigger"))
        {
            // A grind starts only when a name argument is present; the name chooses the grind
            // sound.
            if (notification.args != null && notification.args.Length > 0)
            {
                OnGrindStart(notification.args[0].ToString());
            }
        }
        else if (string.Equals(notification.Key, "GrindEndTrigger"))
        {
            if (m_CurrentTrainState == eTrainState.ACTION)
            {
                OnGrindEnd();
            }
        }
        else if (string.Equals(notification.Key, "SnowTrigger"))
        {
            OnSnowStartTriggered();
        }
        else if (string.Equals(notification.Key, "SnowEndTrigger"))
        {
            OnSnowEndTriggered();
        }
        else if (string.Equals(notification.Key, "WaterTrigger"))
        {
            OnWaterStartTriggered();
        }
        else if (string.Equals(notification.Key, "WaterEndTrigger"))
        {
            OnWaterEndTriggered();
        }
        else if (string.Equals(notification.Key, "GrindAnimEndTrigger"))
        {
            StopGrindAnim();
        }
        else if (string.Equals(notification.Key, "StationTrigger") && RearTrainCoupler.HasAttachedTrain == false)
        {
            BaseStation baseStation = (BaseStation)notification.args[0];
            BasicTrain wagon = (BasicTrain)notification.args[2];
            AttachStationWagon(wagon, baseStation);
        }
    }

    protected virtual void AttachStationWagon(BasicTrain wagon, BaseStation station)
    {
        // Measures the convoy and the track under it, then places the new wagon behind the last
        // car.
        float convoyWholeLength = TotalLength;

        List<TrackPath> trackPathsUnderTrain = GetAllTracksUnderConvoy();

        List<BasicTrain> currentTrainInConvoy;
        GetAllTrains(out currentTrainInConvoy);

        float wholeTracksLength = 0;

        if (trackPathsUnderTrain == null)
        {
            return;
        }

        // pool all track path under convois except the track path under train in convoy
        List<BasicTrain> trainsOnTrackExceptConvoy = new List<BasicTrain>(GridObject.BuilderMode.TrainController.TrainsOnTrack);

        for (int i = 0; i < currentTrainInConvoy.Count; i++)
        {
            trainsOnTrackExceptConvoy.RemoveIfExists(currentTrainInConvoy[i]);
        }

        for (int i = 0; i < trackPathsUnderTrain.Count; i++)
        {
            if (trackPathsUnderTrain[i] != null)
            {
                bool trainUnderTrackPath = false;
                for (int j = 0; j < trainsOnTrackExceptConvoy.Count; j++)
                {
                    if (trainsOnTrackExceptConvoy[j].CurrentTrackPath == trackPathsUnderTrain[i])
                    {
                        trainUnderTrackPath = true;
                        break;
                    }
                }

                if (!trainUnderTrackPath)
                {
                    wholeTracksLength += trackPathsUnderTrain[i].Length;
                }
            }
        }

        trackPathsUnderTrain.Clear();
        trackPathsUnderTrain = null;

        // A wagon is spawned only if the free track exceeds the convoy length plus a margin. For
        // example, with Length 1 and two cars, the free track must exceed 2 + 0.4 × 4 × 1 = 3.6.
        if (convoyWholeLength + (MINIMUM_DISTANCE_TO_SPAWN_WAGON * MAXIMUM_CONVOY_LENGHT * Length) >= wholeTracksLength)
        {
            return;
        }

        BasicTrain lastTrain = GetLastTrain();

        List<TrackAnchor> bumpers = new List<TrackAnchor>(station.GridObject.GetGridComponent<TrackPieceComponent>().Bumpers.Keys);
        for (int i = 0; i < bumpers.Count; i++)
        {
            // No wagon is spawned while the last car's rear coupler is within 0.4 of any of the
            // station's bumpers.
            if (Vector3.Distance(lastTrain.RearTrainCoupler.transform.position, bumpers[i].transform.position) < MINIMUM_DISTANCE_TO_SPAWN_WAGON)
            {
                return;
            }
        }

        // The wagon is placed on the last car's pose and loaded to the grid. It is registered with
        // the station, given the last car's path and coupled behind it, then the driver is
        // re-elected.
        FinalizeWagonSetUp(wagon, lastTrain);

        GridObject.BuilderMode.StationHandler.AddWagon(station, (Wagon)wagon);
        station.PlayOnWagonCreationParticles();
        wagon.CurrentTrackPath = lastTrain.CurrentTrackPath;
        lastTrain.RearTrainCoupler.AttachTrain(wagon, true);
        UpdateTrainStatus();

    }

    protected virtual void ActivateWarpspaceMode()
    {
        // Hides the car's renderers and swaps the cape effect for the warpspace effect.
        m_IsInWarpspaceMode = true;
        TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST_CAPE);
        TrainVFXController.ActivateVFX(eTrainVFXType.WARPSPACE);
        m_TrainBuilder.HideRenderers();
    }

    protected virtual void DeactivateWarpspaceMode()
    {
        m_IsInWarpspaceMode = false;
        m_TrainBuilder.ShowRenderers();
        TrainVFXController.DeactivateVFX(eTrainVFXType.WARPSPACE);
    }

    protected virtual void OnJumpStart()
    {
        // Only this car enters ACTION; the state is not propagated down the convoy.
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.JUMP;
    }

    protected virtual void OnJumpEnd()
    {
        OnActionEnd();
        m_JumpData = null;
    }

    protected virtual void OnSpinStart()
    {
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.SPIN;
    }

    protected virtual void OnSpinEnd()
    {
        OnActionEnd();
    }

    protected virtual void OnSpinUpwardStart()
    {
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.SPIN_UPWARD;
    }

    protected virtual void OnSpinUpwardEnd()
    {
        OnActionEnd();
    }

    protected virtual void OnWhirlpoolTubeStart()
    {
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.WHIRLPOOL_TUBE;
    }

    protected virtual void OnWhirlpoolTubeEnd()
    {
        OnActionEnd();
    }

    protected virtual void OnSkyscraperStart()
    {
        // Boosts are dropped and the factor recomputed before the stunt. The driver then ignores
        // its speed factor until OnSkyscraperEnd.
        ClearSpeedBoosts();
        UpdateSpeedFactor();

        m_IgnoreCurrentSpeedFactor = true;
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.SKYSCRAPER;
    }

    protected virtual void OnSkyscraperEnd()
    {
        m_IgnoreCurrentSpeedFactor = false;
        OnActionEnd();
    }

    protected virtual void OnGrindStart(string grindName)
    {
        SetState(eTrainState.ACTION, false);
        m_CurrentActionType = eActionType.GRIND;
        // The grind runs as a coroutine so sparks and sound can wait for the animation's rotation
        // delay.
        this.StartStoppableCoroutine(Grind(grindName), true);
    }

    protected virtual IEnumerator Grind(string grindName)
    {
        GameEnums.eTrainAnimationId animationId = GameEnums.eTrainAnimationId.GRIND_LEFT;

        float driverSpeedFactor = GetFrontTrain().CurrentSpeedFactor;

        float baseSpeedRatio = NORMAL_SPEED_FACTOR;
        // The duration and delay multipliers are both 1/driver speed factor; a factor of 2 halves
        // the timings.
        float durationMultiplier = baseSpeedRatio * (1f / driverSpeedFactor);
        float delayDurationMultiplier = durationMultiplier;

        m_TrainAnimationController.PlayAnimation(animationId, new TrainAnimationData.TrainAnimationDataModifier(durationMultiplier, delayDurationMultiplier));
        // Waits the animation's rotation delay scaled by the delay multiplier before starting
        // sparks and sound.
        yield return new WaitForSeconds(delayDurationMultiplier * m_TrainAnimationController.GetAnimationData(animationId).m_RotationDelay);

        if (m_CurrentActionType == eActionType.GRIND) // could have been cancelled via animation change
        {
            if (m_TrainVFXController != null)
            {
                m_TrainVFXController.ActivateVFX(eTrainVFXType.LEFT_SKID_SPARKS);
                m_TrainVFXController.ActivateVFX(eTrainVFXType.RIGHT_SKID_SPARKS);
            }

            // Names containing "Dino" get the dino grind sound set, and all others the rail set.
            // Both use the "GrindRails" key that StopGrindAnim stops.
            if (grindName.Contains("Dino"))
            {
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(this, transform, "TRSB_Nav_DinoGrind_START", "TRSB_Nav_DinoGrind_LOOP", "TRSB_Nav_DinoGrind_END", "GrindRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
            }
            else
            {
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(this, transform, "TRSB_Nav_RailGrind_START", "TRSB_Nav_RailGrind_LOOP", "TRSB_Nav_RailGrind_END", "GrindRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
            }
        }
    }

    protected virtual void OnGrindEnd()
    {
        OnActionEnd();
    }

    protected virtual void StopGrindAnim()
    {
        // Stops the sparks and the "GrindRails" loop, then plays the grind end animation scaled by
        // 1/driver speed factor.
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.LEFT_SKID_SPARKS);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.RIGHT_SKID_SPARKS);
        }

        AudioManager.Instance.StopLooping3DSFX("GrindRails", this);

        GameEnums.eTrainAnimationId animationId = GameEnums.eTrainAnimationId.GRIND_END;

        float driverSpeedFactor = GetFrontTrain().CurrentSpeedFactor;

        float baseSpeedRatio = NORMAL_SPEED_FACTOR;
        float durationMultiplier = baseSpeedRatio * (1f / driverSpeedFactor);
        float delayDurationMultiplier = durationMultiplier;

        m_TrainAnimationController.PlayAnimation(animationId, new TrainAnimationData.TrainAnimationDataModifier(durationMultiplier, delayDurationMultiplier));

    }

    protected virtual void OnActionEnd()
    {
        // Back to DRIVING for this car only, with no action type, and the TrackHelper is told the
        // car is on track again.
        SetState(eTrainState.DRIVING, false);
        m_CurrentActionType = default;

        if (ToolProvider.TrackHelper != null)
        {
            ToolProvider.TrackHelper.OnTrainDroppedOnTrack(this);
        }
    }

    protected virtual void OnSnowStartTriggered()
    {
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.ActivateVFX(eTrainVFXType.LEFT_SNOW);
            m_TrainVFXController.ActivateVFX(eTrainVFXType.RIGHT_SNOW);
        }
    }

    protected virtual void OnSnowEndTriggered()
    {
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.LEFT_SNOW);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.RIGHT_SNOW);
        }
    }

    protected virtual void OnWaterStartTriggered()
    {
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.ActivateVFX(eTrainVFXType.LEFT_WATER);
            m_TrainVFXController.ActivateVFX(eTrainVFXType.RIGHT_WATER);
        }
    }

    protected virtual void OnWaterEndTriggered()
    {
        if (m_TrainVFXController != null)
        {
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.LEFT_WATER);
            m_TrainVFXController.DeactivateVFX(eTrainVFXType.RIGHT_WATER);
        }
    }
    #endregion

    public bool CanAttachTrain()
    {
        // Counts the convoy through the TrainController. A convoy already at MAXIMUM_CONVOY_LENGHT
        // cars, or this car being in ACTION, blocks attachment.
        TrainController trainController = ToolProvider.GetCurrentBuilderMode().TrainController;
        BasicTrain frontTrain = trainController.GetFrontTrain(this);

        if (trainController.GetTrainLength(frontTrain) >= MAXIMUM_CONVOY_LENGHT || CurrentState == eTrainState.ACTION)
        {
            return false;
        }

        return true;
    }

    private IEnumerator PlaySelfDestroy()
    {
        // When a disappear effect exists, it plays and the coroutine waits 0.65 s. After one more
        // frame the grid object's deletion starts.
        if (m_TrainVFXController != null && m_TrainVFXController.ContainsVFX(eTrainVFXType.DISAPPEAR))
        {
            m_TrainVFXController.ActivateVFX(eTrainVFXType.DISAPPEAR);
            yield return new WaitForSeconds(0.65f);
        }
        yield return null;

        if (GridObject != null)
        {
            GridObject.StartDeletionProcess(true);
        }
    }

    private void FinalizeWagonSetUp(BasicTrain wagon, BasicTrain lastTrain)
    {
        // Copies the last car's pose, loads the wagon's grid object, clears its destinations and
        // activates it before coupling.
        wagon.transform.position = lastTrain.transform.position;
        wagon.transform.eulerAngles = lastTrain.transform.eulerAngles;

        GridObject gridObject = wagon.GetComponent<GridObject>();
        gridObject.LoadToGrid(false, false);
        wagon.ClearDestinationPathIds();

        wagon.gameObject.SetActive(true);
    }
}
