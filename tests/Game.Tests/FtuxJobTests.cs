using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Showcase photo and photo frame (J32), AR mode (J33), AR treasure hunt (J34), device camera
/// capture (J35), the first game's tutorial (J36) and skipping it after a reset (J37).
/// </summary>
public class FtuxJobTests
{
    [Fact]
    public void ShowcaseScreenshotGoesToThePhotoFrameWhoseAcceptSavesItAsAPngInTheGallery()
    {
        // J32
        FlowManager flow = NewGameFlow();
        // A session that did not just finish the tutorial (the game keeps that in memory).
        Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION = false;
        BuilderMode map = SelectMap("MyGrid");
        OpenGameScene(flow);
        Drop(map, "StraightHorizontal", TRACKS, 2);
        ShowcaseUIHandler showcase = FieldOf<ShowcaseUIHandler>(ToolProvider.GetGameUIController(), "m_ShowcaseUIHandler");

        Tap(FieldOf<UIButton>(showcase, "m_ShowcaseButton"));
        Assert.Equal(GameEnums.eGameMode.SHOW_CASE_MODE, ToolProvider.GetGameUIController().GameMode);
        EngineLoop.Step(40);
        Tap(FieldOf<UIButton>(showcase, "m_ScreenshotButton"));
        EngineLoop.Step(20);

        PhotoframeView photoframe = Assert.IsType<PhotoframeView>(flow.CurrentView);
        Texture2D photo = FieldOf<Texture2D>(photoframe, "m_PhotoTexture");
        Assert.Equal(new[] { 2048, 1536 }, new[] { photo.width, photo.height });
        Tap(FieldOf<UIButton>(photoframe, "m_AcceptButton"));
        EngineLoop.Step(20);

        string png = Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Gallery")));
        Assert.Matches(@"screen_\d+x\d+_[-\d_]+\.png$", png);
        Assert.False(FieldOf<bool>(showcase, "m_IsTakingPicture"));
        // A message tells the player the photo is saved.
        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
    }

    [Fact]
    public void ARButtonShowsOnceAPieceIsOnTheMapAndTakesItIntoARWhereItIsNotSavedTillTheReturnButton()
    {
        // J33
        FlowManager flow = NewARFlow();
        BuilderMode map = SelectMap("MyGrid");
        OpenGameScene(flow);
        ARController ar = ARController.Instance;
        GameUIController gameUI = ToolProvider.GetGameUIController();
        Assert.False(ar.IsARActivationPossible());
        Assert.False(ar.ARUIController.IsActivationPanelShown);
        Drop(map, "StraightHorizontal", TRACKS, 2);
        Assert.True(ar.ARUIController.IsActivationPanelShown);

        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton"));

        Assert.Equal(GameEnums.eGameMode.AR_MODE, gameUI.GameMode);
        Assert.True(ar.IsActive);
        Assert.True(BudgeARCore.Instance.Camera.enabled);
        // The device finds the floor where it points; the lock button puts the map there.
        EngineLoop.Step(2);
        ARHitController hit = ar.ARToolsController.ARHitController;
        Assert.True(hit.IsLockable);
        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton"));
        Assert.True(hit.IsLocked);
        Assert.Equal(0f, Vector3.Distance(Vector3.zero, map.transform.parent.position), 2);
        EngineLoop.SendApplicationPause(true);
        string saved = Path.Combine(Application.persistentDataPath, "MyGrid.json");
        Assert.DoesNotContain("StraightHorizontal", File.ReadAllText(saved));

        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARReturnButton"));
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, gameUI.GameMode);
        Assert.False(ar.IsActive);
        EngineLoop.SendApplicationPause(true);
        Assert.Contains("StraightHorizontal", File.ReadAllText(saved));
    }

    [Fact]
    public void LeavingTheAppWhileTheMapIsLockedInARUnlocksIt()
    {
        FlowManager flow = NewARFlow();
        BuilderMode map = SelectMap("MyGrid");
        OpenGameScene(flow);
        Drop(map, "StraightHorizontal", TRACKS, 2);
        ARController ar = ARController.Instance;
        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton"));
        EngineLoop.Step(2);
        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton"));
        Assert.True(ar.ARToolsController.ARHitController.IsLocked);

        EngineLoop.SendApplicationPause(true);

        Assert.False(ar.ARToolsController.ARHitController.IsLocked);
        Assert.True(ar.IsActive);
        // The map waits out of sight until it is locked again.
        Assert.Equal(9999f, map.transform.parent.position.y);
    }

    [Fact]
    public void TreasureFoundAtTheScreenCentreInARFillsTheGaugeAndPaysAGear()
    {
        // J34
        FlowManager flow = NewARFlow();
        // The track holds a spot for a chest.
        GameObject anchors = Child(NewTrackPrefab("StraightHorizontal", "StraightHorizontal", TRACKS, GameEnums.eGridObjectType.TRACK).gameObject, "TreasureAnchors", true);
        TreasureAnchorComponent.TreasureAnchor spot = new TreasureAnchorComponent.TreasureAnchor();
        Set(spot, "m_Anchor", Child(anchors, "Spot", true).transform);
        anchors.AddComponent<TreasureAnchorComponent>().TreasureAnchors.Add(spot);
        BuilderMode map = SelectMap("MyGrid");
        OpenGameScene(flow);
        Drop(map, "StraightHorizontal", TRACKS, 2);
        ARController ar = ARController.Instance;

        // The gear timer offers a hunt instead of a gear.
        for (int i = 0; i < 60 * 30 && !ar.IsTreasurePanelShown; i++)
        {
            EngineLoop.Step();
        }
        Assert.True(ar.IsTreasurePanelShown);
        Assert.Empty(map.GearSpawner.GearsOnGrid);
        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton"));
        TreasureHuntController hunt = ar.ARToolsController.TreasureHuntController;
        Assert.True(hunt.IsTreasureActive);
        EngineLoop.Step(2);
        Tap(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton"));
        // The chest shows itself and flies into the map.
        EngineLoop.Step(20 * 30);

        // The player points the device at the chest until the gauge is full.
        Transform chest = hunt.RandomActivatedChest.transform;
        Vector3 origin = ar.ARToolsController.ARHitController.HitTransform.position;
        BudgeARCore.Instance.Camera.transform.LookAt(origin + (chest.position - origin) * BudgeARCore.Instance.ARCameraWorldScale.WorldScale);
        Assert.Equal(0, map.GearController.CollectedGears);
        EngineLoop.Step(3 * 30);
        Assert.Equal(0, map.GearController.CollectedGears);
        EngineLoop.Step(40);

        Assert.Equal(1, map.GearController.CollectedGears);
        Assert.False(hunt.IsTreasureActive);
        EngineLoop.Step(20 * 30);
        Assert.False(Global.ARHelper.CanSpawnARChest);
        Assert.Equal(GameEnums.eGameMode.AR_MODE, ToolProvider.GetGameUIController().GameMode);
    }

    [Fact]
    public void PhotoModuleOnADeviceWithoutCameraHidesTheCameraButtonsAndTakesNoPicture()
    {
        // J35
        PhotoModule photoModule = NewPhotoModule();
        EngineLoop.Step();
        Assert.False(photoModule.m_CameraButtons.activeSelf);

        photoModule.TakePicture();
        EngineLoop.Step(20);

        Assert.Null(photoModule.GetFinalPicture());
        Assert.True(photoModule.m_ConfirmationPopUp.gameObject.activeSelf);
        // Retry puts the container's own material back.
        photoModule.RetryPicture();
        Assert.Same(photoModule.m_PictureContainerDefaultMaterial, photoModule.m_PictureContainer.GetComponent<Renderer>().sharedMaterial);
    }

    private static PhotoModule NewPhotoModule()
    {
        EngineLoop.Reset();
        GameObject root = new GameObject("PhotoModule");
        root.SetActive(false);
        PhotoModule photoModule = root.AddComponent<PhotoModule>();
        photoModule.m_CameraTexture = Child(root, "Camera", true).AddComponent<CameraTexture>();
        photoModule.m_PictureContainer = Child(root, "Picture", true).AddComponent<PictureContainer>();
        photoModule.m_PictureContainer.gameObject.AddComponent<MeshRenderer>();
        photoModule.m_CameraFlash = Child(root, "Flash", true).AddComponent<CameraFlash>();
        photoModule.m_ConfirmationPopUp = Child(root, "Confirm", false).AddComponent<ConfirmationPopUp>();
        photoModule.m_CameraButtons = Child(root, "Buttons", true);
        photoModule.m_SwitchCameraButton = Child(photoModule.m_CameraButtons, "Switch", true);
        photoModule.m_PictureContainerDefaultMaterial = new Material((Shader)null);
        root.SetActive(true);
        return photoModule;
    }

    [Fact]
    public void FirstGameTutorialStartsAtPlacingTheEngineAdvancesWhenItIsOnTheTrackAndResumesThereAfterARestart()
    {
        // J36
        OpenGameScene(NewFtuxFlow(), "GO_TO_GAME_SCENE_FTUX");
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();
        Assert.Equal(GameEnums.eBuilderModeFTUXType.PLACE_ENGINE, ftux.CurrentFtuxType);
        Assert.True(SaveManager.Instance.Load("FTUX_STARTED", false));
        LayTrackAndEngine();
        EngineLoop.Step(150);

        Assert.Equal(GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY, ftux.CurrentFtuxType);
        Assert.Equal(GameEnums.eBuilderModeFTUXType.PLACE_ENGINE, ftux.LastCompletedFtuxBehaviourTypeThisGameSession);
        Assert.False(SaveManager.Instance.Load("FTUX_COMPLETED", false));

        // The game is quit and started again on the same device.
        string saves = Application.persistentDataPath;
        EngineLoop.SendApplicationQuit();
        OpenGameScene(NewFtuxFlow(saves), "GO_TO_GAME_SCENE_FTUX");

        Assert.Equal(GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY, ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType);
        Assert.Contains(GameEnums.eEngineId.LORVOLIA_CLASSIC, ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds);
    }

    [Fact]
    public void TutorialsLastStepEndsWhenThePlayerComesBackFromDrivingAndThenGoesToTheMainMenu()
    {
        // J36, its end
        FlowManager flow = NewFtuxFlow();
        SaveManager.Instance.Save("LastSavedFtuxBehaviourType", "FREE_FORM");
        OpenGameScene(flow, "GO_TO_GAME_SCENE_FTUX");
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();
        Assert.Equal(GameEnums.eBuilderModeFTUXType.FREE_FORM, ftux.CurrentFtuxType);
        LayTrackAndEngine();
        GameUIController gameUI = ToolProvider.GetGameUIController();

        Tap(FieldOf<UIButton>(FieldOf<List<TrainButtonsPanel>>(gameUI.TrainButtonsPanelController, "m_TrainButtonPanels")[0], "m_UIButton"));
        EngineLoop.Step(120);
        Assert.Equal(GameEnums.eGameMode.NAVIGATION_MODE, gameUI.GameMode);
        Assert.False(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        TapButton(FieldOf<UIButton>(gameUI.ReturnPanel, "m_Button"));
        EngineLoop.Step(300);

        Assert.True(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Assert.Equal(GameEnums.eBuilderModeFTUXType.FREE_FORM, ftux.LastCompletedFtuxBehaviourTypeThisGameSession);
        Assert.True(TelraTia.IxteLio.Marketing.IsFirstLoopCompleted);
        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
    }

    [Fact]
    public void DuringTheTutorialAPieceItsStepDoesNotAskForIsRefusedWithAFailVoiceOver()
    {
        OpenGameScene(NewFtuxFlow(), "GO_TO_GAME_SCENE_FTUX");
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Tile tile = builderMode.Grid.GetTileFromIndex(3);

        // Some time into the engine step, a track dragged out onto the ground.
        EngineLoop.Step(330);
        GridObject track = BuilderItemLoader.LoadGridObject("StraightHorizontal", TRACKS);
        track.transform.position = tile.transform.position;
        track.IsDragged = true;
        track.OnTouchEnded(new TouchEvent());
        EngineLoop.Step(40);

        Assert.Null(tile.SnappedObject);
        Assert.Empty(builderMode.SnapGridObjects);
        Assert.True(track == null);
        Assert.Equal("FTUX_FAIL_RANDOM", VOController.CurrentVoiceOver);
    }

    /// <summary>
    /// The tutorial map's track, and the engine dragged out of the tray dropped on it.
    /// </summary>
    private static void LayTrackAndEngine()
    {
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        Vector3 tile = builderMode.Grid.GetTileFromIndex(2).transform.position;
        GridObject track = BuilderItemLoader.LoadGridObject("StraightHorizontal", TRACKS);
        track.BuilderMode = builderMode;
        track.transform.position = tile;
        track.LoadToGrid();
        GridObject engine = SpawnTrain(builderMode, tile, Vector3.right).GridObject;
        engine.IsDragged = true;
        engine.OnTouchEnded(new TouchEvent());
    }

    [Fact]
    public void AfterAGameResetTheSkipButtonEndsTheTutorialAndUnlocksItsSpookyEngine()
    {
        // J37
        FlowManager flow = NewFtuxFlow();
        SaveManager.Instance.Save("GameWasReset", true);
        OpenGameScene(flow, "GO_TO_GAME_SCENE_FTUX");
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();
        SkipFtuxPanel skip = ToolProvider.GetGameUIController().SkipFtuxPanel;
        Assert.False(FieldOf<UIPanel>(skip, "m_Panel").IsHidden);

        TapButton(FieldOf<UIButton>(skip, "m_Button"));
        EngineLoop.Step(60);

        Assert.False(ftux.FtuxActivated);
        Assert.True(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Assert.Equal("LorvoliaSpooky", SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty));
        Assert.True(SaveManager.Instance.Load("LorvoliaSpooky", false));
        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
    }

    [Fact]
    public void WithoutAGameResetTheSkipButtonIsNotShownAndDoesNothing()
    {
        OpenGameScene(NewFtuxFlow(), "GO_TO_GAME_SCENE_FTUX");
        SkipFtuxPanel skip = ToolProvider.GetGameUIController().SkipFtuxPanel;
        Assert.True(FieldOf<UIPanel>(skip, "m_Panel").IsHidden);

        TapButton(FieldOf<UIButton>(skip, "m_Button"));
        EngineLoop.Step(60);

        Assert.True(ToolProvider.GetBuilderModeFtuxController().FtuxActivated);
        Assert.False(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Assert.Equal(string.Empty, SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty));
    }
}
