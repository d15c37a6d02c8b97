/*
 * Base trigger for track pieces. Owners register enter and exit callbacks through Initialize, and
 * each trigger contact on layer 17 that passes the direction test is resolved to its BasicTrain,
 * passed to the callback, then broadcast to observers under TRIGGER_ENTER_KEY or TRIGGER_EXIT_KEY.
 * Observers hear an event only when the matching callback is set, so an exit with no exit callback
 * notifies no one.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TrackEvent : SubjectObserver
{
    public const string TRIGGER_ENTER_KEY = "TriggerEnter";
    public const string TRIGGER_EXIT_KEY = "TriggerExit";

    /// <summary>
    /// Default minimum dot product between the train's forward and an allowed direction.
    /// </summary>
    private const float DEVIATION = 0.2f;

    /// <summary>
    /// Allowed travel directions, given by their forward axes; null or empty lets any direction
    /// pass.
    /// </summary>
    [SerializeField] protected List<Transform> m_Directions;
    protected Action<BasicTrain, TrackEvent> m_OnTriggerEnter;
    protected Action<BasicTrain, TrackEvent> m_OnTriggerExit;

    private int m_Layer;
    private float m_Deviation = DEVIATION;

    public float Deviation
    {
        set { m_Deviation = value; }
    }

    protected override void Start()
    {
        base.Start();
        // The layer is set only here; before Start runs, m_Layer is 0, so IsCollisionValid
        // compares against layer 0.
        m_Layer = 17;
    }

    protected override void OnDestroy() 
    {
        m_OnTriggerEnter = null;
        m_OnTriggerExit = null;
        base.OnDestroy();
    }

    /// <summary>
    /// Replaces both callbacks; leaving out the exit callback also turns off exit notifications to
    /// observers.
    /// </summary>
    public virtual void Initialize(Action<BasicTrain, TrackEvent> triggerEnter, Action<BasicTrain, TrackEvent> triggerExit = null)
    {
        m_OnTriggerEnter = triggerEnter;
        m_OnTriggerExit = triggerExit;
    }

    public virtual void ClearCallBacks() 
    {
        m_OnTriggerEnter = null;
        m_OnTriggerExit = null;
    }

    public virtual void Enable()
    {
        gameObject.SetActive(true);
    }

    public virtual void Disable()
    {
        gameObject.SetActive(false);
    }


    protected virtual void OnTriggerEnter(Collider other)
    {
        // The callback runs before observers are notified, so observers see the state after the
        // owner's handling.
        if (IsCollisionValid(other.gameObject) && IsDirectionValid(other.gameObject) && m_OnTriggerEnter != null)
        {
            BasicTrain train = ToolProvider.GetCurrentBuilderMode().TrainController.GetTrain(other.gameObject);
            if (train != null)
            {
                m_OnTriggerEnter(train, this);
                OnTrackEventEnter(train);
            }
        }
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        if (IsCollisionValid(other.gameObject) && IsDirectionValid(other.gameObject) && m_OnTriggerExit != null)
        {
            BasicTrain train = ToolProvider.GetCurrentBuilderMode().TrainController.GetTrain(other.gameObject);
            if (train != null)
            {
                m_OnTriggerExit(train, this);
                OnTrackEventExit(train);
            }
        }
    }

    protected virtual bool IsCollisionValid(GameObject other)
    {
        // Rejects contacts with its own object even when it shares the layer.
        return other.layer == m_Layer && other != gameObject;
    }

    protected virtual bool IsDirectionValid(GameObject other)
    {
        if (m_Directions == null || m_Directions.Count == 0)
        {
            return true;
        }

        // Apply direction checking.
        if (ToolProvider.GetCurrentBuilderMode() != null && other != null)
        {
            BasicTrain basicTrain = ToolProvider.GetCurrentBuilderMode().TrainController.GetTrain(other.gameObject);
            if (basicTrain == null) return false;
            
            for (int i = 0; i < m_Directions.Count; i++)
            {
                if (m_Directions[i] != null)
                {
                    Vector3 movingDirection = basicTrain.transform.forward;
                    float dot = Vector3.Dot(movingDirection, m_Directions[i].forward);
                    // Both forward vectors are unit length, so the dot is the cosine of the angle
                    // between them: at 60 degrees it is 0.5 > 0.2 and passes, at 90 degrees it is
                    // 0 and fails. One matching direction is enough.
                    if (dot > m_Deviation)
                    {
                        return true;
                    }
                }
            }
        }

        // Reached with no builder mode, a null object, only null directions, or no direction
        // matching.
        return false;
    }

    #region Update-Observer
    protected void OnTrackEventEnter(BasicTrain train)
    {
        this.NotifyObservers(new sNotification(TRIGGER_ENTER_KEY, train, this));
    }

    protected void OnTrackEventExit(BasicTrain train)
    {
        this.NotifyObservers(new sNotification(TRIGGER_EXIT_KEY, train, this));
    }
    #endregion
}
