using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of every live track path, by id, and of the piece each belongs to.
/// </summary>
public class TrackController : SingletonComponent<TrackController>
{
    /// <summary>
    /// Two anchors closer than this are the same joint.
    /// </summary>
    protected const float ANCHOR_DISTANCE = 0.1f;

    protected List<TrackPath> m_TrackPaths = new List<TrackPath>();
    protected Dictionary<string, TrackPath> m_PathsById = new Dictionary<string, TrackPath>();
    protected int m_NextId;

    public List<TrackPath> TrackPaths
    {
        get { return m_TrackPaths; }
    }

    /// <summary>
    /// Gives the path a fresh id (clones carry their source's id) and keeps it.
    /// </summary>
    public void
    AddTrackPath(TrackPath trackPath)
    {
        trackPath.m_Id = trackPath.name + "_" + (++m_NextId);
        m_TrackPaths.Add(trackPath);
        m_PathsById[trackPath.m_Id] = trackPath;
    }

    public void
    RemoveTrackPath(TrackPath trackPath)
    {
        m_TrackPaths.Remove(trackPath);
        if (trackPath.m_Id != null && m_PathsById.ContainsKey(trackPath.m_Id) && m_PathsById[trackPath.m_Id] == trackPath)
        {
            m_PathsById.Remove(trackPath.m_Id);
        }
    }

    public TrackPath
    GetTrackPath(string pathId)
    {
        TrackPath trackPath;
        if (pathId != null && m_PathsById.TryGetValue(pathId, out trackPath) && trackPath != null)
        {
            return trackPath;
        }
        return null;
    }

    public TrackPiece
    GetTrackPiece(string pathId)
    {
        TrackPath trackPath = GetTrackPath(pathId);
        return trackPath != null ? trackPath.GetComponentInParent<TrackPiece>() : null;
    }

    /// <summary>
    /// The first path joined to currentPath that has a start (or end) anchor at the given position,
    /// i.e. the path a vehicle leaving currentPath there would take; null at a dead end.
    /// </summary>
    public TrackPath
    PreviewNextTrackPath(Vector3 position, TrackPath currentPath, bool checkStartAnchor, bool checkEndAnchor)
    {
        if (currentPath == null)
        {
            return null;
        }
        for (int i = 0; i < currentPath.m_ConnectingPaths.Count; i++)
        {
            TrackPath trackPath = GetTrackPath(currentPath.m_ConnectingPaths[i]);
            if (trackPath == null || trackPath == currentPath)
            {
                continue;
            }
            if ((checkStartAnchor && Vector3.Distance(trackPath.m_StartAnchor.transform.position, position) <= ANCHOR_DISTANCE)
                || (checkEndAnchor && Vector3.Distance(trackPath.m_EndAnchor.transform.position, position) <= ANCHOR_DISTANCE))
            {
                return trackPath;
            }
        }
        return null;
    }
}
