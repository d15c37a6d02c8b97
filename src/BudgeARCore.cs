using GoogleARCore.HelloAR;
using UnityEngine;

/// <summary>
/// The AR rig: the camera the AR session moves, the prefab showing a tracked plane and the
/// camera's world scale. A rig made without them gets its own camera and the plane placeholder.
/// The camera is off until the session runs (BravoVik.Resume).
/// </summary>
public class BudgeARCore : SingletonComponent<BudgeARCore>
{
    private const string TRACKED_PLANE_PREFAB_PATH = "Prefabs/AR/TrackedPlaneVisualizer";

    [SerializeField]
    protected Camera m_Camera;
    [SerializeField]
    protected GameObject m_TrackedPlanePrefab;
    [SerializeField]
    protected ARCameraWorldScale m_ARCameraWorldScale;

    public Camera Camera
    {
        get { return m_Camera; }
    }

    public GameObject TrackedPlanePrefab
    {
        get { return m_TrackedPlanePrefab; }
    }

    public ARCameraWorldScale ARCameraWorldScale
    {
        get { return m_ARCameraWorldScale; }
    }

    protected override void
    Initialize()
    {
        base.Initialize();
        if (m_Camera == null)
        {
            m_Camera = new GameObject("ARCamera").AddComponent<Camera>();
            m_Camera.transform.SetParent(transform, false);
        }
        m_Camera.enabled = false;
        if (m_TrackedPlanePrefab == null)
        {
            m_TrackedPlanePrefab = Resources.Load<TrackedPlaneVisualizer>(TRACKED_PLANE_PREFAB_PATH).gameObject;
        }
    }
}
