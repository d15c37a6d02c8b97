/*
 * Plays the showcase photo, AR mode, the AR treasure hunt, the device camera module and the first
 * game's tutorial through simulated input. The statically imported TestScene helpers start games
 * and saved maps, turn UI and board positions into screen points, and tap, drag, swipe and pinch.
 * StepUntil waits in seconds, at 30 frames a second. Each tutorial step is reached with StepOn or
 * TapTabUntil before the next input, since the tutorial ignores or refuses input meant for a later
 * step. State is shared through singletons such as SaveManager.Instance, FlowManager.Instance,
 * ARController.Instance and ToolProvider, so the game objects are looked up again after each
 * start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        FlowManager flow = StartOnSavedMap("MyGrid", 9, 6, (14, "StraightHorizontal"), (15, "StraightHorizontal"));
        // The showcase handler is private to the game UI and is read through FieldOf.
        GameUIController gameUI = ToolProvider.GetGameUIController();
        ShowcaseUIHandler showcase = FieldOf<ShowcaseUIHandler>(gameUI, "m_ShowcaseUIHandler");

        // The mode changes on the tap itself, with no frame stepped.
        Tap(OnScreen(FieldOf<UIButton>(showcase, "m_ShowcaseButton")));
        Assert.Equal(GameEnums.eGameMode.SHOW_CASE_MODE, gameUI.GameMode);
        // 40 frames let the showcase finish opening before its screenshot button is tapped.
        EngineLoop.Step(40);
        Tap(OnScreen(FieldOf<UIButton>(showcase, "m_ScreenshotButton")));
        EngineLoop.Step(20);

        PhotoframeView photoframe = Assert.IsType<PhotoframeView>(flow.CurrentView);
        Texture2D photo = FieldOf<Texture2D>(photoframe, "m_PhotoTexture");
        // The photo's size is checked exactly.
        Assert.Equal(new[] { 2048, 1536 }, new[] { photo.width, photo.height });
        EngineLoop.Step(40);
        Tap(OnScreen(FieldOf<UIButton>(photoframe, "m_AcceptButton")));
        EngineLoop.Step(20);

        // Assert.Single needs exactly one file in the Gallery folder under persistentDataPath; a
        // second file or none fails the test.
        string png = Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Gallery")));
        // The name must end with screen_, two numbers joined by x, an underscore, then digits,
        // dashes and underscores before .png.
        Assert.Matches(@"screen_\d+x\d+_[-\d_]+\.png$", png);
        Assert.False(FieldOf<bool>(showcase, "m_IsTakingPicture"));
        // A message tells the player the photo is saved.
        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
    }

    [Fact]
    public void ARButtonShowsOnceAPieceIsAddedAndTakesTheMapIntoARWhereItIsNotSavedTillTheReturnButton()
    {
        // J33
        StartOnSavedMap("MyGrid", 9, 6, (14, "StraightHorizontal"));
        // The saved map is read before any change, to tell later whether a save ran.
        string saved = Path.Combine(Application.persistentDataPath, "MyGrid.json");
        string before = File.ReadAllText(saved);
        ARController ar = ARController.Instance;
        GameUIController gameUI = ToolProvider.GetGameUIController();
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        Assert.False(ar.ARUIController.IsActivationPanelShown);
        // Adding a second straight piece on tile 15 is what makes the AR activation panel show.
        DragTo(InTray("StraightHorizontal").Value, OnBoard(TileOf(15).transform.position));
        EngineLoop.Step(30);
        Assert.True(ar.ARUIController.IsActivationPanelShown);

        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton")));

        Assert.Equal(GameEnums.eGameMode.AR_MODE, gameUI.GameMode);
        Assert.True(ar.IsActive);
        Assert.True(BudgeARCore.Instance.Camera.enabled);
        // The device finds the floor where it points; the lock button shows and puts the map there.
        EngineLoop.Step(30);
        ARHitController hit = ar.ARToolsController.ARHitController;
        Assert.True(hit.IsLockable);
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton")));
        Assert.True(hit.IsLocked);
        // The lock moves the map's parent to the world origin, within two decimal places.
        Assert.Equal(0f, Vector3.Distance(Vector3.zero, map.transform.parent.position), 2);
        // A pause while in AR must leave the saved file exactly as it was.
        EngineLoop.SendApplicationPause(true);
        Assert.Equal(before, File.ReadAllText(saved));

        EngineLoop.SendApplicationPause(false);
        EngineLoop.Step(30);
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARReturnButton")));
        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, gameUI.GameMode);
        Assert.False(ar.IsActive);
        // Once back in build mode, a pause writes the map, so the file now differs.
        EngineLoop.SendApplicationPause(true);
        Assert.NotEqual(before, File.ReadAllText(saved));
    }

    [Fact]
    public void LockingAgainAfterAnUnlockOrAfterLeavingARPutsTheMapWhereTheFirstLockDid()
    {
        // J33
        ARController ar = LockMapInAR();
        // The map's parent is the anchor that each lock moves.
        Transform anchor = ToolProvider.GetCurrentBuilderMode().transform.parent;
        UIButton activation = FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton"), lockButton = FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton");
        Vector3 place = anchor.position;
        Vector3 facing = anchor.forward;

        // Unlocked a while, then locked again; then out of AR and back in.
        for (int i = 0; i < 2; i++)
        {
            Tap(OnScreen(i == 0 ? lockButton : FieldOf<UIButton>(ar.ARUIController, "m_ARReturnButton")));
            EngineLoop.Step(30);
            if (i == 1)
            {
                Tap(OnScreen(activation));
                EngineLoop.Step(30);
            }
            Tap(OnScreen(lockButton));
            Assert.True(ar.ARToolsController.ARHitController.IsLocked);
            // Each relock must restore the first lock's position and forward direction to two
            // decimal places.
            Assert.Equal(0f, Vector3.Distance(place, anchor.position), 2);
            Assert.Equal(0f, Vector3.Distance(facing, anchor.forward), 2);
        }
    }

    [Fact]
    public void BackKeyLeavesARAfterAnARPhoto()
    {
        // J33
        ARController ar = LockMapInAR();
        FlowManager flow = FlowManager.Instance;
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARPictureButton")));
        // The photo view may take some frames to open; the wait is capped at five seconds.
        StepUntil(() => flow.CurrentView is PhotoframeView, 5f);
        EngineLoop.Step(40);
        Tap(OnScreen(FieldOf<UIButton>(flow.CurrentView, "m_CloseButton")));
        EngineLoop.Step(20);

        // The back key is played through a HostDevice whose output is discarded; the photoframe
        // has already been closed, so the key acts on AR.
        new HostDevice(TextWriter.Null).Play("back");

        Assert.Equal(GameEnums.eGameMode.BUILD_MODE, ToolProvider.GetGameUIController().GameMode);
        Assert.False(ar.IsActive);
    }

    [Fact]
    public void LeavingTheAppWhileTheMapIsLockedInARUnlocksIt()
    {
        ARController ar = LockMapInAR();
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        Assert.True(ar.ARToolsController.ARHitController.IsLocked);

        // A pause unlocks the map but leaves AR active.
        EngineLoop.SendApplicationPause(true);

        Assert.False(ar.ARToolsController.ARHitController.IsLocked);
        Assert.True(ar.IsActive);
        // The map waits out of sight until it is locked again.
        Assert.Equal(9999f, map.transform.parent.position.y);
    }

    [Fact]
    public void ARControlsGoneAfterFiveSecondsComeBackByATapAnywhereAndAPinchScalesTheMap()
    {
        // J33
        ARController ar = LockMapInAR();
        UIButtonPanel returnPanel = FieldOf<UIButtonPanel>(ar.ARUIController, "m_ARReturnUIPanel");
        // 180 frames are six seconds, past the five after which the controls hide.
        EngineLoop.Step(180);
        Assert.True(returnPanel.IsHidden);

        // The tap is away from the centre, to show that any point on the screen brings the
        // controls back.
        Tap(new Vector2(Screen.width * 0.3f, Screen.height * 0.7f));

        Assert.False(returnPanel.IsHidden);
        // Two fingers spread the locked map bigger, and closed make it smaller.
        ARCameraWorldScale worldScale = ar.ARToolsController.ARCameraWorldScale;
        float scale = worldScale.WorldScale;
        // Going by the assertion below, a pinch from 200 to 800 is a spread that enlarges the map,
        // and one from 800 to 400 shrinks it.
        Pinch(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 200f, 800f);
        Assert.True(worldScale.WorldScale > scale);
        scale = worldScale.WorldScale;
        Pinch(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 800f, 400f);
        Assert.True(worldScale.WorldScale < scale);
    }

    [Fact]
    public void ASecondFingerLiftedAndPutDownAgainDuringAPinchLeavesTheMapScaleWhereItWas()
    {
        // J33
        ARController ar = LockMapInAR();
        ARCameraWorldScale worldScale = ar.ARToolsController.ARCameraWorldScale;
        float before = worldScale.WorldScale;
        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        // The fingers start 300 pixels apart; the second then moves 40 pixels a frame for ten
        // frames, to 700 apart at +550.
        Input.QueueTouch(0, centre - new Vector2(150f, 0f), TouchPhase.Began);
        Input.QueueTouch(1, centre + new Vector2(150f, 0f), TouchPhase.Began);
        EngineLoop.Step();
        for (int i = 1; i <= 10; i++)
        {
            Input.QueueTouch(0, centre - new Vector2(150f, 0f), TouchPhase.Stationary);
            Input.QueueTouch(1, centre + new Vector2(150f + 40f * i, 0f), TouchPhase.Moved);
            EngineLoop.Step();
        }
        // The first finger stays down; the second is lifted and put down again near it.
        Input.QueueTouch(0, centre - new Vector2(150f, 0f), TouchPhase.Stationary);
        // Lifting the second finger must keep the scale reached by the spread.
        Input.QueueTouch(1, centre + new Vector2(550f, 0f), TouchPhase.Ended);
        EngineLoop.Step();
        float scale = worldScale.WorldScale;
        Assert.True(scale > before);
        Input.QueueTouch(0, centre - new Vector2(150f, 0f), TouchPhase.Stationary);
        // The second finger comes down again at +150, so the gap jumps from 700 to 300; if the old
        // gap were kept as the reference this would shrink the map, and the scale must stay the
        // same to three decimals.
        Input.QueueTouch(1, centre + new Vector2(150f, 0f), TouchPhase.Began);
        EngineLoop.Step();
        for (int i = 0; i < 5; i++)
        {
            Input.QueueTouch(0, centre - new Vector2(150f, 0f), TouchPhase.Stationary);
            Input.QueueTouch(1, centre + new Vector2(150f, 0f), TouchPhase.Stationary);
            EngineLoop.Step();
        }

        Assert.Equal(scale, worldScale.WorldScale, 3);
    }

    [Fact]
    public void TreasureFoundAtTheScreenCentreInARFillsTheGaugeAndPaysAGear()
    {
        // J34
        // The map's straight track holds a spot for a chest.
        StartOnSavedMap("MyGrid", 9, 6, (14, "StraightHorizontal"), (15, "StraightHorizontal"));
        ARController ar = ARController.Instance;
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        TreasureHuntController hunt = ar.ARToolsController.TreasureHuntController;
        // Tile 16 gets a third straight piece, which the test adds while the map is open.
        DragTo(InTray("StraightHorizontal").Value, OnBoard(TileOf(16).transform.position));

        // The gear timer offers a hunt instead of a gear, while the player keeps the builder awake
        // (a tray tab every 10 s: left idle, it goes to its showcase).
        for (int frame = 0; !ar.IsTreasurePanelShown; frame++)
        {
            // The wait is capped at 90 s of frames.
            Assert.True(frame < 90 * 30, "still waiting after 90 s");
            // Every 300 frames (10 s) a tab is tapped: TRAIN at multiples of 600 and TRACK
            // otherwise, so frame 0 taps TRAIN, frame 300 TRACK, frame 600 TRAIN.
            if (frame % 300 == 0)
            {
                Tap(OnScreen(Tab(frame % 600 == 0 ? GameEnums.eGridObjectType.TRAIN : GameEnums.eGridObjectType.TRACK)));
            }
            EngineLoop.Step();
        }
        // No gear was spawned on the grid, since the hunt was offered instead.
        Assert.Empty(map.GearSpawner.GearsOnGrid);
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARActivationButton")));
        // Activation from the treasure panel starts the hunt at once.
        Assert.True(hunt.IsTreasureActive);
        EngineLoop.Step(30);
        Tap(OnScreen(FieldOf<UIButton>(ar.ARUIController, "m_ARLockButton")));
        // The chest shows itself and flies into the map; a hint shows how to look for it, which a
        // tap skips.
        UIButton skipHint = FieldOf<UIButton>(FieldOf<ARIpadHint>(hunt.TreasurePayoff, "m_ARIpadHint"), "m_CancelButton");
        // The hint's cancel button is enabled only after the chest's entry, which may take up to
        // 20 s.
        StepUntil(() => skipHint.enabled, 20f);
        Tap(OnScreen(skipHint));
        StepUntil(() => hunt.RandomActivatedChest != null, 5f);

        // The player turns the device to the chest on the screen and holds it there until the gauge is full.
        Aim(BudgeARCore.Instance.Camera.WorldToScreenPoint(hunt.RandomActivatedChest.transform.position));
        // The chest must be aimed at for a while: after 3 s (90 frames) no gear is collected, and
        // 40 more frames are enough.
        Assert.Equal(0, map.GearController.CollectedGears);
        EngineLoop.Step(3 * 30);
        Assert.Equal(0, map.GearController.CollectedGears);
        EngineLoop.Step(40);

        Assert.Equal(1, map.GearController.CollectedGears);
        // Confirmed at once, as a gear a train collects, so the map's save keeps it.
        Assert.Equal(1, map.GearController.GearsCollectedConfirmed);
        Assert.False(hunt.IsTreasureActive);
        // Twenty seconds later no new chest can spawn, and the game is still in AR.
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
        // One frame lets the module find that there is no camera and hide its buttons.
        Assert.False(photoModule.m_CameraButtons.activeSelf);

        photoModule.TakePicture();
        EngineLoop.Step(20);

        // With no camera there is no final picture, yet the confirmation pop-up still shows.
        Assert.Null(photoModule.GetFinalPicture());
        Assert.True(photoModule.m_ConfirmationPopUp.gameObject.activeSelf);
        // Retry puts the container's own material back.
        photoModule.RetryPicture();
        // The default material is compared by reference, so the container must get back this same
        // instance.
        Assert.Same(photoModule.m_PictureContainerDefaultMaterial, photoModule.m_PictureContainer.GetComponent<Renderer>().sharedMaterial);
    }

    /// <summary>
    /// Builds a PhotoModule with all its parts under an inactive root, so its Awake runs only when
    /// the root is activated at the end, with every field assigned. Child's last argument sets
    /// whether each part starts active; only the confirmation pop-up starts hidden.
    /// </summary>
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
        // A material with a null shader is enough here, since it is only compared by reference.
        photoModule.m_PictureContainerDefaultMaterial = new Material((Shader)null);
        root.SetActive(true);
        return photoModule;
    }

    [Fact]
    public void FirstGameTutorialIsPlayedByTouchFromPlacingTheEngineToDrivingItAndEndsInTheMainMenu()
    {
        // J36
        FlowManager flow = StartGame();
        // The main menu of a first game goes on to the tutorial by itself.
        flow.TriggerAction("GO_TO_MAIN_MENU");
        // The controller may not exist yet, so both its presence and its activation are checked,
        // with up to 20 s allowed.
        StepUntil(() => ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated, 20f);
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();
        GameUIController gameUI = ToolProvider.GetGameUIController();
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        Assert.Equal(GameEnums.eBuilderModeFTUXType.PLACE_ENGINE, ftux.CurrentFtuxType);
        // Starting the tutorial saves FTUX_STARTED at once.
        Assert.True(SaveManager.Instance.Load("FTUX_STARTED", false));

        // The engine, from its tray onto the track.
        StepUntil(() => InTray("LorvoliaClassic") != null, 10f);
        // 60 frames let the tray finish showing before the drag.
        EngineLoop.Step(60);
        DragTo(InTray("LorvoliaClassic").Value, OnBoard(TileOf(15).transform.position));
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY);
        TapTabUntil(ftux, GameEnums.eGridObjectType.TRACK, GameEnums.eBuilderModeFTUXType.FIRST_PLACE_TRACKS);

        // A piece the step does not ask for is refused, with a voice-over.
        StepUntil(() => Ghosts().Count == 3 && InTray("StraightVertical") != null && !VOController.IsPlaying, 20f);
        EngineLoop.Step(30);
        DragTo(InTray("StraightVertical").Value, OnBoard(TileOf(13).transform.position));
        EngineLoop.Step(10);
        // Tile 13 is not a ghost of this step, so nothing snaps to it.
        Assert.Null(TileOf(13).SnappedObject);
        Assert.Equal("FTUX_FAIL_RANDOM", VOController.CurrentVoiceOver);

        // Three times the tracks to the next gear, laid over their ghosts; the train collects it.
        PlaceGhosts();
        // Each round of tracks gives the train up to 90 s to reach the gear and advance the step.
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.SECOND_PLACE_TRACKS, 90 * 30);
        PlaceGhosts();
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.THIRD_PLACE_TRACKS, 90 * 30);
        PlaceGhosts();
        Tap(OnScreen(OpenPayoff()));
        // The payoff saves the unlocked skin's name at the moment of the tap.
        Assert.Equal("LorvoliaSpooky", SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty));
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.TAP_STUNTS_TRAY);

        TapTabUntil(ftux, GameEnums.eGridObjectType.STUNT, GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY);
        // Three stunts over straight tracks.
        for (int i = 0; i < 3; i++)
        {
            StepUntil(() => TrayOffers().Count > 0, 5f);
            // Each stunt goes on the first tile holding a StraightVertical piece.
            Tile straight = map.Grid.TileList.First(tile => tile.SnappedObject != null && tile.SnappedObject.ObjectID == "StraightVertical");
            DragTo(InTray(TrayOffers()[0]).Value, OnBoard(straight.transform.position));
            EngineLoop.Step(30);
        }
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.TAP_DECORATION_TRAY);

        TapTabUntil(ftux, GameEnums.eGridObjectType.TOY, GameEnums.eBuilderModeFTUXType.PLACE_DECORATIONS);
        // Three toys on the grass the step lays inside the loop.
        for (int i = 0; i < 3; i++)
        {
            StepUntil(() => TrayOffers().Count > 0 && gameUI.CurrentTrayID == GameEnums.eGridObjectType.TOY, 10f);
            // The i-th grass tile gets the i-th toy; i % Count wraps around if the tray offers
            // fewer than three, so with two offers the third toy is offer 0.
            Tile grass = map.Grid.TileList.Where(tile => tile.SnappedObject != null && tile.SnappedObject.ObjectID == "ShortGreenGrass").ElementAt(i);
            DragTo(InTray(TrayOffers()[i % TrayOffers().Count]).Value, OnBoard(grass.transform.position));
            EngineLoop.Step(30);
        }
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.TAP_TERRAIN_TRAY);

        TapTabUntil(ftux, GameEnums.eGridObjectType.TERRAIN, GameEnums.eBuilderModeFTUXType.PLACE_TERRAINS);
        // Three strokes of paint over the board's free edges.
        EngineLoop.Step(60);
        // Each pair is a swipe from one tile to another; the test relies on these three strokes
        // covering the free edges this step asks for.
        foreach ((int from, int to) in new[] { (1, 9), (9, 54), (1, 46) })
        {
            Swipe(OnBoard(TileOf(from).transform.position), OnBoard(TileOf(to).transform.position));
            EngineLoop.Step(30);
        }
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.FREE_FORM);

        // A drive with the engine, and back.
        EngineLoop.Step(30);
        // The first train panel's button starts a drive.
        Tap(OnScreen(FieldOf<UIButton>(FieldOf<List<TrainButtonsPanel>>(gameUI.TrainButtonsPanelController, "m_TrainButtonPanels")[0], "m_UIButton")));
        Assert.Equal(GameEnums.eGameMode.NAVIGATION_MODE, gameUI.GameMode);
        EngineLoop.Step(120);
        // The drive alone does not complete the tutorial; it completes only after the return and
        // 300 frames.
        Assert.False(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Tap(OnScreen(FieldOf<UIButton>(gameUI.ReturnPanel, "m_Button")));
        EngineLoop.Step(300);

        Assert.True(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Assert.Equal(GameEnums.eBuilderModeFTUXType.FREE_FORM, ftux.LastCompletedFtuxBehaviourTypeThisGameSession);
        // The marketing flag for the first loop is set as part of the completion.
        Assert.True(TelraTia.IxteLio.Marketing.IsFirstLoopCompleted);
        Assert.True(SaveManager.Instance.Load("LorvoliaSpooky", false));
        Assert.Equal("MAIN_MENU", flow.CurrentView.ViewKey);
    }

    [Fact]
    public void OnAPhoneTheTutorialsPayoffIsLeftByATapAndItsTabsStandBesideTheTray()
    {
        // J36, on a phone
        FlowManager flow = StartGame(2436, 1125);
        // The step and gear count are saved before the main menu loads, so the tutorial resumes at
        // the third round of tracks with two gears collected, and the next gear is the third.
        SaveManager.Instance.Save("LastSavedFtuxBehaviourType", "THIRD_PLACE_TRACKS");
        SaveManager.Instance.Save("GearCollected", 2);
        flow.TriggerAction("GO_TO_MAIN_MENU");
        StepUntil(() => ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated, 20f);
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();

        PlaceGhosts();
        Vector2 exit = OnScreen(OpenPayoff());
        // The exit button must be on screen vertically, or the tap cannot reach it.
        Assert.InRange(exit.y, 0f, Screen.height);
        Tap(exit);
        StepOn(ftux, GameEnums.eBuilderModeFTUXType.TAP_STUNTS_TRAY);

        Vector2 tray = OnScreen(ToolProvider.GetGameUIController().TrayController.ScrollItemController);
        // The stunts tab must stand within 300 pixels to the right of the tray's screen point.
        Assert.InRange(OnScreen(Tab(GameEnums.eGridObjectType.STUNT)).x - tray.x, 0f, 300f);
        TapTabUntil(ftux, GameEnums.eGridObjectType.STUNT, GameEnums.eBuilderModeFTUXType.PLACE_STUNTS_TRAY);
    }

    /// <summary>
    /// The third gear fills the bag: tapped open, it shows the engine won; returns the showcase's
    /// exit button, once it takes a tap.
    /// </summary>
    private static UIButton OpenPayoff()
    {
        PayoffSkin payoff = null;
        // Up to 60 s is allowed for a PayoffSkin to exist with its bag active in the hierarchy;
        // the lambda also stores the found payoff.
        StepUntil(() => (payoff = UnityEngine.Object.FindObjectOfType<PayoffSkin>()) != null && FieldOf<Bag>(payoff, "m_Bag").gameObject.activeInHierarchy, 60f);
        Collider bag = FieldOf<Collider>(FieldOf<Bag>(payoff, "m_Bag"), "m_TouchCollider");
        UIButton showcaseExit = FieldOf<UIButton>(FieldOf<CollectionTrainShowcase>(payoff, "m_CollectionShowcase"), "m_Button");
        // The bag is tapped at its collider's centre up to ten times, 30 frames apart, until the
        // exit shows; more than one tap may be needed.
        for (int tap = 0; tap < 10 && !showcaseExit.gameObject.activeInHierarchy; tap++)
        {
            Tap(OnBoard(bag.bounds.center));
            EngineLoop.Step(30);
        }
        StepUntil(() => showcaseExit.gameObject.activeInHierarchy, 5f);
        // 30 more frames let the exit button take a tap; the caller does the tap.
        EngineLoop.Step(30);
        return showcaseExit;
    }

    /// <summary>
    /// The track pieces the step shows as ghosts, each from the tray onto its ghost.
    /// </summary>
    private static void PlaceGhosts()
    {
        // Waits until at least one ghost's piece is in the tray, since pieces may come into the
        // tray later than the ghosts.
        StepUntil(() => Ghosts().Count > 0 && Ghosts().Any(ghost => InTray(ghost.ObjectID) != null), 20f);
        EngineLoop.Step(30);
        // The loop ends only when no active ghost is left, so every drop must take its ghost out
        // of the ghost state or deactivate it.
        while (Ghosts().Count > 0)
        {
            // Only ghosts whose piece is in the tray are picked; First throws if none is, which
            // fails the test.
            GridObject ghost = Ghosts().First(g => InTray(g.ObjectID) != null);
            DragTo(InTray(ghost.ObjectID).Value, OnBoard(ghost.transform.position));
            EngineLoop.Step(30);
        }
    }

    /// <summary>
    /// The tab the step unlocks, tapped (again while the step waits to unlock it) until the next step.
    /// </summary>
    private static void TapTabUntil(BuilderModeFtuxController ftux, GameEnums.eGridObjectType tray, GameEnums.eBuilderModeFTUXType next)
    {
        // At most 30 taps, 30 frames apart (about 30 s), then StepOn waits up to its default 30 s
        // for the next step.
        for (int i = 0; i < 30 && ftux.CurrentFtuxType != next; i++)
        {
            Tap(OnScreen(Tab(tray)));
            EngineLoop.Step(30);
        }
        StepOn(ftux, next);
    }

    private static List<GridObject> Ghosts()
    {
        // A new list on each call, holding only grid objects that are in the ghost state and
        // active in the hierarchy.
        return UnityEngine.Object.FindObjectsOfType<GridObject>().Where(gridObject => gridObject.IsInGhostState && gridObject.gameObject.activeInHierarchy).ToList();
    }

    /// <summary>
    /// Frames are converted to seconds at 30 a second: the default 900 frames is 30 s, and 90 * 30
    /// is 90 s.
    /// </summary>
    private static void StepOn(BuilderModeFtuxController ftux, GameEnums.eBuilderModeFTUXType step, int frames = 30 * 30)
    {
        StepUntil(() => ftux.CurrentFtuxType == step, frames / 30f);
    }

    [Fact]
    public void TutorialResumesAtTheSavedStepWithItsEngineOnTheTrackAfterARestart()
    {
        // J36, a later launch
        FlowManager flow = StartGame();
        // The step is saved before the main menu loads it, and resuming there must put the classic
        // engine back on the track.
        SaveManager.Instance.Save("LastSavedFtuxBehaviourType", "TAP_TRACKS_TRAY");

        flow.TriggerAction("GO_TO_MAIN_MENU");
        StepUntil(() => ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated, 20f);

        Assert.Equal(GameEnums.eBuilderModeFTUXType.TAP_TRACKS_TRAY, ToolProvider.GetBuilderModeFtuxController().CurrentFtuxType);
        Assert.Contains(GameEnums.eEngineId.LORVOLIA_CLASSIC, ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds);
    }

    [Fact]
    public void AfterAGameResetTheSkipButtonEndsTheTutorialAndUnlocksItsSpookyEngine()
    {
        // J37
        FlowManager flow = StartGame();
        // The GameWasReset flag is what shows the skip panel.
        SaveManager.Instance.Save("GameWasReset", true);
        flow.TriggerAction("GO_TO_MAIN_MENU");
        StepUntil(() => ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated, 20f);
        BuilderModeFtuxController ftux = ToolProvider.GetBuilderModeFtuxController();
        SkipFtuxPanel skip = ToolProvider.GetGameUIController().SkipFtuxPanel;
        EngineLoop.Step(30);
        Assert.False(FieldOf<UIPanel>(skip, "m_Panel").IsHidden);

        Tap(OnScreen(FieldOf<UIButton>(skip, "m_Button")));
        EngineLoop.Step(60);

        Assert.False(ftux.FtuxActivated);
        Assert.True(SaveManager.Instance.Load("FTUX_COMPLETED", false));
        Assert.Equal("LorvoliaSpooky", SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty));
        Assert.True(SaveManager.Instance.Load("LorvoliaSpooky", false));
        // StartsWith is used because the action key may carry more after GO_TO_MAIN_MENU.
        Assert.StartsWith("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
    }

    [Fact]
    public void WithoutAGameResetTheSkipButtonIsNotOnTheScreen()
    {
        FlowManager flow = StartGame();
        flow.TriggerAction("GO_TO_MAIN_MENU");
        StepUntil(() => ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated, 20f);
        EngineLoop.Step(30);
        SkipFtuxPanel skip = ToolProvider.GetGameUIController().SkipFtuxPanel;

        Assert.True(FieldOf<UIPanel>(skip, "m_Panel").IsHidden);
        Vector2 place = OnScreen(FieldOf<UIButton>(skip, "m_Button"));
        // The hidden button must also be outside the screen rectangle, so no tap can reach it.
        Assert.False(place.x >= 0f && place.x <= Screen.width && place.y >= 0f && place.y <= Screen.height);
    }
}
