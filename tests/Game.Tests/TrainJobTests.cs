using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Trains running (J20), driver mode (J21), stunts (J22), stations and wagons (J23), day and night
/// (J24), on the game scene and pieces the game ships.
/// </summary>
public class TrainJobTests
{
    // J20
    [Fact]
    public void
    ClosingALoopInTheGameSceneSendsTheLoopPayoffOnceRoundIt()
    {
        // Rows are 9 tiles wide. Tiles 11, 12, 20 and 21 form a 2x2 square: 12 is right of 11, and
        // 20 is below 11.
        BuilderMode builderMode = OpenMap(Map());
        LoopPayoffProb payoff = builderMode.LoopPayoff;
        ParticleSystem particles = FieldOf<ParticleSystem>(payoff, "m_PayoffParticles");
        DragFromTray(GameEnums.eGridObjectType.TRACK, "TopRightTurn", 11);
        DragFromTray(GameEnums.eGridObjectType.TRACK, "BottomRightTurn", 20);
        DragFromTray(GameEnums.eGridObjectType.TRACK, "BottomLeftTurn", 21);
        // With three corners down, the loop is still open, so no payoff or first-loop voice flag
        // yet.
        EngineLoop.Step(2);
        Assert.False(particles.isPlaying);
        Assert.False(Global.VOData.FIRST_LOOP_FOUND);

        DragFromTray(GameEnums.eGridObjectType.TRACK, "TopLeftTurn", 12);
        Assert.Equal("TopLeftTurn", builderMode.Grid.GetTileFromIndex(12).SnappedObject.ObjectID);
        EngineLoop.Step();
        Assert.True(particles.isPlaying);
        Assert.True(Global.VOData.FIRST_LOOP_FOUND);
        HashSet<string> ridden = new HashSet<string>();
        // 90 steps is 3 s at 30 steps a second. That is long enough to ride all four corner paths
        // once and for the particles to stop.
        for (int i = 0; i < 90; i++)
        {
            ridden.Add(payoff.CurrentTrackPath.m_Id);
            EngineLoop.Step();
        }
        Assert.Equal(4, ridden.Count);
        Assert.False(particles.isPlaying);
    }

    // J20
    [Fact]
    public void
    TwoEnginesSavedOneJustBehindTheOtherRunRoundTheLoopAndNeitherTurns()
    {
        // Nose to tail on the loop's curve, their boxes not touching.
        BuilderMode builderMode = OpenMap(Map((22, "TopRightTurn"), (23, "TopLeftTurn"), (31, "BottomRightTurn"), (32, "BottomLeftTurn"))
            .Replace("\"TrainCount\":0", "\"TrainCount\":2,"
                + "\"TrainIndex0\":{\"TrainObjectType\":\"BaseTrain\",\"TrainId\":\"LORVOLIA_CLASSIC\",\"TrainPosX\":3.088,\"TrainPosY\":0,\"TrainPosZ\":2.783,\"TrainRotationY\":34},"
                + "\"TrainIndex1\":{\"TrainObjectType\":\"BaseTrain\",\"TrainId\":\"LORVOLIA_SPOOKY\",\"TrainPosX\":3.105,\"TrainPosY\":0,\"TrainPosZ\":2.194,\"TrainRotationY\":322}"));
        List<BasicTrain> engines = builderMode.TrainController.TrainsOnGrid;
        Assert.Equal(2, engines.Count);
        // 150 steps is 5 s. Each step is checked, so a single turn by either engine fails the
        // test.
        for (int i = 0; i < 150; i++)
        {
            EngineLoop.Step();
            Assert.All(engines, engine => Assert.Equal(BasicTrain.eTrainState.DRIVING, engine.CurrentState));
        }
    }

    // J21
    [Fact]
    public void
    TrainButtonTakesTheCameraAboardWhereTheLeverStopsAndStartsTheTrainsAndTheWhistleBlows()
    {
        BuilderMode builderMode = OpenMap(LoopMap("StraightHorizontal"));
        GameUIController gameUI = ToolProvider.GetGameUIController();
        BasicTrain train = PlaceEngine(11);
        // One second gives the train button panel time to exist before it is tapped.
        EngineLoop.Step(30);

        Touch(OnScreen(FieldOf<UIButton>(FieldOf<List<TrainButtonsPanel>>(gameUI.TrainButtonsPanelController, "m_TrainButtonPanels")[0], "m_UIButton")));
        EngineLoop.Step(40);
        Assert.Equal(GameEnums.eGameMode.NAVIGATION_MODE, gameUI.GameMode);
        Assert.Same(train, gameUI.NavigationHandler.NavigationCamera.SelectedTrain);
        SpeedLever lever = gameUI.TrainSpeedControlPanel.SpeedLever;
        Assert.True(lever.IsSpeedLeverUp);

        // A swipe down the lever stops the trains; a tap starts them again.
        Vector2 onLever = OnScreen(FieldOf<Collider>(lever, "m_TouchCollider"));
        // The swipe goes 60 pixels down the lever in two moves.
        Touch(onLever, onLever + new Vector2(0f, -20f), onLever + new Vector2(0f, -60f));
        Assert.Equal(0f, builderMode.TrainController.CurrentSpeed);
        Vector3 position = train.transform.position;
        EngineLoop.Step(5);
        // At speed 0 the train holds its exact position through 5 steps.
        Assert.Equal(position, train.transform.position);
        Touch(onLever);
        // A tap restores speed 2, the same speed the other tests move at.
        Assert.Equal(2f, builderMode.TrainController.CurrentSpeed);
        Assert.True(lever.IsSpeedLeverUp);

        ParticleSystem notes = train.GetComponentInChildren<WhistleComponent>().GetComponentInChildren<ParticleSystem>();
        Assert.False(notes.isPlaying);
        Touch(OnScreen(FieldOf<Whistle>(FieldOf<WhistlePanel>(gameUI, "m_WhistlePanel"), "m_Whistle")));
        Assert.True(notes.isPlaying);
    }

    // J21
    [Fact]
    public void
    TrainButtonShowsThePictureOfItsEngine()
    {
        OpenMap(LoopMap("StraightHorizontal"));
        BasicTrain train = PlaceEngine(11);
        EngineLoop.Step(30);

        // The button's picture is the render of a projection rig, which holds a model of the engine.
        TrainButtonsPanel button = FieldOf<List<TrainButtonsPanel>>(ToolProvider.GetGameUIController().TrainButtonsPanelController, "m_TrainButtonPanels")[0];
        Texture picture = FieldOf<Renderer>(button, "m_TrainIconRenderer").material.mainTexture;
        // The rig is matched by its render texture being the very texture the button shows.
        TrainProjectionSetup rig = System.Array.Find(Object.FindObjectsOfType<TrainProjectionSetup>(), r => r.RenderTexture == picture);
        Assert.NotNull(rig);
        BasicTrain model = rig.GetComponentInChildren<BasicTrain>();
        Assert.NotNull(model);
        Assert.Equal(train.TrainId, model.TrainId);
    }

    // J22
    [Fact]
    public void
    TrainThroughASpeedBoosterSpeedsUpByTheBoostRuleAndItWearsOff()
    {
        BuilderMode builderMode = OpenMap(LoopMap("StandardBoostHorizontal"));
        BasicTrain train = PlaceEngine(11);
        Assert.Equal(1f, train.CurrentSpeedFactor);

        // The train's collider enters the booster's trigger (then off, so the next lap boosts no more).
        TrackEvent trigger = PartOf<SpeedBooster>(builderMode, 2).GetComponentInChildren<TrackEvent>();
        Enter(trigger, train);
        trigger.Disable();
        Assert.Equal(1.75f, train.CurrentSpeedFactor, 3);
        Vector3 position = train.transform.position;
        EngineLoop.Step();
        // At speed 2 and 1/30 s a step, a boosted step covers 2/30 × 1.75 ≈ 0.117.
        Assert.Equal(2f / 30f * 1.75f, Vector3.Distance(position, train.transform.position), 2);

        // Full for a second, then fading over three.
        EngineLoop.Step(29);
        Assert.Equal(1.75f, train.CurrentSpeedFactor, 2);
        // 45 steps is 1.5 s, halfway through a 3 s fade: 1 + 0.75 × 0.5 = 1.375.
        EngineLoop.Step(45);
        Assert.Equal(1.375f, train.CurrentSpeedFactor, 1);
        // The 91 steps since the fade began are past its 90, so the factor is back to exactly 1.
        EngineLoop.Step(46);
        Assert.Equal(1f, train.CurrentSpeedFactor);
    }

    // J22
    [Fact]
    public void
    TrainDrivenUpARampJumpsTheGapAndLandsOnTheTrackBeyond()
    {
        BuilderMode builderMode = OpenMap(Map((10, "StraightHorizontal"), (11, "StraightHorizontal"), (12, "StandardRampRight"), (13, "StraightHorizontal"), (14, "StraightHorizontal")));
        BasicTrain train = PlaceEngine(11);
        RampComponent ramp = PartOf<RampComponent>(builderMode, 12);

        // Launched at the ramp's edge: in the air on its small jump, a flip playing.
        Enter(FieldOf<TrackEvent>(ramp, "m_LaunchTrigger"), train);
        EngineLoop.Step(8);
        Assert.Same(FieldOf<CustomTrackPath>(ramp, "m_SmallJumpFlat"), train.CurrentTrackPath);
        Assert.True(train.transform.position.y > ramp.RampEdgeAnchor.position.y);
        // Any jump animation counts. Only the name's prefix is checked.
        Assert.StartsWith("JUMP_", FieldOf<GameEnums.eTrainAnimationId>(train.TrainAnimationController, "m_CurrentAnimationId").ToString());

        // Down on the next tile's track, driving on.
        EngineLoop.Step(15);
        Assert.Contains(train.CurrentTrackPath.m_Id, PartOf<TrackPiece>(builderMode, 13).PathIDs);
        Assert.Equal(BasicTrain.eTrainState.DRIVING, train.CurrentState);
        // Landed, the train is back at track height 0.
        Assert.Equal(0f, train.transform.position.y, 3);
    }

    // J22
    [Fact]
    public void
    DinoSpinesReopenedByTheTrainAsTheyCloseStopWhereTheyFirstOpened()
    {
        BuilderMode builderMode = OpenMap(LoopMap("DinoSpineRail", true));
        PlaceEngine(11);
        DinoSpineRailAnimator animator = PartOf<DinoSpineRailAnimator>(builderMode, 10);
        List<Transform> spines = FieldOf<List<Transform>>(animator, "m_Spines");
        StepUntil(() => FieldOf<DinoSpineRailAnimator.eDinoSpineAnimStates>(animator, "m_CurrentAnimState") == DinoSpineRailAnimator.eDinoSpineAnimStates.OPENED, 10f);
        // The first open pose is recorded so that every later reopening is compared against it.
        Vector3[] open = spines.ConvertAll(spine => spine.forward).ToArray();

        // Each lap the train is back as the spines have begun to close: they open again, to the
        // same pose.
        for (int lap = 0; lap < 3; lap++)
        {
            StepUntil(() => FieldOf<DinoSpineRailAnimator.eDinoSpineAnimStates>(animator, "m_CurrentAnimState") == DinoSpineRailAnimator.eDinoSpineAnimStates.CLOSING, 10f);
            StepUntil(() => FieldOf<DinoSpineRailAnimator.eDinoSpineAnimStates>(animator, "m_CurrentAnimState") == DinoSpineRailAnimator.eDinoSpineAnimStates.OPENED, 10f);
            for (int i = 0; i < spines.Count; i++)
            {
                // Each spine must face within 0.01 of its first open direction.
                Assert.Equal(0f, Vector3.Distance(open[i], spines[i].forward), 2);
            }
        }
    }

    // J23
    [Fact]
    public void
    APassingTrainPicksUpTheStationsWagonWhichFollowsIt()
    {
        BuilderMode builderMode = OpenMap(LoopMap("FoundryVertical", true));
        BasicTrain train = PlaceEngine(11);
        BaseStation station = PartOf<BaseStation>(builderMode, 10);
        Wagon wagon = Assert.IsType<Wagon>(station.WagonInstance);
        // The wagon is made with the station but stays inactive until a train comes by.
        Assert.False(wagon.gameObject.activeSelf);

        // The train's collider enters the station's trigger.
        Enter(station.GetComponentInChildren<TrackEvent>(), train);
        Assert.Same(wagon, train.RearTrainCoupler.GetAttachedTrain());
        Assert.True(wagon.gameObject.activeSelf);
        Assert.Contains(wagon.WagonId, FieldOf<DictionaryOfWagonsConfigs>(station, "m_Wagons").Keys);
        // The wagon is counted on the grid once it is coupled.
        Assert.Equal(1, builderMode.TrainController.NumbreWagonOnGrid);
        Assert.True(builderMode.StationHandler.WagonExistsForStation(station));

        // It rides behind the engine, coupled to it.
        Vector3 start = wagon.transform.position;
        EngineLoop.Step(20);
        Assert.True(Vector3.Distance(start, wagon.transform.position) > 0.5f);
        // The couplers stay within 0.1 of each other, so the wagon follows coupled rather than
        // just nearby.
        Assert.True(Vector3.Distance(train.RearTrainCoupler.transform.position, wagon.FrontTrainCoupler.transform.position) < 0.1f);
    }

    // J23
    [Fact]
    public void
    TrainPullingTheStationsWagonTurnsAtTheLineEndTheWagonLeadingItBackAndRunsAloneWhenTheMapIsPlayedAgain()
    {
        // Tiles 5 to 50 in steps of 9 form one column. The station is at 14, the engine at 23, and
        // the line ends at 5 beyond the station.
        FlowManager flow = NewGame(Map((5, "StraightVertical"), (14, "FoundryVertical"), (23, "StraightVertical"), (32, "StraightVertical"), (41, "StraightVertical"), (50, "StraightVertical")));
        PlayFromMenu(OpenMainMenu(flow), "MyGrid");
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        BasicTrain train = PlaceEngine(23);
        Enter(PartOf<BaseStation>(builderMode, 14).GetComponentInChildren<TrackEvent>(), train);
        BasicTrain wagon = train.RearTrainCoupler.GetAttachedTrain();

        // Turned round at the end beyond the station, the wagon in front drives the two back.
        StepUntil(() => wagon.IsDriver && wagon.CurrentState == BasicTrain.eTrainState.DRIVING, 10f);
        Vector3 position = train.transform.position;
        EngineLoop.Step(30);
        // 30 steps at speed 2 is 1 s, which covers 2 units.
        Assert.Equal(2f, Vector3.Distance(position, train.transform.position), 1);
        // After the turn, the wagon sits on the engine's front coupler.
        Assert.Same(wagon, train.FrontTrainCoupler.GetAttachedTrain());

        // Leaving throws the wagon away; the engine it led runs on when the menu's kept map is
        // played again.
        Touch(OnScreen(FieldOf<UIButton>(ToolProvider.GetGameUIController().ReturnPanel, "m_Button")));
        // 400 steps, about 13 s, leaves time to get back to the main menu.
        EngineLoop.Step(400);
        PlayFromMenu(Assert.IsType<MainMenuView>(flow.CurrentView), "MyGrid");
        // The kept map is the same builder mode, not a rebuilt one.
        Assert.Same(builderMode, ToolProvider.GetCurrentBuilderMode());
        position = train.transform.position;
        StepUntil(() => Vector3.Distance(position, train.transform.position) > 1f, 5f);
    }

    // J24
    [Fact]
    public void
    NightTimeSwitchTurnsTheAmbienceToNightAndATapTurnsItBackToDay()
    {
        BuilderMode builderMode = OpenMap(Map());
        Assert.False(AudioManager.Instance.IsLoopingSFXPlaying("NightAmbienceLoopSFX"));

        DragFromTray(GameEnums.eGridObjectType.STUNT, "NightTimeSwitchVertical", 23);
        Transform lever = PartOf<NightTimeSwitch>(builderMode, 23).transform.Find("m_Switch");
        EngineLoop.Step(20);
        Assert.True(AudioManager.Instance.IsLoopingSFXPlaying("NightAmbienceLoopSFX"));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.clip.name == "TRSB_AMB_Night_LOOP");
        // Night puts the lever at 340°, which is 20° short of upright. Day puts it back at 0°.
        Assert.Equal(340f, lever.localEulerAngles.z, 1);

        // A tap on the piece, a little below its middle.
        Touch(TileOnScreen(23) + new Vector2(0f, -30f));
        EngineLoop.Step(20);
        Assert.False(AudioManager.Instance.IsLoopingSFXPlaying("NightAmbienceLoopSFX"));
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.clip.name == "TRSB_AMB_Night_LOOP");
        Assert.Equal(0f, lever.localEulerAngles.z, 1);
    }

    /// <summary>
    /// The station holds one wagon at a time: a train already pulling one takes no other, and a new
    /// one is made when the station's wagon is thrown away.
    /// </summary>
    [Fact]
    public void
    StationGivesNoSecondWagonToATrainPullingOneAndMakesANewOneWhenItsWagonIsGone()
    {
        BuilderMode builderMode = OpenMap(LoopMap("FoundryVertical", true));
        BasicTrain train = PlaceEngine(11);
        BaseStation station = PartOf<BaseStation>(builderMode, 10);
        TrackEvent trigger = station.GetComponentInChildren<TrackEvent>();
        Enter(trigger, train);
        BasicTrain wagon = train.RearTrainCoupler.GetAttachedTrain();

        // Two seconds pass before the trigger is entered again with the wagon already coupled.
        EngineLoop.Step(60);
        Enter(trigger, train);
        Assert.Same(wagon, train.RearTrainCoupler.GetAttachedTrain());
        // The wagon takes no second wagon behind it either.
        Assert.False(wagon.RearTrainCoupler.HasAttachedTrain);
        Assert.Equal(1, builderMode.TrainController.NumbreWagonOnGrid);

        wagon.GridObject.DestroyGridObject();
        // One step lets the removal take effect before the station is checked.
        EngineLoop.Step();
        Assert.False(train.RearTrainCoupler.HasAttachedTrain);
        Assert.False(builderMode.StationHandler.WagonExistsForStation(station));
        // The station replaces its wagon with a new one as soon as the old one is gone.
        Assert.NotNull(station.WagonInstance);
        Assert.NotSame(wagon, station.WagonInstance);
        Enter(trigger, train);
        Assert.Same(station.WagonInstance, train.RearTrainCoupler.GetAttachedTrain());
    }

    /// <summary>
    /// A crash wall bursts for a train once and rebuilds 5 s later, but never under a train.
    /// </summary>
    [Fact]
    public void
    CrashWallBurstsOnceAndRebuildsFiveSecondsLaterOnlyWhenNoTrainIsOnIt()
    {
        BuilderMode builderMode = OpenMap(LoopMap("PaintWorkshopVertical", true));
        BasicTrain train = PlaceEngine(11);
        CrashWall wall = PartOf<CrashWall>(builderMode, 10);
        Transform brick = wall.GetComponentInChildren<CrashWallObject>().transform;
        Enter(wall.GetComponentInChildren<TrackEvent>(), train);
        // The train is stopped while still on the wall's track.
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(0f);
        EngineLoop.Step(30);
        // A brick scale of 0 shows the wall burst, 1 s after the train entered.
        Assert.Equal(0f, brick.localScale.x, 2);

        // The train stands on the wall's track past the 5 s.
        EngineLoop.Step(150);
        Assert.Equal(0f, brick.localScale.x, 2);
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(2f);
        // At speed 2, 2 s takes the train off the wall's track, and then the wall rebuilds.
        EngineLoop.Step(60);
        Assert.False(builderMode.TrainController.IsTrainOnTrack(FieldOf<TrackPath>(wall, "m_Track")));
        Assert.Equal(1f, brick.localScale.x, 1);
    }
}
