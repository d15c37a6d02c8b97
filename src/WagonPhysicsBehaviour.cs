/*
 * Wagon collision handling that overrides the train handlers. A wagon whose train has engines
 * defers to the base train logic. Otherwise the outcome depends on where the other train is and
 * which way it faces. An other train in the TURN state raises a face-off. One in front and facing
 * this one makes the wagon turn around and attach. One behind that is not in this convoy raises an
 * attach event.
 */
using System.Collections.Generic;
using UnityEngine;

public class WagonPhysicsBehaviour : TrainPhysicsBehaviour
{
    public WagonPhysicsBehaviour() : base()
    {

    }

    /// <summary>
    /// Reacts to other trains hitting this train.
    /// </summary>
    protected override bool HandleHitByTrain(Collider collider)
    {
        // Only a train without engines goes through the wagon-specific rules below.
        if (m_Train != null && m_Train.HasEngines)
            return base.HandleHitByTrain(collider);

        // Lock our convoys and trains.
        lock (m_PhysicsLockObject)
        {
            // Returning false lets OnTriggeredIn try the wagon and toy handlers next.
            if (collider.gameObject.layer != 13)
                return false;

            if (m_Train != null)
            {
                // Only detach when we need to.
                if (m_Train.CurrentState != BasicTrain.eTrainState.TURN)
                {
                    BasicTrain otherTrain = GetBasicTrainFromCollider(collider);

                    // Discard on conditions.
                    if (otherTrain == null)
                        return false;

                    // Handle dragged situations.
                    if (IsInDraggingSituation(otherTrain))
                        return true;

					if (otherTrain.CurrentState == BasicTrain.eTrainState.TURN && !IsOtherTrainInCurrentConvoy(otherTrain))
                    {
                        m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent", otherTrain));
                        return true;
                    }
                   
                    // Determine where the other train is and which way it is facing.
                    sOtherTrainPositionAndDirection otherTrainPositionAndDirection = GetOtherTrainPositionAndDirection(otherTrain);

                    // A SIDE result causes no event but still returns true.
                    if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
                    {
                        if (otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS)
                        {
                            // Example: the other train is straight ahead with its forward
                            // reversed. The position dot product is 1, which is at least 0.8, so
                            // it is FRONT. The forward dot product is -1, below 0.2, so it is
                            // FACING_TOWARDS.
                            TurnAroundAndAttachToFrontOfTrain(otherTrain);
                        }
                    }
                    else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK &&
                             !IsOtherTrainInCurrentConvoy(otherTrain))
                    {

						// The direction is not checked because GetOtherTrainPositionAndDirection
						// always reports FACING_TOWARDS for BACK.
						m_Train.TrainEventHandler.HandleEvent(new sNotification("AttachTrainEvent", otherTrain));
                    }
                }
            }

            // A true result consumes the trigger even when nothing was raised, so the wagon and
            // toy handlers are skipped.
            return true;
        }
    }

	protected override bool HandleHitByWagon(Collider collider)
	{
		// Lock our convoys and trains.
        lock (m_PhysicsLockObject)
        {
            if (collider.gameObject.layer != 19)
                return false;

            if (m_Train != null)
            {
                // Only detach when we need to.
                if (m_Train.CurrentState != BasicTrain.eTrainState.TURN)
                {
                    BasicTrain otherTrain = GetBasicTrainFromCollider(collider);

                    // Discard on conditions.
                    if (otherTrain == null)
                        return false;

                    // Handle dragged situations.
                    if (IsInDraggingSituation(otherTrain))
                        return true;

					
					List<BasicTrain> totalConvoy = null;
               		m_Train.GetAllTrains(out totalConvoy);
                    
					if (otherTrain.CurrentState == BasicTrain.eTrainState.TURN && !IsOtherTrainInCurrentConvoy(otherTrain))
					{
						m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent", otherTrain));
						return true;
					}

                    // Determine where the other train is and which way it is facing.
                    sOtherTrainPositionAndDirection otherTrainPositionAndDirection = GetOtherTrainPositionAndDirection(otherTrain);

                    if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.FRONT)
                    {
                        if (otherTrainPositionAndDirection.OtherTrainDirection == eOtherTrainDirection.FACING_TOWARDS)
                        {
							// The choice below depends on whether the train returned by
							// GetFrontTrain has engines, not on otherTrain itself.
							BasicTrain otherFrontTrain = otherTrain.GetFrontTrain();

							if(m_Train.HasEngines )
							{						
								if(otherFrontTrain.HasEngines)
								{
									// use Face off to trigger turn action where they'll bounce off each other
									m_Train.TrainEventHandler.HandleEvent(new sNotification("FaceOffEvent"));
								}
							}
							else
							{
								// When neither train has engines, nothing happens and true is
								// still returned.
								if(otherFrontTrain.HasEngines)
								{
									TurnAroundAndAttachToFrontOfTrain(otherTrain);
								}
							}
                        }
                    }
                    else if (otherTrainPositionAndDirection.OtherTrainPosition == eOtherTrainPosition.BACK &&
                             !IsOtherTrainInCurrentConvoy(otherTrain))
                    {
						m_Train.TrainEventHandler.HandleEvent(new sNotification("AttachTrainEvent", otherTrain));
                    }
                }
            }

            return true;
		}
	}

    /// <summary>
    /// Turns this train around and attaches it to the other train.
    /// </summary>
    protected void TurnAroundAndAttachToFrontOfTrain(BasicTrain otherTrain)
    {
        // Turns the train around before raising the attach event with otherTrain.
        m_Train.Instant180();
        m_Train.TrainEventHandler.HandleEvent(new sNotification("AttachTrainEvent", otherTrain));
    }
}
