/*
 * Abstract base for one step of a builder-mode first-time guidance sequence. Awake runs the
 * subclass setup, then makes three hint and wait timers follow the pause manager, and Update ticks
 * them each frame. Drop validation accepts stunts over straight track, vehicles, toys and terrain
 * items; anything else may start a rate-limited pair of fail voice-overs. Ending the step clears
 * and stops the timers and passes the next step type to m_OnBehaviourEnded. ForceEndBehaviour and
 * OnDestroy null that callback first, so no callback fires on those paths.
 */
using System.Collections.Generic;
using TelraTia.Extensions;
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;

public abstract class BaseBuilderModeFtuxBehaviour : SubjectObserver
{
   protected const float DRAG_HINT_WAIT_DURATION = 6f;
   protected const float DRAG_HINT_WAIT_AFTER_HINT_DURATION = 10f;
   protected const float TAP_HINT_WAIT_DURATION = 5f;
   protected const float FIRST_TIME_HINT_START_DELAY = 5f;
   /// <summary>
   /// Minimum number of seconds between fail voice-overs, measured against Time.time in
   /// OnDroppedGridObjectValidationFailed.
   /// </summary>
   protected const float FAIL_MESSAGE_VO_REPEAT_DELAY = 10f;

   /// <summary>
   /// Object IDs of tile occupants over which a stunt-tray item is always accepted.
   /// </summary>
   private static readonly List<string> VALID_GRID_OBJECTS_UNDER_STUNTS = new List<string>
   {
      "StraightHorizontal",
      "StraightVertical"
   };

   /// <summary>
   /// Maps the currently open tray to the second, tray-specific fail voice-over; trays not listed
   /// here get only the generic line.
   /// </summary>
   private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_TYPE_TO_FAIL_VO_NAME_DICTIONARY =
      new Dictionary<GameEnums.eGridObjectType, string>
      {
         {GameEnums.eGridObjectType.TRAIN, "FTUX_ENGINE_FAIL" },
         {GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_FAIL"},
         {GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_FAIL"},
         {GameEnums.eGridObjectType.TOY, "FTUX_ORANGETAB_FAIL"}
      };

   /// <summary>
   /// Called with m_NextFtuxType when the step ends normally; nulled on destroy and on a forced
   /// end.
   /// </summary>
   public Action<GameEnums.eBuilderModeFTUXType> m_OnBehaviourEnded;

   protected GameEnums.eBuilderModeFTUXType m_FtuxType;

   /// <summary>
   /// Step type that is reported through m_OnBehaviourEnded when this step ends.
   /// </summary>
   protected GameEnums.eBuilderModeFTUXType m_NextFtuxType;

   protected GameEnums.eGridObjectType m_InitialTrayType;

   protected BuilderModeFtuxController m_FtuxController;

   protected bool m_OpenTrayOnStart = true;

   protected bool m_FirstHintPlayed;

   /// <summary>
   /// Time.time of the last fail voice-over. It starts at 0, so no fail message plays while
   /// Time.time is below 10.
   /// </summary>
   protected float m_LastTimeFailMessagePlayed;

   /// <summary>
   /// Timers created with zero duration, ticked in Update and stripped of their callbacks in
   /// EndFtuxBehaviour.
   /// </summary>
   protected Timer m_DragHintWaitTimer = new Timer(0);

   protected Timer m_TapHintWaitTimer = new Timer(0);

   protected Timer m_WaitTimer = new Timer(0);

   /// <summary>
   /// Seconds between the generic fail line and the tray-specific one.
   /// </summary>
   private const float SECOND_FAIL_MESSAGE_DELAY = 1.5f;

   /// <summary>
   /// Handle to the running fail-message coroutine, kept so a newer failure can stop it; the
   /// coroutine nulls it when it finishes.
   /// </summary>
   protected TelraTia.Extensions.StoppableCoroutine m_FailMessageCoroutine;

   protected abstract void SetupFtuxBehaviour();

   public abstract void Initialize();

   public GameEnums.eBuilderModeFTUXType FtuxType
   {
      get
      {
         return m_FtuxType;
      }
   }

   public BuilderModeFtuxController FtuxController
   {
      get
      {
         return m_FtuxController;
      }
      set
      {
         m_FtuxController = value;
      }
   }

   public GameEnums.eGridObjectType InitialTrayType
   {
      get
      {
         return m_InitialTrayType;
      }
   }

   public bool OpenTrayOnStart
   {
      get
      {
         return m_OpenTrayOnStart;
      }
   }

   protected virtual void Awake()
   {
      SetupFtuxBehaviour();
      m_DragHintWaitTimer.IsHandlingPauseManager = true;
      m_TapHintWaitTimer.IsHandlingPauseManager = true;
      m_WaitTimer.IsHandlingPauseManager = true;
   }

   protected override void OnDestroy()
   {
      m_OnBehaviourEnded = null;
      base.OnDestroy();
   }

   protected virtual void Update()
   {
      m_DragHintWaitTimer.Update();
      m_WaitTimer.Update();
      m_TapHintWaitTimer.Update();
   }

   /// <summary>
   /// The callback is nulled before ending, so a forced end stops coroutines and timers without
   /// reporting a next step.
   /// </summary>
   public void ForceEndBehaviour()
   {
      m_OnBehaviourEnded = null;
      StopAllCoroutines();
      EndFtuxBehaviour();
   }

   /// <summary>
   /// Checks run in order and the first match accepts: a stunt-tray item over a straight track
   /// piece, then any vehicle, any toy and any terrain-tray item. Anything else returns false; with
   /// preValidate true the failure is silent, otherwise fail feedback is attempted. Example: a
   /// stunt dropped on an empty tile fails the first check and, not being a vehicle, toy or terrain
   /// item, returns false.
   /// </summary>
   public virtual bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
   {
      // Tile under the dropped object's world position; a null tile skips the stunt-over-track
      // check.
      Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(droppedGridObject.transform.position);
      if(tile != null && tile.SnappedObject != null && VALID_GRID_OBJECTS_UNDER_STUNTS.Contains(tile.SnappedObject.ObjectID) && CollectionData.GetTrayFromItem(droppedGridObject.ObjectID) == GameEnums.eGridObjectType.STUNT)
      {
         return true;
      }

      if(droppedGridObject is GridObjectVehicle)
      {
        return true; 
      }

      if(droppedGridObject.GridObjectType == GameEnums.eGridObjectType.TOY)
      {
         return true;
      }
      
      if(CollectionData.GetTrayFromItem(droppedGridObject.ObjectID) == GameEnums.eGridObjectType.TERRAIN)
      {
         return true;
      }

      if(!preValidate)
      {
         OnDroppedGridObjectValidationFailed(droppedGridObject);
      }
      return false;
   }

   /// <summary>
   /// Each timer's m_OnDone is cleared before Stop, so no stale callback remains on a timer once
   /// the step is over.
   /// </summary>
   protected virtual void EndFtuxBehaviour()
   {
      m_DragHintWaitTimer.m_OnDone = null;
      m_DragHintWaitTimer.Stop();
      
      m_WaitTimer.m_OnDone = null;
      m_WaitTimer.Stop();
      
      m_TapHintWaitTimer.m_OnDone = null;
      m_TapHintWaitTimer.Stop();

      if(m_OnBehaviourEnded != null)
      {
         m_OnBehaviourEnded(m_NextFtuxType);
      }
   }

   /// <summary>
   /// Returns early while a voice-over is playing or less than 10 seconds after the last fail line.
   /// Example: a failure at Time.time 25 after a message at 18 does nothing, because 7 &lt; 10.
   /// Otherwise any earlier fail coroutine is stopped before a new one starts.
   /// </summary>
   protected virtual void OnDroppedGridObjectValidationFailed(GridObject droppedGridObject)
   {
      if(Time.time - m_LastTimeFailMessagePlayed < FAIL_MESSAGE_VO_REPEAT_DELAY || VOController.IsPlaying)
      {
         return;
      }

      m_LastTimeFailMessagePlayed = Time.time;
      if(m_FailMessageCoroutine != null)
      {
         StopCoroutine(m_FailMessageCoroutine);
      }
      m_FailMessageCoroutine = this.StartStoppableCoroutine(PlayFailMessage(droppedGridObject), true);
   }

   protected virtual IEnumerator PlayFailMessage(GridObject droppedGridObject)
   {
      VOController.PlayVoiceOver("FTUX_FAIL_RANDOM");
      yield return new WaitForSeconds(SECOND_FAIL_MESSAGE_DELAY);
      // The tray is read after the wait, so it reflects the tray open at that moment, not the one
      // open at drop time.
      if(TRAY_TYPE_TO_FAIL_VO_NAME_DICTIONARY.ContainsKey(ToolProvider.GetGameUIController().CurrentTrayID))
      {
        VOController.PlayVoiceOver(TRAY_TYPE_TO_FAIL_VO_NAME_DICTIONARY[ToolProvider.GetGameUIController().CurrentTrayID]);
      }      

      m_FailMessageCoroutine = null;
   }

   /// <summary>
   /// Loads the object, attaches it to the current builder mode and places it at spawnPosition. It
   /// then marks the object as dragged and feeds it a touch-ended event at that point's screen
   /// position, as if a drag there had just finished.
   /// </summary>
   protected virtual GridObject SpawnGridObject(string gridObjectName, string prefabPath, Vector3 spawnPosition)
   {
      GridObject loadedObject = BuilderItemLoader.LoadGridObject(gridObjectName, prefabPath, false);
      loadedObject.BuilderMode = ToolProvider.GetCurrentBuilderMode();
      loadedObject.ForceInit();
      loadedObject.transform.position = spawnPosition;
      loadedObject.IsDragged = true;
      TouchEvent touchEvent = new TouchEvent();
      Vector3 screenPoint = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.WorldToScreenPoint(spawnPosition);
      touchEvent.position = new Vector2(screenPoint.x, screenPoint.y);
      loadedObject.OnTouchEnded(touchEvent);
      // Scale starts at zero so the tween grows it to one over 0.3 s; a 0.6 s punch of up to 0.35
      // per axis follows.
      loadedObject.transform.localScale = Vector3.zero;
      Sequence s = DOTween.Sequence();
      s.Append(loadedObject.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad));
      s.Append(loadedObject.transform.DOPunchScale(Vector3.one * 0.35f, 0.6f, 3, 0.1f));
      return loadedObject;
   }

   /// <summary>
   /// Uses only the first tile data flagged m_SpawnGearAtTile, and passes its m_Index, not its list
   /// position, to the gear spawner. When no entry is flagged, no gear is spawned.
   /// </summary>
   protected virtual void SpawnGearAtTile(List<Global.FTUXData.FtuxTileData> tileDatas)
   {
      int indexOfFtuxTile = -1;
      for (int i = 0; i < tileDatas.Count; i++)
      {
         if(tileDatas[i].m_SpawnGearAtTile)
         {
            indexOfFtuxTile = tileDatas[i].m_Index;
            break;
         }
      }

      if(indexOfFtuxTile != -1)
      {
         ToolProvider.GetCurrentBuilderMode().GearSpawner.SpawnGearAtTile(indexOfFtuxTile);
      }
   }

   /// <summary>
   /// Turns touch handling back on for the shared TouchManager.
   /// </summary>
   protected void ActivateTouch()
   {
      SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
   }
}
