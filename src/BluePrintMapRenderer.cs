/*
 * Shows a saved blueprint screenshot on a renderer. A pack name and image id are joined with a
 * shared separator into a blueprint id, which names a texture loaded from Blueprints/Screenshots
 * under persistent data and set as the material's main texture. Awake must run first so later
 * changes go to a per-instance material.
 */
using System.IO;
using UnityEngine;

public class BluePrintMapRenderer : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private Renderer m_BlueprintMapRenderer;

    private void Awake()
    {
        // Copying the material keeps texture changes from reaching other renderers that share the
        // asset.
        m_BlueprintMapRenderer.material = new Material(m_BlueprintMapRenderer.material);
    }

    public void SetBlueprintTexture(string packName, string imageId)
    {
        string blueprintId = GenerateBlueprintId(packName, imageId);
        Texture2D mapTexture = GetBlueprintTexture(blueprintId);

        // If no texture loads, the previous texture stays in place.
        if (mapTexture != null)
        {
            m_BlueprintMapRenderer.material.SetTexture("_MainTex", mapTexture);
        }
    }

    private Texture2D GetBlueprintTexture(string imageId)
    {
        return ImageManager.LoadTextureFromDisk(GetBlueprintTextureSavePath(), imageId);
    }

    private string GetBlueprintTextureSavePath()
    {
        return Path.Combine(
            Application.persistentDataPath,
            "Blueprints/Screenshots"
        );
    }

    private string GenerateBlueprintId(string packName, string mapId)
    {
        return packName + Global.Blueprints.BlueprintBaseID + mapId;
    }

    [ContextMenu("Spawn Image")]
    private void DebugGenerateTexture()
    {
        string cityName = "COUNTRYSIDE";
        int mapId = 1;
        // Builds the id the same way as GenerateBlueprintId, e.g. "COUNTRYSIDE", then the
        // separator, then "1".
        string blueprintId = cityName + Global.Blueprints.BlueprintBaseID + mapId;

        Texture2D mapTexture = GetBlueprintTexture(blueprintId);

        if (mapTexture != null)
        {
            // Unlike SetBlueprintTexture, this edits the shared material, so every renderer using
            // it changes.
            m_BlueprintMapRenderer.sharedMaterial.SetTexture("_MainTex", mapTexture);
            m_BlueprintMapRenderer.sharedMaterial.renderQueue = 2998;
        }
    }
}
