/*
 * Loads a GridObject prefab from Resources using the folder path plus the item id, and returns a
 * renamed instance, or null if loading fails.
 */
using UnityEngine;

public class BuilderItemLoader : MonoBehaviour
{
    #region Public Static Methods
    public static GridObject LoadGridObject(string itemId, string folderPath = "", bool ignoreLogError = false)
    {
        string itemToLoad = folderPath + itemId;

        // Every train uses the same base prefab, and the caller then sets it up per engine.
        if(folderPath == "Prefabs/GridObjects/Trains/")
        {
            itemToLoad = "Prefabs/GridObjects/Trains/BaseTrain";
        }
        GridObject baseRes = Resources.Load<GridObject>(itemToLoad);
        if (baseRes == null)
        {
            if (!ignoreLogError)
            {
                Debug.LogError("Grid Object to load is null!!! Name: " + itemToLoad);
            }
            return null;
        }

        GridObject gridObject = GameObject.Instantiate(baseRes);
        // Removes the "(Clone)" suffix Unity adds, so the name matches the prefab's name.
        gridObject.gameObject.name = gridObject.gameObject.name.Replace("(Clone)", string.Empty);

        return gridObject;
    }
    #endregion
}
