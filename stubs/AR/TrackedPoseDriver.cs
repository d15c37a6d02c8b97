// Stand-in for Unity's TrackedPoseDriver (UnityEngine.SpatialTracking) as the ARCore device's camera holds it: each
// frame it puts the camera where the AR session reports the device (Frame.Pose).
using GoogleARCore;

namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        protected void
        Update()
        {
            transform.localPosition = Frame.Pose.position;
            transform.localRotation = Frame.Pose.rotation;
        }
    }
}
