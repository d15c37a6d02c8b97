/*
 * Grid object for a train engine or wagon in the builder. Dropping it attaches the vehicle to a
 * track piece on the tile below and registers it with the builder mode's train controller; a drop
 * that finds no track removes the vehicle from the controller and starts deletion. The first drag
 * move after a touch begins detaches the vehicle from its train and track, and a touch end limits
 * the grid to three engines. InitializeTrain sets the id and caches renderers after loading.
 * Destroying an engine during some first-time-user steps spawns a replacement with the same id on
 * a random track piece.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;

public class GridObjectVehicle : GridObject
{
    /// <summary>
    /// Multipliers applied to the initial local scale when the vehicle is picked up; iPhone tray
    /// layout uses the larger one.
    /// </summary>
    private const float DEFAULT_TRAIN_SCALE = 1.5f;
    private const float IPHONE_TRAIN_SCALE = 2.0f;

    //------------------------------------------
    //          Vehicle related components
    //------------------------------------------
    [Header("Vehicle Related Components")]
    [SerializeField]
    protected BasicTrain m_Vehicle;

    [SerializeField]
    protected TrainBuilder m_TrainBuilder;
    /// <summary>
    /// Makes the detach sequence in OnTouchMoved run once per touch; OnTouchBegan resets it.
    /// </summary>
    private bool m_HandledTouchMoved;
    protected List<MeshRenderer> m_TrainRenderer = new List<MeshRenderer>();

    public BasicTrain Train
    {
        get { return m_Vehicle; }
    }

    public List<MeshRenderer> TrainRenderer
    {
        get { return m_TrainRenderer; }
    }

    public TrainBuilder TrainBuilder
    {
        get { return m_TrainBuilder; }
    }

    public bool HasTrainPhysicallyMoved
    {
        get
        {
            return m_Vehicle.HasTrainPhysicallyMoved;
        }
    }

    protected override void OnDestroy()
    {
        if (m_TrainRenderer != null)
        {
            m_TrainRenderer.Clear();
            m_TrainRenderer = null;
        }

        base.OnDestroy();
    }

    public override void DestroyGridObject()
    {
        // The id is read before the controller drops the vehicle so a replacement can reuse it.
        string id = m_Vehicle.TrainId;

        // Engines are removed both as trains and from the grid, while wagons are only removed from
        // the grid.
        if (m_Vehicle is Engine && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.NotifyObserversTrainRemove(m_Vehicle.TrainId);
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrain(m_Vehicle);
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrainOnGrid(m_Vehicle);

            // A replacement is spawned only while a first-time-user flow runs and its current step
            // is none of the three listed.
            if (ToolProvider.GetBuilderModeFtuxController() != null
                && ToolProvider.GetBuilderModeFtuxController().FtuxActivated
                && ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType != GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS
                && ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType != GameEnums.eBuilderModeFTUXType.PLACE_ENGINE
                && ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType != GameEnums.eBuilderModeFTUXType.NONE)
            {
                SpawnNewTrainOnGrid(id);
            }
        }
        else if (m_Vehicle is Wagon && ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrainOnGrid(m_Vehicle);
        }

        base.DestroyGridObject();
    }

    public void InitializeTrain(string trainId)
    {
        m_Vehicle.TrainId = trainId;
        m_TrainBuilder.Initialize(m_Vehicle.TrainId);
        // Passing true also collects renderers on inactive children.
        m_TrainRenderer = GetComponentsInChildren<MeshRenderer>(true).ToList();
    }

    public override bool SnapToGrid(bool movePiece = true, bool consideredAsPreplaced = false)
    {
        Tile tile = m_GridHandler.GetTileFromWorldPosition(transform.position);
        bool snapped = false;

        if (tile != null && tile.SnappedObject != null)
        {
            List<GridObjectComponent> componentList = tile.SnappedObject.GridObjectComponents;
            bool isWagon = (m_Vehicle as Wagon) != null;
            // A dragged wagon dropped on a spin-rail or ramp tile skips the track search, so
            // snapped stays false and the wagon is deleted, while an engine dropped there can
            // still attach.
            bool isOnBlackSpecialTile = tile.SnappedObject.GetGridComponent<SpinRailComponent>() != null || tile.SnappedObject.GetGridComponent<RampComponent>() != null;

            if (!IsDragged || !isWagon || !isOnBlackSpecialTile)
            {
                for (int i = 0; i < componentList.Count; i++)
                {
                    if (componentList[i] is TrackPieceComponent)
                    {
                        // StartDeletionProcess goes along as the callback, and only the first
                        // track piece in the component list is used.
                        m_Vehicle.AttachVehicleToTrack(componentList[i] as TrackPieceComponent, StartDeletionProcess);
                        snapped = true;
                        break;
                    }
                }
            }
        }

        // A successful snap registers the vehicle, triggers the drop physics and may send
        // telemetry; any failed snap unregisters and deletes it.
        if (snapped)
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.AddTrain(m_Vehicle);
            ToolProvider.GetCurrentBuilderMode().TrainController.AddTrainOnGrid(m_Vehicle, consideredAsPreplaced);
            m_Vehicle.PhysicComponent.TriggerSpecialPhysicsBehaviour("DroppedOnTrack");
            SendTelemetryEventItemUsed();
        }
        else
        {
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrain(m_Vehicle);
            ToolProvider.GetCurrentBuilderMode().TrainController.RemoveTrainOnGrid(m_Vehicle);
            StartDeletionProcess();
        }

        return snapped;
    }

    /// <summary>
    /// Unlike SnapToGrid, this neither registers nor deletes the vehicle and does nothing when no
    /// track piece is found.
    /// </summary>
    public void SnapVehicleToNearestTrack()
    {
        Tile tile = m_GridHandler.GetTileFromWorldPosition(transform.position);

        if (tile != null && tile.SnappedObject != null)
        {
            TrackPieceComponent trackPiece = tile.SnappedObject.GetGridComponent<TrackPieceComponent>();

            if (trackPiece != null)
            {
                m_Vehicle.AttachVehicleToTrack(trackPiece, null);
            }
        }
    }

    protected override void ScaleUpOnTouch()
    {
        // Stops repeat calls from setting the scale again. Example: an initial scale of (1,1,1) in
        // iPhone mode becomes (2,2,2).
        if (m_IsItemScaledUp == true)
        {
            return;
        }

        m_IsItemScaledUp = true;
        float targetScale = Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE ? IPHONE_TRAIN_SCALE : DEFAULT_TRAIN_SCALE;
        transform.localScale = m_InitialLocalScale * targetScale;
    }

    protected override void SendTelemetryEventItemUsed()
    {
        // Telemetry is sent only for the TRAIN type, after the saved FTUX_COMPLETED flag is set,
        // and while the current view is named GameScene.
        if (m_GridObjectType == GameEnums.eGridObjectType.TRAIN
            && SaveManager.Instance.Load("FTUX_COMPLETED", false)
            && !FlowManager.IsInstanceNull
            && FlowManager.Instance.CurrentView != null
            && FlowManager.Instance.CurrentView.name == "GameScene")
        {
            Telemetry.Item_Train_Used(m_Vehicle.TrainId);
        }
    }

    private static void SpawnNewTrainOnGrid(string trainId)
    {
        string path = Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRAIN].PrefabFolderPath;

        // The new train is loaded in dragging mode so the synthetic touch end below runs the usual
        // drop path.
        GridObjectVehicle train = (GridObjectVehicle)BuilderItemLoader.LoadGridObject(trainId, path, false);
        train.BuilderMode = ToolProvider.GetCurrentBuilderMode();
        train.SetInDraggingMode(true, true, false);
        train.InitializeTrain(trainId);

        // Gathers the track pieces on occupied tiles through AddIfNewAndValid before one is
        // picked.
        List<Tile> tileList = ToolProvider.GetCurrentBuilderMode().GridHandler.Grid.TileList;
        List<TrackPieceComponent> trackPieceList = new List<TrackPieceComponent>();

        for (int i = 0; i < tileList.Count; i++)
        {
            if (tileList[i].SnappedObject != null)
            {
                TrackPieceComponent trackPiece = (TrackPieceComponent)tileList[i].SnappedObject.GetGridComponent(typeof(TrackPieceComponent));

                if (trackPiece != null)
                {
                    trackPieceList.AddIfNewAndValid<TrackPieceComponent>(trackPiece);
                }
            }
        }

        if (trackPieceList.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so with 4 pieces the index is 0
            // to 3; the train is placed 0.5 units above the chosen piece.
            train.transform.position = trackPieceList[UnityEngine.Random.Range(0, trackPieceList.Count)].transform.position + Vector3.up * 0.5f;
            TouchEvent evt = new TouchEvent();
            evt.position = train.transform.position;
            // Ending a touch here applies the engine limit and SnapToGrid as a real drop would;
            // with no track pieces the train stays in dragging mode where it was loaded.
            train.OnTouchEnded(evt);
        }
    }

    public override bool OnTouchBegan(TouchEvent evt)
    {
        bool result = base.OnTouchBegan(evt);
        m_TrainBuilder.SetHighLightLayerStatus(true);
        m_HandledTouchMoved = false;
        return result;
    }

    public override void OnTouchMoved(TouchEvent evt)
    {
        base.OnTouchMoved(evt);

        // Skipped while the item is still being dragged out of the tray, so a vehicle taken from
        // the tray is not detached until it has left it.
        if (m_IsDragged && !m_HandledTouchMoved && !m_IsDraggedOutOfTray)
        {
            m_Vehicle.SetState(BasicTrain.eTrainState.DRAGGED, false);
            m_Vehicle.DetachFromTrain();
            m_Vehicle.DetachFromTrackPath();
            m_Vehicle.DeactivateAllVFX();
            m_HandledTouchMoved = true;
        }
    }

    public override void OnTouchEnded(TouchEvent evt)
    {
        m_TrainBuilder.SetHighLightLayerStatus(false);

        if (m_Vehicle is Engine)
        {
            // An engine is dropped normally while fewer than three engines are on the grid or when
            // its own id is already listed. Example: with three engines listed, a fourth engine is
            // deleted and the too-many-engines voice line plays.
            if (ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds.Count < 3 ||
                ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds.Contains(((Engine)m_Vehicle).EngineId))
            {
                base.OnTouchEnded(evt);
            }
            else if (!ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds.Contains(((Engine)m_Vehicle).EngineId))
            {
                ToolProvider.GetCurrentBuilderMode().OnGridObjectDragEnded(this);
                StartDeletionProcess();
                VOController.PlayTooManyEnginesOnTrackVO();
                ToolProvider.GetGameUIController().OnGridObjectTouchEnded(evt.position, this);
            }
        }
        else if (m_Vehicle is Wagon)
        {
            base.OnTouchEnded(evt);
        }
    }
}
