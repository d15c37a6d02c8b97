using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TelraTia.Extensions;
using UnityEngine;
using Xunit;

public static partial class TestScene
{
    #region Progress
    /// <summary>
    /// The player's map as the game saves it: a loop round a 3 by 2 board, an engine on its lower
    /// straight heading left.
    /// </summary>
    public const string LOOP_MAP = "{\"GridWidth\":3,\"GridDepth\":2,"
        + "\"TileIndex1\":{\"SnapObject\":\"TopRightTurn\",\"SnapObjectOrientation\":0},\"TileIndex2\":{\"SnapObject\":\"StraightHorizontal\",\"SnapObjectOrientation\":0},"
        + "\"TileIndex3\":{\"SnapObject\":\"TopLeftTurn\",\"SnapObjectOrientation\":0},\"TileIndex4\":{\"SnapObject\":\"BottomRightTurn\",\"SnapObjectOrientation\":0},"
        + "\"TileIndex5\":{\"SnapObject\":\"StraightHorizontal\",\"SnapObjectOrientation\":0},\"TileIndex6\":{\"SnapObject\":\"BottomLeftTurn\",\"SnapObjectOrientation\":0},"
        + "\"RoamingIndexCount\":0," + LOOP_TRAIN + "}";

    /// <summary>
    /// The loop map's engine, on its lower straight heading left.
    /// </summary>
    public const string LOOP_TRAIN = "\"TrainCount\":1,\"TrainIndex0\":{\"TrainObjectType\":\"LorvoliaClassic\",\"TrainId\":\"LORVOLIA_CLASSIC\","
        + "\"TrainPosX\":1,\"TrainPosY\":0,\"TrainPosZ\":1,\"TrainRotationY\":270}";

    /// <summary>
    /// The game as the start makes it, on a device without AR and a save past the tutorial whose
    /// blueprint shots are taken, the items won and the map (if any) the last one played; no view
    /// open yet.
    /// </summary>
    public static FlowManager NewGame(string map, params string[] won)
    {
        EngineLoop.Reset();
        Program.Setup(Directory.CreateTempSubdirectory("progress").FullName);
        DeviceWithoutAR();
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        foreach (string blueprint in Global.Blueprints.BlueprintIds)
        {
            SaveManager.Instance.Save(blueprint + FirstInstallView.BLUEPRINT_SCREENSHOT_SAVED, true);
        }
        if (map != null)
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "MyGrid.json"), map);
            SaveManager.Instance.Save("SavedBuilderModeData", "MyGrid,");
            SaveManager.Instance.Save("LastSavedBuilderId", "MyGrid");
        }
        Win(won);
        return FlowManager.Instance;
    }

    /// <summary>
    /// Saves the items as won and reloads the winnable items, as a later start would see them.
    /// </summary>
    public static void Win(params string[] items)
    {
        foreach (string item in items)
        {
            GenericFunctions.SaveUnlockedItem(item);
        }
        WinnableObjectManager.Instance.LoadWinnableItems();
    }

    /// <summary>
    /// Saves every reward of every pack as won: all blueprints' pieces and the other items.
    /// </summary>
    public static void WinEverything()
    {
        foreach (List<string> requirements in Global.Blueprints.BlueprintsRequirements.Values)
        {
            requirements.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
        }
        Global.Blueprints.NonBlueprintItems.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
    }

    /// <summary>
    /// In the main menu, the player taps its arrows until the item is the chosen one, then its
    /// play button, and the game scene's intro ends.
    /// </summary>
    public static BuilderView PlayFromMenu(MainMenuView menu, string item)
    {
        MainMenuUIController ui = FieldOf<MainMenuUIController>(menu, "m_MainMenuUIController");
        BuilderModeTrayController tray = menu.BuilderModeTrayController;
        for (int i = 0; i < 10 && tray.ScrollData.GetIndex(item) != tray.CurrentDataItemIndex; i++)
        {
            Tap(FieldOf<UIButton>(ui, tray.ScrollData.GetIndex(item) < tray.CurrentDataItemIndex ? "m_AutoScrollLeft" : "m_AutoScrollRight"), 90);
        }
        Tap(FieldOf<UIButton>(ui, "m_PlayButton"), 300);
        return Assert.IsType<BuilderView>(FlowManager.Instance.CurrentView);
    }

    /// <summary>
    /// The player pushes the game scene's speed lever up: the engines run.
    /// </summary>
    public static void PushSpeedLever(BuilderView game)
    {
        Vector2 lever = OnScreen(game.GetComponentInChildren<SpeedLever>().GetComponentInChildren<Collider>(), CameraManager.Instance.GUICamera);
        Swipe(lever - new Vector2(0f, 100f), lever + new Vector2(0f, 100f));
    }

    /// <summary>
    /// The player's finger taps where the screen shows the part (its collider, or the first one
    /// below it), then the frames go by.
    /// </summary>
    public static void Tap(Component part, int frames)
    {
        Collider collider = part as Collider ?? part.GetComponentInChildren<Collider>();
        Vector2 at = OnScreen(collider, CameraManager.Instance.GUICamera);
        Tap(at);
        EngineLoop.Step(frames);
    }

    /// <summary>
    /// The player drags the tray's item onto the board's tile.
    /// </summary>
    public static void DragFromTray(string item, int tile)
    {
        ItemContainer container = ToolProvider.GetGameUIController().TrayController.GetComponentsInChildren<ItemContainer>().First(c => c.m_ItemId == item);
        Vector2 from = OnScreen(container.GetComponentsInChildren<Collider>().First(c => c.enabled), CameraManager.Instance.GUICamera);
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        Vector2 to = map.BuilderCamera.Camera.WorldToScreenPoint(map.Grid.GetTileFromIndex(tile).transform.position);
        Swipe(from, to);
        EngineLoop.Step(30);
    }

    /// <summary>
    /// The player taps the collection's reward bag open (four taps), then, once the reward is
    /// shown, its showcase's exit button.
    /// </summary>
    public static void OpenBag(Collection collection)
    {
        Bag bag = collection.GetComponentsInChildren<Bag>().Single();
        for (int i = 0; i < 4; i++)
        {
            Tap(bag, 20);
        }
        StepUntil(() => ShowcaseManager.Instance.IsShowcasing, 5f);
        CollectionShowcase showcase = ShowcaseManager.Instance.GetComponentsInChildren<CollectionShowcase>().First(s => s.IsShowcasing);
        Tap(FieldOf<UIButton>(showcase, "m_Button"), 30 * 5);
    }

    /// <summary>
    /// Where the camera shows the collider's centre on the screen.
    /// </summary>
    private static Vector2 OnScreen(Collider collider, Camera camera)
    {
        return camera.WorldToScreenPoint(collider.bounds.center);
    }

    #endregion
}
