/*
 * Drives the app's launch flow by triggering FlowManager action keys and stepping EngineLoop
 * frames, then checks the view, stored settings and files each path leaves behind. Each test
 * builds a fresh scene through TestScene and seeds preferences or save keys before the first
 * action. Frame loops stop once the expected view or action key appears, but are capped so a
 * stalled flow fails an assertion instead of hanging. Static engine state such as Benchmark's done
 * flag, Screen size and Application.platform is set directly, and the platform is restored in a
 * finally block.
 */
using System.IO;
using System.Reflection;
using AppStore;
using TelraTia.Extensions;
using TelraTia.IxteLio.InAppPurchasing;
using TelraTia.Settings.Configurations;
using UnityEngine;
using Xunit;

/// <summary>
/// The launch: benchmark, promoted purchase, intro, first install pictures, loading screens,
/// device layout, and the app being paused or quit.
/// </summary>
public class BootJobTests
{
    // J01
    [Fact]
    public void
    FirstLaunchBenchmarksTheDeviceThenAppliesBeautifulAndOpensTheSplash()
    {
        FlowManager flow = TestScene.NewFirstScene();
        // A new app session: the benchmark has not run yet.
        typeof(Benchmark).GetField("m_IsDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Starting from quality level 0 means the "Beautiful" level asserted later must have been
        // applied during this launch.
        QualitySettings.SetQualityLevel(0);

        flow.TriggerAction("START");
        // At most four frames, stopping once the promoted-purchase view opens; a launch that never
        // reaches it fails the IsType check below.
        for (int i = 0; i < 4 && !(flow.CurrentView is PromotedIapOnLaunchView); i++)
        {
            EngineLoop.Step();
        }

        Assert.IsType<PromotedIapOnLaunchView>(flow.CurrentView);
        Assert.Equal((int)Benchmark.BenchmarkQuality.HIGH, UserPreferences.Load<int>("ANDROID_QUALITY", 0));
        Assert.Equal("Beautiful", QualitySettings.names[QualitySettings.GetQualityLevel()]);
        // GameObject.Find returning null means no object named Quad is left in the scene once the
        // launch reaches this view.
        Assert.Null(GameObject.Find("Quad"));
    }

    [Fact]
    public void
    RelaunchWithAStoredMidRatingSkipsTheBenchmarkAndAppliesGood()
    {
        FlowManager flow = TestScene.NewFirstScene();
        typeof(Benchmark).GetField("m_IsDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Same reset of the done flag, but a stored MID rating is expected to survive unchanged
        // and map to the "Good" level.
        UserPreferences.Save("ANDROID_QUALITY", (int)Benchmark.BenchmarkQuality.MID);

        flow.TriggerAction("START");
        for (int i = 0; i < 4 && !(flow.CurrentView is PromotedIapOnLaunchView); i++)
        {
            EngineLoop.Step();
        }

        Assert.IsType<PromotedIapOnLaunchView>(flow.CurrentView);
        Assert.Equal((int)Benchmark.BenchmarkQuality.MID, UserPreferences.Load<int>("ANDROID_QUALITY", 0));
        Assert.Equal("Good", QualitySettings.names[QualitySettings.GetQualityLevel()]);
    }

    // J02
    [Fact]
    public void
    PendingPromotedPurchaseIsBoughtAtLaunchAndLeadsToTheIntro()
    {
        FlowManager flow = TestScene.NewFirstScene();
        AppStoreStandIn.SetPendingPromotedPurchase("AQUA_PARK");
        // Approving before the splash opens lets the purchase settle within the two frames stepped
        // below.
        AppStoreStandIn.SimulatePurchaseApproved("AQUA_PARK");

        flow.TriggerAction("GO_TO_SPLASH");
        EngineLoop.Step(2);

        Assert.Equal("GO_TO_INTRO", flow.LastUsedActionKey);
        Assert.False(GenericFunctions.IsPackLockedInStore("AQUA_PARK"));
    }

    [Fact]
    public void
    PromotedPurchaseTheStoreLeavesUnpaidStillLeadsToTheIntroWithThePackLocked()
    {
        FlowManager flow = TestScene.NewFirstScene();
        // No approval is simulated, so the store leaves the purchase unpaid; the flow still
        // reaches the intro, the pack stays locked and the pending purchase is cleared.
        AppStoreStandIn.SetPendingPromotedPurchase("AQUA_PARK");

        flow.TriggerAction("GO_TO_SPLASH");
        EngineLoop.Step(2);

        Assert.Equal("GO_TO_INTRO", flow.LastUsedActionKey);
        Assert.True(GenericFunctions.IsPackLockedInStore("AQUA_PARK"));
        Assert.False(AppStoreStandIn.HasPendingPromotedPurchase);
    }

    // J03
    [Fact]
    public void
    IntroDropsTheThemedMapInThenGoesToFirstInstall()
    {
        FlowManager flow = TestScene.NewFirstScene();

        // The first boot's theme map: its loop's first straight.
        flow.TriggerAction("GO_TO_INTRO");
        EngineLoop.Step(2);
        // The piece snapped to tile 12 of the current grid starts 11 units above the tile, checked
        // to three decimal places.
        Tile tile = ToolProvider.GetCurrentBuilderMode().Grid.GetTileFromIndex(12);
        Transform piece = tile.SnappedObject.transform;
        Assert.Equal(tile.transform.position.y + 11f, piece.position.y, 3);
        bool landed = false;
        // Up to 1500 frames while the intro is still the last action; landed uses |= so touching
        // the tile's height once, within 0.001, counts even if the piece moves afterwards.
        for (int i = 0; i < 1500 && flow.LastUsedActionKey == "GO_TO_INTRO"; i++)
        {
            landed |= Mathf.Abs(piece.position.y - tile.transform.position.y) < 0.001f;
            EngineLoop.Step();
        }
        // Two more frames give the next view time to open after the action key changes.
        EngineLoop.Step(2);

        Assert.True(landed);
        Assert.IsType<FirstInstallView>(flow.CurrentView);
        Assert.True(SaveManager.Instance.Load("SkipIntroPossible", false));
        Assert.Equal(1, SaveManager.Instance.Load("IntroTheme", 0));
    }

    [Fact]
    public void
    LaterIntroSkippedByATapGoesToTheMainMenuOnceEveryPictureIsTakenAndItsThemeWrapsRound()
    {
        FlowManager flow = TestScene.NewFirstScene();
        SaveManager.Instance.Save("SkipIntroPossible", true);
        // With WINTER stored, the test expects COUNTRY_SIDE afterwards, the theme wrapping round
        // to the start.
        SaveManager.Instance.Save("IntroTheme", (int)GameEnums.eTheme.WINTER);
        // Every blueprint is marked as photographed, so first install has nothing left to take.
        Global.Blueprints.BlueprintIds.ForEach(id => SaveManager.Instance.Save(id + FirstInstallView.BLUEPRINT_SCREENSHOT_SAVED, true));
        flow.TriggerAction("GO_TO_INTRO");
        EngineLoop.Step(30);

        // The skip area over the whole screen, to its corner.
        TestScene.Tap(new Vector2(Screen.width - 144f, 128f));
        // Fifty frames give the skip time to reach the main menu.
        EngineLoop.Step(50);

        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
        Assert.Equal((int)GameEnums.eTheme.COUNTRY_SIDE, SaveManager.Instance.Load("IntroTheme", -1));
    }

    // J04
    [Fact]
    public void
    FirstInstallPhotographsTheBlueprintsNotYetSavedThenGoesToTheMainMenu()
    {
        FlowManager flow = TestScene.NewFirstScene();

        Texture2D picture = TakeFirstBlueprintPicture(flow);

        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
        Assert.NotNull(picture);
        Global.Blueprints.BlueprintIds.ForEach(id => Assert.True(SaveManager.Instance.Load(id + FirstInstallView.BLUEPRINT_SCREENSHOT_SAVED, false)));
    }

    // J44
    [Fact]
    public void
    PhoneScreenTakesTheBlueprintPictureFromThePhoneMapAtTheDevicesDetailLevel()
    {
        FlowManager flow = TestScene.NewFirstScene();
        // A 2436 x 1125 landscape phone screen, set before the helper opens first install.
        Screen.width = 2436;
        Screen.height = 1125;

        Texture2D picture = TakeFirstBlueprintPicture(flow);

        // An iPhone is a middle-strength device: 512 pixels a side.
        Assert.Equal(512, picture.width);
    }

    /// <summary>
    /// With every blueprint but the first photographed, the first install opens over the first's
    /// map for this device and runs to its end; returns the picture it saved.
    /// </summary>
    private static Texture2D
    TakeFirstBlueprintPicture(FlowManager flow)
    {
        string blueprint = Global.Blueprints.BlueprintIds[0];
        // The flag is saved as id != blueprint, so only the first blueprint (index 0) is left to
        // photograph.
        Global.Blueprints.BlueprintIds.ForEach(id => SaveManager.Instance.Save(id + FirstInstallView.BLUEPRINT_SCREENSHOT_SAVED, id != blueprint));

        flow.TriggerAction("GO_TO_FIRST_INSTALL");
        // Up to 300 frames, stopping early once the flow has moved on to the main menu.
        for (int i = 0; i < 300 && flow.LastUsedActionKey != "GO_TO_MAIN_MENU"; i++)
        {
            EngineLoop.Step();
        }
        // The picture is read back by blueprint id from Blueprints/Screenshots under
        // persistentDataPath; callers check it for null and for its width.
        return ImageManager.LoadTextureFromDisk(Path.Combine(Application.persistentDataPath, "Blueprints/Screenshots"), blueprint);
    }

    // J05
    [Fact]
    public void
    LowQualityStoreOpensBehindTheLoadingScreenHeldLongerOnALowEndDevice()
    {
        // An Android device, so a low-end one.
        Application.platform = RuntimePlatform.Android;
        try
        {
            FlowManager flow = TestScene.NewFirstScene();
            // The LOW rating is stored after the scene is built, before the prompt and the store
            // are opened.
            UserPreferences.Save("ANDROID_QUALITY", (int)Benchmark.BenchmarkQuality.LOW);
            flow.TriggerAction("GO_TO_DIALOG_PROMPT");
            EngineLoop.Step(2);

            GenericFunctions.ShowStore("SPOOKY_FOREST", null, new GameObject("ToyDestination"));
            // After 40 frames the loading screen is still showing over DIALOG_PROMPT; ten frames
            // later the store has opened and the loading screen is hidden, which is the longer
            // hold the test name refers to.
            EngineLoop.Step(40);
            LoadingScreen loading = Object.FindObjectOfType<IxteLioLoadingScreen>();
            Assert.True(loading.gameObject.activeSelf);
            Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
            EngineLoop.Step(10);

            Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
            Assert.Equal("GO_TO_STORE_LOADING", flow.LastUsedActionKey);
            Assert.False(loading.gameObject.activeSelf);
        }
        finally
        {
            // Restored in finally so later tests run on iPhone even when an assertion here fails.
            Application.platform = RuntimePlatform.IPhonePlayer;
        }
    }

    // J45
    [Fact]
    public void
    GameSceneSavesTheGridWhenTheAppIsPausedAndTheSaveWhenItQuits()
    {
        FlowManager flow = TestScene.NewGameFlow();
        SaveManager.Instance.Save("LastSavedBuilderId", "MyGrid");
        TestScene.OpenGameScene(flow);
        // Drops a StraightHorizontal piece onto the grid, so the grid file written on pause must
        // contain that name.
        TestScene.Drop(ToolProvider.GetCurrentBuilderMode(), "StraightHorizontal", TestScene.TRACKS, 2);
        string grid = Path.Combine(Application.persistentDataPath, "MyGrid.json");

        EngineLoop.SendApplicationPause(true);
        Assert.Contains("StraightHorizontal", File.ReadAllText(grid));
        // Deleting the file after the pause check makes the last assertions prove that quitting
        // writes the grid again, along with the newly saved GearCollected key.
        File.Delete(grid);
        SaveManager.Instance.Save("GearCollected", 2);
        EngineLoop.SendApplicationQuit();

        Assert.Contains("StraightHorizontal", File.ReadAllText(grid));
        Assert.Contains("GearCollected", File.ReadAllText(Path.Combine(Application.persistentDataPath, "SaveData.json")));
    }

    // J45, while the game scene's intro still plays
    [Fact]
    public void
    GameSceneSavesTheMapPlayedFromTheMenuWhenTheAppIsPausedDuringItsIntro()
    {
        FlowManager flow = TestScene.NewGame(TestScene.LOOP_MAP);
        TestScene.OpenMainMenu(flow);
        // EmptyBuilder is stored before play; pausing during the intro is expected to replace it
        // with MyGrid, the map launched from the menu.
        SaveManager.Instance.Save("LastSavedBuilderId", "EmptyBuilder");
        TestScene.Tap(TestScene.FieldOf<UIButton>(ToolProvider.GetMainMenuUIController(), "m_PlayButton"), 0);
        TestScene.StepUntil(() => flow.CurrentView is BuilderView, 5f);

        EngineLoop.SendApplicationPause(true);

        Assert.Equal("MyGrid", SaveManager.Instance.Load("LastSavedBuilderId", ""));
    }
}
