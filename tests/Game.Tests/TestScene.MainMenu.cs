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
    /// A save past the FTUX on a device rated HIGH, a store that owns nothing, the first scene's managers, and the main
    /// menu's scene and the prefabs its tray loads (tray item, table, room, booklet, store boxes,
    /// builder mode), as the project holds them, in the first scene given or a new one. Returns the
    /// flow, no view open yet.
    /// </summary>
    public static FlowManager NewMainMenuScene(FlowManager flow = null)
    {
        flow = flow ?? NewFirstScene();
        InAppStore.Instance.UpdateStore();
        WinnableObjectManager.Instance.LoadWinnableItems();
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        TelraTia.Settings.Configurations.UserPreferences.Save("ANDROID_QUALITY", (int)Benchmark.BenchmarkQuality.HIGH);
        ToolProvider.ClearAllBuilderMode();
        ToolProvider.SelectedBuilderModeId = string.Empty;

        new GameObject("PauseManager").AddComponent<PauseManager>();
        new GameObject("StaticUIController").AddComponent<StaticUIController>();

        GameObject menu = new GameObject("Scenes");
        menu.SetActive(false);
        MainMenuView view = Child(menu, "MainMenu", true).AddComponent<MainMenuView>();
        GameObject ui = Child(view.gameObject, "m_MainMenuUIController", true);
        MainMenuUIController controller = ui.AddComponent<MainMenuUIController>();
        Set(controller, "m_ShowcasePlayButton", Child(ui, "m_ShowcasePlayButton", true).AddComponent<IconedActionButton>());
        Set(view, "m_MainMenuUIController", Scaffold(controller));
        Scaffold(view);
        BuilderModeTrayController tray = view.BuilderModeTrayController;
        Set(tray, "m_FixedPadding", 512f);
        tray.BeginClippingPoint.position = Vector3.left * 512f;
        tray.EndClippingPoint.position = Vector3.right * 512f;
        Seed(MAIN_MENU_SCENE, typeof(GameObject), view.gameObject);

        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        BuilderModeTrayDataItem item = NewTrayDataItem(Child(prefabs, "IpadBuilderModeTrayDataItem", true));
        Seed("Prefabs/BuilderModeTray/IpadBuilderModeTrayDataItem", typeof(BuilderModeTrayDataItem), item);
        ScaffoldPrefab<ColorRampBlendHandler>("Prefabs/BuilderModeTray/Table");
        RoomPrefab();
        ScaffoldPrefab<BuilderTrayHighlights>("Prefabs/ParticleEffects/Blueprint_Highlight");
        Booklet booklet = ScaffoldPrefab<Booklet>("Prefabs/Booklet/Booklets/BaseBooklet");
        Child(FieldOf<Transform>(booklet, "m_BookletFrontSide").gameObject, "Cover", true).AddComponent<MeshRenderer>();
        foreach (TelraTia.PackDefinitionModule.Pack pack in TelraTia.PackDefinitionModule.PackDefinition.Instance.Packs)
        {
            Seed(Global.MainMenuStoreInfo.GetStoreBoxFolderPath(pack.Name), typeof(GameObject), ScaffoldPrefab<Box>(pack.Name).gameObject);
        }
        BuilderModePrefab();
        return flow;
    }

    /// <summary>
    /// A tray data item as its prefab holds it: a container, a table anchor and a collider for each
    /// kind (builder mode, store box, mini box, booklet) on the object a tray container displays.
    /// </summary>
    public static BuilderModeTrayDataItem NewTrayDataItem(GameObject root)
    {
        BuilderModeTrayDataItem item = root.AddComponent<BuilderModeTrayDataItem>();
        item.m_ToBeDisplayed = Child(root, "Display", true);
        foreach (string kind in new[] { "BuilderMode", "StoreBox", "StoreMiniBox", "Booklet" })
        {
            Set(item, "m_" + kind + "Container", Child(item.m_ToBeDisplayed, kind, true).transform);
            Set(item, "m_" + kind + "TableAnchor", Child(item.m_ToBeDisplayed, kind + "Table", true).transform);
            Set(item, "m_" + kind + "Collider", item.m_ToBeDisplayed.AddComponent<BoxCollider>());
        }
        return item;
    }

    /// <summary>
    /// The room the menu's tray and the store stand in, its scrolling wallpaper's renderers each
    /// with a factor.
    /// </summary>
    public static void RoomPrefab()
    {
        RoomEnvironmentHandler room = ScaffoldPrefab<RoomEnvironmentHandler>("Prefabs/BuilderModeTray/RoomBG");
        Set(room.ScrollerTextureOffsetter, "m_ConversionFactors", FieldOf<List<Renderer>>(room.ScrollerTextureOffsetter, "m_Renderers").ConvertAll(r => 0.001f));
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
