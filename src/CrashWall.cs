/*
 * Track-side obstacles that a train smashes through and that later rebuild. When placed on the
 * grid, a CrashWall binds its TrackEvent enter and exit callbacks and resets. A train entering
 * while the wall is intact triggers DoCrash, which notifies the train, starts the reset timer,
 * aims and plays particles, throws each CrashWallObject piece, and may play a camera effect and a
 * sound. When the timer fires, Reset retries in 1-second steps while a train is still on the
 * track, then respawns the pieces. Subclasses add spinning parts or an ice visual, and
 * CrashWallObject animates a single thrown piece.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CrashWall : GridObjectComponent
{
   [SerializeField]
   protected GameEnums.eCrashWallType m_CrashWallType;

   /// <summary>
   /// When set, every train entry resets the wall first, so each train crashes through it, and
   /// Reset no longer waits for the track to clear.
   /// </summary>
   [SerializeField]
   protected bool m_ResetOnTrainEnter;

   [SerializeField]
   protected TrackPath m_Track;

   [SerializeField]
   protected TrackEvent m_TrackEvent;

   /// <summary>
   /// Seconds from a crash until Reset is first attempted.
   /// </summary>
   [SerializeField]
   protected float m_ResetDelay = 5f;

   [SerializeField]
   protected Texture m_TextureOnTrain;

   [SerializeField]
   protected List<CrashWall.TrainVfx> m_TrainVFXs = new List<CrashWall.TrainVfx>();

   [SerializeField]
   protected List<CrashWallObject> m_CrashObjects = new List<CrashWallObject>();

   [SerializeField]
   protected List<CrashWall.CrashParticles> m_CrashParticles = new List<CrashWall.CrashParticles>();

   protected const float RESET_DELAY = 5f;

   protected const float RETEST_RESET_TIME = 1f;

   /// <summary>
   /// Crash sound for each grid object ID; objects not listed here play no crash sound in DoCrash.
   /// </summary>
   protected static readonly Dictionary<string, string> OBJECT_ID_TO_CRASH_SFX = new Dictionary<string, string>
   {
      {"EngineWashVertical", "TRSB_Drive_Wash"},
      {"PaintWorkshopVertical", "TRSB_Drive_Paint"},
      {"WindmillVertical", "TRSB_Drive_Flour"},
      {"PileOfDeadLeavesVertical", "TRSB_Drive_Leaves"},
      {"IceWallVertical", "TRSB_Drive_IceWall"},
      {"DeliveryBoxesVertical", "TRSB_Drive_Boxes"},
      {"PrehistoricRhinoVertical", "TRSB_Drive_Rhino"}
   };

   /// <summary>
   /// Its m_OnDone is set to Reset in Start, and it is ticked in Update.
   /// </summary>
   protected Timer m_ResetTimer = new Timer(5f);

   /// <summary>
   /// True from a crash until a Reset succeeds; while it is set, further train entries do not crash
   /// the wall.
   /// </summary>
   protected bool m_isCrashed;

   private Tweener m_CollidingObject;

   public Texture TextureOnTrain
   {
      get { return m_TextureOnTrain; }
   }

   protected override void Start()
   {
      base.Start();
      m_ResetTimer.IsHandlingPauseManager = true;
      m_ResetTimer.m_OnDone = Reset;
   }

   protected override void OnDestroy()
   {
      if (m_CollidingObject != null)
      {
         m_CollidingObject.Kill();
         m_CollidingObject = null;
      }

      base.OnDestroy();
   }

   protected virtual void Update()
   {
      m_ResetTimer.Update();
   }

   /// <summary>
   /// The authored scale is read before zeroing, so the visuals pop from zero back to their own
   /// size.
   /// </summary>
   public override void ScalePunchGhostVisuals()
   {
      Vector3 authoredScale = m_AutoLoadedVisuals.transform.localScale;
      m_AutoLoadedVisuals.transform.localScale = Vector3.zero;
      m_AutoLoadedVisuals.transform.DOScale(authoredScale, 0.3f).SetEase(Ease.OutBack);
   }

   /// <summary>
   /// Turning ghost mode on also hides every crash piece.
   /// </summary>
   public override void SetGhostMode(bool ghostMode = true)
   {
      base.SetGhostMode(ghostMode);
      if (ghostMode)
      {
         for (int index = 0; index < m_CrashObjects.Count; ++index)
            m_CrashObjects[index].gameObject.SetActive(false);
      }
   }

   /// <summary>
   /// Binds the enter and exit callbacks on placement and resets so the wall starts intact; removal
   /// clears the callbacks again.
   /// </summary>
   public override void OnGridObjectPlaced(GridHandler gridHandler)
   {
      base.OnGridObjectPlaced(gridHandler);
      m_TrackEvent.Initialize(OnTrainEnter, OnTrainExit);
      Reset();
   }

   public override void OnGridObjectRemoved(GridHandler gridHandler)
   {
      base.OnGridObjectRemoved(gridHandler);
      m_TrackEvent.ClearCallBacks();
   }

   /// <summary>
   /// With onCrash true, plays particles flagged m_PlayOnCrash; with false, plays those flagged
   /// m_PlayOnRespawn.
   /// </summary>
   protected virtual void PlayCollisionFX(bool onCrash = true)
   {
      for (int index = 0; index < m_CrashParticles.Count; ++index)
      {
         if (onCrash && m_CrashParticles[index].m_PlayOnCrash || !onCrash && m_CrashParticles[index].m_PlayOnRespawn)
            m_CrashParticles[index].m_Particles.Play();
      }
   }

   protected virtual void PlayCollidingObjectAnimation(Vector3 foward)
   {
      for (int index = 0; index < m_CrashObjects.Count; ++index)
         m_CrashObjects[index].PlayProjection(foward);
   }

   /// <summary>
   /// Trains that have already crashed are ignored. An entry while the wall is crashed does nothing
   /// unless m_ResetOnTrainEnter has just reset it. After the crash, each listed train VFX starts
   /// on the train. During the stunts-tray guidance step the paint workshop plays its crash
   /// voice-over once, guarded by a global flag.
   /// </summary>
   protected virtual void OnTrainEnter(BasicTrain train, TrackEvent trackEvent)
   {
      if (train.CurrentState == BasicTrain.eTrainState.CRASHED)
         return;
      if (m_ResetOnTrainEnter)
         Reset();
      if (m_isCrashed)
         return;
      m_isCrashed = true;
      DoCrash(train, trackEvent);
      for (int index = 0; index < m_TrainVFXs.Count; ++index)
         train.OnTrainEventStartVFX((eTrainVFXType)m_TrainVFXs[index].m_TrainVFX);
      if (!VOController.IsPlaying && !Global.VOData.FTUX_PAINT_BUCKET_VO_PLAYED && (ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated) && (ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType == GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY && GridObject.ObjectID == "PaintWorkshopVertical"))
      {
         VOController.PlayVoiceOver("FTUX_CRASH_WALL");
         Global.VOData.FTUX_PAINT_BUCKET_VO_PLAYED = true;
      }
   }

   protected virtual void OnTrainExit(BasicTrain train, TrackEvent trackEvent)
   {
   }

   /// <summary>
   /// The train's forward direction both aims the direction-following particles and throws the
   /// pieces. The camera particle effect plays only when the navigation camera's selected train is
   /// this train, and the sound plays only for IDs in OBJECT_ID_TO_CRASH_SFX.
   /// </summary>
   protected virtual void DoCrash(BasicTrain train, TrackEvent trackEvent)
   {
      train.TrainEventHandler.HandleEvent(new sNotification("CrashWallTrigger", this));
      m_ResetTimer.Start(m_ResetDelay);
      var forward = train.transform.forward;
      UpdateParticules(forward);
      PlayCollisionFX();
      PlayCollidingObjectAnimation(forward);
      if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().NavigationHandler != null && (ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera != null && ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera.SelectedTrain != null) && ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera.SelectedTrain == train)
         ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera.PlayParticlesAnimation(m_CrashWallType);
      if (!OBJECT_ID_TO_CRASH_SFX.ContainsKey(GridObject.ObjectID))
         return;
      AudioManager.Instance.Play3DSFXAtPosition(this, transform.position, OBJECT_ID_TO_CRASH_SFX[GridObject.ObjectID], Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
   }

   /// <summary>
   /// While a train is on m_Track and reset-on-enter is off, retries in 1 second; otherwise clears
   /// the crashed flag, respawns the pieces and plays respawn particles. Example: with m_ResetDelay
   /// 5 and a train leaving the track at 6.5 s, checks run at 5, 6 and 7 s, and the wall rebuilds
   /// at 7 s.
   /// </summary>
   protected virtual void Reset()
   {
      if (GridObject.BuilderMode.TrainController.IsTrainOnTrack(m_Track) && !m_ResetOnTrainEnter)
         m_ResetTimer.Start(1f);
      else
      {
         m_isCrashed = false;
         for (int index = 0; index < m_CrashObjects.Count; ++index)
            m_CrashObjects[index].Respawn();
         PlayCollisionFX(false);
      }
   }

   /// <summary>
   /// Points each container flagged m_UpdateDirection along the given forward vector.
   /// </summary>
   protected virtual void UpdateParticules(Vector3 foward)
   {
      for (int index = 0; index < m_CrashParticles.Count; ++index)
      {
         if (m_CrashParticles[index].m_UpdateDirection)
            m_CrashParticles[index].m_ParticlesContainer.forward = foward;
      }
   }

   /// <summary>
   /// One particle entry: m_Particles is what plays, while m_ParticlesContainer is the transform
   /// that gets re-aimed.
   /// </summary>
   [Serializable]
   protected class CrashParticles
   {
      public Transform m_ParticlesContainer;
      public ParticleSystem m_Particles;
      public bool m_UpdateDirection;
      public bool m_PlayOnRespawn;
      public bool m_PlayOnCrash = true;
   }

   /// <summary>
   /// Train VFX stored as a string and converted to eTrainVFXType when a crash starts it.
   /// </summary>
   [Serializable]
   protected class TrainVfx
   {
      [TypeSafeEnum(typeof (eTrainVFXType))]
      public string m_TrainVFX;
   }
}

/// <summary>
/// Crash wall with rotating parts taken from an auto-loaded asset. The parts start rotating on
/// train entry and stop on every Reset call.
/// </summary>
public class CrashWallEnginWash : CrashWall
{
   [SerializeField]
   protected ResourceAssetLoader.AutoLoader m_AutoLoaderAnimation;

   /// <summary>
   /// Holds two empty slots until the load completes, then is replaced with every RotateSelf under
   /// the loaded object; null entries are skipped.
   /// </summary>
   protected RotateSelf[] m_Animation = new RotateSelf[2];

   protected override void Awake()
   {
      base.Awake();
      m_AutoLoaderAnimation.RegisterObserver(this);
   }

   protected override void OnDestroy()
   {
      m_Animation = null;
      base.OnDestroy();
   }

   protected override void OnTrainEnter(BasicTrain train, TrackEvent trackEvent)
   {
      base.OnTrainEnter(train, trackEvent);
      for (int index = 0; index < m_Animation.Length; ++index)
      {
         if (m_Animation[index] != null)
            m_Animation[index].m_Rotate = true;
      }
   }

   protected override void Reset()
   {
      base.Reset();
      for (int index = 0; index < m_Animation.Length; ++index)
      {
         if (m_Animation[index] != null)
            m_Animation[index].m_Rotate = false;
      }
   }

   /// <summary>
   /// Reacts only to a load-completed notification from its own animation loader, whose first
   /// argument is the loaded GameObject.
   /// </summary>
   public override void OnNotify(ISubject subject, object args)
   {
      base.OnNotify(subject, args);
      if (subject.GetType() != typeof (ResourceAssetLoader.AutoLoader) || (ResourceAssetLoader.AutoLoader)subject != m_AutoLoaderAnimation)
         return;
      var notification = (sNotification)args;
      if (!string.Equals(notification.Key, AUTO_LOAD_COMPLETED))
         return;
      m_Animation = ((GameObject)notification.args[0]).GetComponentsInChildren<RotateSelf>();
   }
}

/// <summary>
/// Crash wall whose ice visual is hidden on a crash and regrows over 0.5 s on reset.
/// </summary>
public class CrashWallIceWall : CrashWall
{
   [SerializeField]
   protected GameObject m_IceWallVisual;

   private Tweener m_Animation;

   protected override void OnDestroy()
   {
      if (m_Animation != null)
      {
         m_Animation.Kill();
         m_Animation = null;
      }
      base.OnDestroy();
   }

   protected override void DoCrash(BasicTrain train, TrackEvent trackEvent)
   {
      base.DoCrash(train, trackEvent);
      m_IceWallVisual.SetActive(false);
   }

   /// <summary>
   /// Skips regrowth while the train controller reports a train on m_Track. Otherwise it kills any
   /// running tween and scales the visual from zero to one.
   /// </summary>
   protected override void Reset()
   {
      base.Reset();
      if (ToolProvider.GetCurrentBuilderMode().TrainController.IsTrainOnTrack(m_Track))
         return;
      if (m_Animation != null)
         m_Animation.Kill();
      m_IceWallVisual.transform.localScale = Vector3.zero;
      m_IceWallVisual.SetActive(true);
      m_Animation = m_IceWallVisual.transform.DOScale(1f, 0.5f);
   }
}

/// <summary>
/// One crash piece: thrown along the crash direction, spun, shrunk away and returned to its start
/// pose, then scaled back in by Respawn.
/// </summary>
public class CrashWallObject : MonoBehaviour
{
   [SerializeField]
   protected float m_Duration = 0.5f;

   [SerializeField]
   protected float m_MinFoword = 1f;

   [SerializeField]
   protected float m_MaxFoword = 2f;

   [SerializeField]
   protected float m_MinUp;

   [SerializeField]
   protected float m_MaxUp = 1.5f;

   /// <summary>
   /// Local position set on Awake and restored after each throw and on respawn.
   /// </summary>
   [SerializeField]
   protected Vector3 InitialPos;

   [SerializeField]
   protected Vector3 m_MinRotation = new Vector3(0.0f, 0.0f, 0.0f);

   [SerializeField]
   protected Vector3 m_MaxRotation = new Vector3(360f, 360f, 360f);

   private Vector3 m_RotationInitial;

   private DG.Tweening.Tweener m_Animation;

   protected virtual void Awake()
   {
      transform.localPosition = InitialPos;
      m_RotationInitial = transform.localEulerAngles;
   }

   protected void OnDestroy()
   {
      if (m_Animation != null)
      {
         m_Animation.Kill();
         m_Animation = null;
      }
   }

   /// <summary>
   /// The move and rotate tweens both run, but the handle keeps only the rotation, which lasts half
   /// the duration. When it ends, the piece shrinks to zero over m_Duration, and then its position
   /// and rotation are restored while its scale stays zero until Respawn. Example with the
   /// defaults: pushed 1 to 2 units forward and 0 to 1.5 up, angles 0 to 360 per axis, a 0.25 s
   /// rotation and a 0.5 s shrink.
   /// </summary>
   public virtual void PlayProjection(Vector3 foword)
   {
      if (m_Animation != null)
         m_Animation.Kill();
      m_Animation = transform.DOMove(transform.position + foword * UnityEngine.Random.Range(m_MinFoword, m_MaxFoword) + transform.up * UnityEngine.Random.Range(m_MinUp, m_MaxUp), m_Duration);
      m_Animation = transform.DOLocalRotate(new Vector3(UnityEngine.Random.Range(m_MinRotation.x, m_MaxRotation.x), UnityEngine.Random.Range(m_MinRotation.y, m_MaxRotation.y), UnityEngine.Random.Range(m_MinRotation.z, m_MaxRotation.z)), m_Duration / 2f);
      m_Animation.OnComplete(() =>
      {
         m_Animation = transform.DOScale(0.0f, m_Duration);
         m_Animation.OnComplete(() =>
         {
            transform.localPosition = InitialPos;
            transform.localEulerAngles = m_RotationInitial;
         });
      });
   }

   /// <summary>
   /// Snaps back to the start position and stops any running tween. It then scales to 1 over half
   /// the duration and punches by one unit per axis for the other half.
   /// </summary>
   public virtual void Respawn()
   {
      transform.localPosition = InitialPos;
      if (m_Animation != null)
         m_Animation.Kill();
      m_Animation = transform.DOScale(1f, m_Duration / 2f);
      m_Animation.OnComplete(() => { m_Animation = transform.DOPunchScale(Vector3.one, m_Duration / 2f); });
   }
}
