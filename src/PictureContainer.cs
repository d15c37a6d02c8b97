using UnityEngine;

/// <summary>
/// The quad that shows the photo just taken or picked; it keeps the texture for the photo frame.
/// </summary>
public class PictureContainer : MonoBehaviour
{
    protected Texture2D m_Texture;

    public Texture2D
    GetTexture()
    {
        return m_Texture;
    }

    /// <summary>
    /// Keeps the picture; shows it on the quad when showOnRenderer, first reshaping the quad to
    /// the picture's proportions when fitAspectRatio.
    /// </summary>
    public void
    SetTexture(Texture2D texture, bool fitAspectRatio, bool showOnRenderer)
    {
        m_Texture = texture;
        if (texture == null)
        {
            return;
        }
        if (fitAspectRatio && texture.height > 0)
        {
            Vector3 scale = transform.localScale;
            transform.localScale = new Vector3(scale.y * texture.width / texture.height, scale.y, scale.z);
        }
        Renderer renderer = GetComponent<Renderer>();
        if (showOnRenderer && renderer != null)
        {
            renderer.material.mainTexture = texture;
        }
    }
}
