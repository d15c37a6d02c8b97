/*
 * Runs the engine-placement step. It plays an intro voice-over if none is playing, then listens to
 * the train controller. When a notification reports at least one engine on the track, it stops the
 * drag hint and ends the behaviour half a second later. Items dropped on a tile with no snapped
 * object are rejected.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers.VoiceoverResources;
using System.Collections.Generic;

public class PlaceEngineFtuxBehaviour : BaseDragItemFtuxBehaviour
{
    const float TRIGGER_END_BEHAVIOUR_DELAY = 3f;

    public override void Initialize()
    {
        base.Initialize();

        if (VOController.IsPlaying == false)
        {
            VOController.PlayVoiceOver("FTUX_ENGINE_TRAY_SEQUENCE");
        }
        // Removed either when a train is placed or when the behaviour ends.
        ToolProvider.GetCurrentBuilderMode().TrainController.RegisterObserver(this);
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is TrainController == true)
        {
            sNotification notification = (sNotification)args;
            if (notification.Key == @"TrainsOnTrackUpdated")
            {
                // Assumes the first argument of this notification is the list of engine ids now on
                // the track.
                List<GameEnums.eEngineId> engineIdsOnTrack = (List<GameEnums.eEngineId>)notification.args[0];
                if (engineIdsOnTrack.Count > 0)
                {
                    OnTrainPlaced();
                }
            }
        }
    }

    public override bool ValidateDroppedGridObject(GridObject droppedGridObject, bool preValidate = false)
    {
        Tile snappedTile = ToolProvider.GetCurrentBuilderMode().GridHandler.GetTileFromWorldPosition(droppedGridObject.transform.position);
        // Applies to every item, not only engines.
        if (snappedTile == null || snappedTile.SnappedObject == null)
        {
            // items may not be dragged off the ground
            if (preValidate == false)
            {
                OnDroppedGridObjectValidationFailed(droppedGridObject);
            }
            return false;
        }

        return base.ValidateDroppedGridObject(droppedGridObject, preValidate);
    }

    protected override void SetupFtuxBehaviour()
    {
        m_FtuxType = GameEnums.eBuilderModeFTUXType.PLACE_ENGINE;
        m_NextFtuxType = GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY;
        m_InitialTrayType = GameEnums.eGridObjectType.TRAIN;
    }

    protected override void EndFtuxBehaviour()
    {
        ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
        base.EndFtuxBehaviour();
    }

    protected override void OnDragHintTimerDone()
    {
        base.OnDragHintTimerDone();
        // Converts the engine enum to its asset name so that the hint targets that tray item.
        m_FtuxController.BulderScrollItemController.PlayDragHint(GameEnums.eEngineId.LORVOLIA_CLASSIC.ToString().EnumToAssetName(), -1, ActivateTouch);
    }

    protected override void TryOpenFtuxProgressionPanel()
    {
    }

    private void OnTrainPlaced()
    {
        // Unsubscribing first keeps further track updates from restarting the end timer.
        ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);
        // The callback is cleared before stopping, so the drag hint cannot fire again.
        m_DragHintWaitTimer.m_OnDone = null;
        m_DragHintWaitTimer.Stop();

        m_WaitTimer.Stop();
        m_WaitTimer.IsHandlingPauseManager = true;
        m_WaitTimer.m_OnDone = EndFtuxBehaviour;
        m_WaitTimer.Start(0.5f);
    }
}
