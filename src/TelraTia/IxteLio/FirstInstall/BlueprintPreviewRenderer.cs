/*
 * Builds a square texture snapshot of what a camera sees, with size and formats chosen from the
 * device strength that LODManager reports. The constructor fixes a transparent solid-colour clear
 * preset and the texture settings once. RenderToTexture then swaps that preset onto the camera,
 * renders through ImageManager.RenderToTexture, and puts the camera's own background colour and
 * clear flags back. Every render from one instance uses the same size and formats.
 */
using UnityEngine;

namespace TelraTia.IxteLio.FirstInstall
{
    /**
     * @brief Class that generate a screenshot from a rendering camera
     */
    public class BlueprintPreviewRenderer
    {
        /// <summary>
        /// Only these two camera fields are swapped around a render, so only they are restored
        /// afterwards.
        /// </summary>
        private struct sCameraSettings
        {
            public Color backgroundColor;
            public CameraClearFlags clearFlags;
        }

        /// <summary>
        /// GetTextureSettings never sets apply, respectAspect, renderTexturePath or destination, so
        /// they keep their default values (false, false, null, null) and are passed to ImageManager
        /// that way.
        /// </summary>
        private struct sTextureSettings
        {
            public bool apply;
            public bool respectAspect;
            public int depthBuffer;
            public int imageSize;
            public string renderTexturePath;
            public RenderTextureFormat renderTextureFormat;
            public Texture2D destination;
            public TextureFormat textureFormat;
        }

        /// <summary>
        /// Depth buffer bit count given to the render texture.
        /// </summary>
        private const int DEPTH_BITS = 16;

        private sCameraSettings m_ClearCameraSettings = default(sCameraSettings);
        private sTextureSettings m_TextureSettings = default(sTextureSettings);

        #region TextureSettings
        private static class TextureSizes
        {
            public const int HIGH_END = 1024;
            public const int MID_END = 512;
            public const int LOW_END = 256;
        }

        /**HELPERS
      */

        private static int GetImageSize(LODManager.eDeviceStrength deviceLevel)
        {
            int imageSize = 0;
            // Unrecognised strengths fall through to the LOW_END case. For example, MID_END gives
            // 512, so the snapshot is 512 by 512.
            switch(deviceLevel)
            {
                case LODManager.eDeviceStrength.HIGH_END:
                    imageSize = TextureSizes.HIGH_END;
                    break;
                case LODManager.eDeviceStrength.MID_END:
                    imageSize = TextureSizes.MID_END;
                    break;
                case LODManager.eDeviceStrength.LOW_END:
                default:
                    imageSize = TextureSizes.LOW_END;
                    break;
            }
            return imageSize;
        }

        private static RenderTextureFormat GetRenderTextureFormat(LODManager.eDeviceStrength deviceLevel)
        {
            RenderTextureFormat rendererTextureFormat = RenderTextureFormat.Default;
            // The half-float render format is used only on HIGH_END devices that also report
            // ARGBHalf support. Otherwise the platform default format is used.
            if(deviceLevel == LODManager.eDeviceStrength.HIGH_END 
               && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf))
            {
                rendererTextureFormat = RenderTextureFormat.ARGBHalf;
            }
            return rendererTextureFormat;
        }

        private static TextureFormat GetTextureFormat(LODManager.eDeviceStrength deviceLevel)
        {
            TextureFormat textureFormat = TextureFormat.RGBA32;
            // Same rule as the render format: RGBAHalf only on supported HIGH_END devices,
            // otherwise 8-bit-per-channel RGBA32.
            if (deviceLevel == LODManager.eDeviceStrength.HIGH_END
               && SystemInfo.SupportsTextureFormat(TextureFormat.RGBAHalf))
            {
                textureFormat = TextureFormat.RGBAHalf;
            }
            return textureFormat;
        }

        private static sTextureSettings GetTextureSettings(LODManager.eDeviceStrength deviceLevel)
        {
            // Starting from a new struct leaves every field not assigned below at its default
            // value.
            sTextureSettings textureSettings = new sTextureSettings();
            textureSettings.depthBuffer = DEPTH_BITS;
            textureSettings.renderTextureFormat = GetRenderTextureFormat(deviceLevel);
            textureSettings.imageSize = GetImageSize(deviceLevel);
            textureSettings.textureFormat = GetTextureFormat(deviceLevel);

            return textureSettings;
        }

        #endregion TextureSettings       

        #region methods

        public BlueprintPreviewRenderer()
        {
            // A clear colour with SolidColor flags makes the area around the rendered content
            // transparent in the snapshot.
            m_ClearCameraSettings.backgroundColor = Color.clear;
            m_ClearCameraSettings.clearFlags = CameraClearFlags.SolidColor;

            // The device level is read once here, so later changes to LODManager.Instance.Level do
            // not affect this instance.
            LODManager.eDeviceStrength deviceLevel = LODManager.Instance.Level;
            m_TextureSettings = GetTextureSettings(deviceLevel);
        }
        /**Rendering methods*/
        //==================================================================
        public Texture2D RenderToTexture(Camera camera)
        {
            Texture2D newTexture2D = null;

            //Cache the pre-saved blueprint backgroundcolor + flags
            sCameraSettings cachedSettings = CreateCameraSettings(camera);
            // The camera's settings must be captured before this overwrite, or the restore
            // afterwards would reapply the clear preset.
            ApplyCameraSettings(camera, m_ClearCameraSettings);

            bool toApply = m_TextureSettings.apply;
            Texture2D destination = m_TextureSettings.destination;

            // Width and height both come from imageSize, so the result is always square.
            newTexture2D = ImageManager.RenderToTexture(camera,
                                                         m_TextureSettings.imageSize, m_TextureSettings.imageSize,
                                                         m_TextureSettings.textureFormat, m_TextureSettings.renderTextureFormat,
                                                         destination,
                                                         toApply,
                                                         m_TextureSettings.respectAspect,
                                                         m_TextureSettings.renderTexturePath, m_TextureSettings.depthBuffer,
                                                         false);

            //Revert back
            ApplyCameraSettings(camera, cachedSettings);

            return newTexture2D;
        }

        /**Camera processing
         */
        private static void ApplyCameraSettings(Camera camera, sCameraSettings settings)
        {
            // A null camera is left untouched, so neither the swap nor the restore does anything.
            if (camera != null)
            {
                camera.backgroundColor = settings.backgroundColor;
                camera.clearFlags = settings.clearFlags;
            }
        }

        private static sCameraSettings CreateCameraSettings(Camera camera)
        {
            sCameraSettings settings = new sCameraSettings();
            // For a null camera this returns a struct with default field values.
            if (camera != null)
            {
                settings.backgroundColor = camera.backgroundColor;
                settings.clearFlags = camera.clearFlags;
            }
            return settings;
        }
        //==================================================================
        #endregion methods
    }
}
