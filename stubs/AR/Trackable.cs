// Stand-in for the ARCore SDK (GoogleARCore): something the device tracks in the world.
using UnityEngine;

namespace GoogleARCore
{
    public abstract class Trackable
    {
        /// <summary>A new object fixed at the pose, for content to hang on.</summary>
        public Anchor
        CreateAnchor(Pose pose)
        {
            Anchor anchor = new GameObject("Anchor").AddComponent<Anchor>();
            anchor.transform.position = pose.position;
            anchor.transform.rotation = pose.rotation;
            return anchor;
        }
    }
}
