/*
 * A speed booster that keeps the base boost and also starts the cape effect and its own
 * transformation particles when the passing train is an Engine.
 */
using UnityEngine;

public class PhoneBooster : SpeedBooster
{
    #region Editor

    [SerializeField] protected ParticleSystem m_TransformationParticles;

    #endregion

    protected override void OnTrackEventTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        base.OnTrackEventTriggered(train, trackEvent);

        if (train is Engine)
        {
            (train as Engine).OnTrainEventStartVFX(eTrainVFXType.BOOST_CAPE);
            m_TransformationParticles.Play();
        }
    }
}
