// Stand-in for the ARCore SDK (GoogleARCore): the current camera frame.
using UnityEngine;

namespace GoogleARCore
{
    public static class Frame
    {
        /// <summary>The stand-in device's camera sees a well-lit room.</summary>
        public static LightEstimate LightEstimate
        {
            get { return new LightEstimate(1f); }
        }

        /// <summary>Where the device's camera is and where it looks, in world coordinates.</summary>
        public static Pose Pose
        {
            get { return ARDevice.Pose; }
        }

        /// <summary>Hits the tracked floor (y = 0) along the main camera's ray through the screen point.</summary>
        public static bool
        Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            Vector3 point;
            bool hit = ARDeviceFloor.HitTest(x, y, out point);
            hitResult = hit ? new TrackableHit(new Pose(point, Quaternion.identity), Session.s_Floor) : new TrackableHit();
            return hit;
        }
    }
}
