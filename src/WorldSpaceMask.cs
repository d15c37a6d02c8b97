/*
 * Feeds world-space data to a mask shader every frame. Awake finds a renderer if none is set,
 * switches its material to the named shader, and applies the anchor and texture through SetMask.
 * LateUpdate then sends the anchor's position, a rotation matrix, and a size built from the
 * texture's pixel dimensions and the anchor's local scale. It skips frames where the anchor or
 * texture is missing.
 */
using UnityEngine;

public class WorldSpaceMask : MonoBehaviour
{
#region Constants

    protected const string DEFAULT_MASK_SHADER_NAME = "Landano Studios/World Space Mask";

#endregion Constants

#region Members

#region Editor

    [SerializeField] protected Renderer m_Renderer;
    [SerializeField] protected Transform m_MaskAnchor;
    [SerializeField] protected Texture2D m_MaskTexture;
    [SerializeField] protected string m_MaskShaderName = DEFAULT_MASK_SHADER_NAME;

#endregion Editor

#endregion Members

#region Properties

    public Transform MaskAnchor
    {
        get { return m_MaskAnchor; }
        set { m_MaskAnchor = value; }
    }
    
    public Texture2D MaskTexture
    {
        get { return m_MaskTexture; }
        set
        {
            // Renderer.material gives this renderer its own material instance, so the texture
            // affects only this object. The value is stored only when this check passes.
            if (m_Renderer.material != null)
            {
                m_MaskTexture = value;
                m_Renderer.material.SetTexture("_MaskTex", m_MaskTexture);
            }
        }
    }

#endregion Properties

#region Unity Methods

    protected virtual void Awake()
    {
        if (m_Renderer == null)
        {
            m_Renderer = GetComponentInChildren<Renderer>();
        }

        if (!string.IsNullOrEmpty(m_MaskShaderName))
        {
            // When the name is empty, the material keeps its own shader.
            m_Renderer.material.shader = Shader.Find(m_MaskShaderName);
        }
        
        SetMask(m_MaskAnchor, m_MaskTexture);
        
    }

    protected virtual void LateUpdate()
    {
        if (m_Renderer.material != null && m_MaskAnchor != null && m_MaskTexture != null)
        {
            Vector3 mainScale = transform.lossyScale;

            m_Renderer.material.SetVector("_MaskCenter", m_MaskAnchor.position);
            
            // Flips the z component when exactly one of the x and y scales is negative, so a
            // mirrored object's mask turns the matching way. Example: scale (-1, 1) multiplies z
            // by -1, while (-1, -1) multiplies it by 1.
            Quaternion rotation = new Quaternion(m_MaskAnchor.rotation.x, m_MaskAnchor.rotation.y,
                m_MaskAnchor.rotation.z * (mainScale.x >= 0f ? 1 : -1) * (mainScale.y >= 0f ? 1 : -1),
                m_MaskAnchor.rotation.w);
            Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            
            m_Renderer.material.SetMatrix("_MaskRotationMatrix", rotationMatrix);
            
            Vector4 maskSize = Vector4.zero;
            // Texture pixels times the anchor's local scale, not its world scale. Example: a
            // 256×128 texture under scale 0.5 gives 128×64.
            maskSize.x = m_MaskTexture.width * m_MaskAnchor.transform.localScale.x;
            maskSize.y = m_MaskTexture.height * m_MaskAnchor.transform.localScale.y;
                                                    
            m_Renderer.material.SetVector("_MaskSize", maskSize);
        }
    }

    protected virtual void OnDestroy()
    {
        m_MaskAnchor = null;
        m_MaskTexture = null;
    }

#endregion Unity Methods

#region Public Methods

    public virtual void SetMask(Transform maskAnchor, Texture2D maskTexture)
    {
        MaskAnchor = maskAnchor;
        MaskTexture = maskTexture;
    }
    
#endregion Public Methods

}
