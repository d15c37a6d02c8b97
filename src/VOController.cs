/*
 * Plays voiceovers by name through the voiceover manager singleton, loading each named asset from
 * Resources once, caching it, and recording the last name started so other methods can tell what
 * is playing. Conditional methods add game rules on top: tray and hint lines that play once per
 * run, cooldowns measured with Time.time, a rotating gear-collection cycle, substring matching of
 * engine IDs to skin and engine lines, and turning grid object IDs into asset names. All state is
 * static, so every caller shares the same cache, timers, flags and counters, and several checks
 * read the FTUX_COMPLETED save key before playing.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers.VoiceoverResources;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VOController
{
    public const string VO_Path = "Voiceovers/"; // these are stored in Resources/Voiceovers/[~].asset

    /// <summary>
    /// Cache of loaded assets by name; a name whose load fails is stored as null too, so
    /// GetVOResource never calls Resources.Load for it again.
    /// </summary>
    private static Dictionary<string, VoiceoverResource> m_VoiceOverResources = new Dictionary<string, VoiceoverResource>();
    /// <summary>
    /// Last name handed to a play method; it is not cleared when playback ends, so PlayTrayVO and
    /// GetCurrentUpsellVO pair it with IsPlaying before relying on it.
    /// </summary>
    private static string m_CurrentVoiceoverName;


    /// <summary>
    /// One intro line per tray type; PlayTrayVO also checks the current name against these values
    /// to tell whether a tray line is playing that it may interrupt.
    /// </summary>
    private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_ID_TO_VO_NAMES = new Dictionary<GameEnums.eGridObjectType, string> {
        { GameEnums.eGridObjectType.TRAIN, "FTUX_ENGINE_TRAY_A" },
        { GameEnums.eGridObjectType.TRACK, "FTUX_GREENTAB_OPEN_A" },
        { GameEnums.eGridObjectType.STUNT, "FTUX_YELLOWTAB_OPEN_A" },
        { GameEnums.eGridObjectType.TOY, "FTUX_ORANGETAB_OPEN" },
        { GameEnums.eGridObjectType.TERRAIN, "FTUX_REDTAB_OPEN_PAINT_SEQUENCE" },
    };

    /// <summary>
    /// Cooldowns in seconds, compared against Time.time by TimeCheck; e.g. a whistle cheer at 100 s
    /// blocks another until Time.time passes 115 s.
    /// </summary>
    private const float CHEER_VO_WAIT_TIME = 60f;
    private const float WHISTLE_CHEER_WAIT_TIME = 15f;
    private const float TOO_MANY_ENGINES_ON_TRACK_WAIT_TIME = 15f;

    /// <summary>
    /// Pack keys to store lines; PlayPackName looks up here, and GetCurrentUpsellVO reverses the
    /// map to recover the pack key from a playing line.
    /// </summary>
    private static readonly Dictionary<string, string> PACK_NAMES_TO_VO_NAMES = new Dictionary<string, string> {
        { "WINTER_WONDERLAND", "STORE_GORDON" },
        { "SPOOKY_FOREST", "STORE_PERCY" },
        { "AQUA_PARK", "STORE_SPENCER" },
        { "JURASSIC_COVE", "STORE_JAMES" },
        { "CITY_BLOCK", "STORE_TOBY" },
        { "MINI_PACK_1", "STORE_IRONBERT" },
        { "MINI_PACK_2", "STORE_HIRO" },
        { "MINI_PACK_3", "STORE_VICTOR" },
        { "MINI_PACK_4", "STORE_MILLIE" },
    };

    /// <summary>
    /// Same keys as the store map, mapped to the lines PlayUpsellVo plays; GetCurrentUpsellVO
    /// reverses this map too.
    /// </summary>
    private static readonly Dictionary<string, string> PACK_NAMES_TO_UPSELL_VO_NAMES = new Dictionary<string, string> {
        { "WINTER_WONDERLAND", "UPSELL_WINTER" },
        { "SPOOKY_FOREST", "UPSELL_SPOOKY" },
        { "AQUA_PARK", "UPSELL_AQUAPARK" },
        { "JURASSIC_COVE", "UPSELL_JURASSIC" },
        { "CITY_BLOCK", "UPSELL_CITY" },
        { "MINI_PACK_1", "UPSELL_IRONBERT" },
        { "MINI_PACK_2", "UPSELL_HIRO" },
        { "MINI_PACK_3", "UPSELL_VICTOR" },
        { "MINI_PACK_4", "UPSELL_MILLIE" },
    };

    /// <summary>
    /// Matched by substring against an engine ID in GetEngineVOName, so any ID containing a key
    /// gets that line.
    /// </summary>
    private static readonly Dictionary<string, string> TRAIN_NAME_TO_VO_NAME_DICTIONARY = new Dictionary<string, string> {
        { "LORVOLIA", "CALL_LORVOLIA" },
        { "PERCY", "CALL_PERCY" },
        { "JAMES", "CALL_JAMES" },
        { "GORDON", "CALL_GORDON" },
        { "TOBY", "CALL_TOBY" },
        { "MILLIE", "CALL_MILLIE" },
        { "IRON_BERT", "CALL_IRONBERT" },
        { "HIRO", "CALL_HIRO" },
        { "VICTOR", "CALL_VICTOR" },
        { "SPENCER", "CALL_SPENCER" },
    };

    /// <summary>
    /// Matched by substring in GetSkinVoName; a match here is needed before PlayTrainOnGridVO plays
    /// anything, the engine line included.
    /// </summary>
    private static readonly Dictionary<string, string> TRAIN_SKIN_NAME_TO_VO_NAME_DICTIONARY = new Dictionary<string, string> {
        { "CLASSIC","CALL_CLASSIC"},
        { "HERO","CALL_HERO"},
        { "AQUATIC","CALL_AQUATIC"},
        { "CONSTRUCTION","CALL_CONSTRUCTION"},
        { "DINO","CALL_DINO"},
        { "SPOOKY","CALL_SPOOKY"},
        { "ANIMAL","CALL_ANIMAL"},
        { "CHOCOLATE","CALL_CHOCOLATE"},
        { "NEON","CALL_NEON"},
        { "STEEL","CALL_STEEL"},
        { "GRAFFITI","CALL_GRAFFITI"},
        { "BUMBLEBEE","CALL_BUMBLEBEE"},
        { "CHILLIN","CALL_CHILLIN"},
        { "LAUNCHER","CALL_LAUNCHER"},
        { "SPACE","CALL_SPACE"},
        { "RACER","CALL_RACER"},
        { "ELECTRIC","CALL_ELECTRIFIED"},
        { "ROBOT","CALL_ROBOT"},
        { "ADVENT","CALL_ADVENT"},
        { "NIGHTTIME","CALL_NIGHT_TIME"},
        { "PATCHWORK","CALL_PATCHWORK"},
    };

    /// <summary>
    /// Stripped in this order, once each, by PlayGridObjectName; e.g. a name ending _LEFT_TOP loses
    /// _TOP but keeps _LEFT, because _LEFT was checked while it was not yet at the end.
    /// </summary>
    private static readonly List<string> END_TRIM_STRINGS = new List<string>() {
        "_HORIZONTAL", "_VERTICAL", "_LEFT", "_RIGHT", "_TOP","_BOTTOM"
    };

    /// <summary>
    /// The three gear-win lines PlayGearCollectedVO rotates through without repeating the previous
    /// one.
    /// </summary>
    private static readonly List<string> PROGRESSION_WIN_GEAR_KEYS = new List<string> {
        "PROGRESSION_WIN_GEAR_1", "PROGRESSION_WIN_GEAR_2", "PROGRESSION_WIN_GEAR_3"
    };

    /// <summary>
    /// Fallback lines keyed by the raw grid object ID, used only when the trimmed ED_ name has no
    /// asset; two IDs share one line, and an empty value makes GetVOResource return null, so that
    /// ID plays nothing.
    /// </summary>
    private static readonly Dictionary<string, string> EXCEPTION_ITEM_NAME_VOS = new Dictionary<string, string> {
        { "TimberLogsVertical","ED_TIMBER_CAMP" },
        { "StoneWall", "ED_CASTLE_WALL" },
        { "ShipWreck","ED_SHIP_WRECK_FRONT" },
        { "GiantGeyserFalls","ED_GIANT_GEYSER_FALL"},
        { "DolphinDuo","ED_DOLPHINS_DUO" },
        { "TriceratopsSkullTunnelVertical","ED_TRICERATOPS_SKILL_TUNNEL"},
        { "SeaSerpentHead","ED_SEA_SERPENT_TAIL" },
        { "SeaSerpentBack","ED_SEA_SERPENT_TAIL" },
        { "SkyscraperDropRail","ED_SKY_JUMP"},
        { "StandardBoost","" },
    };

    /// <summary>
    /// Tracks which tray intros have played; types absent from this map are ignored by PlayTrayVO,
    /// and entries only ever change to true.
    /// </summary>
    private static Dictionary<GameEnums.eGridObjectType, bool> m_TrayVOPlayedDictionary = new Dictionary<GameEnums.eGridObjectType, bool> {
        { GameEnums.eGridObjectType.TRAIN, false },
        { GameEnums.eGridObjectType.TRACK, false },
        { GameEnums.eGridObjectType.STUNT, false },
        { GameEnums.eGridObjectType.TOY, false },
        { GameEnums.eGridObjectType.TERRAIN, false },
    };


    /// <summary>
    /// Start at -1 so TimeCheck treats the first request as never played and lets it through.
    /// </summary>
    private static float m_LastTimeCheerPlayed = -1f;
    private static float m_LastTimeWhistleCheerPlayed = -1f;
    private static float m_LastTimeTooManyEnginesOnTrackVoPlayed = -1f;
    /// <summary>
    /// Cycles 0, 1, 2 in PlayGearCollectedVO; the public setter lets callers restart the cycle.
    /// </summary>
    private static int m_GearCollectedVOCounter = 0;
    /// <summary>
    /// Null until the first gear-win line plays; afterwards it names the line left out of the next
    /// random pick.
    /// </summary>
    private static string m_LastPlayedGearProgressionVO = null;

    //FTUX things that play sounds:

    private static bool m_HasTraySwipeHintPlayedThisSession = false;
    /// <summary>
    /// Static, so once set these hold for the rest of the run; these two are exposed through public
    /// properties, while the swipe-hint flag above is only written by PlayTraySwipeHint.
    /// </summary>
    private static bool m_HasNoMoreTrainBPlayedThisSession = false;
    private static bool m_HasFTUXDriverHandleAPlayedThisSession = false;

    /// <summary>
    /// Empty at first, so the first call-to-action request picks the _1 line and later requests
    /// alternate.
    /// </summary>
    private static string m_CallToActionVOName = string.Empty;

    //accessors
    public static string CurrentVoiceOver { get { return m_CurrentVoiceoverName; } }
    /// <summary>
    /// These forward straight to the voiceover manager singleton's Instance; IsInstanceNull lets
    /// callers check for the singleton before using the others.
    /// </summary>
    public static void PauseVOs() { SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Pause(); }
    public static void ResumeVOs() { SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Resume(); }
    public static bool IsPlaying { get { return SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.IsPlaying; } }
    public static bool IsInstanceNull { get { return SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.IsInstanceNull; } }
    public static void StopCurrentVoiceOver() { SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.StopCurrent(); }
    public static void StopAllVoiceOvers() { SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Stop(); }

    /// <summary>
    /// Returns seconds: for a sequence, the sum of PlaybackDuration over its non-null entries,
    /// otherwise the clip length; an unknown name or a null AudioClip gives 0, and the AudioClip
    /// check applies to sequences as well.
    /// </summary>
    public static float GetClipLength(string voName) {
        VoiceoverResource vResource = GetVOResource(voName);
        if (vResource != null && vResource.AudioClip != null) {
            if (vResource is VoiceoverSequence) {
                var length = 0f;
                var sequence = vResource as VoiceoverSequence;
                for (int i = 0; i < sequence.Voiceovers.Count; i++) {
                    if (sequence.Voiceovers[i] != null) {
                        length += sequence.Voiceovers[i].PlaybackDuration;
                    }
                }
                return length;
            } else {
                return GetVOResource(voName).AudioClip.length;
            }
        }
        return 0;
    }

    //variables

    public static bool HasNoMoreTrainBPlayedThisSession { get { return m_HasNoMoreTrainBPlayedThisSession; } set { m_HasNoMoreTrainBPlayedThisSession = value; } }
    public static bool HasFTUXDriverHandleAPlayedThisSession { get { return m_HasFTUXDriverHandleAPlayedThisSession; } set { m_HasFTUXDriverHandleAPlayedThisSession = value; } }
    public static int GearCollectedVOCounter { set { m_GearCollectedVOCounter = value; } }
    //basic methods

    public static void PlayVoiceOver(string voName, System.Action<VoiceoverResource> OnEnd = null) {
        // An unknown or empty name returns here without playing and without changing
        // CurrentVoiceOver.
        VoiceoverResource vResource = GetVOResource(voName);
        if (vResource == null) {
            if (string.IsNullOrEmpty(voName)) {
                voName = "NO_NAME";
            }
            return;
        }
        // Recorded before Play so CurrentVoiceOver names this line as soon as it starts.
        m_CurrentVoiceoverName = voName;

        // The manager's end callback is filtered: for a sequence, OnEnd only runs when
        // IsCurrentLast is true, so a chained follow-up such as the engine line in
        // PlayTrainOnGridVO waits for the whole sequence.
        SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Play(vResource, null, (VoiceoverResource vo) => 
        {
            if (vo is VoiceoverSequence) {
                if ((vo as VoiceoverSequence).IsCurrentLast) {
                    OnEnd.SafeInvoke(vo);
                }
            } else {
                OnEnd.SafeInvoke(vo);
            }
        });
    }

    /// <summary>
    /// Plays an already loaded resource with the same end filtering; voResource must not be null,
    /// since its object name is read first to set CurrentVoiceOver.
    /// </summary>
    public static void PlayVoiceOver(VoiceoverResource voResource, System.Action<VoiceoverResource> OnEnd = null) {
        m_CurrentVoiceoverName = voResource.name;
        SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Play(voResource, null, (VoiceoverResource vo) => {
            if (vo is VoiceoverSequence) {
                if ((vo as VoiceoverSequence).IsCurrentLast) {
                    OnEnd.SafeInvoke(vo);
                }
            } else {
                OnEnd.SafeInvoke(vo);
            }
        });
    }

    /// <summary>
    /// Picks one child of a RandomVoiceover here, plays it directly and returns it so the caller
    /// knows which line was chosen; a name that is not a RandomVoiceover returns null and plays
    /// nothing.
    /// </summary>
    public static VoiceoverResource PlayCustomRandomVoiceover(string voName) {
        VoiceoverResource vResource = GetVOResource(voName);
        if (vResource is RandomVoiceover) {
            RandomVoiceover rVO = vResource as RandomVoiceover;
            VoiceoverResource playedOne = rVO.Voiceovers[UnityEngine.Random.Range(0, rVO.Voiceovers.Count)];
            m_CurrentVoiceoverName = playedOne.Name;
            SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Play(playedOne);
            return playedOne;
        }
        return null;
    }

    /// <summary>
    /// Sets IsQueueable on the cached asset for this play and OnQueuedEnd clears it, so because the
    /// cache hands back the same object, later plays of this name are not queued unless this method
    /// is used again.
    /// </summary>
    public static void PlayVoiceOverQueuedOnce(string voName) {
        VoiceoverResource vResource = GetVOResource(voName);
        vResource.IsQueueable = true;
        SingletonComponent<TelraTia.Voiceovers.VoiceoverManager>.Instance.Play(vResource, OnQueuedPlayed, OnQueuedEnd);

    }

    /// <summary>
    /// Plays only the raw AudioClip through AudioManager's SFX path when voiceovers are enabled,
    /// bypassing the voiceover manager, so IsPlaying and CurrentVoiceOver do not reflect it.
    /// </summary>
    public static void PlayVOAsSFX(string resourceName) {
        if (AudioManager.Instance.IsVOEnabled) {
            VoiceoverResource voResource = GetVOResource(resourceName);
            AudioManager.Instance.PlaySFX(voResource.AudioClip);
        }
    }

    private static void RemoveQueuedProperty(VoiceoverResource voResource) {
        voResource.IsQueueable = false;
    }

    private static void OnQueuedPlayed(VoiceoverResource voResource) {

    }

    private static void OnQueuedEnd(VoiceoverResource voResource) {
        RemoveQueuedProperty(voResource);
    }

    //helper methods

    private static VoiceoverResource GetVOResource(string resourceName) {
        // Null or empty names return null without touching the cache or Resources.
        if (resourceName == null || string.IsNullOrEmpty(resourceName)) {
            return null;
        }
        // The first request for a name loads Voiceovers/<name> from Resources and caches the
        // result, null included when the asset is missing or not a VoiceoverResource, so each
        // later call is a dictionary read.
        if (!m_VoiceOverResources.Keys.Contains(resourceName)) {
            VoiceoverResource vRes = Resources.Load(VO_Path + resourceName) as VoiceoverResource;
            m_VoiceOverResources.Add(resourceName, vRes);
        }
        return m_VoiceOverResources[resourceName];
    }

    //conditional methods
    public static void PlayTrayVO(GameEnums.eGridObjectType trayType) {
        // Only tray types in the played map that have not played yet get through; after a
        // successful play that type never plays again this run.
        if (m_TrayVOPlayedDictionary.ContainsKey(trayType) && !m_TrayVOPlayedDictionary[trayType]) {
            // A tray line already playing is cut short so the newer tray's line takes over; any
            // other line keeps playing.
            if (IsPlaying && TRAY_ID_TO_VO_NAMES.ContainsValue(m_CurrentVoiceoverName)) {
                StopCurrentVoiceOver();
            }
            // If a non-tray line is still playing, nothing plays and the flag stays false, so a
            // later call for the same tray can still succeed.
            if (!IsPlaying) {
                PlayVoiceOver(TRAY_ID_TO_VO_NAMES[trayType]);
                m_TrayVOPlayedDictionary[trayType] = true;
            }
        }
    }

    public static void PlayTrainOnGridVO(string engineIdString) {
        //don't play 'dropped in area' vos if FTUX is going on...
        var ftuxController = ToolProvider.GetBuilderModeFtuxController();
        // While FTUX is active, only the PLACE_ENGINE and THIRD_PLACE_TRACKS steps let these lines
        // through; with no controller or FTUX off, no step check applies.
        if (ftuxController != null && ftuxController.FtuxActivated) {
            if (ftuxController.CurrentFtuxType != GameEnums.eBuilderModeFTUXType.PLACE_ENGINE && ftuxController.CurrentFtuxType != GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS) {
                return;
            }
        }

        //play the skin vo first...
        string skinVoName = GetSkinVoName(engineIdString);
        // Both names come from substring matches on the same ID; e.g. an ID containing ELECTRIC
        // yields CALL_ELECTRIFIED as the skin line.
        string voEngineName = GetEngineVOName(engineIdString);
        // The skin line plays first and the engine line starts from its end callback; when no skin
        // matches, nothing plays even if an engine name matched.
        if (!string.IsNullOrEmpty(skinVoName)) {
            if (!string.IsNullOrEmpty(voEngineName)) {
                PlayVoiceOver(skinVoName, (VoiceoverResource recievedResource) => {
                    PlayVoiceOver(voEngineName);
                });
            } else {
                PlayVoiceOver(skinVoName);
            }
        }
    }

    public static void PlayWhistleCheerVO() {
        // Whistle cheers, like the other timed hints, wait until the FTUX_COMPLETED save flag is
        // true.
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
            return;
        }
        var timeForVO = TimeCheck(m_LastTimeWhistleCheerPlayed, WHISTLE_CHEER_WAIT_TIME);
        if (timeForVO) {
            PlayVoiceOver("WHISTLE_CHEER_RANDOM");
            // The time is stored after the request whether or not the asset loaded, restarting the
            // 15 s cooldown.
            m_LastTimeWhistleCheerPlayed = Time.time;
        }
    }

    public static void PlayCheerVo(bool playImmediately = false) {
        // playImmediately skips both the FTUX check and the cooldown but still stores the time, so
        // it also delays the next timed cheer by 60 s.
        if (playImmediately) {
            PlayVoiceOver("GOOD_ACTION_CHEER_RANDOM");
            m_LastTimeCheerPlayed = Time.time;
            return;
        }

        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
            return;
        }

        var timeForVO = TimeCheck(m_LastTimeCheerPlayed, CHEER_VO_WAIT_TIME);
        if (timeForVO) {
            PlayVoiceOver("GOOD_ACTION_CHEER_RANDOM");
            m_LastTimeCheerPlayed = Time.time;
        }
    }

    /// <summary>
    /// Same gating as the timed cheers, with its own 15 s cooldown.
    /// </summary>
    public static void PlayTooManyEnginesOnTrackVO() {
        if (!SaveManager.Instance.Load("FTUX_COMPLETED", false)) {
            return;
        }
        var timeForVO = TimeCheck(m_LastTimeTooManyEnginesOnTrackVoPlayed, TOO_MANY_ENGINES_ON_TRACK_WAIT_TIME);
        if (timeForVO) {
            PlayVoiceOver("HINT_TOO_MANY_ENGINES_SEQUENCE");
            m_LastTimeTooManyEnginesOnTrackVoPlayed = Time.time;
        }
    }

    /// <summary>
    /// Only counts 1 to 5 have a line; any other value plays nothing.
    /// </summary>
    public static void PlayGearsStillNeededVO(int gearsStillNeeded) {
        switch (gearsStillNeeded) {
            case 1:
                PlayVoiceOver("PROGRESSION_INCOMPLETE_1");//play 1 gear needed to unlock the next area!
                break;
            case 2:
                PlayVoiceOver("PROGRESSION_INCOMPLETE_2");//play 2 gears needed to unlock the next area!
                break;
            case 3:
                PlayVoiceOver("PROGRESSION_INCOMPLETE_3");//play 3 gears needed to unlock the next area!
                break;
            case 4:
                PlayVoiceOver("PROGRESSION_INCOMPLETE_4");//play 4 gears needed to unlock the next area!
                break;
            case 5:
                PlayVoiceOver("PROGRESSION_INCOMPLETE_5");//play 5 gears needed to unlock the next area!
                break;
        }
    }

    public static void PlayGearCollectedVO() {

        // Per three calls: count 0 plays a win line, count 1 is silent, count 2 plays
        // PROGRESSION_COMPLETE unless an upsell is showing, then the counter wraps.
        switch (m_GearCollectedVOCounter) {
            case 0: 
                // After the first time, the previous line is removed from a copy of the three keys
                // and one of the remaining two is chosen, since integer Random.Range excludes its
                // upper bound; e.g. after GEAR_2 the pick is GEAR_1 or GEAR_3.
                if (m_LastPlayedGearProgressionVO != null) {
                    string nextVOKeyToPlay = string.Empty;
                    var keysToChooseFrom = new List<string>(PROGRESSION_WIN_GEAR_KEYS);
                    //remove last played now!
                    keysToChooseFrom.Remove(m_LastPlayedGearProgressionVO);
                    nextVOKeyToPlay = keysToChooseFrom[Random.Range(0, keysToChooseFrom.Count)];
                    m_LastPlayedGearProgressionVO = nextVOKeyToPlay;

                    PlayVoiceOver(nextVOKeyToPlay);
                } else {
                    //choose 1
                    m_LastPlayedGearProgressionVO = "PROGRESSION_WIN_GEAR_1";
                    PlayVoiceOver("PROGRESSION_WIN_GEAR_1");
                }
                break;
            case 1:
                //nothing to play this callin!
                break;
            case 2: 
                if (!Global.UpsellHelper.IsInUpsell) {
                    PlayVoiceOver("PROGRESSION_COMPLETE");//play everything collect, you're on your way!
                }
                break;
        }

        // Increments on every call, whether or not a line played; a counter set above 2 matches no
        // case, plays nothing, and is reset to 0 here.
        m_GearCollectedVOCounter++;
        if (m_GearCollectedVOCounter >= 3) {
            m_GearCollectedVOCounter = 0;
        }

    }

    /// <summary>
    /// Returns the line's length in seconds so the caller can time around it, -1 for an unknown
    /// pack key, or 0 for a known key whose asset did not load.
    /// </summary>
    public static float PlayPackName(string packNameToPlay) {
        if (PACK_NAMES_TO_VO_NAMES.ContainsKey(packNameToPlay)) {
            string voName = PACK_NAMES_TO_VO_NAMES[packNameToPlay];
            PlayVoiceOver(voName);
            return GetClipLength(voName);
        }
        return -1;
    }

    /// <summary>
    /// Plays the pack's upsell line; a pack key missing from the store map plays nothing.
    /// </summary>
    public static void PlayUpsellVo(string packNameToPlay) {
        if (PACK_NAMES_TO_VO_NAMES.ContainsKey(packNameToPlay)) {
            string voName = PACK_NAMES_TO_UPSELL_VO_NAMES[packNameToPlay];
            PlayVoiceOver(voName);
        }
    }

    /// <summary>
    /// Maps the playing line back to its pack key, e.g. UPSELL_CITY to CITY_BLOCK, by reading the
    /// Keys list at the index of the line in the Values list, which relies on a Dictionary
    /// enumerating Keys and Values in matching order; returns an empty string when nothing plays or
    /// the line belongs to neither map.
    /// </summary>
    public static string GetCurrentUpsellVO() {
        if (IsPlaying) {
            string currentVO = CurrentVoiceOver;
            if (!string.IsNullOrEmpty(currentVO)) {
                if (currentVO.Contains("STORE") && PACK_NAMES_TO_VO_NAMES.ContainsValue(currentVO)) { //these are the store vos... find the index of the current vo to return
                    var list = PACK_NAMES_TO_VO_NAMES.Values.ToList();
                    return PACK_NAMES_TO_VO_NAMES.Keys.ToList()[list.IndexOf(currentVO)];
                } else if (currentVO.Contains("UPSELL") && PACK_NAMES_TO_UPSELL_VO_NAMES.ContainsValue(currentVO)) { //these are the vos played in the upsell popup, find the index of the current one to return
                    var list = PACK_NAMES_TO_UPSELL_VO_NAMES.Values.ToList();
                    return PACK_NAMES_TO_UPSELL_VO_NAMES.Keys.ToList()[list.IndexOf(currentVO)];
                }
            }
        }
        return string.Empty;
    }

    public static void PlayTraySwipeHint() {
        // Needs FTUX_COMPLETED; a call made before then does not set the flag, so the hint can
        // still play later.
        if (!m_HasTraySwipeHintPlayedThisSession && SaveManager.Instance.Load("FTUX_COMPLETED", false)) {//only happens once per session
            PlayVoiceOver("HINT_SWIPE_TRAY");
            m_HasTraySwipeHintPlayedThisSession = true;
        }
    }

    public static void PlayGridObjectName(string gridObjectId) {
        // Builds ED_ plus the converted ID, then strips the listed suffixes so variants differing
        // only by them resolve to one asset name, e.g. a converted name ending in _VERTICAL loses
        // that suffix.
        string final = "ED_" + gridObjectId.AssetNameToEnum();

        //check trim end for general...
        for (int i = 0; i < END_TRIM_STRINGS.Count; i++) {
            final = TrimStringAtEnd(final, END_TRIM_STRINGS[i]);
        }

        //after trimming big cases, check exceptions...
        if (GetVOResource(final) != null) { //cool, this trim string exists!
            PlayVoiceOver(final);
        } else if (EXCEPTION_ITEM_NAME_VOS.ContainsKey(gridObjectId) && GetVOResource(EXCEPTION_ITEM_NAME_VOS[gridObjectId]) != null) {
            PlayVoiceOver(EXCEPTION_ITEM_NAME_VOS[gridObjectId]);
        } else if (!EXCEPTION_ITEM_NAME_VOS.ContainsKey(gridObjectId)) { //we have no vo for this!
        }
    }

    public static float PlayTreasureHuntCallToActionVO() { //this hack makes sure that we fully queue in the CTA of the second vo!
        // Each call switches to the other line, starting with _1, and StopAllVoiceOvers clears
        // anything playing or queued so this line starts at once.
        if (m_CallToActionVOName == "AR_CALL_TO_ACTION_1") {
            m_CallToActionVOName = "AR_CALL_TO_ACTION_2";
        } else {
            m_CallToActionVOName = "AR_CALL_TO_ACTION_1";
        }
        StopAllVoiceOvers();
        PlayVoiceOver(m_CallToActionVOName);
        return GetClipLength(m_CallToActionVOName); //you'll stop playback at the last sound of this anyways in the uiController, so we only need to find the length of this one!
    }

    //returns false if last time we played is too soon to play, true if enough time has passed (more than wait time)
    private static bool TimeCheck(float lastTimePlayed, float waitTime) {
        // Time.time counts seconds since startup, and a stored time of 0 or less counts as never
        // played; e.g. last 100, wait 15: at 114 the gap is 14, not above 15, so false, while at
        // 116 it is true.
        float now = Time.time;

        if (lastTimePlayed <= 0 || now - lastTimePlayed > waitTime) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the line for the first key, in the dictionary's enumeration order, found anywhere in
    /// the ID by case-sensitive substring search, or an empty string when none matches.
    /// </summary>
    private static string GetEngineVOName(string trainId) {
        var dictList = TRAIN_NAME_TO_VO_NAME_DICTIONARY.Keys.ToList();
        for (int i = 0; i < dictList.Count; i++) {
            if (trainId.Contains(dictList[i])) {
                return TRAIN_NAME_TO_VO_NAME_DICTIONARY[dictList[i]];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Same substring search over skin keys; PlayTrainOnGridVO treats an empty result as no skin
    /// line.
    /// </summary>
    private static string GetSkinVoName(string trainId) {
        var dictList = TRAIN_SKIN_NAME_TO_VO_NAME_DICTIONARY.Keys.ToList();
        for (int i = 0; i < dictList.Count; i++) {
            if (trainId.Contains(dictList[i])) {
                return TRAIN_SKIN_NAME_TO_VO_NAME_DICTIONARY[dictList[i]];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Removes endMsg only when it is the exact ending; if removal would leave an empty string, as
    /// when the whole string equals endMsg, the original is returned.
    /// </summary>
    private static string TrimStringAtEnd(string originalMsg, string endMsg) {
        string removedMsg = string.Empty;
        if (originalMsg.EndsWith(endMsg)) {
            removedMsg = originalMsg.Remove(originalMsg.Length - endMsg.Length, endMsg.Length);
        }
        if (string.IsNullOrEmpty(removedMsg)) {
            return originalMsg;
        }
        return removedMsg;
    }
}
