/*
 * Tap-tray step that only sets its configuration: it unlocks the TERRAIN tray, starts from the toy
 * tray with the tray closed, and leads to PLACE_TERRAINS.
 */
using UnityEngine;

public class TapTerrainsTray : BaseTapTrayFtuxBehaviour
{
	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.TAP_TERRAIN_TRAY;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.PLACE_TERRAINS;
		m_TrayToUnlock = GameEnums.eGridObjectType.TERRAIN;
		m_InitialTrayType = GameEnums.eGridObjectType.TOY;
		m_OpenTrayOnStart = false;
	}
}
