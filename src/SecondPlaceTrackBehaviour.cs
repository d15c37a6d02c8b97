/*
 * Second track-placing step, followed by THIRD_PLACE_TRACKS. On start it sets the collected and
 * confirmed gear counts to 1, then reinitializes the gear panel.
 */
using UnityEngine;

public class SecondPlaceTrackBehaviour : BaseTrackDragFtuxBehaviour
{
	public override void Initialize()
	{
		base.Initialize();
		ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears = 1;
		ToolProvider.GetCurrentBuilderMode().GearController.GearsCollectedConfirmed = 1;
		ToolProvider.GetGameUIController().GearPanel.Initialize();
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS;
		m_InitialTrayType = GameEnums.eGridObjectType.TRACK;
	}
}
