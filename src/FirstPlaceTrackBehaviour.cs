/*
 * Runs the first track-laying step. It spawns the gear first only when no tutorial step has been
 * completed this session, and it resets the gear counts and gear panel after the base setup.
 */
using UnityEngine;

public class FirstPlaceTrackBehaviour : BaseTrackDragFtuxBehaviour
{
    public override void Initialize()
    {
        // Set before base.Initialize so that the spawn coroutine started later reads the right
        // value.
        if (m_FtuxController.LastCompletedFtuxBehaviourTypeThisGameSession == GameEnums.eBuilderModeFTUXType.NONE)
        {
            m_SpawnGearFirst = true;
        }
        else
        {
            m_SpawnGearFirst = false;
        }

        base.Initialize();

        // Resetting the counts after the base setup starts the gear panel from zero.
        ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears = 0;
        ToolProvider.GetCurrentBuilderMode().GearController.GearsCollectedConfirmed = 0;
        ToolProvider.GetGameUIController().GearPanel.Initialize();
    }

    protected override void SetupFtuxBehaviour()
    {
        m_FtuxType = GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS;
        m_NextFtuxType = GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS;
        m_InitialTrayType = GameEnums.eGridObjectType.TRACK;
    }

    protected override bool ShouldTraySelfRefresh()
    {
        // for first track tray, the tray should already be updated
        return false;
    }
}
