using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Trains running (J20), driver mode (J21), stunts (J22), stations and wagons (J23), day and night
/// (J24).
/// </summary>
public class TrainJobTests
{
    // J20
    [Fact]
    public void
    ClosingALoopInTheGameSceneSendsTheLoopPayoffOnceRoundIt()
    {
        FlowManager flow = NewGameFlow(2, 2);
        NewLoopPayoffPrefab();
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        LoopPayoffProb payoff = builderMode.LoopPayoff;
        ParticleSystem particles = payoff.GetComponent<ParticleSystem>();
        Global.VOData.FIRST_LOOP_FOUND = false;
        Drop(builderMode, "TopRightTurn", TRACKS, 1);
        Drop(builderMode, "TopLeftTurn", TRACKS, 2);
        Drop(builderMode, "BottomRightTurn", TRACKS, 3);
        EngineLoop.Step(2);
        Assert.False(particles.isPlaying);

        Drop(builderMode, "BottomLeftTurn", TRACKS, 4);
        EngineLoop.Step();
        Assert.True(particles.isPlaying);
        Assert.True(Global.VOData.FIRST_LOOP_FOUND);
        Vector3 start = payoff.transform.position;
        HashSet<string> ridden = new HashSet<string>();
        for (int i = 0; i < 60; i++)
        {
            ridden.Add(payoff.CurrentTrackPath.m_Id);
            EngineLoop.Step();
        }
        Assert.Equal(TrackController.Instance.TrackPaths.Count, ridden.Count);
        Assert.False(particles.isPlaying);
        Assert.True(Vector3.Distance(start, payoff.transform.position) < 0.01f);
    }

    // J21
    [Fact]
    public void
    TrainButtonTakesTheCameraAboardWhereTheLeverStopsAndStartsTheTrainsAndTheWhistleBlows()
    {
        FlowManager flow = NewGameFlow(3, 2);
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        GameUIController gameUI = ToolProvider.GetGameUIController();
        BasicTrain train = NewLoopWithTrain(builderMode, "StraightHorizontal", TRACKS);
        EngineLoop.Step(30);

        Finger(FieldOf<UIButton>(gameUI.TrainButtonsPanelController.GetComponentInChildren<TrainButtonsPanel>(), "m_UIButton"));
        EngineLoop.Step(40);
        Assert.Equal(GameEnums.eGameMode.NAVIGATION_MODE, gameUI.GameMode);
        Assert.Same(train, gameUI.NavigationHandler.NavigationCamera.SelectedTrain);
        SpeedLever lever = gameUI.TrainSpeedControlPanel.SpeedLever;
        Assert.True(lever.IsSpeedLeverUp);

        // A swipe down the lever stops the trains; a tap starts them again.
        Set(lever, "m_TouchCollider", lever.gameObject.AddComponent<BoxCollider>());
        Finger(lever, new Vector2(0f, -10f), new Vector2(0f, -20f));
        Assert.Equal(0f, builderMode.TrainController.CurrentSpeed);
        Vector3 position = train.transform.position;
        EngineLoop.Step(5);
        Assert.Equal(position, train.transform.position);
        Finger(lever);
        Assert.Equal(2f, builderMode.TrainController.CurrentSpeed);
        Assert.True(lever.IsSpeedLeverUp);

        ParticleSystem notes = train.GetComponentInChildren<WhistleComponent>().GetComponent<ParticleSystem>();
        Assert.False(notes.isPlaying);
        Finger(FieldOf<UIButton>(FieldOf<Whistle>(FieldOf<WhistlePanel>(gameUI, "m_WhistlePanel"), "m_Whistle"), "m_Button"));
        Assert.True(notes.isPlaying);
    }

    // J22
    [Fact]
    public void
    TrainThroughASpeedBoosterSpeedsUpByTheBoostRuleAndItWearsOff()
    {
        BuilderMode builderMode = NewBuilderMode(3, 2);
        NewSpeedBoosterPrefab();
        BasicTrain train = NewLoopWithTrain(builderMode, "StandardBoostHorizontal", STUNTS);
        GridObject booster = builderMode.Grid.GetTileFromIndex(2).SnappedObject;
        Assert.Equal(1f, train.CurrentSpeedFactor);

        // The train's collider enters the booster's trigger (then off, so the next lap boosts no more).
        TrackEvent trigger = booster.GetComponentInChildren<SpeedBooster>().GetComponentInChildren<TrackEvent>();
        Enter(trigger, train);
        trigger.Disable();
        Assert.Equal(1.75f, train.CurrentSpeedFactor, 3);
        Vector3 position = train.transform.position;
        EngineLoop.Step();
        Assert.Equal(2f / 30f * 1.75f, Vector3.Distance(position, train.transform.position), 2);

        // Full for a second, then fading over three.
        EngineLoop.Step(29);
        Assert.Equal(1.75f, train.CurrentSpeedFactor, 2);
        EngineLoop.Step(45);
        Assert.Equal(1.375f, train.CurrentSpeedFactor, 1);
        EngineLoop.Step(46);
        Assert.Equal(1f, train.CurrentSpeedFactor);
    }

    // J23
    [Fact]
    public void
    APassingTrainPicksUpTheStationsWagonWhichFollowsIt()
    {
        BuilderMode builderMode = NewBuilderMode(2, 3);
        BasicTrain train = NewStationLoop(builderMode, out BaseStation station);
        Assert.Equal("GOLD_INGOTS", station.StationCraftId);
        Wagon wagon = Assert.IsType<Wagon>(station.WagonInstance);
        Assert.False(wagon.gameObject.activeSelf);

        // The train's collider enters the station's trigger.
        Enter(station.GetComponentInChildren<TrackEvent>(), train);
        Assert.Same(wagon, train.RearTrainCoupler.GetAttachedTrain());
        Assert.True(wagon.gameObject.activeSelf);
        Assert.Equal(GameEnums.eWagonId.GOLD_INGOTS, wagon.WagonId);
        Assert.Equal(1, builderMode.TrainController.NumbreWagonOnGrid);
        Assert.True(builderMode.StationHandler.WagonExistsForStation(station));

        // It rides behind the engine, coupled to it.
        Vector3 start = wagon.transform.position;
        EngineLoop.Step(20);
        Assert.True(Vector3.Distance(start, wagon.transform.position) > 0.5f);
        Assert.True(Vector3.Distance(train.RearTrainCoupler.transform.position, wagon.FrontTrainCoupler.transform.position) < 0.1f);
    }

    /// <summary>
    /// A station on a loop round the 2 by 3 grid, an engine running on it.
    /// </summary>
    private static BasicTrain
    NewStationLoop(BuilderMode builderMode, out BaseStation station)
    {
        NewVehiclePrefab(true);
        NewStationPrefab();
        BasicTrain train = NewLoopWithTrain(builderMode, "FoundryVertical", STUNTS, true);
        station = builderMode.Grid.GetTileFromIndex(3).SnappedObject.GetComponentInChildren<BaseStation>();
        return train;
    }

    // J24
    [Fact]
    public void
    NightTimeSwitchTurnsTheAmbienceToNightAndATapTurnsItBackToDay()
    {
        FlowManager flow = NewGameFlow(1, 1);
        NewNightTimeSwitchPrefab();
        OpenGameScene(flow);
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        EngineLoop.Step(20);

        GridObject piece = Drag(builderMode, "NightTimeSwitchVertical", STUNTS, 1);
        Transform lever = piece.GetComponentInChildren<NightTimeSwitch>().transform.Find("Switch");
        EngineLoop.Step(20);
        Assert.True(AudioManager.Instance.IsLoopingSFXPlaying("NightAmbienceLoopSFX"));
        Assert.Equal(340f, lever.localEulerAngles.z, 1);

        // A tap on the piece.
        piece.OnTouchBegan(new TouchEvent());
        piece.OnTouchEnded(new TouchEvent());
        EngineLoop.Step(20);
        Assert.False(AudioManager.Instance.IsLoopingSFXPlaying("NightAmbienceLoopSFX"));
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
        BuilderMode builderMode = NewBuilderMode(2, 3);
        BasicTrain train = NewStationLoop(builderMode, out BaseStation station);
        TrackEvent trigger = station.GetComponentInChildren<TrackEvent>();
        Enter(trigger, train);
        BasicTrain wagon = train.RearTrainCoupler.GetAttachedTrain();

        EngineLoop.Step(60);
        Enter(trigger, train);
        Assert.Same(wagon, train.RearTrainCoupler.GetAttachedTrain());
        Assert.False(wagon.RearTrainCoupler.HasAttachedTrain);
        Assert.Equal(1, builderMode.TrainController.NumbreWagonOnGrid);

        wagon.GridObject.DestroyGridObject();
        EngineLoop.Step();
        Assert.False(train.RearTrainCoupler.HasAttachedTrain);
        Assert.False(builderMode.StationHandler.WagonExistsForStation(station));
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
        BuilderMode builderMode = NewBuilderMode(2, 3);
        NewCrashWallPrefab();
        BasicTrain train = NewLoopWithTrain(builderMode, "PaintWorkshopVertical", STUNTS, true);
        CrashWall wall = builderMode.Grid.GetTileFromIndex(3).SnappedObject.GetComponentInChildren<CrashWall>();
        Transform brick = wall.GetComponentInChildren<CrashWallObject>().transform;
        Enter(wall.GetComponentInChildren<TrackEvent>(), train);
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(0f);
        EngineLoop.Step(30);
        Assert.Equal(0f, brick.localScale.x, 2);

        // The train stands on the wall's track past the 5 s.
        EngineLoop.Step(150);
        Assert.Equal(0f, brick.localScale.x, 2);
        builderMode.TrainController.SetTargetSpeedWithUIUpdate(2f);
        EngineLoop.Step(60);
        Assert.False(builderMode.TrainController.IsTrainOnTrack(wall.GetComponentInChildren<TrackPath>()));
        Assert.Equal(1f, brick.localScale.x, 1);
    }
}
