using UnityEngine;

public class PhotoframeContainer : MonoBehaviour
{
    protected const float PHOTO_RENDERER_LOCAL_SCALE_X = 1024.0f;

    [SerializeField]
    protected Renderer m_PhotoHolder;

    /// <summary>
    /// Sets a texture of the holder and rescale to match it.
    /// This does not override shader used on the holder. It should have one that uses characters texture.
    /// </summary>
    public void SetPhoto( Texture2D texture )
    {
        // Copying the material keeps the texture change from reaching every renderer that shares
        // the original.
        m_PhotoHolder.sharedMaterial = new Material( m_PhotoHolder.sharedMaterial );
        m_PhotoHolder.sharedMaterial.SetTexture( "_MainTex" , texture );

        // Width stays fixed at 1024 and height follows the texture's aspect ratio, so an 800x600
        // texture gives 1024 x 768. A texture with zero width makes this a division by zero.
        float localScaleY = PHOTO_RENDERER_LOCAL_SCALE_X * ( (float)texture.height / (float)texture.width );
        m_PhotoHolder.transform.localScale = new Vector3( PHOTO_RENDERER_LOCAL_SCALE_X , localScaleY , 1.0f );
    }
}
