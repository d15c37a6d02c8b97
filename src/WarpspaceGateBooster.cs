/*
 * A speed booster built from gates, used instead of the base class's single track event. Every
 * start event is hooked to OnStartEventTriggered and every end event to the boost handler, and all
 * of them are cleared on removal. A start sends "WarpspaceGateBoosterStart" and points the
 * directed visual at the train. An end sends "WarpspaceGateBoosterEnd" with the boost power and
 * effect type. Each trigger plays the particle system at the same list index as the track event
 * that fired.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class WarpspaceGateBooster : SpeedBooster
{
    #region Members

    #region Editor  

    [SerializeField] protected List<TrackEvent> m_StartEvents = new List<TrackEvent>();

    [SerializeField] protected List<TrackEvent> m_EndEvents = new List<TrackEvent>();

    [SerializeField] protected List<ParticleSystem> m_StartGateParticles = new List<ParticleSystem>();

    [SerializeField] protected List<ParticleSystem> m_EndGateParticles = new List<ParticleSystem>();

    #endregion Editor

    #endregion Members

    #region Overridden methods

    protected override void ActivateBooster()
    {
        for (int i = 0; i < m_StartEvents.Count; i++)
        {
            // Unlike the base class, there is no null check here, so every list entry must be
            // assigned.
            m_StartEvents[i].Initialize(OnStartEventTriggered, null);
        }

        for (int i = 0; i < m_EndEvents.Count; i++)
        {
            m_EndEvents[i].Initialize(OnTrackEventTriggered, null);
        }
    }

    protected override void DeactivateBooster()
    {
        for (int i = 0; i < m_StartEvents.Count; i++)
        {
            m_StartEvents[i].ClearCallBacks();
        }

        for (int i = 0; i < m_EndEvents.Count; i++)
        {
            m_EndEvents[i].ClearCallBacks();
        }
    }

    #endregion Overridden methods

    #region Private methods

    protected void OnStartEventTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("WarpspaceGateBoosterStart", null));

        if (m_VisualContainer != null)
        {
            m_VisualContainer.DirectedVisualElement.UpdateDirection(train.transform);
        }

        // The particle list must line up index for index with the event list. IndexOf returns -1
        // for an event that isn't listed, and the lookup then throws.
        int eventId = m_StartEvents.IndexOf(trackEvent);
        m_StartGateParticles[eventId].Play();
    }

    /// <summary>
    /// Callback for when a monster has passed through our track event
    /// </summary>
    /// <param name="train"></param>
    /// <param name="trackEvent"></param>
    protected override void OnTrackEventTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("WarpspaceGateBoosterEnd", m_BoostPower, (eTrainVFXType)m_TrainVFX));
        int eventId = m_EndEvents.IndexOf(trackEvent);
        m_EndGateParticles[eventId].Play();

    }
    #endregion Private methods
}
