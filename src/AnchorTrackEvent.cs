/*
 * Runs only in edit mode: each editor Update walks the track controller's track paths, returning
 * early when no controller instance exists.
 */
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class AnchorTrackEvent : TrackEvent
{
    public const float TRACK_PATH_SNAPPING_DISTANCE = 0.5f;

    protected void Update()
    {
        if (!Application.isPlaying)
        {
            TryTrackSnapping();
        }
    }

    protected void TryTrackSnapping() 
    {
        if (TrackController.IsInstanceNull)
        {
            return;
        }

        List<TrackPath> trackPaths = TrackController.Instance.TrackPaths;
        for(int i = 0; i < trackPaths.Count; i++) 
        { 
        }
    }
}
