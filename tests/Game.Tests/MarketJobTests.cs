/*
 * Drives the market flows through a scripted scene: TestScene helpers open views and tap buttons,
 * AppStoreStandIn decides how purchases, prices, ownership and restrictions answer, and
 * EngineLoop.Step advances frames so views can appear, animate and be destroyed. Assertions read
 * FlowManager's current view and action keys, SaveManager values and store lock state. Static
 * state outlives a scene, so the class clears the ad-failure event before counting, resets the
 * last driver music by reflection and stops the more-apps button in Dispose. Store answers must be
 * set before the tap that asks for them, and frames must be stepped before the age gate is
 * answered.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppStore;
using UnityEngine;
using Xunit;

/// <summary>
/// The market's jobs: the store, seasonal packs, ads and messages, more apps, rating, the age
/// gate with settings and reset, and audio.
/// </summary>
public class MarketJobTests : System.IDisposable
{
    /// <summary>
    /// The pack most facts buy; the store names its buy button after the pack it offers, and a
    /// bought pack's id is what lands in the NewItemsInCollection save value.
    /// </summary>
    private const string MINI = "MINI_PACK_1";

    /// <summary>
    /// The more-apps delay outlives the scene: it is stopped after each test.
    /// </summary>
    public void
    Dispose()
    {
        // xUnit builds a new instance for every fact and disposes it afterwards, so this runs
        // after each one, including facts that never reach the menu.
        TelraTia.IxteLio.Marketing.StopMoreAppsButton(true);
    }

    // J30
    [Fact]
    public void
    StoreOpensOnThePackAndAnApprovedPurchaseEndsInThePayoff()
    {
        FlowManager flow = TestScene.NewMarketScene();
        MainMenuView menu = TestScene.OpenMainMenu(flow);

        // OpenStoreBox leaves the store open on the given pack; the buy button's GameObject name
        // is how these facts check which pack is offered.
        StoreLorvoliaView store = TestScene.OpenStoreBox(flow, menu, MINI);
        CustomStoreBuyButton buy = TestScene.FieldOf<CustomStoreBuyButton>(store, "m_StoreButton");
        Assert.Equal(MINI, buy.name);
        Assert.True(TouchManager.Instance.IsHandlingTouches);

        AppStoreStandIn.SimulatePurchaseApproved(MINI);
        TestScene.TapAt(buy.UIButton);
        // Two steps let the age gate come up before it is answered.
        EngineLoop.Step(2);
        TestScene.AnswerAgeGate(flow, true);
        // The unlock and the new-items marker are both in place right after the gate, with no
        // further frames stepped.
        Assert.False(GenericFunctions.IsPackLockedInStore(MINI));
        Assert.Equal(MINI, SaveManager.Instance.Load("NewItemsInCollection", ""));
        // After 150 steps the store is still current with a BoxPayoff playing over it; only after
        // 300 more has the store closed.
        EngineLoop.Step(30 * 5);
        Assert.Same(store, flow.CurrentView);
        Assert.NotNull(Object.FindObjectOfType<BoxPayoff>());
        EngineLoop.Step(30 * 10);

        Assert.Same(menu, flow.CurrentView);
        Assert.Equal("STORE", flow.LastActiveViewKey);
        // Unity's overloaded == reports a destroyed object as null even though this reference
        // still points at it, so this checks the store was destroyed, not just hidden.
        Assert.True(store == null);
    }

    [Fact]
    public void
    BuyIsRefusedWhileRestrictedOrOfflineAndAFailedAgeGateClosesTheStoreUnpaid()
    {
        FlowManager flow = TestScene.NewMarketScene();
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        StoreLorvoliaView store = TestScene.OpenStoreBox(flow, menu, MINI);
        UIButton buy = TestScene.FieldOf<CustomStoreBuyButton>(store, "m_StoreButton").UIButton;
        // Approval is already scripted, so the first two refusals can only come from the
        // restriction and reachability checks made on the tap itself.
        AppStoreStandIn.SimulatePurchaseApproved(MINI);

        AppStoreStandIn.ArePurchasesRestricted = true;
        TestScene.TapAt(buy);
        Assert.Equal("PurchaseRestricted_PopUp", TestScene.ConfirmDialog(flow));
        // Restriction is lifted before going offline so each popup has a single cause.
        AppStoreStandIn.ArePurchasesRestricted = false;
        BudgeInternetReachability.Instance.IsInternetReachable = false;
        TestScene.TapAt(buy);
        Assert.Equal("NoInternet_PopUp", TestScene.ConfirmDialog(flow));
        BudgeInternetReachability.Instance.IsInternetReachable = true;
        TestScene.TapAt(buy);
        EngineLoop.Step(2);
        // A failed gate closes the store; after 90 steps the menu is back and the approved
        // purchase never ran, so the pack stays locked.
        TestScene.AnswerAgeGate(flow, false);
        EngineLoop.Step(90);

        Assert.Same(menu, flow.CurrentView);
        Assert.True(store == null);
        Assert.True(GenericFunctions.IsPackLockedInStore(MINI));
    }

    [Fact]
    public void
    UnlockAllButtonBuysEveryPackAndPlaysTheShownBoxPayoff()
    {
        FlowManager flow = TestScene.NewMarketScene();
        StoreLorvoliaView store = TestScene.OpenStoreBox(flow, TestScene.OpenMainMenu(flow), "SPOOKY_FOREST");

        // Only UNLOCK_ALL is approved and the store is open on a different pack, so the unlocks
        // checked below can only come from the unlock-all purchase.
        AppStoreStandIn.SimulatePurchaseApproved("UNLOCK_ALL");
        TestScene.TapAt(TestScene.FieldOf<UnlockAllBuyButton>(store, "m_UnlockAll").UIButton);
        EngineLoop.Step(2);
        TestScene.AnswerAgeGate(flow, true);

        // Winter Wonderland was never shown, yet it is unlocked, and one of its items joins the
        // free and unlocked list.
        Assert.False(GenericFunctions.IsPackLockedInStore("WINTER_WONDERLAND"));
        Assert.Contains("IceBridgeVertical", WinnableObjectManager.Instance.FreeAndUnlockedItems);
        // The payoff runs for 450 steps before the store is gone.
        EngineLoop.Step(30 * 15);
        Assert.True(store == null);
    }

    [Fact]
    public void
    StoreOpenedOnNoPackOffersTheLastLockedOneAndWithAllOwnedFadesToTheMenu()
    {
        FlowManager flow = TestScene.NewMarketScene();
        // Ownership only reaches the store after UpdateStore, which is why each SetOwned or
        // SetPrice here is followed by it.
        AppStoreStandIn.SetOwned("WINTER_WONDERLAND");
        InAppStore.Instance.UpdateStore();
        // Opened with no pack named, the store offers JURASSIC_COVE once WINTER_WONDERLAND is
        // owned.
        flow.TriggerAction("GO_TO_STORE");
        EngineLoop.Step(2);
        Assert.Equal("JURASSIC_COVE", TestScene.FieldOf<CustomStoreBuyButton>(flow.CurrentView, "m_StoreButton").name);

        // A fresh scene replaces the first; with UNLOCK_ALL owned there is nothing to offer, and
        // within 30 steps the store has sent the flow on with GO_TO_MAIN_MENU.
        flow = TestScene.NewMarketScene();
        AppStoreStandIn.SetOwned("UNLOCK_ALL");
        InAppStore.Instance.UpdateStore();
        flow.TriggerAction("GO_TO_STORE");
        EngineLoop.Step(30);

        Assert.Equal("GO_TO_MAIN_MENU", flow.LastUsedActionKey);
    }

    // J31
    [Fact]
    public void
    PackTheStoreListsFreeOnlineIsSeasonalYetStaysLockedUntilBought()
    {
        FlowManager flow = TestScene.NewMarketScene();
        // A price of zero is what makes the pack listed as free.
        AppStoreStandIn.SetPrice(MINI, 0);
        InAppStore.Instance.UpdateStore();

        CustomStoreBuyButton buy = TestScene.FieldOf<CustomStoreBuyButton>(TestScene.OpenStoreBox(flow, TestScene.OpenMainMenu(flow), MINI), "m_StoreButton");

        Assert.True(GenericFunctions.IsSeasonalPack(MINI));
        // The buy button reads the SEASONAL_FREE text, yet the pack stays locked until bought.
        Assert.Equal("SEASONAL_FREE", TestScene.FieldOf<TextMesh>(buy, "m_BuyText").text);
        Assert.True(GenericFunctions.IsPackLockedInStore(MINI));
        // Seasonal status is read live from reachability: the same pack stops counting as seasonal
        // as soon as the device is offline, with no store update in between.
        BudgeInternetReachability.Instance.IsInternetReachable = false;
        Assert.False(GenericFunctions.IsSeasonalPack(MINI));
    }

    /// <summary>
    /// Counts the ad requests (the stand-in has no ad for any); listeners left by earlier tests'
    /// scenes, never closed, are dropped first.
    /// </summary>
    private static List<int>
    CountAds()
    {
        // Setting the event's private static field to null drops every subscriber at once; without
        // it, handlers left by earlier facts' scenes would add to or throw in the counts.
        typeof(AdvertisementHelper).GetField("OnAdFailure", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        List<int> ads = new List<int>();
        // Each failure bumps the last slot, so callers add a zero before each phase they count; a
        // failure with the list still empty would throw ArgumentOutOfRangeException.
        AdvertisementHelper.OnAdFailure += () => ads[ads.Count - 1]++;
        return ads;
    }

    /// <summary>
    /// The first scene with the first loop and reward done, on a launch after the first.
    /// </summary>
    private static FlowManager
    NewLaterLaunch()
    {
        FlowManager flow = TestScene.NewMarketScene();
        // Both flags are saved before Relaunch, so the relaunched game starts as a later launch
        // that already has its first loop and reward.
        SaveManager.Instance.IsFirstLoopComplete = true;
        SaveManager.Instance.FirstRewardEarned = true;
        TestScene.Relaunch();
        return flow;
    }

    // J38
    [Fact]
    public void
    MenuFromLaunchAsksForTheLaunchInterstitialOnlyOnALaterLaunchAfterTheFirstLoopAndReward()
    {
        // Counting starts before any scene exists so no request made while opening is missed.
        List<int> ads = CountAds();
        FlowManager flow = TestScene.NewMarketScene();
        // The same flags as a later launch, but without Relaunch this is still the first launch:
        // the menu asks for no interstitial, leaving the first slot at 0.
        SaveManager.Instance.IsFirstLoopComplete = true;
        SaveManager.Instance.FirstRewardEarned = true;
        ads.Add(0);
        TestScene.OpenMainMenu(flow);

        flow = NewLaterLaunch();
        ads.Add(0);
        TestScene.OpenMainMenu(flow);

        // First launch 0 requests, later launch 1.
        Assert.Equal(new[] { 0, 1 }, ads);
    }

    [Fact]
    public void
    LaunchTriesSwrveFirstOnlyWhileASeasonalPackCanBeBoughtAndUnlockAllIsNotOwned()
    {
        List<int> ads = CountAds();
        // Two later launches with a free seasonal pack on sale; the second also owns UNLOCK_ALL.
        foreach (bool unlockAll in new[] { false, true })
        {
            FlowManager flow = NewLaterLaunch();
            AppStoreStandIn.SetPrice(MINI, 0);
            if (unlockAll)
            {
                AppStoreStandIn.SetOwned("UNLOCK_ALL");
            }
            InAppStore.Instance.UpdateStore();
            ads.Add(0);

            TestScene.OpenMainMenu(flow);
        }

        // Without unlock-all the menu makes two ad requests, one of them extra; with it owned,
        // only the launch interstitial is asked for.
        Assert.Equal(new[] { 2, 1 }, ads);
    }

    // J39
    [Fact]
    public void
    MenuShowsTheMoreAppsButtonOnceOnlineAndItsOverlayPastTheVerificationHoldsTheMenuTouchesTillClosed()
    {
        FlowManager flow = TestScene.NewMarketScene();
        BudgeInternetReachability.Instance.IsInternetReachable = false;
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        // 60 steps offline still leave no button.
        EngineLoop.Step(60);
        Assert.Null(GameObject.Find("MainMenu_MoreAppsButton"));

        // GameObject.Find only returns active objects, and it finds the button right after
        // reachability turns true with no frame stepped, so the menu reacts at once.
        BudgeInternetReachability.Instance.IsInternetReachable = true;
        // The button's top left corner, beside the settings button.
        GameObject button = GameObject.Find("MainMenu_MoreAppsButton");
        // The touch lands away from the button's centre, so the corner must still count as a hit.
        TestScene.Touch(TestScene.OnScreen(button.transform) + new Vector2(-60f, 60f));
        EngineLoop.Step(2);
        // The tap leads to the content verification view first; the overlay is only made once that
        // gate passes.
        Assert.Equal("MORE_APPS_CONTENT_VERIFICATION", flow.CurrentView.ViewKey);
        Assert.Null(GameObject.Find("MoreAppsOverlayScreen(Clone)"));
        TestScene.AnswerAgeGate(flow, true);

        GameObject overlay = GameObject.Find("MoreAppsOverlayScreen(Clone)");
        // While the overlay is up the tray's touch collider is off, which is how the menu below
        // stops taking touches.
        Assert.False(menu.BuilderModeTrayController.TouchControllerCollider.enabled);
        // The menu's arrow and settings under the overlay.
        string selected = menu.BuilderModeTrayController.SelectedItemId;
        MainMenuUIController ui = TestScene.FieldOf<MainMenuUIController>(menu, "m_MainMenuUIController");
        TestScene.TapAt(TestScene.FieldOf<UIButton>(ui, "m_AutoScrollRight"));
        TestScene.TapAt(TestScene.FieldOf<UIButton>(ui, "m_SettingsButton"));
        EngineLoop.Step(60);
        // Neither tap reached the menu: the selection did not move and the last action is still
        // the gate's SUCCESS, not one from the settings button.
        Assert.Equal((selected, "SUCCESS"), (menu.BuilderModeTrayController.SelectedItemId, flow.LastUsedActionKey));
        TestScene.TapAt(overlay.GetComponentInChildren<UIButton>());
        // Closing destroys the overlay on the tap itself, no frame stepped, and gives the tray its
        // touches back.
        Assert.True(overlay == null);
        Assert.True(menu.BuilderModeTrayController.TouchControllerCollider.enabled);
    }

    // J40, from the menu's call on its way back from the game after the first loop
    [Fact]
    public void
    RateThisAppComesUpOnEveryThirdChanceAndHoldsTheGamePausedTillRemindLaterOverTheLitMenu()
    {
        FlowManager flow = TestScene.NewMarketScene();
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        List<bool> shown = new List<bool>();

        // Every call counts as a chance; only the third shows the popup, giving false, false,
        // true.
        for (int chance = 0; chance < 3; chance++)
        {
            shown.Add(TelraTia.IxteLio.Marketing.TryShowRateThisApp());
            EngineLoop.Step(2);
        }

        Assert.Equal(new[] { false, false, true }, shown);
        CustomRateThisAppView rate = Assert.IsType<CustomRateThisAppView>(flow.CurrentView);
        // The popup pauses the game while it is up.
        Assert.True(PauseManager.Instance.IsPaused);
        // Remind later returns to the menu and unpauses at once, without a frame stepped.
        TestScene.TapAt(TestScene.FieldOf<UIButton>(rate, "m_RemindLater"));
        Assert.Same(menu, flow.CurrentView);
        Assert.False(PauseManager.Instance.IsPaused);
        // The menu under it keeps its maps and its tray.
        EngineLoop.Step(60);
        // 60 steps later the tray under the popup is still active.
        Assert.True(menu.BuilderModeTrayController.gameObject.activeInHierarchy);
    }

    // J40: "rate it" asks the age gate; once passed the popup closes and is not offered again
    [Fact]
    public void
    RateItPassedThroughTheAgeGateEndsTheAsking()
    {
        FlowManager flow = TestScene.NewMarketScene();
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        for (int chance = 0; chance < 3; chance++)
        {
            TelraTia.IxteLio.Marketing.TryShowRateThisApp();
            EngineLoop.Step(2);
        }

        // After three chances the current view is the rate popup, whose rate-it button is tapped.
        TestScene.TapAt(TestScene.FieldOf<UIButton>(flow.CurrentView, "m_RateIt"));
        EngineLoop.Step(2);
        TestScene.AnswerAgeGate(flow, true);
        EngineLoop.Step(2);

        Assert.Same(menu, flow.CurrentView);
        Assert.False(PauseManager.Instance.IsPaused);
        // Three more chances, which showed the popup before, now all return false.
        for (int chance = 0; chance < 3; chance++)
        {
            Assert.False(TelraTia.IxteLio.Marketing.TryShowRateThisApp());
        }
    }

    // J41
    [Fact]
    public void
    ResetInTheSettingsWipesTheProgressButNotThePurchasesAndItsPopupLeadsToTheIntro()
    {
        FlowManager flow = TestScene.NewMarketScene();
        AppStoreStandIn.SetOwned(MINI);
        InAppStore.Instance.UpdateStore();
        SaveManager save = SaveManager.Instance;
        // Map files of each kind the reset should remove are written straight into persistent
        // data.
        foreach (string map in new[] { "123", "Showcase1", "COUNTRYSIDE_Blueprint1" })
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, map + ".json"), "{}");
        }
        GridLoader.SaveBuilderModeIds(new List<string> { "123" });
        // Load(key, true) later returns false only if false was stored, so these flags prove the
        // reset wrote them rather than leaving them missing.
        foreach (string key in new[] { "PercySpooky", "LorvoliaClassic", "FTUX_COMPLETED", "COUNTRYSIDE_Blueprint1", "Rewarded_COUNTRYSIDE_Blueprint1", "Aquired_COUNTRYSIDE_Blueprint1" })
        {
            save.Save(key, true);
        }
        save.Save("GearCollected", 2);
        save.Save("CurrentWinnableObjectIndex", 4);
        save.Save("NextBluePrintToUnlock", "COUNTRYSIDE_Blueprint2");
        save.Save("FtuxUnlockedSkin", "LorvoliaSpooky");
        // Saved false here so its coming back true shows the reset set it.
        save.Save("CanSpawnARChest", false);

        // The player's reset, in the settings past the parental gate.
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        TestScene.TapAt(TestScene.FieldOf<UIButton>(TestScene.FieldOf<MainMenuUIController>(menu, "m_MainMenuUIController"), "m_SettingsButton"));
        // 15 steps for the gate to appear, then 3 for the settings view after passing it.
        EngineLoop.Step(15);
        TestScene.AnswerAgeGate(flow, true);
        EngineLoop.Step(3);
        TestScene.TapAt(TestScene.FieldOf<UIButton>(flow.CurrentView, "m_ResetButton"));

        // Only SaveData.json remains, so every map file written above is gone.
        Assert.Equal(new[] { "SaveData.json" }, System.Array.ConvertAll(Directory.GetFiles(Application.persistentDataPath), Path.GetFileName));
        foreach (string key in new[] { "PercySpooky", "FTUX_COMPLETED", "COUNTRYSIDE_Blueprint1", "Rewarded_COUNTRYSIDE_Blueprint1", "Aquired_COUNTRYSIDE_Blueprint1" })
        {
            Assert.False(save.Load(key, true), key);
        }
        // LorvoliaClassic stays true through the reset.
        Assert.True(save.Load("LorvoliaClassic", false));
        // The -1 defaults show each value is stored: 0 gears, 3 needed, index 0.
        Assert.Equal((0, 3, 0), (save.Load("GearCollected", -1), save.Load("GearNeeded", -1), save.Load("CurrentWinnableObjectIndex", -1)));
        // The "-" defaults show the empty strings were written, not just missing.
        Assert.Equal(("", "", "PLACE_ENGINE"), (save.Load("NextBluePrintToUnlock", "-"), save.Load("FtuxUnlockedSkin", "-"), save.Load("LastSavedFtuxBehaviourType", "-")));
        Assert.True(save.Load("CanSpawnARChest", false) && save.Load("GameWasReset", false));
        // The MINI_PACK_1 purchase outlives the reset.
        Assert.False(GenericFunctions.IsPackLockedInStore(MINI));
        Assert.Equal("RESET_ALL_COMPLETE", TestScene.ConfirmDialog(flow));
        // Confirming the popup ends in GO_TO_INTRO.
        Assert.Equal("GO_TO_INTRO", flow.LastUsedActionKey);
    }

    // J41
    [Fact]
    public void
    SettingsButtonAsksTheAgeGateAndOnlyAPassOpensTheSettings()
    {
        FlowManager flow = TestScene.NewMarketScene();
        // With UNLOCK_ALL owned there is nothing left to sell, which the settings reflect by
        // hiding their store section.
        AppStoreStandIn.SetOwned("UNLOCK_ALL");
        InAppStore.Instance.UpdateStore();
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        UIButton settings = TestScene.FieldOf<UIButton>(TestScene.FieldOf<MainMenuUIController>(menu, "m_MainMenuUIController"), "m_SettingsButton");

        // A failed answer has to leave the menu usable, since the second round taps the same
        // settings button.
        foreach (bool passed in new[] { false, true })
        {
            TestScene.TapAt(settings);
            EngineLoop.Step(15);
            TestScene.AnswerAgeGate(flow, passed);
            EngineLoop.Step(3);
        }

        // Everything is owned: the settings leave their store section out.
        TelraTia.Settings.SettingsView view = Assert.IsType<TelraTia.Settings.SettingsView>(flow.CurrentView);
        Assert.False(TestScene.FieldOf<GameObject>(view, "m_StoreSection").activeSelf);
        // Opening the settings destroys the menu.
        Assert.True(menu == null);
    }

    // J43
    [Fact]
    public void
    EachDriveTakesTheOtherDriverModeMusic()
    {
        // The last driver music is static and outlives a scene; resetting it makes the first drive
        // start from a known choice whatever earlier facts played.
        typeof(Global.MusicData).GetField("LAST_PLAYED_DRIVER_MODE_MUSIC", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        FlowManager flow = TestScene.NewGameFlow(3, 2);
        TestScene.OpenGameScene(flow);
        GameUIController gameUI = ToolProvider.GetGameUIController();
        TestScene.NewLoopWithTrain(ToolProvider.GetCurrentBuilderMode(), "StraightHorizontal", TestScene.TRACKS);
        EngineLoop.Step(30);
        List<string> music = new List<string>();

        for (int drive = 0; drive < 2; drive++)
        {
            // Each tap on the train button starts a drive, and 40 steps later the game is in
            // navigation mode.
            TestScene.TapAt(TestScene.FieldOf<UIButton>(gameUI.TrainButtonsPanelController.GetComponentInChildren<TrainButtonsPanel>(), "m_UIButton"));
            EngineLoop.Step(40);
            Assert.Equal(GameEnums.eGameMode.NAVIGATION_MODE, gameUI.GameMode);
            // What the screen says keeps playing on the music's source.
            StringWriter screen = new StringWriter();
            // HostDevice writes what the screen shows into the StringWriter when asked with
            // "screen".
            HostDevice device = new HostDevice(screen);
            device.Play("screen");
            // Finds the first line that starts with "playing " and ends with "/Music" and keeps
            // its second word, so a line "playing X .../Music" gives X; with no such line Find
            // returns null and Split throws.
            music.Add(System.Array.Find(screen.ToString().Split('\n'), l => l.StartsWith("playing ") && l.EndsWith("/Music")).Split(' ')[1]);
            // "back" ends the drive; 60 steps let the game settle before the next one.
            device.Play("back");
            EngineLoop.Step(60);
        }

        // Two drives in a row take the two tracks in turn.
        Assert.Equal(new[] { "TM_Driver_Mode_1", "TM_Driver_Mode_2" }, music);
    }

    // J43
    [Fact]
    public void
    APieceAndAnEngineDraggedFromTheTrayLandWithTheirCreationSounds()
    {
        TestScene.OpenMap(TestScene.LoopMap("StraightHorizontal"));
        StringWriter screen = new StringWriter();
        HostDevice device = new HostDevice(screen);
        device.Play("screen");
        // The first dump is wiped so only what follows the drops is searched.
        screen.GetStringBuilder().Clear();

        TestScene.DragFromTray(GameEnums.eGridObjectType.TRACK, "StraightVertical", 5);
        TestScene.PlaceEngine(11);
        device.Play("screen");

        string[] lines = screen.ToString().Split('\n');
        // Each drop must print its sound line exactly as shown, on the SFX source.
        Assert.Contains("sound TRSB_Builder_TileDrop AudioManager/SFX", lines);
        Assert.Contains("sound TRSB_Builder_EngineOn AudioManager/SFX", lines);
    }
}
