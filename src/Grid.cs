using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board of a builder mode: a GridWidth by GridDepth square of one-unit tiles, tile (x, z)
/// centred at local (x, 0, z).
/// </summary>
public class Grid : MonoBehaviour
{
    public const float TILE_SIZE = 1f;

    [SerializeField]
    protected GridSizeParameters m_GridSizeParameters = new GridSizeParameters();

    [SerializeField]
    protected Renderer m_GridVisual;

    [SerializeField]
    protected Transform m_TilesContainer;

    /// <summary>
    /// Serialized, so a builder mode prefab holds its tiles.
    /// </summary>
    [SerializeField]
    protected List<Tile> m_TileList = new List<Tile>();

    public GridSizeParameters GridSizeParameters
    {
        get { return m_GridSizeParameters; }
    }

    public List<Tile> TileList
    {
        get { return m_TileList; }
    }

    /// <summary>
    /// The board's surface; made on first use when none is set.
    /// </summary>
    public Renderer GridVisual
    {
        get
        {
            if (m_GridVisual == null)
            {
                GameObject visual = new GameObject("GridVisual");
                visual.transform.SetParent(transform, false);
                m_GridVisual = visual.AddComponent<MeshRenderer>();
            }
            return m_GridVisual;
        }
    }

    public Vector3 GridMiddlePoint
    {
        get
        {
            return transform.TransformPoint(new Vector3((m_GridSizeParameters.GridWidth - 1) * 0.5f, 0f, (m_GridSizeParameters.GridDepth - 1) * 0.5f) * TILE_SIZE);
        }
    }

    /// <summary>
    /// 1-based, as saved grids number their tiles; null out of range.
    /// </summary>
    public Tile
    GetTileFromIndex(int index)
    {
        return index >= 1 && index <= m_TileList.Count ? m_TileList[index - 1] : null;
    }

    /// <summary>
    /// Replaces the tiles with a new set of the current size, emptying the old pieces first.
    /// </summary>
    public void
    GenerateGrid(bool unloadUnusedAssets = true)
    {
        ClearGrid(unloadUnusedAssets);
        for (int i = 0; i < m_TileList.Count; i++)
        {
            if (m_TileList[i] != null)
            {
                DestroyImmediate(m_TileList[i].gameObject);
            }
        }
        m_TileList.Clear();
        if (m_TilesContainer == null)
        {
            m_TilesContainer = new GameObject("Tiles").transform;
            m_TilesContainer.SetParent(transform, false);
        }
        for (int z = 0; z < m_GridSizeParameters.GridDepth; z++)
        {
            for (int x = 0; x < m_GridSizeParameters.GridWidth; x++)
            {
                Tile tile = new GameObject("Tile").AddComponent<Tile>();
                tile.transform.SetParent(m_TilesContainer, false);
                tile.transform.localPosition = new Vector3(x, 0f, z) * TILE_SIZE;
                tile.TileIndex = m_TileList.Count + 1;
                tile.name = "Tile" + tile.TileIndex;
                m_TileList.Add(tile);
            }
        }
    }

    /// <summary>
    /// Destroys every piece and ghost on the tiles; the tiles stay.
    /// </summary>
    public void
    ClearGrid(bool unloadUnusedAssets = true)
    {
        for (int i = 0; i < m_TileList.Count; i++)
        {
            Tile tile = m_TileList[i];
            if (tile == null)
            {
                continue;
            }
            if (tile.SnappedObject != null)
            {
                Destroy(tile.SnappedObject.gameObject);
                tile.SnappedObject = null;
            }
            tile.DestroyGhostObjects();
        }
        if (unloadUnusedAssets)
        {
            Resources.UnloadUnusedAssets();
        }
    }
}
