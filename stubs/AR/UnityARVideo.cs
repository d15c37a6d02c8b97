// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS): the component drawing the camera image behind the scene.
namespace UnityEngine.XR.iOS
{
    public class UnityARVideo : MonoBehaviour
    {
        public Material m_ClearMaterial;
    }
}
