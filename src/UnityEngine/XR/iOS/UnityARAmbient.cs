/*
 * Holds a Light and an ARKit session interface on a MonoBehaviour.
 */
using UnityEngine.XR.iOS;

namespace UnityEngine.XR.iOS
{
    public class UnityARAmbient : MonoBehaviour
    {
        private Light m_Light;

		private UnityARSessionNativeInterface m_Session;

        public void Init()
        {
		}
    }
}
