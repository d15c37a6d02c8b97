/*
 * Checks pieces of the framework the game runs on: pausing and timed sequences, values saved
 * across runs, components that load their content, and enums built from names. Each test starts
 * from EngineLoop.Reset, builds its GameObjects by hand, and steps frames. The tests step time at
 * 30 frames a second, so 60 frames are two seconds. PauseManager.Instance is shared, so each Pause
 * in a test is matched by a Resume before time is expected to run again.
 */
using System.IO;
using ResourceAssetLoader;
using UnityEngine;
using Xunit;

/// <summary>
/// The maker's framework under the game: pause and timers, saved values, loaders and
/// notifications, class-based enums.
/// </summary>
public class FrameworkTests
{
    /// <summary>
    /// A fresh run of the game on the save folder aDirectory, with its SaveManager.
    /// </summary>
    private static SaveManager
    StartGame(string aDirectory)
    {
        // The loop is reset before the save path is set and the SaveManager is created, so that
        // the new manager reads from aDirectory rather than from state left by a previous run.
        EngineLoop.Reset();
        Application.persistentDataPath = aDirectory;
        return new GameObject("SaveManager").AddComponent<SaveManager>();
    }

    [Fact]
    public void
    MainMenuIntroWaitsOutThePauseThenGlidesTheCamera()
    {
        EngineLoop.Reset();
        MainMenuIntroBehaviour intro = new GameObject("MainMenuIntro").AddComponent<MainMenuIntroBehaviour>();
        Camera introCamera = new GameObject("IntroCamera").AddComponent<Camera>();
        Camera referenceCamera = new GameObject("ReferenceCamera").AddComponent<Camera>();
        referenceCamera.transform.position = new Vector3(0f, 10f, -20f);
        bool ended = false;
        intro.m_OnSequenceEnded = () => ended = true;

        // The sequence is started before the pause, so its 0.75 s delay is counted only while
        // unpaused.
        intro.StartIntroSequence(introCamera, referenceCamera);
        PauseManager.Instance.Pause();
        EngineLoop.Step(60);

        // Two paused seconds: the 0.75 s delay has not run, so the camera has not moved.
        Assert.Equal(Vector3.zero, introCamera.transform.position);

        PauseManager.Instance.Resume();
        // 120 frames are four seconds, which the test takes to be enough for the delay and the
        // camera move.
        EngineLoop.Step(120);

        Assert.True(ended);
        // Within 0.01 units of the reference camera counts as arrived.
        Assert.True(Vector3.Distance(referenceCamera.transform.position, introCamera.transform.position) < 0.01f);
    }

    [Fact]
    public void
    BlueprintRewardsSurviveARestartAndOnlyTheFirstRunIsTheFirstLaunch()
    {
        // One temporary folder is shared by both runs, so the second run reads what the first one
        // wrote.
        string directory = Directory.CreateTempSubdirectory("save").FullName;
        SaveManager firstRun = StartGame(directory);
        Assert.True(firstRun.IsFirstLauch);
        Global.Blueprints.SetRewarded("COUNTRYSIDE_Blueprint1");
        Global.Blueprints.SetAquired("COUNTRYSIDE_Blueprint1");
        // The save is triggered by the application pause rather than by a direct call.
        EngineLoop.SendApplicationPause(true);

        SaveManager secondRun = StartGame(directory);

        Assert.False(secondRun.IsFirstLauch);
        Assert.True(Global.Blueprints.IsRewarded("COUNTRYSIDE_Blueprint1"));
        Assert.True(Global.Blueprints.IsAquired("COUNTRYSIDE_Blueprint1"));
        // A blueprint that was never set must still read as not rewarded, so the restart does not
        // mark every blueprint rewarded.
        Assert.False(Global.Blueprints.IsRewarded("COUNTRYSIDE_Blueprint2"));
    }

    [Fact]
    public void
    TrainWheelTurnsTheWheelItsAutoLoaderLoaded()
    {
        EngineLoop.Reset();
        AutoLoader loader = new GameObject("WheelLoader").AddComponent<AutoLoader>();
        TestScene.Set(loader, "m_ResourceToLoad", "Prefabs/Trains/Wheel");
        GameObject train = new GameObject("Train");
        // In Unity a component added to an inactive object does not run Awake until the object is
        // activated, so the animator starts up with its AutoLoader field already set.
        train.SetActive(false);
        TrainWheelAnimator wheelAnimator = train.AddComponent<TrainWheelAnimator>();
        TestScene.Set(wheelAnimator, "m_AutoLoader", loader);
        train.SetActive(true);
        // The wheel is not loaded yet on activation; it is loaded one frame later.
        Assert.False(wheelAnimator.IsWheelLoaded);

        EngineLoop.Step();

        Assert.True(wheelAnimator.IsWheelLoaded);
        Transform wheel = loader.GeneratedGameObject.transform;
        // The loaded wheel is placed under the loader's own transform.
        Assert.Same(loader.transform, wheel.parent);
        // After a turn of 1 and five frames the wheel's local rotation must differ from identity.
        wheelAnimator.RotateWheel(1f);
        EngineLoop.Step(5);
        Assert.NotEqual(Quaternion.identity, wheel.localRotation);
    }

    [Fact]
    public void
    StationCargoLoadedByItsEnumNameShowsAFrameLaterAndNotWhilePaused()
    {
        EngineLoop.Reset();
        GameObject stationObject = new GameObject("Station");
        // A scale of 2 gives a value to compare with after the craft shows.
        stationObject.transform.localScale = Vector3.one * 2f;
        stationObject.AddComponent<Loader>();
        StationCraftLoader station = stationObject.AddComponent<StationCraftLoader>();

        station.SetCraft(true, "COAL_WAGON");

        Assert.Equal("CoalWagon", station.CraftRepresentation.name);
        Assert.Same(stationObject.transform, station.CraftRepresentation.transform.parent);
        // Right after SetCraft the station's scale is zero, which hides it until it shows.
        Assert.Equal(Vector3.zero, stationObject.transform.localScale);
        PauseManager.Instance.Pause();
        EngineLoop.Step(10);
        Assert.Equal(Vector3.zero, stationObject.transform.localScale);
        PauseManager.Instance.Resume();
        EngineLoop.Step();
        // One unpaused frame brings back the original scale of 2, while ten paused frames do not.
        Assert.Equal(Vector3.one * 2f, stationObject.transform.localScale);
    }

    [Fact]
    public void
    TrainEffectNamedInTheInspectorIsSwitchedByItsEnumValue()
    {
        EngineLoop.Reset();
        TrainVFXController controller = new GameObject("TrainVFX").AddComponent<TrainVFXController>();
        GameObject boostEffect = new GameObject("Boost");
        boostEffect.SetActive(false);
        // The effect's type is set as a string, which the controller matches against the enum
        // value.
        TrainVFXController.VFXData boost = new TrainVFXController.VFXData();
        boost.m_TrainVFXType = "BOOST";
        TestScene.Set(boost, "m_GameObjecVFX", boostEffect);
        TestScene.Set(controller, "m_VFXDatas", new System.Collections.Generic.List<TrainVFXController.VFXData> { boost });

        // LIGHTNING has no entry in the list; the call must not throw and must leave the boost
        // effect off.
        controller.ActivateVFX(eTrainVFXType.LIGHTNING);
        Assert.False(boostEffect.activeSelf);
        // The explicit cast from a string builds the enum value from its name, which must match
        // the inspector's string.
        controller.ActivateVFX((eTrainVFXType)"BOOST");
        Assert.True(boostEffect.activeSelf);
    }
}
