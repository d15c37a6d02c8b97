/*
 * Tutorial step in which the player places stunt pieces from the stunt tray, followed by
 * TAP_DECORATION_TRAY. Initialize resets progression and subscribes to grid attachments, and
 * EndFtuxBehaviour unsubscribes. Each newly attached stunt counts as a step, and the step ends
 * once m_CurrentProgressionIndex reaches 3. After each counted attachment, and at start,
 * CheckItemAvailabilities greys out FTUX stunt items already on the grid and keeps the rest as
 * shake-hint targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceStuntsFtuxBehaviour : BaseDragItemFtuxBehaviour
{
	public override void Initialize()
	{
		base.Initialize();
		m_CurrentProgressionIndex = 0;
		ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnGridObjectAttached;
		CheckItemAvailabilities();
	}

	protected override void EndFtuxBehaviour()
	{
		// Unsubscribed before the base ending so that attachments after this step no longer count.
		ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttached;
		base.EndFtuxBehaviour();
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.TAP_DECORATION_TRAY;
		m_InitialTrayType = GameEnums.eGridObjectType.STUNT;
	}

	protected override void OnDragHintTimerDone()
	{
		base.OnDragHintTimerDone();
		// Only straight pieces are hint targets. If none are snapped, straightPieces is empty and no
		// drag hint is played.
		List<GridObject> snappedGridObjects = ToolProvider.GetCurrentBuilderMode().SnapGridObjects;
		List<GridObject> straightPieces = new List<GridObject>();
		for (int i = 0; i < snappedGridObjects.Count; i++)
		{
			if (snappedGridObjects[i].ObjectID.Contains("Straight"))
			{
				straightPieces.Add(snappedGridObjects[i]);
			}
		}
		if (straightPieces.Count == 0)
		{
			return;
		}
		// The hint points at the tile under a random straight piece; ActivateTouch is passed as
		// its callback.
		Tile associatedTile = straightPieces[Random.Range(0, straightPieces.Count)].AssociatedTile;
		m_FtuxController.BulderScrollItemController.PlayDragHint(string.Empty, associatedTile.TileIndex, ActivateTouch);
	}

	protected override void PlayTrayItemHint()
	{
		// Shake hints play only for a tray that has an entry in the dictionary;
		// CheckItemAvailabilities fills the STUNT entry.
		GameEnums.eGridObjectType currentTrayID = ToolProvider.GetGameUIController().CurrentTrayID;
		if (ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType.ContainsKey(currentTrayID))
		{
			ToolProvider.GetGameUIController().TrayController.ScrollItemController.PlayShakeHints();
		}
	}

	private void OnGridObjectAttached(GridObject attachedGridObject)
	{
		// Each stunt object counts once; re-attachments and non-stunt objects are ignored.
		if (!m_AttachedGridObjects.Contains(attachedGridObject) && CollectionData.GetTrayFromItem(attachedGridObject.ObjectID) == GameEnums.eGridObjectType.STUNT)
		{
			m_AttachedGridObjects.Add(attachedGridObject);
			OnNewStepCompleted();
			m_ShouldPlayFirstHint = false;
			// CheckItemAvailabilities still runs after the step ends on the third stunt.
			if (m_CurrentProgressionIndex >= 3)
			{
				EndFtuxBehaviour();
			}
			CheckItemAvailabilities();
		}
	}

	/// <summary>
	/// Example: if the FTUX stunt list is A, B, C and A is snapped on the grid, A becomes
	/// unavailable in the tray and the shake list becomes B, C.
	/// </summary>
	private void CheckItemAvailabilities()
	{
		List<GridObject> snapGridObjects = ToolProvider.GetCurrentBuilderMode().SnapGridObjects;
		List<string> list = new List<string>();
		for (int i = 0; i < Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT].Count; i++)
		{
			list.Add(Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT][i]);
		}
		for (int j = 0; j < snapGridObjects.Count; j++)
		{
			// Null entries in the snapped list are skipped.
			if (!(snapGridObjects[j] == null))
			{
				for (int k = 0; k < Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT].Count; k++)
				{
					if (Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT][k] == snapGridObjects[j].ObjectID)
					{
						ToolProvider.GetGameUIController().TrayController.ScrollItemController.SetTrayItemAvailability(Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT][k], false);
						if (list.Contains(Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT][k]))
						{
							list.Remove(Global.FTUXData.FTUX_TRAY_ITEMS[GameEnums.eGridObjectType.STUNT][k]);
						}
					}
				}
			}
		}
		// Replaces the STUNT entry instead of merging into it.
		ToolProvider.GetGameUIController().TrayController.ScrollItemController.ShakeHintItemPerTrayType[GameEnums.eGridObjectType.STUNT] = list;
	}
}
