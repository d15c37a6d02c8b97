/*
 * Turns tray items into dragged copies for the builder, with its own path for the scroll
 * controller's hint item. Clone releases the data item's collider info, then checks whether the
 * container is the hint container. A normal item is marked as tried, cloned by the base manager
 * and given a grid object from GridObjectPath. If its id names an engine, the train icon
 * availability is refreshed from that engine plus the engines already on the track. The hint item
 * goes through HintClone, which instantiates a copy under this manager, copies its setup, shifts
 * the original in z, registers it and moves the new-item effect over to the copy. GridObjectPath
 * should be set before cloning, since both branches pass it to CreateGridObject.
 */
using UnityEngine;
using TelraTia.Extensions;

public class BuilderTrayItemManager : DraggableItemContainerManager
{
	//-------------------
	// private

	private string m_GridObjectPath = string.Empty;

	//===================
	// ACCESSORS
	//===================

	public string GridObjectPath { get { return m_GridObjectPath; } set { m_GridObjectPath = value; } }

	//===================
	// PUBLIC FUNCTIONS
	//===================

	public override GameObject Clone(GameObject objToClone)
	{
		GameObject itemToReturn = null;
		BuilderDraggableItemContainer draggableItemContainer = objToClone.GetComponent<BuilderDraggableItemContainer>();
		BuilderScrollDataItem builderScrollDataItem = draggableItemContainer.ScrollDataItem as BuilderScrollDataItem;
		// Runs before the branch, so hint and normal items both release their collider info.
		builderScrollDataItem.DeReferenceColliderInfo();

		if (draggableItemContainer != (m_ScrollController as BuilderScrollItemController).HintItemContainer)
		{
			builderScrollDataItem.ItemTried = true;
			itemToReturn = base.Clone(objToClone);
			draggableItemContainer.CreateGridObject(m_GridObjectPath);
			// The item id is converted to a name and parsed as an engine id; NONE means the item
			// is not an engine and the icons are left alone.
			string itemName = TelraTia.Extensions.EnumExtensions.AssetNameToEnum(builderScrollDataItem.ItemId);
			GameEnums.eEngineId engineId = GameEnums.eEngineId.NONE;
			GenericFunctions.TryParse(itemName, out engineId);
			if (engineId != GameEnums.eEngineId.NONE)
			{
				GameUIController gameUIController = ToolProvider.GetGameUIController();
				if (gameUIController != null)
				{
					BuilderScrollItemController builderScrollItemController = ToolProvider.GetGameUIController().TrayController.ScrollItemController as BuilderScrollItemController;

					// The list holds the dragged engine first, then each engine on the track;
					// dragging X with A and B on the track gives [X, A, B].
					System.Collections.Generic.List<GameEnums.eEngineId> availableEngines = new System.Collections.Generic.List<GameEnums.eEngineId>();
					availableEngines.Add((GameEnums.eEngineId)System.Enum.Parse(typeof(GameEnums.eEngineId), itemName));

					foreach (GameEnums.eEngineId eId in ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds)
					{
						availableEngines.Add(eId);
					}

					builderScrollItemController.UpdateTrainIconAvailabilities(availableEngines);
				}
			}
		}
		else
		{
			itemToReturn = HintClone(objToClone);
			draggableItemContainer.CreateGridObject(m_GridObjectPath);
		}
		return itemToReturn;
	}

	//===================
	// PROTECTED FUNCTIONS
	//===================

	protected GameObject HintClone(GameObject objToClone)
	{
		ItemContainer itemContainer = objToClone.GetComponent<ItemContainer>();
		BuilderScrollDataItem builderScrollDataItem = itemContainer.ScrollDataItem as BuilderScrollDataItem;
		ItemContainer clonedItemContainer = null;

		GameObject clone = null;

		if (objToClone != null)
		{
			// The copy is placed under this manager and keeps the original's name.
			clone = GameObject.Instantiate(objToClone) as GameObject;
			if (clone != null)
			{
				clone.name = objToClone.name;
				clone.transform.parent = transform;

				if (itemContainer.ScrollDataItem != null)
				{
					clonedItemContainer = clone.GetComponent<ItemContainer>();
					// The data item now points at the copy's item rather than the original's.
					itemContainer.ScrollDataItem.m_ToBeDisplayed = clonedItemContainer.Item;
					clonedItemContainer.DetectButtons = itemContainer.DetectButtons;
					clonedItemContainer.ScrollController = itemContainer.ScrollController;

					if (m_ScrollController is DraggableScrollItemController)
					{
						// The copy takes its multi-touch setting from the manager's scroll
						// controller when that controller is draggable.
						clonedItemContainer.HandleMultipleTouch = (m_ScrollController as DraggableScrollItemController).HandleMultipleTouch;
					}

					if (clonedItemContainer is DraggableItemContainer && itemContainer is DraggableItemContainer)
					{
						//this is the parent items container, assigned to the cloned clone when it is created.
						(clonedItemContainer as DraggableItemContainer).ItemContainersManager = (itemContainer as DraggableItemContainer).ItemContainersManager;
					}
				}

				clone.transform.localPosition = objToClone.transform.localPosition;
				clone.transform.localScale = objToClone.transform.localScale;
				// The copy takes the original's position and scale, and the original is then moved
				// by minus DRAGGABLE_ITEM_CONTAINER_ZOFFSET on z, so the two no longer share a
				// depth.
				objToClone.transform.localPosition = new Vector3(objToClone.transform.localPosition.x, objToClone.transform.localPosition.y, objToClone.transform.localPosition.z - DRAGGABLE_ITEM_CONTAINER_ZOFFSET);
				//call UI event
				OnClone(itemContainer, clone.GetComponent<ItemContainer>());

				if (m_ScrollController != null)
				{
					//pass new container object and old cloned object to clean up items
					m_ScrollController.UpdateItemContainersList(ref clone, ref objToClone);
				}

				//keep track of all containers made
				if (objToClone != null && !m_CurrentDraggableItemContainers.Contains(objToClone))
				{
					// The Contains check keeps the same container from being listed twice.
					m_CurrentDraggableItemContainers.Add(objToClone);
				}
			}
		}

		BuilderDraggableItemContainer bdic = clonedItemContainer as BuilderDraggableItemContainer;

		// The effect call runs once with true on the current effect; the data item is then given
		// the copy's effect and the call runs again with false.
		builderScrollDataItem.TryDisplayNewItemEffect(true);
		builderScrollDataItem.m_NewItemEffect = bdic.m_NewItemEffect;
		builderScrollDataItem.TryDisplayNewItemEffect(false);

		return clone;
	}
}
