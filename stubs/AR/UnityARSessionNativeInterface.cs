// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): the running AR session.
using System.Collections.Generic;

namespace UnityEngine.XR.iOS
{
    public class UnityARSessionNativeInterface
    {
        private static UnityARSessionNativeInterface s_Session;

        public static UnityARSessionNativeInterface
        GetARSessionNativeInterface()
        {
            if (s_Session == null) s_Session = new UnityARSessionNativeInterface();
            return s_Session;
        }

        /// <summary>Hits the plane at y = 0 along the main camera's ray through the point.</summary>
        public List<ARHitTestResult>
        HitTest(ARPoint point, ARHitTestResultType types)
        {
            List<ARHitTestResult> results = new List<ARHitTestResult>();
            Vector3 hit;
            if (ARDeviceFloor.HitTest((float)point.x * Screen.width, (float)point.y * Screen.height, out hit))
            {
                results.Add(new ARHitTestResult { worldTransform = Matrix4x4.TRS(hit, Quaternion.identity, Vector3.one) });
            }
            return results;
        }
    }
}
