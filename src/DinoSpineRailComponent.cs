/*
 * Opens a dinosaur-spine path when a train triggers the rail's start event, keeps it open for 2.5
 * seconds on a pause-aware timer, then closes it and stops the looping grind sound. The animator
 * is looked up when the auto-loader completes, so it must be found before any start trigger
 * arrives.
 */
using UnityEngine;

public class DinoSpineRailComponent : SpinRailComponent
{
	protected const float OPENED_DURATION = 2.5f;

	protected DinoSpineRailAnimator m_SpineAnimator;

	protected Timer m_PathOpenedDuration = new Timer(0.0f);

	#region MonoBehaviour methods

	protected override void Awake () 
	{
		base.Awake ();

		m_PathOpenedDuration.m_OnDone = OnPathOpenedDone;
		m_PathOpenedDuration.IsHandlingPauseManager = true;
	}
	
	protected virtual void Update () 
	{
		// The timer only advances here, so OnPathOpenedDone fires from this Update once the open
		// duration has elapsed.
		m_PathOpenedDuration.Update();
	}

	#endregion

	#region SpinRailComponent methods

	protected override void OnAutoLoaderCompletion ()
	{
		m_SpineAnimator = m_AutoLoader.GetComponentInChildren<DinoSpineRailAnimator>();			
	}

	protected override void OnStartTriggered (BasicTrain train, TrackEvent trackEvent)
	{
		base.OnStartTriggered (train, trackEvent);

	
		// Sound starts only while the open timer isn't running. A train triggering again during
		// the open window therefore doesn't start a second loop under the shared DinoRails key.
		if (!m_PathOpenedDuration.IsStarted)
		{
			if (m_BeginClip != null && m_LoopClip != null && m_EndClip != null)
			{
				AudioManager.Instance.Play3DLoopingSFXUnderTransform(this, train.transform, m_BeginClip, m_LoopClip, m_EndClip, "DinoRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
			}
			else
			{
				AudioManager.Instance.Play3DLoopingSFXUnderTransform(this, train.transform, "TRSB_Nav_DinoGrind_START", "TRSB_Nav_DinoGrind_LOOP", "TRSB_Nav_DinoGrind_END", "DinoRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
			}
		}

		OpenPath();
	}

	#endregion

	#region Callback methods

	protected void OnPathOpenedDone()
	{
		ClosePath();
	}

	#endregion

	protected void OpenPath()
	{
		m_SpineAnimator.Open();
		m_PathOpenedDuration.Start(OPENED_DURATION);
	}

	protected void ClosePath()
	{
		m_SpineAnimator.Close();
		AudioManager.Instance.StopLooping3DSFX("DinoRails", this);
	}

	protected override void SetPlayDefaultGridSoundLoop (BasicTrain train, bool play)
	{
	}
}
