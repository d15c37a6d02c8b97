/*
 * Adds water sections to a spin rail. Start and end track events are wired up in Initialize and
 * are enabled or disabled together with the base events. A start event sends "WaterTrigger" to the
 * train and starts a looping sound keyed "WaterRails" on it. An end event sends "WaterEndTrigger"
 * and stops that same loop.
 */
using DG.Tweening;
using UnityEngine;

public class WaterSpinRailComponent : SpinRailComponent {
    [SerializeField]
    protected System.Collections.Generic.List<TrackEvent> m_WaterStart;

    [SerializeField]
    protected System.Collections.Generic.List<TrackEvent> m_WaterEnd;

    protected override void Initialize() {
        base.Initialize();

        for (int i = 0; i < m_WaterStart.Count; i++) {
            m_WaterStart[i].Initialize(OnWaterStartTriggered, null);
        }

        for (int i = 0; i < m_WaterEnd.Count; i++) {
            m_WaterEnd[i].Initialize(OnWaterEndTriggered, null);
        }
    }

    protected void OnWaterStartTriggered(BasicTrain train, TrackEvent trackEvent) {
        train.TrainEventHandler.HandleEvent(new sNotification("WaterTrigger", new object[0]));

        // The inspector clips are used only if all three are set; otherwise the named START, LOOP
        // and END sounds play.
        if (m_BeginClip != null && m_LoopClip != null && m_EndClip != null) {
            AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, m_BeginClip, m_LoopClip, m_EndClip, "WaterRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
        } else {
            AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, "TRSB_Nav_WaterGrind_START", "TRSB_Nav_WaterGrind_LOOP", "TRSB_Nav_WaterGrind_END", "WaterRails", Global.SFXData.AudioSourceDatas.TRAIN_STUNTS_AUDIO_SOURCE_DATA);
        }
    }

    protected void OnWaterEndTriggered(BasicTrain train, TrackEvent trackEvent) {
        train.TrainEventHandler.HandleEvent(new sNotification("WaterEndTrigger", new object[0]));
        // Stops the loop by the same key and train used at start, so the two must stay in step.
        AudioManager.Instance.StopLooping3DSFX("WaterRails", train);
    }

    /// <summary>
    /// Left empty so the base class's default grid loop never plays on this rail.
    /// </summary>
    protected override void SetPlayDefaultGridSoundLoop(BasicTrain train, bool play) {
        // No default grid sound
    }

    protected override void EnableTrackEvents() {
        base.EnableTrackEvents();

        for (int i = 0; i < m_WaterStart.Count; i++) {
            m_WaterStart[i].Enable();
        }

        for (int i = 0; i < m_WaterEnd.Count; i++) {
            m_WaterEnd[i].Enable();
        }
    }

    protected override void DisableTrackEvents() {
        base.DisableTrackEvents();

        for (int i = 0; i < m_WaterStart.Count; i++) {
            m_WaterStart[i].Disable();
        }

        for (int i = 0; i < m_WaterEnd.Count; i++) {
            m_WaterEnd[i].Disable();
        }
    }
}
