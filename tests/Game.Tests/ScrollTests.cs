using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// The scroll lists: the main-menu tray of maps and packs, and the builder trays items are
/// dragged out of.
/// </summary>
public class ScrollTests
{
    [Fact]
    public void
    MainMenuTraySnapsToTheItemNearestWhereTheSwipeLeftIt()
    {
        BuilderModeTrayController tray = NewMainMenuTray(new[] { "COUNTRYSIDE", "AQUA_PARK", "SPOOKY_FOREST", "CITY_BLOCK" });
        List<string> snapped = new List<string>();
        tray.m_OnSnapped += snapped.Add;

        // A swipe 1100 pixels to the left on a tray of 512 pixels per item is let go nearest the
        // third box; the swipe's speed would carry it further.
        Swipe(-1100f);

        Assert.Equal(new[] { "SPOOKY_FOREST" }, snapped);
        Assert.Equal("SPOOKY_FOREST", tray.SelectedItemId);
        Assert.Equal(tray.CenterPoint.position.x, tray.SelectedItem.transform.position.x);
        Assert.Same(tray.SelectedItem, tray.GetSelectedComponent().m_ToBeDisplayed.transform.parent.gameObject);
    }

    [Fact]
    public void
    ShortSwipeOnTheSnappedMainMenuTrayMovesItOneItemPastTheThreshold()
    {
        BuilderModeTrayController tray = NewMainMenuTray(new[] { "COUNTRYSIDE", "AQUA_PARK", "SPOOKY_FOREST" });
        List<string> snapped = new List<string>();
        tray.m_OnSnapped += snapped.Add;

        // 20 pixels is under the menu's threshold: the tray goes back. 100 is over it, though far
        // nearer the first box: the tray goes on to the next one.
        Swipe(-20f);
        Swipe(-100f);

        Assert.Equal(new[] { "COUNTRYSIDE", "AQUA_PARK" }, snapped);
        Assert.Equal("AQUA_PARK", tray.SelectedItemId);
    }

    [Fact]
    public void
    ItemDraggedUpOutOfTheTrackTrayBecomesTheGridPieceOfItsId()
    {
        BuilderScrollItemController trayScroller = NewTrackTray();
        BuilderDraggableItemContainer container = trayScroller.ItemContainers[1].GetComponent<BuilderDraggableItemContainer>();

        // The finger on the second item goes up, across the tray, past the drag tolerance; the
        // container takes the touches as the TouchManager hands them.
        Vector2 finger = new Vector2(500f, 100f);
        Assert.True(container.OnTouchBegan(new TouchEvent { position = finger }));
        container.OnTouchMoved(new TouchEvent { position = finger + new Vector2(0f, 60f), deltaPosition = new Vector2(0f, 60f) });

        Assert.Equal("TopRightTurn", container.m_ItemId);
        Assert.Equal("TopRightTurn", container.DraggedGridObject.name);
        Assert.Same(container.transform, container.DraggedGridObject.transform.parent);
        // A copy showing the same item has taken its place in the tray.
        ItemContainer copy = trayScroller.ItemContainers[1].GetComponent<ItemContainer>();
        Assert.NotSame(container, copy);
        Assert.Equal("TopRightTurn", copy.m_ItemId);
        Assert.Same(copy.transform, copy.ScrollDataItem.m_ToBeDisplayed.transform.parent);
    }

    #region Scene

    /// <summary>
    /// A finger across the screen's middle, above the tray's items, in steps of at most 100 pixels
    /// a frame; then the tray is left a second to settle.
    /// </summary>
    private static void
    Swipe(float distance)
    {
        Vector2 finger = new Vector2(Screen.width / 2f, Screen.height / 2f + 200f);
        Input.QueueTouch(0, finger, TouchPhase.Began);
        EngineLoop.Step();
        for (float moved = 0f; moved != distance; )
        {
            float step = Mathf.Clamp(distance - moved, -100f, 100f);
            moved += step;
            finger.x += step;
            Input.QueueTouch(0, finger, TouchPhase.Moved);
            EngineLoop.Step();
        }
        Input.QueueTouch(0, finger, TouchPhase.Ended);
        EngineLoop.Step(30);
    }

    /// <summary>
    /// An empty scene with an interface camera of one unit per pixel and the touch manager.
    /// </summary>
    private static void
    NewScene()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("scroll").FullName;
        GameObject cameras = new GameObject("CameraManager");
        cameras.AddComponent<CameraManager>();
        Camera guiCamera = Child(cameras, CameraManager.GUI_CAMERA_NAME, true).AddComponent<Camera>();
        guiCamera.orthographic = true;
        guiCamera.orthographicSize = Screen.height / 2f;
        guiCamera.transform.position = new Vector3(0f, 0f, -500f);
        new GameObject("TouchManager").AddComponent<CustomTouchManager>();
    }

    /// <summary>
    /// The main menu's tray as its scene holds it, listing the packs as store boxes on their
    /// tables, 512 pixels apart.
    /// </summary>
    private static BuilderModeTrayController
    NewMainMenuTray(string[] packs)
    {
        NewScene();

        GameObject root = new GameObject("BuilderModeTray");
        root.SetActive(false);
        BuilderModeTrayController tray = root.AddComponent<BuilderModeTrayController>();
        BuilderModeScrollData scrollData = Child(root, "ScrollData", true).AddComponent<BuilderModeScrollData>();
        GameObject touchArea = Child(root, "TouchController", true);
        BoxCollider touchCollider = touchArea.AddComponent<BoxCollider>();
        touchCollider.size = new Vector3(2048f, 600f, 10f);
        touchArea.AddComponent<ScrollTouchController>();
        Set(tray, "m_ScrollData", scrollData);
        Set(tray, "m_TouchControllerCollider", touchCollider);
        root.SetActive(true);
        tray.FixedPadding = 512f;

        GameObject table = new GameObject("Table");
        table.SetActive(false);
        ColorRampBlendHandler carpet = table.AddComponent<ColorRampBlendHandler>();
        Set(carpet, "m_Renderer", table.AddComponent<MeshRenderer>());
        Set(carpet, "m_Material", new Material((Shader)null));
        Seed("Prefabs/BuilderModeTray/Table", typeof(ColorRampBlendHandler), carpet);
        foreach (string pack in packs)
        {
            GameObject itemRoot = new GameObject("BuilderModeTrayDataItem");
            itemRoot.SetActive(false);
            BuilderModeTrayDataItem dataItem = NewTrayDataItem(itemRoot);
            itemRoot.SetActive(true);
            dataItem.InitializeWithStoreBox(pack);
            dataItem.transform.SetParent(scrollData.transform);
            scrollData.ComponentList.Add(dataItem);
        }
        scrollData.Initialization(true);
        tray.ResetScrollController();
        return tray;
    }

    /// <summary>
    /// The builder's track tray as the game scene holds it, over a current builder mode, filled the
    /// way its Tray fills it.
    /// </summary>
    private static BuilderScrollItemController
    NewTrackTray()
    {
        NewScene();
        SaveManager.Instance.Save("FTUX_COMPLETED", true);

        GameObject modeRoot = new GameObject("BuilderMode");
        modeRoot.SetActive(false);
        BuilderMode builderMode = modeRoot.AddComponent<BuilderMode>();
        TrainController trainController = modeRoot.AddComponent<TrainController>();
        Set(trainController, "m_SpeedController", modeRoot.AddComponent<SpeedController>());
        GridLoader gridLoader = modeRoot.AddComponent<GridLoader>();
        Set(gridLoader, "m_BuilderMode", builderMode);
        Set(builderMode, "m_GridLoader", gridLoader);
        Set(builderMode, "m_TrainController", trainController);
        modeRoot.SetActive(true);
        ToolProvider.SetCurrentBuilderMode(builderMode);
        ToolProvider.GridPainter = Child(modeRoot, "GridPainter", false).AddComponent<GridPainter>();

        GameObject ui = new GameObject("GameUI");
        ui.SetActive(false);
        GameUIController gameUI = ui.AddComponent<GameUIController>();
        TrayController trayController = ui.AddComponent<TrayController>();
        // The tray panel's showing and hiding are left out: it only needs to hold its scroller.
        Tray tray = Child(ui, "Tray", false).AddComponent<Tray>();
        Set(trayController, "m_Tray", tray);
        Set(gameUI, "m_TrayController", trayController);
        Set(gameUI, "m_GotoNavigationModeCameraBehaviour", ui.AddComponent<InterCameraTransitionBehaviour>());
        Set(gameUI, "m_GotoBuilderModeCameraBehaviour", ui.AddComponent<InterCameraTransitionBehaviour>());

        GameObject scroller = Child(ui, "ScrollItemController", true);
        BuilderScrollItemController trayScroller = scroller.AddComponent<BuilderScrollItemController>();
        BuilderTrayItemManager manager = Child(scroller, "TrayItemManager", true).AddComponent<BuilderTrayItemManager>();
        manager.GridObjectPath = Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRACK].PrefabFolderPath;
        Set(trayScroller, "m_ItemContainersManager", manager);
        Set(trayScroller, "m_ScrollData", Child(scroller, "ScrollData", true).AddComponent<ScrollData>());
        Set(trayScroller, "m_AppearingParticlesSystemLoader", scroller.AddComponent<ResourceAssetLoader.Loader>());
        foreach (string limit in new[] { "Begin", "End" })
        {
            GameObject point = Child(scroller, limit, true);
            Set(trayScroller, "m_" + limit + "ClippingPoint", point.transform);
            RepositionToResizeCam screenEdge = point.AddComponent<RepositionToResizeCam>();
            Set(screenEdge, "m_ViewportPosition", new Vector2(limit == "Begin" ? 0f : 1f, 0.5f));
            Set(trayScroller, "m_" + (limit == "Begin" ? "Left" : "Right") + "LimitRepositionToCam", screenEdge);
        }
        Set(trayScroller, "m_DataItemPrefab", NewTrayItemPrefab());
        Set(tray, "m_ScrollItemController", trayScroller);
        ui.SetActive(true);
        ToolProvider.SetGameUIController(gameUI);

        BudgeSpriteAtlasData atlas = ScriptableObject.CreateInstance<BudgeSpriteAtlasData>();
        atlas.Sprites.AddRange(new[] { "StraightHorizontal", "TopRightTurn", "TopLeftTurn" });
        trayScroller.PopulateScrollData(atlas);
        // As when the tray panel has finished opening.
        TrayController.CanDragOutBuilderItem = true;
        EngineLoop.Step();
        return trayScroller;
    }

    /// <summary>
    /// The builder tray's data item prefab: an icon with its collider and a lock under the object
    /// a tray container displays.
    /// </summary>
    private static BuilderScrollDataItem
    NewTrayItemPrefab()
    {
        GameObject root = new GameObject("BuilderScrollDataItem");
        root.SetActive(false);
        BuilderScrollDataItem prefab = root.AddComponent<BuilderScrollDataItem>();
        prefab.m_ToBeDisplayed = Child(root, "Visual", true);
        GameObject icon = Child(prefab.m_ToBeDisplayed, "Icon", true);
        icon.AddComponent<MeshRenderer>();
        Set(prefab, "m_IconSprite", icon.AddComponent<BudgeSprite>());
        Set(prefab, "m_IconSpriteCollider", icon.AddComponent<BoxCollider>());
        GameObject lockIcon = Child(prefab.m_ToBeDisplayed, "Lock", true);
        lockIcon.AddComponent<MeshRenderer>();
        Set(prefab, "m_LockSprite", lockIcon.AddComponent<BudgeSprite>());
        return prefab;
    }

    #endregion
}
