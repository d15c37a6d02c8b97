/*
 * Tutorial step in which the player paints terrain with the grid painter, followed by FREE_FORM.
 * Each painting stroke that starts and then stops counts as a step, and the step ends once
 * m_CurrentProgressionIndex reaches 3. Ending unsubscribes from the painter, stops painting and
 * closes the tray and tabs before the base ending runs. Terrain dropped over any grid tile is
 * accepted, and every other drop is left to the base check.
 */
using UnityEngine;

public class PlaceTerrains : BaseDragItemFtuxBehaviour
{
	/// <summary>
	/// Set by a painting start, so a stop that has no start before it is not counted.
	/// </summary>
	private bool m_PaintingStarted;

	public override void Initialize()
	{
		base.Initialize();
		m_CurrentProgressionIndex = 0;
		m_PaintingStarted = false;
		ToolProvider.GridPainter.m_OnPaintingStarted += OnPaintingStarted;
		ToolProvider.GridPainter.m_OnPaintingStopped += OnPaintingStopped;
	}

	public override bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
	{
		// Terrain is accepted only when its position maps to a tile; otherwise the base check
		// decides.
		if (droppedGridObject.GridObjectType == GameEnums.eGridObjectType.TERRAIN)
		{
			Tile tileFromWorldPosition = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(droppedGridObject.transform.position);
			if (tileFromWorldPosition != null)
			{
				return true;
			}
		}
		return base.ValidateDroppedGridObject(droppedGridObject, preValidate);
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.PLACE_TERRAINS;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.FREE_FORM;
		m_InitialTrayType = GameEnums.eGridObjectType.TERRAIN;
	}

	protected override void OnDragHintTimerDone()
	{
		base.OnDragHintTimerDone();
		// The painter hint runs from the first to the last tile in the grid's list, so the list
		// must not be empty.
		Vector3 from = ToolProvider.GetCurrentBuilderMode().Grid.TileList[0].transform.position;
		Vector3 to = ToolProvider.GetCurrentBuilderMode().Grid.TileList[ToolProvider.GetCurrentBuilderMode().Grid.TileList.Count - 1].transform.position;
		m_FtuxController.BulderScrollItemController.PlayPainterHint(from, to, ActivateTouch);
	}

	protected override void EndFtuxBehaviour()
	{
		ToolProvider.GridPainter.m_OnPaintingStarted -= OnPaintingStarted;
		ToolProvider.GridPainter.m_OnPaintingStopped -= OnPaintingStopped;
		ToolProvider.GridPainter.StopPainting();
		ToolProvider.GetGameUIController().TrayController.CloseTray();
		ToolProvider.GetGameUIController().TrayTabsController.CloseTabsPanel();
		base.EndFtuxBehaviour();
	}

	private void OnPaintingStarted()
	{
		m_PaintingStarted = true;
		// Restarting a running timer pushes the drag hint back while the player is painting.
		if (m_DragHintWaitTimer.IsStarted)
		{
			m_DragHintWaitTimer.Restart();
		}
	}

	private void OnPaintingStopped()
	{
		if (m_PaintingStarted)
		{
			m_PaintingStarted = false;
			OnNewStepCompleted();
			m_ShouldPlayFirstHint = false;
			if (m_CurrentProgressionIndex >= 3)
			{
				EndFtuxBehaviour();
			}
		}
	}
}
