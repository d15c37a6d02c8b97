/// <summary>
/// Holds a flat set of string keys as compile-time constants, so callers can name each key through
/// a checked identifier instead of retyping the literal. Every value is spelled exactly like its
/// field name, and since C# forbids two members with the same name, no two keys here can share a
/// value. A dictionary or switch keyed on these strings therefore never meets a collision among
/// them. Being const, each value is copied into the calling code when that code is compiled, so an
/// edited value reaches only the assemblies rebuilt against it. The static class holds no state and
/// needs no call order.
/// </summary>
public static class VOConstants 
{

    /// <summary>
    /// Keys are grouped by their leading word, starting with AR_. Keeping each string equal to its
    /// field name means a key seen as text, such as "AR_CALL_TO_TAP", leads straight back to the
    /// field of the same name. Renaming a field without changing its string, or the reverse, breaks
    /// that one-to-one match.
    /// </summary>
    public const string AR_CALL_TO_ACTION_1 = "AR_CALL_TO_ACTION_1";
	public const string AR_CALL_TO_ACTION_2 = "AR_CALL_TO_ACTION_2";
	public const string AR_CALL_TO_TAP = "AR_CALL_TO_TAP";
	public const string AR_FIND_SURFACE = "AR_FIND_SURFACE";
	/// <summary>
	/// "AR_FIND_SURFACE_ALT" begins with the full text of "AR_FIND_SURFACE", so a
	/// StartsWith("AR_FIND_SURFACE") test is true for both keys. Only an exact string comparison
	/// tells the two apart.
	/// </summary>
	public const string AR_FIND_SURFACE_ALT = "AR_FIND_SURFACE_ALT";
	/// <summary>
	/// The CLOSE, FAR, FIND and LOOK families carry numeric suffixes. Appending a number to the
	/// family stem, for example "AR_HUNT_FIND_" + 2, gives "AR_HUNT_FIND_2", which equals a value
	/// here. For that stem only 1 to 3 give values defined here, and 0 or 4 give strings no
	/// constant in this class holds.
	/// </summary>
	public const string AR_HUNT_CLOSE_1 = "AR_HUNT_CLOSE_1";
	public const string AR_HUNT_CLOSE_2 = "AR_HUNT_CLOSE_2";
	public const string AR_HUNT_CLOSE_3 = "AR_HUNT_CLOSE_3";
	public const string AR_HUNT_FAR_1 = "AR_HUNT_FAR_1";
	public const string AR_HUNT_FIND_1 = "AR_HUNT_FIND_1";
	public const string AR_HUNT_FIND_2 = "AR_HUNT_FIND_2";
	public const string AR_HUNT_FIND_3 = "AR_HUNT_FIND_3";
	public const string AR_HUNT_LOOK_1 = "AR_HUNT_LOOK_1";
	public const string AR_HUNT_LOOK_2 = "AR_HUNT_LOOK_2";
	/// <summary>
	/// "AR_HUNT_TREASURE_FOUND" and "AR_HUNT_TREASURE_FOUND_1" are separate keys with equal
	/// prefixes. A prefix test on the first matches both, so lookups must compare whole strings.
	/// </summary>
	public const string AR_HUNT_TREASURE_FOUND = "AR_HUNT_TREASURE_FOUND";
	public const string AR_HUNT_TREASURE_FOUND_1 = "AR_HUNT_TREASURE_FOUND_1";
	public const string AR_HUNT_TREASURE_SCAN = "AR_HUNT_TREASURE_SCAN";
	public const string AR_HUNT_TREASURE_TAP = "AR_HUNT_TREASURE_TAP";
	public const string AR_PICTURE_A = "AR_PICTURE_A";
	public const string AR_PICTURE_B = "AR_PICTURE_B";
	public const string AR_SURFACE_NOT_VALID = "AR_SURFACE_NOT_VALID";
	/// <summary>
	/// The BLUEPRINT_ keys split into BOOK, MODE and TERRAIN sub-groups by their second word.
	/// Letter suffixes such as _A and _B, like number suffixes, only make the strings distinct.
	/// </summary>
	public const string BLUEPRINT_BOOK_EXPLANATION_A = "BLUEPRINT_BOOK_EXPLANATION_A";
	public const string BLUEPRINT_BOOK_HINT = "BLUEPRINT_BOOK_HINT";
	public const string BLUEPRINT_BOOK_INTRO_A = "BLUEPRINT_BOOK_INTRO_A";
	public const string BLUEPRINT_BOOK_INTRO_B = "BLUEPRINT_BOOK_INTRO_B";
	public const string BLUEPRINT_BOOK_NEED_MORE_PIECES_A = "BLUEPRINT_BOOK_NEED_MORE_PIECES_A";
	public const string BLUEPRINT_BOOK_RESET = "BLUEPRINT_BOOK_RESET";
	public const string BLUEPRINT_BOOK_UNLOCK_1 = "BLUEPRINT_BOOK_UNLOCK_1";
	public const string BLUEPRINT_BOOK_UNLOCK_2 = "BLUEPRINT_BOOK_UNLOCK_2";
	/// <summary>
	/// "BLUEPRINT_MODE_COMPLETE" is a prefix of "BLUEPRINT_MODE_COMPLETE_1ST_TIME", just as
	/// "BLUEPRINT_TERRAIN" is a prefix of "BLUEPRINT_TERRAIN_COMPLETE". Exact equality is needed to
	/// keep each pair apart.
	/// </summary>
	public const string BLUEPRINT_MODE_COMPLETE = "BLUEPRINT_MODE_COMPLETE";
	public const string BLUEPRINT_MODE_COMPLETE_1ST_TIME = "BLUEPRINT_MODE_COMPLETE_1ST_TIME";
	public const string BLUEPRINT_MODE_HINT_PAINT = "BLUEPRINT_MODE_HINT_PAINT";
	public const string BLUEPRINT_MODE_HINT_PLACE = "BLUEPRINT_MODE_HINT_PLACE";
	public const string BLUEPRINT_MODE_HINT_TAB_1 = "BLUEPRINT_MODE_HINT_TAB_1";
	public const string BLUEPRINT_MODE_OBJECTIVE = "BLUEPRINT_MODE_OBJECTIVE";
	public const string BLUEPRINT_TERRAIN = "BLUEPRINT_TERRAIN";
	public const string BLUEPRINT_TERRAIN_COMPLETE = "BLUEPRINT_TERRAIN_COMPLETE";
	public const string BOMB_PROMPT_HINT = "BOMB_PROMPT_HINT";
	/// <summary>
	/// The CALL_ group is the largest run of single-word suffixes here, with 32 keys. Nine of its
	/// suffixes (GORDON, HIRO, IRONBERT, JAMES, MILLIE, PERCY, SPENCER, TOBY, VICTOR) also follow
	/// the STORE_ prefix further down. For those nine, swapping "CALL_" for "STORE_" in a key
	/// yields another key defined here; for the others it does not.
	/// </summary>
	public const string CALL_ADVENT = "CALL_ADVENT";
	public const string CALL_ANIMAL = "CALL_ANIMAL";
	public const string CALL_AQUATIC = "CALL_AQUATIC";
	public const string CALL_BUMBLEBEE = "CALL_BUMBLEBEE";
	public const string CALL_CHILLIN = "CALL_CHILLIN";
	public const string CALL_CHOCOLATE = "CALL_CHOCOLATE";
	public const string CALL_CLASSIC = "CALL_CLASSIC";
	public const string CALL_CONSTRUCTION = "CALL_CONSTRUCTION";
	public const string CALL_DINO = "CALL_DINO";
	public const string CALL_ELECTRIFIED = "CALL_ELECTRIFIED";
	public const string CALL_GORDON = "CALL_GORDON";
	public const string CALL_GRAFFITI = "CALL_GRAFFITI";
	public const string CALL_HERO = "CALL_HERO";
	public const string CALL_HIRO = "CALL_HIRO";
	public const string CALL_IRONBERT = "CALL_IRONBERT";
	public const string CALL_JAMES = "CALL_JAMES";
	public const string CALL_LAUNCHER = "CALL_LAUNCHER";
	public const string CALL_MILLIE = "CALL_MILLIE";
	public const string CALL_NEON = "CALL_NEON";
	public const string CALL_NEW_MINI = "CALL_NEW_MINI";
	public const string CALL_NIGHT_TIME = "CALL_NIGHT_TIME";
	public const string CALL_PATCHWORK = "CALL_PATCHWORK";
	public const string CALL_PERCY = "CALL_PERCY";
	public const string CALL_RACER = "CALL_RACER";
	public const string CALL_ROBOT = "CALL_ROBOT";
	public const string CALL_SPACE = "CALL_SPACE";
	public const string CALL_SPENCER = "CALL_SPENCER";
	public const string CALL_SPOOKY = "CALL_SPOOKY";
	public const string CALL_STEEL = "CALL_STEEL";
	public const string CALL_LORVOLIA = "CALL_LORVOLIA";
	public const string CALL_TOBY = "CALL_TOBY";
	public const string CALL_VICTOR = "CALL_VICTOR";
	/// <summary>
	/// COLLECTION_ keys follow. Dropping the trailing digit from COLLECTION_MAINMENU_1 or _2 leaves
	/// "COLLECTION_MAINMENU_", which is not itself a key.
	/// </summary>
	public const string COLLECTION_HINT = "COLLECTION_HINT";
	public const string COLLECTION_MAINMENU_1 = "COLLECTION_MAINMENU_1";
	public const string COLLECTION_MAINMENU_2 = "COLLECTION_MAINMENU_2";
	public const string COLLECTION_SHOWCASE_HINT_LEAVE = "COLLECTION_SHOWCASE_HINT_LEAVE";
	public const string COLLECTION_SHOWCASE_HINT_SWIPE = "COLLECTION_SHOWCASE_HINT_SWIPE";
	public const string COLLECTION_UPSELL_BLOCKER_A = "COLLECTION_UPSELL_BLOCKER_A";
	public const string COLLECTION_UPSELL_BLOCKER_B = "COLLECTION_UPSELL_BLOCKER_B";
	/// <summary>
	/// "DRIVE" is a prefix of both the DRIVER_ keys here and the DRIVE_BTN_ keys below. Matching on
	/// "DRIVE_" selects only the button keys, while matching on "DRIVE" selects all four.
	/// </summary>
	public const string DRIVER_NO_MORE_ENGINE_A = "DRIVER_NO_MORE_ENGINE_A";
	public const string DRIVER_NO_MORE_ENGINE_B = "DRIVER_NO_MORE_ENGINE_B";
	public const string DRIVE_BTN_GO = "DRIVE_BTN_GO";
	public const string DRIVE_BTN_STOP = "DRIVE_BTN_STOP";
	/// <summary>
	/// The ED_ group is the longest block, with 86 keys. Numbered variants such as ED_COTTAGE_1 to
	/// _3 and paired names such as ED_SHIP_WRECK_BACK and _FRONT are all distinct strings. A key
	/// built by concatenation must match one of them exactly or it finds nothing here.
	/// </summary>
	public const string ED_CARGO_SHIP = "ED_CARGO_SHIP";
	public const string ED_CASTLE_WALL = "ED_CASTLE_WALL";
	public const string ED_CEDAR_TREE = "ED_CEDAR_TREE";
	public const string ED_CITY_APARTMENT_COMPLEX_1 = "ED_CITY_APARTMENT_COMPLEX_1";
	public const string ED_CITY_APARTMENT_COMPLEX_2 = "ED_CITY_APARTMENT_COMPLEX_2";
	public const string ED_COTTAGE_1 = "ED_COTTAGE_1";
	public const string ED_COTTAGE_2 = "ED_COTTAGE_2";
	public const string ED_COTTAGE_3 = "ED_COTTAGE_3";
	public const string ED_CRUDE_STONE_BRIDGE = "ED_CRUDE_STONE_BRIDGE";
	public const string ED_CRYSTAL_MINE = "ED_CRYSTAL_MINE";
	public const string ED_DELIVERY_BOXES = "ED_DELIVERY_BOXES";
	public const string ED_DINO_EGG_NEST = "ED_DINO_EGG_NEST";
	public const string ED_DINO_SPINE_RAIL = "ED_DINO_SPINE_RAIL";
	public const string ED_DOLPHINS_DUO = "ED_DOLPHINS_DUO";
	public const string ED_ELECTRIC_LAUNCHER_BOOSTER = "ED_ELECTRIC_LAUNCHER_BOOSTER";
	public const string ED_ENGINE_WASH = "ED_ENGINE_WASH";
	public const string ED_FACTORY = "ED_FACTORY";
	public const string ED_FIRE_STATION = "ED_FIRE_STATION";
	public const string ED_FOUNDRY = "ED_FOUNDRY";
	public const string ED_FROZEN_LOOP = "ED_FROZEN_LOOP";
	public const string ED_GIANT_GEYSER_FALL = "ED_GIANT_GEYSER_FALL";
	public const string ED_GINGERBREAD_CHURCH = "ED_GINGERBREAD_CHURCH";
	public const string ED_GRAFFITI_ADVERTISEMENT_PANEL = "ED_GRAFFITI_ADVERTISEMENT_PANEL";
	public const string ED_GRASS_HILL_TUNNEL = "ED_GRASS_HILL_TUNNEL";
	public const string ED_GRASS_MOUNTAIN = "ED_GRASS_MOUNTAIN";
	public const string ED_GREEN_SUSPENSION_BRIDGE = "ED_GREEN_SUSPENSION_BRIDGE";
	public const string ED_HOLLOW_LOG_TUNNEL = "ED_HOLLOW_LOG_TUNNEL";
	public const string ED_HOSPITAL = "ED_HOSPITAL";
	public const string ED_ICE_BRIDGE = "ED_ICE_BRIDGE";
	public const string ED_ICE_CREAM_STAND = "ED_ICE_CREAM_STAND";
	public const string ED_ICE_MOUNTAIN = "ED_ICE_MOUNTAIN";
	public const string ED_ICE_WALL = "ED_ICE_WALL";
	public const string ED_ICE_WORKSHOP = "ED_ICE_WORKSHOP";
	public const string ED_IGLOO_TUNNEL = "ED_IGLOO_TUNNEL";
	public const string ED_KNAPFORD_STATION_ROOF_TUNNEL = "ED_KNAPFORD_STATION_ROOF_TUNNEL";
	public const string ED_LIGHTHOUSE = "ED_LIGHTHOUSE";
	public const string ED_LONG_TREE = "ED_LONG_TREE";
	public const string ED_NIGHT_TIME_SWITCH = "ED_NIGHT_TIME_SWITCH";
	public const string ED_PAINT_WORKSHOP = "ED_PAINT_WORKSHOP";
	public const string ED_PALM_TREE = "ED_PALM_TREE";
	public const string ED_PARASOL = "ED_PARASOL";
	public const string ED_PHONE_BOOTH_BOOSTER = "ED_PHONE_BOOTH_BOOSTER";
	public const string ED_PILE_OF_DEAD_LEAVES = "ED_PILE_OF_DEAD_LEAVES";
	public const string ED_PINE_TREE = "ED_PINE_TREE";
	public const string ED_PIRATE_SHIP = "ED_PIRATE_SHIP";
	public const string ED_POLICE_STATION = "ED_POLICE_STATION";
	public const string ED_POST_OFFICE = "ED_POST_OFFICE";
	public const string ED_PREHISTORIC_RHINO = "ED_PREHISTORIC_RHINO";
	public const string ED_PREHISTORIC_TREE = "ED_PREHISTORIC_TREE";
	public const string ED_RAINBOW_BRIDGE = "ED_RAINBOW_BRIDGE";
	public const string ED_ROCK_FORMATION_1 = "ED_ROCK_FORMATION_1";
	public const string ED_ROCK_FORMATION_2 = "ED_ROCK_FORMATION_2";
	public const string ED_ROUND_TREE = "ED_ROUND_TREE";
	public const string ED_SAILBOAT_SHIP = "ED_SAILBOAT_SHIP";
	public const string ED_SAND_CASTLE = "ED_SAND_CASTLE";
	public const string ED_SCARECROW = "ED_SCARECROW";
	public const string ED_SEA_SERPENT_TAIL = "ED_SEA_SERPENT_TAIL";
	public const string ED_SHIP_WRECK_BACK = "ED_SHIP_WRECK_BACK";
	public const string ED_SHIP_WRECK_FRONT = "ED_SHIP_WRECK_FRONT";
	public const string ED_SKIN_AND_BONES_HUT = "ED_SKIN_AND_BONES_HUT";
	public const string ED_SKY_JUMP = "ED_SKY_JUMP";
	public const string ED_SPIDER_TREE = "ED_SPIDER_TREE";
	public const string ED_SPOOKY_CASTLE_RAMP = "ED_SPOOKY_CASTLE_RAMP";
	public const string ED_SPOOKY_MANSION = "ED_SPOOKY_MANSION";
	public const string ED_STANDARD_HOUSE = "ED_STANDARD_HOUSE";
	public const string ED_STANDARD_LOOP = "ED_STANDARD_LOOP";
	public const string ED_STANDARD_M_RAIL = "ED_STANDARD_M_RAIL";
	public const string ED_STANDARD_SPIN_RAIL = "ED_STANDARD_SPIN_RAIL";
	public const string ED_STANDARD_WHIRL_RAIL = "ED_STANDARD_WHIRL_RAIL";
	public const string ED_STEGOSAURUS_RIB_CAGE = "ED_STEGOSAURUS_RIB_CAGE";
	public const string ED_TIMBER_CAMP = "ED_TIMBER_CAMP";
	public const string ED_TITANIC_SHIP = "ED_TITANIC_SHIP";
	public const string ED_TOP_HAT_SHAPED_TREE = "ED_TOP_HAT_SHAPED_TREE";
	public const string ED_TRAIN_STATION = "ED_TRAIN_STATION";
	public const string ED_TREX_HEAD_FOSSIL = "ED_TREX_HEAD_FOSSIL";
	public const string ED_TRICERATOPS_SKILL_TUNNEL = "ED_TRICERATOPS_SKILL_TUNNEL";
	public const string ED_VOLCANO = "ED_VOLCANO";
	public const string ED_WARPSPACE_GATE_BOOSTER = "ED_WARPSPACE_GATE_BOOSTER";
	public const string ED_WATERSLIDE_LOOP = "ED_WATERSLIDE_LOOP";
	public const string ED_WATER_BALLOONS = "ED_WATER_BALLOONS";
	public const string ED_WATER_TOWER = "ED_WATER_TOWER";
	public const string ED_WHIRLPOOL_TUBE = "ED_WHIRLPOOL_TUBE";
	public const string ED_WINDMILL = "ED_WINDMILL";
	public const string ED_WITCH_CAULDRON = "ED_WITCH_CAULDRON";
	public const string ED_WITCH_HAT_TOWER = "ED_WITCH_HAT_TOWER";
	public const string ED_WOODEN_BRIDGE = "ED_WOODEN_BRIDGE";
	/// <summary>
	/// FTUX_ keys are subdivided by a second word (GEAR, GREENTAB, ORANGETAB, REDTAB, YELLOWTAB,
	/// DRIVER, ENGINE and others). _A and _B variants are separate values, and no key holds the
	/// bare stem without its suffix.
	/// </summary>
	public const string FTUX_1ST_GEAR_COLLECTED_A = "FTUX_1ST_GEAR_COLLECTED_A";
	public const string FTUX_1ST_GEAR_COLLECTED_B = "FTUX_1ST_GEAR_COLLECTED_B";
	public const string FTUX_COLLECTION = "FTUX_COLLECTION";
	public const string FTUX_COMPLETE_A = "FTUX_COMPLETE_A";
	public const string FTUX_CRASH_WALL = "FTUX_CRASH_WALL";
	public const string FTUX_DRIVER_APPEARS = "FTUX_DRIVER_APPEARS";
	public const string FTUX_DRIVER_COMPLETE = "FTUX_DRIVER_COMPLETE";
	public const string FTUX_DRIVER_HANDLE_A = "FTUX_DRIVER_HANDLE_A";
	public const string FTUX_DRIVER_HANDLE_B = "FTUX_DRIVER_HANDLE_B";
	public const string FTUX_DRIVER_INACTIVE = "FTUX_DRIVER_INACTIVE";
	public const string FTUX_DRIVER_TRANSITION = "FTUX_DRIVER_TRANSITION";
	public const string FTUX_ENGINE_FAIL = "FTUX_ENGINE_FAIL";
	public const string FTUX_ENGINE_TRAY_A = "FTUX_ENGINE_TRAY_A";
	public const string FTUX_ENGINE_TRAY_B = "FTUX_ENGINE_TRAY_B";
	public const string FTUX_ENGINE_TRAY_COMPLETE = "FTUX_ENGINE_TRAY_COMPLETE";
	public const string FTUX_FAIL_1 = "FTUX_FAIL_1";
	public const string FTUX_FAIL_2 = "FTUX_FAIL_2";
	public const string FTUX_GEAR1_APPEARS_A = "FTUX_GEAR1_APPEARS_A";
	public const string FTUX_GEAR1_APPEARS_B = "FTUX_GEAR1_APPEARS_B";
	public const string FTUX_GEAR2_APPEARS = "FTUX_GEAR2_APPEARS";
	public const string FTUX_GEAR3_APPEARS = "FTUX_GEAR3_APPEARS";
	public const string FTUX_GREENTAB_APPEARS = "FTUX_GREENTAB_APPEARS";
	public const string FTUX_GREENTAB_CLEVER = "FTUX_GREENTAB_CLEVER";
	public const string FTUX_GREENTAB_COMPLETE = "FTUX_GREENTAB_COMPLETE";
	public const string FTUX_GREENTAB_FAIL = "FTUX_GREENTAB_FAIL";
	public const string FTUX_GREENTAB_HINT = "FTUX_GREENTAB_HINT";
	public const string FTUX_GREENTAB_OPEN_A = "FTUX_GREENTAB_OPEN_A";
	public const string FTUX_GREENTAB_OPEN_B = "FTUX_GREENTAB_OPEN_B";
	public const string FTUX_ORANGETAB_APPEARS = "FTUX_ORANGETAB_APPEARS";
	public const string FTUX_ORANGETAB_COMPLETE = "FTUX_ORANGETAB_COMPLETE";
	public const string FTUX_ORANGETAB_FAIL = "FTUX_ORANGETAB_FAIL";
	public const string FTUX_ORANGETAB_HINT = "FTUX_ORANGETAB_HINT";
	public const string FTUX_ORANGETAB_INACTIVE = "FTUX_ORANGETAB_INACTIVE";
	public const string FTUX_ORANGETAB_OPEN = "FTUX_ORANGETAB_OPEN";
	public const string FTUX_REDTAB_APPEARS = "FTUX_REDTAB_APPEARS";
	public const string FTUX_REDTAB_COMPLETE = "FTUX_REDTAB_COMPLETE";
	/// <summary>
	/// "FTUX_REDTAB_HINT" is a prefix of "FTUX_REDTAB_HINT_PAINT", so the two only stay distinct
	/// under whole-string comparison.
	/// </summary>
	public const string FTUX_REDTAB_HINT = "FTUX_REDTAB_HINT";
	public const string FTUX_REDTAB_HINT_PAINT = "FTUX_REDTAB_HINT_PAINT";
	public const string FTUX_REDTAB_OPEN_PAINT_A = "FTUX_REDTAB_OPEN_PAINT_A";
	public const string FTUX_REDTAB_OPEN_PAINT_B = "FTUX_REDTAB_OPEN_PAINT_B";
	public const string FTUX_YELLOWTAB_APPEARS = "FTUX_YELLOWTAB_APPEARS";
	public const string FTUX_YELLOWTAB_COMPLETE = "FTUX_YELLOWTAB_COMPLETE";
	public const string FTUX_YELLOWTAB_FAIL = "FTUX_YELLOWTAB_FAIL";
	public const string FTUX_YELLOWTAB_HINT = "FTUX_YELLOWTAB_HINT";
	public const string FTUX_YELLOWTAB_INACTIVE = "FTUX_YELLOWTAB_INACTIVE";
	public const string FTUX_YELLOWTAB_OPEN_A = "FTUX_YELLOWTAB_OPEN_A";
	public const string FTUX_YELLOWTAB_OPEN_B = "FTUX_YELLOWTAB_OPEN_B";
	public const string GAME_INTRO_VIDEO_ALT = "GAME_INTRO_VIDEO_ALT";
	/// <summary>
	/// Three numbered GEAR_SPAWN_ keys sit beside GEAR_SPAWN_BUILD_TRACK. A number appended to
	/// "GEAR_SPAWN_" matches a value here only for 1, 2 or 3.
	/// </summary>
	public const string GEAR_SPAWN_1 = "GEAR_SPAWN_1";
	public const string GEAR_SPAWN_2 = "GEAR_SPAWN_2";
	public const string GEAR_SPAWN_3 = "GEAR_SPAWN_3";
	public const string GEAR_SPAWN_BUILD_TRACK = "GEAR_SPAWN_BUILD_TRACK";
	/// <summary>
	/// Five numbered cheer keys, 1 to 5. "GOOD_ACTION_CHEER_" + 3 gives "GOOD_ACTION_CHEER_3", a
	/// defined value, while 0 or 6 give strings no constant here holds.
	/// </summary>
	public const string GOOD_ACTION_CHEER_1 = "GOOD_ACTION_CHEER_1";
	public const string GOOD_ACTION_CHEER_2 = "GOOD_ACTION_CHEER_2";
	public const string GOOD_ACTION_CHEER_3 = "GOOD_ACTION_CHEER_3";
	public const string GOOD_ACTION_CHEER_4 = "GOOD_ACTION_CHEER_4";
	public const string GOOD_ACTION_CHEER_5 = "GOOD_ACTION_CHEER_5";
	/// <summary>
	/// HINT_ keys share only their first word. The two TOO_MANY_ENGINES keys differ solely in their
	/// last letter.
	/// </summary>
	public const string HINT_DELETE_SET = "HINT_DELETE_SET";
	public const string HINT_DRAG_BLOCK = "HINT_DRAG_BLOCK";
	public const string HINT_INVALID_BLOCK = "HINT_INVALID_BLOCK";
	public const string HINT_MAIN_MENU = "HINT_MAIN_MENU";
	public const string HINT_SURPRISE_PACK_1 = "HINT_SURPRISE_PACK_1";
	public const string HINT_SURPRISE_PACK_2 = "HINT_SURPRISE_PACK_2";
	public const string HINT_SWIPE_TRAY = "HINT_SWIPE_TRAY";
	public const string HINT_TOO_MANY_ENGINES_A = "HINT_TOO_MANY_ENGINES_A";
	public const string HINT_TOO_MANY_ENGINES_B = "HINT_TOO_MANY_ENGINES_B";
	public const string HINT_TRASH_ASSET = "HINT_TRASH_ASSET";
	/// <summary>
	/// "MAIN_MENU_CHOOSE_MAP_INACTIVE" is a prefix of its _B sibling, so only an exact comparison
	/// separates them.
	/// </summary>
	public const string MAIN_MENU_CHOOSE_MAP_INACTIVE = "MAIN_MENU_CHOOSE_MAP_INACTIVE";
	public const string MAIN_MENU_CHOOSE_MAP_INACTIVE_B = "MAIN_MENU_CHOOSE_MAP_INACTIVE_B";
	public const string MG_BOULDER_ESCAPE_GOING_UP = "MG_BOULDER_ESCAPE_GOING_UP";
	/// <summary>
	/// The bare "PROGRESSION_COMPLETE" sits next to five numbered INCOMPLETE keys and three
	/// numbered WIN_GEAR keys. "PROGRESSION_INCOMPLETE_" + n matches for n from 1 to 5, and
	/// "PROGRESSION_WIN_GEAR_" + n only for 1 to 3.
	/// </summary>
	public const string PROGRESSION_COMPLETE = "PROGRESSION_COMPLETE";
	public const string PROGRESSION_INCOMPLETE_1 = "PROGRESSION_INCOMPLETE_1";
	public const string PROGRESSION_INCOMPLETE_2 = "PROGRESSION_INCOMPLETE_2";
	public const string PROGRESSION_INCOMPLETE_3 = "PROGRESSION_INCOMPLETE_3";
	public const string PROGRESSION_INCOMPLETE_4 = "PROGRESSION_INCOMPLETE_4";
	public const string PROGRESSION_INCOMPLETE_5 = "PROGRESSION_INCOMPLETE_5";
	public const string PROGRESSION_WIN_GEAR_1 = "PROGRESSION_WIN_GEAR_1";
	public const string PROGRESSION_WIN_GEAR_2 = "PROGRESSION_WIN_GEAR_2";
	public const string PROGRESSION_WIN_GEAR_3 = "PROGRESSION_WIN_GEAR_3";
	public const string READY_SET_BUILD = "READY_SET_BUILD";
	public const string REWARD_MAP_PROGRESS_2 = "REWARD_MAP_PROGRESS_2";
	/// <summary>
	/// Each STORE_ suffix also appears as a CALL_ suffix above. This is what lets a prefix swap
	/// between the two groups always land on a defined key.
	/// </summary>
	public const string STORE_GORDON = "STORE_GORDON";
	public const string STORE_HIRO = "STORE_HIRO";
	public const string STORE_IRONBERT = "STORE_IRONBERT";
	public const string STORE_JAMES = "STORE_JAMES";
	public const string STORE_MILLIE = "STORE_MILLIE";
	public const string STORE_PERCY = "STORE_PERCY";
	public const string STORE_SPENCER = "STORE_SPENCER";
	public const string STORE_TOBY = "STORE_TOBY";
	public const string STORE_VICTOR = "STORE_VICTOR";
	/// <summary>
	/// UPSELL_ keys mix suffixes also found in the CALL_ group, such as HIRO or VICTOR, with ones
	/// found in no other group here, such as AQUAPARK or JURASSIC. A prefix swap from UPSELL_ to
	/// STORE_ therefore only works for some of them.
	/// </summary>
	public const string UPSELL_AQUAPARK = "UPSELL_AQUAPARK";
	public const string UPSELL_CITY = "UPSELL_CITY";
	public const string UPSELL_HIRO = "UPSELL_HIRO";
	public const string UPSELL_IRONBERT = "UPSELL_IRONBERT";
	public const string UPSELL_JURASSIC = "UPSELL_JURASSIC";
	public const string UPSELL_MILLIE = "UPSELL_MILLIE";
	public const string UPSELL_SPOOKY = "UPSELL_SPOOKY";
	public const string UPSELL_VICTOR = "UPSELL_VICTOR";
	public const string UPSELL_WINTER = "UPSELL_WINTER";
	/// <summary>
	/// WELCOME_ keys come in a numbered set of three, followed by lettered FTUX variants. Those
	/// variants start with "WELCOME_", not "FTUX_", so a search by the FTUX_ prefix does not find
	/// them.
	/// </summary>
	public const string WELCOME_1 = "WELCOME_1";
	public const string WELCOME_2 = "WELCOME_2";
	public const string WELCOME_3 = "WELCOME_3";
	public const string WELCOME_FTUX_A = "WELCOME_FTUX_A";
	public const string WELCOME_FTUX_C = "WELCOME_FTUX_C";
	/// <summary>
	/// The last two keys close the list. Adding a key means adding one const whose string equals
	/// its name, which keeps the values distinct and traceable by name.
	/// </summary>
	public const string WHISTLE_CHEER_1 = "WHISTLE_CHEER_1";
	public const string WHISTLE_CHEER_2 = "WHISTLE_CHEER_2";


}
