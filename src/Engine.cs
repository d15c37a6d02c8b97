/*
 * Engine is a BasicTrain with the driver flag set that adds camera support, stunt sounds and scale
 * switching on top of the base movement. Each successful MoveBy places a look-at anchor a fixed
 * distance ahead along the track, and carries it onto the next track path when the look-ahead
 * passes the current path's end. Turn-around, jump start and grind start each take a snapshot of a
 * camera anchor position before the base handler runs, and properties expose these snapshots.
 * Start subscribes to the UI navigation handler and OnDestroy unsubscribes. Notifications from it
 * rescale the builder and camera anchors between navigation and builder modes and play the boost
 * sound.
 */
using UnityEngine;
using System;
using ResourceAssetLoader;

public class Engine: BasicTrain
{

   #region constants

   #endregion

   #region member variables

   [Header("ID")]
   [SerializeField]
   protected GameEnums.eEngineId m_EngineId;

   [Header("Third Person Camera")]
   [SerializeField]
   protected TrainCameraAnchors m_TrainCameraAnchors;

   /// <summary>
   /// These hold the anchor position captured at the most recent matching event, and keep that
   /// value until the next one.
   /// </summary>
   protected Vector3 m_OnCollisionBumpingCameraPosition;
   protected Vector3 m_OnJumpStartFarCameraPosition;
   protected Vector3 m_OnGrindStartFarCameraPosition;
   [SerializeField]
   protected float m_LookAtAnchorDistance = 0.7f;

   #endregion

   /// <summary>
   /// Builder scale is applied when navigation mode is deactivated, making the builder and camera
   /// anchors 15% larger than in navigation mode.
   /// </summary>
   private readonly Vector3 BUILDER_SCALE = new Vector3(1.15f, 1.15f, 1.15f);
   private readonly Vector3 NAVIGATION_SCALE = new Vector3(1f, 1f, 1f);
   #region properties

   public override string TrainId
   {
      get
      {
         return base.TrainId;
      }
      set
      {
         // The id is parsed before base.TrainId is assigned. A name that is not in eEngineId makes
         // Enum.Parse throw, so neither field changes.
         m_EngineId = (GameEnums.eEngineId)Enum.Parse(typeof(GameEnums.eEngineId), value);
         base.TrainId = value;
      }
   }

   public GameEnums.eEngineId EngineId
   {
      get
      {
         return m_EngineId;
      }
      set
      {
         m_EngineId = value;
      }
   }

   public TrainCameraAnchors TrainCameraAnchors
   {
      get
      {
         return m_TrainCameraAnchors;
      }
   }

   public Vector3 OnCollisionBumpingCameraPosition
   {
      get
      {
         return m_OnCollisionBumpingCameraPosition;
      }
   }

   public Vector3 OnJumpStartFarCameraPosition
   {
      get
      {
         return m_OnJumpStartFarCameraPosition;
      }
   }

   public Vector3 OnGrindStartFarCameraPosition
   {
      get
      {
         return m_OnGrindStartFarCameraPosition;
      }
   }

   #endregion

   #region member functions

   protected override void Awake()
   {
      base.Awake();

      // Assigned after base.Awake, so this value is the one left once base initialisation has run.
      m_IsDriver = true;

      if(m_TrainBuilder == null)
      {
         // Falls back to the first active TrainBuilder on this object or its children when none
         // was assigned.
         m_TrainBuilder = GetComponentInChildren<TrainBuilder>();
      }
   }

   protected override void Start()
   {
      base.Start();

      // Without a UI controller there is no subscription. OnDestroy repeats the same check before
      // unsubscribing.
      if(ToolProvider.GetGameUIController() != null)
      {
         ToolProvider.GetGameUIController().NavigationHandler.RegisterObserver(this);
      }
   }

   protected override void OnDestroy()
   {
      if(ToolProvider.GetGameUIController() != null)
      {
         ToolProvider.GetGameUIController().NavigationHandler.UnregisterObserver(this);
      }

      base.OnDestroy();
   }

   public override bool MoveBy(float distance)
   {
      // The look-at anchor is recomputed only when the base class reports actual movement, so a
      // stopped train keeps its anchor in place.
      bool movementOccured = base.MoveBy(distance);

      if(movementOccured)
      {
         UpdateLookAtAnchor();
      }

      return movementOccured;
   }

   public override void TurnAround(string trigger)
   {
      // The bump anchor is captured before the base turn-around runs, so the snapshot is the
      // camera anchor's position at the moment of collision.
      m_OnCollisionBumpingCameraPosition = m_TrainCameraAnchors.BumpingCameraAnchor.position;
      base.TurnAround(trigger);
   }
   
   public override void OnJumpLanding()
   {
      base.OnJumpLanding();
      AudioManager.Instance.Play3DSFXUnderTransform(this, transform, "TRSB_Nav_Landing",
         Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
   }

   protected void UpdateLookAtAnchor()
   {
      // Skipped when there is no current track, while jumping, or when the look-ahead distance is
      // too small to matter.
      if(m_CurrentTrackPath != null && 
         m_CurrentActionType != eActionType.JUMP &&
         Mathf.Abs(m_LookAtAnchorDistance) > MOVEMENT_THRESHOLD)
      {
         float currentDistance = m_CurrentDistance;
         TrackPath trackPath = m_CurrentTrackPath;
         float anchorDistance = currentDistance + m_LookAtAnchorDistance;
         // Example: current distance 9.5, look-ahead 0.7, path length 10 gives anchorDistance
         // 10.2. The percentage clamps to 1, which triggers the transition below.
         float percentage = Mathf.Clamp01(anchorDistance / trackPath.Length);
         bool isTowardEnd = m_IsTowardEnd;

         // transition to next track
         if(percentage >= 1.0f)
         {
            // The overflow past the path end carries onto the next path. Continuing the example,
            // 10.2 - 10 = 0.2.
            float nextCurrentDistance = anchorDistance - trackPath.Length;
            TrackPath nextTrackPath = GetNextTrackPathForLookAtAnchor(trackPath);

            // With no next path, the clamped percentage of 1 pins the anchor to the endpoint the
            // train is heading toward.
            if(nextTrackPath != null)
            {
               trackPath = nextTrackPath;

               float startDistance = Vector3.Distance(transform.position, trackPath.m_StartAnchor.m_AnchorPosition.position);
               float endDistance = Vector3.Distance(transform.position, trackPath.m_EndAnchor.m_AnchorPosition.position);

               // The travel direction on the next path is inferred from which of its ends lies
               // closer to the train: a closer start means moving toward the end.
               isTowardEnd = startDistance < endDistance;
               currentDistance = nextCurrentDistance;

               // With a next path of length 5, the 0.2 overflow becomes 0.04 of the way along.
               percentage = Mathf.Clamp01(currentDistance / trackPath.Length);
            }
         }
         
         if(trackPath != null)
         {
            // GetPointOnPath takes a fraction measured from the start anchor, so travel toward the
            // start mirrors it. For example, 0.3 becomes 0.7.
            if(isTowardEnd)
            {
               m_TrainCameraAnchors.AnticipatedCameraLookAtAnchor.position = trackPath.GetPointOnPath(percentage, Space.World);
            }
            else
            {
               m_TrainCameraAnchors.AnticipatedCameraLookAtAnchor.position = trackPath.GetPointOnPath((1 - percentage), Space.World);
            }
         }
      }
   }

   protected TrackPath GetNextTrackPathForLookAtAnchor(TrackPath currentTrackPath)
   {
      // Used as-is when the current path or either of its anchors is missing.
      Vector3 searchPosition = m_TrainCameraAnchors.AnticipatedCameraLookAtAnchor.position;

      if(currentTrackPath != null &&
         currentTrackPath.m_StartAnchor != null &&
         currentTrackPath.m_EndAnchor != null)
      {
         // Otherwise the search starts from the endpoint the train is heading toward, using
         // m_IsTowardEnd for the current path.
         Transform currentTransform = (m_IsTowardEnd ? currentTrackPath.m_EndAnchor.transform : currentTrackPath.m_StartAnchor.transform);
         searchPosition = currentTransform.position;
      }

      TrackPath nextTrackPath = null;

      // With no queued destination, the track controller previews the next path. Otherwise the
      // first queued id is used, and the preview is the fallback when that id resolves to no path.
      if(m_DestinationPathIds.Count == 0)
      {
         nextTrackPath = TrackController.Instance.PreviewNextTrackPath(searchPosition, currentTrackPath, true, true);
      }
      else
      {
         nextTrackPath = TrackController.Instance.GetTrackPath(m_DestinationPathIds[0]);

         if(nextTrackPath == null)
         {
            nextTrackPath = TrackController.Instance.PreviewNextTrackPath(searchPosition, currentTrackPath, true, true);
         }
      }
      
      return nextTrackPath;
   }

   protected override void OnJumpStart()
   {
      // Snapshot taken before the base jump start runs, so it records the far camera position at
      // takeoff.
      m_OnJumpStartFarCameraPosition = m_TrainCameraAnchors.FarCameraPositionAnchor.position;
      base.OnJumpStart();
      AudioManager.Instance.Play3DSFXUnderTransform(this, transform, "TRSB_Nav_RampJump",
         Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
   }

   protected override void OnGrindStart(string grindName)
   {
      // As with the jump, the far camera position is captured before the base grind start runs.
      m_OnGrindStartFarCameraPosition = m_TrainCameraAnchors.FarCameraPositionAnchor.position;
      base.OnGrindStart(grindName);
   }

   protected override void ActivateWarpspaceMode()
   {
      base.ActivateWarpspaceMode();
      AudioManager.Instance.Play3DSFXUnderTransform(this, transform, "TRSB_Nav_SpaceBoost",
         Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
   }

   public override void OnNotify(ISubject subject, System.Object args)
   {
      base.OnNotify(subject, args);

      // Only sNotification arguments are handled. Keys other than the three below are ignored here
      // after the base handling.
      if(args is sNotification)
      {
         sNotification notification = (sNotification)args;

         if(notification.Key == "ActivateNavigationMode")
         {
            // The builder and camera anchors are always scaled together, so the camera framing
            // stays in proportion with the model.
            m_TrainBuilder.transform.localScale = NAVIGATION_SCALE;
            m_TrainCameraAnchors.transform.localScale = NAVIGATION_SCALE;
         }
         else if(notification.Key == "DeactivateNavigationMode")
         {
            m_TrainBuilder.transform.localScale = BUILDER_SCALE;
            m_TrainCameraAnchors.transform.localScale = BUILDER_SCALE;
         }
         else if (notification.Key == "SpeedBoostTrigger")
         {
            AudioManager.Instance.Play3DSFXUnderTransform(this, transform, "TRSB_Nav_Boost",
               Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);

         }
      }
   }

   #endregion
}
