/// <summary>
/// Holds string keys as public constants whose values spell their identifiers exactly: one TMT key,
/// then TRSB keys grouped by the segment after that prefix, such as AMB, Builder, Nav or UI. Being
/// const, each value is copied at compile time into every assembly that uses it, so a changed value
/// reaches those callers only after they are rebuilt, and the fields can also serve as switch case
/// labels. No two keys share a value, since a class cannot declare the same member name twice. With
/// no state or methods, nothing depends on call order.
/// </summary>
public static class SFXConstants {
  /// <summary>
  /// This whistle uses the TMT prefix rather than TRSB, and it sits beside a separate
  /// TRSB_Whistles_Lorvolia entry, so the two are distinct identifiers and neither can be swapped for
  /// the other.
  /// </summary>
  public const string TMT_Whistle_Lorvolia = "TMT_Whistle_Lorvolia";
  /// <summary>
  /// The six AIR keys are single entries with no _START, _LOOP or _END variants, unlike every AMB
  /// key that follows.
  /// </summary>
  public const string TRSB_AIR_Balloon = "TRSB_AIR_Balloon";
  public const string TRSB_AIR_Birds = "TRSB_AIR_Birds";
  public const string TRSB_AIR_Cat = "TRSB_AIR_Cat";
  public const string TRSB_AIR_Falcon = "TRSB_AIR_Falcon";
  public const string TRSB_AIR_Plane = "TRSB_AIR_Plane";
  public const string TRSB_AIR_Pterodactyl = "TRSB_AIR_Pterodactyl";
  /// <summary>
  /// Every AMB stem, City through Winter, has exactly three entries ending _END, _LOOP and _START,
  /// declared in alphabetical order of that suffix, and none of these stems has a bare key without
  /// a suffix, so a lookup by the stem alone matches no constant.
  /// </summary>
  public const string TRSB_AMB_City_END = "TRSB_AMB_City_END";
  public const string TRSB_AMB_City_LOOP = "TRSB_AMB_City_LOOP";
  public const string TRSB_AMB_City_START = "TRSB_AMB_City_START";
  public const string TRSB_AMB_Countryside_END = "TRSB_AMB_Countryside_END";
  public const string TRSB_AMB_Countryside_LOOP = "TRSB_AMB_Countryside_LOOP";
  public const string TRSB_AMB_Countryside_START = "TRSB_AMB_Countryside_START";
  public const string TRSB_AMB_Jurrassic_END = "TRSB_AMB_Jurrassic_END";
  public const string TRSB_AMB_Jurrassic_LOOP = "TRSB_AMB_Jurrassic_LOOP";
  public const string TRSB_AMB_Jurrassic_START = "TRSB_AMB_Jurrassic_START";
  public const string TRSB_AMB_Night_END = "TRSB_AMB_Night_END";
  public const string TRSB_AMB_Night_LOOP = "TRSB_AMB_Night_LOOP";
  public const string TRSB_AMB_Night_START = "TRSB_AMB_Night_START";
  /// <summary>
  /// AMB_Spooky and the later Builder_SpookySkin share a word but are separate values, so selecting
  /// one never reaches the other.
  /// </summary>
  public const string TRSB_AMB_Spooky_END = "TRSB_AMB_Spooky_END";
  public const string TRSB_AMB_Spooky_LOOP = "TRSB_AMB_Spooky_LOOP";
  public const string TRSB_AMB_Spooky_START = "TRSB_AMB_Spooky_START";
  public const string TRSB_AMB_WaterPark_END = "TRSB_AMB_WaterPark_END";
  public const string TRSB_AMB_WaterPark_LOOP = "TRSB_AMB_WaterPark_LOOP";
  public const string TRSB_AMB_WaterPark_START = "TRSB_AMB_WaterPark_START";
  public const string TRSB_AMB_Winter_END = "TRSB_AMB_Winter_END";
  public const string TRSB_AMB_Winter_LOOP = "TRSB_AMB_Winter_LOOP";
  public const string TRSB_AMB_Winter_START = "TRSB_AMB_Winter_START";
  /// <summary>
  /// AP holds a single stem, Fireworks, with the same three-suffix shape as the AMB stems and no
  /// bare key.
  /// </summary>
  public const string TRSB_AP_Fireworks_END = "TRSB_AP_Fireworks_END";
  public const string TRSB_AP_Fireworks_LOOP = "TRSB_AP_Fireworks_LOOP";
  public const string TRSB_AP_Fireworks_START = "TRSB_AP_Fireworks_START";
  /// <summary>
  /// AR pairs IN and OUT keys for both ButtonChest and Chest; ChestIN and ButtonChestIN are
  /// distinct values even though one name ends the other, so a match on the suffix alone would not
  /// tell them apart.
  /// </summary>
  public const string TRSB_AR_ButtonChestIN = "TRSB_AR_ButtonChestIN";
  public const string TRSB_AR_ButtonChestOUT = "TRSB_AR_ButtonChestOUT";
  public const string TRSB_AR_ChestIN = "TRSB_AR_ChestIN";
  public const string TRSB_AR_ChestOUT = "TRSB_AR_ChestOUT";
  public const string TRSB_AR_ChestOpens = "TRSB_AR_ChestOpens";
  public const string TRSB_AR_ChestTap = "TRSB_AR_ChestTap";
  /// <summary>
  /// TargetFills and TargetFull differ only in their final letters, yet they are two separate keys.
  /// </summary>
  public const string TRSB_AR_TargetFills = "TRSB_AR_TargetFills";
  public const string TRSB_AR_TargetFull = "TRSB_AR_TargetFull";
  /// <summary>
  /// BP has five single keys and no suffixed or numbered variants.
  /// </summary>
  public const string TRSB_BP_BluePrintOpens = "TRSB_BP_BluePrintOpens";
  public const string TRSB_BP_GuideAppears = "TRSB_BP_GuideAppears";
  public const string TRSB_BP_PiecesDisappear = "TRSB_BP_PiecesDisappear";
  public const string TRSB_BP_PreviewAppear = "TRSB_BP_PreviewAppear";
  public const string TRSB_BP_WrongPiece = "TRSB_BP_WrongPiece";
  /// <summary>
  /// The Builder group mixes skin keys, tile keys and five one-off keys (DecoOn, EngineOn,
  /// FingerSnap, TileDrop, TileFall), all sorted together by name rather than by kind.
  /// </summary>
  public const string TRSB_Builder_AdventSkin = "TRSB_Builder_AdventSkin";
  public const string TRSB_Builder_AnimalSkin = "TRSB_Builder_AnimalSkin";
  public const string TRSB_Builder_AquaticSkin = "TRSB_Builder_AquaticSkin";
  /// <summary>
  /// Each of the ten tile stems, Asphalt through Water, has four entries: a bare key plus _END,
  /// _LOOP and _START, so the bare key and the three suffixed keys are four separate values, not
  /// aliases of one another.
  /// </summary>
  public const string TRSB_Builder_AsphaltTile = "TRSB_Builder_AsphaltTile";
  public const string TRSB_Builder_AsphaltTile_END = "TRSB_Builder_AsphaltTile_END";
  public const string TRSB_Builder_AsphaltTile_LOOP = "TRSB_Builder_AsphaltTile_LOOP";
  public const string TRSB_Builder_AsphaltTile_START = "TRSB_Builder_AsphaltTile_START";
  public const string TRSB_Builder_BumblebeeSkin = "TRSB_Builder_BumblebeeSkin";
  public const string TRSB_Builder_ChillSkin = "TRSB_Builder_ChillSkin";
  public const string TRSB_Builder_ChocoSkin = "TRSB_Builder_ChocoSkin";
  public const string TRSB_Builder_CobblestoneTile = "TRSB_Builder_CobblestoneTile";
  public const string TRSB_Builder_CobblestoneTile_END = "TRSB_Builder_CobblestoneTile_END";
  public const string TRSB_Builder_CobblestoneTile_LOOP = "TRSB_Builder_CobblestoneTile_LOOP";
  public const string TRSB_Builder_CobblestoneTile_START = "TRSB_Builder_CobblestoneTile_START";
  public const string TRSB_Builder_ConstructionSkin = "TRSB_Builder_ConstructionSkin";
  /// <summary>
  /// DecoOn and EngineOn sit among the skin and tile keys only because of name order; they belong
  /// to neither set.
  /// </summary>
  public const string TRSB_Builder_DecoOn = "TRSB_Builder_DecoOn";
  public const string TRSB_Builder_DinoSkin = "TRSB_Builder_DinoSkin";
  public const string TRSB_Builder_ElectricSkin = "TRSB_Builder_ElectricSkin";
  public const string TRSB_Builder_EngineOn = "TRSB_Builder_EngineOn";
  public const string TRSB_Builder_FingerSnap = "TRSB_Builder_FingerSnap";
  public const string TRSB_Builder_GraffitiSkin = "TRSB_Builder_GraffitiSkin";
  public const string TRSB_Builder_GrassTile = "TRSB_Builder_GrassTile";
  public const string TRSB_Builder_GrassTile_END = "TRSB_Builder_GrassTile_END";
  public const string TRSB_Builder_GrassTile_LOOP = "TRSB_Builder_GrassTile_LOOP";
  public const string TRSB_Builder_GrassTile_START = "TRSB_Builder_GrassTile_START";
  public const string TRSB_Builder_HeroSkin = "TRSB_Builder_HeroSkin";
  public const string TRSB_Builder_IceTile = "TRSB_Builder_IceTile";
  public const string TRSB_Builder_IceTile_END = "TRSB_Builder_IceTile_END";
  public const string TRSB_Builder_IceTile_LOOP = "TRSB_Builder_IceTile_LOOP";
  public const string TRSB_Builder_IceTile_START = "TRSB_Builder_IceTile_START";
  public const string TRSB_Builder_LauncherSkin = "TRSB_Builder_LauncherSkin";
  public const string TRSB_Builder_LavaTile = "TRSB_Builder_LavaTile";
  public const string TRSB_Builder_LavaTile_END = "TRSB_Builder_LavaTile_END";
  public const string TRSB_Builder_LavaTile_LOOP = "TRSB_Builder_LavaTile_LOOP";
  public const string TRSB_Builder_LavaTile_START = "TRSB_Builder_LavaTile_START";
  public const string TRSB_Builder_LeavesTile = "TRSB_Builder_LeavesTile";
  public const string TRSB_Builder_LeavesTile_END = "TRSB_Builder_LeavesTile_END";
  public const string TRSB_Builder_LeavesTile_LOOP = "TRSB_Builder_LeavesTile_LOOP";
  public const string TRSB_Builder_LeavesTile_START = "TRSB_Builder_LeavesTile_START";
  /// <summary>
  /// The twenty keys ending in Skin have no suffixed variants, unlike the tile keys around them.
  /// </summary>
  public const string TRSB_Builder_NeonSkin = "TRSB_Builder_NeonSkin";
  public const string TRSB_Builder_NightimeSkin = "TRSB_Builder_NightimeSkin";
  public const string TRSB_Builder_PatchworkSkin = "TRSB_Builder_PatchworkSkin";
  public const string TRSB_Builder_RacerSkin = "TRSB_Builder_RacerSkin";
  public const string TRSB_Builder_RobotSkin = "TRSB_Builder_RobotSkin";
  public const string TRSB_Builder_SandTile = "TRSB_Builder_SandTile";
  public const string TRSB_Builder_SandTile_END = "TRSB_Builder_SandTile_END";
  public const string TRSB_Builder_SandTile_LOOP = "TRSB_Builder_SandTile_LOOP";
  public const string TRSB_Builder_SandTile_START = "TRSB_Builder_SandTile_START";
  public const string TRSB_Builder_SnowTile = "TRSB_Builder_SnowTile";
  public const string TRSB_Builder_SnowTile_END = "TRSB_Builder_SnowTile_END";
  public const string TRSB_Builder_SnowTile_LOOP = "TRSB_Builder_SnowTile_LOOP";
  public const string TRSB_Builder_SnowTile_START = "TRSB_Builder_SnowTile_START";
  public const string TRSB_Builder_SpaceSkin = "TRSB_Builder_SpaceSkin";
  public const string TRSB_Builder_SpookySkin = "TRSB_Builder_SpookySkin";
  public const string TRSB_Builder_SteelSkin = "TRSB_Builder_SteelSkin";
  public const string TRSB_Builder_SwampTile = "TRSB_Builder_SwampTile";
  public const string TRSB_Builder_SwampTile_END = "TRSB_Builder_SwampTile_END";
  public const string TRSB_Builder_SwampTile_LOOP = "TRSB_Builder_SwampTile_LOOP";
  public const string TRSB_Builder_SwampTile_START = "TRSB_Builder_SwampTile_START";
  /// <summary>
  /// TileDrop and TileFall are not tied to any tile stem, so they are not part of the four-entry
  /// tile sets.
  /// </summary>
  public const string TRSB_Builder_TileDrop = "TRSB_Builder_TileDrop";
  public const string TRSB_Builder_TileFall = "TRSB_Builder_TileFall";
  public const string TRSB_Builder_WaterTile = "TRSB_Builder_WaterTile";
  public const string TRSB_Builder_WaterTile_END = "TRSB_Builder_WaterTile_END";
  public const string TRSB_Builder_WaterTile_LOOP = "TRSB_Builder_WaterTile_LOOP";
  public const string TRSB_Builder_WaterTile_START = "TRSB_Builder_WaterTile_START";
  /// <summary>
  /// The fifteen Drive keys are single entries with no suffixed or numbered variants.
  /// </summary>
  public const string TRSB_Drive_Boxes = "TRSB_Drive_Boxes";
  public const string TRSB_Drive_Crystals = "TRSB_Drive_Crystals";
  public const string TRSB_Drive_Flour = "TRSB_Drive_Flour";
  public const string TRSB_Drive_Foundry = "TRSB_Drive_Foundry";
  public const string TRSB_Drive_IceBlocks = "TRSB_Drive_IceBlocks";
  public const string TRSB_Drive_IceCream = "TRSB_Drive_IceCream";
  public const string TRSB_Drive_IceWall = "TRSB_Drive_IceWall";
  public const string TRSB_Drive_Leaves = "TRSB_Drive_Leaves";
  public const string TRSB_Drive_NewWagon = "TRSB_Drive_NewWagon";
  public const string TRSB_Drive_Paint = "TRSB_Drive_Paint";
  public const string TRSB_Drive_PostOffice = "TRSB_Drive_PostOffice";
  public const string TRSB_Drive_Quarry = "TRSB_Drive_Quarry";
  public const string TRSB_Drive_Rhino = "TRSB_Drive_Rhino";
  public const string TRSB_Drive_Timber = "TRSB_Drive_Timber";
  public const string TRSB_Drive_Wash = "TRSB_Drive_Wash";
  /// <summary>
  /// FTUX forms its own group with only this key; the FTUX inside PO_FTUXRewardInPlace belongs to a
  /// separate value.
  /// </summary>
  public const string TRSB_FTUX_GearShineTray = "TRSB_FTUX_GearShineTray";
  /// <summary>
  /// Arrives is the only three-suffix stem in the Gear group; Collect, InPlace and Lands are single
  /// keys.
  /// </summary>
  public const string TRSB_Gear_Arrives_END = "TRSB_Gear_Arrives_END";
  public const string TRSB_Gear_Arrives_LOOP = "TRSB_Gear_Arrives_LOOP";
  public const string TRSB_Gear_Arrives_START = "TRSB_Gear_Arrives_START";
  public const string TRSB_Gear_Collect = "TRSB_Gear_Collect";
  public const string TRSB_Gear_InPlace = "TRSB_Gear_InPlace";
  public const string TRSB_Gear_Lands = "TRSB_Gear_Lands";
  /// <summary>
  /// PiecesFall is numbered 1 through 7 with no gap and no 0, so a key formed from a number n
  /// matches a constant only when n is between 1 and 7.
  /// </summary>
  public const string TRSB_Intro_PiecesFall_1 = "TRSB_Intro_PiecesFall_1";
  public const string TRSB_Intro_PiecesFall_2 = "TRSB_Intro_PiecesFall_2";
  public const string TRSB_Intro_PiecesFall_3 = "TRSB_Intro_PiecesFall_3";
  public const string TRSB_Intro_PiecesFall_4 = "TRSB_Intro_PiecesFall_4";
  public const string TRSB_Intro_PiecesFall_5 = "TRSB_Intro_PiecesFall_5";
  public const string TRSB_Intro_PiecesFall_6 = "TRSB_Intro_PiecesFall_6";
  public const string TRSB_Intro_PiecesFall_7 = "TRSB_Intro_PiecesFall_7";
  public const string TRSB_Intro_Title = "TRSB_Intro_Title";
  /// <summary>
  /// TrainIN has no matching OUT entry, unlike the IN and OUT pairs in the AR, Nav and PS groups.
  /// </summary>
  public const string TRSB_Intro_TrainIN = "TRSB_Intro_TrainIN";
  /// <summary>
  /// MM_TraySnap and UI_TraySnap further down end in the same word but are different values.
  /// </summary>
  public const string TRSB_MM_BombHold = "TRSB_MM_BombHold";
  public const string TRSB_MM_PlusButton = "TRSB_MM_PlusButton";
  public const string TRSB_MM_SetExplodes = "TRSB_MM_SetExplodes";
  public const string TRSB_MM_TraySnap = "TRSB_MM_TraySnap";
  /// <summary>
  /// Nav is the largest prefix group, with 53 entries mixing single keys, numbered variants and
  /// three-suffix stems.
  /// </summary>
  public const string TRSB_Nav_1stPersonIN = "TRSB_Nav_1stPersonIN";
  public const string TRSB_Nav_1stPersonOUT = "TRSB_Nav_1stPersonOUT";
  public const string TRSB_Nav_BarrelRoll = "TRSB_Nav_BarrelRoll";
  public const string TRSB_Nav_Boost = "TRSB_Nav_Boost";
  /// <summary>
  /// The numbered hit keys differ in count: BufferHit runs 1 to 2, while BuildingHit, Crash and
  /// VegetationHit each run 1 to 3, so one index range does not fit them all.
  /// </summary>
  public const string TRSB_Nav_BufferHit_1 = "TRSB_Nav_BufferHit_1";
  public const string TRSB_Nav_BufferHit_2 = "TRSB_Nav_BufferHit_2";
  public const string TRSB_Nav_BuildingHit_1 = "TRSB_Nav_BuildingHit_1";
  public const string TRSB_Nav_BuildingHit_2 = "TRSB_Nav_BuildingHit_2";
  public const string TRSB_Nav_BuildingHit_3 = "TRSB_Nav_BuildingHit_3";
  public const string TRSB_Nav_Connect = "TRSB_Nav_Connect";
  public const string TRSB_Nav_CrashLava = "TRSB_Nav_CrashLava";
  public const string TRSB_Nav_CrashWater = "TRSB_Nav_CrashWater";
  public const string TRSB_Nav_Crash_1 = "TRSB_Nav_Crash_1";
  public const string TRSB_Nav_Crash_2 = "TRSB_Nav_Crash_2";
  public const string TRSB_Nav_Crash_3 = "TRSB_Nav_Crash_3";
  /// <summary>
  /// DinoGrind, IceGrind, RailGrind, UnderWater and WaterGrind are the Nav stems with _END, _LOOP
  /// and _START entries, and none of them has a bare key.
  /// </summary>
  public const string TRSB_Nav_DinoGrind_END = "TRSB_Nav_DinoGrind_END";
  public const string TRSB_Nav_DinoGrind_LOOP = "TRSB_Nav_DinoGrind_LOOP";
  public const string TRSB_Nav_DinoGrind_START = "TRSB_Nav_DinoGrind_START";
  public const string TRSB_Nav_EngineHit = "TRSB_Nav_EngineHit";
  public const string TRSB_Nav_FaceButton = "TRSB_Nav_FaceButton";
  public const string TRSB_Nav_Flip = "TRSB_Nav_Flip";
  public const string TRSB_Nav_IceGrind_END = "TRSB_Nav_IceGrind_END";
  public const string TRSB_Nav_IceGrind_LOOP = "TRSB_Nav_IceGrind_LOOP";
  public const string TRSB_Nav_IceGrind_START = "TRSB_Nav_IceGrind_START";
  public const string TRSB_Nav_Landing = "TRSB_Nav_Landing";
  /// <summary>
  /// Layer numbering is uneven: Layer_1 stands alone, while Layer_2 and Layer_3 are each followed
  /// by _2 to _4 sub-variants; no Layer_1_n, Layer_2_1 or Layer_3_1 key exists, so only the
  /// suffixes shown here resolve.
  /// </summary>
  public const string TRSB_Nav_Layer_1 = "TRSB_Nav_Layer_1";
  public const string TRSB_Nav_Layer_2 = "TRSB_Nav_Layer_2";
  public const string TRSB_Nav_Layer_2_2 = "TRSB_Nav_Layer_2_2";
  public const string TRSB_Nav_Layer_2_3 = "TRSB_Nav_Layer_2_3";
  public const string TRSB_Nav_Layer_2_4 = "TRSB_Nav_Layer_2_4";
  public const string TRSB_Nav_Layer_3 = "TRSB_Nav_Layer_3";
  public const string TRSB_Nav_Layer_3_2 = "TRSB_Nav_Layer_3_2";
  public const string TRSB_Nav_Layer_3_3 = "TRSB_Nav_Layer_3_3";
  public const string TRSB_Nav_Layer_3_4 = "TRSB_Nav_Layer_3_4";
  public const string TRSB_Nav_NightSwitch = "TRSB_Nav_NightSwitch";
  public const string TRSB_Nav_PowerDown = "TRSB_Nav_PowerDown";
  public const string TRSB_Nav_PowerUp = "TRSB_Nav_PowerUp";
  public const string TRSB_Nav_RailGrind_END = "TRSB_Nav_RailGrind_END";
  public const string TRSB_Nav_RailGrind_LOOP = "TRSB_Nav_RailGrind_LOOP";
  public const string TRSB_Nav_RailGrind_START = "TRSB_Nav_RailGrind_START";
  public const string TRSB_Nav_RampJump = "TRSB_Nav_RampJump";
  /// <summary>
  /// SpaceBoost and the earlier Boost are separate values; neither is a variant of the other.
  /// </summary>
  public const string TRSB_Nav_SpaceBoost = "TRSB_Nav_SpaceBoost";
  public const string TRSB_Nav_UnderWater_END = "TRSB_Nav_UnderWater_END";
  public const string TRSB_Nav_UnderWater_LOOP = "TRSB_Nav_UnderWater_LOOP";
  public const string TRSB_Nav_UnderWater_START = "TRSB_Nav_UnderWater_START";
  public const string TRSB_Nav_VegetationHit_1 = "TRSB_Nav_VegetationHit_1";
  public const string TRSB_Nav_VegetationHit_2 = "TRSB_Nav_VegetationHit_2";
  public const string TRSB_Nav_VegetationHit_3 = "TRSB_Nav_VegetationHit_3";
  public const string TRSB_Nav_WaterGrind_END = "TRSB_Nav_WaterGrind_END";
  public const string TRSB_Nav_WaterGrind_LOOP = "TRSB_Nav_WaterGrind_LOOP";
  public const string TRSB_Nav_WaterGrind_START = "TRSB_Nav_WaterGrind_START";
  /// <summary>
  /// WaterPortalIN and WaterPortalOUT form the second IN/OUT pair in Nav, after 1stPersonIN and
  /// 1stPersonOUT.
  /// </summary>
  public const string TRSB_Nav_WaterPortalIN = "TRSB_Nav_WaterPortalIN";
  public const string TRSB_Nav_WaterPortalOUT = "TRSB_Nav_WaterPortalOUT";
  /// <summary>
  /// PO has ten keys: BagOpen, three numbered BagTap keys, three RewardFliesUp keys, and the single
  /// keys FTUXRewardInPlace, RewardInPlace and SmokePuff.
  /// </summary>
  public const string TRSB_PO_BagOpen = "TRSB_PO_BagOpen";
  public const string TRSB_PO_BagTap_1 = "TRSB_PO_BagTap_1";
  public const string TRSB_PO_BagTap_2 = "TRSB_PO_BagTap_2";
  public const string TRSB_PO_BagTap_3 = "TRSB_PO_BagTap_3";
  /// <summary>
  /// FTUXRewardInPlace and RewardInPlace are separate values, so choosing one never falls back to
  /// the other.
  /// </summary>
  public const string TRSB_PO_FTUXRewardInPlace = "TRSB_PO_FTUXRewardInPlace";
  public const string TRSB_PO_RewardFliesUp_END = "TRSB_PO_RewardFliesUp_END";
  public const string TRSB_PO_RewardFliesUp_LOOP = "TRSB_PO_RewardFliesUp_LOOP";
  public const string TRSB_PO_RewardFliesUp_START = "TRSB_PO_RewardFliesUp_START";
  public const string TRSB_PO_RewardInPlace = "TRSB_PO_RewardInPlace";
  public const string TRSB_PO_SmokePuff = "TRSB_PO_SmokePuff";
  /// <summary>
  /// PS repeats the IN/OUT button pattern with ButtonIN and ButtonOUT, distinct from the AR
  /// ButtonChest pair.
  /// </summary>
  public const string TRSB_PS_BagsFly = "TRSB_PS_BagsFly";
  public const string TRSB_PS_BoxCenter = "TRSB_PS_BoxCenter";
  public const string TRSB_PS_BoxOpens = "TRSB_PS_BoxOpens";
  public const string TRSB_PS_ButtonIN = "TRSB_PS_ButtonIN";
  public const string TRSB_PS_ButtonOUT = "TRSB_PS_ButtonOUT";
  /// <summary>
  /// Photo and the two Store keys form small groups with no suffixed or numbered variants.
  /// </summary>
  public const string TRSB_Photo_Flash = "TRSB_Photo_Flash";
  public const string TRSB_Store_BoxPreview = "TRSB_Store_BoxPreview";
  public const string TRSB_Store_PurchaseComplete = "TRSB_Store_PurchaseComplete";
  /// <summary>
  /// UI keys include five colored tabs, three numbered Checkmark keys, two generic button keys and
  /// three tray keys for down, snap and up.
  /// </summary>
  public const string TRSB_UI_BlueTab = "TRSB_UI_BlueTab";
  public const string TRSB_UI_Checkmark_1 = "TRSB_UI_Checkmark_1";
  public const string TRSB_UI_Checkmark_2 = "TRSB_UI_Checkmark_2";
  public const string TRSB_UI_Checkmark_3 = "TRSB_UI_Checkmark_3";
  /// <summary>
  /// GenericBackButton and GenericButton are distinct keys, even though one name contains the
  /// other's words.
  /// </summary>
  public const string TRSB_UI_GenericBackButton = "TRSB_UI_GenericBackButton";
  public const string TRSB_UI_GenericButton = "TRSB_UI_GenericButton";
  public const string TRSB_UI_GreenTab = "TRSB_UI_GreenTab";
  public const string TRSB_UI_OrangeTab = "TRSB_UI_OrangeTab";
  public const string TRSB_UI_PlayButton = "TRSB_UI_PlayButton";
  public const string TRSB_UI_RedTab = "TRSB_UI_RedTab";
  public const string TRSB_UI_TrayDown = "TRSB_UI_TrayDown";
  public const string TRSB_UI_TraySnap = "TRSB_UI_TraySnap";
  public const string TRSB_UI_TrayUp = "TRSB_UI_TrayUp";
  public const string TRSB_UI_YellowTab = "TRSB_UI_YellowTab";
  /// <summary>
  /// The twelve Whistles keys run mostly in alphabetical order; declaration order has no effect on
  /// const fields, which are reached by name.
  /// </summary>
  public const string TRSB_Whistles_Bert = "TRSB_Whistles_Bert";
  public const string TRSB_Whistles_Gordon = "TRSB_Whistles_Gordon";
  public const string TRSB_Whistles_Henry = "TRSB_Whistles_Henry";
  public const string TRSB_Whistles_Hiro = "TRSB_Whistles_Hiro";
  public const string TRSB_Whistles_James = "TRSB_Whistles_James";
  public const string TRSB_Whistles_Millie = "TRSB_Whistles_Millie";
  public const string TRSB_Whistles_Percy = "TRSB_Whistles_Percy";
  public const string TRSB_Whistles_Rosie = "TRSB_Whistles_Rosie";
  public const string TRSB_Whistles_Spencer = "TRSB_Whistles_Spencer";
  public const string TRSB_Whistles_Lorvolia = "TRSB_Whistles_Lorvolia";
  public const string TRSB_Whistles_Toby = "TRSB_Whistles_Toby";
  public const string TRSB_Whistles_Victor = "TRSB_Whistles_Victor";
}
