/*
 * Plays the cauldron's particle systems once all objects are loaded, unless the current view is
 * StoreLorvoliaView or the object is a ghost; in those cases they are stopped and cleared. Leaving
 * ghost state starts them again.
 */
using UnityEngine;

public class WitchCauldronGridObject : ToyGridObject
{
    [SerializeField]
    protected System.Collections.Generic.List<ParticleSystem> m_ParticlesSystems = new System.Collections.Generic.List<ParticleSystem>();

    protected override void OnAllObjectsLoaded()
    {
        base.OnAllObjectsLoaded();

        bool isPlaying = true;

        if (FlowManager.Instance.CurrentView is StoreLorvoliaView)
        {
            isPlaying = false;
        }

        if (isPlaying && IsInGhostState)
        {
            isPlaying = false;
        }

        if (isPlaying)
        {
            Play();
        }
        else
        {
            Stop();
        }
    }

    public override void RemoveGhostState()
    {
        base.RemoveGhostState();
        // A null visuals list means the object is being torn down, so no particles start.
        if (m_LoadedVisuals == null)
        {
            return;
        }

        Play();
    }

    protected void Play() 
    {
        for (int i = 0; i < m_ParticlesSystems.Count; i++)
        {
            m_ParticlesSystems[i].Play();
        }
    }

    protected void Stop()
    {
        for (int i = 0; i < m_ParticlesSystems.Count; i++)
        {
            m_ParticlesSystems[i].Stop();
            // Clearing removes particles already emitted, so stopped systems show nothing.
            m_ParticlesSystems[i].Clear();
        }
    }
}
