// Stand-in for the ARCore SDK (GoogleARCore): a raycast hit on a trackable.
using UnityEngine;

namespace GoogleARCore
{
    public struct TrackableHit
    {
        public TrackableHit(Pose pose, Trackable trackable)
        {
            Pose = pose;
            Trackable = trackable;
        }

        public Pose Pose { get; private set; }

        public Trackable Trackable { get; private set; }
    }
}
