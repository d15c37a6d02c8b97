/*
 * Drives a track-laying tutorial step. Initialize stops the train, loads this step's tile data
 * and, after a 0.35 second timer, calls OnTrayRefreshed, which starts a coroutine that can spawn a
 * gear, places a ghost track on each listed tile and then opens the track tray with hints. Each
 * valid drop of a matching piece on a ghosted tile removes that ghost from the shared tile-index
 * dictionary and moves the current step to the next ghosted tile. Once no ghosts remain, the train
 * starts and the tray closes. Finishing the gear collection then ends the behaviour.
 */
using TelraTia.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BaseTrackDragFtuxBehaviour : BaseDragItemFtuxBehaviour
{
    /// <summary>
    /// Maps each tutorial type to the voice-over played right after its gear spawns. Types with no
    /// entry wait the fixed post-gear time.
    /// </summary>
    protected static readonly Dictionary<GameEnums.eBuilderModeFTUXType, string> FTUX_TYPE_TO_GEAR_SPAWN_VO = new Dictionary<GameEnums.eBuilderModeFTUXType, string>()
    {
        { GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS, "FTUX_GEAR1_SEQUENCE"},
        { GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS, "FTUX_GEAR2_APPEARS"},
        { GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS, "FTUX_GEAR3_APPEARS"}
    };

    /// <summary>
    /// Upper bound on the wait after the gear voice-over starts. A 3 second clip waits 1 second; a
    /// 0.6 second clip waits 0.6 seconds.
    /// </summary>
    protected const float POST_GEAR_SPAWN_WAIT_TIME = 1f;

    /// <summary>
    /// Index into m_FtuxTileDatas of the first entry whose tile still holds a ghost. The drag hint
    /// reads it, so it must stay in range.
    /// </summary>
    protected int m_CurrentTileDataStep = 0;
    protected List<Global.FTUXData.FtuxTileData> m_FtuxTileDatas = new List<Global.FTUXData.FtuxTileData>();
    /// <summary>
    /// Tile index to the ghost placed there. A key leaves when the matching piece is dropped, so an
    /// empty dictionary means every listed tile is done. Add throws if the tile data lists one tile
    /// index twice.
    /// </summary>
    protected Dictionary<int, GridObject> m_TileIndexToGhostModeGridObjects = new Dictionary<int, GridObject>();
    /// <summary>
    /// Read only when the spawn coroutine starts, so subclasses must set it before that point.
    /// </summary>
    protected bool m_SpawnGearFirst = true;

    protected Coroutine m_CompleteGhostPathCoroutine = null;

    protected override void OnDestroy()
    {
        if (m_FtuxTileDatas != null)
        {
            m_FtuxTileDatas.Clear();
            m_FtuxTileDatas = null;
        }

        if (m_TileIndexToGhostModeGridObjects != null)
        {
            m_TileIndexToGhostModeGridObjects.Clear();
            m_TileIndexToGhostModeGridObjects = null;
        }

        base.OnDestroy();
    }

    protected override void Update()
    {
        base.Update();

        // Runs only while this tutorial is the active one and a builder mode with a train
        // controller exists.
        if (m_FtuxController != null && m_FtuxController.CurrentFtuxType == m_FtuxType && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
        {
            TrainController trainController = ToolProvider.GetCurrentBuilderMode().TrainController;

            // While the train is moving, any engine on the track that has not physically moved is
            // snapped to the nearest track every frame.
            if (trainController.CurrentSpeed > 0 && trainController.EnginesOnTrackIds.Count > 0)
            {
                List<GameEnums.eEngineId> engineIdsOnTrack = trainController.EnginesOnTrackIds;
                for (int i = 0; i < engineIdsOnTrack.Count; i++)
                {
                    Engine engine = trainController.GetEngineById(engineIdsOnTrack[i]);
                    if (engine != null && engine.HasTrainPhysicallyMoved == false)
                    {
                        engine.GridObject.SnapVehicleToNearestTrack();
                    }
                }
            }
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        m_TrayItemShakeHintTimer.Stop();
        StopDragHint();
        // Touches stay off until the ghost-spawn coroutine finishes.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

        m_FtuxTileDatas = Global.FTUXData.GetFtuxTileDataByFtuxType(m_FtuxType);
        m_CurrentTileDataStep = 0;
        m_TileIndexToGhostModeGridObjects.Clear();
        // Paired with the unsubscribe in EndFtuxBehaviour, so gear completion ends only this
        // behaviour.
        ToolProvider.GetCurrentBuilderMode().GearController.m_OnCollectionSequenceDone += OnGearCollectionDone;

        ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0f);
        ToolProvider.GetGameUIController().TrayController.CloseTray();
        ToolProvider.GetGameUIController().TrayTabsController.CloseTabsPanel();

        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        // OnTrayRefreshed is reached through this timer rather than through a tray event.
        m_WaitTimer.m_OnDone = OnTrayRefreshed;
        m_WaitTimer.Start(0.35f);
    }

    public override bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
    {
        // The unlocked engine is accepted anywhere, with no tile check.
        if (droppedGridObject is GridObjectVehicle && (droppedGridObject as GridObjectVehicle).Train.TrainId == Global.FTUXData.m_UnlockedTrainName.AssetNameToEnum<GameEnums.eEngineId>())
        {
            return true;
        }
        else
        {
            Tile snappedTile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(droppedGridObject.transform.position);
            if (snappedTile != null)
            {
                for (int i = 0; i < m_FtuxTileDatas.Count; i++)
                {
                    // A drop counts only if the tile index, the piece id and a still-present ghost
                    // all match one entry.
                    if (snappedTile.TileIndex == m_FtuxTileDatas[i].m_Index && droppedGridObject.ObjectID == m_FtuxTileDatas[i].m_GridObjectName && m_TileIndexToGhostModeGridObjects.ContainsKey(snappedTile.TileIndex))
                    {
                        // On a pre-validation pass the result is reported without changing any
                        // state.
                        if (preValidate == false)
                        {
                            GridObject ghostModeGridObject = m_TileIndexToGhostModeGridObjects[snappedTile.TileIndex];
                            Destroy(ghostModeGridObject.gameObject);
                            // The ghost must leave the dictionary before the availability update
                            // and the step search, because both read the remaining keys.
                            m_TileIndexToGhostModeGridObjects.Remove(snappedTile.TileIndex);

                            UpdateItemAvailability(droppedGridObject.ObjectID);
                            // A false result means no ghosts remain. If ghosts remain but the
                            // matched entry is the last in the list, the subclass hook runs
                            // instead. For example, with three entries, placing entry 2 while
                            // entry 0 is still a ghost calls OnTracksCompleteClever.
                            if (FindAndAssignNextTileDataStep() == false)
                            {
                                OnTracksCompleted();
                            }
                            else if (i == m_FtuxTileDatas.Count - 1)
                            {
                                OnTracksCompleteClever();
                            }

                            m_ShouldPlayFirstHint = false;
                        }

                        return true;
                    }
                }
            }
        }

        return base.ValidateDroppedGridObject(droppedGridObject, preValidate);
    }

    public void SetGhostTilesHighlight(string gridObjectId, bool isActivated)
    {
        // Copies the values to a list before walking them.
        List<GridObject> gridObjectsInGhostMode = m_TileIndexToGhostModeGridObjects.Values.ToList();
        for (int i = 0; i < gridObjectsInGhostMode.Count; i++)
        {
            if (gridObjectsInGhostMode[i].ObjectID == gridObjectId)
            {
                gridObjectsInGhostMode[i].SetGhostHighlight(isActivated);
            }
        }
    }

    public void DestroyAllFtuxGhostTracks()
    {
        if (m_TileIndexToGhostModeGridObjects.Count > 0)
        {
            // Copies the values before destroying, then clears the map, so no stale entries stay.
            List<GridObject> gridObjectsInGhostMode = m_TileIndexToGhostModeGridObjects.Values.ToList();
            for (int i = 0; i < gridObjectsInGhostMode.Count; i++)
            {
                gridObjectsInGhostMode[i].DestroyGridObject();
            }

            m_TileIndexToGhostModeGridObjects.Clear();
        }
    }

    protected virtual bool ShouldTraySelfRefresh()
    {
        // True once another tutorial step has been completed this session. The result is passed to
        // SwitchToTab when the tray opens.
        if (m_FtuxController.LastCompletedFtuxBehaviourTypeThisGameSession != GameEnums.eBuilderModeFTUXType.NONE)
        {
            return true;
        }

        return false;
    }

    protected virtual void OnTrayRefreshed()
    {
        // Removing a handler that was never added is a no-op for a C# event, so this is harmless
        // when reached through the timer.
        ToolProvider.GetGameUIController().TrayController.OnTrayRefreshed -= OnTrayRefreshed;
        this.StartStoppableCoroutine(SpawnGhostModeGridObjectsWithTileData(m_FtuxTileDatas, m_SpawnGearFirst), true);
    }

    protected virtual IEnumerator SpawnGhostModeGridObjectsWithTileData(List<Global.FTUXData.FtuxTileData> tiles, bool spawnGearAtBeginning)
    {
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        if (spawnGearAtBeginning)
        {
            // The gear always uses m_FtuxTileDatas, even when a different list is passed as tiles.
            SpawnGearAtTile(m_FtuxTileDatas);
            yield return new WaitForSeconds(1.5f);

            if (FTUX_TYPE_TO_GEAR_SPAWN_VO.ContainsKey(m_FtuxType))
            {
                VOController.StopAllVoiceOvers();
                VOController.PlayVoiceOver(FTUX_TYPE_TO_GEAR_SPAWN_VO[m_FtuxType]);
                float waitTime = VOController.GetClipLength(FTUX_TYPE_TO_GEAR_SPAWN_VO[m_FtuxType]);
                if (waitTime > POST_GEAR_SPAWN_WAIT_TIME)
                {
                    waitTime = POST_GEAR_SPAWN_WAIT_TIME;
                }
                yield return new WaitForSeconds(waitTime);
            }
            else
            {
                yield return new WaitForSeconds(POST_GEAR_SPAWN_WAIT_TIME);
            }
        }
        else
        {
            yield return new WaitForSeconds(POST_GEAR_SPAWN_WAIT_TIME);
        }

        // The camera fits the already snapped objects plus every ghost spawned so far. This lets
        // the view widen as each track appears.
        List<GridObject> snappedGridObjectsWithGhostMode = new List<GridObject>();
        snappedGridObjectsWithGhostMode.AddRange(ToolProvider.GetCurrentBuilderMode().SnapGridObjects);
        for (int i = 0; i < tiles.Count; i++)
        {
            GridObject spawnedGridObject = SpawnGhostModeGridObjectAtTile(tiles[i].m_GridObjectName, Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRACK].PrefabFolderPath, tiles[i].m_Index);
            // Dictionary.Add throws on a tile index already present.
            m_TileIndexToGhostModeGridObjects.Add(tiles[i].m_Index, spawnedGridObject);
            
            snappedGridObjectsWithGhostMode.Add(spawnedGridObject);
            ToolProvider.GetCurrentBuilderMode().BuilderCamera.UpdateCamera(snappedGridObjectsWithGhostMode);

            // With a gear, a 2 second voice-over and three tiles, the tray opens after about 1.5 +
            // 1 + 3 × 0.15 = 2.95 seconds.
            yield return new WaitForSeconds(0.15f);
        }

        OpenTray();

        // play the drag hint after delay
        StartDragHint();
        // The first shake hint is scheduled 1.5 seconds after the tray opens.
        m_FirstShakeHintWaitTime = 1.5f;
        m_TrayItemShakeHintTimer.Stop();
        m_TrayItemShakeHintTimer.IsHandlingPauseManager = true;
        m_TrayItemShakeHintTimer.m_OnDone = OnShakeTimerDone;
        m_TrayItemShakeHintTimer.Start(m_FirstShakeHintWaitTime);
        // Touches are turned back on only after every ghost exists, so no drop can happen against
        // a partial dictionary.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
        ToolProvider.GetCurrentBuilderMode().IsCameraAutoZooming = true;
    }

    protected virtual GridObject SpawnGhostModeGridObjectAtTile(string name, string prefabPath, int tileIndex)
    {
        // The ghost takes the world position of the tile with that index.
        return SpawnGhostModeGridObject(name, prefabPath, ToolProvider.GetCurrentBuilderMode().GetTileByIndex(tileIndex).transform.position);
    }

    protected virtual void OpenTray()
    {
        // Locks all tab panels, then unlocks only the track tab, so the player can pick only track
        // pieces.
        ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        ToolProvider.GetGameUIController().TrayTabsController.UnlockTabPanel(GameEnums.eGridObjectType.TRACK);
        ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
        ToolProvider.GetGameUIController().TrayTabsController.SwitchToTab(GameEnums.eGridObjectType.TRACK, false, ShouldTraySelfRefresh());
        ToolProvider.GetGameUIController().TrayController.OpenTray();
        ToolProvider.GetGameUIController().TrayTabsController.OpenTabsPanel();
    }

    protected virtual GridObject SpawnGhostModeGridObject(string gridObjectName, string prefabPath, Vector3 spawnPosition)
    {
        GridObject trackGridObject = BuilderItemLoader.LoadGridObject(gridObjectName, prefabPath, false);
        trackGridObject.BuilderMode = ToolProvider.GetCurrentBuilderMode();
        // The ghost state is set before the piece is positioned and loaded onto the grid.
        trackGridObject.SetToGhostState(); 
        trackGridObject.transform.position = spawnPosition;
        trackGridObject.LoadToGrid(false, false);

        AudioManager.Instance.PlayTileDroppingSFXAtPosition(spawnPosition);

        return trackGridObject;
    }

    protected virtual void OnTracksCompleted()
    {
        // A target speed above zero lets Update snap the engines that have not moved yet.
        ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2f);
        StopDragHint();

        ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
        ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
        ToolProvider.GetGameUIController().TrayController.CloseTray();

        VOController.PlayCheerVo(true);
    }

    /// <summary>
    /// for FTUX that have more item to place after completing track and triggers complete
    /// </summary>
    protected virtual void OnTracksCompleteClever()
    {
    }

    protected virtual void OnGearCollectionDone()
    {
        // gears should start animating at this point
        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = EndFtuxBehaviour;
        // A short delay before ending the behaviour. The pause manager can hold this timer.
        m_WaitTimer.Start(0.25f);
    }

    protected virtual bool FindAndAssignNextTileDataStep()
    {
        // Searches in list order, not drop order. On a false result the step keeps its old value.
        for (int i = 0; i < m_FtuxTileDatas.Count; i++)
        {
            if (m_TileIndexToGhostModeGridObjects.ContainsKey(m_FtuxTileDatas[i].m_Index) == true)
            {
                m_CurrentTileDataStep = i;
                return true;
            }
        }

        return false;
    }

    protected virtual void UpdateItemAvailability(string itemId)
    {
        BuilderScrollItemController builderScrollItemController = ToolProvider.GetGameUIController().TrayController.ScrollItemController;
        bool isAvailable = false;
        List<int> gridObjectsInGhostModeKeys = m_TileIndexToGhostModeGridObjects.Keys.ToList();
        for (int i = 0; i < gridObjectsInGhostModeKeys.Count; i++)
        {
            // isAvailable ends true when any remaining ghost still needs this piece id.
            if (m_TileIndexToGhostModeGridObjects[gridObjectsInGhostModeKeys[i]].ObjectID == itemId)
            {
                ToolProvider.GetGameUIController().TrayController.ScrollItemController.SetTrayItemAvailability(itemId, false);
                isAvailable = true;
                break;
            }
        }

        // Writes only when the tray's reported availability differs from the computed one.
        if (isAvailable != builderScrollItemController.GetTrayItemAvailability(itemId))
        {
            builderScrollItemController.SetTrayItemAvailability(itemId, isAvailable);
        }
    }

    protected override void OnDragHintTimerDone()
    {
        base.OnDragHintTimerDone();
        // Points the hint at the piece and tile of the current step. This indexes the list, so the
        // list must hold at least one entry.
        m_FtuxController.BulderScrollItemController.PlayDragHint(m_FtuxTileDatas[m_CurrentTileDataStep].m_GridObjectName, m_FtuxTileDatas[m_CurrentTileDataStep].m_Index, ActivateTouch);
    }

    protected override void EndFtuxBehaviour()
    {
        ToolProvider.GetCurrentBuilderMode().GearController.m_OnCollectionSequenceDone -= OnGearCollectionDone;

        base.EndFtuxBehaviour();
    }

    protected virtual IEnumerator CompleteGhostPath()
    {
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        // Places a real piece every second at the next ghosted tile. The loop ends only when those
        // tiles leave the dictionary, which in this class happens in ValidateDroppedGridObject.
        while (FindAndAssignNextTileDataStep() == true)
        {
            yield return new WaitForSeconds(1f);
            SpawnGridObject(m_FtuxTileDatas[m_CurrentTileDataStep].m_GridObjectName, CollectionData.GetPrefabPathForItem(m_FtuxTileDatas[m_CurrentTileDataStep].m_GridObjectName), ToolProvider.GetCurrentBuilderMode().GetTileByIndex(m_FtuxTileDatas[m_CurrentTileDataStep].m_Index).transform.position);
        }

        // Cleared when the loop ends, so a null value shows that no completion run is active.
        m_CompleteGhostPathCoroutine = null;
    }

    protected override void TryOpenFtuxProgressionPanel()
    {
        // override to ensure the panel doesn't open
        // panel will not be needed as unlocking a new track type isn't determinable by number of SnappedObjects
    }

    protected override void PlayTrayItemHint()
    {
        // override because we want to highlight ALL the track pieces in their Ghost Mode state, not just one
        if (ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType.ContainsKey(GameEnums.eGridObjectType.TRACK))
        {
            List<string> gridObjectIds = new List<string>();
            // Gathers each distinct id of the remaining ghosts, skipping null entries, and
            // replaces the track shake-hint list with them.
            List<int> gridObjectsInGhostModeKeys = m_TileIndexToGhostModeGridObjects.Keys.ToList();
            for (int i = 0; i < gridObjectsInGhostModeKeys.Count; i++)
            {
                if (m_TileIndexToGhostModeGridObjects[gridObjectsInGhostModeKeys[i]] != null && !gridObjectIds.Contains(m_TileIndexToGhostModeGridObjects[gridObjectsInGhostModeKeys[i]].ObjectID))
                {
                    gridObjectIds.Add(m_TileIndexToGhostModeGridObjects[gridObjectsInGhostModeKeys[i]].ObjectID);
                }
            }

            ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType[GameEnums.eGridObjectType.TRACK] = gridObjectIds;
            ToolProvider.GetGameUIController().TrayController.ScrollItemController.PlayShakeHints();
        }
    }
}
