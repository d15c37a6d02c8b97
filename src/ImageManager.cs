using System.IO;
using UnityEngine;

/// <summary>
/// Camera renders to textures, and textures to and from PNG files.
/// </summary>
public static class ImageManager
{
    /// <summary>
    /// Writes aTexture as aDirectory/aName.png, making the directory if needed.
    /// </summary>
    public static void
    SaveTextureToDisk(string aDirectory, string aName, Texture2D aTexture)
    {
        Directory.CreateDirectory(aDirectory);
        File.WriteAllBytes(GetPngPath(aDirectory, aName), aTexture.EncodeToPNG());
    }

    /// <summary>
    /// The texture SaveTextureToDisk wrote, or null when there is no such file.
    /// </summary>
    public static Texture2D
    LoadTextureFromDisk(string aDirectory, string aName)
    {
        string path = GetPngPath(aDirectory, aName);
        if (!File.Exists(path))
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path));
        return texture;
    }

    /// <summary>
    /// Renders aCamera into a render texture (the asset at aRenderTexturePath in Resources, else
    /// a new one) and reads it into aDestination or a new texture of aWidth x aHeight. With
    /// aRespectAspect the height follows the camera's aspect.
    /// </summary>
    public static Texture2D
    RenderToTexture(Camera aCamera, int aWidth, int aHeight, TextureFormat aTextureFormat, RenderTextureFormat aRenderTextureFormat,
                    Texture2D aDestination = null, bool aApply = true, bool aRespectAspect = false, string aRenderTexturePath = null,
                    int aDepthBuffer = 24, bool aMipChain = false)
    {
        if (aRespectAspect && aCamera.aspect > 0f)
        {
            aHeight = Mathf.RoundToInt(aWidth / aCamera.aspect);
        }

        RenderTexture renderTexture = string.IsNullOrEmpty(aRenderTexturePath) ? null : Resources.Load<RenderTexture>(aRenderTexturePath);
        if (renderTexture == null)
        {
            renderTexture = new RenderTexture(aWidth, aHeight, aDepthBuffer, aRenderTextureFormat);
        }

        RenderTexture previousTarget = aCamera.targetTexture;
        RenderTexture previousActive = RenderTexture.active;
        aCamera.targetTexture = renderTexture;
        aCamera.Render();

        Texture2D texture = aDestination != null ? aDestination : new Texture2D(aWidth, aHeight, aTextureFormat, aMipChain);
        RenderTexture.active = renderTexture;
        texture.ReadPixels(new Rect(0, 0, aWidth, aHeight), 0, 0);
        if (aApply)
        {
            texture.Apply();
        }

        RenderTexture.active = previousActive;
        aCamera.targetTexture = previousTarget;
        return texture;
    }

    private static string
    GetPngPath(string aDirectory, string aName)
    {
        return Path.Combine(aDirectory, aName + ".png");
    }
}
