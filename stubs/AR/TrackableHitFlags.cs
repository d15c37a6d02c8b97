// Stand-in for the ARCore SDK (GoogleARCore): what a raycast may hit.
namespace GoogleARCore
{
    [System.Flags]
    public enum TrackableHitFlags
    {
        PlaneWithinPolygon = 1,
        PlaneWithinBounds = 2
    }
}
