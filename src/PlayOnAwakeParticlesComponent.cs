/*
 * Plays or stops a serialized list of particle systems alongside the base FX handler's Play and
 * Stop. Stopping also clears each system, so already emitted particles vanish at once instead of
 * fading out.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayOnAwakeParticlesComponent: FXHandlerComponent
{
    [SerializeField]
    protected List<ParticleSystem> m_ParticlesSystems = new List<ParticleSystem>();

    public override void Play()
    {
        base.Play();

        for (int i = 0; i < m_ParticlesSystems.Count; i++)
        {
            m_ParticlesSystems[i].Play();
        }
    }
    
    public override void Stop()
    {
        base.Stop();

        for (int i = 0; i < m_ParticlesSystems.Count; i++)
        {
            m_ParticlesSystems[i].Stop();
            m_ParticlesSystems[i].Clear();
        }
    }
}
