/*
 * Holds shared string keys, resource paths, identifiers and tuning numbers as constants, grouped
 * by region: scene and popup navigation keys, scene parameters, more-apps placement, store, age
 * gate, FTUX flags, carnival gears, builder mode save keys and prefab paths, and AR and Android
 * values. It has no state and no methods. Every member is a const, so each one is read as
 * GameConstants.NAME without an instance.
 */
using UnityEngine;

/// <summary>
/// Game constants.
/// </summary>
public class GameConstants
{
    #region Scene and Popup Keys

    /// <summary>
    /// Scene keys are separate from GAME_SCENE_NAME below, so a key and a scene name can't be
    /// swapped: GAME_SCENE_KEY is "GAME_SCENE" while GAME_SCENE_NAME is "GameScene".
    /// </summary>
    public const string MAIN_MENU_SCENE_KEY = "MAIN_MENU";
    public const string GAME_SCENE_KEY = "GAME_SCENE";
    public const string BOOKLET_PAYOFF_SCENE_KEY = "BOOKLET_PAYOFF";
    public const string COLLECTION_SCENE_KEY = "COLLECTION";
    public const string RATE_THIS_APP = "RATE_THIS_APP";
    public const string STORE_SCENE_KEY = "STORE";
    public const string AGE_GATE_SCENE_KEY = "AGE_GATE";
    public const string SETTINGS_SCENE_KEY = "SETTINGS";
    public const string PHOTOFRAME_KEY = "PHOTOFRAME";


    /// <summary>
    /// Several navigation keys come in pairs, with a _LOADING, _FTUX or _RELOAD variant beside the
    /// base key. In this aligned block each value equals its constant's name, except
    /// GO_TO_PHOTOFRAME_POPUP, whose value drops the _POPUP suffix.
    /// </summary>
    public const string GO_TO_MAIN_MENU                     = "GO_TO_MAIN_MENU";
    public const string GO_TO_MAIN_MENU_LOADING             = "GO_TO_MAIN_MENU_LOADING";
    public const string GO_TO_COLLECTION                    = "GO_TO_COLLECTION";
    public const string GO_TO_COLLECTION_POPUP              = "GO_TO_COLLECTION_POPUP";
    public const string GO_TO_GAME_SCENE                    = "GO_TO_GAME_SCENE";
    public const string GO_TO_GAME_SCENE_LOADING            = "GO_TO_GAME_SCENE_LOADING";
    public const string GO_TO_GAME_SCENE_FTUX               = "GO_TO_GAME_SCENE_FTUX";
    public const string GO_TO_GAME_SCENE_FTUX_LOADING       = "GO_TO_GAME_SCENE_FTUX_LOADING";
    public const string GO_TO_STORE                         = "GO_TO_STORE";
    public const string GO_TO_STORE_LOADING                 = "GO_TO_STORE_LOADING";
    public const string GO_TO_SETTINGS                      = "GO_TO_SETTINGS";
    public const string GO_TO_SETTINGS_RELOAD               = "GO_TO_SETTINGS_RELOAD";
    public const string GO_TO_BOOKLET_PAYOFF                = "GO_TO_BOOKLET_PAYOFF";
    public const string GO_TO_PHOTOFRAME_POPUP              = "GO_TO_PHOTOFRAME";
    /// <summary>
    /// The keys from here to GO_TO_SPLASH_KEY don't follow the name-equals-value pattern. The
    /// more-apps key and the two age gate and parent keys have longer values, and the dialog prompt
    /// and splash values drop the _KEY suffix.
    /// </summary>
    public const string GO_TO_MORE_APPS_KEY = "GO_TO_MORE_APPS_CONTENT_VERIFICATION";
    public const string GO_TO_CHART_BOOST_AGE_GATE_KEY = "GO_TO_CHARTBOOST_AGE_GATE_POPUP";
    public const string GO_TO_CHART_BOOST_PARENT_KEY = "GO_TO_CHARTBOOST_PARENT_VERIFICATION_POPUP";
    public const string GO_TO_DIALOG_PROMPT_KEY = "GO_TO_DIALOG_PROMPT";
    public const string GO_TO_SPLASH_KEY = "GO_TO_SPLASH";


    #endregion

    #region Common Scene Params

    /// <summary>
    /// GAME_SCENE_NAME uses scene-name casing, unlike the upper-case keys above, and
    /// SELECTED_BOOKLET_PARAM is a parameter name rather than a navigation key.
    /// </summary>
    public const string GAME_SCENE_NAME                     = "GameScene";
    public const string SELECTED_BOOKLET_PARAM              = "SelectedBookletParam";

    #endregion

    #region Data Server Constants

    public const string DATA_SERVER_CLIENT_APP_NAME         = "PrivoVikMinis1.2";
            
    #endregion

    #region Flurry Constants
    public const string APP_ID = "YOUR_APP_ID";
    public const string FLURRY_KEY = "YOUR_FLURRY_KEY";
    #endregion

    #region More Apps Specific Constants

    /// <summary>
    /// More-apps anchors exist for two locations, main menu and collection. Each has its own prefab
    /// path under Prefabs/MoreApps and its own wait time below.
    /// </summary>
    public const string                           MAIN_MENU_MORE_APPS_BUTTON_PREFAB_PATH = "Prefabs/MoreApps/MainMenu_MoreAppsAnchor";
    public const string                           MORE_APPS_COLLECTION_LOCATION = "Collection";
    public const string                           MORE_APPS_MAIN_MENU_LOCATION = "MainMenu";
    public const string                           MORE_APPS_COLLECTION_PREFAB_PATH = "Prefabs/MoreApps/Collection_MoreAppsAnchor";

    /// <summary>
    /// Wait times are floats: the main menu waits 1.5, which is half again the 1 used for the
    /// collection and by default.
    /// </summary>
    public const float                            MORE_APPS_DEFAULT_WAIT_TIME = 1f;
    public const float                            MORE_APPS_COLLECTION_WAIT_TIME = 1f;
    public const float                            MORE_APPS_MAIN_MENU_WAIT_TIME = 1.5f;

    #endregion

    #region Store Items

    /// <summary>
    /// ALL_PACKS holds "UnlockEverything", so a lookup by this string must use that exact value
    /// rather than an UNLOCK_ALL spelling.
    /// </summary>
    public const string ALL_PACKS                           = "UnlockEverything";
    public const string STORE_PRODUCTS_XML_URL              = ""; 
    public const string STORE_KEY                           = "YOUR_STORE_PUBLIC_KEY";
    #endregion

    #region AppStore

    public const string APPSTORE_APP_ID                     = "com.telratia.googleplay.PrivoVikMinis";

    #endregion

    #region Age Gate Constants

    /// <summary>
    /// AGE_GATE_POPUP_KEY has a GO_TO_ style value, "GO_TO_AGE_GATE", even though it sits apart
    /// from the navigation keys. It differs from AGE_GATE_SCENE_KEY.
    /// </summary>
    public const string AGE_GATE_POPUP_KEY = "GO_TO_AGE_GATE";

    #endregion

    #region FTUX Constants    

    /// <summary>
    /// FTUX keys mix styles: the first two values are upper case with underscores and the last two
    /// are camel case, so each must be matched exactly as written.
    /// </summary>
    public const string FTUX_COMPLETED_KEY                  = "FTUX_COMPLETED";
    public const string FTUX_STARTED_KEY                    = "FTUX_STARTED";
    public const string LAST_SAVED_FTUX_BEHAVIOUR_TYPE      = "LastSavedFtuxBehaviourType"; 
    public const string FTUX_UNLOCKED_SKIN_Key              = "FtuxUnlockedSkin";

    #endregion

    #region Carnival

    /// <summary>
    /// GEARS_NEEDED is the only integer here. The two save keys next to it are strings named for
    /// collected and needed gears.
    /// </summary>
    public const int                                    GEARS_NEEDED                = 3;
    public const string                                 GEAR_COLLECTED_SAVE_KEY     = "GearCollected";
    public const string                                 GEAR_NEEDED_SAVE_KEY        = "GearNeeded";

	#endregion

    #region Builder Mode

    /// <summary>
    /// DEFAULT_BUILDER_ID and EMPTY_BUILDER_ID are two distinct builder identifiers.
    /// </summary>
    public const string                                 DEFAULT_BUILDER_ID          = "DefaultBuilder";
    public const string                                 EMPTY_BUILDER_ID            = "EmptyBuilder";

    public const string                                 SAVED_BUILDER_MODE_DATA     = "SavedBuilderModeData";
    public const string                                 LAST_SAVED_BUILDER_ID       = "LastSavedBuilderId";
    public const string                                 LAST_SAVED_BUILDER_COMPLETED = "LastSavedBuilderCompleted";

    public const string                                 NEXT_BLUEPRINT_TO_UNLOCK_SAVE_KEY = "NextBluePrintToUnlock"; 
    public const string                                 CURRENT_WINNABLE_OBJECT_INDEX = "CurrentWinnableObjectIndex"; 
    public const string                                 FIRST_BLUEPRINT_COMPLETED_VO_PLAYED_KEY = "FirstBlueprintCompletedVoPlayed"; 
    public const string                                 NEW_ITEMS_IN_COLLECTION_KEY = "NewItemsInCollection"; 
    public const string                                 CAN_SPAWN_AR_CHEST_KEY      = "CanSpawnARChest";
    public const string                                 GAME_WAS_RESET              = "GameWasReset";
    public const string                                 AR_NATIVE_SESSTION_EVER_INITIALIZED = "ArNativeSessionEverInitialized";
    public const string                                 HAS_SEEN_AD_MESSAGE         = "HasSeenAdMessage";
    public const string                                 GEAR_SPAWN_TIMER            = "GearSpawnTimer";
    public const string                                 GEAR_REMINDER_TIMER         = "GearReminderTimer";
    public const string                                 UPSELL_GEAR_SPAWN_TIMER     = "UpsellGearSpawnTimer";
    public const string                                 BLUEPRINT_GEAR_SPAWN_TIMER  = "BlueprintGearSpawnTimer";
    public const string                                 FTUX_COMPLETION_FLOW_OPTION = "FTUXCompletionFlowOption";
    /// <summary>
    /// The stored key for this option is "LockedItemsInCountrySide", so saved data carries that
    /// value, not the constant's name.
    /// </summary>
    public const string                                 PROGRESSION_SPEED_OPTION    = "LockedItemsInCountrySide";
    public const string                                 UNLOCK_ALL_ENABLED          = "UnlockAllEnabled";
    /// <summary>
    /// Ghost path units take 0.6 to disappear and 0.3 to appear, so appearing takes half as long.
    /// </summary>
    public const float                                  GHOST_PATH_UNIT_DISAPPEAR_DURATION = 0.6f;
    public const float                                  GHOST_PATH_UNIT_APPEAR_DURATION = 0.3f;

    public const string                                 UPSELL_SEEN_KEY             = "UPSELL_SEEN_KEY";

    /// <summary>
    /// STORE_FROM_UPSELL is the only value in this block that contains a space ("Upsell Bag").
    /// </summary>
    public const string                                 STORE_FROM_ENGINE_SHELF     = "EngineShelf";
    public const string                                 STORE_FROM_UPSELL           = "Upsell Bag";
    public const string                                 GIFT_RECEIVED_LOCATION_KEY  = "GIFT_RECEIVED_LOCATION";
    public const string                                 BLUEPRINT_MODE_KEY          = "Blueprint";
    public const string                                 FREEFORM_MODE_KEY           = "Freeform";
    /// <summary>
    /// BLUEPRINT_STARTED_PARTIAL_KEY is the only value here that ends in an underscore, and its
    /// name marks it as a partial key.
    /// </summary>
    public const string                                 BLUEPRINT_STARTED_PARTIAL_KEY = "STARTED_BLUEPRINT_";
    public const string                                 AR_COMPATIBILITY_KEY        = "AR_COMPATIBILITY";

    /// <summary>
    /// The table, room background and carpet prefabs share the Prefabs/BuilderModeTray folder. The
    /// blueprint highlight effect is under Prefabs/ParticleEffects instead.
    /// </summary>
    public const string                                 TABLE_PREFAB_LOAD_PATH      = "Prefabs/BuilderModeTray/Table";
    public const string                                 ROOM_BACKGROUND_PREFAB_LOAD_PATH = "Prefabs/BuilderModeTray/RoomBG";
    
    public const string                                 ROOM_CARPET_PREFAB_LOAD_PATH      = "Prefabs/BuilderModeTray/Carpet";
    public const string                                 BLUEPRINT_PARTICLE_HIGHLIGHT_PREFAB_LOAD_PATH = "Prefabs/ParticleEffects/Blueprint_Highlight";

    #endregion

    #region AR Related

    /// <summary>
    /// INCREMENT_RATIO is 0.1, so ten steps of it add up to a ratio of 1.
    /// </summary>
    public const float                                  INCREMENT_RATIO = .1f;

    #endregion

    #region Android Only

    /// <summary>
    /// Both Android-only values equal their constant names.
    /// </summary>
    public const string ANDROID_QUALITY_KEY             = "ANDROID_QUALITY";
    public const string ROOM_ENVIRONMENT_HANDLER        = "ROOM_ENVIRONMENT_HANDLER";

    #endregion
}
