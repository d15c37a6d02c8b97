/*
 * Moves a transition camera to another camera's position, rotation and field of view with DOTween,
 * then reports the end through m_OnTransitionEnded. StartTransitionSequence starts three tweens,
 * but only the move and the rotation call OnTransitionComplete. That method counts them and, on
 * the second call, fires the callback and clears the camera, which sets IsTransitionActive to
 * false.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class InterCameraTransitionBehaviour : MonoBehaviour
{
    #region Public Fields

    public Action m_OnTransitionEnded;
    #endregion Public Fields

    #region Editor Fields

    [SerializeField]
    private float m_TranslationDuration;

    [SerializeField]
    private float m_RotationDuration;

    [Header("Parameters")]
    [SerializeField]
    private Ease m_TranslationEaseType = Ease.InOutCubic;

    [SerializeField]
    private Ease m_RotationEaseType = Ease.InOutCubic;
    #endregion Editor Fields

    #region Private Fields

    private Camera m_TransitionCamera;
    private Vector3 m_DestinationPosition;
    private Vector3 m_DestinationLocalEulerAngles;
    private float m_DestinationFOV = -1;

    /// <summary>
    /// This counts finished move and rotate tweens. The callback fires when it reaches
    /// MAX_TRANSITION_COUNTER, which is 2, one for each tween that reports completion.
    /// </summary>
    private int m_TransitionCounter;
    private readonly int MAX_TRANSITION_COUNTER = 2;

    #endregion Private Fields

    #region Properties
    public bool IsTransitionActive
    {
        get
        {
            return m_TransitionCamera != null;
        }
    }
    #endregion Properties

    #region Unity Lifecycle

    protected void OnDestroy ()
    {
        // With the callback cleared, a tween that finishes after this object is destroyed still
        // raises the counter but invokes nothing.
        m_OnTransitionEnded = null;
    }
    #endregion Unity Lifecycle

    #region Transition Functions

    public void StartTransitionSequence(Camera transitionCamera, Camera targetCamera)
    {
        m_TransitionCamera = transitionCamera;
        m_TransitionCounter = 0;

        m_DestinationPosition = targetCamera.transform.position;
        // Position is captured in world space but rotation as local Euler angles, which the rotate
        // tween applies as the transition camera's local rotation.
        m_DestinationLocalEulerAngles = targetCamera.transform.localEulerAngles;
        m_DestinationFOV = targetCamera.fieldOfView;

        m_TransitionCamera.transform.localScale = Vector3.one;

        // Move Transition object to destination
        m_TransitionCamera.transform.DOMove(m_DestinationPosition, m_TranslationDuration).SetEase(m_TranslationEaseType).OnComplete(OnTransitionComplete);

        // Rotate Transition object to destination
        m_TransitionCamera.transform.DOLocalRotate(m_DestinationLocalEulerAngles, m_RotationDuration).SetEase(m_RotationEaseType).OnComplete(OnTransitionComplete);

        // Lerp Fov to destination
        float duration = Mathf.Min(m_TranslationDuration, m_RotationDuration) * 0.5f;
        // The FOV tween runs for half the shorter duration, for example 1.0 and 0.6 give 0.3. It
        // doesn't report to OnTransitionComplete, so when both durations are positive it ends
        // before the sequence completes.
        m_TransitionCamera.DOFieldOfView(m_DestinationFOV, duration).SetEase(Ease.Linear);
    }

    private void OnTransitionComplete()
    {
        ++m_TransitionCounter;

        if (m_TransitionCounter >= MAX_TRANSITION_COUNTER)
        {
            if (m_OnTransitionEnded != null)
            {
                m_OnTransitionEnded();
            }

            m_TransitionCamera = null;
        }
    }
    #endregion Transition Functions
}
