using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One drivable curve of a track piece, from its start anchor to its end anchor. Paths of
/// neighbouring pieces are joined by id in m_ConnectingPaths; ids are handed out by the
/// TrackController when the path registers.
/// </summary>
public class TrackPath : BezierPath
{
    public string m_Id;
    public List<string> m_ConnectingPaths = new List<string>();
    public TrackAnchor m_StartAnchor;
    public TrackAnchor m_EndAnchor;

    public List<TrackAnchor> Anchors
    {
        get { return new List<TrackAnchor> { m_StartAnchor, m_EndAnchor }; }
    }

    protected virtual void
    Awake()
    {
        TrackController.Instance.AddTrackPath(this);
    }

    protected virtual void
    OnDestroy()
    {
        if (!TrackController.IsInstanceNull)
        {
            TrackController.Instance.RemoveTrackPath(this);
        }
    }
}
