/*
 * Tap-tray step that unlocks the TOY tray while the stunt tray is the initial one, followed by
 * PLACE_DECORATIONS. Tray-tab listening is off during the step and is switched back on after the
 * base ending.
 */
using UnityEngine;

public class TapDecorationTrayFtuxBehaviour : BaseTapTrayFtuxBehaviour
{
	public override void Initialize()
	{
		base.Initialize();
		ToolProvider.GetGameUIController().IsListeningToTrayTabs = false;
	}

	protected override void SetupFtuxBehaviour()
	{
		m_FtuxType = GameEnums.eBuilderModeFTUXType.TAP_DECORATION_TRAY;
		m_NextFtuxType = GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS;
		m_TrayToUnlock = GameEnums.eGridObjectType.TOY;
		m_InitialTrayType = GameEnums.eGridObjectType.STUNT;
		m_OpenTrayOnStart = false;
	}

	protected override void EndFtuxBehaviour()
	{
		base.EndFtuxBehaviour();
		ToolProvider.GetGameUIController().IsListeningToTrayTabs = true;
	}
}
