/*
 * Wraps one AudioSource so it can be reset and reconfigured for reuse, remembering the settings it
 * last received and an owner reference in MonoId. ResetHandler reparents and zeroes the transform,
 * stops playback, and clears the clip, settings and owner. ApplyAudioSourceData copies loop,
 * volume, rolloff, distance and spatial-blend values onto the source.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceHandler : MonoBehaviour
{
	[SerializeField]
	protected AudioSource	m_AudioSource;

	protected MonoBehaviour			m_MonoId;
	protected AudioManager.AudioSourceData	m_CurrentAudioSourceData;

	public AudioSource AudioSource
	{
		get { return m_AudioSource; }
	}
	public MonoBehaviour MonoId
	{
		get { return m_MonoId; }
		set { m_MonoId = value; }
	}

	public bool IsPlayingOrPaused
	{
		// A source that has a clip and is not playing, but whose sample position is past 0, counts
		// as paused.
		get { return m_AudioSource.clip != null && (m_AudioSource.isPlaying || m_AudioSource.timeSamples > 0); }
	}
	public AudioManager.AudioSourceData AudioSourceData
	{
		get { return m_CurrentAudioSourceData; }
	}

	protected void OnDestroy()
	{
		m_MonoId = null;
	}

	public void ResetHandler(Transform parentTransform = null)
	{
		transform.SetParent(parentTransform, false);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localEulerAngles = Vector3.zero;

		m_AudioSource.Stop();
		m_AudioSource.clip = null;
		m_CurrentAudioSourceData = null;
		m_MonoId = null;
	}

	public void ApplyAudioSourceData(AudioManager.AudioSourceData audioSourceData)
	{
		m_CurrentAudioSourceData = audioSourceData;

		m_AudioSource.loop = audioSourceData.m_IsLooping;
		m_AudioSource.volume = audioSourceData.m_Volume;
		m_AudioSource.rolloffMode = audioSourceData.m_VolumeRolloffMode;
		m_AudioSource.minDistance = audioSourceData.m_MinDistance;
		m_AudioSource.maxDistance = audioSourceData.m_MaxDistance;
		m_AudioSource.spatialBlend = audioSourceData.m_SpatialBlend;
	}
}
