using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An open end of a track piece, on the edge of its tile and facing out of it; the paths that end
/// here leave through it.
/// </summary>
public class TrackAnchor : MonoBehaviour
{
    public Transform m_AnchorPosition;
    public List<TrackPath> m_Paths = new List<TrackPath>();

    protected virtual void
    Awake()
    {
        if (m_AnchorPosition == null)
        {
            m_AnchorPosition = transform;
        }
    }

    public bool
    ContainsTrackPath(TrackPath trackPath)
    {
        return m_Paths.Contains(trackPath);
    }

    /// <summary>
    /// First path ending here other than the exception, or a random one of them; null if none.
    /// </summary>
    public TrackPath
    GetTrackPath(TrackPath exception = null, bool random = false)
    {
        List<TrackPath> paths = m_Paths.FindAll(path => path != null && path != exception);
        if (paths.Count == 0)
        {
            return null;
        }
        return paths[random ? Random.Range(0, paths.Count) : 0];
    }
}
