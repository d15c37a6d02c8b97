using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track of a grid object: its anchors and, through them, its paths.
/// </summary>
public class TrackPiece : MonoBehaviour
{
    public List<TrackAnchor> m_AnchorPoints = new List<TrackAnchor>();

    /// <summary>
    /// Ids of this piece's paths, each once, in anchor order.
    /// </summary>
    public List<string> PathIDs
    {
        get
        {
            List<string> ids = new List<string>();
            for (int i = 0; i < m_AnchorPoints.Count; i++)
            {
                for (int j = 0; j < m_AnchorPoints[i].m_Paths.Count; j++)
                {
                    if (!ids.Contains(m_AnchorPoints[i].m_Paths[j].m_Id))
                    {
                        ids.Add(m_AnchorPoints[i].m_Paths[j].m_Id);
                    }
                }
            }
            return ids;
        }
    }

    /// <summary>
    /// Lays the piece out from its paths, each named by the two sides of the tile it joins (e.g.
    /// "LEFT RIGHT"): one anchor per side, on the tile's edge and facing out of it, with its grid
    /// connector on the next tile; each path curves through the tile's centre between its two
    /// anchors.
    /// </summary>
    public void
    Build(List<string> paths, List<TrackPieceComponent.ConnectingAnchors> connectingAnchors)
    {
        Dictionary<string, TrackAnchor> anchors = new Dictionary<string, TrackAnchor>();
        foreach (string path in paths)
        {
            string[] sides = path.Split(' ');
            TrackAnchor start = GetOrCreateAnchor(sides[0], anchors, connectingAnchors);
            TrackAnchor end = GetOrCreateAnchor(sides[1], anchors, connectingAnchors);
            GameObject pathObject = new GameObject(name + "_" + sides[0] + sides[1]);
            pathObject.transform.SetParent(transform, false);
            CustomTrackPath trackPath = pathObject.AddComponent<CustomTrackPath>();
            trackPath.m_StartAnchor = start;
            trackPath.m_EndAnchor = end;
            trackPath.ControlPoints.AddRange(new[] { start.transform.localPosition, Vector3.zero, end.transform.localPosition });
            start.m_Paths.Add(trackPath);
            end.m_Paths.Add(trackPath);
        }
    }

    protected TrackAnchor
    GetOrCreateAnchor(string side, Dictionary<string, TrackAnchor> anchors, List<TrackPieceComponent.ConnectingAnchors> connectingAnchors)
    {
        TrackAnchor anchor;
        if (anchors.TryGetValue(side, out anchor))
        {
            return anchor;
        }
        TrackPieceComponent.TrackConnection.TrackConnectionDirection direction = (TrackPieceComponent.TrackConnection.TrackConnectionDirection)System.Enum.Parse(typeof(TrackPieceComponent.TrackConnection.TrackConnectionDirection), side);
        Vector3 outward = direction == TrackPieceComponent.TrackConnection.TrackConnectionDirection.UP ? Vector3.forward
            : direction == TrackPieceComponent.TrackConnection.TrackConnectionDirection.DOWN ? Vector3.back
            : direction == TrackPieceComponent.TrackConnection.TrackConnectionDirection.LEFT ? Vector3.left : Vector3.right;
        anchor = new GameObject("Anchor" + side).AddComponent<TrackAnchor>();
        anchor.transform.SetParent(transform, false);
        anchor.transform.localPosition = outward * Grid.TILE_SIZE * 0.5f;
        anchor.transform.localRotation = Quaternion.LookRotation(outward);
        anchor.m_AnchorPosition = anchor.transform;
        Transform gridConnector = new GameObject("GridConnector").transform;
        gridConnector.SetParent(anchor.transform, false);
        gridConnector.localPosition = Vector3.forward * Grid.TILE_SIZE * 0.5f;
        m_AnchorPoints.Add(anchor);
        connectingAnchors.Add(new TrackPieceComponent.ConnectingAnchors { m_GridConnector = gridConnector, m_TrackAnchor = anchor });
        anchors.Add(side, anchor);
        return anchor;
    }

    /// <summary>
    /// Ids of the other pieces' paths joined to this piece's paths.
    /// </summary>
    public List<string>
    GetConnectingPathIDs()
    {
        List<string> ids = new List<string>();
        List<string> own = PathIDs;
        for (int i = 0; i < own.Count; i++)
        {
            TrackPath path = TrackController.Instance.GetTrackPath(own[i]);
            for (int j = 0; path != null && j < path.m_ConnectingPaths.Count; j++)
            {
                if (!ids.Contains(path.m_ConnectingPaths[j]))
                {
                    ids.Add(path.m_ConnectingPaths[j]);
                }
            }
        }
        return ids;
    }
}
