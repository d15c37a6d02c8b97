/*
 * Gives toys kinematic physics that stay still until something pushes them. The constructor fixes
 * one property set that Init hands back to the base class. On a trigger enter, a train or a
 * non-kinematic toy turns kinematics off and registers with the builder's physics controller,
 * while dragged objects on either side are ignored. Reset makes the toy kinematic again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToyPhysicsBehaviour : PhysicsBehaviour
{
    #region Constants
    private const int TRAIN_LAYER = 13;
    private const int OBJECT_COLLISION_LAYER = 15;
    #endregion

    #region Variables
    protected PhysicsProperties m_ToyPhysicsProperties;
    #endregion

    #region Public Methodes
    public ToyPhysicsBehaviour()
    {
        float mass = 1;
        float drag = 5;
        float angularDrag = 1;
        bool useGravity = true;
        // Starting kinematic keeps the toy still until a hit calls DisableKinematics.
        bool isKinematic = true;
        CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;
        // PhysicsProperties receives only the X and Z rotation locks as separate flags.
        List<RigidbodyConstraints> constraints = new List<RigidbodyConstraints>
        {
            RigidbodyConstraints.FreezeRotationX,
            RigidbodyConstraints.FreezeRotationZ
        };
        m_ToyPhysicsProperties = new PhysicsProperties(mass, drag, angularDrag, useGravity, isKinematic, collisionDetectionMode, constraints);
    }

    #endregion

    #region Protected Methodes
    protected override PhysicsProperties Init ()
    {
        return m_ToyPhysicsProperties;
    }

    protected override void OnTriggeredIn(Collider collider)
    {
        // Returns before any lookup when there is no FlowManager or no current view.
        if (FlowManager.IsInstanceNull || FlowManager.Instance.CurrentView == null)
        {
            return;
        }
        // The search covers the collider's object and its children, so a plain collider with no
        // PhysicsComponent yields null.
        PhysicsComponent otherObjectPhysicsComponent = collider.gameObject.GetComponentInChildren<PhysicsComponent>();

        // A collider without a PhysicsComponent stops here, so both handlers below always get a
        // non-null component.
        if (m_AssociatedGridObject.IsDragged || otherObjectPhysicsComponent == null || otherObjectPhysicsComponent.GridObject.IsDragged)
        {
            return;
        }

        // The train case is tried first; the toy case runs only when the train case returns false,
        // for example on a non-train layer.
        if(HandleHitByTrain(collider, otherObjectPhysicsComponent))
        {
            return;
        }

        if(HandleHitByToy(collider, otherObjectPhysicsComponent))
        {
            return;
        }
    }

    protected override void OnTriggeredOut (Collider collider)
    {
        PhysicsComponent otherObjectPhysicsComponent = collider.gameObject.GetComponentInChildren<PhysicsComponent>();

        if(HandleExitToy(collider, otherObjectPhysicsComponent))
        {
            return;
        }
    }

    protected override void OnSpecialBehaviourTriggered (string key)
    {

    }

    protected override void OnReset()
    {
        SetToStatic();
    }

    protected override void OnDestroy()
    {
        m_ToyPhysicsProperties = null;
    }

    #endregion

    #region Private Methodes
    private bool HandleHitByTrain(Collider collider, PhysicsComponent otherObjectPhysicsComponent)
    {
        if (collider.gameObject.layer == TRAIN_LAYER)
        {
            // A locomotive carries BasicTrain directly; otherwise the train is read from the other
            // object's GridObjectVehicle.
            BasicTrain train = null;
            train = collider.gameObject.GetComponent<BasicTrain>();

            //If hit object is wagon
            if (train == null)
            {
                train = ((GridObjectVehicle) otherObjectPhysicsComponent.GridObject).Train;
            }

            // With no train found, or in blueprint mode, the hit returns false and falls through
            // to the toy check.
            if (train == null || ToolProvider.GetCurrentBuilderMode().IsBlueprint)
            {
                return false;
            }

            // Returning true while the train is dragged consumes the hit, so the toy stays
            // kinematic and the toy check is skipped.
            if (train.GridObject.IsDragged)
            {
                return true;
            }

            SetToMoving(m_AssociatedPhysicsComponent);

            return true;
        }
        return false;
    }

    private bool HandleHitByToy(Collider collider, PhysicsComponent otherObjectPhysicsComponent)
    {
        // Only a non-kinematic toy on the object collision layer can push this one; a kinematic
        // toy touching it causes nothing.
        if (otherObjectPhysicsComponent != null
            && otherObjectPhysicsComponent.m_CurrentPhysicsProperties != null
            && collider.gameObject.layer == OBJECT_COLLISION_LAYER
            && !otherObjectPhysicsComponent.m_CurrentPhysicsProperties.m_IsKinematic)
        {
            if (otherObjectPhysicsComponent.GridObject.IsDragged)
            {
                return true;
            }

            SetToMoving(m_AssociatedPhysicsComponent);
            SetToMoving(otherObjectPhysicsComponent);
            return true;
        }
        return false;
    }

    private bool HandleExitToy(Collider collider, PhysicsComponent otherObjectPhysicsComponent)
    {
        if (otherObjectPhysicsComponent != null 
            && otherObjectPhysicsComponent.m_CurrentPhysicsProperties != null
            && collider.gameObject.layer == OBJECT_COLLISION_LAYER)
        {
            return true;
        }
        return false;
    }

    private bool HandleExitTrain(Collider collider)
    {
        if (collider.gameObject.layer == TRAIN_LAYER)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Kinematics are turned off on this behaviour's own component, which is then handed to the
    /// builder's physics controller for movement handling.
    /// </summary>
    private void SetToMoving(PhysicsComponent physicsComponent)
    {
        m_AssociatedPhysicsComponent.DisableKinematics();
        RegisterToPhysicsController();
    }

    /// <summary>
    /// Called from Reset; re-enabling kinematics returns the toy to rest.
    /// </summary>
    private void SetToStatic()
    {
        m_AssociatedPhysicsComponent.EnableKinematics();
    }
    #endregion
}
