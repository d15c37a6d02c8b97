/*
 * Shows or hides a builder mode tray item's display object whenever the scroll list changes its
 * visibility.
 */
using UnityEngine;

public class BuilderModeScrollData : ScrollData
{
	public override void SetComponentVisible( ScrollDataItem dataItem, bool visible )
	{
		if(dataItem != null && dataItem.m_ToBeDisplayed != null)
		{
			// An unchecked cast, so any other item type throws here.
			BuilderModeTrayDataItem builderModeDataItem = (BuilderModeTrayDataItem)dataItem;
			if(visible)
			{
				GameObjectPre4Support.SetActiveRecursivelyPre4(builderModeDataItem.m_ToBeDisplayed, true);
			}
			else if(builderModeDataItem.DataItemType == BuilderModeTrayDataItem.ItemType.BUILDER_MODE && builderModeDataItem.BuilderMode.IsVisualLoaded)
			{
				GameObjectPre4Support.SetActiveRecursivelyPre4(builderModeDataItem.m_ToBeDisplayed, false);
			}
			else
			{
				// Items that are not loaded builder modes are moved far away instead of
				// deactivated. The int Random.Range excludes 10, so each axis lands between 5000
				// and 9000.
				Vector3 pos = new Vector3(1000.0f * UnityEngine.Random.Range(5, 10), 1000.0f * UnityEngine.Random.Range(5, 10), 1000.0f * UnityEngine.Random.Range(5, 10));
				builderModeDataItem.m_ToBeDisplayed.transform.position = pos;
			}
		}
	}
}
