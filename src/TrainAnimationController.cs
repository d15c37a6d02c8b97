/*
 * Plays one train animation at a time on this transform, by id, from the configured
 * TrainAnimationData entries. Each play stops the previous animation and resets the local pose,
 * then runs an optional Animation clip and DOTween moves toward the first position and rotation
 * targets, scaled by a duration modifier. The modifier for each played id is recorded so
 * StopAnimation knows what to stop and whether to ease the rotation back.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;

public class TrainAnimationController : MonoBehaviour
{
    [SerializeField]
    private List<TrainAnimationData> m_TrainAnimationDatas = null;
    [SerializeField]
    private Animation m_MainAnimation = null;
    
    /// <summary>
    /// Ids played since the last stop, with the modifier each used. It exists only when animation
    /// data is assigned.
    /// </summary>
    private Dictionary<GameEnums.eTrainAnimationId, TrainAnimationData.TrainAnimationDataModifier> m_TrainAnimationDataModifiers = null;
   
    private void Awake()
    {
        if (m_TrainAnimationDatas != null)
        {
            m_TrainAnimationDataModifiers = new Dictionary<GameEnums.eTrainAnimationId, TrainAnimationData.TrainAnimationDataModifier>();
        }
    }   
    
    private void Start()
    {
        ResetRotation();
    }

    public void PlayAnimation(GameEnums.eTrainAnimationId animationId, TrainAnimationData.TrainAnimationDataModifier animationModifier)
    {
        TrainAnimationData data = GetAnimationData(animationId);
        StopAnimation(false);
        ResetRotation();
        TrainAnimationData.TrainAnimationDataModifier modifier = animationModifier;
        // Without a caller modifier, the entry's default modifier is used.
        if (modifier == null)
        {
            modifier = data.m_AnimationDataModifier;
        }

        // The entry is overwritten on a replay, so each id keeps only its latest modifier.
        if (m_TrainAnimationDataModifiers.ContainsKey(animationId))
        {
            m_TrainAnimationDataModifiers[animationId] = modifier;
        }
        else
        {
            m_TrainAnimationDataModifiers.Add(animationId, modifier);
        }

        if (m_MainAnimation != null)
        {
            m_MainAnimation.enabled = true;
        }

        // The clip is added under the fixed name "Temp", which StopAnimation removes, so only one
        // clip plays at a time.
        if (data.m_AnimationClip != null)
        {
            m_MainAnimation.AddClip(data.m_AnimationClip, "Temp");
            m_MainAnimation.Play("Temp");
        }

        if (data.m_AnimationSetup != null)
        {
            // Only the first position and rotation targets are used, each tweened linearly over
            // setup duration × multiplier. For example, 0.5 × 0.8 gives 0.4 s.
            if (data.m_AnimationSetup.m_LocalPositionAnimation.TargetValues.Count > 0)
            {
                this.TransformLocalPositionTo(data.m_AnimationSetup.m_LocalPositionAnimation.TargetValues[0], data.m_AnimationSetup.m_Duration * modifier.m_DurationMultiplier).SetEase(Ease.Linear);
            }
            if (data.m_AnimationSetup.m_LocalRotationAnimation.TargetValues.Count > 0)
            {
                this.TransformLocalRotate(data.m_AnimationSetup.m_LocalRotationAnimation.TargetValues[0], data.m_AnimationSetup.m_Duration * modifier.m_DurationMultiplier, RotateMode.Fast).SetEase(Ease.Linear);
            }
        }
    }

    public void StopAnimation(bool returnToDefault)
    {
        bool rotatesInPlace = false;
        if (returnToDefault)
        {
            // With returnToDefault, any recorded animation that has a rotation target eases back
            // to zero rotation: over 0.5 s when its y target is non-zero, 0.65 s otherwise. The
            // flag reflects the last such entry.
            foreach (GameEnums.eTrainAnimationId animationId in m_TrainAnimationDataModifiers.Keys.ToList())
            {
                TrainAnimationData animationData = GetAnimationData(animationId);
                if(animationData.m_AnimationSetup != null && animationData.m_AnimationSetup.m_LocalRotationAnimation.TargetValues.Count > 0)
                {
                    rotatesInPlace = animationData.m_AnimationSetup.m_LocalRotationAnimation.TargetValues[0].y != 0f;
                    this.TransformLocalRotate(Vector3.zero, rotatesInPlace ? 0.5f : 0.65f, RotateMode.Fast).SetEase(Ease.Linear);
                }
            }
        }

        // Every recorded id stops its tweens, and the shared "Temp" clip is removed and the
        // Animation disabled.
        foreach (GameEnums.eTrainAnimationId animationId in m_TrainAnimationDataModifiers.Keys.ToList())
        {
            StopTween(animationId);
            TrainAnimationData animationData = GetAnimationData(animationId);
            {
                m_MainAnimation.RemoveClip("Temp");
                m_MainAnimation.Stop();
                m_MainAnimation.enabled = false;
            }
        }

        // A hard stop snaps the pose back. An eased stop plays the landing sound unless the last
        // rotation was in place.
        if (!returnToDefault)
        {
            ResetRotation();
        }
        else
        {
            if (!rotatesInPlace)
            {
                AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, "TRSB_TrainLand", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
            }
        }

        m_TrainAnimationDataModifiers.Clear();
    }
    
    private void ResetRotation()
    {
        // Zeroes this object's local pose. If the car has a rear car, that car's animation
        // transform has pitch and roll cleared and keeps its yaw.
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;

        BasicTrain train = GetComponent<BasicTrain>();
        if (train != null)
        {
            if (train.RearTrainCoupler.HasAttachedTrain)
            {
                Vector3 eulerNotToBeReset = train.RearTrainCoupler.GetAttachedTrain().transform.localEulerAngles;
                train.RearTrainCoupler.GetAttachedTrain().GetComponent<TrainAnimationController>().transform.localEulerAngles = new Vector3(0, eulerNotToBeReset.y, 0);
            }
        }
    }

    private void StopTween(GameEnums.eTrainAnimationId animationId)
    {        
        if (m_TrainAnimationDatas != null)
        {
            for (int i = 0; i < m_TrainAnimationDatas.Count; i++)
            {
                // Only the first entry with a matching id is considered, and its transform tweens
                // are stopped only when it has an animation setup.
                if (m_TrainAnimationDatas[i].EnumType == animationId)
                {
                    TrainAnimationData data = m_TrainAnimationDatas[i];
                    if (data.m_AnimationSetup != null)
                    {
                        this.StopTransform(true, false, false);
                    }
                    break;
                }
            }
        }
    }

    public TrainAnimationData GetAnimationData(GameEnums.eTrainAnimationId trainAnimationId)
    {
        // Linear search returning the first entry with this id, or null when none matches.
        for (int i = 0; i < m_TrainAnimationDatas.Count; i++)
        {
            if (m_TrainAnimationDatas[i].EnumType == trainAnimationId)
            {
                return m_TrainAnimationDatas[i];
            }
        }

        return null;
    }
}
