// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): one surface hit.
namespace UnityEngine.XR.iOS
{
    public struct ARHitTestResult
    {
        public Matrix4x4 worldTransform;
    }
}
