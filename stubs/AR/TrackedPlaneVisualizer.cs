// Stand-in for the ARCore SDK's HelloAR example (GoogleARCore.HelloAR): the component showing a tracked plane.
using UnityEngine;

namespace GoogleARCore.HelloAR
{
    public class TrackedPlaneVisualizer : MonoBehaviour
    {
        private TrackedPlane m_TrackedPlane;

        public void
        Initialize(TrackedPlane plane)
        {
            m_TrackedPlane = plane;
        }
    }
}
