// Stand-in for the ARCore SDK (GoogleARCore): a tracked flat surface.
namespace GoogleARCore
{
    public class TrackedPlane : Trackable
    {
    }
}
