// Stand-in for the ARCore SDK (GoogleARCore): the running session; it tracks one horizontal plane at y = 0.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public static class Session
    {
        internal static readonly TrackedPlane s_Floor = new TrackedPlane();
        private static int s_FloorSeenFrame = -1;

        static Session()
        {
            // The engine was reset: the floor is seen anew.
            EngineLoop.Resetting += () => s_FloorSeenFrame = -1;
        }

        /// <summary>Fills the list with the tracked planes; New: the floor only in the frame it is first seen.</summary>
        public static void
        GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter) where T : Trackable
        {
            trackables.Clear();
            if (s_FloorSeenFrame < 0)
            {
                s_FloorSeenFrame = Time.frameCount;
            }
            if (s_FloorSeenFrame == Time.frameCount && s_Floor is T)
            {
                trackables.Add((T)(Trackable)s_Floor);
            }
        }
    }
}
