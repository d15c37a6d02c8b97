/*
 * Tap-tray step that unlocks the TRACK tray from the train tray, followed by FIRST_PLACE_TRACKS.
 * Initialize reuses the wait timer: after INITIAL_WAIT_DURATION it spawns the first gear at the
 * FIRST_PLACE_TRACKS tile data and plays its voice-over, and then it calls UnlockTray. Tray-tab
 * listening stays off until the step ends.
 */
using UnityEngine;

public class TapTrackTrayFtuxBehaviour : BaseTapTrayFtuxBehaviour
{
	public override void Initialize()
	{
		base.Initialize();
		ToolProvider.GetGameUIController().IsListeningToTrayTabs = false;
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		m_WaitTimer.m_OnDone = SpawnFirstGear;
		m_WaitTimer.Start(INITIAL_WAIT_DURATION);
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS;
		m_TrayToUnlock = GameEnums.eGridObjectType.TRACK;
		m_InitialTrayType = GameEnums.eGridObjectType.TRAIN;
		m_OpenTrayOnStart = false;
	}

	protected override void EndFtuxBehaviour()
	{
		base.EndFtuxBehaviour();
		ToolProvider.GetGameUIController().IsListeningToTrayTabs = true;
	}

	private void SpawnFirstGear()
	{
		SpawnGearAtTile(Global.FTUXData.GetFtuxTileDatasDictionary()[GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS]);
		string text = "FTUX_GEAR1_APPEARS_A";
		VOController.StopAllVoiceOvers();
		VOController.PlayVoiceOver(text, null);
		m_WaitTimer.Stop();
		m_WaitTimer.IsHandlingPauseManager = true;
		m_WaitTimer.m_OnDone = UnlockTray;
		// The wait is 115% of the clip length; a 4-second clip gives 4.6 seconds before
		// UnlockTray.
		m_WaitTimer.Start(VOController.GetClipLength(text) * 1.15f);
	}
}
