/*
 * Connects three serialized lists of TrackEvent to handlers that pass named grind notifications to
 * a train's event handler. Awake binds the handlers on every trigger. The base class's placement
 * and drag hooks then turn all triggers on when the object is placed and off when it is removed or
 * picked up, so only a placed piece can fire them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GrindComponent : GridObjectComponent
{

    /// <summary>
    /// All three lists must be non-null, as Initialize and the enable and disable loops read Count
    /// directly.
    /// </summary>
    [Header("Events"),SerializeField]
    protected  List<TrackEvent>  m_StartTrigger = null;
    
    [SerializeField]
    protected  List<TrackEvent>  m_EndTrigger = null;

    [SerializeField]
    protected  List<TrackEvent>  m_GrindAnimEndTrigger = null;

    protected override void Awake()
    {
        base.Awake();

        // Handlers are bound after base.Awake has registered with the loader.
        Initialize();
    }

    protected void  Initialize()
    {
        for(int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Initialize(new Action<BasicTrain, TrackEvent>(OnStartTriggered));
        }

        for(int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Initialize(new Action<BasicTrain, TrackEvent>(OnEndTriggered));
        }

        for(int i = 0; i < m_GrindAnimEndTrigger.Count; ++i)
        {
            m_GrindAnimEndTrigger[i].Initialize(new Action<BasicTrain, TrackEvent>(OnGrindEndTriggered));
        }
    }

    protected void  OnStartTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        // A trigger reached while the piece is being dragged is ignored, so no grind starts from a
        // piece in hand.
        if(GridObject.IsDragged)
        {
            return;
        }

        // The grid object's ObjectID is the only argument; the two end triggers send empty
        // argument arrays.
        train.TrainEventHandler.HandleEvent(new sNotification("GrindTrigger", new object[]{GridObject.ObjectID}));
    }

    protected void  OnEndTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("GrindEndTrigger", new object[]{}));
    }

    protected void  OnGrindEndTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("GrindAnimEndTrigger", new object[]{}));
    }

    protected override void     EnableTrackEvents()
    {
        base.EnableTrackEvents();
        for(int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Enable();
        }

        for(int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Enable();
        }

        for(int i = 0; i < m_GrindAnimEndTrigger.Count; ++i)
        {
            m_GrindAnimEndTrigger[i].Enable();
        }
    }

    protected override void     DisableTrackEvents()
    {
        base.DisableTrackEvents();
        for(int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Disable();
        }

        for(int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Disable();
        }

        for(int i = 0; i < m_GrindAnimEndTrigger.Count; ++i)
        {
            m_GrindAnimEndTrigger[i].Disable();
        }
    }
}
