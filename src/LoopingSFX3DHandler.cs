/*
 * Plays a three-part sound, made of a begin part, a looping body and an end part, on three
 * AudioSources under one pooled object. ResetHandler pulls all three back under this transform,
 * stops and clears them, and restores the loop flags so that only the middle source loops.
 * ApplyAudioSourceData copies one settings object onto all three sources and, by default, restores
 * the same loop flags afterwards. The current-source and clip-name queries check the sources in
 * begin, loop, end order and report the first active one.
 */
using UnityEngine;

public class LoopingSFX3DHandler : MonoBehaviour
{
	[SerializeField]
	protected AudioSource	m_BeginAudioSource;

	[SerializeField]
	protected AudioSource	m_LoopingAudioSource;

	[SerializeField]
	protected AudioSource	m_EndAudioSource;

	protected AudioManager.AudioSourceData	m_CurrentAudioSourceData;

	public AudioSource BeginAudioSource
	{
		get { return m_BeginAudioSource; }
	}
	public AudioSource LoopingAudioSource
	{
		get { return m_LoopingAudioSource; }
	}
	public AudioSource EndAudioSource
	{
		get { return m_EndAudioSource; }
	}
	public AudioManager.AudioSourceData AudioSourceData
	{
		get { return m_CurrentAudioSourceData; }
	}
	public AudioSource CurrentAudioSource
	{
		get 
		{
			// Only playing sources count here, so a paused part yields null.
			if (m_BeginAudioSource.isPlaying)
			{
				return m_BeginAudioSource;
			}
			else if (m_LoopingAudioSource.isPlaying)
			{
				return m_LoopingAudioSource;
			}
			else if (m_EndAudioSource.isPlaying)
			{
				return m_EndAudioSource;
			}

			return null;
		}
	}
	public string CurrentAudioClipName
	{
		get 
		{
			// A source that is not playing but has a position past 0 also counts here, so a paused
			// part still reports its clip name. An empty string means no part has started.
			if (m_BeginAudioSource.isPlaying || m_BeginAudioSource.timeSamples > 0)
			{
				return m_BeginAudioSource.clip.name;
			}
			else if (m_LoopingAudioSource.isPlaying || m_LoopingAudioSource.timeSamples > 0)
			{
				return m_LoopingAudioSource.clip.name;
			}
			else if (m_EndAudioSource.isPlaying || m_EndAudioSource.timeSamples > 0)
			{
				return m_EndAudioSource.clip.name;
			}

			return string.Empty;
		}
	}

	public void ResetHandler(Transform parentTransform = null)
	{
		transform.SetParent(parentTransform, false);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localEulerAngles = Vector3.zero;

		ResetAudioSource(m_BeginAudioSource);
		ResetAudioSource(m_LoopingAudioSource);
		ResetAudioSource(m_EndAudioSource);

		m_CurrentAudioSourceData = null;

		m_BeginAudioSource.loop = false;
		m_LoopingAudioSource.loop = true;
		m_EndAudioSource.loop = false;
	}

	public void ApplyAudioSourceData(AudioManager.AudioSourceData audioSourceData, bool autoSetLoop = true)
	{
		m_CurrentAudioSourceData = audioSourceData;

		SetAudioSourceData(m_BeginAudioSource, audioSourceData);
		SetAudioSourceData(m_LoopingAudioSource, audioSourceData);
		SetAudioSourceData(m_EndAudioSource, audioSourceData);

		// SetAudioSourceData has just set every loop flag from m_IsLooping. Without this step, the
		// begin and end parts would loop whenever the data says to loop, and the body would stop
		// looping when it says not to.
		if (autoSetLoop)
		{
			m_BeginAudioSource.loop = false;
			m_LoopingAudioSource.loop = true;
			m_EndAudioSource.loop = false;
		}
	}

	protected void ResetAudioSource(AudioSource audioSource)
	{
		audioSource.transform.SetParent(this.transform, false);
		audioSource.transform.localPosition = Vector3.zero;
		audioSource.transform.localScale = Vector3.one;
		audioSource.transform.localEulerAngles = Vector3.zero;
		audioSource.Stop();
		audioSource.clip = null;
	}

	protected void SetAudioSourceData(AudioSource audioSource, AudioManager.AudioSourceData audioSourceData)
	{
		audioSource.loop = audioSourceData.m_IsLooping;
		audioSource.volume = audioSourceData.m_Volume;
		audioSource.rolloffMode = audioSourceData.m_VolumeRolloffMode;
		audioSource.minDistance = audioSourceData.m_MinDistance;
		audioSource.maxDistance = audioSourceData.m_MaxDistance;
		audioSource.spatialBlend = audioSourceData.m_SpatialBlend;
	}
}
