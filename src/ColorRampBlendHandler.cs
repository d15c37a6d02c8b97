using DG.Tweening;
using UnityEngine;

/// <summary>
/// <para>This is a class used to handle blending between two or more colour ramps on the car in the central menus.</para>
/// <para>It functions by using a material with a custom shader that contains two colour ramp textures. These two colour ramps are lerped between using the material specific _Ratio variable.</para>
/// <para>The class holds two colour ramp shader variables, one overwritten when the current lerp has finished, and one served as the texture to look at. The _Ratio determines which of the two textures are visible at any given moment.</para>
/// </summary>
public class ColorRampBlendHandler : MonoBehaviour
{
    /// <summary>
    /// Static Data used for final world sequencing of actions.
    /// </summary>
    private static class SequencingParameters
    {
        public const float LERP_DURATION = 1f;
    }

    /// <summary>
    /// Static Data holding the names of key shader properties in the shader being used by this handler.
    /// </summary>
    private static class ShaderPropertyNames
    {
        public const string RAMP_TEXTURE_1 = "_RampTex1";
        public const string RAMP_TEXTURE_2 = "_RampTex2";
        public const string LERP_RATIO = "_Ratio";
    }

    /// <summary>
    /// Dedicated values, used for final world sequencing.
    /// </summary>
    private static class ShaderValues
    {
        public const float RAMP_1_RATIO = 0f;
        public const float RAMP_2_RATIO = 1f;
    }

    [Header("Components")]
    [SerializeField]
    private Renderer m_Renderer = null;
    [SerializeField]
    private Material m_Material = null;

    private bool m_HasInit = false;
    private Tweener m_LerpTween = null;

    private Texture m_QueuedTexture = null;
    
    /// <summary>
    /// Returns if a lerp is currently occurring.
    /// </summary>
    public bool IsLerping
    {
        get
        {
            // A tween that exists but has finished or been paused counts as not lerping.
            return (m_LerpTween != null) && m_LerpTween.IsPlaying();
        }
    }

    /// <summary>
    /// Returns the material being lerped.
    /// </summary>
    public Material LerpingMaterial
    {
        get
        {
            if(!m_HasInit)
            {
                Initialize();
            }
            return m_Material;
        }
    }

    /// <summary>
    /// Returns the Texture on the appropriate end of the ramp at the given Ratio.
    /// </summary>
    private Texture CurrentTexture
    {
        get
        {
            // Exact float comparison: only a ratio of exactly 1 selects ramp 2, so a blend stopped
            // midway reports ramp 1.
            if (m_Material.GetFloat(ShaderPropertyNames.LERP_RATIO) == ShaderValues.RAMP_2_RATIO)
            {
                return m_Material.GetTexture(ShaderPropertyNames.RAMP_TEXTURE_2);
            }

            return m_Material.GetTexture(ShaderPropertyNames.RAMP_TEXTURE_1);
        }
    }

    /// <summary>
    /// Initializes the handler. Makes the material independent, and sets the renderer's material to the new material instance.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (!m_HasInit)
        {
            m_HasInit = true;
            // Clones the serialized material so blending never alters the shared asset; the flag
            // keeps this to one clone per handler.
            m_Material = new Material(m_Material);
            m_Renderer.sharedMaterial = m_Material;
        }
    }

    /// <summary>
    /// Takes a new Texture and overwrites the incoming Texture on the shader. Will either set the colour straight away to the new one (not perform a lerp), or lerp between the new colour and the current colour with the appropriate setup.
    /// </summary>
    /// <param name="newTexture"> The new texture to set and lerp towards </param>
    /// <param name="killLerpInProgress"></param>
    public void ChangeTexture(Texture newTexture, bool killLerpInProgress = false, bool setToNewColor = false)
    {
        if(!m_HasInit)
        {
            Initialize();
        }
        VerifyRendererMaterialIntegrity();

        // Without the kill flag a running blend is not interrupted; the texture is queued instead,
        // and a newer call replaces an older queued one.
        if (killLerpInProgress && (m_LerpTween != null))
        {
            m_LerpTween.Kill();
            m_LerpTween = null;
        }
        else if((m_LerpTween != null) && m_LerpTween.IsPlaying())
        {
            m_QueuedTexture = newTexture;
            return;
        }

        // Copies the visible ramp into slot 1 before slot 2 is overwritten, so the next blend
        // starts from what is on screen.
        m_Material.SetTexture(ShaderPropertyNames.RAMP_TEXTURE_1, CurrentTexture);
        m_Material.SetTexture(ShaderPropertyNames.RAMP_TEXTURE_2, newTexture);
        // Ratio 1 shows the new ramp at once; ratio 0 keeps the old one until StartLerping runs.
        if (setToNewColor)
        {
            m_Material.SetFloat(ShaderPropertyNames.LERP_RATIO, ShaderValues.RAMP_2_RATIO);
        }
        else
        {
            m_Material.SetFloat(ShaderPropertyNames.LERP_RATIO, ShaderValues.RAMP_1_RATIO);
        }
    }

    /// <summary>
    /// Starts the lerping tween if one isn't currently playing.
    /// </summary>
    public void StartLerping(bool killLerpInProgress = false)
    {
        if (!m_HasInit)
        {
            Initialize();
        }
        VerifyRendererMaterialIntegrity();

        if (killLerpInProgress && (m_LerpTween != null))
        {
            m_LerpTween.Kill();
            m_LerpTween = null;
        }

        if ((m_LerpTween == null) || !m_LerpTween.IsPlaying())
        {
            float duration = SequencingParameters.LERP_DURATION;

            // Scales time by the remaining distance, e.g. ratio 0.25 gives 1 * 0.75 = 0.75s, so
            // resumed blends keep a constant speed.
            duration *= (1f - m_Material.GetFloat(ShaderPropertyNames.LERP_RATIO));
            m_LerpTween =
                m_Material.DOFloat(ShaderValues.RAMP_2_RATIO, ShaderPropertyNames.LERP_RATIO, duration)
                .OnComplete(OnLerpingComplete);
        }
    }

    /// <summary>
    /// Duplicates the given colour ramp handler's current state and matches the material (parameters) to it.
    /// </summary>
    /// <param name="other"></param>
    public void DuplicateOther(ColorRampBlendHandler other, bool copyLerping = false, bool clearQueuedTexture = true)
    {
        if (!m_HasInit)
        {
            Initialize();
        }
        VerifyRendererMaterialIntegrity();

        Material otherLerpingMaterial = other.LerpingMaterial;
        m_Material.SetTexture(ShaderPropertyNames.RAMP_TEXTURE_1, otherLerpingMaterial.GetTexture(ShaderPropertyNames.RAMP_TEXTURE_1));
        m_Material.SetTexture(ShaderPropertyNames.RAMP_TEXTURE_2, otherLerpingMaterial.GetTexture(ShaderPropertyNames.RAMP_TEXTURE_2));
        m_Material.SetFloat(ShaderPropertyNames.LERP_RATIO, otherLerpingMaterial.GetFloat(ShaderPropertyNames.LERP_RATIO));

        // Restarts the blend from the copied ratio rather than sharing the other handler's tween.
        if (copyLerping && other.IsLerping)
        {
            StartLerping(true);
        }

        if (clearQueuedTexture)
        {
            m_QueuedTexture = null;
        }
    }

    private void OnLerpingComplete()
    {
        if (m_LerpTween != null)
        {
            m_LerpTween.Kill();
            m_LerpTween = null;
        }

        // Plays the queued change as a fresh blend from the ramp now shown.
        if (m_QueuedTexture != null)
        {
            ChangeTexture(m_QueuedTexture);
            StartLerping(false);

            m_QueuedTexture = null;
        }
    }

    /// <summary>
    /// Verify that the renderer has the material assigned to it. Used in-case a client uses the Renderer.material (which has cloned the material) changes the colours, and then changes back to a material that is not the instance of the current one.
    /// </summary>
    private void VerifyRendererMaterialIntegrity()
    {
        // Reassigns the handler's material if the renderer was given another one, so blends stay
        // visible.
        if((m_Renderer != null) && (m_Renderer.sharedMaterial != m_Material))
        {
            m_Renderer.sharedMaterial = m_Material;
        }
    }
}
