// Stand-in for the ARKit plug-in: the component keeping the camera's near and far planes in the session.
using UnityEngine;

public class UnityARCameraNearFar : MonoBehaviour
{
}
