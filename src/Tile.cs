using UnityEngine;

/// <summary>
/// One square of the grid: holds the piece snapped onto it and, in a blueprint, the ghost of the
/// piece that belongs there.
/// </summary>
public class Tile : MonoBehaviour
{
    [SerializeField]
    protected int m_TileIndex;

    [SerializeField]
    protected Transform m_AttachedObjectsAnchor;

    protected GridObject m_SnappedObject;
    protected GridObject m_GhostObject;

    /// <summary>
    /// 1-based: row by row along z, each row along x.
    /// </summary>
    public int TileIndex
    {
        get { return m_TileIndex; }
        set { m_TileIndex = value; }
    }

    public GridObject SnappedObject
    {
        get { return m_SnappedObject; }
        set { m_SnappedObject = value; }
    }

    public GridObject GhostObject
    {
        get { return m_GhostObject; }
        set { m_GhostObject = value; }
    }

    /// <summary>
    /// Where pieces snapped on this tile are put.
    /// </summary>
    public Transform AttachedObjectsAnchor
    {
        get { return m_AttachedObjectsAnchor != null ? m_AttachedObjectsAnchor : transform; }
    }

    /// <summary>
    /// True while the snapped piece is only a ghost (a hint or blueprint preview).
    /// </summary>
    public bool IsInGhostState
    {
        get { return m_SnappedObject != null && m_SnappedObject.IsInGhostState; }
    }

    public void
    DestroyGhostObjects()
    {
        if (m_GhostObject != null)
        {
            Destroy(m_GhostObject.gameObject);
        }
        m_GhostObject = null;
    }
}
