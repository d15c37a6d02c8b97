/*
 * Tracks moving physics components and resets each one once its rigidbody has been found sleeping
 * on two checks in a row. HandlePhysicsComponentsMovement registers a component and starts the
 * polling coroutine if it is not running, and HandleMovingObjects then checks each entry once a
 * second. ObjectStoppedMoving resets a component and unregisters it through
 * UnhandlePhysicsComponentMovement. ForceResetPhysicsComponents stops polling, resets everything
 * still registered and nulls the dictionary, which the next registration recreates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TelraTia.Extensions;
using System.Collections;
using System.Linq;


// Runs a coroutine that resets physics based objects once their rigidbodies have stopped moving.
public class PhysicsController : SubjectObserver
{
    public static bool PhysicsEnabled = false;
    /// <summary>
    /// Seconds between polling passes. A pass also spends one frame per registered component.
    /// </summary>
    private const float ITTERATION_TIME = 1.0f;
    private Coroutine m_HandleMovingObjects;
    /// <summary>
    /// The value is true when the component was just registered or was last seen awake, and false
    /// after one sleeping check.
    /// </summary>
    [SerializeField, ReadOnly] protected Dictionary<PhysicsComponent, bool> m_RegisteredPhysicsComponents =  new Dictionary<PhysicsComponent, bool>();
    private WaitForSeconds m_WaitItteration = new WaitForSeconds(ITTERATION_TIME);
    private Object m_LockObject = new Object();

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clearing the handle first means ForceResetPhysicsComponents skips StopCoroutine, but it
        // still resets and unregisters every component.
        m_HandleMovingObjects = null;
        ForceResetPhysicsComponents();
        
        lock (m_LockObject)
        {
            if (m_RegisteredPhysicsComponents != null)
            {
                m_RegisteredPhysicsComponents.Clear();
                m_RegisteredPhysicsComponents = null;
            }
        }
    }

    /// <summary>
    /// Handle the movement of a physics component.
    /// </summary>
    public bool HandlePhysicsComponentsMovement(PhysicsComponent physicsComponent)
    {
        // Create as needed.
        if (m_HandleMovingObjects == null)
        {
            m_HandleMovingObjects = StartCoroutine(HandleMovingObjects());
		}
        
        if (m_RegisteredPhysicsComponents == null)
        {
            m_RegisteredPhysicsComponents = new Dictionary<PhysicsComponent, bool>();
        }

        lock (m_LockObject)
        {
            // If can add...
            if (!m_RegisteredPhysicsComponents.ContainsKey(physicsComponent))
            {
                // New entries start as true, so a component that is already asleep still needs two
                // passes before it is reset.
                m_RegisteredPhysicsComponents.Add(physicsComponent, true);
                                
                return true;
            }
            else
            {
                // Re-registering restarts the two-pass count and returns false.
                m_RegisteredPhysicsComponents[physicsComponent] = true;
                
                return false;
            }
        }
        
    }

    /// <summary>
    /// Resets the physics components.
    /// </summary>
    public void ForceResetPhysicsComponents()
    {
        // Stop iterating through.
        if (m_HandleMovingObjects != null)
        {
            StopCoroutine(m_HandleMovingObjects);
            m_HandleMovingObjects = null;
        }

        lock (m_LockObject)
        {
            if (m_RegisteredPhysicsComponents != null)
            {
                while (m_RegisteredPhysicsComponents.Count > 0)
                {
                    // Each call removes this key through UnhandlePhysicsComponentMovement, so the
                    // count drops by one per call. The nested lock on the same thread is allowed
                    // by C# lock re-entry.
                    ObjectStoppedMoving(m_RegisteredPhysicsComponents.First().Key);
                }

                m_RegisteredPhysicsComponents.Clear();
                m_RegisteredPhysicsComponents = null;
            }
        }
    }	

    /// <summary>
    /// Unhandles the physics component movement.
    /// </summary>
    public bool UnhandlePhysicsComponentMovement(PhysicsComponent physicsComponent)
    {
        lock (m_LockObject)
        {
            if (m_RegisteredPhysicsComponents != null)
            {
                if (m_RegisteredPhysicsComponents.ContainsKey(physicsComponent))
                {
                    m_RegisteredPhysicsComponents.Remove(physicsComponent);

                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Handles the moving objects.
    /// </summary>
    public IEnumerator HandleMovingObjects()
    {
        int counter = 0;

        while (true)
        {
            // The wait comes before the first pass, so nothing is checked until one second after
            // the coroutine starts.
            yield return m_WaitItteration;

            lock (m_LockObject)
            {
                // Iterates over a snapshot of the keys, so that removing an entry inside the loop
                // does not break enumeration.
                List<PhysicsComponent> physicsComponentKeys =  m_RegisteredPhysicsComponents.Keys.ToList();
                counter = 0;

                while (counter < physicsComponentKeys.Count)
                {
                    // A key may have been unregistered during one of the per-frame waits below, so
                    // membership is checked again.
                    if (physicsComponentKeys[counter] != null && m_RegisteredPhysicsComponents.ContainsKey(physicsComponentKeys[counter]))
                    {
                        if (physicsComponentKeys[counter].Rigidbody != null)
                        {
                            if (physicsComponentKeys[counter].Rigidbody.IsSleeping())
                            {
                                if (!m_RegisteredPhysicsComponents[physicsComponentKeys[counter]])
                                {
                                    ObjectStoppedMoving(physicsComponentKeys[counter]);
                                }
                                else
                                {
                                    
                                    m_RegisteredPhysicsComponents[physicsComponentKeys[counter]] = false;
                                }
                            }
                            else
                            {
                                m_RegisteredPhysicsComponents[physicsComponentKeys[counter]] = true;
                            }
                        }
                    }

                    // Spreads the work at one component per frame.
                    yield return null;
                    counter++;
                }
            }
        }
    }

    /// <summary>
    /// Reacts when an object stops moving.
    /// </summary>
    protected void ObjectStoppedMoving(PhysicsComponent physicsComponent)
    {
        physicsComponent.Reset();
        UnhandlePhysicsComponentMovement(physicsComponent);
    }
}
