/*
 * Moves the lorvolia object along a DOTween path for an intro and a transition sequence, unless
 * the save shows "FTUX_COMPLETED" as true, in which case Start hides it. Each sequence snaps the
 * object to its first waypoint, tweens it along a Catmull-Rom path through every waypoint and
 * turns on the boost VFX. Only one path tween is held in m_AnimationTweener, so starting a
 * sequence kills the previous one. The transition plays a voiceover after a short delay. When it
 * finishes, it hides the object, plays the grid particle effect and raises
 * m_OnTransitionSequenceEnded after a further delay, both delays sharing m_WaitTimer.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TelraTia.Voiceovers.VoiceoverResources;

/// <summary>
/// Behaviour class for the ftux lorvolia
/// </summary>
public class FtuxLorvoliaBehaviour : MonoBehaviour
{
    private const float DEFAULT_INTRO_SEQUENCE_DURATION = 5f;
    private const float DEFAULT_TRANSITION_SEQUENCE_DURATION = 5f;
    private const float DEFAULT_TRANSITION_SEQUENCE_END_CALLBACK_DELAY = 2f;
    private const float TRAINSITION_VO_DELAY = 1f;

    /// <summary>
    /// Raised only after the transition tween completes and m_TransitionSequenceEndCallbackDelay
    /// has elapsed; cleared in OnDestroy.
    /// </summary>
    public Action m_OnTransitionSequenceEnded;

    [Header("Lorvolia Components")]
    [SerializeField] private GameObject m_LorvoliaObject = null;
    [SerializeField] private TrainVFXController m_TrainVFXController = null;

    [Header("Effects")]
    [SerializeField] private ParticleSystem m_EnterGridParticleEffect = null;

    /// <summary>
    /// Set back to null by the OnKill callback, so this field never points at a tween that has
    /// already been killed.
    /// </summary>
    private Tween m_AnimationTweener = null;

    [Header("Parameters")]
    [SerializeField] private float m_TransitionSequenceEndCallbackDelay = DEFAULT_TRANSITION_SEQUENCE_END_CALLBACK_DELAY;

    [Header("Intro Sequence")]
    [SerializeField] private List<Transform> m_IntroWaypoints = new List<Transform>();
    [SerializeField] private float m_IntroSequenceDuration = DEFAULT_INTRO_SEQUENCE_DURATION;

    [Header("Transition Sequence")]
    [SerializeField] private List<Transform> m_TransitionWaypoints = new List<Transform>();
    [SerializeField] private float m_TransitionSequenceDuration = DEFAULT_TRANSITION_SEQUENCE_DURATION;

    /// <summary>
    /// Shared by the voiceover delay and the end delay; it advances only because Update ticks it
    /// each frame.
    /// </summary>
    private Timer m_WaitTimer = new Timer(0f);

    private void Start()
    {
        // With no saved value the default false applies, so the object stays visible.
        if (SaveManager.Instance.Load<bool>("FTUX_COMPLETED", false))
        {
            m_LorvoliaObject.SetActive(false);
        }
    }

    protected void OnDestroy()
    {
        m_OnTransitionSequenceEnded = null;

        if (m_AnimationTweener != null)
        {
            m_AnimationTweener.Kill();
            m_AnimationTweener = null;
        }
    }

    private void Update()
    {
        m_WaitTimer.Update();
    }

    /// <summary>
    /// Starts the <see cref="FtuxLorvoliaBehaviour"/> intro sequence
    /// </summary>
    public void StartIntroSequence()
    {
        // Requires at least one waypoint; snapping to it, rotation included, makes the path begin
        // where the object already is.
        m_LorvoliaObject.transform.position = m_IntroWaypoints[0].position;
        m_LorvoliaObject.transform.eulerAngles = m_IntroWaypoints[0].eulerAngles;

        Vector3[] waypoints = new Vector3[m_IntroWaypoints.Count];
        for (int waypointIndex  = 0; waypointIndex < m_IntroWaypoints.Count; waypointIndex++)
        {
            waypoints[waypointIndex] = m_IntroWaypoints[waypointIndex].position;
        }

        SetTrainOnWaypoints(waypoints, m_IntroSequenceDuration, Ease.Linear);

        m_TrainVFXController.ActivateVFX(eTrainVFXType.BOOST);
    }

    /// <summary>
    /// Starts the <see cref="FtuxLorvoliaBehaviour"/> transition sequence
    /// </summary>
    public void StartTransitionSequence()
    {
        m_LorvoliaObject.transform.position = m_TransitionWaypoints[0].position;
        m_LorvoliaObject.transform.eulerAngles = m_TransitionWaypoints[0].eulerAngles;

        Vector3[] waypoints = new Vector3[m_TransitionWaypoints.Count];
        for (int waypointIndex = 0; waypointIndex < m_TransitionWaypoints.Count; waypointIndex++)
        {
            waypoints[waypointIndex] = m_TransitionWaypoints[waypointIndex].position;
        }

        // InQuad starts slowly and accelerates; the completion callback starts the end steps.
        SetTrainOnWaypoints(waypoints, m_TransitionSequenceDuration, Ease.InQuad, OnTransitionSequenceEnded);

        m_TrainVFXController.ActivateVFX(eTrainVFXType.BOOST);

        // Stopping first discards any pending run of the shared timer; with defaults the voiceover
        // starts after 1 second, about 4 seconds before the 5 second tween ends.
        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = PlayTransitionVO;
        m_WaitTimer.Start(TRAINSITION_VO_DELAY);       
    }

    private void SetTrainOnWaypoints(Vector3[] waypoints, float duration, Ease easeType, TweenCallback onCompleteCallback = null)
    {
        if (m_AnimationTweener != null)
        {
            m_AnimationTweener.Kill();
            m_AnimationTweener = null;
        }

        // SetLookAt(0.05f) keeps the object facing a point slightly ahead on the path.
        m_AnimationTweener = m_LorvoliaObject.transform.DOPath(waypoints, duration, PathType.CatmullRom)
                                 .SetLookAt(0.05f)
                                 .SetEase(easeType)
                                 .OnKill((ResetAnimationTweener));

        // Only the transition passes a callback; the intro ends with no follow-up.
        if (onCompleteCallback != null)
        {
            m_AnimationTweener.OnComplete(onCompleteCallback);
        }
    }
    private void OnTransitionSequenceEnded()
    {
        m_LorvoliaObject.SetActive(false);

        // Places the effect at the final waypoint, where the path ends.
        m_EnterGridParticleEffect.transform.position = m_TransitionWaypoints[m_TransitionWaypoints.Count - 1].position;

        m_EnterGridParticleEffect.Play();

        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        // Swaps the voiceover callback for the end callback on the same timer.
        m_WaitTimer.Start(m_TransitionSequenceEndCallbackDelay);
        m_WaitTimer.m_OnDone = OnTransitionSequenceDelayEnded;
    }

    private void OnTransitionSequenceDelayEnded()
    {
        if (m_OnTransitionSequenceEnded != null)
        {
            m_OnTransitionSequenceEnded();
        }
    }

    /// <summary>
    /// Runs through OnKill when SetTrainOnWaypoints or OnDestroy kills the tween, and when DOTween
    /// kills it automatically on completion.
    /// </summary>
    private void ResetAnimationTweener()
    {
        m_AnimationTweener = null;
    }

    private void PlayTransitionVO()
    {
        // The cast selects which PlayVoiceOver overload receives the null callback.
        VOController.PlayVoiceOver("WELCOME_FTUX_C", (Action<VoiceoverResource>)null);        
    }
}
