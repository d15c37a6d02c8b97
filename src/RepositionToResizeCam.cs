using UnityEngine;

/// <summary>
/// Keeps this object at a point of the interface camera's view (a screen edge, say) whatever the
/// screen's size.
/// </summary>
public class RepositionToResizeCam : MonoBehaviour
{
    [SerializeField]
    protected Vector2 m_ViewportPosition;

    protected int m_ScreenWidth;
    protected int m_ScreenHeight;

    protected void
    Update()
    {
        Refresh(false);
    }

    /// <summary>
    /// Moves the object to its view point; unless forced, only when the screen's size changed.
    /// </summary>
    public void
    Refresh(bool force)
    {
        if (!force && m_ScreenWidth == Screen.width && m_ScreenHeight == Screen.height)
        {
            return;
        }
        Camera guiCamera = CameraManager.Instance.GUICamera;
        if (guiCamera == null)
        {
            return;
        }
        m_ScreenWidth = Screen.width;
        m_ScreenHeight = Screen.height;
        Vector3 position = guiCamera.ViewportToWorldPoint(new Vector3(m_ViewportPosition.x, m_ViewportPosition.y, 0f));
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
