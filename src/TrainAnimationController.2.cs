/*
 * Plays tweened poses described by TrainAnimationData entries on one of three anchors: the whole
 * train, the bottom, or the body only. Awake snapshots each anchor's local position, rotation and
 * scale as a reset state. Playing an id finds the first matching entry, optionally restores every
 * anchor, applies the entry's starting pose, and then starts up to three tweens (translation,
 * rotation, scale). These tweens are kept in fields that IsPlaying, Stop, Pause and Resume all
 * work through. Pausing is routed through the IPausable callbacks. Start plays IDLE unless the
 * current view is StoreLorvoliaView, in which case the whole object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using Random = UnityEngine.Random;

public class TrainAnimationController : MonoBehaviour, IPausable
{
    #region member variables

    [Header("Components")]
    [SerializeField]
    private Transform m_TrainAnchor;
    [SerializeField]
    private Transform m_TrainBottomAnchor;
    [SerializeField]
    private Transform m_BodyOnlyAnchor;

    /// <summary>
    /// Assigned by PlayAnimationOnAnchor. They are set back to null only in StopAnimation and
    /// OnDestroy, never when a tween completes.
    /// </summary>
    private Tweener m_TranslationTweener;
    private Tweener m_RotationTweener;
    private Tweener m_ScaleTweener;
    
    /// <summary>
    /// Built in Awake with all three change flags set, so ApplyAnchorState restores position,
    /// rotation and scale in full.
    /// </summary>
    private TrainAnimationData.TrainAnchorState m_TrainAnchorInitialState;
    private TrainAnimationData.TrainAnchorState m_TrainBottomAnchorInitialState;
    private TrainAnimationData.TrainAnchorState m_BodyAnchorInitialState;

    [SerializeField]
    private List<TrainAnimationData> m_AnimationDatas = new List<TrainAnimationData>();

    /// <summary>
    /// Id of the animation last started. StopAnimation resets it to NONE.
    /// </summary>
    private GameEnums.eTrainAnimationId m_CurrentAnimationId;

    private PausableComponent pausableComponent;

    #endregion

    #region Properties

    /// <summary>
    /// True while any tween field is non-null. Because completion never clears them, a finished
    /// tween still counts as playing until StopAnimation runs.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            if( m_TranslationTweener != null ||
                m_RotationTweener != null ||
                m_ScaleTweener != null )
            {
                return true;
            }

            return false;
        }
    }

    #endregion
    
    #region member functions

    void Awake()
    {
        m_TrainAnchorInitialState = new TrainAnimationData.TrainAnchorState();
        m_TrainAnchorInitialState.m_LocalPosition = m_TrainAnchor.localPosition;
        m_TrainAnchorInitialState.m_LocalRotation = m_TrainAnchor.localEulerAngles;
        m_TrainAnchorInitialState.m_LocalScale = m_TrainAnchor.localScale;
        m_TrainAnchorInitialState.m_ChangeLocalPosition = true;
        m_TrainAnchorInitialState.m_ChangeLocalRotation = true;
        m_TrainAnchorInitialState.m_ChangeLocalScale = true;

        m_TrainBottomAnchorInitialState = new TrainAnimationData.TrainAnchorState();
        m_TrainBottomAnchorInitialState.m_LocalPosition = m_TrainBottomAnchor.localPosition;
        m_TrainBottomAnchorInitialState.m_LocalRotation = m_TrainBottomAnchor.localEulerAngles;
        m_TrainBottomAnchorInitialState.m_LocalScale = m_TrainBottomAnchor.localScale;
        m_TrainBottomAnchorInitialState.m_ChangeLocalPosition = true;
        m_TrainBottomAnchorInitialState.m_ChangeLocalRotation = true;
        m_TrainBottomAnchorInitialState.m_ChangeLocalScale = true;

        m_BodyAnchorInitialState = new TrainAnimationData.TrainAnchorState();
        m_BodyAnchorInitialState.m_LocalPosition = m_BodyOnlyAnchor.localPosition;
        m_BodyAnchorInitialState.m_LocalRotation = m_BodyOnlyAnchor.localEulerAngles;
        m_BodyAnchorInitialState.m_LocalScale = m_BodyOnlyAnchor.localScale;
        m_BodyAnchorInitialState.m_ChangeLocalPosition = true;
        m_BodyAnchorInitialState.m_ChangeLocalRotation = true;
        m_BodyAnchorInitialState.m_ChangeLocalScale = true;

        // Created with this controller and unregistered in OnDestroy. OnPause and OnResume are the
        // IPausable callbacks.
        pausableComponent = new PausableComponent(this);
    }

    void Start()
    {
        // In the store view the object is destroyed instead of idling, so no IDLE animation or its
        // sound starts there.
        if(!(FlowManager.Instance.CurrentView is StoreLorvoliaView))
        {
            PlayAnimation(GameEnums.eTrainAnimationId.IDLE);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if(m_AnimationDatas != null && m_AnimationDatas.Count > 0)
        {
            m_AnimationDatas.Clear();
            m_AnimationDatas = null;   
        }
        
        // Tweens are killed so they no longer drive this object's anchors after destruction.
        if(m_TranslationTweener != null)
        {
            m_TranslationTweener.Kill();
            m_TranslationTweener = null;
        }

        if(m_RotationTweener != null)
        {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }

        if(m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill();
            m_ScaleTweener = null;
        }

        if(pausableComponent != null)
        {
            pausableComponent.Unregister();
        }
    }

    public void PlayAnimation(GameEnums.eTrainAnimationId animationId, TrainAnimationData.TrainAnimationDataModifier trainAnimationDataModifier = null)
    {
        // Asking for the animation already in progress does nothing. A different id stops the
        // current tweens without resetting transforms, so the new one starts from the current pose
        // unless its data reinitialises anchors.
        if(IsPlaying)
        {
            if(m_CurrentAnimationId != animationId)
            {
                StopAnimation(false);
            }
            else
            {
                return;
            }       
        }
        if( m_AnimationDatas != null )
        {
            // The first non-null entry with a matching id wins. Its sound plays only if the id has
            // an entry in the animation-to-SFX table.
            for(int i = 0; i < m_AnimationDatas.Count; i++)
            {
                if(m_AnimationDatas[i] != null && m_AnimationDatas[i].m_AnimationId == animationId)
                {
                    m_CurrentAnimationId = animationId;
                    PlayAnimation(m_AnimationDatas[i], trainAnimationDataModifier);

                    if (Global.SFXData.ENGINE_ANIMATION_TO_SFX.ContainsKey(animationId))
                    {
                        AudioManager.Instance.Play3DSFXUnderTransform(this, transform, Global.SFXData.ENGINE_ANIMATION_TO_SFX[animationId], 
                            Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
                    }

                    return;
                }
            }
        }
        
        // Reached when no entry matches or the list is null. Any previous animation has already
        // been stopped by this point.
        Debug.LogError("Animation of id " + animationId.ToString() + " is not found!" );
    }

    /// <summary>
    /// With resetTransform true, all three anchors return to their Awake snapshots. With false,
    /// they stay wherever the tweens left them.
    /// </summary>
    public void StopAnimation(bool resetTransform)
    {
        if(m_TranslationTweener != null)
        {
            m_TranslationTweener.Kill();
            m_TranslationTweener = null;
        }

        if(m_RotationTweener != null)
        {
            m_RotationTweener.Kill();
            m_RotationTweener = null;
        }

        if(m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill();
            m_ScaleTweener = null;
        }

        if(resetTransform)
        {
            ApplyAnchorState(m_TrainAnchorInitialState, m_TrainAnchor);
            ApplyAnchorState(m_TrainBottomAnchorInitialState, m_TrainBottomAnchor);
            ApplyAnchorState(m_BodyAnchorInitialState, m_BodyOnlyAnchor);
        }

        m_CurrentAnimationId = GameEnums.eTrainAnimationId.NONE;
    }

    /// <summary>
    /// Tweens are paused in place rather than killed, so ResumeAnimation continues them from the
    /// same point.
    /// </summary>
    public void PauseAnimation()
    {
        if(m_TranslationTweener != null)
        {
           m_TranslationTweener.Pause();
        }

        if(m_RotationTweener != null)
        {
            m_RotationTweener.Pause();
        }

        if(m_ScaleTweener != null)
        {
            m_ScaleTweener.Pause();
        }
    }

    public void ResumeAnimation()
    {
        if(m_TranslationTweener != null)
        {
            m_TranslationTweener.Play();
        }

        if(m_RotationTweener != null)
        {
            m_RotationTweener.Play();
        }

        if(m_ScaleTweener != null)
        {
            m_ScaleTweener.Play();
        }
    }

    /// <summary>
    /// Returns the first entry with a matching id, or null when there is none.
    /// </summary>
    public TrainAnimationData GetAnimationData(GameEnums.eTrainAnimationId animationId)
    {
        for(int i = 0; i < m_AnimationDatas.Count; i++)
        {
            if(m_AnimationDatas[i].m_AnimationId == animationId)
            {
                return m_AnimationDatas[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Only the values whose change flag is set are written. The others keep whatever the anchor
    /// currently has.
    /// </summary>
    private void ApplyAnchorState(TrainAnimationData.TrainAnchorState newAnchorState, Transform anchorTransform)
    {
        if(newAnchorState.m_ChangeLocalPosition)
        {
            anchorTransform.localPosition = newAnchorState.m_LocalPosition;
        }

        if(newAnchorState.m_ChangeLocalRotation)
        {
            anchorTransform.localEulerAngles = newAnchorState.m_LocalRotation;
        }

        if(newAnchorState.m_ChangeLocalScale)
        {
            anchorTransform.localScale = newAnchorState.m_LocalScale;
        }
    }

    /// <summary>
    /// Each enabled channel multiplies its duration and delay by the modifier and adds the
    /// modifier's offset to its target. Example: duration 0.5 with multiplier 2 gives 1, delay 0.2
    /// with multiplier 0.5 gives 0.1, and translation (0,1,0) plus (0,0.5,0) gives (0,1.5,0). A
    /// disabled channel leaves its tweener field untouched.
    /// </summary>
    private void PlayAnimationOnAnchor(TrainAnimationData newAnimation, Transform anchor, TrainAnimationData.TrainAnimationDataModifier trainAnimationDataModifier = null)
    {
        if(newAnimation.m_DoTranslation)
        {
            float duration = newAnimation.m_TranslateDuration;
            float delay = newAnimation.m_TranslationDelay;
            Vector3 m_Translation = newAnimation.m_Translation;

            if(trainAnimationDataModifier != null)
            {                    
                duration *= trainAnimationDataModifier.m_DurationMultiplier;
                delay *= trainAnimationDataModifier.m_DelayDurationMultiplier;
                m_Translation += trainAnimationDataModifier.m_AdditionnalPosition;
            }

            // The target is a local position. A loop count of -1 makes the tween loop forever, and
            // the delay applies before the first loop.
            m_TranslationTweener = anchor.DOLocalMove(m_Translation, duration).SetEase(newAnimation.m_TranslationEaseType).SetLoops(newAnimation.m_TranslateLoopCount, newAnimation.m_TranslateLoopType)
                                                                              .SetDelay(delay);
        }

        if(newAnimation.m_DoRotation)
        {
            float duration = newAnimation.m_RotationDuration;
            float delay = newAnimation.m_RotationDelay;
            Vector3 m_Rotation = newAnimation.m_Rotation;

            if(trainAnimationDataModifier != null)
            {                    
                duration *= trainAnimationDataModifier.m_DurationMultiplier;
                delay *= trainAnimationDataModifier.m_DelayDurationMultiplier;
                m_Rotation += trainAnimationDataModifier.m_AdditionnalRotation;  
            }
               
            // How m_Rotation is read depends on the entry's rotate mode. With the default
            // LocalAxisAdd, it is an amount added around local axes.
            m_RotationTweener = anchor.DOLocalRotate(m_Rotation, duration, newAnimation.m_RotateMode).SetEase(newAnimation.m_RotationEaseType).SetLoops(newAnimation.m_RotationLoopCount, newAnimation.m_RotationLoopType)
                                                                                                     .SetDelay(delay);
        }

        if(newAnimation.m_DoScaling)
        {
            float duration = newAnimation.m_ScaleDuration;
            float delay = newAnimation.m_ScaleDelay;
            Vector3 m_Scale = newAnimation.m_Scale;
            if(trainAnimationDataModifier != null)
            {
                duration *= trainAnimationDataModifier.m_DurationMultiplier;
                delay *= trainAnimationDataModifier.m_DelayDurationMultiplier;
                m_Scale += trainAnimationDataModifier.m_AdditionnalScale;
            }
            // DOScale animates the anchor's local scale toward the (possibly offset) target.
            m_ScaleTweener = anchor.DOScale(m_Scale, duration).SetEase(newAnimation.m_ScaleEaseType).SetLoops(newAnimation.m_ScaleLoopCount, newAnimation.m_ScaleLoopType)
                                                              .SetDelay(delay);
        }
    }
    
    #region IPausable implementation

    public void OnPause()
    {
        PauseAnimation();
    }

    public void OnResume()
    {
        ResumeAnimation();
    }

    #endregion

    /// <summary>
    /// The order matters. First comes an optional full reset to the snapshots, then the starting
    /// pose on the anchor named by the initial state, then the tweens on the animated anchor, which
    /// can be a different one.
    /// </summary>
    void PlayAnimation(TrainAnimationData animationData, TrainAnimationData.TrainAnimationDataModifier trainAnimationDataModifier = null)
    {
        if(animationData.m_ReinitializeAnchorsOnPlay)
        {
            ApplyAnchorState(m_TrainAnchorInitialState, m_TrainAnchor);
            ApplyAnchorState(m_TrainBottomAnchorInitialState, m_TrainBottomAnchor);
            ApplyAnchorState(m_BodyAnchorInitialState, m_BodyOnlyAnchor);
        }

        TrainAnimationData.TrainAnchorState initialAnchorState = animationData.m_InitialAnchorState;

        if(initialAnchorState.m_AnimationAnchor != TrainAnimationData.AnimationAnchor.NONE)
        {
            if(initialAnchorState.m_AnimationAnchor == TrainAnimationData.AnimationAnchor.WHOLE_TRAIN)
            {
                ApplyAnchorState(initialAnchorState, m_TrainAnchor);
            }
            else if(initialAnchorState.m_AnimationAnchor == TrainAnimationData.AnimationAnchor.BODY_ONLY)
            {
                ApplyAnchorState(initialAnchorState, m_BodyOnlyAnchor);
            }
            else if(initialAnchorState.m_AnimationAnchor == TrainAnimationData.AnimationAnchor.WHOLE_BOTTOM)
            {
                ApplyAnchorState(initialAnchorState, m_TrainBottomAnchor);
            }
        }

        // An entry whose animated anchor is NONE starts no tweens, so IsPlaying stays false after
        // playing it.
        if(animationData.m_AnimaitonAnchor != TrainAnimationData.AnimationAnchor.NONE)
        {
            Transform anchor = null;  

            switch(animationData.m_AnimaitonAnchor)
            {
                case TrainAnimationData.AnimationAnchor.WHOLE_TRAIN:
                {
                    anchor = m_TrainAnchor;
                }
                break;
                case TrainAnimationData.AnimationAnchor.BODY_ONLY:
                {
                    anchor = m_BodyOnlyAnchor;
                }
                break;
                case TrainAnimationData.AnimationAnchor.WHOLE_BOTTOM:
                {
                    anchor = m_TrainBottomAnchor;
                }
                break;
            }

            // Every non-NONE value is handled by the switch, so the anchor passed here is one of
            // the three serialized anchors.
            PlayAnimationOnAnchor(animationData, anchor, trainAnimationDataModifier);
        }
    }

    #endregion
}
