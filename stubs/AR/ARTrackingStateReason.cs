// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): why tracking is limited (None: the stand-in session tracks).
namespace UnityEngine.XR.iOS
{
    public enum ARTrackingStateReason
    {
        ARTrackingStateReasonNone,
        ARTrackingStateReasonInitializing
    }
}
