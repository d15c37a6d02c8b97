/*
 * Tap-tray step that only sets its configuration: it unlocks the STUNT tray, starts from the track
 * tray with the tray closed, and leads to PLACE_STUNTS_TRAY.
 */
using UnityEngine;

public class TapStuntsTrayFtuxBehaviour : BaseTapTrayFtuxBehaviour
{
	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.TAP_STUNTS_TRAY;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY;
		m_TrayToUnlock = GameEnums.eGridObjectType.STUNT;
		m_InitialTrayType = GameEnums.eGridObjectType.TRACK;
		m_OpenTrayOnStart = false;
	}
}
