/*
 * Relays trains crossing a skyscraper piece's triggers to the train. Start and end triggers send
 * named notifications to the train's event handler, and speed triggers hand the event to the train
 * as a SpeedTrackEvent. All three trigger lists get their callbacks in Awake and are enabled or
 * disabled along with the piece's track events.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyscraperComponent : GridObjectComponent
{
    [Header("Events")]
    [SerializeField]
    protected List<TrackEvent> m_StartTrigger;
    [SerializeField]
    protected List<TrackEvent> m_EndTrigger;

    [SerializeField]
    protected List<TrackEvent> m_SpeedTrigger;

    protected override void Awake()
    {
        base.Awake();
        Initialize();
    }

    /// <summary>
    /// Each list is read without a null check, so it must be assigned; an empty list simply means
    /// no trigger of that kind.
    /// </summary>
    protected void Initialize()
    {
        for (int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Initialize(OnStartTriggered);
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Initialize(OnEndTriggered);
        }

        for (int i = 0; i < m_SpeedTrigger.Count; ++i)
        {
            m_SpeedTrigger[i].Initialize(OnSpeedEventTriggered);
        }
    }

    protected void OnStartTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("SkyscraperTrigger"));
    }

    protected void OnEndTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("SkyscraperEndTrigger"));
    }

    protected void OnSpeedEventTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        // The cast with as yields null when the trigger is not a SpeedTrackEvent, and that null is
        // passed on to the train.
        train.OnSpeedEventTriggered(trackEvent as SpeedTrackEvent);
    }

    #region Track Event Methods

    protected override void EnableTrackEvents()
    {
        base.EnableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Enable();
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Enable();
        }

        for (int i = 0; i < m_SpeedTrigger.Count; ++i)
        {
            m_SpeedTrigger[i].Enable();
        }
    }

    protected override void DisableTrackEvents()
    {
        base.DisableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Disable();
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Disable();
        }

        for (int i = 0; i < m_SpeedTrigger.Count; ++i)
        {
            m_SpeedTrigger[i].Disable();
        }
    }

    #endregion
}
