// Stand-in for the ARKit plug-in: the camera component that starts the native AR session.
using UnityEngine;
using UnityEngine.XR.iOS;

public class UnityARCameraManager : MonoBehaviour
{
    private UnityARSessionNativeInterface m_Session;

    public bool IsARNativeSessionInitialized
    {
        get { return m_Session != null; }
    }

    /// <summary>Prepares the component; the session itself starts with InitializeARNativeSession.</summary>
    public void
    Init()
    {
    }

    public void
    InitializeARNativeSession()
    {
        m_Session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
    }
}
