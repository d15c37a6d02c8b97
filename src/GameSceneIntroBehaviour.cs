/*
 * Flies a given camera from where it stands to the current builder camera's zoomed-out position,
 * rotation and field of view with DOTween. The move and rotate tweens each report to OnIntroEnded,
 * which counts completions and fires m_OnSequenceEnded once both have finished, then drops the
 * camera reference; the field-of-view tween is not counted.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class GameSceneIntroBehaviour : MonoBehaviour
{
	private const int MAX_TRANSITION_COUNTER = 2;
	private static readonly float INTRO_DURATION = 3f;

	//Parameters
	[Header("Parameters")]
	[SerializeField]
	private Ease m_TranslationEaseType = Ease.InOutCubic;
	[SerializeField]
	private float m_TranslationDuration = INTRO_DURATION;

	[SerializeField]
	private Ease m_RotationEaseType = Ease.InOutCubic;
	[SerializeField]
	private float m_RotationDuration = INTRO_DURATION;

	/// <summary>
	/// Invoked when the completion counter reaches two; cleared in OnDestroy.
	/// </summary>
	public Action m_OnSequenceEnded;

	private Camera m_IntroCamera;
	private Vector3 m_DestinationPosition;
	private Vector3 m_DestinationLocalEulerAngles;
	private int m_TransitionCounter;

	public float SequenceDuration
	{
		get { return Mathf.Max(m_TranslationDuration, m_RotationDuration); }
	}

	protected void OnDestroy()
	{
		m_OnSequenceEnded = null;
	}

	public void StartIntroSequence(Camera introCamera)
	{
		// Before FTUX completes, each call doubles the serialized durations in place, so with the
		// 3-second defaults a first call gives 6 seconds and a second call 12.
		if(!SaveManager.Instance.Load<bool>("FTUX_COMPLETED", false))
		{
			m_RotationDuration *= 2f;
			m_TranslationDuration *= 2f;
		}

		// Reset so a restarted sequence again waits for both tweens.
		m_TransitionCounter = 0;
		m_IntroCamera = introCamera;
		m_DestinationPosition = ToolProvider.GetCurrentBuilderMode().BuilderCamera.GetZoomedOutCameraPosition();
		m_DestinationLocalEulerAngles = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.transform.localEulerAngles;

		m_IntroCamera.transform.localScale = Vector3.one;

		m_IntroCamera.transform.DOMove(m_DestinationPosition, m_TranslationDuration)
			.SetEase(m_TranslationEaseType)
			.OnComplete(OnIntroEnded);
		
		m_IntroCamera.transform.DOLocalRotate(m_DestinationLocalEulerAngles, m_RotationDuration).SetEase(m_RotationEaseType)
			.OnComplete(OnIntroEnded);
		
		//This is not perfect, but because we are running an async process we let go of the FOV a little bit early
		m_IntroCamera.DOFieldOfView(ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.fieldOfView, Mathf.Max(m_TranslationDuration, m_RotationDuration))
			.SetEase(Ease.Linear);
	}

	private void OnIntroEnded()
	{
		m_TransitionCounter++;

		if(m_TransitionCounter >= MAX_TRANSITION_COUNTER)
		{
			if(m_OnSequenceEnded != null)
				m_OnSequenceEnded();

			m_IntroCamera = null;
		}
	}
}
