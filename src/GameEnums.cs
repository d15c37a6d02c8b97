/// <summary>
/// Holds the game's enumerations in one static class, so code refers to them as GameEnums.eName;
/// the class has no state or methods. Most enums give each member an explicit number, and many use
/// 0 for NONE. The short enums at the end use default numbering, and eFlowAction's members are read
/// back as strings.
/// </summary>
public static class GameEnums
{
    public enum eAudioListenerType
    {
        NONE = 0,
        GUI_CAMERA = 1,
        BUILDER_CAMERA = 2,
        NAVIGATION_CAMERA = 3,
        AR_CAMERA = 4
    }

    /// <summary>
    /// Steps are numbered 0 to 12 in order, so each FTUX step can be compared with the next by
    /// value; FREE_FORM is the last step.
    /// </summary>
    public enum eBuilderModeFTUXType
    {
        NONE = 0,
        PLACE_ENGINE = 1,
        TAP_TRACKS_TRAY = 2,
        FIRST_PLACE_TRACKS = 3,
        SECOND_PLACE_TRACKS = 4,
        THIRD_PLACE_TRACKS = 5,
        TAP_STUNTS_TRAY = 6,
        PLACE_STUNTS_TRAY = 7,
        TAP_DECORATION_TRAY = 8,
        PLACE_DECORATIONS = 9,
        TAP_TERRAIN_TRAY = 10,
        PLACE_TERRAINS = 11,
        FREE_FORM = 12

    }

    /// <summary>
    /// Only two layouts exist; eFtuxConfigurations below has matching FTUX_IpadMode and
    /// FTUX_IphoneMode members.
    /// </summary>
    public enum eBuilderTrayLayoutMode
    {
        IPAD_MODE = 0,
        IPHONE_MODE = 1
    }

    /// <summary>
    /// There is no NONE member, so the default value 0 is ENGINE_WASH rather than an empty choice.
    /// </summary>
    public enum eCrashWallType
    {
        ENGINE_WASH = 0,
        PAINT_WORKSHOP = 1,
        ICEWALL = 2,
        WINDMILL = 3,
        PREHISTORIC_RHINO = 4,
        WATER_BALLOONS = 5,
        PILE_OF_DEAD_LEAVES = 6,
        DELIVERY_BOXES = 7
    }

    public enum eEngineArcheType
    {
        NONE = 0,
        LORVOLIA = 1,
        HENRY = 2,
        PERCY = 3,
        SPENCER = 4,
        ROSIE = 5,
        VICTOR = 6,
        JAMES = 7,
        GORDON = 8,
        HIRO = 9,
        MILLIE = 10,
        TOBY = 11,
        IRON_BERT = 12
    }

    /// <summary>
    /// Ids run in blocks of five per archetype, for example the PERCY_ ids run from 6 to 10.
    /// CLASSIC is not always first in a block: HIRO_ANIMAL is 31 and HIRO_CLASSIC is 32.
    /// </summary>
    public enum eEngineId
    {
        NONE = 0,
        LORVOLIA_CLASSIC = 1,
        LORVOLIA_AQUATIC = 2,
        LORVOLIA_CONSTRUCTION = 3,
        LORVOLIA_HERO = 4,
        LORVOLIA_SPOOKY = 5,

        PERCY_CLASSIC = 6,
        PERCY_DINO =7,
        PERCY_SPOOKY = 8,
        PERCY_ANIMAL = 9,
        PERCY_CHOCOLATE = 10,

        VICTOR_CLASSIC = 11,
        VICTOR_AQUATIC = 12,
        VICTOR_GRAFFITI = 13,
        VICTOR_HERO = 14,
        VICTOR_NIGHTTIME = 15,

        SPENCER_CLASSIC = 16,
        SPENCER_AQUATIC = 17,
        SPENCER_LAUNCHER = 18,
        SPENCER_SPACE = 19,
        SPENCER_SPOOKY = 20,

        JAMES_CLASSIC = 21,
        JAMES_DINO = 22,
        JAMES_NEON = 23,
        JAMES_BUMBLEBEE = 24,
        JAMES_STEEL = 25,

        GORDON_CLASSIC = 26,
        GORDON_CHILLIN = 27,
        GORDON_GRAFFITI = 28,
        GORDON_SPACE = 29,
        GORDON_RACER = 30,

        HIRO_ANIMAL = 31,
        HIRO_CLASSIC = 32,
        HIRO_ELECTRIC = 33,
        HIRO_HERO = 34,
        HIRO_PATCHWORK = 35,

        MILLIE_ANIMAL = 36,
        MILLIE_CLASSIC = 37,
        MILLIE_CONSTRUCTION = 38,
        MILLIE_NIGHTTIME = 39,
        MILLIE_ROBOT = 40,

        TOBY_ADVENT = 41,
        TOBY_CLASSIC = 42,
        TOBY_GRAFFITI = 43,
        TOBY_NEON = 44,
        TOBY_ROBOT = 45,

        IRON_BERT_CLASSIC = 46,
        IRON_BERT_AQUATIC = 47,
        IRON_BERT_ELECTRIC = 48,
        IRON_BERT_NEON = 49,
        IRON_BERT_SPACE = 50
    }

    public enum eFtuxCompletionConfigurationType
    {
        NONE = 0,
        A = 1,
        B = 2,
        C = 3
    }

    public enum eProgressionSpeedConfigurationType
    {
        NONE = 0,
        A = 1,
        B = 2
    }

    public enum eFaceType
    {
        NONE = 0,
        JOY = 1,
        ANNOYED = 2,
        SUPRISED = 3,
        NEUTRAL = 4
    }

    /// <summary>
    /// There is no NONE member, so an unset eGameMode reads as BUILD_MODE (0).
    /// </summary>
    public enum eGameMode
    {
        BUILD_MODE = 0,
        NAVIGATION_MODE = 1,
        SHOW_CASE_MODE = 2,
        INTRO_MODE = 3,
        AR_MODE = 4,
        OUTRO_MODE = 5
    }

    public enum eGridObjectType
    {
        NONE = 0,
        TRAIN = 1, 
        TRACK = 2, 
        STUNT = 3, 
        TOY = 4, 
        TERRAIN = 5, 
        /// <summary>
        /// WAGON has no explicit value, so it takes 6, one more than TERRAIN.
        /// </summary>
        WAGON
    }
    
    public enum eRewardType
    {
        NONE = 0,
        TRAIN_SKIN= 1,
        TOY_TRACK = 2

    }

    /// <summary>
    /// Values start at WATER = 0 with no NONE member. DEAD_LEAVES, GREEN_SWAMP, WASTELAND, LAVA and
    /// BEACH_WATER also appear in eWeatherType with other numbers: LAVA is 8 here but 4 there, so
    /// casting between the two enums by value does not match names.
    /// </summary>
    public enum eTerrainType
    {
        WATER = 0,
        SHORT_GREEN_GRASS = 1,
        LONG_DARK_GRASS = 2,
        WHITE_SNOW = 3,
        ICE = 4,
        DEAD_LEAVES = 5,
        GREEN_SWAMP = 6,
        WASTELAND = 7,
        LAVA = 8,
        LIGHT_BLUE_CAKE_ICING = 9,
        PINK_JELLY = 10,
        COBBLESTONE = 11,
        ASPHALT =12,
        SAND = 13,
        BEACH_WATER =14,
        GHOST = 15
    };

    public enum eTheme
    {
        COUNTRY_SIDE = 0,
        JURASSIC = 1,
        BEACH = 2,
        SPOOKY = 3,
        CITY = 4,
        WINTER = 5
    }

    public enum eTrainAnimationId
    {
        NONE = 0,
        IDLE = 1,
        DRIVING = 2,
        FLAT_SPIN = 3,
        JUMP_360 = 4,
        JUMP_BACKFLIP = 5,
        JUMP_BARREL_ROLL = 6,
        JUMP_FRONTFLIP = 7,
        JUMP_NOTHING = 8,
        GRIND_LEFT = 9,
        GRIND_END = 10,
    }

    public enum eWagonId
    {
        NONE = 0,
        SILVER_INGOTS = 1,
        GOLD_INGOTS = 2,
        ICE_BLOCKS = 3,
        TIMBER_LOGS = 4,
        MAIL_COACH = 5,
        PURPLE_CRYSTAL = 6,
        BLUE_CRYSTAL = 7,
        GREEN_CRYSTAL = 8,
        ORANGE_CRYSTAL = 9,
        RED_CRYSTAL =  10,
        ICE_CREAM = 11,
        GIFT_BOX = 12
    };

    /// <summary>
    /// WeatherController loads each weather's prefab by this member's name, using ToString and then
    /// EnumToAssetName. Renaming a member therefore changes which asset is loaded.
    /// </summary>
    public enum eWeatherType
    {
        NONE = 0,
        SNOW = 1,
        BUBBLE = 2,
        WASTELAND = 3,
        LAVA = 4,
        CONFETTI = 5,
        DEAD_LEAVES = 6,
        GREEN_SWAMP = 7,
        BEACH_WATER = 8,
        CLOVER = 9
    };
    /// <summary>
    /// Keys read by name (ToString) in MainMenuView; each member is spelled as its string key.
    /// </summary>
    public enum eFlowAction { GO_TO_SETTINGS, GO_TO_GAME_SCENE, GO_TO_GAME_SCENE_LOADING, GO_TO_GAME_SCENE_FTUX, GO_TO_GAME_SCENE_FTUX_LOADING, GO_TO_COLLECTION }
    /// <summary>
    /// These enums have no explicit values, so they count from 0 in declaration order; adding a
    /// member before another shifts every later value.
    /// </summary>
    public enum eKeySaveData { FTUX_COMPLETED, LastSavedFtuxBehaviourType }
    public enum eFtuxConfigurations { FTUX_IpadMode, FTUX_IphoneMode }
    public enum eBuilderModeIds { EmptyBuilder }
    public enum eUserPreferences { ANDROID_QUALITY }
    public enum eViewParams { ROOM_ENVIRONMENT_HANDLER }
    /// <summary>
    /// TM_Main_Menu matches MusicConstants.TM_Main_Menu exactly, so its ToString gives the same
    /// text as that constant.
    /// </summary>
    public enum eAudioTracks { TM_Main_Menu }
    public enum eAudioSFX { TRSB_MM_TraySnap }
}
