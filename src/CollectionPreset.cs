/*
 * Builds and removes the pieces and train for one showcase layout. The base preset walks its tile
 * list: an action tile gets the showcased piece, other tiles get their own prefab only when the
 * grid cell under the anchor is free. Each spawned object is placed on its anchor, snapped, given
 * the chosen terrain unless it is an action piece, and recorded so ClearTrack can delete it; a
 * train is then spawned on the train anchor. The stunt preset instead places the piece at the
 * first tile and adds a straight end piece at each of its connecting anchors. Both rely on the
 * builder mode that ToolProvider currently holds.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base Class for Collection Preset Data
/// </summary>
public class CollectionPreset : MonoBehaviour
{

    [SerializeField]
    protected CollectionBuilderModePresets.ePreset m_PresetID;

    /// <summary>
    /// Info holder for tiles and action pieces
    /// </summary>
    [System.Serializable]
    protected class TileInfo
    {
        /// <summary>
        /// Marks the tile that receives the showcased item instead of m_TilePath.
        /// </summary>
        public bool m_IsActionPiece = false;
        public Transform m_TileAnchor = null;
        public string m_TilePath = "Prefabs/GridObjects/Tracks/";
    }

    [SerializeField]
    protected List<TileInfo> m_Tiles = null;

    [Header("Anchors and Properties")]
    [SerializeField]
    protected Transform m_GridObjectContainer = null;

    [SerializeField]
    protected Transform m_TrainAnchor = null;
    
    /// <summary>
    /// Set by InstantiateTrain and destroyed by ClearTrack.
    /// </summary>
    protected GridObjectVehicle m_Train = null;

    [SerializeField]
    protected float m_ZoomValue = 7.5f;

    protected const string TRAIN_PATH = "Prefabs/GridObjects/Trains/BaseTrain";

    /// <summary>
    /// Every piece a build spawns, kept so ClearTrack can delete them.
    /// </summary>
    protected List<GridObject> m_PresetGridObjects = new List<GridObject>();

    public CollectionBuilderModePresets.ePreset PresetID { get => m_PresetID;  }

    public float ZoomValue { get => m_ZoomValue; }

    /// <summary>
    /// Only drops the references; the spawned pieces are not deleted here.
    /// </summary>
    protected void OnDestroy()
    {
        if(m_PresetGridObjects != null)
        {
            m_PresetGridObjects.Clear();
            m_PresetGridObjects = null;
        }
    }

    public virtual void CreateTrack(string showcaseTrackPiecePath, GameEnums.eTerrainType terrainType, string trainId = "LORVOLIA")
    {
        for (int i = 0; i < m_Tiles.Count; i++)
        {
            TileInfo info = m_Tiles[i];

            GridObject gridObject = null;

            if (info.m_IsActionPiece)
            {
                // Tiles
                if (!string.IsNullOrEmpty(showcaseTrackPiecePath))
                {
                    gridObject = Instantiate(Resources.Load<GridObject>(showcaseTrackPiecePath));
                }
            }
            else
            {
                Tile tile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(info.m_TileAnchor.position);
                // A tile is filled only when a grid cell exists at its anchor and nothing is
                // snapped there already.
                if (!string.IsNullOrEmpty(info.m_TilePath) && tile != null && tile.SnappedObject == null)
                {
                    gridObject = Instantiate(Resources.Load<GridObject>(info.m_TilePath));
                }
            }

            if (gridObject != null)
            {
                gridObject.transform.parent = m_GridObjectContainer;
                gridObject.transform.position = info.m_TileAnchor.position;
                gridObject.transform.forward = info.m_TileAnchor.forward;

                // The object is initialized before snapping so its grid data exists when it is
                // snapped.
                gridObject.ForceInit();
                gridObject.SnapToGrid(false, false);

                if (!info.m_IsActionPiece)
                {
                    // The terrain clone only lends its TerrainComponent and is destroyed straight
                    // after.
                    GridObject terrain = TerrainHelper.GetTerrainGridObjectClone(terrainType);
                    gridObject.UpdateTerrain(terrain.GetGridComponent<TerrainComponent>(), false);
                    Destroy(terrain.gameObject);
                }
                
                m_PresetGridObjects.Add(gridObject);
            }
        }

        // The train is spawned even when no piece was placed.
        InstantiateTrain(trainId);
    }

    public void ClearTrack()
    {
        for (int i = 0; i < m_PresetGridObjects.Count; i++)
        {
            if(m_PresetGridObjects[i] != null)
            {
                m_PresetGridObjects[i].StartDeletionProcess(true);
            }
        }

        if(m_Train != null)
        {
            // The engine is taken off the controller before the train object goes, when a builder
            // mode and controller exist.
            if(ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().TrainController != null)
            {
                // Assumes the vehicle's Train is an Engine.
                ToolProvider.GetCurrentBuilderMode().TrainController.RemoveEngineFromGrid(((Engine)m_Train.Train).EngineId);
            }          

            Destroy(m_Train.gameObject);
        }

        m_PresetGridObjects.Clear();
    }

    protected virtual void InstantiateTrain(string trainId)
    {
        // Now Train
        GridObjectVehicle train = Instantiate(Resources.Load<GridObjectVehicle>(TRAIN_PATH));
        train.ForceInit();
        // The train id gets "_CLASSIC" appended, so "LORVOLIA" becomes "LORVOLIA_CLASSIC".
        train.InitializeTrain(trainId + "_CLASSIC");

        // Without an anchor the train keeps its prefab position and is not snapped.
        if (m_TrainAnchor != null)
        {
            train.transform.position = m_TrainAnchor.position;
            train.transform.forward = m_TrainAnchor.forward;
            train.SnapToGrid(true, false);
        }

        m_Train = train;
    }
}

/// <summary>
/// Seperate Instantiation Logic for the Stunt (without using the prefabs)
/// Instantiating the simple terrain pieces and track piece
/// </summary>
public class CollectionStuntPreset : CollectionPreset
{
    public override void CreateTrack(string showcaseTrackPiecePath, GameEnums.eTerrainType terrainType, string trainId = "LORVOLIA")
    {
        // Only the first tile anchor is used; any other tiles are ignored here.
        TileInfo info = m_Tiles[0];
        // With no piece path nothing is built, but a train is still spawned.
        if (!string.IsNullOrEmpty(showcaseTrackPiecePath))
        {
            GridObject gridObject = Instantiate(Resources.Load<GridObject>(showcaseTrackPiecePath));
            gridObject.transform.parent = m_GridObjectContainer;
            gridObject.transform.position = info.m_TileAnchor.position;
            gridObject.transform.forward = info.m_TileAnchor.forward;

            gridObject.ForceInit();
            gridObject.SnapToGrid(false, false);
            m_PresetGridObjects.Add(gridObject);

            TrackPieceComponent trackComponent = gridObject.GetGridComponent<TrackPieceComponent>();
            if(trackComponent != null)
            {
                for (int i = 0; i < trackComponent.ConnectingAnchorList.Count; i++)
                {
                    string endPoint = string.Empty;
                    // An UP or DOWN facing anchor gets a vertical straight, any other direction a
                    // horizontal one.
                    TrackPieceComponent.TrackConnection.TrackConnectionDirection direction = TrackPieceComponent.TrackConnection.GetDirection(trackComponent.ConnectingAnchorList[i].m_TrackAnchor.transform.forward);
                    if (direction == TrackPieceComponent.TrackConnection.TrackConnectionDirection.UP || direction == TrackPieceComponent.TrackConnection.TrackConnectionDirection.DOWN)
                    {
                        endPoint = "StraightVertical";
                    }
                    else
                    {
                        endPoint = "StraightHorizontal";
                    }

                    string prefabPath = CollectionData.GetPrefabPathForItem(endPoint);

                    GridObject endObject = Instantiate(Resources.Load<GridObject>(prefabPath + endPoint));
                    endObject.transform.parent = m_GridObjectContainer;
                    // The end piece sits on the connector's position with its prefab rotation.
                    endObject.transform.position = trackComponent.ConnectingAnchorList[i].m_GridConnector.position;
                    endObject.ForceInit();
                    endObject.SnapToGrid(false, false);

                    GridObject terrain = TerrainHelper.GetTerrainGridObjectClone(terrainType);
                    endObject.UpdateTerrain(terrain.GetGridComponent<TerrainComponent>(), false);
                    Destroy(terrain.gameObject);

                    m_PresetGridObjects.Add(endObject);

                    // The first connector becomes the train anchor, facing opposite the track
                    // anchor; this moves the serialized anchor, which InstantiateTrain then reads.
                    if(i == 0)
                    {
                        m_TrainAnchor.position = trackComponent.ConnectingAnchorList[i].m_GridConnector.position;
                        m_TrainAnchor.forward = - trackComponent.ConnectingAnchorList[i].m_TrackAnchor.transform.forward;
                    }
                }
            }
        }

        InstantiateTrain(trainId);
    }
}
