/*
 * Moves a vehicle through a queued chain of track paths for a loop payoff. StartPayoff places it
 * on the first path and starts movement and particles. Update then advances it by m_Velocity each
 * unpaused frame, and GetNextTrackPath consumes queued path ids, stopping the payoff once they run
 * out.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopPayoffProb : VehicleBase
{
	[SerializeField]
	protected float m_Velocity;

	[SerializeField]
	protected ParticleSystem m_PayoffParticles;

	private bool m_Move;

	protected virtual void Update()
	{
		if (PauseManager.IsInstanceNull || !PauseManager.Instance.IsPaused)
		{
			if (m_Move)
			{
				MoveBy(m_Velocity * Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// pathId needs at least two entries. The vehicle starts at the anchor of the first path that
	/// lies farther from the second path's position. For example, if anchor 0 is 3 units away and
	/// anchor 1 is 7 units away, it starts at anchor 1.
	/// </summary>
	public virtual void StartPayoff(List<string> pathId)
	{
		VOController.PlayCheerVo(false);
		TrackPath firstPath = TrackController.Instance.GetTrackPath(pathId[0]);
		TrackPath path = TrackController.Instance.GetTrackPath(pathId[1]);
		DestinationPathIds = pathId;
		Vector3 position = path.transform.position;
		float distanceToFirstAnchor = Vector3.Distance(firstPath.Anchors[0].transform.position, position);
		float distanceToSecondAnchor = Vector3.Distance(firstPath.Anchors[1].transform.position, position);
		Vector3 startPosition = firstPath.Anchors[1].transform.position;
		if (distanceToFirstAnchor >= distanceToSecondAnchor)
		{
			startPosition = firstPath.Anchors[0].transform.position;
		}
		InitPosition(firstPath, startPosition);
		m_Move = true;
		m_PayoffParticles.Play();
	}

	/// <summary>
	/// Passing true also clears particles already emitted, instead of letting them fade out.
	/// </summary>
	public void Stop(bool immediatly = false)
	{
		m_Move = false;
		m_PayoffParticles.Stop();
		if (immediatly)
		{
			m_PayoffParticles.Clear();
		}
	}

	/// <summary>
	/// Returns null once the queue is empty, after stopping movement and particles.
	/// </summary>
	protected override TrackPath GetNextTrackPath()
	{
		TrackPath trackPath = null;
		if (m_DestinationPathIds.Count > 0)
		{
			trackPath = TrackController.Instance.GetTrackPath(m_DestinationPathIds[0]);
			m_DestinationPathIds.Remove(m_DestinationPathIds[0]);
		}
		else
		{
			Stop();
		}
		return trackPath;
	}
}
