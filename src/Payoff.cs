/*
 * Runs the reward reveal after an item is won. ActivatePayoffSequence shows and arms the bag,
 * preloads the reward through a subclass hook, darkens the screen fader and starts looping bag
 * music. Bag callbacks then drive the rest: each tap restarts a hint timer whose expiry plays
 * nudge voice-overs, and the last tap stops touch and hints. The final pushed bag piece saves the
 * unlock, swaps the music and hands off to the subclass through ShowcaseObject(true). Subclasses
 * fill in the empty virtual hooks and call base.PlayShowCase to fade the screen back.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using TelraTia.Voiceovers.VoiceoverResources;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Payoff : SubjectObserver
{
    /// <summary>
    /// Both fader colors share the same blue tint and differ only in alpha, 0 versus 0.5, so the
    /// fade changes transparency alone.
    /// </summary>
    protected static readonly Color FADER_COLOR_TRANSPARENT = new Color(0.0f, 0.035f, 0.4f, 0.0f);
    protected static readonly Color FADER_COLOR_VISIBLE = new Color(0.0f, 0.035f, 0.4f, 0.5f);

    protected static readonly float OFFSET_Y = -140.0f;

    /// <summary>
    /// Seconds of bag idleness before the first hint voice-over; after any tap or any hint the
    /// timer restarts with the 20 second value.
    /// </summary>
    protected const float TAP_BAG_FIRST_HINT_TIME = 2.0f;
    protected const float TAP_BAG_SECOND_HINT_TIME = 20.0f;

    /// <summary>
    /// Invoked with the won item's name when a subclass completes the payoff; the subclasses call
    /// it without a null check, so a listener must be attached before then.
    /// </summary>
    public Action<string> m_OnShowcaseCompleted;

    protected Vector3 m_InitialShowCasePosition;

    [SerializeField] protected Bag m_Bag = null;
    [SerializeField] protected MeshRenderer m_Fader = null;

    [Header("Shelfplosion")]
    [SerializeField] protected ParticleSystem m_ShelfStars = null;

    [Header("Payoff item related components")]
    [SerializeField] protected Transform m_TrainPayoffItemAnchor = null;
    [SerializeField] protected Transform m_TrackPayoffItemAnchor = null;
    [SerializeField] protected Transform m_StuntsPayoffItemAnchor = null;
    [SerializeField] protected Transform m_ToyPayoffItemAnchor = null;
    [SerializeField] protected Transform m_MultiGridItemAnchor = null;
    /// <summary>
    /// Maps a tray type to the anchor its 3D model is placed under; multi-grid objects use
    /// m_MultiGridItemAnchor instead, which is not in this map.
    /// </summary>
    protected Dictionary<GameEnums.eGridObjectType, Transform> m_PayoffItemTypeToAnchor = new Dictionary<GameEnums.eGridObjectType, Transform>();

    /// <summary>
    /// Static, so once the first hint has played in any instance, every later bag in the session
    /// starts with the second hint.
    /// </summary>
    private static bool m_FirstTapHintVOPlayed = false;

    private Timer m_TapBagHintTimer = new Timer(0.0f);

    public virtual GameObject ShowcasedObject { get { return null; } }
    public ParticleSystem ShelfStars { get { return m_ShelfStars; } }

    protected virtual void Awake()
    {
        m_Fader.gameObject.SetActive(false);
        // Dictionary.Add throws on an existing key, so the map is emptied before the four anchors
        // are added.
        m_PayoffItemTypeToAnchor.Clear();
        m_PayoffItemTypeToAnchor.Add(GameEnums.eGridObjectType.TRAIN, m_TrainPayoffItemAnchor);
        m_PayoffItemTypeToAnchor.Add(GameEnums.eGridObjectType.TRACK, m_TrackPayoffItemAnchor);
        m_PayoffItemTypeToAnchor.Add(GameEnums.eGridObjectType.STUNT, m_StuntsPayoffItemAnchor);
        m_PayoffItemTypeToAnchor.Add(GameEnums.eGridObjectType.TOY, m_ToyPayoffItemAnchor);
    }

    void Update()
    {
        // The hint timer only advances when there is no pause manager or the game is not paused.
        if (PauseManager.IsInstanceNull || !PauseManager.Instance.IsPaused)
        {
            m_TapBagHintTimer.Update();

            // stop tap bag hints
            if (m_TapBagHintTimer.IsStarted)
            {
                // Set on every unpaused frame while the hint timer is running, that is from
                // ActivateBag until OnLastTap stops it.
                Global.VOData.COLLECTION_SHELF_ITEM_TAPPED = true;
            }
        }
    }

    protected override void OnDestroy()
    {
        m_OnShowcaseCompleted = null;

        base.OnDestroy();
    }

    public void Initialize()
    {
        m_Bag.gameObject.SetActive(false);
    }

    public void HideBag()
    {
        m_Bag.gameObject.SetActive(false);
    }

    public void ActivatePayoffSequence()
    {
        // Order matters: SpawnReward preloads the showcase before the bag can finish, which is why
        // OnFinalBagPiecePushed can pass isCurrentlyPreloaded as true.
        ActivateBag();

        SpawnReward();

        Fade();

        AudioManager.Instance.StopMusic();
        AudioManager.Instance.SetMusicAsLooping(true);
        AudioManager.Instance.PlayMusic("TM_Bag_Opening_Payoff", true);
    }

    public virtual void Reset()
    {
        // Turns touch handling back on and returns the bag to its hidden state, ready for the next
        // payoff.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

        m_Bag.Reset();

        m_Bag.gameObject.SetActive(false);
    }


    protected virtual void SpawnReward()
    {
        PreloadShowcaseObject();
    }

    protected virtual void PlayRewardItemVO() { }

    protected virtual void PreloadShowcaseObject() { }

    protected virtual void ShowcaseObject(bool isCurrentlyPreloaded = false) { }

    protected virtual void LoadCollectionShowcase() { }

    protected virtual void PlayShowCase()
    {
        Fade(false);
    }

    protected virtual void CompletePayoff() { }

    private void Fade(bool toDark = true)
    {
        this.StartStoppableCoroutine(FadeCoroutine(toDark));
    }

    private IEnumerator FadeCoroutine(bool toDark)
    {
        m_Fader.gameObject.SetActive(true);

        Color startColor = FADER_COLOR_TRANSPARENT;
        Color endColor = FADER_COLOR_VISIBLE;

        float time = 0.0f;

        var waitIfPaused = new WaitIfPaused();

        if (toDark == false)
        {
            startColor = FADER_COLOR_VISIBLE;
            endColor = FADER_COLOR_TRANSPARENT;
        }

        // Linear blend over 1.2 seconds; for example, at 0.6 seconds the factor is 0.5, so fading
        // to dark gives alpha 0.25.
        while (time < 1.2f)
        {
            m_Fader.material.SetColor("_Color", Color.Lerp(startColor, endColor, time / 1.2f));

            time += Time.deltaTime;

            yield return waitIfPaused;
        }

        // Fading to dark leaves the fader active and covering the scene; only the fade back
        // deactivates it.
        if (toDark == false)
        {
            m_Fader.gameObject.SetActive(false);
        }
    }

    private void ActivateBag()
    {
        m_Bag.gameObject.SetActive(true);
        m_Bag.Init();
        // Each handler removes itself once its event has served: tap and last-tap in OnLastTap,
        // final-piece in OnFinalBagPiecePushed.
        m_Bag.m_OnTapDelegate += OnBagTap;
        m_Bag.m_OnFinalBagPiecePushedDelegate += OnFinalBagPiecePushed;
        m_Bag.m_OnLastTapDelegate += OnLastTap;
        m_Bag.Activate();

        ResetHintTimer(TAP_BAG_FIRST_HINT_TIME);
    }

    /// <summary>
    /// Any tap pushes the next hint 20 seconds away and cuts off a hint voice-over that is already
    /// playing.
    /// </summary>
    private void OnBagTap()
    {
        // reset the timer for when no tap on the bag has happened for specific time
        ResetHintTimer(TAP_BAG_SECOND_HINT_TIME);

        // if vo is in progress..stop it
        if (VOController.CurrentVoiceOver == "HINT_SURPRISE_PACK_1" ||
            VOController.CurrentVoiceOver == "HINT_SURPRISE_PACK_2")
        {
            VOController.StopCurrentVoiceOver();
        }
    }

    private void OnLastTap()
    {
        // remove listeners
        m_Bag.m_OnTapDelegate -= OnBagTap;
        m_Bag.m_OnLastTapDelegate -= OnLastTap;

        // stop temporarily bag interaction
        m_Bag.DeactivateTouch();

        // stop timer
        StopHintTimer();
    }

    private void OnFinalBagPiecePushed()
    {
        m_Bag.m_OnFinalBagPiecePushedDelegate -= OnFinalBagPiecePushed;

        // save if FTUX completed
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false) == true)
        {
            SaveManager.Instance.FirstRewardEarned = true;
        }

        GenericFunctions.SaveUnlockedItem(WinnableObjectManager.Instance.WinnableItem);
        WinnableObjectManager.Instance.UpdateIsGameFinished();

        // stop bag_opening_payoff_sfx
        AudioManager.Instance.StopMusic();
        AudioManager.Instance.PlayMusicClipOnce("TM_New_Skin_Payoff");

        PlayRewardItemVO();

        // Passing true tells the subclass that the showcase was set up in SpawnReward and only
        // needs moving back into place.
        ShowcaseObject(true);
    }

    private void ResetHintTimer(float duration)
    {
        m_TapBagHintTimer.Stop();
        m_TapBagHintTimer.IsHandlingPauseManager = true;
        // The callback is reassigned on every restart because StopHintTimer clears it.
        m_TapBagHintTimer.m_OnDone = OnTapBagHintTimerEnd;
        m_TapBagHintTimer.Start(duration);
    }

    private void StopHintTimer()
    {
        m_TapBagHintTimer.Stop();
        m_TapBagHintTimer.m_OnDone = null;
    }

    /// <summary>
    /// With no taps the first hint plays at 2 s and the second at 22 s, 42 s and so on, since each
    /// hint restarts the timer at 20 s.
    /// </summary>
    private void OnTapBagHintTimerEnd()
    {
        // first vo is played after first timer, but if player hasn't tapped the bag repeating vo will be played after second tiemr
        if (m_FirstTapHintVOPlayed)
        {
            VOController.PlayVoiceOver("HINT_SURPRISE_PACK_2");
        }
        // first vo request
        else
        {
            VOController.PlayVoiceOver("HINT_SURPRISE_PACK_1");

            // set the first vo hint as played
            m_FirstTapHintVOPlayed = true;
        }

        // reset the timer after to play the vo after specific time
        ResetHintTimer(TAP_BAG_SECOND_HINT_TIME);
    }
}
