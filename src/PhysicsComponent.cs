/*
 * Keeps a Rigidbody and a trigger collider in step with one pluggable physics behaviour chosen by
 * ePhysicsPreset: toy, train or wagon. Awake finds missing references, wires an exclusion-list
 * timer, then calls Initialize. Initialize creates the behaviour for the preset, copies the
 * PhysicsProperties it returns onto the Rigidbody, and puts the collider in trigger mode on the
 * matching layer. Trigger events, resets and special events are forwarded to the behaviour. The
 * setter methods edit m_CurrentPhysicsProperties and reapply all of it through UpdateRigidBody.
 * Dragging the object or removing it from the grid tells the builder mode's PhysicsController to
 * stop handling its movement.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps around a particular physics behaviour and ensures it is up to date with regards to 
/// GridHandler and BuilderMode rules.
/// Only one physics behaviour can be active per PhysicsComponent.
/// Note: BuilderPhysics somtimes needs to override Vanilla physics behaviour - this is where the PhysicsBehaviour can be exchanged
/// to the appropriate script. PhysicsBehaviour is contained within the PhysicsBehaviour class and can be set using the method
/// SetToTrainPhysics() or SetToToyPhysics(). 
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class PhysicsComponent: GridObjectComponent
{
    public enum ePhysicsPreset
    {
        TOY,
        TRAIN,
        WAGON
    }

    [Header("RigidBody")]
    [SerializeField]
    protected Rigidbody m_Rigidbody;

    [SerializeField]
    [Tooltip(
        "Add Possible preset types to PhysicsComponent.ePhysicsPreset if new ones are required. Make sure to also implement and plug in the relevant PhysicsBehaviour")]
    protected ePhysicsPreset m_PhysicsPreset = ePhysicsPreset.TOY;

    protected BoxCollider m_PhysicsTriggerBoxCollider;


    /// <summary>
    /// Trigger callbacks check this for null. Reset, TriggerSpecialPhysicsBehaviour and the timer
    /// callback call it directly, so they need Initialize to have run.
    /// </summary>
    protected IPhysicsBehaviour m_PhysicsBehaviour;

    [Header("RigidBody Custom Values")]
    public PhysicsProperties m_CurrentPhysicsProperties = new PhysicsProperties();

    [ReadOnly]
    [SerializeField]
    protected Global.PhysicsData.ePhysicsLayers m_PhysicsLayer = Global.PhysicsData.ePhysicsLayers.ToyTrigger;

    /// <summary>
    /// Constructed with 1.0. Update advances it every frame, and when it finishes,
    /// OnExclusionListClearTimerEnded clears the behaviour's exclusion list.
    /// </summary>
    protected Timer m_ExclusionListClearTimer = new Timer(1.0f);

    public Rigidbody Rigidbody
    {
        get { return m_Rigidbody; }
    }
    public IPhysicsBehaviour PhysicsBehaviour
    {
        get { return m_PhysicsBehaviour; }
    }
    public ePhysicsPreset PhysicsPreset
    {
        get { return m_PhysicsPreset; }
    }

    public BoxCollider PhysicsTriggerBoxCollider
    {
        get { return m_PhysicsTriggerBoxCollider; }
        set { m_PhysicsTriggerBoxCollider = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Serialized references take priority. The Rigidbody may also sit on a child, while the
        // BoxCollider is required on this object by RequireComponent.
        if (m_Rigidbody == null)
            m_Rigidbody = GetComponentInChildren<Rigidbody>();

        if (m_PhysicsTriggerBoxCollider == null)
            m_PhysicsTriggerBoxCollider = GetComponent<BoxCollider>();

        m_ExclusionListClearTimer.m_OnDone = OnExclusionListClearTimerEnded;
        m_ExclusionListClearTimer.IsHandlingPauseManager = true;

        // Initialize runs last because the Set*Physics methods pass m_Rigidbody to the behaviour
        // and UpdateRigidBody writes to it.
        Initialize();
    }

    protected void OnTriggerEnter(Collider collider)
    {
        if (m_PhysicsBehaviour != null)
            m_PhysicsBehaviour.OnTriggerEnter(collider);
    }

    protected void OnTriggerExit(Collider collider)
    {
        if (m_PhysicsBehaviour != null)
            m_PhysicsBehaviour.OnTriggerExit(collider);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_PhysicsBehaviour != null)
            m_PhysicsBehaviour.Destroy();

        m_CurrentPhysicsProperties = null;
        m_Rigidbody = null;
    }

    protected void Update()
    {
        m_ExclusionListClearTimer.Update();
    }

    public override void OnGridObjectRemoved(GridHandler gridHandler)
    {
        base.OnGridObjectRemoved(gridHandler);

        // Same call as when dragging starts, so the controller no longer handles the movement of a
        // removed object.
        ToolProvider.GetCurrentBuilderMode().PhysicsController.UnhandlePhysicsComponentMovement(this);
    }

    /// <summary>
    /// This timer allows a train to pass through a connection when it had previously been exluded by the core trigger
    /// as it was still moving through the connection, even if corresponding path ids were matched.
    /// </summary>
    public virtual void StartExlcusionListClearTimer()
    {
        m_ExclusionListClearTimer.Start();
    }

    public override void SetInDraggingMode(bool isDragged, bool isSpawnedFromTray = false)
    {
        base.SetInDraggingMode(isDragged, isSpawnedFromTray);

        if (isDragged)
        {
            // While the object is dragged, the controller stops handling its movement and the
            // behaviour is reset.
            ToolProvider.GetCurrentBuilderMode().PhysicsController.UnhandlePhysicsComponentMovement(this);

            Reset();
        }
    }
    public virtual void TriggerSpecialPhysicsBehaviour(string eventKey)
    {
        m_PhysicsBehaviour.TriggerSpecial(eventKey);
    }

    public virtual void SetRigidBodyConstraints(List<RigidbodyConstraints> rigidBodyConstraints)
    {
        m_CurrentPhysicsProperties.m_RigidBodyConstraints = rigidBodyConstraints;

        UpdateRigidBody();
    }

    public virtual void EnableKinematics()
    {
        m_CurrentPhysicsProperties.m_IsKinematic = true;
        UpdateRigidBody();
    }

    public virtual void DisableKinematics()
    {
        m_CurrentPhysicsProperties.m_IsKinematic = false;
        UpdateRigidBody();
    }

    public virtual void EnableGravity()
    {
        m_CurrentPhysicsProperties.m_UseGravity = true;
        UpdateRigidBody();
    }

    public virtual void DisableGravity()
    {
        m_CurrentPhysicsProperties.m_UseGravity = false;
        UpdateRigidBody();
    }

    public virtual void SetCollisionDetectionMode(CollisionDetectionMode collisionDetectionMode)
    {
        m_CurrentPhysicsProperties.m_collisionDetectionMode = collisionDetectionMode;
        UpdateRigidBody();
    }

    /// <summary>
    /// Switch Physics Behaviour from Toy (Default) to Train
    /// </summary>
    public void SetToTrainPhysics()
    {
        m_PhysicsBehaviour = new TrainPhysicsBehaviour();
        // The behaviour builds its own property set from the Rigidbody. That set becomes what
        // UpdateRigidBody reads.
        m_CurrentPhysicsProperties = m_PhysicsBehaviour.Initialize(m_Rigidbody, this);

        m_PhysicsLayer = Global.PhysicsData.ePhysicsLayers.TrainTrigger;
        // If GridObject is null, only m_PhysicsLayer changes. This GameObject's own layer changes
        // only when InitializeCollider next runs.
        if (this.GridObject != null)
            this.GridObject.gameObject.layer = (int)Global.PhysicsData.ePhysicsLayers.TrainTrigger;
        
        UpdateRigidBody();
    }

    /// <summary>
    /// Switch Physics Behaviour from Train back to Toy (Default)
    /// </summary>
    public void SetToToyPhysics()
    {
        m_PhysicsBehaviour = new ToyPhysicsBehaviour();
        m_CurrentPhysicsProperties = m_PhysicsBehaviour.Initialize(m_Rigidbody, this);

        m_PhysicsLayer = Global.PhysicsData.ePhysicsLayers.ToyTrigger;
        if (this.GridObject != null)
            this.GridObject.gameObject.layer = (int)Global.PhysicsData.ePhysicsLayers.ToyTrigger;
        
        UpdateRigidBody();
    }

    public void SetToWagonPhysics()
    {
        m_PhysicsBehaviour = new WagonPhysicsBehaviour();
        m_CurrentPhysicsProperties = m_PhysicsBehaviour.Initialize(m_Rigidbody, this);

        m_PhysicsLayer = Global.PhysicsData.ePhysicsLayers.WagonTrigger;
        if (this.GridObject != null)
            this.GridObject.gameObject.layer = (int)Global.PhysicsData.ePhysicsLayers.WagonTrigger;

        UpdateRigidBody();
    }

    /// <summary>
    /// This method resets some physics behaviours that are needed to prevent buggy behaviours happening. 
    /// </summary>
    public virtual void Reset()
    {
        m_PhysicsBehaviour.Reset();
    }

    /// <summary>
    /// Called when physics preset is changed manually e.g in callback
    /// </summary>
    /// <param name="physicsPreset"></param>
    public void ChangePhysicsPreset(ePhysicsPreset physicsPreset)
    {
        m_PhysicsPreset = physicsPreset;
        // The old behaviour is destroyed before Initialize creates one for the new preset and
        // re-applies the collider's trigger flag and layer.
        m_PhysicsBehaviour.Destroy();
        m_PhysicsBehaviour = null;
        Initialize();
    }

    protected void OnExclusionListClearTimerEnded()
    {
        m_PhysicsBehaviour.ClearExclusionList();
    }

    protected virtual void Initialize()
    {
        // A preset value outside these three leaves the current behaviour in place, but the
        // collider is still set up.
        if (m_PhysicsPreset == ePhysicsPreset.TOY)
        {
            SetToToyPhysics();
        }
        else if (m_PhysicsPreset == ePhysicsPreset.TRAIN)
        {
            SetToTrainPhysics();
        }
        else if (m_PhysicsPreset == ePhysicsPreset.WAGON)
        {
            SetToWagonPhysics();
        }
        InitializeCollider();
    }

    protected void InitializeCollider()
    {
        // Attach the hit detection trigger to this object.
        var col = GetComponent<Collider>();
        // Trigger mode makes contacts arrive as OnTriggerEnter and OnTriggerExit, which are
        // forwarded to the behaviour.
        col.isTrigger = true;
        gameObject.layer = (int)m_PhysicsLayer;
    }

    protected virtual void SetTrainPhysicsBehaviour(bool activatePhysics)
    {
        // true frees every axis. false freezes all position and rotation axes, because
        // FreezeRotation | FreezePosition equals FreezeAll.
        if (activatePhysics)
            SetRigidBodyConstraints(new List<RigidbodyConstraints>() {RigidbodyConstraints.None});

        else
            SetRigidBodyConstraints(new List<RigidbodyConstraints>()
                {RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition});
    }

    protected void UpdateRigidBody()
    {
        // Without a Rigidbody the missing reference is logged, and the values live only in
        // m_CurrentPhysicsProperties.
        if (m_Rigidbody == null)
        {
            this.LogMissingReference<Rigidbody>();
            return;
        }
        
        m_Rigidbody.mass = m_CurrentPhysicsProperties.m_Mass;
        m_Rigidbody.drag = m_CurrentPhysicsProperties.m_Drag;
        m_Rigidbody.angularDrag = m_CurrentPhysicsProperties.m_AngularDrag;
        m_Rigidbody.useGravity = m_CurrentPhysicsProperties.m_UseGravity;
        m_Rigidbody.isKinematic = m_CurrentPhysicsProperties.m_IsKinematic;
        m_Rigidbody.collisionDetectionMode = m_CurrentPhysicsProperties.m_collisionDetectionMode;

        // The constraint list must hold at least one entry, because element 0 is read without a
        // check. Example: {FreezePositionX, FreezeRotationY} becomes FreezePositionX |
        // FreezeRotationY, and a single {None} gives None.
        RigidbodyConstraints rigidbodyConstraints = 0;
        rigidbodyConstraints = m_CurrentPhysicsProperties.m_RigidBodyConstraints[0];

        if (m_CurrentPhysicsProperties.m_RigidBodyConstraints.Count > 1)
        {
            for (int i = 1; i < m_CurrentPhysicsProperties.m_RigidBodyConstraints.Count; i++)
            {
                rigidbodyConstraints |= m_CurrentPhysicsProperties.m_RigidBodyConstraints[i];
            }
        }

        m_Rigidbody.constraints = rigidbodyConstraints;
    }
}
