/*
 * TrackPath that also carries a settable reference to a TrackPieceComponent.
 */
using UnityEngine;

public class CustomTrackPath : TrackPath
{
    private TrackPieceComponent m_TrackPieceComponent;
    public TrackPieceComponent TrackPieceComponent { 
        get { return m_TrackPieceComponent; }
        set { m_TrackPieceComponent = value; }
    }
}
