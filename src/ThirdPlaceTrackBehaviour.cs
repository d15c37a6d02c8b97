/*
 * Third track-placing step, followed by TAP_STUNTS_TRAY; on start it sets the gear counts to 2.
 * When the tracks are complete it plays a voice-over, turns off touch handling, locks tabs and
 * closes the tray, then sets train speed 2 after a quarter of the clip. When gear collection is
 * done it chains waits on one timer: 3.5 seconds, then it spawns the unlocked train; 2 seconds,
 * then it closes the tray and locks tabs; 1 second, then it ends the step, which turns touch
 * handling back on.
 */
using UnityEngine;
using TelraTia.Extensions;

public class ThirdPlaceTrackBehaviour : BaseTrackDragFtuxBehaviour
{
	public override void Initialize()
	{
		base.Initialize();
		ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears = 2;
		ToolProvider.GetCurrentBuilderMode().GearController.GearsCollectedConfirmed = 2;
		ToolProvider.GetGameUIController().GearPanel.Initialize();
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.TAP_STUNTS_TRAY;
		m_InitialTrayType = GameEnums.eGridObjectType.TRACK;
	}

	protected override void EndFtuxBehaviour()
	{
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
		base.EndFtuxBehaviour();
	}

	protected override void OnTracksCompleted()
	{
		StopDragHint();
		VOController.StopAllVoiceOvers();
		VOController.PlayVoiceOver("FTUX_GREENTAB_COMPLETE", null);
		// Touch handling stays off until EndFtuxBehaviour turns it back on.
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
		ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
		ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
		ToolProvider.GetGameUIController().TrayController.CloseTray();
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		m_WaitTimer.m_OnDone = OnTrackCompletedPostVO;
		// A quarter of the clip length: an 8-second clip gives 2 seconds before
		// OnTrackCompletedPostVO.
		m_WaitTimer.Start(VOController.GetClipLength("FTUX_GREENTAB_COMPLETE") * 0.25f);
		StopShakeHints();
	}

	protected override void OnTracksCompleteClever()
	{
		base.OnTracksCompleteClever();
	}

	protected override void OnGearCollectionDone()
	{
		ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
		// Tabs are locked with NONE and then the TRAIN tab alone is unlocked before the new train
		// appears.
		ToolProvider.GetGameUIController().TrayTabsController.UnlockTabPanel(GameEnums.eGridObjectType.TRAIN);
		ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		m_WaitTimer.m_OnDone = SpawnNewTrainOnGrid;
		m_WaitTimer.Start(3.5f);
	}

	private void OnTrackCompletedPostVO()
	{
		// The cheer voice-over is stopped only when it is the one playing.
		if (VOController.CurrentVoiceOver == "GOOD_ACTION_CHEER_RANDOM")
		{
			VOController.StopAllVoiceOvers();
		}
		ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2f);
		StopDragHint();
		ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
		ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
		ToolProvider.GetGameUIController().TrayController.CloseTray();
	}

	private void SpawnNewTrainOnGrid()
	{
		// The stored asset name is turned into an enum-style id; the controller loads the prefab
		// with that id and converts it back for the tray's tried flag.
		m_FtuxController.SpawnNewTrainOnGrid(Global.FTUXData.m_UnlockedTrainName.AssetNameToEnum());
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		m_WaitTimer.m_OnDone = OnNewUnlockedTrainSpawned;
		m_WaitTimer.Start(2f);
	}

	private void OnNewUnlockedTrainSpawned()
	{
		ToolProvider.GetGameUIController().TrayController.CloseTray();
		ToolProvider.GetGameUIController().TrayTabsController.LockTabPanels(GameEnums.eGridObjectType.NONE);
		ToolProvider.GetGameUIController().TrayTabsController.RefreshTabPanels();
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		// Each wait first stops the shared timer before it sets a new callback, so only one step
		// of the chain is pending at a time.
		m_WaitTimer.m_OnDone = EndFtuxBehaviour;
		m_WaitTimer.Start(1f);
	}
}
