using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as the player runs it, on the shipped scenes, prefabs and maps, for the photo, AR and
/// tutorial jobs; touches go through the device at the places the layout puts things.
/// </summary>
public static partial class TestScene
{
    /// <summary>
    /// The first scene as the start makes it on a device (a tablet unless a screen size is given)
    /// with a fresh save.
    /// </summary>
    public static FlowManager StartGame(int width = 2048, int height = 1536)
    {
        EngineLoop.Reset();
        Screen.width = width;
        Screen.height = height;
        Program.Setup(Directory.CreateTempSubdirectory("game").FullName);
        return FlowManager.Instance;
    }

    /// <summary>
    /// The start after the tutorial, on a map the player saved (a width by depth board holding the
    /// pieces at their tiles), which the game scene opens as the last map played.
    /// </summary>
    public static FlowManager StartOnSavedMap(string id, int width, int depth, params (int tile, string item)[] pieces)
    {
        FlowManager flow = StartGame();
        File.WriteAllText(Path.Combine(Application.persistentDataPath, id + ".json"), Map(width, depth, pieces));
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        SaveManager.Instance.Save("LastSavedBuilderId", id);
        flow.TriggerAction("GO_TO_GAME_SCENE_LOADING");
        StepUntil(() => ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetGameUIController() != null
            && ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE, 10f);
        // The interface settles in.
        EngineLoop.Step(300);
        return flow;
    }

    /// <summary>
    /// The start on a saved map holding a straight; a second straight dragged on shows the AR
    /// button, which takes the map into AR, and the lock button puts it on the floor the device finds.
    /// </summary>
    public static ARController LockMapInAR()
    {
        StartOnSavedMap("MyGrid", 9, 6, (14, "StraightHorizontal"));
        DragTo(InTray("StraightHorizontal").Value, OnBoard(TileOf(15).transform.position));
        EngineLoop.Step(30);
        ARController ar = ARController.Instance;
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton")));
        EngineLoop.Step(30);
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton")));
        return ar;
    }

    /// <summary>
    /// A finger put down, moved across the tray out of it, then to the place, and lifted.
    /// </summary>
    public static void DragTo(Vector2 from, Vector2 to)
    {
        Vector2 across = from + (ToolProvider.GetGameUIController().TrayController.ScrollItemController.IsVertical ? new Vector2(150f, 0f) : new Vector2(0f, 150f));
        s_Device.Play(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} {4} {5}", from.x, from.y, across.x, across.y, to.x, to.y));
    }

    /// <summary>
    /// Where the point of the board is on the screen, through the builder camera.
    /// </summary>
    public static Vector2 OnBoard(Vector3 point)
    {
        return ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.WorldToScreenPoint(point);
    }

    public static Tile TileOf(int index)
    {
        return ToolProvider.GetCurrentBuilderMode().Grid.GetTileFromIndex(index);
    }

    /// <summary>
    /// Where the tray shows the item, if it is there to be dragged.
    /// </summary>
    public static Vector2? InTray(string itemId)
    {
        BuilderScrollItemController scroller = ToolProvider.GetGameUIController().TrayController.ScrollItemController;
        foreach (BuilderDraggableItemContainer container in FieldOf<List<BuilderDraggableItemContainer>>(scroller, "m_BuilderItemContainers"))
        {
            BuilderScrollDataItem item = container != null ? container.ScrollDataItem as BuilderScrollDataItem : null;
            if (item != null && item.ItemId == itemId && item.IsItemAvailable && container.gameObject.activeInHierarchy)
            {
                return OnScreen(container);
            }
        }
        return null;
    }

    /// <summary>
    /// The items the tray offers now.
    /// </summary>
    public static List<string> TrayOffers()
    {
        BuilderScrollItemController scroller = ToolProvider.GetGameUIController().TrayController.ScrollItemController;
        return FieldOf<List<BuilderDraggableItemContainer>>(scroller, "m_BuilderItemContainers")
            .Select(container => container != null ? container.ScrollDataItem as BuilderScrollDataItem : null)
            .Where(item => item != null && InTray(item.ItemId) != null).Select(item => item.ItemId).ToList();
    }

    /// <summary>
    /// The tab of the tray of that type.
    /// </summary>
    public static UIToggleButton Tab(GameEnums.eGridObjectType tray)
    {
        return ToolProvider.GetGameUIController().TrayTabsController.ToggleButtonGroup.m_ToggleBtnList
            .Single(button => button.m_UIButtonID == TrayTabsController.TRAY_ID_TO_BUTTON_ID[tray]);
    }
}
