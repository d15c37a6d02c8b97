using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the scene's shared cameras, found among its children by object name: "MainCamera" is
/// the 3D camera and "GUICamera" the camera of the 2D interface.
/// </summary>
public class CameraManager : SingletonComponent<CameraManager>
{
    public const string MAIN_CAMERA_NAME = "MainCamera";
    public const string GUI_CAMERA_NAME = "GUICamera";

    protected Dictionary<string, Camera> m_Cameras = new Dictionary<string, Camera>();

    public Camera MainCamera { get { return this[MAIN_CAMERA_NAME]; } }

    public Camera GUICamera { get { return this[GUI_CAMERA_NAME]; } }

    /// <summary>
    /// The camera whose object has this name, or null.
    /// </summary>
    public Camera this[string name]
    {
        get
        {
            Camera camera;
            if (!m_Cameras.TryGetValue(name, out camera) || camera == null)
            {
                m_Cameras.Clear();
                foreach (Camera child in GetComponentsInChildren<Camera>(true))
                {
                    m_Cameras[child.gameObject.name] = child;
                }
                m_Cameras.TryGetValue(name, out camera);
            }
            return camera;
        }
    }
}
