/*
 * Drives the game scene end to end with simulated touches and frame steps. Each test starts from a
 * new flow or builder made by TestScene helpers, acts on screen positions of tiles, tray icons or
 * UI buttons, then steps the engine loop. It then checks builder state, tray state, UI mode and
 * the JSON files under Application.persistentDataPath. Tests about keeping data call NewGameFlow
 * again with the same data path, so a second launch reads what the first one wrote. The private
 * helpers at the end read the tray's items in order, find an item's container by id, tell whether
 * an item lies between the tray's clipping points, and tap a tray tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Building jobs in the game scene: entering and leaving it (J12), the tray (J13), placing pieces
/// (J14) and trains (J15), the bin (J16), painting (J17), the camera (J18), saving grids (J19).
/// </summary>
public class BuildingJobTests
{
    [Fact]
    public void GameSceneOpensTheSavedBuilderAndReturnSavesItAndGoesToTheMainMenu()
    {
        // J12
        FlowManager flow = NewGameFlow();
        // Sets the id the scene opens with, so the builder comes up as "MyGrid"; the file checked
        // below is named after this id.
        SaveManager.Instance.Save("LastSavedBuilderId", "MyGrid");
        BuilderView view = OpenGameScene(flow);
        GameUIController ui = ToolProvider.GetGameUIController();
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Assert.Equal("MyGrid", builderMode.ID);
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
        Assert.Empty(builderMode.SnapGridObjects);
        // Puts something on the grid, so the return has a change to write; the check of
        // MyGrid.json below looks for this piece's id.
        Drop(builderMode, "StraightHorizontal", TRACKS, 2);

        // FieldOf reads the private button by its field name, so renaming m_Button in the return
        // panel breaks this test.
        Touch(OnScreen(FieldOf<UIButton>(ui.ReturnPanel, "m_Button")));
        // With the stub's fixed 1/30 s frame, 30 steps give the return action one second of game
        // time to run.
        EngineLoop.Step(30);

        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
        // Checked with == rather than Assert.Null, so a view the engine has destroyed counts as
        // gone through UnityEngine.Object's equality operator.
        Assert.True(view == null);
        string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "MyGrid.json"));
        Assert.Contains("StraightHorizontal", saved);

        // The next launch opens the saved grid.
        NewGameFlow(dataPath: Application.persistentDataPath);
        OpenGameScene(FlowManager.Instance);
        builderMode = ToolProvider.GetCurrentBuilderMode();
        Assert.Equal("MyGrid", builderMode.ID);
        // Tile 2 is where the piece was dropped before the return.
        Assert.Equal("StraightHorizontal", builderMode.Grid.GetTileFromIndex(2).SnappedObject.ObjectID);
    }

    [Fact]
    public void TabTapChangesTheTrayWhereALockedEngineStaysLocked()
    {
        // J13
        FlowManager flow = NewGameFlow();
        OpenGameScene(flow);
        GameUIController ui = ToolProvider.GetGameUIController();
        Assert.Equal(GameEnums.eGridObjectType.TRACK, ui.CurrentTrayID);
        Assert.Equal("StraightHorizontal", TrayItems()[0].ItemId);

        TapTab(GameEnums.eGridObjectType.TRAIN);

        Assert.Equal(GameEnums.eGridObjectType.TRAIN, ui.CurrentTrayID);
        // Skins not won are left out; the classic engines of packs not bought are shown locked, last.
        Assert.Equal(new[] { "LorvoliaClassic", "LorvoliaSpooky", "PercyClassic", "VictorClassic", "SpencerClassic", "JamesClassic", "GordonClassic",
            "HiroClassic", "MillieClassic", "TobyClassic", "IronBertClassic" }, TrayItems().ConvertAll(item => item.ItemId));
        // Index 2 is PercyClassic in the list above, the first of the classic engines shown
        // locked.
        Assert.True(FieldOf<bool>(TrayItems()[2], "m_IsLocked"));

        // The container refuses a touch on an engine locked in the store.
        Touch(OnScreen(TrayContainer("PercyClassic")));
        EngineLoop.Step(5);

        Assert.Empty(ToolProvider.GetCurrentBuilderMode().TrainController.TrainsOnGrid);
    }

    [Fact]
    public void EveryItemOfEachTrayIsBroughtInBySwipesStartedOnOrBetweenItsIcons()
    {
        // J13
        OpenGameScene(NewGameFlow());
        // The scroll controller whose Axis, current index and clipping points decide when an item
        // counts as shown.
        BuilderScrollItemController tray = ToolProvider.GetGameUIController().TrayController.ScrollItemController;
        foreach (GameEnums.eGridObjectType type in new[] { GameEnums.eGridObjectType.TRAIN, GameEnums.eGridObjectType.TRACK,
            GameEnums.eGridObjectType.STUNT, GameEnums.eGridObjectType.TOY, GameEnums.eGridObjectType.TERRAIN })
        {
            TapTab(type);
            for (int index = 0; index < TrayItems().Count; index++)
            {
                string itemId = TrayItems()[index].ItemId;
                // At most 8 swipes per item, stopping as soon as InTray finds it between the
                // clipping points.
                for (int i = 0; i < 8 && !InTray(tray, itemId); i++)
                {
                    // Along towards the item: on the trains' tray from its middle, whatever icon is
                    // there (a locked engine), on the others from half way between the two icons
                    // nearest it.
                    List<Vector2> icons = new List<Vector2>(Array.ConvertAll(tray.GetComponentInParent<TrayController>().GetComponentsInChildren<BuilderDraggableItemContainer>(), OnScreen));
                    icons.Sort((a, b) => Vector2.Distance(a, OnScreen(tray)).CompareTo(Vector2.Distance(b, OnScreen(tray))));
                    // For example, nearest icons at x 400 and 600 give a start at x 500, in the
                    // gap between them rather than on an icon.
                    Vector2 from = type == GameEnums.eGridObjectType.TRAIN ? OnScreen(tray) : (icons[0] + icons[1]) / 2f;
                    // The sign picks the direction: an item before the current index, such as
                    // index 1 with current 4, gets +400 along the axis; an item at or after it
                    // gets -400.
                    Touch(from, from + (Vector2)tray.Axis * (index < tray.CurrentDataItemIndex ? 400f : -400f));
                    EngineLoop.Step(30);
                }
                // The item id is the failure message, naming the item that never came into view.
                Assert.True(InTray(tray, itemId), itemId);
            }
        }

        // After all the scrolling, a drag out of the toy tray must still place exactly one free
        // toy.
        DragFromTray(GameEnums.eGridObjectType.TOY, "Cottage1", 6);
        Assert.Equal("Cottage1", Assert.Single(ToolProvider.GetCurrentBuilderMode().FreeGridObjects).ObjectID);
    }

    [Fact]
    public void PieceDraggedFromTheTrayOntoATileSnapsThere()
    {
        // J14
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();

        Vector2 item = OnScreen(TrayContainer("StraightVertical"));
        // The touch runs from the icon, 100 pixels up, then on to tile 6.
        Touch(item, item + new Vector2(0f, 100f), TileOnScreen(6));
        EngineLoop.Step(2);

        GridObject piece = builderMode.Grid.GetTileFromIndex(6).SnappedObject;
        Assert.Equal("StraightVertical", piece.ObjectID);
        // The dropped piece is the only snapped object.
        Assert.Equal(new[] { piece }, builderMode.SnapGridObjects);
        Assert.True(builderMode.HasBuilderModeChanged);
        // The tray keeps the item.
        Assert.NotNull(TrayContainer("StraightVertical"));
    }

    [Fact]
    public void ToyDraggedFromItsTrayStandsOnItsTileAndATapTurnsItWhichTheMapKeeps()
    {
        // J14, J19
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();

        DragFromTray(GameEnums.eGridObjectType.TOY, "RoundTree", 6);
        GridObject toy = Assert.Single(builderMode.FreeGridObjects);
        // A toy is a free object, yet it still records the tile it stands on.
        Assert.Equal(6, toy.AssociatedTile.TileIndex);
        Touch(TileOnScreen(6));
        EngineLoop.Step(30);

        // One tap turns the toy by 45 degrees about y; checked to one decimal place.
        Assert.Equal(45f, toy.transform.eulerAngles.y, 1);

        // On a later visit a tap is all that changes; the map keeps the turn.
        LeaveAndComeBack();
        Touch(TileOnScreen(6));
        EngineLoop.Step(30);
        LeaveAndComeBack();
        Assert.Equal(90f, Assert.Single(ToolProvider.GetCurrentBuilderMode().FreeGridObjects).transform.eulerAngles.y, 1);
    }

    [Fact]
    public void EngineTappedInTheTrainTrayGoesOnTheTrackUpToThree()
    {
        // J15
        FlowManager flow = NewGameFlow();
        // Saving true under these skin ids makes them available, so the trains' tray holds four
        // Lorvolia engines rather than the two listed in the J13 test.
        foreach (string skin in new[] { "LorvoliaHero", "LorvoliaAquatic" })
        {
            SaveManager.Instance.Save(skin, true);
        }
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        // Two runs of straight track, tiles 1 to 4 and 9 to 12.
        foreach (int tile in new[] { 1, 2, 3, 4, 9, 10, 11, 12 })
        {
            Drop(builderMode, "StraightHorizontal", TRACKS, tile);
        }
        TapTab(GameEnums.eGridObjectType.TRAIN);

        // Four engines are tapped, but the check below expects only the first three on the track.
        foreach (string engine in new[] { "LorvoliaClassic", "LorvoliaSpooky", "LorvoliaHero", "LorvoliaAquatic" })
        {
            Touch(OnScreen(TrayContainer(engine)));
            EngineLoop.Step(30);
        }

        TrainController trains = builderMode.TrainController;
        Assert.Equal(new[] { GameEnums.eEngineId.LORVOLIA_CLASSIC, GameEnums.eEngineId.LORVOLIA_SPOOKY, GameEnums.eEngineId.LORVOLIA_HERO },
            trains.EnginesOnTrackIds);
        // They run to and fro between the bumpers: on a path whenever none is turning round.
        for (int i = 0; i < 60 && trains.TrainsOnTrack.Exists(train => train.CurrentState == BasicTrain.eTrainState.TURN); i++)
        {
            EngineLoop.Step();
        }
        Assert.All(trains.TrainsOnTrack, train => Assert.NotNull(train.CurrentTrackPath));
    }

    [Fact]
    public void PlacedPieceReleasedOverTheBinIsDeleted()
    {
        // J16
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GridObject piece = Drop(builderMode, "StraightHorizontal", TRACKS, 6);
        // Cleared so the check at the end proves the deletion set it again.
        builderMode.HasBuilderModeChanged = false;

        // 100 pixels in from the right edge and 100 up from the bottom of the screen.
        Vector2 bin = new Vector2(Screen.width - 100f, 100f);
        // The finger stays down here, because the Ended phase is queued on its own below, so the
        // bin and the hidden tray can be checked while the piece is held.
        Drag(TileOnScreen(6), bin);
        Assert.True(ToolProvider.GetGameUIController().IsGarbageActive);
        Assert.True(ToolProvider.GetGameUIController().TrayController.IsHidden);
        Input.QueueTouch(0, bin, TouchPhase.Ended);
        EngineLoop.Step(10);

        // Compared with == so a destroyed piece counts as gone.
        Assert.True(piece == null);
        Assert.Null(builderMode.Grid.GetTileFromIndex(6).SnappedObject);
        Assert.Empty(builderMode.SnapGridObjects);
        Assert.True(builderMode.HasBuilderModeChanged);
        Assert.False(ToolProvider.GetGameUIController().IsGarbageActive);
    }

    [Fact]
    public void FingerDraggedOverTilesPaintsTheirTerrainWhichIsSaved()
    {
        // J17
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Drop(builderMode, "StraightHorizontal", TRACKS, 6);
        // The terrain tray opens on water.
        TapTab(GameEnums.eGridObjectType.TERRAIN);
        // Opening the terrain tab alone turns the painter on.
        Assert.True(ToolProvider.GridPainter.IsPainterActive);

        // The painter draws a little up and left of the finger.
        Vector2 offset = new Vector2(45f, -50f);
        Touch(TileOnScreen(5) + offset, TileOnScreen(8) + offset);
        // The pause is what writes the grid file read below.
        EngineLoop.SendApplicationPause(true);

        for (int tile = 5; tile <= 8; tile++)
        {
            // Tiles 5 to 8 all become water, including tile 6, which keeps its track piece.
            Assert.Equal(GameEnums.eTerrainType.WATER, builderMode.Grid.GetTileFromIndex(tile).SnappedObject.TerrainComponent.TerrainType);
        }
        Assert.Equal("StraightHorizontal", builderMode.Grid.GetTileFromIndex(6).SnappedObject.ObjectID);
        // Tile 1 lies outside the stroke, so it gets no terrain.
        Assert.Null(builderMode.Grid.GetTileFromIndex(1).SnappedObject);
        Hashtable saved = (Hashtable)TelraTia.JsonUtilities.SolnoLin.jsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, builderMode.ID + ".json")));
        // Each tile is saved under the key "TileIndex" plus its index; Convert.ToInt32 takes
        // whatever numeric type the decoder gives.
        Assert.Equal((int)GameEnums.eTerrainType.WATER, Convert.ToInt32(((Hashtable)saved["TileIndex6"])["TerrainType"]));
    }

    [Fact]
    public void PinchZoomsBetweenItsLimitsAndShowcaseGoesAndComesBack()
    {
        // J18
        FlowManager flow = NewGameFlow();
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Drop(builderMode, "StraightHorizontal", TRACKS, 6);
        // Four seconds for the camera to settle after the drop.
        EngineLoop.Step(120);
        Transform camera = builderMode.BuilderCamera.Camera.transform;
        // The camera looks down at 68 degrees from its zoom distance: 4 close in, 12 for the full view.
        float sin = Mathf.Sin(68f * Mathf.Deg2Rad);
        Assert.Equal(4f * sin, camera.position.y, 2);

        // A finger dragged over empty board, left or right, moves the camera against it.
        float x = camera.position.x;
        // A drag 200 pixels to the left must move the camera more than 0.5 to the right; the next
        // drag checks the other way.
        Touch(TileOnScreen(8), TileOnScreen(8) - new Vector2(200f, 0f));
        EngineLoop.Step(60);
        Assert.True(camera.position.x > x + 0.5f);
        x = camera.position.x;
        Touch(TileOnScreen(8), TileOnScreen(8) + new Vector2(200f, 0f));
        EngineLoop.Step(60);
        Assert.True(camera.position.x < x - 0.5f);

        // Two fingers above the board's pieces.
        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height * 0.9f);
        // Fingers closing from 900 to 100 pixels apart must stop at the far limit of 12; spreading
        // from 200 to 1800 must stop at the near limit of 4.
        Pinch(centre, 900f, 100f);
        EngineLoop.Step(60);
        Assert.Equal(12f * sin, camera.position.y, 2);
        Pinch(centre, 200f, 1800f);
        EngineLoop.Step(60);
        Assert.Equal(4f * sin, camera.position.y, 2);

        GameUIController ui = ToolProvider.GetGameUIController();
        // An engine on the track gives the train buttons panel the button whose position is
        // recorded below.
        PlaceEngine(6);
        EngineLoop.Step(30);
        UIButton showcaseButton = FieldOf<UIButton>(FieldOf<ShowcaseUIHandler>(ui, "m_ShowcaseUIHandler"), "m_ShowcaseButton");
        // The positions are taken in build mode, before the showcase hides the tray and tabs.
        Vector2 showcase = OnScreen(showcaseButton);
        Vector2 tab = OnScreen(ui.TrayTabsController.ToggleButtonGroup.m_ToggleBtnList[TrayTabsController.TRAY_ID_TO_BUTTON_ID[GameEnums.eGridObjectType.TRACK]]);
        Vector2 train = OnScreen(FieldOf<UIButton>(FieldOf<List<TrainButtonsPanel>>(ui.TrainButtonsPanelController, "m_TrainButtonPanels")[0], "m_UIButton"));
        Touch(showcase);
        EngineLoop.Step(60);
        Assert.Equal(GameEnums.eGameMode.SHOW_CASE_MODE, ui.GameMode);
        Assert.True(builderMode.BuilderCamera.IsInShowCase);
        Assert.True(ui.TrayController.IsHidden);

        // The back button alone must leave the showcase and restore the build camera at zoom 4.
        flow.OnBackButtonPressed();
        EngineLoop.Step(60);
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
        Assert.False(builderMode.BuilderCamera.IsInShowCase);
        Assert.False(ui.TrayController.IsHidden);
        Assert.Equal(4f * sin, camera.position.y, 2);

        // The showcase button is back; in the showcase only its own parts answer: a tap where the
        // track tab or the train's button stood ends the showcase and does nothing else.
        foreach (Vector2 place in new[] { tab, train })
        {
            // The button must be back where it was and still on screen before each round.
            Assert.Equal(showcase, OnScreen(showcaseButton));
            Assert.True(showcase.x < Screen.width && showcase.y < Screen.height);
            Touch(showcase);
            EngineLoop.Step(60);
            Assert.Equal(GameEnums.eGameMode.SHOW_CASE_MODE, ui.GameMode);
            Touch(place);
            EngineLoop.Step(60);
            Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
            // The tray stays on trains even when the tap fell on the track tab, so the tap did
            // nothing but end the showcase.
            Assert.Equal(GameEnums.eGridObjectType.TRAIN, ui.CurrentTrayID);
        }

        // So does a tap on a toy, where the showcase shows it: the toy is not turned.
        DragFromTray(GameEnums.eGridObjectType.TOY, "RoundTree", 8);
        GridObject toy = Assert.Single(builderMode.FreeGridObjects);
        Touch(showcase);
        EngineLoop.Step(60);
        // The toy is found through the camera's current projection, where the showcase shows it.
        Touch(builderMode.BuilderCamera.Camera.WorldToScreenPoint(toy.transform.position));
        EngineLoop.Step(60);
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
        // Still 0: a tap that ends the showcase does not turn the toy.
        Assert.Equal(0f, toy.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void ABuilderLeftIdleGoesToItsShowcaseAndATapBringsItBack()
    {
        // J18
        StartOnSavedMap("MyGrid", 9, 6, (14, "StraightHorizontal"));
        GameUIController ui = ToolProvider.GetGameUIController();
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        // Dropping a piece on tile 15 is the last action, from which the idle time is counted.
        DragTo(TestScene.InTray("StraightHorizontal").Value, OnBoard(TileOf(15).transform.position));

        // Some 22 s after the last piece, untouched, the builder shows itself off.
        EngineLoop.Step(20 * 30);
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
        EngineLoop.Step(5 * 30);
        Assert.Equal(GameEnums.eGameMode.SHOW_CASE_MODE, ui.GameMode);
        Assert.True(builderMode.BuilderCamera.IsInShowCase);
        Assert.True(ui.TrayController.IsHidden);

        // A tap in the middle of the screen must be enough to come back.
        Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
        EngineLoop.Step(60);
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ui.GameMode);
        Assert.False(builderMode.BuilderCamera.IsInShowCase);
        Assert.False(ui.TrayController.IsHidden);
    }

    [Fact]
    public void PausingSavesTheChangedGridOnlyOutsideArAndAfterTheTutorial()
    {
        // J19
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GameUIController ui = ToolProvider.GetGameUIController();
        string file = Path.Combine(Application.persistentDataPath, builderMode.ID + ".json");
        string saved = File.ReadAllText(file);
        // Set to another id, so the check below proves the pause wrote the builder's id back.
        SaveManager.Instance.Save("LastSavedBuilderId", "Other");

        // Nothing changed: only the map's id is kept.
        EngineLoop.SendApplicationPause(true);
        // A pause with no change leaves the grid file byte for byte as it was.
        Assert.Equal(saved, File.ReadAllText(file));
        Assert.Equal(builderMode.ID, SaveManager.Instance.Load("LastSavedBuilderId", string.Empty));

        Drop(builderMode, "StraightHorizontal", TRACKS, 6);
        // In AR mode a changed grid is not written on pause.
        ui.GameMode = GameEnums.eGameMode.AR_MODE;
        EngineLoop.SendApplicationPause(true);
        Assert.Equal(saved, File.ReadAllText(file));

        ui.GameMode = GameEnums.eGameMode.BUILD_MODE;
        // Until the tutorial is marked complete, pausing does not write the grid either.
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        EngineLoop.SendApplicationPause(true);
        Assert.Equal(saved, File.ReadAllText(file));
        // The tutorial saves its own steps.
        builderMode.SaveGrid(true, true);
        Assert.Contains("StraightHorizontal", File.ReadAllText(file));
        File.WriteAllText(file, saved);

        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        EngineLoop.SendApplicationPause(true);
        Assert.Contains("StraightHorizontal", File.ReadAllText(file));
    }

    [Fact]
    public void GridDataComesFromTheSaveOrTheBundledMapByTheKindOfMap()
    {
        // J19
        BuilderMode builderMode = NewBuilderMode(1, 1);
        string[] bundled = { "Configs/ShowcaseMaps/IpadMode/Showcase1", "Configs/ShowcaseMaps/FTUXMaps/FTUX_IpadMode", "Configs/ShowcaseMaps/IntroMaps/IntroMapWinter",
            "Configs/BuilderStoreMaps/CITY_BUILDER_STORE", "Configs/BlueprintMaps/IpadMode/COUNTRYSIDE_Blueprint1" };
        foreach (string map in bundled)
        {
            // Each bundled map is seeded as a TextAsset whose From field is "bundle", so each
            // result shows where the data was read from.
            Seed(map, typeof(TextAsset), new TextAsset("{\"From\":\"bundle\"}"));
        }
        // Returns the decoded From field, or null when GetBuilderModeSaveData gives no data.
        Func<string, object> from = id =>
        {
            string data = builderMode.GridLoader.GetBuilderModeSaveData(id);
            return data == null ? null : ((Hashtable)TelraTia.JsonUtilities.SolnoLin.jsonDecode(data))["From"];
        };
        string[] ids = { "Showcase1", "FTUX_IpadMode", "IntroMapWinter", "CITY_BUILDER_STORE", "COUNTRYSIDE_Blueprint1" };
        // The blueprint id gets no data while it has no save, and IsBlueprint reflects the last id
        // asked for.
        Assert.Equal(new object[] { "bundle", "bundle", "bundle", "bundle", null }, Array.ConvertAll(ids, id => from(id)));
        Assert.True(builderMode.IsBlueprint);
        // An ordinary map with neither a save nor a bundle throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => from("MyGrid"));

        foreach (string id in ids)
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, id + ".json"), "{\"From\":\"save\"}");
        }
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "MyGrid.json"), "{\"From\":\"save\"}");
        // Intro maps always play as bundled.
        Assert.Equal(new object[] { "save", "save", "bundle", "save", "save" }, Array.ConvertAll(ids, id => from(id)));
        // IsBlueprint follows the last id queried: true after the blueprint, false after "MyGrid".
        Assert.True(builderMode.IsBlueprint);
        Assert.Equal("save", from("MyGrid"));
        Assert.False(builderMode.IsBlueprint);
    }

    [Fact]
    public void PlacedPieceDraggedMovesToItsNewTileOrFallsOffTheBoard()
    {
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GridObject piece = Drop(builderMode, "StraightHorizontal", TRACKS, 6);

        // No frames are stepped: the move is done by the time Touch returns.
        Touch(TileOnScreen(6), TileOnScreen(8));
        Assert.Null(builderMode.Grid.GetTileFromIndex(6).SnappedObject);
        Assert.Same(piece, builderMode.Grid.GetTileFromIndex(8).SnappedObject);

        // Past the board's edge (a tile's width beyond tile 8) it falls and is gone.
        Vector2 offBoard = TileOnScreen(8) + (TileOnScreen(8) - TileOnScreen(7));
        Touch(TileOnScreen(8), offBoard);
        // 40 frames for the piece to fall and be destroyed.
        EngineLoop.Step(40);
        Assert.True(piece == null);
        Assert.Empty(builderMode.SnapGridObjects);
    }

    [Fact]
    public void PieceHoveredOverTheBinAndReleasedElsewhereStays()
    {
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GridObject piece = Drop(builderMode, "StraightHorizontal", TRACKS, 6);

        // The path passes over the bin but ends on tile 7, so the piece lands there and the bin
        // and tray go back to normal.
        Touch(TileOnScreen(6), new Vector2(Screen.width - 100f, 100f), TileOnScreen(7));
        EngineLoop.Step(30);

        Assert.Same(piece, builderMode.Grid.GetTileFromIndex(7).SnappedObject);
        Assert.False(ToolProvider.GetGameUIController().IsGarbageActive);
        Assert.False(ToolProvider.GetGameUIController().TrayController.IsHidden);
    }

    [Fact]
    public void PlacedEngineTappedInTheTrayLeavesTheGrid()
    {
        FlowManager flow = NewGameFlow();
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        // Track on tiles 1 to 4, so the engine has somewhere to go.
        for (int tile = 1; tile <= 4; tile++)
        {
            Drop(builderMode, "StraightHorizontal", TRACKS, tile);
        }
        TapTab(GameEnums.eGridObjectType.TRAIN);
        Touch(OnScreen(TrayContainer("LorvoliaClassic")));
        EngineLoop.Step(30);
        Assert.Single(builderMode.TrainController.TrainsOnGrid);

        // A second tap on the same engine's icon takes it off again.
        Touch(OnScreen(TrayContainer("LorvoliaClassic")));
        EngineLoop.Step(30);

        Assert.Empty(builderMode.TrainController.TrainsOnGrid);
        // The train buttons' projection rig keeps its own model of the engine for their picture.
        Assert.Empty(Array.FindAll(UnityEngine.Object.FindObjectsOfType<GridObjectVehicle>(), v => v.GetComponentInParent<TrainProjectionSetup>() == null));
    }

    [Fact]
    public void LockedEngineDraggedOutOfTheTrayPutsNoTrainOnTheTrack()
    {
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Drop(builderMode, "StraightHorizontal", TRACKS, 6);
        TapTab(GameEnums.eGridObjectType.TRAIN);

        Vector2 engine = OnScreen(TrayContainer("PercyClassic"));
        // The same lift-and-drop path used for track pieces, tried with an engine locked in the
        // store.
        Touch(engine, engine + new Vector2(0f, 100f), TileOnScreen(6));
        EngineLoop.Step(30);

        Assert.Empty(builderMode.TrainController.TrainsOnGrid);
        // Not even a vehicle object may be left behind.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<GridObjectVehicle>());
    }

    [Fact]
    public void TerrainOfAPackNotBoughtPaintsNothing()
    {
        OpenGameScene(NewGameFlow());
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        // The sand pack must really be locked for this test to mean anything.
        Assert.True(GenericFunctions.IsItemLockedInStore("SAND"));

        // Painting is started directly with the locked terrain, without going through the tray.
        ToolProvider.GridPainter.StartPainting("Sand", true);
        Touch(TileOnScreen(5) + new Vector2(45f, -50f), TileOnScreen(8) + new Vector2(45f, -50f));

        // No tile may end up with any snapped object.
        Assert.All(builderMode.Grid.TileList, tile => Assert.Null(tile.SnappedObject));
    }

    #region Scene

    /// <summary>
    /// The items the tray shows, in order.
    /// </summary>
    private static List<BuilderScrollDataItem> TrayItems()
    {
        // Each scroll component is cast to BuilderScrollDataItem; one of any other type makes the
        // cast throw.
        return ToolProvider.GetGameUIController().TrayController.ScrollItemController.ScrollData.ComponentList.ConvertAll(item => (BuilderScrollDataItem)item);
    }

    private static BuilderDraggableItemContainer TrayContainer(string itemId)
    {
        // Returns the first container showing the item, or null; containers with no data item are
        // skipped.
        return Array.Find(UnityEngine.Object.FindObjectsOfType<BuilderDraggableItemContainer>(), container => container.ScrollDataItem != null && container.ScrollDataItem.ItemId == itemId);
    }

    /// <summary>
    /// The tray shows the item between its clipping points, where its icon takes a touch.
    /// </summary>
    private static bool InTray(BuilderScrollItemController tray, string itemId)
    {
        BuilderDraggableItemContainer container = TrayContainer(itemId);
        // A missing container gives NaN, which fails both comparisons below, so InTray returns
        // false.
        float place = container != null ? Vector3.Dot(container.transform.position, tray.Axis) : float.NaN;
        // The icon's position and the two clipping points are projected onto the scroll axis; this
        // assumes the begin point lies before the end point along that axis.
        return place > Vector3.Dot(tray.BeginClippingPoint.position, tray.Axis) && place < Vector3.Dot(tray.EndClippingPoint.position, tray.Axis);
    }

    /// <summary>
    /// The return button saves the map; the next launch opens it.
    /// </summary>
    private static void LeaveAndComeBack()
    {
        Touch(OnScreen(FieldOf<UIButton>(ToolProvider.GetGameUIController().ReturnPanel, "m_Button")));
        EngineLoop.Step(30);
        // The new flow reads the same data path, so the reopened scene shows what the return
        // saved.
        OpenGameScene(NewGameFlow(dataPath: Application.persistentDataPath));
    }

    private static void TapTab(GameEnums.eGridObjectType tray)
    {
        // TRAY_ID_TO_BUTTON_ID turns a tray type into its toggle button's index; 60 frames give
        // the tray time to change.
        Touch(OnScreen(ToolProvider.GetGameUIController().TrayTabsController.ToggleButtonGroup.m_ToggleBtnList[TrayTabsController.TRAY_ID_TO_BUTTON_ID[tray]]));
        EngineLoop.Step(60);
    }

    #endregion
}
