/*
 * Plays a particle system and waits half the particles' start lifetime. Over m_ImplosionTime it
 * then pulls each live particle toward this object while shrinking the system to zero scale.
 * Finally it clears the system and raises m_OnImplosionDone.
 */
using UnityEngine;
using System.Collections;
using System;

public class ImplosionParticleFX : MonoBehaviour
{
	public Action m_OnImplosionDone;

	[SerializeField] protected ParticleSystem m_ParticleSystem;
	[SerializeField] protected float m_ImplosionTime = 1.0f;

	protected void OnDestroy()
	{
		m_OnImplosionDone = null;
	}

	[ContextMenu("StartParticleFX")]
	public void Play()
	{
		this.StartCoroutine(Implode());
	}

	protected IEnumerator Implode()
	{
		if (!m_ParticleSystem.isPlaying) m_ParticleSystem.Play();

		// Reads only the constant start lifetime, so a 2 s lifetime waits 1 s before the pull
		// begins.
		yield return new WaitForSeconds(m_ParticleSystem.main.startLifetime.constant / 2.0f);

		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_ParticleSystem.particleCount];
		int count = m_ParticleSystem.GetParticles(particles);

		float implositionTime = m_ImplosionTime;
		Vector3 systemBaseScale = m_ParticleSystem.transform.localScale;
		for (float t = 0.0f; t <= implositionTime; t += Time.deltaTime)
		{
			// Each frame lerps from the particle's already moved position with a growing ratio, so
			// the effect compounds and particles close in faster than a straight linear move.
			float ratio = Mathf.Clamp01(t / implositionTime);
			for (int c = 0; c < count; c++)
			{
				particles[c].position = Vector3.Lerp(particles[c].position, transform.position, ratio);
				m_ParticleSystem.transform.localScale = Vector3.Lerp(systemBaseScale, Vector3.zero, ratio);
			}

			m_ParticleSystem.SetParticles(particles, count);

			yield return null;
		}

		m_ParticleSystem.Clear();
		
		if (m_OnImplosionDone != null) m_OnImplosionDone();
	}
}
