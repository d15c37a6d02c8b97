/*
 * Pools copies of one particle-system prefab loaded from Resources, each placed at the local
 * origin of a parent transform. Initialize creates three copies and must run before GetNext.
 * GetNext returns the system at a rotating index if it has finished, otherwise any finished one,
 * otherwise a new one added to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VFXPool
{
    #region Variables
    protected const int INITIAL_POOL_SIZE = 3;

    protected string m_ResourcePath;
    protected Transform m_ParentTransform;
    protected bool m_HasInit = false;

    protected List<ParticleSystem> m_ParticleSystemPool = new List<ParticleSystem>();
    protected int m_NextAvailableIndex = -1;
    #endregion

    #region Interface
    public void Initialize(string resourcePath, Transform parentTransform)
    {
        // Later calls are ignored, so the first call fixes the path and the parent.
        if (m_HasInit)
        {
            return;
        }

        m_HasInit = true;
        m_ResourcePath = resourcePath;
        m_ParentTransform = parentTransform;

        for (int i = 0; i < INITIAL_POOL_SIZE; i++)
        {
            m_ParticleSystemPool.Add(CreateNewParticle());
            m_NextAvailableIndex = 0;
        }
    }

    public ParticleSystem GetNext()
    {
        ParticleSystem nextParticleSystem = null;

        if (IsParticleSystemAvailable(m_ParticleSystemPool[m_NextAvailableIndex]))
        {
            nextParticleSystem = m_ParticleSystemPool[m_NextAvailableIndex];
            m_NextAvailableIndex = m_NextAvailableIndex + 1 < m_ParticleSystemPool.Count ? m_NextAvailableIndex + 1 : 0;
        }
        else
        {
            // If next planned index is not available, look for another
            for (int i = 0; i < m_ParticleSystemPool.Count; i++)
            {
                // The scan never breaks, so the last free entry wins. With three systems where
                // index 1 is busy and 0 and 2 are free, index 2 is returned and the next index
                // becomes 0.
                if (IsParticleSystemAvailable(m_ParticleSystemPool[i]))
                {
                    nextParticleSystem = m_ParticleSystemPool[i];
                    m_NextAvailableIndex = i + 1 < m_ParticleSystemPool.Count ? i + 1 : 0;
                }
            }

            // If none works, make a new one
            if (nextParticleSystem == null)
            {
                nextParticleSystem = CreateNewParticle();
                m_ParticleSystemPool.Add(nextParticleSystem);
                m_NextAvailableIndex = 0;
            }
        }

        return nextParticleSystem;
    }
    #endregion

    #region Private
    protected virtual bool IsParticleSystemAvailable(ParticleSystem particleSystem)
    {
        // A destroyed system compares equal to null and is never reused; IsAlive(true) also counts
        // child systems.
        return particleSystem != null && !particleSystem.IsAlive(true);
    }

    protected virtual ParticleSystem CreateNewParticle()
    {
        ParticleSystem newParticleSystem = Object.Instantiate(Resources.Load<ParticleSystem>(m_ResourcePath));
        newParticleSystem.transform.SetParent(m_ParentTransform);
        newParticleSystem.transform.localPosition = Vector3.zero;
        return newParticleSystem;
    }
    #endregion
}
