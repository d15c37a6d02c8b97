/*
 * Holds the showcase presets and shelf items as lists filled in the inspector or, for shelf items,
 * from child components. Both lookups scan their list in order and return the first match or null.
 */
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;
using UnityEngine;

/// <summary>
/// Data Class which holds various CollectionPresets which required for Builder Mode for showcasing an object.
/// </summary>
public class CollectionBuilderModePresets : MonoBehaviour
{
    public enum ePreset
    {
        SIX_TILE_LOOP = 0,
        EIGHT_TILE_LOOP,
        FIVE_TILE_STRAIGHT,
        SEVEN_TILE_STRAIGHT,
        STUNT_TILE,
        /// <summary>
        /// Sentinel returned by the item-to-preset lookup when an item has no showcase preset.
        /// </summary>
        NOT_FOUND
    }

    [SerializeField]
    protected List<CollectionPreset> m_Presets = null;

    public List<CollectionPreset> Presets { get => m_Presets; }

    public CollectionPreset GetPresetByID(ePreset preset )
    {
        for(int i = 0; i < Presets.Count; i++)
        {
            if(Presets[i].PresetID == preset)
            {
                return Presets[i];
            }
        }

        return null;
    }
}

/// <summary>
/// Stuff to Modify for Preset Setups
/// </summary>
[ExecuteInEditMode]
public class CollectionGridObjectShelf : MonoBehaviour
{
    [SerializeField]
    protected List<ShelfItem> m_ShelfItems = new List<ShelfItem>();

    public List<ShelfItem> ShelfItems { get => m_ShelfItems; }

    public ShelfItem GetShelfItemById(string itemId)
    {
        for(int i = 0; i < m_ShelfItems.Count; i++)
        {
            // Matches either the raw id or its asset-name form, so both spellings find the same
            // shelf item.
            if(m_ShelfItems[i].ItemName == itemId || m_ShelfItems[i].ItemName == itemId.EnumToAssetName())
            {
                return m_ShelfItems[i];
            }
        }

        return null;
    }

    [ContextMenu("GetAllShelfItems")]
    void GetAllShelfItemsInChildren()
    {
        // Editor-only refresh that includes inactive children and replaces the whole list.
        m_ShelfItems = GetComponentsInChildren<ShelfItem>(true).ToList();
    }
}
