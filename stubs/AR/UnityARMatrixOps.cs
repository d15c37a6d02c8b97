// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): matrix helpers.
namespace UnityEngine.XR.iOS
{
    public static class UnityARMatrixOps
    {
        public static Vector3
        GetPosition(Matrix4x4 matrix)
        {
            return matrix.GetColumn(3);
        }
    }
}
