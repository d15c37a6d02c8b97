/*
 * Loads the terrain prefab named after the terrain type via EnumToAssetName and instantiates it.
 * It then strips the "(Clone)" suffix Unity adds to the names of copies.
 */
using UnityEngine;
using TelraTia.Extensions;

public static class TerrainHelper
{
    public static GridObject GetTerrainGridObjectClone(GameEnums.eTerrainType terrainType)
    {
        GridObject terrainObject = Object.Instantiate(Resources.Load<GridObject>("Prefabs/GridObjects/Terrain/" + terrainType.ToString().EnumToAssetName()));
        if (terrainObject == null)
        {
            Debug.LogError("Could not instantiate terrain of type : " + terrainType);
        }

        terrainObject.gameObject.name = terrainObject.gameObject.name.Replace("(Clone)", string.Empty);
        return terrainObject;
    }
}
