// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): the per-frame camera state a session update reports.
namespace UnityEngine.XR.iOS
{
    public struct UnityARCamera
    {
        public ARTrackingStateReason trackingReason;
    }
}
