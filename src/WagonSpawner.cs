/*
 * Loads the shared "BaseWagon" grid object, places it, sets its builder mode, then initializes its
 * train with the given wagon id and returns that train.
 */
using UnityEngine;

public class WagonSpawner : MonoBehaviour
{
	/// <summary>
	/// Spawns a new wagon based on the prefab type
	/// </summary>
	public static BasicTrain CreateWagon(string WagonId, Vector3 postion, Vector3 orientation)
	{
		GridObject newWagon = BuilderItemLoader.LoadGridObject("BaseWagon", Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.WAGON]
			.PrefabFolderPath, false);

		BasicTrain train = (newWagon as GridObjectVehicle).Train;
		
		newWagon.transform.position = postion;
		// The orientation is set on the train's transform, not on the grid object's.
		train.transform.eulerAngles = orientation;
		newWagon.BuilderMode = ToolProvider.GetCurrentBuilderMode();
		(newWagon as GridObjectVehicle).InitializeTrain(WagonId);

		return train;
	}
}
