// Stands in for the Unity engine: Camera, with real perspective/orthographic maths (the camera looks down +Z of its
// transform; screen origin bottom-left). It draws nothing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2
    }

    public class Camera : Behaviour
    {
        float? m_Aspect;
        Matrix4x4? m_WorldToCamera;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The size of what the camera draws into: its target texture, else the screen.</summary>
        int targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public int pixelWidth { get { return (int)(targetWidth * rect.width); } }
        public int pixelHeight { get { return (int)(targetHeight * rect.height); } }
        public float aspect { get { return m_Aspect ?? (float)pixelWidth / pixelHeight; } set { m_Aspect = value; } }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main { get { return Array.Find(allCameras, c => c.CompareTag("MainCamera")); } }
        public static Camera[] allCameras { get { return Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled); } }

        /// <summary>World to camera space (OpenGL convention: the camera looks down -Z); settable until reset.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
            set { m_WorldToCamera = value; }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float h = orthographicSize, w = h * aspect;
                return orthographic ? Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane)
                    : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        public void ResetWorldToCameraMatrix() { m_WorldToCamera = null; }
        /// <summary>
        /// This draws nothing, where Unity renders the camera's view into its target texture or the
        /// screen.
        /// </summary>
        public void Render() { }

        public Vector3
        WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(p);
            Vector3 ndc = projectionMatrix.MultiplyPoint(c);
            return new Vector3(ndc.x * 0.5f + 0.5f, ndc.y * 0.5f + 0.5f, -c.z);
        }

        /// <summary>v.z is the distance in front of the camera.</summary>
        public Vector3
        ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographic ? orthographicSize : v.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            Vector3 c = new Vector3((2f * v.x - 1f) * h * aspect, (2f * v.y - 1f) * h, -v.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(c);
        }

        public Vector3
        ViewportToScreenPoint(Vector3 v)
        {
            return new Vector3(rect.x * targetWidth + v.x * pixelWidth, rect.y * targetHeight + v.y * pixelHeight, v.z);
        }

        public Vector3
        ScreenToViewportPoint(Vector3 p)
        {
            return new Vector3((p.x - rect.x * targetWidth) / pixelWidth, (p.y - rect.y * targetHeight) / pixelHeight, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }

        /// <summary>From the near plane through the viewport point.</summary>
        public Ray
        ViewportPointToRay(Vector3 v)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f)) - near);
        }

        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
    }
}
