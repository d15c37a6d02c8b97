/*
 * Reacts to trains entering and leaving a whirlpool tube through two lists of TrackEvents.
 * Initialize, run from Awake, wires each start trigger to OnStartTriggered and each end trigger to
 * OnEndTriggered. The EnableTrackEvents and DisableTrackEvents overrides switch both lists on and
 * off along with the base class's events. Each handler notifies the train's event handler, and for
 * an Engine it also plays a portal sound and starts or stops a looping sound keyed "UnderWater".
 */
using UnityEngine;
using static GameEnums;
using Utilities;
using System.Collections.Generic;


public class WhirlpoolTubeComponent : GridObjectComponent 
{ 
	#region Private Declarations
	[SerializeField] protected AudioClip m_BeginClip;
	[SerializeField] protected AudioClip m_LoopClip;
	[SerializeField] protected AudioClip m_EndClip;
	[SerializeField] protected AudioClip m_WaterPortalIn;
	[SerializeField] protected AudioClip m_WaterPortalOut;
    [Header("Events")]
    [SerializeField] protected List<TrackEvent> m_StartTrigger;
    [SerializeField] protected List<TrackEvent> m_EndTrigger;
	#endregion

	#region Unity Lifecycle
    protected override void Awake() {
		base.Awake();
        Initialize();
    }
	#endregion

	#region Public Methods
	#endregion

	#region Private / Protected Methods
    protected virtual void Initialize() {

        for (int i = 0; i < m_StartTrigger.Count; i++) {
            m_StartTrigger[i].Initialize(OnStartTriggered, null);
        }

        for (int i = 0; i < m_EndTrigger.Count; i++) {
            m_EndTrigger[i].Initialize(OnEndTriggered, null);
        }

    }

    /// <summary>
    /// Every train passing a start trigger gets the notification, but only an Engine gets sound.
    /// </summary>
    protected void OnStartTriggered(BasicTrain train, TrackEvent trackEvent) {
        train.TrainEventHandler.HandleEvent(new sNotification("WhirlpoolTubeTrigger"));

        if (train is Engine) {
            if (m_WaterPortalIn != null) {
                // A serialized clip wins; without one, the named sound is played instead.
                AudioManager.Instance.Play3DSFXUnderTransform(train, train.transform, m_WaterPortalIn, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }
            else {
                AudioManager.Instance.Play3DSFXUnderTransform(train, train.transform, "TRSB_Nav_WaterPortalIN", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }

            // All three loop clips must be set to use them; if any one is missing, the whole named
            // set is used, so the two sets are never mixed.
            if (m_BeginClip != null && m_LoopClip != null && m_EndClip != null) {
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, m_BeginClip, m_LoopClip, m_EndClip,
                    "UnderWater", Global.SFXData.AudioSourceDatas.UNDER_WATER_AUDIO_SOURCE_DATA);
            }
            else {
                AudioManager.Instance.Play3DLoopingSFXUnderTransform(train, train.transform, "TRSB_Nav_UnderWater_START", "TRSB_Nav_UnderWater_LOOP",
                    "TRSB_Nav_UnderWater_END", "UnderWater", Global.SFXData.AudioSourceDatas.UNDER_WATER_AUDIO_SOURCE_DATA);
            }
        }

    }

    protected void OnEndTriggered(BasicTrain train, TrackEvent trackEvent) {
        train.TrainEventHandler.HandleEvent(new sNotification("WhirlpoolTubeEndTrigger"));

        if (train is Engine) {
            if (m_WaterPortalOut != null) {
                AudioManager.Instance.Play3DSFXUnderTransform(train, train.transform, m_WaterPortalOut, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }
            else {
                AudioManager.Instance.Play3DSFXUnderTransform(train, train.transform, "TRSB_Nav_WaterPortalOUT", Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
            }


            // The same key and train as at the start end the underwater loop begun on this engine.
            AudioManager.Instance.StopLooping3DSFX("UnderWater", train);
        }
    }

    /// <summary>
    /// Base events come first, then every start and end trigger.
    /// </summary>
    protected override void EnableTrackEvents() {
        base.EnableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; i++) {
            m_StartTrigger[i].Enable();
        }

        for (int i = 0; i < m_EndTrigger.Count; i++) {
            m_EndTrigger[i].Enable();
        }
    }

    protected override void DisableTrackEvents() {
        base.DisableTrackEvents();

        for (int i = 0; i < m_StartTrigger.Count; i++) {
            m_StartTrigger[i].Disable();
        }

        for (int i = 0; i < m_EndTrigger.Count; i++) {
            m_EndTrigger[i].Disable();
        }
    } 
    #endregion
}
