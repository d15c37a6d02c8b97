/*
 * After a short delay, flies an intro camera to a reference camera's position, rotation and field
 * of view, then reports that the sequence ended. StartIntroSequence captures the target values and
 * starts a 0.75-second pausable timer that Update ticks. The timer starts three tweens, and the
 * move and rotate completions are counted so the end event fires once both are done.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class MainMenuIntroBehaviour : MonoBehaviour
{
    // CONST FIELDS
    private const float INTRO_DELAY_DURATION = 0.75f;
    private static readonly float INTRO_DURATION = 3f;

    // EVENTS
    public Action m_OnSequenceEnded;

    // INSPECTOR SERIALIZED FIELDS
    [Header("Parameters")]
    [SerializeField]
    private Ease m_TranslationEaseType = Ease.InOutCubic;
    [SerializeField]
    private float m_TranslationDuration = INTRO_DURATION;
    [SerializeField]
    private Ease m_RotationEaseType = Ease.InOutCubic;
    [SerializeField]
    private float m_RotationDuration = INTRO_DURATION;

    // PROPERTIES
    public float SequenceDuration { get { return Mathf.Max(m_TranslationDuration, m_RotationDuration); } }

    // MEMBER FIELDS
    private Camera m_IntroCamera;
    private Timer m_SequenceDelayOnStartTimer = new Timer(0.0f);
    private Vector3 m_DestinationPosition;
    private Vector3 m_DestinationLocalEulerAngles;
    private float m_DestinationFOV;
    private int m_TransitionCounter = 0;
    /// <summary>
    /// Two because the move and rotation tweens each call OnIntroEnded; the field-of-view tween has
    /// no callback.
    /// </summary>
    private readonly int MAX_TRANSITION_COUNTER = 2;

    // MONOBEHAVIOUR
    private void Update()
    {
        m_SequenceDelayOnStartTimer.Update();
    }

    protected void OnDestroy()
    {
        m_OnSequenceEnded = null;
    }

    // GENERAL FUNCTIONS
    public void StartIntroSequence(Camera introCamera, Camera referenceCamera)
    {
        m_IntroCamera = introCamera;
        m_TransitionCounter = 0;

        m_DestinationPosition = referenceCamera.transform.position;
        m_DestinationLocalEulerAngles = referenceCamera.transform.localEulerAngles;
        m_DestinationFOV = referenceCamera.fieldOfView;
        m_IntroCamera.transform.localScale = Vector3.one;

        // Stopping first discards a delay still pending from an earlier start.
        m_SequenceDelayOnStartTimer.Stop();
        m_SequenceDelayOnStartTimer.IsHandlingPauseManager = true;
        m_SequenceDelayOnStartTimer.m_OnDone = OnIntroDelayTimerEnded;
        m_SequenceDelayOnStartTimer.Start(INTRO_DELAY_DURATION);
    }

    private void OnIntroDelayTimerEnded()
    {
        m_IntroCamera.transform.DOMove(m_DestinationPosition, m_TranslationDuration)
            .OnComplete(OnIntroEnded)
            .SetEase(m_TranslationEaseType);
        m_IntroCamera.transform.DOLocalRotate(m_DestinationLocalEulerAngles, m_RotationDuration)
            .OnComplete(OnIntroEnded)
            .SetEase(m_RotationEaseType);
        // Runs for the longer duration so the zoom ends with the later tween; with both at 3
        // seconds, the intro ends 3.75 seconds after the start call.
        m_IntroCamera.DOFieldOfView(m_DestinationFOV, Mathf.Max(m_TranslationDuration, m_RotationDuration))
            .SetEase(Ease.Linear);
    }

    private void OnIntroEnded()
    {
        m_TransitionCounter++;
        if (m_TransitionCounter >= MAX_TRANSITION_COUNTER)
        {
            if (m_OnSequenceEnded != null)
            {
                m_OnSequenceEnded();
            }
            // The camera reference is dropped only after both tweens report, so an early
            // completion still has it.
            m_IntroCamera = null;
        }
    }
}
