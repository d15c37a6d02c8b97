/*
 * Forms the base for per-object physics behaviours: Initialize binds a rigidbody and its
 * PhysicsComponent, looks up the GridObject on the same game object, and returns whatever
 * properties the subclass's Init produces. Trigger events pass two filters, skipping the
 * component's own game object and any excluded collider, then the physics-enabled gate and a
 * terrain check, before the subclass's OnTriggeredIn or OnTriggeredOut runs. Destroy unregisters
 * the component from the current builder mode's physics controller before clearing references, so
 * Initialize must run before any trigger, Destroy or registration call.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class PhysicsBehaviour : IPhysicsBehaviour
{
    #region Protected/Private Const
    private const int TERRAIN_LAYER = 16;
    #endregion

    #region Protected/Private variables
    protected Rigidbody m_RigidBody;
    protected List<Collider> m_ExclusionList = new List<Collider>();
    protected PhysicsComponent m_AssociatedPhysicsComponent;
    protected GridObject m_AssociatedGridObject;
    #endregion

    #region Public methodes
    public PhysicsProperties Initialize (Rigidbody rigidBody, PhysicsComponent physicsComponent)
    {
        m_RigidBody = rigidBody;
        m_AssociatedPhysicsComponent = physicsComponent;
        // The GridObject is read from the game object of the component's own Rigidbody, not from
        // the rigidBody argument.
        m_AssociatedGridObject = m_AssociatedPhysicsComponent.Rigidbody.gameObject.GetComponent<GridObject>();
        return Init();
    }

    public void OnTriggerEnter (Collider collider)
    {
        if(collider.gameObject != m_AssociatedPhysicsComponent.gameObject && !m_ExclusionList.Contains(collider))
        {
            HandleTriggerEnter(collider);
        }
    }

    public void OnTriggerExit (Collider collider)
    {
        // Exit uses the same two filters as enter, so an ignored collider produces neither
        // callback.
        if(collider.gameObject != m_AssociatedPhysicsComponent.gameObject && !m_ExclusionList.Contains(collider))
        {
            HandleTriggerExit(collider);
        }
    }

    public void TriggerSpecial(string key)
    {
        OnSpecialBehaviourTriggered(key);
    }

    public void Reset()
    {
        OnReset();
    }

    public void Destroy()
    {
        if (ToolProvider.GetCurrentBuilderMode() != null)
        {
            ToolProvider.GetCurrentBuilderMode().PhysicsController.UnhandlePhysicsComponentMovement(m_AssociatedPhysicsComponent);
        }

        // References are cleared only after unregistering, because the unregister call needs the
        // component.
        m_AssociatedPhysicsComponent = null;
        m_RigidBody = null;
        OnDestroy();
    }

    public void AddToExclusionList(Collider collider)
    {
        // The Contains check keeps each collider in the list at most once.
        if(!m_ExclusionList.Contains(collider))
        {
            m_ExclusionList.Add(collider);
        }
    }

    public void ClearExclusionList()
    {
        m_ExclusionList.Clear();
    }
    #endregion

    #region Protected methodes
    protected abstract PhysicsProperties Init ();

    protected abstract void OnTriggeredIn (Collider collider);
    protected abstract void OnTriggeredOut (Collider collider);

    protected abstract void OnSpecialBehaviourTriggered (string key);

    protected abstract void OnReset ();

    protected abstract void OnDestroy ();

    protected void HandleTriggerEnter(Collider collider)
    {
        if (!PhysicsController.PhysicsEnabled)
        {
            return;
        }

        // Terrain contact returns early in every view, so subclasses never receive terrain
        // colliders on enter.
        if(collider.gameObject.layer == TERRAIN_LAYER)
        {
            if (FlowManager.Instance != null && FlowManager.Instance.CurrentView is BuilderView)
            {
                //If in builder mode, an object that touches the ground is destroyed.
                m_AssociatedGridObject.DestroyGridObject();
            }

            return;
        }

        OnTriggeredIn(collider);
    }

    protected void HandleTriggerExit(Collider collider)
    {
        // Exit has no terrain check, so terrain exits still reach OnTriggeredOut while physics is
        // enabled.
        if (!PhysicsController.PhysicsEnabled)
        {
            return;
        }

        OnTriggeredOut(collider);
    }

    protected void RegisterToPhysicsController()
    {
        // Registration is silently skipped when there is no builder mode or it has no physics
        // controller.
        if(ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().PhysicsController != null)
        {
            ToolProvider.GetCurrentBuilderMode().PhysicsController.HandlePhysicsComponentsMovement(m_AssociatedPhysicsComponent);
        }
    }
    #endregion
}
