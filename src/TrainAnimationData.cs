/*
 * Serialized description of one train animation, read by TrainAnimationController when that
 * animation's id is played. It holds the id, the anchor to tween, an optional starting pose
 * applied to its own chosen anchor, and independent translation, rotation and scale channels, each
 * with target, duration, delay, easing and looping. A TrainAnimationDataModifier, built in code at
 * play time, scales the durations and delays and adds offsets to the targets.
 */
using UnityEngine;
using DG.Tweening;

public class TrainAnimationData : MonoBehaviour
{
   #region types

   [System.Serializable]
   public class TrainAnchorState
   {
      /// <summary>
      /// Selects the anchor this pose is applied to. NONE skips applying it.
      /// </summary>
      public AnimationAnchor m_AnimationAnchor;

      /// <summary>
      /// Each flag decides whether its matching value is written to the anchor, so a pose can set
      /// only some of position, rotation and scale.
      /// </summary>
      public bool m_ChangeLocalPosition;
      public Vector3 m_LocalPosition;

      public bool m_ChangeLocalRotation;
      public Vector3 m_LocalRotation;

      public bool m_ChangeLocalScale;
      public Vector3 m_LocalScale;
   }

   public enum AnimationAnchor
   {
      NONE,
      WHOLE_TRAIN,
      BODY_ONLY,
      WHOLE_BOTTOM
   }

   /// <summary>
   /// Example: new TrainAnimationDataModifier(2, 1) doubles every duration, keeps the delays, and
   /// leaves the offsets at zero vectors.
   /// </summary>
   public class TrainAnimationDataModifier
   {
      public float m_DurationMultiplier = 1f;
      public float m_DelayDurationMultiplier = 1f;
      public Vector3 m_AdditionnalPosition;
      public Vector3 m_AdditionnalRotation;
      public Vector3 m_AdditionnalScale;
      public TrainAnimationDataModifier(float durationMultiplier, float delayDurationMultiplier)
      {
         m_DurationMultiplier = durationMultiplier;
         m_DelayDurationMultiplier = delayDurationMultiplier;
      }

      public TrainAnimationDataModifier(float durationMultiplier, float delayDurationMultiplier, Vector3 additionnalPosition, Vector3 additionnalRotation, Vector3 additionnalScale)
      {
         m_DurationMultiplier = durationMultiplier;
         m_DelayDurationMultiplier = delayDurationMultiplier;
         m_AdditionnalPosition = additionnalPosition;
         m_AdditionnalRotation = additionnalRotation;
         m_AdditionnalScale = additionnalScale;
      }
   }

   #endregion

   #region member variables

   public GameEnums.eTrainAnimationId m_AnimationId;

   /// <summary>
   /// The anchor all three channels tween. NONE means no tween starts, though the reset and
   /// starting pose still apply.
   /// </summary>
   public AnimationAnchor m_AnimaitonAnchor;
   public TrainAnchorState m_InitialAnchorState;

   /// <summary>
   /// When true, all three anchors return to their Awake snapshots before this animation's own
   /// starting pose is applied.
   /// </summary>
   public bool m_ReinitializeAnchorsOnPlay = true;

   [Header("Translation")]
   public bool m_DoTranslation;
   public Vector3 m_Translation;
   public float m_TranslateDuration;
   public float m_TranslationDelay;
   public Ease m_TranslationEaseType = Ease.Linear;
   public LoopType m_TranslateLoopType = LoopType.Incremental;
   /// <summary>
   /// The default of 1 plays each channel once, so the loop type only matters for larger counts or
   /// -1.
   /// </summary>
   public int m_TranslateLoopCount = 1;

   [Header("Rotation")]
   public bool m_DoRotation;
   public Vector3 m_Rotation;
   public float m_RotationDuration;
   public float m_RotationDelay;
   public Ease m_RotationEaseType = Ease.Linear;
   public LoopType m_RotationLoopType = LoopType.Incremental;
   public int m_RotationLoopCount = 1;
   /// <summary>
   /// LocalAxisAdd treats m_Rotation as a rotation added around local axes rather than an absolute
   /// target.
   /// </summary>
   public RotateMode m_RotateMode = RotateMode.LocalAxisAdd;

   [Header("Scaling")]
   public bool m_DoScaling;
   public Vector3 m_Scale;
   public float m_ScaleDuration;
   public float m_ScaleDelay;
   public Ease m_ScaleEaseType = Ease.Linear;
   public LoopType m_ScaleLoopType = LoopType.Incremental;
   public int m_ScaleLoopCount = 1;

   #endregion
}
