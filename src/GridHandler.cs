using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Answers where things are on the grid: the tile, piece or track under a world position, and
/// whether a position lies on the board.
/// </summary>
public class GridHandler : MonoBehaviour
{
    [SerializeField]
    protected Grid m_Grid;

    protected Camera m_BuildCamera;

    public Grid Grid
    {
        get
        {
            if (m_Grid == null)
            {
                m_Grid = GetComponentInParent<Grid>();
                if (m_Grid == null)
                {
                    m_Grid = transform.root.GetComponentInChildren<Grid>(true);
                }
            }
            return m_Grid;
        }
    }

    public Camera BuildCamera
    {
        get { return m_BuildCamera; }
        set { m_BuildCamera = value; }
    }

    public List<Tile> GridTiles
    {
        get { return Grid.TileList; }
    }

    /// <summary>
    /// Called once the grid has its tiles.
    /// </summary>
    public void
    Setup()
    {
        if (m_BuildCamera == null)
        {
            m_BuildCamera = Camera.main;
        }
    }

    /// <summary>
    /// True when the position is over the board, height aside; on the very border only when
    /// includeBorder.
    /// </summary>
    public bool
    IsPointWithinGridBound(Vector3 point, bool includeBorder = true)
    {
        Vector3 local = Grid.transform.InverseTransformPoint(point) / Grid.TILE_SIZE;
        float maxX = Grid.GridSizeParameters.GridWidth - 0.5f;
        float maxZ = Grid.GridSizeParameters.GridDepth - 0.5f;
        if (includeBorder)
        {
            return local.x >= -0.5f && local.x <= maxX && local.z >= -0.5f && local.z <= maxZ;
        }
        return local.x > -0.5f && local.x < maxX && local.z > -0.5f && local.z < maxZ;
    }

    public Tile
    GetTileFromWorldPosition(Vector3 position)
    {
        if (Grid == null || !IsPointWithinGridBound(position))
        {
            return null;
        }
        Vector3 local = Grid.transform.InverseTransformPoint(position) / Grid.TILE_SIZE;
        int x = Mathf.Clamp(Mathf.RoundToInt(local.x), 0, Grid.GridSizeParameters.GridWidth - 1);
        int z = Mathf.Clamp(Mathf.RoundToInt(local.z), 0, Grid.GridSizeParameters.GridDepth - 1);
        return Grid.GetTileFromIndex(z * Grid.GridSizeParameters.GridWidth + x + 1);
    }

    /// <summary>
    /// The tile's index, or -1 off the board.
    /// </summary>
    public int
    GetTileIndexFromWorldPosition(Vector3 position)
    {
        Tile tile = GetTileFromWorldPosition(position);
        return tile != null ? tile.TileIndex : -1;
    }

    public GridObject
    GetGridObjectAtWorldPosition(Vector3 position)
    {
        Tile tile = GetTileFromWorldPosition(position);
        return tile != null ? tile.SnappedObject : null;
    }

    public TrackPieceComponent
    GetTrackPieceComponentAtWorldPosition(Vector3 position)
    {
        GridObject gridObject = GetGridObjectAtWorldPosition(position);
        return gridObject != null ? gridObject.GetGridComponent<TrackPieceComponent>() : null;
    }

    /// <summary>
    /// The paths of the track at the position and every path joined to them, directly or not.
    /// </summary>
    public List<TrackPath>
    GetAllTrackPathsReachableFromPosition(Vector3 position)
    {
        List<TrackPath> reachable = new List<TrackPath>();
        TrackPieceComponent trackPieceComponent = GetTrackPieceComponentAtWorldPosition(position);
        if (trackPieceComponent == null)
        {
            return reachable;
        }
        Queue<string> ids = new Queue<string>(trackPieceComponent.TrackPiece.PathIDs);
        while (ids.Count > 0)
        {
            TrackPath trackPath = TrackController.Instance.GetTrackPath(ids.Dequeue());
            if (trackPath != null && !reachable.Contains(trackPath))
            {
                reachable.Add(trackPath);
                trackPath.m_ConnectingPaths.ForEach(ids.Enqueue);
            }
        }
        return reachable;
    }
}
