/*
 * Labels a TextMesh with every distinct path id found across all anchor points of a track piece.
 * Each id sits on its own line, shortened by TruncateLongString with a limit of 9. The text is
 * built only when SetTrackPiece is called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script to label, in 3D world space, any Path Ids available in the associated TrackPiece. 
/// </summary>
public class PathIdDebugger: MonoBehaviour
{
    [SerializeField]
    protected TextMesh m_TextMesh;
    
    protected TrackPiece m_TrackPiece;
    public void SetTrackPiece(TrackPiece trackPiece)
    {
        m_TrackPiece = trackPiece;
        UpdateNames();
    }

    protected void UpdateNames()
    {
        var ids = new List<string>();
        for (int i = 0; i < m_TrackPiece.m_AnchorPoints.Count; i++)
        {

            List<TrackPath> paths = m_TrackPiece.m_AnchorPoints[i].m_Paths;
            for (int j = 0; j < paths.Count; j++)
            {
                // The linear Contains check keeps ids in first-seen order and drops ids shared by
                // several anchor points.
                if (!ids.Contains(paths[j].m_Id))
                {
                    ids.Add(paths[j].m_Id);
                }
            }
        }

        var mergedText = string.Empty;
        for (int i = 0; i < ids.Count; i++)
        {
            var truncated = GenericFunctions.TruncateLongString(ids[i], 9);
            // Every line ends with a newline, including the last. A piece with no paths gives an
            // empty label.
            mergedText += truncated + "\n";
        }

        m_TextMesh.text = mergedText;
    }
}
