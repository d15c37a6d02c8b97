/*
 * Keeps the lists of trains on the track, trains on the grid and drivers, and moves the trains: on
 * each LateUpdate, unless movement is frozen or the game is paused, the SpeedController moves the
 * on-track trains by the current speed times the frame time. The add and remove methods skip
 * duplicates and send the engine ids of both lists to observers; the add methods and
 * RemoveTrainOnGrid skip this for wagons. Speed changes go through SetTargetSpeed, which pauses or
 * resumes action animations and adjusts the moving-train sound; the UI-update variant first sends
 * the new speed to observers.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.Extensions;


public class TrainController : Subject
{
    /// <summary>
    /// Notification keys that observers match on: the track and grid keys carry a list of engine
    /// ids, the speed key carries the new speed, and the removal key carries the name built by
    /// NotifyObserversTrainRemove.
    /// </summary>
    public const string TRAINS_ON_TRACK_UPDATED_KEY = "TrainsOnTrackUpdated";
    public const string TRAINS_ON_GRID_UPDATED_KEY = "TrainOnGridUpdated";
    public const string TRAIN_REMOVED = "TrainRemoved";
    public const string TRAIN_SPEED_CHANGED_KEY = "TrainsSpeedChanged";

    [Header("Components")]
    [SerializeField]
    private SpeedController m_SpeedController = null;

    private float m_CurrentSpeed = 0;
    /// <summary>
    /// StopTrainMovement sets this and ResumeTrainMovement clears it; it halts movement in
    /// LateUpdate only and leaves the stored speed unchanged.
    /// </summary>
    private bool m_IsFrozen = false;

    /// <summary>
    /// Only these trains are moved each frame; the lookups by id or by GameObject search
    /// m_TrainsOnGrid instead.
    /// </summary>
    private List<BasicTrain> m_TrainsOnTrack = new List<BasicTrain>();
    private List<BasicTrain> m_TrainsOnGrid = new List<BasicTrain>();
    /// <summary>
    /// Only RegisterDriver and UnregisterDriver change this list, and Initialize leaves it as it
    /// is.
    /// </summary>
    private List<BasicTrain> m_Drivers = new List<BasicTrain>();

    public List<GameEnums.eEngineId> EnginesOnGridIds
    {
        get
        {
            // Each read builds a new list in one full pass, so callers may keep or change the
            // result; only Engine entries contribute.
            List<GameEnums.eEngineId> engineIds = new List<GameEnums.eEngineId>();
            for (int i = 0; i < m_TrainsOnGrid.Count; i ++)
            {
                if (m_TrainsOnGrid[i] is Engine)
                {
                    engineIds.Add((m_TrainsOnGrid[i] as Engine).EngineId);
                }
            }
            return engineIds;
        }
    }

    public List<GameEnums.eEngineId> EnginesOnTrackIds
    {
        get
        {
            List<GameEnums.eEngineId> engineIds = new List<GameEnums.eEngineId>();
            for (int i = 0; i < m_TrainsOnTrack.Count; i ++)
            {
                if (m_TrainsOnTrack[i] is Engine)
                {
                    engineIds.Add((m_TrainsOnTrack[i] as Engine).EngineId);
                }
            }
            return engineIds;
        }
    }
    
    public int NumbreEnginOnGrid
    {
        get
        {
            int numbreEngine = 0;
            for (int i = 0; i < m_TrainsOnGrid.Count; i++)
            {
                if (m_TrainsOnGrid[i] != null && m_TrainsOnGrid[i] is Engine)
                {
                    numbreEngine ++;
                }
            }

            return numbreEngine;
        }
    }
    
    public int NumbreWagonOnGrid
    {
        get
        {
            int numbreWagon = 0;
            for (int i = 0; i < m_TrainsOnGrid.Count; i++)
            {
                if (m_TrainsOnGrid[i] != null && m_TrainsOnGrid[i] is Wagon)
                {
                    numbreWagon ++;
                }
            }

            return numbreWagon;
        }
    }

    /// <summary>
    /// This returns the live list, not a copy, so changes made by callers reach the controller.
    /// </summary>
    public List<BasicTrain> TrainsOnGrid
    {
        get
        {
            return m_TrainsOnGrid;
        }
    }

    public List<BasicTrain> TrainsOnTrack
    {
        get
        {
            return m_TrainsOnTrack;
        }
    }

    public float CurrentSpeed
    {
        get
        {
            return m_CurrentSpeed;
        }
    }
    protected void LateUpdate()
    {
        if (!m_IsFrozen)
        {
            if (!PauseManager.Instance.IsPaused)
            {
                // The per-frame distance is speed times deltaTime; for example, a speed of 2 at
                // 0.016 s per frame moves the drivers 0.032.
                m_SpeedController.MoveDrivers(m_TrainsOnTrack, m_CurrentSpeed * Time.deltaTime);
            }
        }


    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_TrainsOnTrack != null)
        {
            m_TrainsOnTrack.Clear();
            m_TrainsOnTrack = null;
        }

        if (m_TrainsOnGrid != null)
        {
            m_TrainsOnGrid.Clear();
            m_TrainsOnGrid = null;
        }

        if (m_Drivers != null)
        {
            m_Drivers.Clear();
            m_Drivers = null;
        }
    }

    public void Initialize()
    {
        // The speed is zeroed before the lists are cleared, so the speed handling still sees, and
        // pauses, the trains that were on the track.
        SetTargetSpeedWithUIUpdate(0);
        m_TrainsOnTrack.Clear();
        m_TrainsOnGrid.Clear();
    }

    public void StopTrainMovement()
    {
        m_IsFrozen = true;
    }

    public void ResumeTrainMovement()
    {
        m_IsFrozen = false;
    }

    public void AddTrain(BasicTrain train)
    {
        // Only the first addition of a train marks a train as placed this session, records the
        // time and starts the gear spawner timer; adding the same train again skips these steps.
        if (!m_TrainsOnTrack.Contains(train))
        {
            m_TrainsOnTrack.Add(train);
            
            Global.VOData.TRAIN_PLACED_THIS_SESSION = true;
            Global.VOData.FIRST_TRAIN_PLACED_TIME = Time.time;

            ToolProvider.GetCurrentBuilderMode().GearSpawner.StartTimer();
        }

        // Wagons add nothing to the engine-id lists, so they send no broadcast; a non-wagon still
        // sends one even when it was already in the list.
        if (train as Wagon == null)
        {
            NotifyObserversOnTrainListUpdate();
        }
    }

    public void RemoveTrain(BasicTrain train)
    {
        if (m_TrainsOnTrack.Contains(train))
        {
            m_TrainsOnTrack.Remove(train);
        }

        // Once the last train leaves the track, the speed drops to zero with a UI broadcast.
        if (m_TrainsOnTrack.Count <= 0)
        {
            SetTargetSpeedWithUIUpdate(0);
        }
        
        // Unlike the add methods and RemoveTrainOnGrid, this removal broadcasts for wagons too.
        NotifyObserversOnTrainListUpdate();
    }

    public void AddTrainOnGrid(BasicTrain engine, bool consideredAsPreplaced = false)
    {
        if (!m_TrainsOnGrid.Contains(engine))
        {
            m_TrainsOnGrid.Add(engine);
        }
        
        if (engine as Wagon == null)
        {
            NotifyObserversOnTrainListUpdate();
        }
    }

    public void RemoveTrainOnGrid(BasicTrain train)
    {
        if (m_TrainsOnGrid.Contains(train))
        {
            m_TrainsOnGrid.Remove(train);
        }

        if (train as Wagon == null)
        {
            NotifyObserversOnTrainListUpdate();
        }
    }

    public void SetTargetSpeedNoUIUpdate(float speed)
    {
        SetTargetSpeed(speed);
    }

    public void SetTargetSpeedWithUIUpdate(float speed)
    {
        // Observers receive the new speed before it is applied.
        NotifyObservers(new sNotification(TRAIN_SPEED_CHANGED_KEY, new object[] { speed }));
        SetTargetSpeed(speed);
    }

    public BasicTrain GetTrain(GameObject obj)
    {
        // Only the grid list is searched, matching on the component's GameObject; the first match
        // is returned, or null if none matches.
        for (int i = 0; i < m_TrainsOnGrid.Count; i ++)
        {
            if (m_TrainsOnGrid[i] != null && m_TrainsOnGrid[i].gameObject == obj)
            {
                return m_TrainsOnGrid[i];
            }
        }

        return null;
    }

    public Engine GetEngineById(GameEnums.eEngineId trainId)
    {
        for (int i = 0; i < m_TrainsOnGrid.Count; i ++)
        {
            if (m_TrainsOnGrid[i] is Engine && ((Engine)m_TrainsOnGrid[i]).EngineId == trainId)
            {
                return (Engine)m_TrainsOnGrid[i];
            }
        }

        return null;
    }

    public void RegisterDriver(BasicTrain driver)
    {
        if (!m_Drivers.Contains(driver))
        {
            m_Drivers.Add(driver);
        }
    }

    public void UnregisterDriver(BasicTrain driver)
    {
        if (m_Drivers.Contains(driver))
        {
            m_Drivers.Remove(driver);
        }
    }

    public BasicTrain GetTrainOnTrack(GameEnums.eEngineId engineId)
    {
        for (int i = 0; i < m_TrainsOnTrack.Count; i ++)
        {
            if ((m_TrainsOnTrack[i] is Engine) && (m_TrainsOnTrack[i] as Engine).EngineId == engineId)
            {
                return m_TrainsOnTrack[i];
            }
        }

        return null;
    }
    
    public void RemoveEngineFromGrid(GameEnums.eEngineId engineId)
    {
        // Nothing happens if no engine with this id is on the grid.
        if (EnginesOnGridIds.Contains(engineId))
        {
            Engine engine = GetEngineById(engineId);
            // The grid object is read before the engine is removed from both lists, and it is then
            // told to start deleting itself.
            GridObjectVehicle gridObj = engine.GridObject;
            
            RemoveTrain(engine);
            RemoveTrainOnGrid(engine);
            gridObj.StartDeletionProcess(true);
        }
    }

    /// <summary>
    /// Sends the on-track engine ids first and then, unless onTrackOnly is set, the on-grid engine
    /// ids under the second key.
    /// </summary>
    public void NotifyObserversOnTrainListUpdate(bool onTrackOnly=false)
    {
        sNotification notif = new sNotification();
        notif.Key = TRAINS_ON_TRACK_UPDATED_KEY;
        notif.args = new object[] { EnginesOnTrackIds };
        NotifyObservers(notif);

        if (!onTrackOnly)
        {
            notif.Key = TRAINS_ON_GRID_UPDATED_KEY;
            notif.args = new object[] { EnginesOnGridIds };
            NotifyObservers(notif);
        }
    }

    public void NotifyObserversTrainRemove(string engineId)
    {
        sNotification notif = new sNotification();
        notif.Key = TRAIN_REMOVED;
        // The id string goes through EnumToAssetName before it is sent.
        notif.args = new object[] { engineId.ToString().EnumToAssetName() };
        NotifyObservers(notif);
    }

    public int GetTrainLength(BasicTrain train)
    {
        if (train != null)
        {
            return train.GetTrainLength();
        }
        
        return 0;
    }

    public BasicTrain GetFrontTrain(BasicTrain train)
    {
        return train.GetFrontTrain();
    }

    public List<BasicTrain> GetDrivers()
    {
        return m_Drivers;
    }

    public bool IsTrainOnTrack(TrackPath track)
    {
        for (int i = 0; i < m_TrainsOnTrack.Count; i++)
        {
            if (m_TrainsOnTrack[i].CurrentTrackPath == track)
            {
                return true;
            }
        }

        return false;
    }

    public void CleanUp()
    {
        // The loop walks backward so the indices still to visit stay valid if destroying a grid
        // object removes that train from this list.
        for (int i = m_TrainsOnGrid.Count - 1; i >= 0; i--)
        {
            if (m_TrainsOnGrid[i] != null)
            {
                // Wagons, and trains in the TURN, CRASHED or ACTION state, have their grid objects
                // destroyed; trains in any other state are kept.
                if (m_TrainsOnGrid[i] is Wagon)
                {
                    m_TrainsOnGrid[i].GridObject.DestroyGridObject();
                    continue;
                }

                if (m_TrainsOnGrid[i].CurrentState == BasicTrain.eTrainState.TURN)
                {
                    m_TrainsOnGrid[i].GridObject.DestroyGridObject();
                    continue;
                }

                if (m_TrainsOnGrid[i].CurrentState == BasicTrain.eTrainState.CRASHED)
                {
                    m_TrainsOnGrid[i].GridObject.DestroyGridObject();
                    continue;
                }
                
                if (m_TrainsOnGrid[i].CurrentState == BasicTrain.eTrainState.ACTION)
                {
                    m_TrainsOnGrid[i].GridObject.DestroyGridObject();
                    continue;
                }
            }
        }

        // The same rules are then applied to the trains on the track.
        for (int i = m_TrainsOnTrack.Count - 1; i >= 0; i--)
        {
            if (m_TrainsOnTrack[i] != null)
            {
                if (m_TrainsOnTrack[i] is Wagon)
                {
                    m_TrainsOnTrack[i].GridObject.DestroyGridObject();
                    continue;
                }

                if (m_TrainsOnTrack[i].CurrentState == BasicTrain.eTrainState.TURN)
                {
                    m_TrainsOnTrack[i].GridObject.DestroyGridObject();
                    continue;
                }

                if (m_TrainsOnTrack[i].CurrentState == BasicTrain.eTrainState.CRASHED)
                {
                    m_TrainsOnTrack[i].GridObject.DestroyGridObject();
                    continue;
                }
                
                if (m_TrainsOnTrack[i].CurrentState == BasicTrain.eTrainState.ACTION)
                {
                    m_TrainsOnTrack[i].GridObject.DestroyGridObject();
                    continue;
                }
            }
        }
    }

    public void ManageTrainsMovingSFX()
    {
        // Sound plays only while the speed is above zero and at least one engine is on the track;
        // otherwise a count of 0 is passed.
        if (m_CurrentSpeed > 0 && EnginesOnTrackIds.Count > 0)
        {
            // Navigation mode passes one train at full volume, AR mode one train at half volume,
            // and other modes the engine count at full volume; for example, three engines on the
            // track in build mode pass 3 and 1.0.
            if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
            {
                Global.SFXData.AdjustTrainNavigationSFXVolume(1, 1.0f);
            }
            else if (ToolProvider.GetGameUIController() != null && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.AR_MODE)
            {
                Global.SFXData.AdjustTrainNavigationSFXVolume(1, 0.5f);
            }
            else
            {
                Global.SFXData.AdjustTrainNavigationSFXVolume(EnginesOnTrackIds.Count, 1.0f);
            }
        }
        else
        {
            Global.SFXData.AdjustTrainNavigationSFXVolume(0, 1.0f);
        }
    }

    public void RefreshTrainsCurrentTracks()
    {
        for (int i = 0; i < m_TrainsOnGrid.Count; i ++)
        {
            if (m_TrainsOnGrid[i] != null)
            {
                m_TrainsOnGrid[i].RefreshCurrentTrack();
            }
        }
    }

    private void SetTargetSpeed(float speed)
    {
        m_CurrentSpeed = speed;

        // A speed of exactly zero pauses the animations of trains in the ACTION state; any other
        // value, negative ones included, resumes them.
        if (m_CurrentSpeed == 0)
        {
            for (int i = 0; i < TrainsOnTrack.Count; i++)
            {
                BasicTrain train = TrainsOnTrack[i];

                if (train != null && train.TrainAnimationController != null && train.CurrentState == BasicTrain.eTrainState.ACTION)
                {
                    train.TrainAnimationController.PauseAnimation();
                }
            }
        }
        else
        {
            for (int i = 0; i < TrainsOnTrack.Count; i++)
            {
                BasicTrain train = TrainsOnTrack[i];
                if (train != null && train.TrainAnimationController != null && train.CurrentState == BasicTrain.eTrainState.ACTION)
                {
                    train.TrainAnimationController.ResumeAnimation();
                }
            }
        }

        // The sound is adjusted here only in build, navigation and showcase modes; in other modes,
        // AR included, it is left as it was.
        if (ToolProvider.GetGameUIController() != null)
        {
            if (ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE ||
                ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE ||
                ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.SHOW_CASE_MODE)
            {
                ManageTrainsMovingSFX();
            }
        }
    }
}
