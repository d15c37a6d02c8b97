/*
 * Adds snow zones to a spin rail. Extra start and end track events are initialized with their own
 * callbacks, and they are enabled or disabled together with the base rail's events. Entering a
 * zone sends the train a SnowTrigger notification and starts an IceRails looping sound owned by
 * the train. Leaving sends SnowEndTrigger and stops that loop using the same key and owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrozenSpinRailComponent : SpinRailComponent
{
	[SerializeField]
	protected List<TrackEvent> m_SnowStart;

	[SerializeField]
	protected List<TrackEvent> m_SnowEnd;

	#region SpinRailComponent methods

	protected override void Initialize()
	{
		base.Initialize();

		for (int i = 0; i < m_SnowStart.Count; i++)
		{
			m_SnowStart[i].Initialize(OnSnowStartTriggered, null);
		}
		for (int i = 0; i < m_SnowEnd.Count; i++)
		{
			m_SnowEnd[i].Initialize(OnSnowEndTriggered, null);
		}
	}

	#endregion

	#region Callback methods

	protected void OnSnowStartTriggered(BasicTrain train, TrackEvent trackEvent)
	{
		train.TrainEventHandler.HandleEvent(new sNotification("SnowTrigger"));
		// The serialized clips are used only when all three are set; otherwise the named fallback
		// sounds play.
		if (m_BeginClip != null && m_LoopClip != null && m_EndClip != null)
		{
			AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, m_BeginClip, m_LoopClip, m_EndClip, "IceRails", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
		}
		else
		{
			AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, "TRSB_Nav_IceGrind_START", "TRSB_Nav_IceGrind_LOOP", "TRSB_Nav_IceGrind_END", "IceRails", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
		}
	}

	protected void OnSnowEndTriggered(BasicTrain train, TrackEvent trackEvent)
	{
		train.TrainEventHandler.HandleEvent(new sNotification("SnowEndTrigger"));
		AudioManager.Instance.StopLooping3DSFX("IceRails", train);
	}

	/// <summary>
	/// Overridden with an empty body, so calls to it have no effect on this rail. Its sound comes
	/// from the snow callbacks instead.
	/// </summary>
	protected override void SetPlayDefaultGridSoundLoop(BasicTrain train, bool play)
	{
	}

	protected override void EnableTrackEvents()
	{
		base.EnableTrackEvents();

		for (int i = 0; i < m_SnowStart.Count; i++)
		{
			m_SnowStart[i].Enable();
		}
		for (int i = 0; i < m_SnowEnd.Count; i++)
		{
			m_SnowEnd[i].Enable();
		}
	}

	protected override void DisableTrackEvents()
	{
		base.DisableTrackEvents();

		for (int i = 0; i < m_SnowStart.Count; i++)
		{
			m_SnowStart[i].Disable();
		}
		for (int i = 0; i < m_SnowEnd.Count; i++)
		{
			m_SnowEnd[i].Disable();
		}
	}

	#endregion
}
