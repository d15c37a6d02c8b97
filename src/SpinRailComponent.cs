/*
 * Drives a spin-rail piece. Start and end triggers notify the train's event handler and start or
 * stop a looping grind sound attached to that train. A serialized flag switches both notifications
 * to their upward-camera variants. Triggers get their callbacks in Awake and follow the piece's
 * enable and disable of track events, and the virtual methods let subclasses change the callbacks
 * and sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpinRailComponent : GridObjectComponent
{
    /// <summary>
    /// When set, the start and end notifications use the upward variants instead of the plain spin
    /// ones.
    /// </summary>
    [SerializeField]
    protected bool m_CameraFollowTrainUpward = false;
    
    /// <summary>
    /// The three clips are used only when all are assigned; if any is missing, the named default
    /// rail-grind clips play instead.
    /// </summary>
    [SerializeField]
    protected AudioClip m_BeginClip;
    [SerializeField]
    protected AudioClip m_LoopClip;
    [SerializeField]
    protected AudioClip m_EndClip;

    [Header("Events")]
    [SerializeField]
    protected List<TrackEvent> m_StartTrigger;
    [SerializeField]
    protected List<TrackEvent> m_EndTrigger;

    protected override void Awake()
    {
        base.Awake();
        Initialize();
    }

    protected virtual void Initialize()
    {
        for(int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Initialize(OnStartTriggered);
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Initialize(OnEndTriggered);
        }
    }

    protected virtual void OnStartTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        if(m_CameraFollowTrainUpward)
        {
            train.TrainEventHandler.HandleEvent(new sNotification("SpinUpwardTrigger"));
        }
        else
        {
            train.TrainEventHandler.HandleEvent(new sNotification("SpinTrigger"));
        }

        SetPlayDefaultGridSoundLoop(train, true);
    }

    protected virtual void OnEndTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        if (m_CameraFollowTrainUpward)
        {
            train.TrainEventHandler.HandleEvent(new sNotification("SpinUpwardEndTrigger"));
        }
        else
        {
            train.TrainEventHandler.HandleEvent(new sNotification("SpinEndTrigger"));
        }

        SetPlayDefaultGridSoundLoop(train, false);
    }

    /// <summary>
    /// Starting and stopping share the key "GrindRails" and the train, so the stop call ends the
    /// loop started for that same train.
    /// </summary>
    protected virtual void SetPlayDefaultGridSoundLoop(BasicTrain train, bool play)
    {
        if(!play)
        {
			AudioManager.Instance.StopLooping3DSFX("GrindRails", train);
        }
        else
        {
            if (m_BeginClip != null && m_LoopClip != null && m_EndClip != null)
            {
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, m_BeginClip, m_LoopClip, m_EndClip, "GrindRails");
            }
            else
            {
                // Fallback path that plays clips by name with the default audio source settings.
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, "TRSB_Nav_RailGrind_START", "TRSB_Nav_RailGrind_LOOP",
                                                                    "TRSB_Nav_RailGrind_END", "GrindRails", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }
        }
    }

    #region Track Event Methods

    protected override void EnableTrackEvents()
    {
        base.EnableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Enable();
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Enable();
        }
    }

    protected override void DisableTrackEvents()
    {
        base.DisableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; ++i)
        {
            m_StartTrigger[i].Disable();
        }

        for (int i = 0; i < m_EndTrigger.Count; ++i)
        {
            m_EndTrigger[i].Disable();
        }
    }

    #endregion
}
