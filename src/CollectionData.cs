using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Which tray each item belongs to (from Configs/TraysDefinition), where its prefab lives, and the
/// showcase preset used to show it in the collection.
/// </summary>
public static class CollectionData
{
    private static Dictionary<string, GameEnums.eGridObjectType> s_ItemTrays;

    /// <summary>
    /// Reads the tray lists; kept after the first read unless forceReload.
    /// </summary>
    public static void
    Initialize(bool forceReload)
    {
        if (s_ItemTrays != null && !forceReload)
        {
            return;
        }
        s_ItemTrays = new Dictionary<string, GameEnums.eGridObjectType>();
        foreach (KeyValuePair<GameEnums.eGridObjectType, string> tray in Global.TrayItemData.TRAYS_DEFINITION_KEYS)
        {
            ArrayList items = Global.Utilities.JsonUtilities.GetArrayListFromJson(Global.TrayItemData.TRAYS_DEFINITION_PATH, tray.Value);
            for (int i = 0; items != null && i < items.Count; i++)
            {
                string item = System.Convert.ToString(items[i]);
                if (!s_ItemTrays.ContainsKey(item))
                {
                    s_ItemTrays.Add(item, tray.Key);
                }
            }
        }
    }

    /// <summary>
    /// The item's tray, NONE when no tray lists it.
    /// </summary>
    public static GameEnums.eGridObjectType
    GetTrayFromItem(string itemId)
    {
        Initialize(false);
        GameEnums.eGridObjectType tray;
        return itemId != null && s_ItemTrays.TryGetValue(itemId, out tray) ? tray : GameEnums.eGridObjectType.NONE;
    }

    public static string
    GetPrefabPathFromTrayType(GameEnums.eGridObjectType trayType)
    {
        return Global.TrayItemData.TRAY_ITEM_PATHS.ContainsKey(trayType) ? Global.TrayItemData.TRAY_ITEM_PATHS[trayType].PrefabFolderPath : string.Empty;
    }

    /// <summary>
    /// The prefab folder of the item's tray, empty for an unknown item.
    /// </summary>
    public static string
    GetPrefabPathForItem(string itemId)
    {
        return GetPrefabPathFromTrayType(GetTrayFromItem(itemId));
    }

    /// <summary>
    /// Stunts are shown on a single stunt tile, turns on a loop and straight pieces on a straight
    /// line; other items have no preset.
    /// </summary>
    public static CollectionBuilderModePresets.ePreset
    GetPresetForObject(ref string objectID)
    {
        switch (GetTrayFromItem(objectID))
        {
            case GameEnums.eGridObjectType.STUNT:
                return CollectionBuilderModePresets.ePreset.STUNT_TILE;
            case GameEnums.eGridObjectType.TRACK:
                return objectID.Contains("Turn") ? CollectionBuilderModePresets.ePreset.SIX_TILE_LOOP : CollectionBuilderModePresets.ePreset.FIVE_TILE_STRAIGHT;
            default:
                return CollectionBuilderModePresets.ePreset.NOT_FOUND;
        }
    }
}
