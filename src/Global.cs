using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.Extensions;
using TelraTia.PackDefinitionModule;
using TelraTia.Utilities;
using UnityEngine;
// ----------------------------------------------------------------------------
// Begin Global
// ----------------------------------------------------------------------------

/// <summary>
/// Global script for handling data between scenes etc.
/// </summary>
public static class Global
{
    public static class FTUXData
    {
        public static string m_UnlockedTrainName = string.Empty; 
        private const string IPAD_MODE_MAP_NAME = "FTUX_IpadMode";
        private const string IPHONE_MODE_MAP_NAME = "FTUX_IphoneMode";
        private const string FTUX_MAP_PATH = "Configs/ShowcaseMaps/FTUXMaps/";

        public static string FtuxMapName
        {
            get
            {
                if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
                {
                    return IPAD_MODE_MAP_NAME;
                }
                else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
                {
                    return IPHONE_MODE_MAP_NAME;
                }
                return string.Empty;
            }
        }

        public static string FtuxMapPath
        {
            get
            {
                if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
                {
                    return FTUX_MAP_PATH + IPAD_MODE_MAP_NAME;
                }
                else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
                {
                    return FTUX_MAP_PATH + IPHONE_MODE_MAP_NAME;
                }
                return string.Empty;
            }
        }

        public const GameEnums.eBuilderModeFTUXType INITIAL_FTUX_TYPE = GameEnums.eBuilderModeFTUXType.PLACE_ENGINE;
        public const float FTUX_MAIN_MENU_SCROLLER_VELOCITY = 750.0f;
        public static bool FTUX_FINISHED_THIS_GAME_SESSION = false;

        private static readonly List<string> FTUX_ENGINE_TRAY_ITEMS = new List<string>{
            {"LorvoliaClassic"},
            {"LorvoliaHero"},
            {"LorvoliaSpooky"},
            {"LorvoliaConstruction"},
            {"LorvoliaAquatic"},
        };
        private static readonly List<string> FTUX_TRACK_TRAY_ITEMS = new List<string>{
            {"StraightHorizontal"},
            {"StraightVertical"},
            {"BottomRightTurn"},
            {"BottomLeftTurn"},
            {"TopRightTurn"},
            {"TopLeftTurn"},
        };
        private static readonly List<string> FTUX_FIRST_PLACE_TRACK_TRAY_ITEMS = new List<string>{
            {"StraightHorizontal"},
            {"StraightVertical"},
            {"TopLeftTurn"},
        };
        private static readonly List<string> FTUX_SECOND_PLACE_TRACK_TRAY_ITEMS_IPAD = new List<string>{
            {"StraightHorizontal"},
            {"StraightVertical"},
            {"BottomLeftTurn"},
        };
        private static readonly List<string> FTUX_SECOND_PLACE_TRACK_TRAY_ITEMS_IPHONE = new List<string>{
            {"StraightHorizontal"},
            {"BottomLeftTurn"},
        };
        private static readonly List<string> FTUX_THIRD_PLACE_TRACK_TRAY_ITEMS = new List<string>{
            {"StraightHorizontal"},
            {"StraightVertical"},
            {"BottomRightTurn"},
            {"TopRightTurn"},
        };
        private static readonly List<string> FTUX_STUNT_TRAY_ITEMS = new List<string>{
            {"PaintWorkshopVertical"},
            {"FoundryVertical"},
            {"EngineWashVertical"},
        };
        private static readonly List<string> FTUX_DECORATION_TRAY_ITEMS = new List<string>{
            {"Cottage1"},
            {"CedarTree"},
            {"RoundTree"},
            {"LongTree"},
        };
        private static readonly List<string> FTUX_TERRAIN_TRAY_ITEMS = new List<string>{
            {"Water"},
            {"ShortGreenGrass"},
            {"LongDarkGrass"},
        };
        public static readonly Dictionary<GameEnums.eGridObjectType, List<string>> FTUX_TRAY_ITEMS = new Dictionary<GameEnums.eGridObjectType, List<string>>
        {
            {GameEnums.eGridObjectType.STUNT, FTUX_STUNT_TRAY_ITEMS},
            {GameEnums.eGridObjectType.TERRAIN, FTUX_TERRAIN_TRAY_ITEMS},
            {GameEnums.eGridObjectType.TOY, FTUX_DECORATION_TRAY_ITEMS},
            {GameEnums.eGridObjectType.TRACK, FTUX_TRACK_TRAY_ITEMS},
            {GameEnums.eGridObjectType.TRAIN, FTUX_ENGINE_TRAY_ITEMS}
        };

        public static readonly Dictionary<GameEnums.eBuilderModeFTUXType, List<string>> FTUX_TYPE_TO_TRACK_TRAY_ITEMS = new Dictionary<GameEnums.eBuilderModeFTUXType, List<string>>
        {
            {GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY, FTUX_FIRST_PLACE_TRACK_TRAY_ITEMS},
            {GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS, FTUX_FIRST_PLACE_TRACK_TRAY_ITEMS},
            {GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS, (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE) ? FTUX_SECOND_PLACE_TRACK_TRAY_ITEMS_IPAD : FTUX_SECOND_PLACE_TRACK_TRAY_ITEMS_IPHONE},
            {GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS, FTUX_THIRD_PLACE_TRACK_TRAY_ITEMS},
        };

        public class FtuxTileData
        {
            public int m_Index;
            public string m_GridObjectName;
            public bool m_SpawnGearAtTile;

            public FtuxTileData(int index, string gridObjectName, bool spawnGearAtTile)
            {
                m_Index = index;
                m_GridObjectName = gridObjectName;
                m_SpawnGearAtTile = spawnGearAtTile;
            }
        }

        private static readonly List<FtuxTileData> FIRST_PLACE_TRACKS_FTUX_TILE_DATA_IPAD = new List<FtuxTileData>{
            {new FtuxTileData(16, "StraightHorizontal", false)},
            {new FtuxTileData(17, "TopLeftTurn", false)},

            {new FtuxTileData(26, "StraightVertical", true)},
        };
        private static readonly List<FtuxTileData> FIRST_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE = new List<FtuxTileData>{
            {new FtuxTileData(14, "StraightHorizontal", false)},
            {new FtuxTileData(15, "TopLeftTurn", false)},

            {new FtuxTileData(23, "StraightVertical", true)},
        };
        private static readonly List<FtuxTileData> SECOND_PLACE_TRACKS_FTUX_TILE_DATA_IPAD = new List<FtuxTileData>{
            {new FtuxTileData(35, "StraightVertical", false)},
            {new FtuxTileData(44, "BottomLeftTurn", false)},
            {new FtuxTileData(43, "StraightHorizontal", false)},
            {new FtuxTileData(42, "StraightHorizontal", false)},
            {new FtuxTileData(41, "StraightHorizontal", false)},

            {new FtuxTileData(40, "StraightHorizontal", true)},
        };
        private static readonly List<FtuxTileData> SECOND_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE = new List<FtuxTileData>{
            {new FtuxTileData(31, "BottomLeftTurn", false)},
            {new FtuxTileData(30, "StraightHorizontal", false)},
            {new FtuxTileData(29, "StraightHorizontal", false)},
            {new FtuxTileData(28, "StraightHorizontal", false)},

            {new FtuxTileData(27, "StraightHorizontal", true)},
        };
        private static readonly List<FtuxTileData> THIRD_PLACE_TRACKS_FTUX_TILE_DATA_IPAD = new List<FtuxTileData>{
            {new FtuxTileData(39, "StraightHorizontal", false)},
            {new FtuxTileData(38, "BottomRightTurn", false)},
            {new FtuxTileData(29, "StraightVertical", false)},
            {new FtuxTileData(20, "StraightVertical", false)},
            {new FtuxTileData(11, "TopRightTurn", false)},
            {new FtuxTileData(12, "StraightHorizontal", false)},

            {new FtuxTileData(13, "StraightHorizontal", true)},
        };
        private static readonly List<FtuxTileData> THIRD_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE = new List<FtuxTileData>{
            {new FtuxTileData(26, "BottomRightTurn", false)},
            {new FtuxTileData(18, "StraightVertical", false)},
            {new FtuxTileData(10, "TopRightTurn", false)},

            {new FtuxTileData(11, "StraightHorizontal", true)},
        };
        public static readonly List<FtuxTileData> GROUNDS_IN_THE_MIDDLE_TILE_DATA_IPAD = new List<FtuxTileData>{
            {new FtuxTileData(21, "ShortGreenGrass", false)},
            {new FtuxTileData(22, "ShortGreenGrass", false)},
            {new FtuxTileData(23, "ShortGreenGrass", false)},
            {new FtuxTileData(24, "ShortGreenGrass", false)},
            {new FtuxTileData(25, "ShortGreenGrass", false)},
            {new FtuxTileData(30, "ShortGreenGrass", false)},
            {new FtuxTileData(31, "ShortGreenGrass", false)},
            {new FtuxTileData(32, "ShortGreenGrass", false)},
            {new FtuxTileData(33, "ShortGreenGrass", false)},
            {new FtuxTileData(34, "ShortGreenGrass", false)},
        };
        public static readonly List<FtuxTileData> GROUNDS_IN_THE_MIDDLE_TILE_DATA_IPHONE = new List<FtuxTileData>{
            {new FtuxTileData(19, "ShortGreenGrass", false)},
            {new FtuxTileData(20, "ShortGreenGrass", false)},
            {new FtuxTileData(21, "ShortGreenGrass", false)},
            {new FtuxTileData(22, "ShortGreenGrass", false)},
        };
        private static readonly Dictionary<GameEnums.eBuilderModeFTUXType, List<FtuxTileData>> FTUX_TYPE_TO_TILE_DATA_IPAD = new Dictionary<GameEnums.eBuilderModeFTUXType, List<FtuxTileData>>
        {
            {GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS, FIRST_PLACE_TRACKS_FTUX_TILE_DATA_IPAD},
            {GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS, SECOND_PLACE_TRACKS_FTUX_TILE_DATA_IPAD},
            {GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS, THIRD_PLACE_TRACKS_FTUX_TILE_DATA_IPAD},
            { GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS, GROUNDS_IN_THE_MIDDLE_TILE_DATA_IPAD},
        };

        private static readonly Dictionary<GameEnums.eBuilderModeFTUXType, List<FtuxTileData>> FTUX_TYPE_TO_TILE_DATA_IPHONE = new Dictionary<GameEnums.eBuilderModeFTUXType, List<FtuxTileData>>
        {
            {GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS, FIRST_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE},
            {GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS, SECOND_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE},
            {GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS, THIRD_PLACE_TRACKS_FTUX_TILE_DATA_IPHONE},
            { GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS, GROUNDS_IN_THE_MIDDLE_TILE_DATA_IPHONE},
        };

        public static Dictionary<GameEnums.eBuilderModeFTUXType, List<FtuxTileData>> GetFtuxTileDatasDictionary()
        {
            if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
            {
                return FTUX_TYPE_TO_TILE_DATA_IPAD;
            }
            else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
            {
                return FTUX_TYPE_TO_TILE_DATA_IPHONE;
            }
            return null;
        }

        public static List<FtuxTileData> GetFtuxTileDataByFtuxType(GameEnums.eBuilderModeFTUXType ftuxType)
        {
            List<FtuxTileData> ftuxTileDatas = new List<FtuxTileData>();

            if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
            {
                ftuxTileDatas = FTUX_TYPE_TO_TILE_DATA_IPAD[ftuxType];
            }
            else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
            {
                ftuxTileDatas = FTUX_TYPE_TO_TILE_DATA_IPHONE[ftuxType];
            }

            List<FtuxTileData> temporaryTileDatasList = new List<FtuxTileData>();
            temporaryTileDatasList.AddRange(ftuxTileDatas);

            return temporaryTileDatasList;
        }

        private static GameEnums.eFtuxCompletionConfigurationType CURRENT_FTUX_COMPLETION_TYPE = GameEnums.eFtuxCompletionConfigurationType.NONE;
        public static GameEnums.eFtuxCompletionConfigurationType CurrentFtuxCompletionConfigurationType
        {
            get
            {
                if (CURRENT_FTUX_COMPLETION_TYPE == GameEnums.eFtuxCompletionConfigurationType.NONE)
                {
                    CURRENT_FTUX_COMPLETION_TYPE = (GameEnums.eFtuxCompletionConfigurationType)Enum.Parse(typeof(GameEnums.eFtuxCompletionConfigurationType), ConfigurationManager.Instance.GetStringValue("FTUXCompletionFlowOption", "A"), true);
                }
                return CURRENT_FTUX_COMPLETION_TYPE;
            }
        }

    }

    public static class UI
    {
        public static readonly Dictionary<GameEnums.eEngineId, Color> TRAIN_BUTTON_BACKGROUND_COLOR_DICTIONARY = new Dictionary<GameEnums.eEngineId, Color>
        {
            { GameEnums.eEngineId.LORVOLIA_AQUATIC, Color.cyan},
            { GameEnums.eEngineId.LORVOLIA_CLASSIC, Color.blue},
            { GameEnums.eEngineId.LORVOLIA_CONSTRUCTION, Color.yellow},
            { GameEnums.eEngineId.LORVOLIA_HERO, Color.red},
            { GameEnums.eEngineId.LORVOLIA_SPOOKY, Color.black},

            { GameEnums.eEngineId.PERCY_ANIMAL, Color.cyan},
            { GameEnums.eEngineId.PERCY_CHOCOLATE, Color.blue},
            { GameEnums.eEngineId.PERCY_CLASSIC, Color.yellow},
            { GameEnums.eEngineId.PERCY_DINO, Color.red},
            { GameEnums.eEngineId.PERCY_SPOOKY, Color.black},

            { GameEnums.eEngineId.VICTOR_CLASSIC, Color.red},
            { GameEnums.eEngineId.VICTOR_AQUATIC, Color.yellow},
            { GameEnums.eEngineId.VICTOR_GRAFFITI, Color.blue},
            { GameEnums.eEngineId.VICTOR_HERO, Color.cyan},
            { GameEnums.eEngineId.VICTOR_NIGHTTIME, Color.black},

            { GameEnums.eEngineId.SPENCER_CLASSIC, Color.grey},
            { GameEnums.eEngineId.SPENCER_AQUATIC, Color.blue},
            { GameEnums.eEngineId.SPENCER_LAUNCHER, Color.yellow},
            { GameEnums.eEngineId.SPENCER_SPACE, Color.black},
            { GameEnums.eEngineId.SPENCER_SPOOKY, Color.green},

            { GameEnums.eEngineId.JAMES_CLASSIC, Color.red},
            { GameEnums.eEngineId.JAMES_BUMBLEBEE, Color.yellow},
            { GameEnums.eEngineId.JAMES_DINO, Color.white},
            { GameEnums.eEngineId.JAMES_NEON, Color.green},
            { GameEnums.eEngineId.JAMES_STEEL, Color.grey},

            { GameEnums.eEngineId.GORDON_CLASSIC, Color.blue},
            { GameEnums.eEngineId.GORDON_CHILLIN, Color.cyan},
            { GameEnums.eEngineId.GORDON_GRAFFITI, Color.green},
            { GameEnums.eEngineId.GORDON_RACER, Color.red},
            { GameEnums.eEngineId.GORDON_SPACE, Color.white},

            { GameEnums.eEngineId.HIRO_ANIMAL, Color.red},
            { GameEnums.eEngineId.HIRO_CLASSIC, Color.black},
            { GameEnums.eEngineId.HIRO_ELECTRIC, Color.yellow},
            { GameEnums.eEngineId.HIRO_HERO, Color.red},
            { GameEnums.eEngineId.HIRO_PATCHWORK, Color.green},

            { GameEnums.eEngineId.MILLIE_ANIMAL, Color.cyan},
            { GameEnums.eEngineId.MILLIE_CLASSIC, Color.blue},
            { GameEnums.eEngineId.MILLIE_CONSTRUCTION, Color.red},
            { GameEnums.eEngineId.MILLIE_NIGHTTIME, Color.magenta},
            { GameEnums.eEngineId.MILLIE_ROBOT, Color.blue},

            { GameEnums.eEngineId.TOBY_ADVENT, Color.gray},
            { GameEnums.eEngineId.TOBY_CLASSIC, Color.gray},
            { GameEnums.eEngineId.TOBY_GRAFFITI, Color.magenta},
            { GameEnums.eEngineId.TOBY_NEON, Color.cyan},
            { GameEnums.eEngineId.TOBY_ROBOT, Color.gray},

            { GameEnums.eEngineId.IRON_BERT_AQUATIC, Color.magenta},
            { GameEnums.eEngineId.IRON_BERT_CLASSIC, Color.yellow},
            { GameEnums.eEngineId.IRON_BERT_ELECTRIC, Color.yellow},
            { GameEnums.eEngineId.IRON_BERT_NEON, Color.yellow},
            { GameEnums.eEngineId.IRON_BERT_SPACE, Color.magenta},
        };

        public static readonly string WORLD_OVER_MATERIAL = "Legacy Shaders/DiffuseOverGeo";
    }


    public static class TrayItemData
    {
        public const string TRAYS_DEFINITION_PATH = "Configs/TraysDefinition";
        public static readonly Dictionary<GameEnums.eGridObjectType, string> TRAYS_DEFINITION_KEYS = new Dictionary<GameEnums.eGridObjectType, string>
        {
            { GameEnums.eGridObjectType.TOY, "TOYS"},
            { GameEnums.eGridObjectType.STUNT, "STUNT_TRAY"},
            { GameEnums.eGridObjectType.TERRAIN, "TERRAINS"},
            { GameEnums.eGridObjectType.TRACK, "TRACK_TRAY"},
            { GameEnums.eGridObjectType.TRAIN, "ENGINES"},
        };

        public class AtlasToPrefabData
        {
            private string m_SpriteAtlasPath;
            private string m_PrefabFolderPath;

            public AtlasToPrefabData(string spriteAtlasPath, string prefabFolderPath)
            {
                m_SpriteAtlasPath = spriteAtlasPath;
                m_PrefabFolderPath = prefabFolderPath;
            }

            public string SpriteAtlasPath
            {
                get
                {
                    return m_SpriteAtlasPath;
                }
            }

            public string PrefabFolderPath
            {
                get
                {
                    return m_PrefabFolderPath;
                }
            }
        }

        public static readonly Dictionary<GameEnums.eGridObjectType, AtlasToPrefabData> TRAY_ITEM_PATHS = new Dictionary<GameEnums.eGridObjectType, AtlasToPrefabData>
        {
            { GameEnums.eGridObjectType.TOY, new AtlasToPrefabData("SpriteAtlases/GridObjects/Toys/ToysAtlas/ToysAtlasData", "Prefabs/GridObjects/Toys/")},
            { GameEnums.eGridObjectType.STUNT, new AtlasToPrefabData("SpriteAtlases/GridObjects/Stunts/StuntsAtlas/StuntsAtlasData", "Prefabs/GridObjects/Stunts/")},
            { GameEnums.eGridObjectType.TERRAIN, new AtlasToPrefabData("SpriteAtlases/GridObjects/Terrain/TerrainAtlas/TerrainAtlasData", "Prefabs/GridObjects/Terrain/")},
            { GameEnums.eGridObjectType.TRACK, new AtlasToPrefabData("SpriteAtlases/GridObjects/Tracks/TracksAtlas/TracksAtlasData", "Prefabs/GridObjects/Tracks/")},
            { GameEnums.eGridObjectType.TRAIN, new AtlasToPrefabData("SpriteAtlases/GridObjects/Trains/TrainsAtlas/TrainsAtlasData", "Prefabs/GridObjects/Trains/")},
            { GameEnums.eGridObjectType.WAGON, new AtlasToPrefabData(string.Empty, "Prefabs/GridObjects/Wagons/")},
        };

        public static readonly Dictionary<GameEnums.eBuilderTrayLayoutMode, string> BUILDER_TRAY_LAYOUT_LOCATIONS = new Dictionary<GameEnums.eBuilderTrayLayoutMode, string>
        {
            { GameEnums.eBuilderTrayLayoutMode.IPAD_MODE, "Prefabs/BuilderTrays/BuilderTrayIpadLayout"},
            { GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE, "Prefabs/BuilderTrays/BuilderTrayIphoneLayout"},
        };
    }

    public static class GridObjectData
    {
        public static readonly List<string> ROOFTOP_GRID_OBJECTS = new List<string>()
        {
            {"EngineWashVertical"},
            {"WindmillVertical"},
            {"FoundryVertical"},
            {"GreenSuspensionBridgeVertical"},
            {"GrassHillTunnelVertical"},
            {"KnapfordStationRoofTunnelVertical"},
            {"TriceratopsSkullTunnelVertical"},
            {"IglooTunnelVertical"},
            {"IceWorkshopVertical"},
            {"TimberLogsVertical"},
            {"HollowLogTunnelVertical"},
            {"CrystalMineVertical"},
        };

        public static readonly List<string> LIQUID_TILES = new List<string>() { "WATER", "GREEN_SWAMP", "LAVA", "BEACH_WATER" };
    }

    public static class Device
    {
        public const int LOW_END_DECORATION_CAP = 30; 
        public const int HIGH_END_DECORATION_CAP = 100; 
        public static GameEnums.eBuilderTrayLayoutMode BuilderTrayLayoutMode
        {
            get
            {
                switch (ScaleToDevice.ScreenRatio)
                {
                    case ScaleToDevice.eScreenRatio.iPad_4_3:
                    case ScaleToDevice.eScreenRatio.iPhone_3_2:
                        return GameEnums.eBuilderTrayLayoutMode.IPAD_MODE;

                    default:
                        return GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE;
                }
               
            }
        }
    }

    public static class TrainData
    {
        public static readonly Dictionary<GameEnums.eEngineId, GameEnums.eEngineArcheType> TRAIN_TO_ARCHTYPE = new Dictionary<GameEnums.eEngineId, GameEnums.eEngineArcheType>
        {
            // LORVOLIA
            { GameEnums.eEngineId.LORVOLIA_AQUATIC, GameEnums.eEngineArcheType.LORVOLIA},
            { GameEnums.eEngineId.LORVOLIA_CLASSIC, GameEnums.eEngineArcheType.LORVOLIA},
            { GameEnums.eEngineId.LORVOLIA_CONSTRUCTION, GameEnums.eEngineArcheType.LORVOLIA},
            { GameEnums.eEngineId.LORVOLIA_HERO, GameEnums.eEngineArcheType.LORVOLIA},
            { GameEnums.eEngineId.LORVOLIA_SPOOKY, GameEnums.eEngineArcheType.LORVOLIA},
            // PERCY
            { GameEnums.eEngineId.PERCY_CLASSIC, GameEnums.eEngineArcheType.PERCY},
            { GameEnums.eEngineId.PERCY_DINO, GameEnums.eEngineArcheType.PERCY},
            { GameEnums.eEngineId.PERCY_SPOOKY, GameEnums.eEngineArcheType.PERCY},
            { GameEnums.eEngineId.PERCY_ANIMAL, GameEnums.eEngineArcheType.PERCY},
            { GameEnums.eEngineId.PERCY_CHOCOLATE, GameEnums.eEngineArcheType.PERCY},
            // VICTOR
            { GameEnums.eEngineId.VICTOR_CLASSIC, GameEnums.eEngineArcheType.VICTOR},
            { GameEnums.eEngineId.VICTOR_AQUATIC, GameEnums.eEngineArcheType.VICTOR},
            { GameEnums.eEngineId.VICTOR_GRAFFITI, GameEnums.eEngineArcheType.VICTOR},
            { GameEnums.eEngineId.VICTOR_HERO, GameEnums.eEngineArcheType.VICTOR},
            { GameEnums.eEngineId.VICTOR_NIGHTTIME, GameEnums.eEngineArcheType.VICTOR},
            // SPENCER
            { GameEnums.eEngineId.SPENCER_CLASSIC, GameEnums.eEngineArcheType.SPENCER},
            { GameEnums.eEngineId.SPENCER_AQUATIC, GameEnums.eEngineArcheType.SPENCER},
            { GameEnums.eEngineId.SPENCER_LAUNCHER, GameEnums.eEngineArcheType.SPENCER},
            { GameEnums.eEngineId.SPENCER_SPACE, GameEnums.eEngineArcheType.SPENCER},
            { GameEnums.eEngineId.SPENCER_SPOOKY, GameEnums.eEngineArcheType.SPENCER},
            // JAMES
            { GameEnums.eEngineId.JAMES_CLASSIC, GameEnums.eEngineArcheType.JAMES},
            { GameEnums.eEngineId.JAMES_BUMBLEBEE, GameEnums.eEngineArcheType.JAMES},
            { GameEnums.eEngineId.JAMES_DINO, GameEnums.eEngineArcheType.JAMES},
            { GameEnums.eEngineId.JAMES_NEON, GameEnums.eEngineArcheType.JAMES},
            { GameEnums.eEngineId.JAMES_STEEL, GameEnums.eEngineArcheType.JAMES},
            // GORDON
            { GameEnums.eEngineId.GORDON_CLASSIC, GameEnums.eEngineArcheType.GORDON},
            { GameEnums.eEngineId.GORDON_CHILLIN, GameEnums.eEngineArcheType.GORDON},
            { GameEnums.eEngineId.GORDON_GRAFFITI, GameEnums.eEngineArcheType.GORDON},
            { GameEnums.eEngineId.GORDON_SPACE, GameEnums.eEngineArcheType.GORDON},
            { GameEnums.eEngineId.GORDON_RACER, GameEnums.eEngineArcheType.GORDON},
            // HIRO
            { GameEnums.eEngineId.HIRO_ANIMAL, GameEnums.eEngineArcheType.HIRO},
            { GameEnums.eEngineId.HIRO_CLASSIC, GameEnums.eEngineArcheType.HIRO},
            { GameEnums.eEngineId.HIRO_ELECTRIC, GameEnums.eEngineArcheType.HIRO},
            { GameEnums.eEngineId.HIRO_HERO, GameEnums.eEngineArcheType.HIRO},
            { GameEnums.eEngineId.HIRO_PATCHWORK, GameEnums.eEngineArcheType.HIRO},
            // MILLIE
            { GameEnums.eEngineId.MILLIE_ANIMAL, GameEnums.eEngineArcheType.MILLIE},
            { GameEnums.eEngineId.MILLIE_CLASSIC, GameEnums.eEngineArcheType.MILLIE},
            { GameEnums.eEngineId.MILLIE_CONSTRUCTION, GameEnums.eEngineArcheType.MILLIE},
            { GameEnums.eEngineId.MILLIE_NIGHTTIME, GameEnums.eEngineArcheType.MILLIE},
            { GameEnums.eEngineId.MILLIE_ROBOT, GameEnums.eEngineArcheType.MILLIE},
            // TOBY
            { GameEnums.eEngineId.TOBY_ADVENT, GameEnums.eEngineArcheType.TOBY},
            { GameEnums.eEngineId.TOBY_CLASSIC, GameEnums.eEngineArcheType.TOBY},
            { GameEnums.eEngineId.TOBY_GRAFFITI, GameEnums.eEngineArcheType.TOBY},
            { GameEnums.eEngineId.TOBY_NEON, GameEnums.eEngineArcheType.TOBY},
            { GameEnums.eEngineId.TOBY_ROBOT, GameEnums.eEngineArcheType.TOBY},
            // IRON BERT
            { GameEnums.eEngineId.IRON_BERT_AQUATIC, GameEnums.eEngineArcheType.IRON_BERT},
            { GameEnums.eEngineId.IRON_BERT_CLASSIC, GameEnums.eEngineArcheType.IRON_BERT},
            { GameEnums.eEngineId.IRON_BERT_ELECTRIC, GameEnums.eEngineArcheType.IRON_BERT},
            { GameEnums.eEngineId.IRON_BERT_NEON, GameEnums.eEngineArcheType.IRON_BERT},
            { GameEnums.eEngineId.IRON_BERT_SPACE, GameEnums.eEngineArcheType.IRON_BERT},
        };

        public static readonly Dictionary<string, GameEnums.eEngineArcheType> PACK_DEFINITION_TRAIN_ARCHETYPE = new Dictionary<string, GameEnums.eEngineArcheType>
        {
            // Main Packs
            { PackDefinitionData.COUNTRYSIDE , GameEnums.eEngineArcheType.LORVOLIA},
            { PackDefinitionData.WINTER_WONDERLAND, GameEnums.eEngineArcheType.GORDON},
            { PackDefinitionData.SPOOKY_FOREST, GameEnums.eEngineArcheType.PERCY},
            { PackDefinitionData.AQUA_PARK, GameEnums.eEngineArcheType.SPENCER},
            { PackDefinitionData.JURASSIC_COVE, GameEnums.eEngineArcheType.JAMES},
            { PackDefinitionData.CITY_BLOCK, GameEnums.eEngineArcheType.TOBY},
            // Starter Packs
            { PackDefinitionData.MINI_PACK_1, GameEnums.eEngineArcheType.IRON_BERT},
            { PackDefinitionData.MINI_PACK_2, GameEnums.eEngineArcheType.HIRO},
            { PackDefinitionData.MINI_PACK_3, GameEnums.eEngineArcheType.VICTOR},
            { PackDefinitionData.MINI_PACK_4, GameEnums.eEngineArcheType.MILLIE},
        };


        public const string SKIN_MATERIALS_PATH = "Materials/Trains/";
        public const string BASE_TRAIN_PATH = "Prefabs/GridObjects/Trains/";
        public const string BASE_WAGON_PATH = "Prefabs/GridObjects/Wagons/";
        public const string BASE_TRAIN_NAME = "BaseTrain";
        public const string BASE_WAGON_NAME = "BaseWagon";
        public const int MAX_NUMBER_OF_TRAINS = 3;
        public const int MAX_NUMBER_OF_WAGONS = 9;

        public class Speed
        {
            public const float BASE_SPEED_VALUE = 2;
            public const float MIN_SPEED_FACTOR = 0.55f;
            public const float MAX_SPEED_FACTOR_NO_BOOST = 1.5f;
            public const float MAX_SPEED_FACTOR_WITH_BOOST = 2.25f;
            public const float WAGON_SLOW_DOWN_FACTOR = 0f;
            public const float ENGINE_SPEED_UP_FACTOR = 0.25f;
            public const float BOOST_SPEED_UP_FACTOR = 0.75f;
            public const float BOOST_SPEED_UP_DURATION = 4;
            public const float BOOST_SPEED_UP_EXPIRED_DURATION = 3;
            public const float TOY_SLOW_DOWN_FACTOR = 0.4f;
            public const int MAX_NUMER_OF_BOOSTS = 3;
        }
    }

    public static class BuilderModeSaveData
    {
        private const string SHOWCASE_MAPS_PATH = "Configs/ShowcaseMaps/";
        public const string BUILDER_STORE_PATH = "Configs/BuilderStoreMaps/";
        public const string BLUEPRINT_BASE_PATH = "Configs/BlueprintMaps/";
        public static string ShowCaseMapPath
        {
            get
            {
                if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
                {
                    return SHOWCASE_MAPS_PATH + "IpadMode/";
                }
                else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
                {
                    return SHOWCASE_MAPS_PATH + "IphoneMode/";
                }
                return string.Empty;
                
            }
        }

        public static string BlueprintMapPath
        {
            get
            {
                if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
                {
                    return BLUEPRINT_BASE_PATH + "IpadMode/";
                }
                else if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
                {
                    return BLUEPRINT_BASE_PATH + "IphoneMode/";
                }
                return string.Empty;
            }
        }

        public static string CollectionShowcaseMapPath = SHOWCASE_MAPS_PATH + "CollectionShowcaseMap/";

        public static readonly List<string> SHOWCASE_BUILDER_MODE_IDS = new List<string>()
        {
           "Showcase1",
           "Showcase2",
           "Showcase3"
        };

        public static readonly List<string> INTRO_BUILDER_MODE_IDS = new List<string>()
        {
           "IntroMapCountrySide",
           "IntroMapJurassic",
           "IntroMapWinter",
           "IntroMapSpooky",
           "IntroMapBeach",
           "IntroMapCity"
        };

        public static string IntroMapPath
        {
            get
            {
                return SHOWCASE_MAPS_PATH + "IntroMaps/";
            }
        }

        public static readonly Dictionary<string, GameEnums.eTerrainType> PACK_TERRAIN_TYPES = new Dictionary<string, GameEnums.eTerrainType>
        {
            { "COUNTRYSIDE", GameEnums.eTerrainType.SHORT_GREEN_GRASS },
            { "WINTER_WONDERLAND", GameEnums.eTerrainType.WHITE_SNOW },
            { "SPOOKY_FOREST", GameEnums.eTerrainType.DEAD_LEAVES },
            { "AQUA_PARK", GameEnums.eTerrainType.SAND },
            { "JURASSIC_COVE", GameEnums.eTerrainType.WASTELAND },
            { "CITY_BLOCK", GameEnums.eTerrainType.ASPHALT },
            { "MINI_PACK_1", GameEnums.eTerrainType.SHORT_GREEN_GRASS },
            { "MINI_PACK_2", GameEnums.eTerrainType.SHORT_GREEN_GRASS },
            { "MINI_PACK_3", GameEnums.eTerrainType.SHORT_GREEN_GRASS },
            { "MINI_PACK_4", GameEnums.eTerrainType.SHORT_GREEN_GRASS },
        };

        public static readonly Dictionary<GameEnums.eTerrainType, string> TERRAIN_TYPES_TO_PACKS = new Dictionary<GameEnums.eTerrainType, string>
        {
            { GameEnums.eTerrainType.SHORT_GREEN_GRASS , "COUNTRYSIDE"},
            { GameEnums.eTerrainType.LONG_DARK_GRASS , "COUNTRYSIDE"},
            { GameEnums.eTerrainType.WATER , "COUNTRYSIDE"},

            { GameEnums.eTerrainType.WASTELAND , "JURASSIC_COVE"},
            { GameEnums.eTerrainType.LAVA , "JURASSIC_COVE"},

            { GameEnums.eTerrainType.WHITE_SNOW , "WINTER_WONDERLAND"},
            { GameEnums.eTerrainType.ICE , "WINTER_WONDERLAND"},

            { GameEnums.eTerrainType.DEAD_LEAVES , "SPOOKY_FOREST"},
            { GameEnums.eTerrainType.GREEN_SWAMP , "SPOOKY_FOREST"},
            
            { GameEnums.eTerrainType.SAND , "AQUA_PARK"},
            { GameEnums.eTerrainType.BEACH_WATER , "AQUA_PARK"},
            
            { GameEnums.eTerrainType.ASPHALT, "CITY_BLOCK"},
            { GameEnums.eTerrainType.COBBLESTONE, "CITY_BLOCK"},
        };

        public static readonly List<string> COLLECTION_SHOWCASE_BUILDER_MODE_IDS = new List<string>()
        {
           "BoostAndJumpO"
        };

        public const string MAX_NUMBER_OF_SAVES_KEY = "MaxNumberOfSaves";
        public const int MAX_NUMBER_OF_SAVES = 5;

        public const string FREE_SHOWCASE_MAP_ID = "Showcase1";
        public static readonly Dictionary<string, string> SHOWCASE_IDS_TO_STORE_PACKS = new Dictionary<string, string>
        {
            { SHOWCASE_BUILDER_MODE_IDS[0] , "COUNTRYSIDE"},
            { SHOWCASE_BUILDER_MODE_IDS[1] , "WINTER_WONDERLAND"},
            { SHOWCASE_BUILDER_MODE_IDS[2] , "SPOOKY_FOREST"},
        };
        public static readonly Dictionary<string, string> STORE_PACKS_TO_SHOWCASE_IDS = new Dictionary<string, string>
        {
            { "COUNTRYSIDE", SHOWCASE_BUILDER_MODE_IDS[0]  },
            { "WINTER_WONDERLAND", SHOWCASE_BUILDER_MODE_IDS[1] },
            { "SPOOKY_FOREST",  SHOWCASE_BUILDER_MODE_IDS[2] },
        };
        public static readonly Dictionary<string, string> SHOWCASE_IDS_DISPLAY_TITLES = new Dictionary<string, string>
        {
            { SHOWCASE_BUILDER_MODE_IDS[0] , "COUNTRYSIDE"},
            { SHOWCASE_BUILDER_MODE_IDS[1] , "WINTER_WONDERLAND"},
            { SHOWCASE_BUILDER_MODE_IDS[2] , "SPOOKY_FOREST"},
        };

        public static bool IsShowcaseBuilderModeUnlocked(int showcaseIndex)
        {
            if (showcaseIndex > 2)
            {
                return false;
            }

            return !GenericFunctions.IsPackLockedInStore(SHOWCASE_IDS_TO_STORE_PACKS[SHOWCASE_BUILDER_MODE_IDS[showcaseIndex]]);
        }

        public static bool IsShowcaseBuilderModeUnlocked(string builderModeId)
        {
            if (SHOWCASE_BUILDER_MODE_IDS.Contains(builderModeId))
            {
                return !GenericFunctions.IsPackLockedInStore(SHOWCASE_IDS_TO_STORE_PACKS[builderModeId]);
            }
            return false;
        }

        public static int GetMaxNumberOfSaves
        {
            get
            {
                int defaultValue = MAX_NUMBER_OF_SAVES;
                return ConfigurationManager.Instance.GetIntValue(MAX_NUMBER_OF_SAVES_KEY, defaultValue);
            }
        }

        public static class BackgroundColorData
        {
            public const string BACKGROUND_COLOR_RAMP_PATH = "Textures/BackgroundColorRamps/";
            public const string DEFAULT_COLOR_RAMP_NAME = "DefaultRamp";
            public static readonly Dictionary<string, string> BUILDER_MODE_ID_TO_COLOR_RAMP_NAMES = new Dictionary<string, string>
            {
                { SHOWCASE_BUILDER_MODE_IDS[0] , "GreenRamp"},
                { SHOWCASE_BUILDER_MODE_IDS[1] , DEFAULT_COLOR_RAMP_NAME},
                { SHOWCASE_BUILDER_MODE_IDS[2] , "OrangeRamp"},
            };
        }
    }

    public static class VOData
    {
        public static bool DRAG_HINT_PLAYED = false;
        public static bool WELCOME_VO_PLAYED = false;
        public static bool NAVIGATION_MODE_ACTIVATED_IN_THIS_SESSION = false;
        public static bool TRAIN_PLACED_THIS_SESSION = false;
        public static float FIRST_TRAIN_PLACED_TIME = 0.0f;
        public static bool FIRST_LOOP_FOUND = false;

        public static bool FTUX_COLLECTION_VO_PLAYED = false;
        public static bool FTUX_PAINT_BUCKET_VO_PLAYED = false;

        public static bool COLLECTION_TAP_HINT_PLAYED = false;
        public static bool COLLECTION_SHELF_ITEM_TAPPED = false;
        public static bool COLLECTION_SWIPE_HINT_PLAYED = false;

        public static bool MAIN_MENU_EMPTY_GRID_VO_PLAYED = false;
        public static bool MAIN_MENU_SAVED_MAP_VO_PLAYED = false;
        public static bool MAIN_MENU_BLUEPRINT_VO_PLAYED = false;

    }

    public static class MusicData
    {
        private static string LAST_PLAYED_DRIVER_MODE_MUSIC = string.Empty;
        public static string GetNextDriverModeMusic()
        {
            if (string.IsNullOrEmpty(LAST_PLAYED_DRIVER_MODE_MUSIC) || LAST_PLAYED_DRIVER_MODE_MUSIC == "TM_Driver_Mode_2")
            {
                LAST_PLAYED_DRIVER_MODE_MUSIC = "TM_Driver_Mode_1";
                return "TM_Driver_Mode_1";
            }
            LAST_PLAYED_DRIVER_MODE_MUSIC = "TM_Driver_Mode_2";
            return "TM_Driver_Mode_2";
        }
    }

    public static class MainMenuStoreInfo
    {
        private const string STORE_BOXES_PATH = "Prefabs/StoreBoxes/";
        private static readonly Dictionary<string, string> STORE_BOXE_PREFAB_NAMES = new Dictionary<string, string>
        {
            {"WINTER_WONDERLAND", "StoreBoxIpad"},
            {"SPOOKY_FOREST", "StoreBoxIpad"},
            {"AQUA_PARK", "StoreBoxIpad"},
            {"JURASSIC_COVE", "StoreBoxIpad"},
            {"CITY_BLOCK", "StoreBoxIpad"},
            {"MINI_PACK_1", "StoreBoxIpad"},
            {"MINI_PACK_2", "StoreBoxIpad"},
            {"MINI_PACK_3", "StoreBoxIpad"},
            {"MINI_PACK_4", "StoreBoxIpad"},
        };

        public static readonly Dictionary<string, string> PACK_NAME_TO_LOCALIZED_KEY = new Dictionary<string, string>
        {
            { "CITY_BLOCK","PACK_CITY"},
            { "SPOOKY_FOREST", "PACK_SPOOKY"},
            { "WINTER_WONDERLAND", "PACK_WINTER"},
            { "JURASSIC_COVE", "PACK_JURASSIC"},
            { "AQUA_PARK", "PACK_CANDY"},
            {"MINI_PACK_4", "PACK_MINI_MILLIE"},
            {"MINI_PACK_3", "PACK_MINI_VICTOR"},
            {"MINI_PACK_2", "PACK_MINI_HIRO"},
            {"MINI_PACK_1", "PACK_MINI_IRONBERT"},
        };

        public static bool DoesStoreBoxExist(string storePackId)
        {
            return STORE_BOXE_PREFAB_NAMES.ContainsKey(storePackId);
        }

        public static string GetStoreBoxFolderPath(string storePackId)
        {
            return STORE_BOXES_PATH + storePackId;
        }

        public static string GetLocalizedPackTitle(string packName)
        {
            return LocalizationManager.Instance.GetLocalizedString(PACK_NAME_TO_LOCALIZED_KEY[packName]);
        }
    }

    public static class MainMenuBookletsPackInfo
    {
        public const string BOOKLETS_PACKS_PATH = "Prefabs/Booklet/BookletsPacks/BaseBookletsPack";
        public const string BOOKLETS_PATH = "Prefabs/Booklet/Booklets/BaseBooklet"; 
        public const string BOOKLET_LEVEL_KEY = "LEVEL_KEY";

        public static string GetBookletsPackFolderPath(string storePackId)
        {
            return BOOKLETS_PACKS_PATH + storePackId;
        }

        public static string GetBookletFolderPath(string storePackId, int difficulty)
        {
            return BOOKLETS_PATH + difficulty.ToString();
        }
    }
    
    public static class Utilities
    {
        public static class JsonUtilities
        {
            public static System.Collections.ArrayList GetArrayListFromJson(string filePath, string key, System.Collections.ArrayList defaultValue = null)
            {
                TelraTia.JsonUtilities.JSONFile jsonFile = ScriptableObject.CreateInstance<TelraTia.JsonUtilities.JSONFile>();
                jsonFile.Initialize(filePath);
                System.Collections.ArrayList arrayList = defaultValue;

                var loadedValue = jsonFile.GetObjectValue(key, defaultValue);
                if (loadedValue is System.Collections.ArrayList)
                {
                    arrayList = loadedValue as System.Collections.ArrayList;
                }
                else if (loadedValue is string)
                {
                    arrayList = new System.Collections.ArrayList();
                    string[] stringList = loadedValue.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < stringList.Length; i++)
                    {
                        string cleanValue = stringList[i].Trim();
                        int temporaryInt = 0;
                        if (int.TryParse(cleanValue, out temporaryInt))
                        {
                            arrayList.Add(temporaryInt);
                            continue;
                        }

                        float temporaryFloat = 0f;
                        if (float.TryParse(cleanValue, out temporaryFloat))
                        {
                            arrayList.Add(temporaryFloat);
                            continue;
                        }

                        bool temporaryBool = false;
                        if (bool.TryParse(cleanValue, out temporaryBool))
                        {
                            arrayList.Add(temporaryBool);
                            continue;
                        }

                        arrayList.Add(cleanValue);
                    }
                }

                return arrayList;
            }
        }
    }

    public static class Blueprints
    {
        public static string BlueprintBaseID = "_Blueprint";
        public static int MAX_LEVEL_BY_PACK = 3 ;
        public const string BLUEPRINT_SCREENSHOT_SAVE_PATH = "Blueprints/Screenshots";
        public static List<string> BlueprintIds = new List<string>
        {
            { "COUNTRYSIDE_Blueprint1"},
            { "COUNTRYSIDE_Blueprint2"},
            {"COUNTRYSIDE_Blueprint3" },
            {"WINTER_WONDERLAND_Blueprint1" },
            {"WINTER_WONDERLAND_Blueprint2" },
            {"WINTER_WONDERLAND_Blueprint3" },
            {"SPOOKY_FOREST_Blueprint1"},
            {"SPOOKY_FOREST_Blueprint2" },
            {"SPOOKY_FOREST_Blueprint3" },
            {"AQUA_PARK_Blueprint1" },
            {"AQUA_PARK_Blueprint2" },
            {"AQUA_PARK_Blueprint3" },
            {"JURASSIC_COVE_Blueprint1"},
            {"JURASSIC_COVE_Blueprint2" },
            {"JURASSIC_COVE_Blueprint3" },
            {"CITY_BLOCK_Blueprint1" },
            {"CITY_BLOCK_Blueprint2"},
            {"CITY_BLOCK_Blueprint3"}
        };

        public static Dictionary<string, string> BluePrintIdToLocalizedKey = new Dictionary<string, string>
        {
            { "COUNTRYSIDE_Blueprint1", "BP_MAP_CS_EASY"},
            { "COUNTRYSIDE_Blueprint2", "BP_MAP_CS_MEDIUM"},
            { "COUNTRYSIDE_Blueprint3", "BP_MAP_CS_HARD"},
            { "WINTER_WONDERLAND_Blueprint1", "BP_MAP_AQ_EASY"},
            { "WINTER_WONDERLAND_Blueprint2", "BP_MAP_AQ_MEDIUM"},
            { "WINTER_WONDERLAND_Blueprint3", "BP_MAP_AQ_HARD"},
            { "SPOOKY_FOREST_Blueprint1", "BP_MAP_SP_EASY"},
            { "SPOOKY_FOREST_Blueprint2", "BP_MAP_SP_MEDIUM"},
            { "SPOOKY_FOREST_Blueprint3", "BP_MAP_SP_HARD"},
            { "AQUA_PARK_Blueprint1", "BP_MAP_WI_EASY"},
            { "AQUA_PARK_Blueprint2", "BP_MAP_WI_MEDIUM"},
            { "AQUA_PARK_Blueprint3", "BP_MAP_WI_HARD"},
            { "JURASSIC_COVE_Blueprint1", "BP_MAP_JU_EASY"},
            { "JURASSIC_COVE_Blueprint2", "BP_MAP_JU_MEDIUM"},
            { "JURASSIC_COVE_Blueprint3", "BP_MAP_JU_HARD"},
            { "CITY_BLOCK_Blueprint1", "BP_MAP_CT_EASY"},
            { "CITY_BLOCK_Blueprint2", "BP_MAP_CT_MEDIUM"},
            { "CITY_BLOCK_Blueprint3", "BP_MAP_CT_HARD"},
        };

        public static Dictionary<string, List<string>> BlueprintsRequirements = new Dictionary<string, List<string>>
        {
            { "COUNTRYSIDE_Blueprint1", new List<string>{ "GRASS_HILL_TUNNEL_VERTICAL", "GREEN_SUSPENSION_BRIDGE_VERTICAL", "COTTAGE_1", "WATER_TOWER", "ROUND_TREE", "ROCK_FORMATION_1", "ROCK_FORMATION_2" } },

            { "COUNTRYSIDE_Blueprint2", new List<string>{ "STANDARD_BOOST_VERTICAL", "KNAPFORD_STATION_ROOF_TUNNEL_VERTICAL", "STANDARD_SPIN_RAIL", "TRAIN_STATION", "STANDARD_LOOP_VERTICAL" } },

            { "COUNTRYSIDE_Blueprint3", new List<string>{ "FOUNDRY_VERTICAL", "GRASS_MOUNTAIN", "STANDARD_HOUSE", "WINDMILL_VERTICAL", "STANDARD_WHIRL_RAIL" } },

            { "WINTER_WONDERLAND_Blueprint1", new List<string>{ "COTTAGE_3", "ICE_BRIDGE_VERTICAL", "PINE_TREE", "CONE_TREE" } },

            { "WINTER_WONDERLAND_Blueprint2", new List<string>{ "GORDON_GRAFFITI", "ICE_WORKSHOP_VERTICAL", "IGLOO_TUNNEL_VERTICAL", "LIGHTHOUSE", "FROZEN_LOOP" } },

            { "WINTER_WONDERLAND_Blueprint3", new List<string>{ "GINGERBREAD_CHURCH", "ICE_WALL_VERTICAL", "ICE_MOUNTAIN", "TITANIC_SHIP" } },

            { "SPOOKY_FOREST_Blueprint1", new List<string>{ "WOODEN_BRIDGE_VERTICAL", "COTTAGE_2", "STONE_WALL", "SPIDER_TREE", "SCARECROW" } },

            { "SPOOKY_FOREST_Blueprint2", new List<string>{ "PERCY_DINO", "SPOOKY_CASTLE_RAMP_RIGHT", "PILE_OF_DEAD_LEAVES_VERTICAL", "HOLLOW_LOG_TUNNEL_VERTICAL", "PIRATE_SHIP" } },

            { "SPOOKY_FOREST_Blueprint3", new List<string>{ "WITCH_CAULDRON", "WITCH_HAT_TOWER", "SPOOKY_MANSION", "TIMBER_LOGS_VERTICAL" } },

            { "AQUA_PARK_Blueprint1", new List<string>{ "PARASOL", "PALM_TREE", "RAINBOW_BRIDGE_VERTICAL", "SAND_CASTLE" } },

            { "AQUA_PARK_Blueprint2", new List<string>{ "SPENCER_SPOOKY", "SHIP_WRECK_BACK", "WATERSLIDE_LOOP", "WATER_BALLOONS_VERTICAL", "DOLPHIN_DUO" } },

            { "AQUA_PARK_Blueprint3", new List<string>{ "GIANT_GEYSER_FALLS", "WHIRLPOOL_TUBE", "ICE_CREAM_STAND_VERTICAL", "SAILBOAT_SHIP" } },

            { "JURASSIC_COVE_Blueprint1", new List<string>{ "PREHISTORIC_TREE", "DINO_EGG_NEST", "SKIN_AND_BONES_HUT", "CRUDE_STONE_BRIDGE_VERTICAL" } },

            { "JURASSIC_COVE_Blueprint2", new List<string>{ "JAMES_NEON", "PREHISTORIC_RHINO_VERTICAL", "TRICERATOPS_SKULL_TUNNEL_VERTICAL", "DINO_SPINE_RAIL", "TREX_HEAD_FOSSIL" } },

            { "JURASSIC_COVE_Blueprint3", new List<string>{ "CRYSTAL_MINE_VERTICAL", "STEGOSAURUS_RIB_CAGE", "VOLCANO", "SEA_SERPENT_HEAD" } },

            { "CITY_BLOCK_Blueprint1", new List<string>{ "CITY_APARTMENT_COMPLEX_1", "CITY_APARTMENT_COMPLEX_2", "GRAFFITI_ADVERTISEMENT_PANEL", "TOP_HAT_SHAPED_TREE" } },

            { "CITY_BLOCK_Blueprint2", new List<string>{ "TOBY_ADVENT", "POST_OFFICE_VERTICAL", "HOSPITAL", "DELIVERY_BOXES_VERTICAL", "CARGO_SHIP" } },

            { "CITY_BLOCK_Blueprint3", new List<string>{ "SKYSCRAPER_DROP_RAIL", "FIRE_STATION", "POLICE_STATION", "FACTORY" } },
        };

        public static Dictionary<string, string> TrainSkinPerBluePrint = new Dictionary<string, string>
        {
            { "COUNTRYSIDE_Blueprint1", "LORVOLIA_CONSTRUCTION" },
            { "COUNTRYSIDE_Blueprint2", "LORVOLIA_AQUATIC" },
            { "COUNTRYSIDE_Blueprint3", "LORVOLIA_HERO" },

            { "WINTER_WONDERLAND_Blueprint1", "GORDON_RACER" },
            { "WINTER_WONDERLAND_Blueprint2", "GORDON_CHILLIN" },
            { "WINTER_WONDERLAND_Blueprint3", "GORDON_SPACE" },

            { "SPOOKY_FOREST_Blueprint1", "PERCY_CHOCOLATE" },
            { "SPOOKY_FOREST_Blueprint2", "PERCY_SPOOKY" },
            { "SPOOKY_FOREST_Blueprint3", "PERCY_ANIMAL" },

            { "AQUA_PARK_Blueprint1", "SPENCER_LAUNCHER" },
            { "AQUA_PARK_Blueprint2", "SPENCER_AQUATIC" },
            { "AQUA_PARK_Blueprint3", "SPENCER_SPACE" },

            { "JURASSIC_COVE_Blueprint1", "JAMES_BUMBLEBEE" },
            { "JURASSIC_COVE_Blueprint2", "JAMES_DINO" },
            { "JURASSIC_COVE_Blueprint3", "JAMES_STEEL" },

            { "CITY_BLOCK_Blueprint1", "TOBY_NEON" },
            { "CITY_BLOCK_Blueprint2", "TOBY_GRAFFITI" },
            { "CITY_BLOCK_Blueprint3", "TOBY_ROBOT" },
        };

        public static readonly List<string> NonBlueprintItems = new List<string>()
        {
            {"IRON_BERT_NEON"},
            {"IRON_BERT_ELECTRIC"},
            {"IRON_BERT_AQUATIC"},
            {"IRON_BERT_SPACE"},

            {"HIRO_HERO"},
            {"HIRO_PATCHWORK"},
            {"HIRO_ELECTRIC"},
            {"HIRO_ANIMAL"},

            {"VICTOR_HERO"},
            {"VICTOR_GRAFFITI"},
            { "VICTOR_NIGHTTIME" },
            { "VICTOR_AQUATIC" },

            {"MILLIE_ROBOT"},
            {"MILLIE_CONSTRUCTION"},
            {"MILLIE_ANIMAL"},
            {"MILLIE_NIGHTTIME"},
        };

        public static List<string> LEVEL_1_BLUEPRINTS = new List<string>()
        { 
            "COUNTRYSIDE_Blueprint1",
            "WINTER_WONDERLAND_Blueprint1",
            "SPOOKY_FOREST_Blueprint1" ,
            "AQUA_PARK_Blueprint1"  , 
            "JURASSIC_COVE_Blueprint1",
            "CITY_BLOCK_Blueprint1" 
        };

        public static List<string> LEVEL_2_BLUEPRINTS = new List<string>()
        { 
            "COUNTRYSIDE_Blueprint2",
            "WINTER_WONDERLAND_Blueprint2",
            "SPOOKY_FOREST_Blueprint2" ,
            "AQUA_PARK_Blueprint2"  ,
            "JURASSIC_COVE_Blueprint2",
            "CITY_BLOCK_Blueprint2" 
        };

        public static List<string> LEVEL_3_BLUEPRINTS = new List<string>()
        { 
            "COUNTRYSIDE_Blueprint3",
            "WINTER_WONDERLAND_Blueprint3",
            "SPOOKY_FOREST_Blueprint3" ,
            "AQUA_PARK_Blueprint3"  ,
            "JURASSIC_COVE_Blueprint3",
            "CITY_BLOCK_Blueprint3" 
        };

        public static Dictionary<string, string> BannerColorPerBluePrint = new Dictionary<string, string>
        {
            { "COUNTRYSIDE_Blueprint1", "CountryGradient" },
            { "COUNTRYSIDE_Blueprint2", "CountryGradient" },
            { "COUNTRYSIDE_Blueprint3", "CountryGradient" },

            { "WINTER_WONDERLAND_Blueprint1", "WinterGradient" },
            { "WINTER_WONDERLAND_Blueprint2", "WinterGradient" },
            { "WINTER_WONDERLAND_Blueprint3", "WinterGradient" },

            { "SPOOKY_FOREST_Blueprint1", "SpookyGradient" },
            { "SPOOKY_FOREST_Blueprint2", "SpookyGradient" },
            { "SPOOKY_FOREST_Blueprint3", "SpookyGradient" },

            { "AQUA_PARK_Blueprint1", "AquaGradient" },
            { "AQUA_PARK_Blueprint2", "AquaGradient" },
            { "AQUA_PARK_Blueprint3", "AquaGradient" },

            { "JURASSIC_COVE_Blueprint1", "JurassicGradient" },
            { "JURASSIC_COVE_Blueprint2", "JurassicGradient" },
            { "JURASSIC_COVE_Blueprint3", "JurassicGradient" },

            { "CITY_BLOCK_Blueprint1", "CityGradient" },
            { "CITY_BLOCK_Blueprint2", "CityGradient" },
            { "CITY_BLOCK_Blueprint3", "CityGradient" },
        };

        public static Dictionary<string, string> TitlecolorPerBluePrint = new Dictionary<string, string>
        {
            { "COUNTRYSIDE_Blueprint1", "CountryBanner" },
            { "COUNTRYSIDE_Blueprint2", "CountryBanner" },
            { "COUNTRYSIDE_Blueprint3", "CountryBanner" },

            { "WINTER_WONDERLAND_Blueprint1", "WinterBanner" },
            { "WINTER_WONDERLAND_Blueprint2", "WinterBanner" },
            { "WINTER_WONDERLAND_Blueprint3", "WinterBanner" },

            { "SPOOKY_FOREST_Blueprint1", "SpookyBanner" },
            { "SPOOKY_FOREST_Blueprint2", "SpookyBanner" },
            { "SPOOKY_FOREST_Blueprint3", "SpookyBanner" },

            { "AQUA_PARK_Blueprint1", "AquaBanner" },
            { "AQUA_PARK_Blueprint2", "AquaBanner" },
            { "AQUA_PARK_Blueprint3", "AquaBanner" },

            { "JURASSIC_COVE_Blueprint1", "JurassicBanner" },
            { "JURASSIC_COVE_Blueprint2", "JurassicBanner" },
            { "JURASSIC_COVE_Blueprint3", "JurassicBanner" },

            { "CITY_BLOCK_Blueprint1", "CityBanner" },
            { "CITY_BLOCK_Blueprint2", "CityBanner" },
            { "CITY_BLOCK_Blueprint3", "CityBanner" },
        };

        public static bool BlueprintRequirementsCompleted(string blueprintId)
        {
            if (!BlueprintsRequirements.ContainsKey(blueprintId))
            {
                return false;
            }

            List<string> requirements = BlueprintsRequirements[blueprintId];
            List<string> unlockedItems = WinnableObjectManager.Instance.FreeAndUnlockedItems;

            for (int i = 0; i < requirements.Count; ++i)
            {
                string requirement = requirements[i];
                if (requirement.Contains("_") || requirement == requirement.ToUpper())
                {
                    requirement = requirements[i].EnumToAssetName();
                }

                if (!unlockedItems.Contains(requirement))
                {
                    return false;
                }
            }

            return true;
        }

        public static int CurrentBlueprintLevel(string packId)
        {
            if (GenericFunctions.IsPackLockedInStore(packId))
            {
                return 0;
            }

            for (int i = MAX_LEVEL_BY_PACK; i > 1; --i)
            {
                if (BlueprintRequirementsCompleted(packId + BlueprintBaseID + i.ToString()))
                {
                    return i;
                }
            }

            return 1;
        }

        public static bool IsRewarded(string blueprintId)
        {
            return SaveManager.Instance.Load<bool>("Rewarded_" + blueprintId, false);
        }

        public static void SetRewarded(string blueprintId, bool rewarded = true)
        {
            SaveManager.Instance.Save("Rewarded_" + blueprintId, rewarded);
        }

        public static void SetAquired(string blueprintId, bool acquired = true)
        {
            SaveManager.Instance.Save("Aquired_" + blueprintId, acquired);
        }

        public static bool IsAquired(string blueprintId)
        {
            return SaveManager.Instance.Load<bool>("Aquired_" + blueprintId, false);
        }

        public static List<string> NewBlueprintUnlocked()
        {
            List<string> currentBlueprintLevelPerPack = new List<string>();
            List<string> newLevelReached = new List<string>();
            List<TelraTia.PackDefinitionModule.Pack> allPacks = PackDefinition.Instance.Packs.ToList();

            for (int i = 0; i < allPacks.Count; ++i)
            {
                if (allPacks[i].Name.Contains("UNLOCK_ALL") || allPacks[i].Name.Contains("DEFAULT_TERRAINS_AND_TRACKS"))
                {
                    continue;
                }

                int currentLevel = CurrentBlueprintLevel(allPacks[i].Name);
                if (currentLevel > 0 && currentLevel < MAX_LEVEL_BY_PACK)
                {
                    currentBlueprintLevelPerPack.Add(string.Format("{0}{1}{2}", allPacks[i].Name, BlueprintBaseID, currentLevel + 1));
                }
            }

            for (int i = 0; i < currentBlueprintLevelPerPack.Count; ++i)
            {
                if (BlueprintRequirementsCompleted(currentBlueprintLevelPerPack[i]))
                {
                    newLevelReached.Add(currentBlueprintLevelPerPack[i]);
                }
            }
            return newLevelReached;
        }

        #region BLUEPRINT AQUISITION

        /// <summary>
        /// Get the list of Blueprint Grids, over all unlocked packs, whose requirements are completed but that are not acquired yet.
        /// </summary>
        public static List<string> GetBlueprintCompletedButNotAquired()
        {
            List<string> result = new List<string>();
            List<TelraTia.PackDefinitionModule.Pack> allPacks = PackDefinition.Instance.Packs.ToList();

            int blueprintLevel = 1;

            for (int i = 0; i < allPacks.Count; ++i)
            {
                if (allPacks[i].Name.Contains("UNLOCK_ALL") || allPacks[i].Name.Contains("DEFAULT_TERRAINS_AND_TRACKS") || GenericFunctions.IsPackLockedInStore(allPacks[i].Name))
                {
                    continue;
                }

                for (int j = 0; j < MAX_LEVEL_BY_PACK; ++j)
                {
                    blueprintLevel = j + 1;

                    string blueprintId = string.Format("{0}{1}{2}", allPacks[i].Name, BlueprintBaseID, blueprintLevel);

                    if (!IsAquired(blueprintId) && BlueprintRequirementsCompleted(blueprintId))
                    {
                        result.Add(blueprintId);
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Get the list of Blueprint Grids of one pack, above the first level, whose requirements are completed but that are not acquired yet.
        /// </summary>
        public static List<string> GetBlueprintCompletedButNotAquiredbyPack(string packId)
        {
            List<string> result = new List<string>();

            int blueprintLevel = 1;

            for (int j = 0; j < MAX_LEVEL_BY_PACK; ++j)
            {
                blueprintLevel = j + 1;

                string blueprintId = string.Format("{0}{1}{2}", packId, BlueprintBaseID, blueprintLevel);

                if (blueprintLevel > 1 && !IsAquired(blueprintId) && BlueprintRequirementsCompleted(blueprintId))
                {
                    result.Add(blueprintId);
                }
            }



            return result;
        }

        #endregion
    }

    public static class HintData
    {
        public static Dictionary<GameEnums.eGridObjectType, bool> HAS_SCROLL_HINT_PLAYED_ON_TRAY = new Dictionary<GameEnums.eGridObjectType, bool>
        {
            { GameEnums.eGridObjectType.TRAIN, false},
            { GameEnums.eGridObjectType.TRACK, false},
            { GameEnums.eGridObjectType.STUNT, false},
            { GameEnums.eGridObjectType.TOY, false},
            { GameEnums.eGridObjectType.TERRAIN, false},
        };
    }

    public static class UpsellHelper
    {
        public static bool IsInUpsell
        {
            get
            {
                if (!WinnableObjectManager.IsInstanceNull && 
                    !WinnableObjectManager.Instance.FindNextWinnableObject() && 
                    !WinnableObjectManager.Instance.UpdateIsGameFinished() &&
                    !(string.IsNullOrEmpty(UpsellHelper.GetTopPriorityStorePackName())))
                {
                    return true;
                }

                return false;
            }
        }

        private static bool m_IsPlayingGearCollectionSequence = false;
        public static bool IsPlayingGearCollectionSequence
        {
            get { return m_IsPlayingGearCollectionSequence; }
            set { m_IsPlayingGearCollectionSequence = value; }
        }

        public static readonly Dictionary<GameEnums.eEngineArcheType, string> PRIORITY_PACKS_BY_CHARACTERS = new Dictionary<GameEnums.eEngineArcheType, string>
        {
            { GameEnums.eEngineArcheType.PERCY , PackDefinitionData.SPOOKY_FOREST},
            { GameEnums.eEngineArcheType.JAMES , PackDefinitionData.JURASSIC_COVE},
            { GameEnums.eEngineArcheType.GORDON , PackDefinitionData.WINTER_WONDERLAND},
            { GameEnums.eEngineArcheType.SPENCER , PackDefinitionData.AQUA_PARK},
            { GameEnums.eEngineArcheType.TOBY , PackDefinitionData.CITY_BLOCK},
            { GameEnums.eEngineArcheType.VICTOR, PackDefinitionData.MINI_PACK_3},
            { GameEnums.eEngineArcheType.MILLIE, PackDefinitionData.MINI_PACK_4},
            { GameEnums.eEngineArcheType.HIRO, PackDefinitionData.MINI_PACK_2},
            { GameEnums.eEngineArcheType.IRON_BERT, PackDefinitionData.MINI_PACK_1}
        };

        public static readonly Color WHITE_SCREEN_UPSELL_COLOR = new Color(0.0f, 0.035f, 0.4f, 0.5f);

        public static string GetTopPriorityStorePackName()
        {
            string availablePackName = string.Empty;

            List<GameEnums.eEngineArcheType> allEngineArcheTypes = UpsellHelper.PRIORITY_PACKS_BY_CHARACTERS.Keys.ToList();
            for (int i = 0; i < allEngineArcheTypes.Count; ++i)
            {
                string thisEngineArcheTypePackName = UpsellHelper.PRIORITY_PACKS_BY_CHARACTERS[allEngineArcheTypes[i]];

                bool isSeasonalPackPurchased = GenericFunctions.IsSeasonalPack(thisEngineArcheTypePackName) && !InAppStore.Instance.IsProductUnlocked(thisEngineArcheTypePackName);
                if (GenericFunctions.IsPackLockedInStore(thisEngineArcheTypePackName) || isSeasonalPackPurchased)
                {
                    availablePackName = UpsellHelper.PRIORITY_PACKS_BY_CHARACTERS[allEngineArcheTypes[i]];
                    break;
                }
            }
            return availablePackName;
        }

        public static void SaveCurrentWinnableItem()
        {
            GenericFunctions.SaveUnlockedItem(WinnableObjectManager.Instance.WinnableItem);
            WinnableObjectManager.Instance.IsWinningBlueprintReward = false;
        }
    }

    public static class ARHelper
    {
        private static bool CanSpawnARChestLocalValue = false;
        private static bool HasUpdatedCanSpawnARChestLocalValue = false;

        public static bool CanSpawnARChest
        {
            get
            {
                if (!ARHelper.HasUpdatedCanSpawnARChestLocalValue)
                {
                    ARHelper.CanSpawnARChestLocalValue = SaveManager.Instance.Load<bool>("CanSpawnARChest", true);
                    ARHelper.HasUpdatedCanSpawnARChestLocalValue = true;
                }
                return ARHelper.CanSpawnARChestLocalValue;
            }
            set
            {
                ARHelper.CanSpawnARChestLocalValue = value;
                SaveManager.Instance.Save("CanSpawnARChest", ARHelper.CanSpawnARChestLocalValue);
                ARHelper.HasUpdatedCanSpawnARChestLocalValue = true;
            }
        }
    }

    public static class ThemeHelper
    {
        public static Texture GetBackgroundTextureWithId(string itemId)
        {
            if (!CachedBackgroundRampsInitialized || !CachedGridRampsInitialized)
            {
                InitializeCachedDictionaries();
            }
            string packDefinitionName = string.Empty;
            string textureName = string.Empty;

            List<string> packs = PACK_ID_TO_BACKGROUND_COLOR_RAMP_NAMES.Keys.ToList();
            for (int i = 0; i < packs.Count; ++i)
            {
                if (itemId.Contains(packs[i]))
                {
                    packDefinitionName = packs[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(packDefinitionName))
            {
                textureName = DEFAULT_BACKGROUND_COLOR_RAMP_NAME;
            }
            else
            {
                textureName = PACK_ID_TO_BACKGROUND_COLOR_RAMP_NAMES[packDefinitionName];
            }

            Texture theText =  CACHED_BACKGROUND_COLOR_RAMPS[textureName];

            return theText;
        }

        public static Texture GetGridTextureWithId(string itemId)
        {
            if (!CachedBackgroundRampsInitialized || !CachedGridRampsInitialized)
            {
                InitializeCachedDictionaries();
            }
            string packDefinitionName = string.Empty;
            string textureName = string.Empty;

            List<string> packs = PACK_ID_TO_BUILDER_MODE_COLOR_RAMP_NAMES.Keys.ToList();
            for (int i = 0; i < packs.Count; ++i)
            {
                if (itemId.Contains(packs[i]))
                {
                    packDefinitionName = packs[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(packDefinitionName))
            {
                textureName = DEFAULT_BUILDER_MODE_COLOR_RAMP_NAME;
            }
            else
            {
                textureName = PACK_ID_TO_BUILDER_MODE_COLOR_RAMP_NAMES[packDefinitionName];
            }

            Texture theText = CACHED_GIRD_COLOR_RAMPS[textureName];

            return theText;
        }

        public static Texture GetCarpetTextureWithId(string itemId)
        {
            if (!CachedBackgroundRampsInitialized || !CachedGridRampsInitialized || !CachedCarpetRampsInitialized)
            {
                InitializeCachedDictionaries();
            }
            string packDefinitionName = string.Empty;
            string textureName = string.Empty;

            List<string> packs = PACK_ID_TO_CARPET_COLOR_RAMP_NAMES.Keys.ToList();
            for (int i = 0; i < packs.Count; ++i)
            {
                if (itemId.Contains(packs[i]))
                {
                    packDefinitionName = packs[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(packDefinitionName))
            {
                textureName = DEFAULT_CARPET_COLOR_RAMP_NAME;
            }
            else
            {
                textureName = PACK_ID_TO_CARPET_COLOR_RAMP_NAMES[packDefinitionName];
            }

            Texture theText = CACHED_CARPET_COLOR_RAMPS[textureName];

            return theText;
        }
        public static Color GetBlueprintBackgroundColorWithId(string itemId)
        {
            string packDefinitionName = string.Empty;
           
            List<string> packs = BLUEPRINT_GRID_COLOR_PER_NAME.Keys.ToList();
            for (int i = 0; i < packs.Count; ++i)
            {
                if (itemId.Contains(packs[i]))
                {
                    packDefinitionName = packs[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(packDefinitionName))
            {
                return Color.white;
            }            
            return BLUEPRINT_GRID_COLOR_PER_NAME[packDefinitionName];
        }


        private const string COLOR_RAMP_PATH = "Textures/NewColorRamps/";
        private const string CARPET_RAMP_PATH = "Textures/NewColorRamps/CarpetColorRamps/";

        private const string DEFAULT_BACKGROUND_COLOR_RAMP_NAME = "Ramp_BG_Country";
        private static readonly Dictionary<string, string> PACK_ID_TO_BACKGROUND_COLOR_RAMP_NAMES = new Dictionary<string, string>
        {
            {"AQUA_PARK", "Ramp_BG_Aqua"},
            {"CITY_BLOCK", "Ramp_BG_City"},
            {"COUNTRYSIDE", DEFAULT_BACKGROUND_COLOR_RAMP_NAME},
            {"JURASSIC_COVE", "Ramp_BG_Jurassic"},
            {"SPOOKY_FOREST", "Ramp_BG_Spooky"},
            {"WINTER_WONDERLAND", "Ramp_BG_Winter"},
        };

        private const string DEFAULT_BUILDER_MODE_COLOR_RAMP_NAME = "Ramp_Grid_Country";
        private static readonly Dictionary<string, string> PACK_ID_TO_BUILDER_MODE_COLOR_RAMP_NAMES = new Dictionary<string, string>
        {
            {"AQUA_PARK", "Ramp_Grid_Aqua"},
            {"CITY_BLOCK", "Ramp_Grid_City"},
            {"COUNTRYSIDE", DEFAULT_BUILDER_MODE_COLOR_RAMP_NAME},
            {"JURASSIC_COVE", "Ramp_Grid_Jurassic"},
            {"SPOOKY_FOREST", "Ramp_Grid_Spooky"},
            {"WINTER_WONDERLAND", "Ramp_Grid_Winter"},
        };

        private const string DEFAULT_CARPET_COLOR_RAMP_NAME = "Ramp_Carpet_Country";
        private static readonly Dictionary<string, string> PACK_ID_TO_CARPET_COLOR_RAMP_NAMES = new Dictionary<string, string>
        {
            {"AQUA_PARK", "Ramp_Carpet_Aqua"},
            {"CITY_BLOCK", "Ramp_Carpet_City"},
            {"COUNTRYSIDE", DEFAULT_CARPET_COLOR_RAMP_NAME},
            {"JURASSIC_COVE", "Ramp_Carpet_Jurassic"},
            {"SPOOKY_FOREST", "Ramp_Carpet_Spooky"},
            {"WINTER_WONDERLAND", "Ramp_Carpet_Winter"},
        };


        private static readonly Dictionary<string, Color> BLUEPRINT_GRID_COLOR_PER_NAME = new Dictionary<string, Color>{
            {"AQUA_PARK", Color.white},
            {"CITY_BLOCK", Color.yellow},
            {"COUNTRYSIDE", Color.magenta},
            {"JURASSIC_COVE", Color.blue},
            {"SPOOKY_FOREST", Color.yellow},
            {"WINTER_WONDERLAND", Color.yellow},
        };

        private static Dictionary<string, Texture> CACHED_BACKGROUND_COLOR_RAMPS = new Dictionary<string, Texture>();
        private static bool CachedBackgroundRampsInitialized = false;

        private static Dictionary<string, Texture> CACHED_GIRD_COLOR_RAMPS = new Dictionary<string, Texture>();
        private static bool CachedGridRampsInitialized = false;

        private static Dictionary<string, Texture> CACHED_CARPET_COLOR_RAMPS = new Dictionary<string, Texture>();
        private static bool CachedCarpetRampsInitialized = false;

        private static void InitializeCachedDictionaries()
        {
            if (!CachedBackgroundRampsInitialized)
            {
                List<string> colorRampNames = PACK_ID_TO_BACKGROUND_COLOR_RAMP_NAMES.Keys.ToList();
                for (int i = 0; i < colorRampNames.Count; ++i)
                {
                    if (!CACHED_BACKGROUND_COLOR_RAMPS.ContainsKey(colorRampNames[i]))
                    {
                        string colorRampFinalName = PACK_ID_TO_BACKGROUND_COLOR_RAMP_NAMES[colorRampNames[i]];
                        CACHED_BACKGROUND_COLOR_RAMPS.Add(colorRampFinalName, Resources.Load<Texture>(COLOR_RAMP_PATH + colorRampFinalName));
                    }                    
                }
                CachedBackgroundRampsInitialized = true;
            }

            if (!CachedGridRampsInitialized)
            {
                List<string> colorRampNames = PACK_ID_TO_BUILDER_MODE_COLOR_RAMP_NAMES.Keys.ToList();
                for (int i = 0; i < colorRampNames.Count; ++i)
                {
                    if (!CACHED_GIRD_COLOR_RAMPS.ContainsKey(colorRampNames[i]))
                    {
                        string colorRampFinalName = PACK_ID_TO_BUILDER_MODE_COLOR_RAMP_NAMES[colorRampNames[i]];
                        CACHED_GIRD_COLOR_RAMPS.Add(colorRampFinalName, Resources.Load<Texture>(COLOR_RAMP_PATH + colorRampFinalName));
                    }
                }
                CachedGridRampsInitialized = true;
            }

            if (!CachedCarpetRampsInitialized)
            {
                List<string> colorRampNames = PACK_ID_TO_CARPET_COLOR_RAMP_NAMES.Keys.ToList();
                for (int i = 0; i < colorRampNames.Count; ++i)
                {
                    if (!CACHED_CARPET_COLOR_RAMPS.ContainsKey(colorRampNames[i]))
                    {
                        string colorRampFinalName = PACK_ID_TO_CARPET_COLOR_RAMP_NAMES[colorRampNames[i]];
                        CACHED_CARPET_COLOR_RAMPS.Add(colorRampFinalName, Resources.Load<Texture>(CARPET_RAMP_PATH + colorRampFinalName));
                    }
                }
                CachedCarpetRampsInitialized = true;
            }
        }
    }

    public static class SFXData
    {

        public const float TRAIN_NAVIGATION_SFX_DURATION = 18.0f;

        public static readonly Dictionary<GameEnums.eEngineArcheType, string> ENGINE_ARCTHE_TYPE_TO_WHISTLE_SFX = new Dictionary<GameEnums.eEngineArcheType, string>
        {
            { GameEnums.eEngineArcheType.GORDON , "TRSB_Whistles_Gordon"},
            { GameEnums.eEngineArcheType.HENRY , "TRSB_Whistles_Henry"},
            { GameEnums.eEngineArcheType.HIRO , "TRSB_Whistles_Hiro"},
            { GameEnums.eEngineArcheType.IRON_BERT , "TRSB_Whistles_Bert"},
            { GameEnums.eEngineArcheType.JAMES , "TRSB_Whistles_James"},
            { GameEnums.eEngineArcheType.MILLIE , "TRSB_Whistles_Millie"},
            { GameEnums.eEngineArcheType.PERCY , "TRSB_Whistles_Percy"},
            { GameEnums.eEngineArcheType.ROSIE , "TRSB_Whistles_Rosie"},
            { GameEnums.eEngineArcheType.SPENCER , "TRSB_Whistles_Spencer"},
            { GameEnums.eEngineArcheType.LORVOLIA , "TMT_Whistle_Lorvolia"},
            { GameEnums.eEngineArcheType.TOBY , "TRSB_Whistles_Toby"},
            { GameEnums.eEngineArcheType.VICTOR , "TRSB_Whistles_Victor"},
        };

        public static readonly Dictionary<GameEnums.eTrainAnimationId, string> ENGINE_ANIMATION_TO_SFX = new Dictionary<GameEnums.eTrainAnimationId, string>
        {
            { GameEnums.eTrainAnimationId.JUMP_BARREL_ROLL, "TRSB_Nav_BarrelRoll"},
            { GameEnums.eTrainAnimationId.JUMP_FRONTFLIP, "TRSB_Nav_Flip"},
            { GameEnums.eTrainAnimationId.JUMP_BACKFLIP, "TRSB_Nav_Flip"},
            { GameEnums.eTrainAnimationId.FLAT_SPIN, "TRSB_Nav_Flip"},
            { GameEnums.eTrainAnimationId.JUMP_360, "TRSB_Nav_Flip"},
        };

        private static readonly Dictionary<int, List<string>> TRAIN_NAVIGATION_SFX_VARIATIONS = new Dictionary<int, List<string>>
        {
            { 1 , new List<string>{"TRSB_Nav_Layer_1" , "TRSB_Nav_Layer_2" , "TRSB_Nav_Layer_3"} },
            { 2 , new List<string>{"TRSB_Nav_Layer_1" , "TRSB_Nav_Layer_2_2" , "TRSB_Nav_Layer_3_2"} },
            { 3 , new List<string>{"TRSB_Nav_Layer_1" , "TRSB_Nav_Layer_2_3" , "TRSB_Nav_Layer_3_3"} },
            { 4 , new List<string>{"TRSB_Nav_Layer_1" , "TRSB_Nav_Layer_2_4" , "TRSB_Nav_Layer_3_4"} },
        };

        public static class AudioSourceDatas
        {
            public static readonly AudioManager.AudioSourceData DEFAULT_AUDIO_SOURCE_DATA = new AudioManager.AudioSourceData(false, 1, 1, 0.01f, 3.5f, AudioRolloffMode.Linear);
            public static readonly AudioManager.AudioSourceData TRAIN_STUNTS_AUDIO_SOURCE_DATA = new AudioManager.AudioSourceData(false, 1, 1, 0.01f, 3.5f, AudioRolloffMode.Linear);
            public static readonly AudioManager.AudioSourceData UNDER_WATER_AUDIO_SOURCE_DATA = new AudioManager.AudioSourceData(false, 1, 1, 0.01f, 1.75f, AudioRolloffMode.Linear);
            public static readonly AudioManager.AudioSourceData INTRO_TILE_FALLING_AUDIO_SOURCE_DATA = new AudioManager.AudioSourceData(false, 1, 1, 0.01f, 7.5f, AudioRolloffMode.Linear);
        }

        public static class LoopSFX3DNames
        {
            public const string GRIND_RAILS_SFX = "GrindRails";
            public const string DINO_RAILS_SFX = "DinoRails";
            public const string ICE_RAILS_SFX = "IceRails";
            public const string WATER_RAILS_SFX = "WaterRails";
            public const string UNDER_WATER_SFX = "UnderWater";
        }

        private static readonly Dictionary<GameEnums.eGridObjectType, string> TRAY_TAB_BUTTON_TYPE_TO_SFX = new Dictionary<GameEnums.eGridObjectType, string>
        {
            { GameEnums.eGridObjectType.TRAIN , "TRSB_UI_BlueTab"},
            { GameEnums.eGridObjectType.TRACK , "TRSB_UI_GreenTab"},
            { GameEnums.eGridObjectType.STUNT , "TRSB_UI_YellowTab"},
            { GameEnums.eGridObjectType.TOY , "TRSB_UI_OrangeTab"},
            { GameEnums.eGridObjectType.TERRAIN , "TRSB_UI_RedTab"},
        };

        private static readonly Dictionary<string, string> TRAIN_SKIN_NAME_TO_CREATION_SFX_NAME_DICTIONARY = new Dictionary<string, string>{
            { "CLASSIC" , "TRSB_Builder_EngineOn"},
            { "HERO" , "TRSB_Builder_HeroSkin"},
            { "AQUATIC" , "TRSB_Builder_AquaticSkin"},
            { "CONSTRUCTION" , "TRSB_Builder_ConstructionSkin"},
            { "DINO" , "TRSB_Builder_DinoSkin"},
            { "SPOOKY" , "TRSB_Builder_SpookySkin"},
            { "ANIMAL" , "TRSB_Builder_AnimalSkin"},
            { "CHOCOLATE" , "TRSB_Builder_ChocoSkin"},
            { "NEON" , "TRSB_Builder_NeonSkin"},
            { "STEEL" , "TRSB_Builder_SteelSkin"},
            { "GRAFFITI" , "TRSB_Builder_GraffitiSkin"},
            { "BUMBLEBEE" , "TRSB_Builder_BumblebeeSkin"},
            { "CHILLIN" , "TRSB_Builder_ChillSkin"},
            { "LAUNCHER" , "TRSB_Builder_LauncherSkin"},
            { "SPACE" , "TRSB_Builder_SpaceSkin"},
            { "RACER" , "TRSB_Builder_RacerSkin"},
            { "ELECTRIC" , "TRSB_Builder_ElectricSkin"},
            { "ROBOT" , "TRSB_Builder_RobotSkin"},
            { "ADVENT" , "TRSB_Builder_AdventSkin"},
            { "NIGHTTIME" , "TRSB_Builder_NightimeSkin"},
            { "PATCHWORK" , "TRSB_Builder_PatchworkSkin"},
        };
        private static readonly Dictionary<GameEnums.eGridObjectType, string> GRID_OBJECT_TYPE_TO_CREATION_SFX_NAME_DICTIONARY = new Dictionary<GameEnums.eGridObjectType, string>
        {
            { GameEnums.eGridObjectType.TOY , "TRSB_Builder_DecoOn"},
        };

        private static readonly Dictionary<int, string> TAP_NUMBER_TO_SFX_NAME_DICTIONARY = new Dictionary<int, string>
        {
            { 1 , "TRSB_PO_BagTap_1"},
            { 2 , "TRSB_PO_BagTap_2"},
            { 3 , "TRSB_PO_BagTap_3"},
        };


        public static class LoopingSFXTags
        {
            public const string GEAR_MOVING_TAG = "GearMoving";
            public const string TRAIN_MOVING_LAYER_1 = "TrainMovingLayer1";
            public const string TRAIN_MOVING_LAYER_2 = "TrainMovingLayer2";
            public const string TRAIN_MOVING_LAYER_3 = "TrainMovingLayer3";
            public const string AR_FILLING_TARGET = "ARFillingTarget";
        }

        public static class AerialSFXs
        {
            public static readonly Dictionary<string, string> SFX_NAME_PER_STORE_PACK = new Dictionary<string, string>
            {
                { "COUNTRYSIDE" , "TRSB_AIR_Balloon"},
                { "WINTER_WONDERLAND" , "TRSB_AIR_Falcon"},
                { "SPOOKY_FOREST" , "TRSB_AIR_Cat"},
                { "AQUA_PARK" , "TRSB_AIR_Birds"},
                { "JURASSIC_COVE" , "TRSB_AIR_Pterodactyl"},
                { "CITY_BLOCK" , "TRSB_AIR_Plane"},
            };

            public const float AERIAL_SFX_WAIT_TIME_CEILING_CAP = 30;
        }

        private static string m_LastPlayedBumperSFX = string.Empty;
        private static int m_LastPlayedTrainNavigationSFXKey = -1;

        public static void SetTrainNavigationSFX(bool playSFX, bool startAtZeroVolume, bool fadeIn = true)
        {
            if (playSFX && !AudioManager.Instance.IsMusicMuted)
            {
                if (AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_1))
                {
                    AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_1);
                }

                if (AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_2))
                {
                    AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_2);
                }

                if (AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_3))
                {
                    AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_3);
                }


                List<int> allKeys = TRAIN_NAVIGATION_SFX_VARIATIONS.Keys.ToList();

                int variationKey = m_LastPlayedTrainNavigationSFXKey;
                while (variationKey == m_LastPlayedTrainNavigationSFXKey)
                {
                    variationKey = allKeys[UnityEngine.Random.Range(0, allKeys.Count)];
                }
                m_LastPlayedTrainNavigationSFXKey = variationKey;

                List<string> variationSFXNames = TRAIN_NAVIGATION_SFX_VARIATIONS[variationKey];

                float volume = startAtZeroVolume ? 0.0f : 1.0f;

                AudioManager.Instance.PlayLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_1, variationSFXNames[0], volume, fadeIn);
                AudioManager.Instance.PlayLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_2, variationSFXNames[1], volume, fadeIn);
                AudioManager.Instance.PlayLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_3, variationSFXNames[2], volume, fadeIn);
            }
            else
            {
                AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_1);
                AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_2);
                AudioManager.Instance.StopLoopingSFX(LoopingSFXTags.TRAIN_MOVING_LAYER_3);
            }
        }

        public static void AdjustTrainNavigationSFXVolume(int trainsOnTracks, float customSFXVolume = 1.0f)
        {
            if (AudioManager.Instance.IsMusicMuted)
            {
                trainsOnTracks = 0;
            }

            float temporaryVolume = customSFXVolume;

            switch (trainsOnTracks)
            {
                case 0:
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1, 0.0f);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2, 0.0f);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3, 0.0f);
                    break;

                case 1:
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1, temporaryVolume);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2, 0.0f);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3, 0.0f);
                    break;

                case 2:
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1, temporaryVolume);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2, temporaryVolume);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3, 0.0f);
                    break;

                default:
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1, temporaryVolume);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2, temporaryVolume);
                    AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3, temporaryVolume);
                    break;
            }
        }

        public static void RerollTrainNavigationSFX()
        {
            bool allVariationsPlaying = AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_1)
                && AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_2)
                && AudioManager.Instance.IsLoopingSFXPlaying(LoopingSFXTags.TRAIN_MOVING_LAYER_3);

            if (!allVariationsPlaying)
            {
                return;
            }

            float volume1 = AudioManager.Instance.IsMusicMuted ? 0.0f : AudioManager.Instance.GetLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1);
            float volume2 = AudioManager.Instance.IsMusicMuted ? 0.0f : AudioManager.Instance.GetLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2);
            float volume3 = AudioManager.Instance.IsMusicMuted ? 0.0f : AudioManager.Instance.GetLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3);

            SetTrainNavigationSFX(false, true, true);
            SetTrainNavigationSFX(true, false, false);

            AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_1, volume1);
            AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_2, volume2);
            AudioManager.Instance.ChangeLoopingSFXVolume(LoopingSFXTags.TRAIN_MOVING_LAYER_3, volume3);
        }

        public static void PlayTrainHitBumperSFX(Bumper bumper)
        {
            if (AudioManager.Instance.IsMusicMuted)
            {
                return;
            }

            if (string.IsNullOrEmpty(m_LastPlayedBumperSFX) || m_LastPlayedBumperSFX == "TRSB_Nav_BufferHit_2")
            {
                m_LastPlayedBumperSFX = "TRSB_Nav_BufferHit_1";
            }
            else
            {
                m_LastPlayedBumperSFX = "TRSB_Nav_BufferHit_2";
            }
            AudioManager.Instance.Play3DSFXAtPosition(bumper, bumper.transform.position, m_LastPlayedBumperSFX, Global.SFXData.AudioSourceDatas.DEFAULT_AUDIO_SOURCE_DATA);
        }

        public static void PlayTrayTabSFX(GameEnums.eGridObjectType trayType)
        {
            if (AudioManager.Instance.IsMusicMuted)
            {
                return;
            }

            if (TRAY_TAB_BUTTON_TYPE_TO_SFX.ContainsKey(trayType))
            {
                AudioManager.Instance.PlaySFX(TRAY_TAB_BUTTON_TYPE_TO_SFX[trayType]);
            }
        }

        public static void PlayCreationSFX(GameEnums.eGridObjectType gridObjectType, string trainSkinName = "")
        {
            if (AudioManager.Instance.IsMusicMuted)
            {
                return;
            }

            if (gridObjectType == GameEnums.eGridObjectType.TRAIN)
            {
                List<string> trainSkinNames = TRAIN_SKIN_NAME_TO_CREATION_SFX_NAME_DICTIONARY.Keys.ToList();

                string skinSFXName = string.Empty;

                for (int i = 0; i < trainSkinNames.Count; ++i)
                {
                    if (trainSkinName.Contains(trainSkinNames[i]))
                    {
                        skinSFXName = TRAIN_SKIN_NAME_TO_CREATION_SFX_NAME_DICTIONARY[trainSkinNames[i]];
                    }
                }
                if (!string.IsNullOrEmpty(skinSFXName))
                {
                    AudioManager.Instance.PlaySFX(skinSFXName);
                }
            }
            else if (GRID_OBJECT_TYPE_TO_CREATION_SFX_NAME_DICTIONARY.ContainsKey(gridObjectType))
            {
                AudioManager.Instance.PlaySFX(GRID_OBJECT_TYPE_TO_CREATION_SFX_NAME_DICTIONARY[gridObjectType]);
            }
            else
            {
                AudioManager.Instance.PlaySFX("TRSB_Builder_TileDrop");
            }
        }

        public static void PlayTabPayoffBagSFX(int tapNumber)
        {
            if (AudioManager.Instance.IsMusicMuted)
            {
                return;
            }

            if (TAP_NUMBER_TO_SFX_NAME_DICTIONARY.ContainsKey(tapNumber))
            {
                AudioManager.Instance.PlaySFX(TAP_NUMBER_TO_SFX_NAME_DICTIONARY[tapNumber]);
            }
        }
    }

    public static class PhysicsData
    {
        public enum ePhysicsLayers
        {
            GridObject = 10,
            TrackTrigger = 12,
            TrainTrigger = 13,
            Terrain = 14,
            ToyTrigger = 15,
            PhysicsCatcher = 16,
            TrainCollider = 17,
            ToyCollider = 18,
            WagonTrigger = 19,
        }


        public static void ValidateLayers()
        {
#if UNITY_EDITOR
            if (LayerMask.NameToLayer(ePhysicsLayers.GridObject.ToString()) != (int)ePhysicsLayers.GridObject)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.GridObject.ToString() + " layer should be on layer " + (int)ePhysicsLayers.GridObject + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.GridObject) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.TrackTrigger.ToString()) != (int)ePhysicsLayers.TrackTrigger)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.TrackTrigger.ToString() + " layer should be on layer " + (int)ePhysicsLayers.TrackTrigger + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.TrackTrigger) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.TrainTrigger.ToString()) != (int)ePhysicsLayers.TrainTrigger)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.TrainTrigger.ToString() + " layer should be on layer " + (int)ePhysicsLayers.TrainTrigger + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.TrainTrigger) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.Terrain.ToString()) != (int)ePhysicsLayers.Terrain)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.Terrain.ToString() + " layer should be on layer " + (int)ePhysicsLayers.Terrain + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.Terrain) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.ToyTrigger.ToString()) != (int)ePhysicsLayers.ToyTrigger)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.ToyTrigger.ToString() + " layer should be on layer " + (int)ePhysicsLayers.ToyTrigger + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.ToyTrigger) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.PhysicsCatcher.ToString()) != (int)ePhysicsLayers.PhysicsCatcher)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.PhysicsCatcher.ToString() + " layer should be on layer " + (int)ePhysicsLayers.PhysicsCatcher + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.PhysicsCatcher) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.TrainCollider.ToString()) != (int)ePhysicsLayers.TrainCollider)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.TrainCollider.ToString() + " layer should be on layer " + (int)ePhysicsLayers.TrainCollider + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.TrainCollider) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.ToyCollider.ToString()) != (int)ePhysicsLayers.ToyCollider)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.ToyCollider.ToString() + " layer should be on layer " + (int)ePhysicsLayers.ToyCollider + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.ToyCollider) + ".", "OK");
            }

            if (LayerMask.NameToLayer(ePhysicsLayers.WagonTrigger.ToString()) != (int)ePhysicsLayers.WagonTrigger)
            {
                UnityEditor.EditorUtility.DisplayDialog("Physics Layers", ePhysicsLayers.WagonTrigger.ToString() + " layer should be on layer " + (int)ePhysicsLayers.WagonTrigger + " and not on layer " + LayerMask.LayerToName((int)ePhysicsLayers.WagonTrigger) + ".", "OK");
            }
#endif
        }
    }

    public static class EventData
    {

        public static class TouchEvents
        {
            public const string SHOW_CASE_TOUCHED = "ShowCaseTouched";
            public const string STOP_INACTIVITY = "StopInactivity";
            public const string START_INACTIVITY = "StartInactivity";
            public const string RESTART_INACTIVITY = "RestartInactivity";
        }

        public static class TrackEvents
        {
            public const string BUMPER_TRIGGER = "BumperTrigger";
            public const string SPEED_BOOST_TRIGGER = "SpeedBoostTrigger";

            public const string WARPSPACE_GATE_BOOSTER_START = "WarpspaceGateBoosterStart";
            public const string WARPSPACE_GATE_BOOSTER_END = "WarpspaceGateBoosterEnd";

            public const string JUMP_TRIGGER = "JumpTrigger";
            public const string JUMP_END_TRIGGER = "JumpEndTrigger";

            public const string LOOP_TRIGGER = "LoopTrigger";

            public const string STATION_TRIGGER = "StationTrigger";

            public const string CRASH_WALL_TRIGGER = "CrashWallTrigger";

            public const string DROPPED_ON_TRACK = "DroppedOnTrack";

            public const string SPIN_TRIGGER = "SpinTrigger";
            public const string SPIN_END_TRIGGER = "SpinEndTrigger";

            public const string SPIN_UPWARD_TRIGGER = "SpinUpwardTrigger";
            public const string SPIN_UPWARD_END_TRIGGER = "SpinUpwardEndTrigger";

            public const string GRIND_TRIGGER = "GrindTrigger";
            public const string GRIND_END_TRIGGER = "GrindEndTrigger";
            public const string GRIND_ANIM_END_TRIGGER = "GrindAnimEndTrigger";

            public const string SKYSCRAPER_TRIGGER = "SkyscraperTrigger";
            public const string SKYSCRAPER_END_TRIGGER = "SkyscraperEndTrigger";

            public const string SNOW_TRIGGER = "SnowTrigger";
            public const string SNOW_END_TRIGGER = "SnowEndTrigger";

            public const string WATER_TRIGGER = "WaterTrigger";
            public const string WATER_END_TRIGGER = "WaterEndTrigger";

            public const string WHIRLPOOL_TUBE_START_TRIGGER = "WhirlpoolTubeTrigger";
            public const string WHIRLPOOL_TUBE_END_TRIGGER = "WhirlpoolTubeEndTrigger";
        }

        public static class TrainEvents
        {
            public const string CRASH_TRIGGER = "CrashTrigger";
            public const string FALL_TRIGGER = "FallTrigger";

            public const string ATTACH_ON_TRACK_EVENT = "AttachOnTrackEvent";
            public const string FACEOFF_EVENT = "FaceOffEvent";
            public const string ATTACH_TRAIN_EVENT = "AttachTrainEvent";
            public const string WHISTLE_EVENT = "WhistleEvent";

            public const string TRAIN_STARTED_MOVING = "TrainStartedMoving";
            public const string TRAIN_STOPPED_MOVING = "TrainStoppedMoving";
        }
    }
}
// ----------------------------------------------------------------------------
// End Global
// ----------------------------------------------------------------------------
