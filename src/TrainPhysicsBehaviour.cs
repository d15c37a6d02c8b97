using System.Collections.Generic;
using UnityEngine;
using TelraTia.Extensions;

public class TrainPhysicsBehaviour : PhysicsBehaviour
{
    /// <summary>
    /// Crushing mode.
    /// </summary>
    public const string CRASHING_MODE = "CrashingMode";

    // Attributes.
	protected PhysicsProperties m_TrainPhysicsProperties;
    /// <summary>
    /// Constraint lists are handed whole to SetRigidBodyConstraints; OnReset applies FreezeAll and
    /// crash mode applies None.
    /// </summary>
    protected readonly List<RigidbodyConstraints> m_DefaultRigidBodyConstraints;
    protected readonly List<RigidbodyConstraints> m_CrashingRigidBodyConstraints;
    protected bool m_IsCrashing;
    protected BasicTrain m_Train;
   
    // Lock locks.
    protected Object m_PhysicsLockObject;
    /// <summary>
    /// Struct field, so it must be changed in place on the field; a copy would not share edits to
    /// the list reference.
    /// </summary>
    protected sDraggedPhysicsInfo m_DraggedPhysicsInfo;
    private static readonly List<string> HIT_TOY_SFXS = new List<string>() {
		"TRSB_Nav_BuildingHit_1",
		"TRSB_Nav_BuildingHit_2",
		"TRSB_Nav_BuildingHit_3",
		"TRSB_Nav_VegetationHit_1",
		"TRSB_Nav_VegetationHit_2",
		"TRSB_Nav_VegetationHit_3"
	};

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <returns></returns>
    public TrainPhysicsBehaviour() : base()
    {
        // Trains start kinematic, gravity-free and fully frozen, so they follow the track until
        // crash mode lifts these settings.
        m_TrainPhysicsProperties = new PhysicsProperties(d_DrivingForce: 15.0f, d_Drag: 15.0f, c_AngularDrag: 1.0f, c_SetKinematics: true,
               c_UseGravity: false, c_CollisionDetectionMode: CollisionDetectionMode.ContinuousDynamic,
               c_Contraints: new List<RigidbodyConstraints>() { RigidbodyConstraints.FreezeAll });
        m_DefaultRigidBodyConstraints = new List<RigidbodyConstraints> { RigidbodyConstraints.FreezeAll };
        m_CrashingRigidBodyConstraints = new List<RigidbodyConstraints> { RigidbodyConstraints.None };
        
        m_PhysicsLockObject = new Object();
        m_DraggedPhysicsInfo = new sDraggedPhysicsInfo();
    }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    protected override PhysicsProperties Init()
    {
		m_Train = m_AssociatedPhysicsComponent.GetComponentInParent<BasicTrain>();	
		
		// Make sure it has a physics collider list.
		if (m_DraggedPhysicsInfo.CollidedTrains == null)
		{
			m_DraggedPhysicsInfo.CollidedTrains = new List<BasicTrain>();
		}

        // Return our physics properties.
        return m_TrainPhysicsProperties;
    }

	/// <summary>
    /// Called when another physics-enabled object collides with this object.
    /// </summary>
    protected override void OnTriggeredIn(Collider collider)
    {
        // Order matters: each handler returns true once it owns the collider, so train layer 13 is
        // tried before wagon layer 19 and scenery layer 15.
        if (HandleHitByTrain(collider))
            return;

        if (HandleHitByWagon(collider))
            return;

        if (HandleHitByToy(collider))
        {
	        // Random.Range with int bounds excludes the upper bound, so Count picks any of the six
	        // clips and never overruns.
	        string playSFX = HIT_TOY_SFXS[Random.Range(0, HIT_TOY_SFXS.Count)];
	        AudioManager.Instance.Play3DSFXAtPosition(m_Train, m_Train.transform.position, playSFX, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
	        
            return;
        }
    }

    /// <summary>
    /// Called when a physics-enabled object leaves the trigger-collider of this object.
    /// </summary>
    protected override void OnTriggeredOut(Collider collider)
    {
        // Exit handlers mirror the enter handlers; leaving a toy resets the toy collision speed to
        // 0.
        if (HandleLeftToy(collider))
            return;

        if (HandleLeftTrain(collider))
            return;

        if (HandleLeftWagon(collider))
            return;
    }

    /// <summary>
    /// Called when a key physics event has been triggered.
    /// </summary>
    protected override void OnSpecialBehaviourTriggered(string key)
    {
        // "CrashTrigger" throws the train sideways with an impulse, "FallTrigger" only lets it
        // drop, and "DroppedOnTrack" settles collisions gathered while dragging.
        if (string.Equals(key, "CrashTrigger"))
        {
            SetToCrashMode(false);
           
        }
        else if (string.Equals(key, "FallTrigger"))
        {
            SetToCrashMode(true);
           
        }
        else if (string.Equals(key, "DroppedOnTrack"))
        {
            HandleDraggedCollisions();
        }
    }

    /// <summary>
    /// Called when this object resets.
    /// </summary>
    protected override void OnReset()
    {
        // Undo crash mode in reverse: gravity off and kinematic on before refreezing, so the body
        // stops responding to forces.
        m_AssociatedPhysicsComponent.DisableGravity();
        m_AssociatedPhysicsComponent.EnableKinematics();
        m_AssociatedPhysicsComponent.SetRigidBodyConstraints(m_DefaultRigidBodyConstraints);

        ResetDragged();
    }

      /// <summary>
    /// Called when this object is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        m_TrainPhysicsProperties = null;

        // The lists are readonly, so they can be cleared but never replaced; they are unusable
        // after destroy.
        m_DefaultRigidBodyConstraints.Clear();
        m_CrashingRigidBodyConstraints.Clear();
    }

    /// <summary>
    /// Reset the train dragged.  Resets the local rotation of the rigidbody while the
    /// grid object is being dragged.
    /// </summary>
    protected void ResetDragged()
    {
        if (m_AssociatedPhysicsComponent.GridObject != null)
        {
            if (m_AssociatedPhysicsComponent.GridObject.IsDragged)
            {
                // Hack fix for rigidbodies in so far as need their locals set to zero under certain
                // conditions.
                m_AssociatedPhysicsComponent.Rigidbody.gameObject.transform.localEulerAngles = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Enters the train into a crashing mode, used at TriggerPoints on certain track transitions
    /// where they fall off track and crash.  Also known as 'Train is in crashing mode'.
    /// </summary>
    protected void SetToCrashMode(bool freefall)
    {
        if (m_AssociatedPhysicsComponent == null)
            return;

        // Constraints are lifted and kinematics disabled before any force is added; forces on a
        // kinematic rigidbody have no effect.
        m_AssociatedPhysicsComponent.SetRigidBodyConstraints(m_CrashingRigidBodyConstraints);
        m_AssociatedPhysicsComponent.DisableKinematics();
        m_AssociatedPhysicsComponent.EnableGravity();

        // The base push is forward plus down, plus the current velocity scaled by the controller
        // speed; at rest it is just (0,-1,1).
        Vector3 storedForce = Vector3.forward + Vector3.down + m_AssociatedPhysicsComponent.Rigidbody.velocity * m_AssociatedGridObject.BuilderMode.TrainController.CurrentSpeed;

        if (!freefall)
        {
			Vector3 upforce = Vector3.up;
			// Side push of 75 to 150 along the train's right, with the sign of a random value in
			// -1..1 choosing left or right.
			Vector3 sideForce = m_Train.transform.right * Random.Range(75.0f, 150.0f) * Mathf.Sign(Random.Range(-1.0f, 1.0f));
            Vector3 combinedForce = storedForce + upforce + sideForce;
            m_AssociatedPhysicsComponent.Rigidbody.AddForce(combinedForce, ForceMode.Impulse);
        }
        else
        {
            // Freefall uses a continuous force in local space rather than an impulse, so the train
            // slides off rather than being flung.
            m_AssociatedPhysicsComponent.Rigidbody.AddRelativeForce(storedForce, ForceMode.Force);
        }

        // The flag is set only after the forces are applied; an early return on a missing
        // component leaves it unchanged.
        m_IsCrashing = true;
    }

    /// <summary>
    /// Reacts to other trains hitting this train.
    /// </summary>
    protected virtual bool HandleHitByTrain(Collider collider)
    {
        GenericFunctions.CheckForOverflow(15);
        // Lock our convoys and trains.
        lock (m_PhysicsLockObject)
        {
            // Layer 13 holds train colliders; returning false lets OnTriggeredIn try the wagon and
            // toy handlers next.
            if (collider.gameObject.layer != 13)
                return false;

            if (m_Train != null)
            {
                // Only detach when we need to.
                if (m_Train.CurrentState != BasicTrain.eTrainState.TURN)
                {
                    if (m_Train.CurrentState != BasicTrain.eTrainState.CRASHED)
                    {
                        BasicTrain otherTrain = GetBasicTrainFromCollider(collider);

                        // Discard on conditions.
                        if (otherTrain == null || IsOtherTrainInCurrentConvoy(otherTrain))
                            return false;

                        // Handle dragged situations.
                        if (IsInDraggingSituation(otherTrain))
                            return true;
                        
                        // Another train that is turning always gets a face-off carrying that
                        // train, before any position test.
                        if (otherTrain.CurrentState == BasicTrain.eTrainState.TURN && !IsOtherTrainInCurrentConvoy(otherTrain))
                        {
                            m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent", otherTrain));
                            return true;
                        }
                       
                        // Determine where the other train is and which way it is facing.
                        sOtherTrainPositionAndDirection otherTrainPositionAndDirection = GetOtherTrainPositionAndDirection(otherTrain);
                        
                        // && binds tighter than ||, so SIDE alone triggers a face-off, and FRONT
                        // only when facing towards us.
                        if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.SIDE ||
                            otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT &&
                            otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS)
                        {
                            m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent"));
                        }
                        else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK &&
                                 otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS &&
                                 !IsOtherTrainInCurrentConvoy(otherTrain))
                        {
                            m_Train.TrainEventHandler.HandleEvent(new sNotification("AttachTrainEvent", otherTrain));
                        }
                    }
                }
            }

            // Returns true for any layer 13 collider, even when nothing was done, so the wagon and
            // toy checks never run for it.
            return true;
        }
    }

    /// <summary>
    /// Returns the train we have collided with if it is attached to one or not.
    /// </summary>
    /// <returns></returns>
    protected BasicTrain GetBasicTrainFromCollider(Collider collider)
    {
        BasicTrain hitTrain = null;

        if (collider != null)
        {
            // Hit with something
            PhysicsComponent hitPhysicsComponent = collider.gameObject.GetComponent<PhysicsComponent>();

            if (hitPhysicsComponent != null)
            {
                // Get the object associated with our physics component.
                GridObjectVehicle gridObject = (GridObjectVehicle)hitPhysicsComponent.GridObject;

                if (gridObject != null)
                {
                    hitTrain = gridObject.Train;
                }
            }
        }

        return hitTrain;
    }

    /// <summary>
    /// Determines if the other train is in our current convoy.
    /// </summary>
    protected bool IsOtherTrainInCurrentConvoy(BasicTrain otherTrain)
    {
        List<BasicTrain> totalConvoy = null;
        // Assumes GetAllTrains always fills the list; a null list would throw on Contains.
        m_Train.GetAllTrains(out totalConvoy);

        return totalConvoy.Contains(otherTrain);
    }

    /// <summary>
    /// Reacts to other trains hitting this train.
    /// </summary>
    protected virtual bool HandleHitByWagon(Collider collider)
    {
        GenericFunctions.CheckForOverflow(15);

        // Lock our convoys and trains.
        lock (m_PhysicsLockObject)
        {
            if (collider.gameObject.layer != 19)
                return false;

            if (m_Train != null)
            {
                // Only detach when we need to.
                if (m_Train.CurrentState != BasicTrain.eTrainState.TURN && m_Train.CurrentState != BasicTrain.eTrainState.CRASHED)
                {
                    BasicTrain otherTrain = GetBasicTrainFromCollider(collider);

                    // Discard on conditions.
                    if (otherTrain == null)
                        return false;

                    // Handle dragged situations.
                    if (IsInDraggingSituation(otherTrain))
                        return true;

                    // Unlike the train handler, an own-convoy member is not discarded up front; it
                    // reaches the ACTION check below.
                    if (otherTrain.CurrentState == BasicTrain.eTrainState.TURN && !IsOtherTrainInCurrentConvoy(otherTrain))
                    {
                        m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent", otherTrain));
                        return true;
                    }
                    
                    if (IsOtherTrainInCurrentConvoy(otherTrain))
                    {
                        // Convoy members doing an action are ignored so they do not face off
                        // against their own convoy.
                        if(m_Train.CurrentState == BasicTrain.eTrainState.ACTION || otherTrain.CurrentState == BasicTrain.eTrainState.ACTION)
                        {
                            return true;
                        }
                    }

                    // Determine where the other train is and which way it is facing.
                    sOtherTrainPositionAndDirection otherTrainPositionAndDirection = GetOtherTrainPositionAndDirection(otherTrain);

                    if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.SIDE)
                    {
                        m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent"));
                    }
                    else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK)
                    {
                        if (otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS)
                        {
                            if (!IsOtherTrainInCurrentConvoy(otherTrain))
                            {
                                m_Train.TrainEventHandler.HandleEvent(new sNotification("AttachTrainEvent", otherTrain));
                            }
                        }
                    }
                    else if(otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
                    {
                        // A wagon ahead only causes a face-off when its convoy has engines and it
                        // faces towards us.
                        if (otherTrain.HasEngines)
                        {
                            if (otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS)
                            {
                                m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent"));
                            }
                        }
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Reacts to othere trains hitting this train.
    /// </summary>
    protected virtual bool HandleHitByToy(Collider collider)
    {
        // Only decelerate if we have a train found.
        if (m_Train != null)
        {
            PhysicsComponent physicsComponent = collider.gameObject.GetComponentInChildren<PhysicsComponent>();

            if (physicsComponent != null && physicsComponent.m_CurrentPhysicsProperties != null)
            {
                if (collider.gameObject.layer == 15)
                {
                    // Discard if in destruction mode.
                    if (physicsComponent.GridObject == null || ToolProvider.GetCurrentBuilderMode().IsBlueprint)
                        return false;

                    // Discard if dragged.
                    if (physicsComponent.GridObject.IsDragged)
                        return true;

                    // 1 marks the train as touching scenery; HandleLeftToy sets it back to 0.
                    m_Train.SetToyCollisionSpeed(1.0f);

                    // Handled all cases for the Train.
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Handles the left toy exit.
    /// </summary>
    protected bool HandleLeftToy(Collider collider)
    {
        // Only accelerate if we have a train found.
        if (m_Train != null)
        {
            PhysicsComponent physicsComponent = collider.gameObject.GetComponentInChildren<PhysicsComponent>();

            if (physicsComponent != null && physicsComponent.m_CurrentPhysicsProperties != null)
            {
                if (collider.gameObject.layer == 15)
                {
                    m_Train.SetToyCollisionSpeed(0.0f);

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Handles leaving the other trains hitbox.
    /// </summary>
    /// <param name="collider"></param>
    protected bool HandleLeftTrain(Collider collider)
    {
        GenericFunctions.CheckForOverflow(15);
        if (m_Train == null)
            return false;

        if(collider.gameObject.layer == 13)
        {
            BasicTrain otherTrain = GetBasicTrainFromCollider(collider);
            RemoveFromPhysicsInfo(otherTrain);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles leaving the other trains hitbox.
    /// </summary>
    /// <param name="collider"></param>
    protected bool HandleLeftWagon(Collider collider)
    {
        if (m_Train == null)
            return false;

        if (collider.gameObject.layer == 19)
        {
            BasicTrain otherTrain = GetBasicTrainFromCollider(collider);
            RemoveFromPhysicsInfo(otherTrain);

            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Removes an other trains info from this trains dragged physics data, because we are no
    /// longer colliding with it.
    /// </summary>
    protected void RemoveFromPhysicsInfo(BasicTrain otherTrain)
    {
        // The collided list is only pruned while dragged, matching IsInDraggingSituation, which
        // only fills it then.
        if (m_AssociatedPhysicsComponent.GridObject.IsDragged)
        {
            m_DraggedPhysicsInfo.CollidedTrains.RemoveIfExists(otherTrain);
        }
    }

    /// <summary>
    /// Enum for the other train position type, FRONT, BACK, OR SIDE.
    /// </summary>
    protected enum eOtherTrainPosition
    {
        FRONT,
        BACK,
        SIDE,
    }

    /// <summary>
    /// Returns the other trains position and direction relative to this train.
    /// </summary>
    protected sOtherTrainPositionAndDirection GetOtherTrainPositionAndDirection(BasicTrain otherTrain)
    {
        sOtherTrainPositionAndDirection otherTrainPositionAndDirection;
        otherTrainPositionAndDirection = new sOtherTrainPositionAndDirection();
        //Recognise back and front
        Vector3 positionPositionVector = Vector3.Normalize(otherTrain.gameObject.transform.position - m_Train.transform.position);
        // Cosine of the angle between our forward and the direction to the other train; 0.8 is
        // about 37 degrees either side.
        float angle = Vector3.Dot(positionPositionVector, m_Train.transform.forward);

        if (angle >= 0.8f)
        {
            otherTrainPositionAndDirection.OtherTrainPosition = eOtherTrainPosition.FRONT;
        }
        else if (angle <= -0.8f)
        {
            otherTrainPositionAndDirection.OtherTrainPosition = eOtherTrainPosition.BACK;
        }
        else
        {
            otherTrainPositionAndDirection.OtherTrainPosition = eOtherTrainPosition.SIDE;
        }

        //Recognise direction
        float directionAngle = Vector3.Dot(otherTrain.gameObject.transform.forward, m_Train.gameObject.transform.forward);

        // Compares the two forward vectors; 0.2 is about 78 degrees. The else branch covers every
        // value below it.
        if (directionAngle >= 0.2f)
        {
            if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
            {
                // SIDE gets no direction, so the field keeps its default FACING_TOWARDS.
                otherTrainPositionAndDirection.OtherTrainDirection = eOtherTrainDirection.FACING_AWAY;
            }
            else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK)
            {
                otherTrainPositionAndDirection.OtherTrainDirection = eOtherTrainDirection.FACING_TOWARDS;
            }
        }
        else if (directionAngle < 0.2f)
        {
            if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
            {
                otherTrainPositionAndDirection.OtherTrainDirection = eOtherTrainDirection.FACING_TOWARDS;
            }
            else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK)
            {
                // Behind us, every heading counts as FACING_TOWARDS, so BACK never yields
                // FACING_AWAY.
                otherTrainPositionAndDirection.OtherTrainDirection = eOtherTrainDirection.FACING_TOWARDS;
            }
        }

        return otherTrainPositionAndDirection;
    }

    protected enum eOtherTrainDirection
    {
        FACING_TOWARDS,
        FACING_AWAY,
    }

    protected struct sOtherTrainPositionAndDirection
    {
        public eOtherTrainPosition OtherTrainPosition;
        public eOtherTrainDirection OtherTrainDirection;
    }

    /// <summary>
    /// Returns true if the other train is behind this train.
    /// </summary>
    /// <returns></returns>
    protected bool IsOtherTrainBehind(BasicTrain otherTrain)
    {
        // Unnormalised offset; only the sign of the dot product matters, so a train exactly
        // abreast counts as not behind.
        Vector3 offsetData = otherTrain.gameObject.transform.position - m_Train.transform.position;
        float result = Vector3.Dot(offsetData, m_Train.transform.forward);

        if (result < 0.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
	/// In space collision physics fix.
	/// </summary>
	protected void HandleDraggedCollisions()
	{
		BasicTrain otherTrain = null;
        GenericFunctions.CheckForOverflow(15);

        // No data to process.
        if (m_DraggedPhysicsInfo.CollidedTrains == null || m_DraggedPhysicsInfo.CollidedTrains.Count == 0)
            return;

		// A dropped train is hitting a stationary train, in space.
		float offset = 0.0f;
		List<TrackPath> otherTrainTrackPaths = null;
		
		// Keep the collided trains closest to this train.
		BasicTrain trainA = null;
		BasicTrain trainB = null;

        // Keeps the nearest train as trainA and the second nearest as trainB.
        for (int i = 0; i < m_DraggedPhysicsInfo.CollidedTrains.Count; i++)
        {
            if (trainA == null)
            {
                trainA = m_DraggedPhysicsInfo.CollidedTrains[i];
            }
            else if (Vector3.Distance(m_DraggedPhysicsInfo.CollidedTrains[i].transform.position, m_Train.transform.position) <
                     Vector3.Distance(trainA.transform.position, m_Train.transform.position))
            {
                trainB = trainA;
                trainA = m_DraggedPhysicsInfo.CollidedTrains[i];
            }
            else if (trainB == null || Vector3.Distance(m_DraggedPhysicsInfo.CollidedTrains[i].transform.position, m_Train.transform.position) <
                     Vector3.Distance(trainB.transform.position, m_Train.transform.position))
            {
                trainB = m_DraggedPhysicsInfo.CollidedTrains[i];
            }
        }

        // The list is rebuilt to hold at most these two trains, nearest first.
        m_DraggedPhysicsInfo.CollidedTrains.Clear();

        if (trainA != null)
        {
            m_DraggedPhysicsInfo.CollidedTrains.Add(trainA);
        }

        if (trainB != null)
        {
            m_DraggedPhysicsInfo.CollidedTrains.Add(trainB);
        }

        bool actionHappening = false;
        for (int i = 0; i < m_DraggedPhysicsInfo.CollidedTrains.Count; i++)
        {
            // If any remaining collided train is mid action, this train crashes instead of being
            // fitted in.
            if (m_DraggedPhysicsInfo.CollidedTrains[i] != null && m_DraggedPhysicsInfo.CollidedTrains[i].CurrentState == BasicTrain.eTrainState.ACTION)
            {
                actionHappening = true;
                break;
            }
        }
        
        if (!actionHappening)
        {
            for(int i = 0; i < m_DraggedPhysicsInfo.CollidedTrains.Count; i++)
            {
                otherTrain = m_DraggedPhysicsInfo.CollidedTrains[i];
                offset = otherTrain.TotalLength;
                otherTrainTrackPaths = otherTrain.GetAllTracksUnderConvoy();

                float tracksNotOccupiedLength = 0.0f;

                // Collect the trains that are not part of the other train's convoy.
                List<BasicTrain> draggedTrainAndItsConvoy = null;
                otherTrain.GetAllTrains(out draggedTrainAndItsConvoy);

                // Copies the controller's list so the removals below leave TrainsOnTrack
                // untouched.
                List<BasicTrain> trainsThatAreNotGroupedTogether = new List<BasicTrain>(otherTrain.GridObject.BuilderMode.TrainController.TrainsOnTrack);
                trainsThatAreNotGroupedTogether.RemoveIfExists(m_Train);

                for (int x = 0; x < draggedTrainAndItsConvoy.Count; x++)
				{
					trainsThatAreNotGroupedTogether.RemoveIfExists(draggedTrainAndItsConvoy[x]);
				}

                if (otherTrainTrackPaths != null)
                {
                    for (int j = 0; j < otherTrainTrackPaths.Count; j++)
                    {
                        if (otherTrainTrackPaths[j] != null)
                        {
                            bool trackAvailable = false;

                            for (int k = 0; k < trainsThatAreNotGroupedTogether.Count; k++)
                            {
                                // A track path in use by an unrelated train is left out of the
                                // free length.
                                if (trainsThatAreNotGroupedTogether[k].CurrentTrackPath == otherTrainTrackPaths[j])
                                {
                                    trackAvailable = true;
                                    break;
                                }
                            }

                            if (!trackAvailable)
                            {
                                tracksNotOccupiedLength += otherTrainTrackPaths[j].Length;
                            }
                        }
                    }

                    // Clears the list returned by GetAllTracksUnderConvoy; if that list is shared
                    // by the other train, this empties it too.
                    otherTrainTrackPaths.Clear();
                }

                otherTrainTrackPaths = null;
                // Needs room for the other convoy plus 1.4 times this train, e.g. 10 + 1.4*5 = 17
                // units of free track; any less and this train is destroyed.
                if((offset + 1.4f * m_Train.Length) >= tracksNotOccupiedLength)
                {
                    m_Train.GridObject.DestroyGridObject();
                    break;
                }

                sOtherTrainPositionAndDirection otherTrainPositionAndDirection = GetOtherTrainPositionAndDirection(otherTrain);

                if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
                {
                    otherTrain.DetachRearTrain();
                    // Moves the other convoy forward by the gap between the two couplers so this
                    // train can fit behind it before attaching.
                    otherTrain.GetFrontTrain().ForceMoveByWithNoSpeedFactor(Vector3.Distance(m_Train.FrontTrainCoupler.transform.position, otherTrain.RearTrainCoupler.transform.position));
					otherTrain.AttachTrain(m_Train);	
                }
                else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK)
                {
                    
                    // Other train is behind us: it leaves its front neighbour and couples to our
                    // rear.
                    otherTrain.DetachFromFrontTrain();
                    m_Train.AttachTrain(otherTrain);
                }
            }
        }
        else
        {
            // CrashTrain runs once here, whatever the number of collided trains.
            m_Train.CrashTrain();
        }

		// Garbage collect.
        m_DraggedPhysicsInfo.CollidedTrains.Clear();
    }

    /// <summary>
    /// Handles if we are in a 'Handle dragged situation'.
    /// </summary>
    /// <returns></returns>
    protected bool IsInDraggingSituation(BasicTrain otherTrain)
    {
        // We are dragged or they're dragged. We don't update the logic but only update the data to current value.
        if (m_AssociatedPhysicsComponent.GridObject.IsDragged || otherTrain.PhysicComponent.GridObject.IsDragged)
        {
            // Only the dragged side records the hit; when just the other train is dragged, true is
            // returned with nothing stored.
            if (m_AssociatedGridObject.IsDragged)
            {
                // Caching the offending trains rotation.
                m_Train.transform.rotation = otherTrain.transform.rotation;
                m_DraggedPhysicsInfo.CollidedTrains.AddIfNewAndValid<BasicTrain>(otherTrain);
            }

            return true;
        }

        return false;
    }

    protected struct sDraggedPhysicsInfo
    {
        public List<BasicTrain> CollidedTrains;
    }
}
