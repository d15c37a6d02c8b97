// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): a point of the camera view (0-1 on each axis).
namespace UnityEngine.XR.iOS
{
    public struct ARPoint
    {
        public double x;
        public double y;
    }
}
