/*
 * Runs an endless geyser cycle once Play is called. The eruption particles stay stopped for a
 * random 20 to 30 seconds, play for 4 seconds, and then the wait restarts. A single pause-aware
 * timer drives both phases by swapping its callback. Play also starts the ambient particle list.
 */
using UnityEngine;
using System.Collections.Generic;

public class GiantGeyserFallsComponent : FXHandlerComponent 
{
	protected const float MIN_DELAY = 20f;
	protected const float MAX_DELAY = 30f;
	protected const float ERUPTION_DURATION = 4f;

	[SerializeField]
	protected ParticleSystem m_EruptionParticles;

	[SerializeField]
	protected List<ParticleSystem> m_ParticlesToPlayOnAwake = new List<ParticleSystem>();

	protected Timer m_Timer = new Timer(0.0f);

	protected void Awake()
	{
		// Set in Awake, which runs before the base Start that calls Play and starts the timer.
		m_Timer.IsHandlingPauseManager = true;
	}

	protected void Update () 
	{
		m_Timer.Update();
	}

	#region FXHandlerComponent methods

	public override void Play()
	{
		base.Play();


		RestartDelayTimer();
		for (int i = 0; i < m_ParticlesToPlayOnAwake.Count; i++)
		{
			m_ParticlesToPlayOnAwake[i].Play();
		}
	}

	#endregion

	protected void RestartDelayTimer()
	{		
		m_EruptionParticles.Stop();
		m_Timer.m_OnDone = PlayEruption;
		m_Timer.Start(UnityEngine.Random.Range(MIN_DELAY, MAX_DELAY));
	}

	protected void PlayEruption()
	{
		m_EruptionParticles.Play();		
		m_Timer.m_OnDone = RestartDelayTimer;
		m_Timer.Start(ERUPTION_DURATION);
	}
}
