using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppStore;
using UnityEngine;
using Xunit;

public static partial class TestScene
{
    public const string MAIN_MENU_SCENE = "Scenes/MainMenu";

    #region MainMenu
    /// <summary>
    /// The first scene (the one given, or a new one) on a save past the FTUX, on a device rated
    /// HIGH, with a store that owns nothing. Returns the flow, no view open yet.
    /// </summary>
    public static FlowManager NewMainMenuScene(FlowManager flow = null)
    {
        flow = flow ?? NewFirstScene();
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        typeof(Singleton<WinnableObjectManager>).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        WinnableObjectManager.Instance.LoadWinnableItems();
        TelraTia.Settings.Configurations.UserPreferences.Save("ANDROID_QUALITY", (int)Benchmark.BenchmarkQuality.HIGH);
        return flow;
    }

    /// <summary>
    /// GO_TO_MAIN_MENU from launch: the menu preloads, opens, and its tray comes to rest on an item.
    /// </summary>
    public static MainMenuView OpenMainMenu(FlowManager flow)
    {
        flow.TriggerAction("GO_TO_MAIN_MENU");
        EngineLoop.Step(100);
        MainMenuView view = Assert.IsType<MainMenuView>(flow.CurrentView);
        for (int i = 0; i < 300 && view.BuilderModeTrayController.IsScrolling; i++)
        {
            EngineLoop.Step();
        }
        EngineLoop.Step(10);
        return view;
    }

    /// <summary>
    /// A map as the game saves it: a straight track on a two-tile grid.
    /// </summary>
    public const string MAP_JSON = "{ \"GridWidth\": 2, \"GridDepth\": 1, \"TileIndex1\": { \"SnapObject\": \"StraightHorizontal\", \"ObjectType\": 2, "
        + "\"SnapObjectOrientation\": 0, \"TerrainType\": 1, \"IsTerrainActive\": true }, \"TileIndex2\": { \"SnapObject\": \"None\" }, \"TrainCount\": 0, "
        + "\"RoamingIndexCount\": 0, \"GearSpawnedNumber\": 0 }";

    /// <summary>
    /// A map the player saved: its file and its id in the saved list.
    /// </summary>
    public static void SaveMap(string id)
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, id + ".json"), MAP_JSON);
        List<string> ids = GridLoader.LoadSavedBuilderModeIds();
        ids.Add(id);
        GridLoader.SaveBuilderModeIds(ids);
    }

    /// <summary>
    /// The ids of the menu's tray items, in order.
    /// </summary>
    public static List<string> TrayItems(MainMenuView view)
    {
        return FieldOf<ScrollData>(view.BuilderModeTrayController, "m_ScrollData").ComponentList.ConvertAll(item => item.ItemId);
    }

    #endregion
}
