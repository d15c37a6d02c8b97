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
public class MarketJobTests
{
    private const string MINI = "MINI_PACK_1";

    private static T
    Get<T>(object owner, string field)
    {
        for (System.Type type = owner.GetType(); ; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                return (T)info.GetValue(owner);
            }
        }
    }

    // J30
    [Fact]
    public void
    StoreOpensOnThePackAndAnApprovedPurchaseEndsInThePayoff()
    {
        FlowManager flow = TestScene.NewMarketScene();
        TestScene.SeedStore(MINI);
        TestScene.SeedBoxPayoff(7);

        flow.TriggerAction("GO_TO_STORE", new Dictionary<string, object> { { StoreLorvoliaView.STORE_PRODUCT_KEY, MINI } });
        EngineLoop.Step(90);
        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
        CustomStoreBuyButton buy = Get<CustomStoreBuyButton>(store, "m_StoreButton");
        Assert.Equal(MINI, buy.name);
        Assert.True(TouchManager.Instance.IsHandlingTouches);

        AppStoreStandIn.SimulatePurchaseApproved(MINI);
        TestScene.Tap(buy.UIButton);
        EngineLoop.Step(2);
        ((TelraTia.AgeGates.AgeGateView)flow.CurrentView).Answer(true);
        Assert.False(GenericFunctions.IsPackLockedInStore(MINI));
        Assert.Equal(MINI, SaveManager.Instance.Load("NewItemsInCollection", ""));
        EngineLoop.Step(30 * 5);
        Assert.Same(store, flow.CurrentView);
        Assert.NotNull(Object.FindObjectOfType<BoxPayoff>());
        EngineLoop.Step(30 * 10);

        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
        Assert.Equal("STORE", flow.LastActiveViewKey);
        Assert.True(store == null);
    }

    // J31
    [Fact]
    public void
    PackTheStoreListsFreeOnlineIsSeasonalYetStaysLockedUntilBought()
    {
        FlowManager flow = TestScene.NewMarketScene();
        TestScene.SeedStore(MINI);
        AppStoreStandIn.SetPrice(MINI, 0);
        InAppStore.Instance.UpdateStore();

        flow.TriggerAction("GO_TO_STORE", new Dictionary<string, object> { { StoreLorvoliaView.STORE_PRODUCT_KEY, MINI } });
        EngineLoop.Step(90);
        CustomStoreBuyButton buy = Get<CustomStoreBuyButton>(flow.CurrentView, "m_StoreButton");

        Assert.True(GenericFunctions.IsSeasonalPack(MINI));
        Assert.Equal("SEASONAL_FREE", Get<TextMesh>(buy, "m_BuyText").text);
        Assert.True(GenericFunctions.IsPackLockedInStore(MINI));
        BudgeInternetReachability.Instance.IsInternetReachable = false;
        Assert.False(GenericFunctions.IsSeasonalPack(MINI));
    }

    // J38
    [Fact]
    public void
    MenuFromLaunchAsksForTheLaunchInterstitialOnlyOnALaterLaunchAfterTheFirstLoopAndReward()
    {
        int ads = 0;
        System.Action count = () => ads++;
        AdvertisementHelper.OnAdFailure += count;
        try
        {
            foreach (bool laterLaunch in new[] { false, true })
            {
                FlowManager flow = TestScene.NewMainMenuScene();
                SaveManager.Instance.IsFirstLoopComplete = true;
                SaveManager.Instance.FirstRewardEarned = true;
                if (laterLaunch)
                {
                    TestScene.Relaunch();
                }

                TestScene.OpenMainMenu(flow);

                Assert.Equal(laterLaunch ? 1 : 0, ads);
            }
        }
        finally
        {
            AdvertisementHelper.OnAdFailure -= count;
        }
    }

    // J39
    [Fact]
    public void
    MenuShowsTheMoreAppsButtonOnceOnlineAndItsTapOpensTheOverlayOverTheMenu()
    {
        FlowManager flow = TestScene.NewMainMenuScene();
        TestScene.SeedButtonPrefab("Prefabs/MoreApps/MainMenu_MoreAppsAnchor");
        TestScene.SeedButtonPrefab("Prefabs/MoreApps/MoreAppsOverlayScreen");
        BudgeInternetReachability.Instance.IsInternetReachable = false;
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        EngineLoop.Step(60);
        Assert.Null(GameObject.Find("MainMenu_MoreAppsButton"));

        BudgeInternetReachability.Instance.IsInternetReachable = true;
        GameObject button = GameObject.Find("MainMenu_MoreAppsButton");
        TestScene.Tap(button.GetComponentInChildren<UIButton>());

        Assert.NotNull(GameObject.Find("MoreAppsOverlayScreen(Clone)"));
        Assert.False(menu.BuilderModeTrayController.TouchControllerCollider.enabled);
        flow.TriggerAction("GO_TO_COLLECTION");
        EngineLoop.Step(3);
        Assert.True(button == null);
    }

    // J41
    [Fact]
    public void
    ResetWipesTheProgressButNotThePurchasesAndItsPopupLeadsToTheIntro()
    {
        FlowManager flow = TestScene.NewMarketScene();
        AppStoreStandIn.SetOwned(MINI);
        InAppStore.Instance.UpdateStore();
        SaveManager save = SaveManager.Instance;
        foreach (string map in new[] { "123", "Showcase1", "COUNTRYSIDE_Blueprint1" })
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, map + ".json"), "{}");
        }
        GridLoader.SaveBuilderModeIds(new List<string> { "123" });
        foreach (string key in new[] { "PercySpooky", "LorvoliaClassic", "FTUX_COMPLETED", "COUNTRYSIDE_Blueprint1", "Rewarded_COUNTRYSIDE_Blueprint1", "Aquired_COUNTRYSIDE_Blueprint1" })
        {
            save.Save(key, true);
        }
        save.Save("GearCollected", 2);
        save.Save("CurrentWinnableObjectIndex", 4);
        save.Save("NextBluePrintToUnlock", "COUNTRYSIDE_Blueprint2");
        save.Save("FtuxUnlockedSkin", "LorvoliaSpooky");
        save.Save("CanSpawnARChest", false);

        GenericFunctions.Reset();

        Assert.Equal(new[] { "SaveData.json" }, System.Array.ConvertAll(Directory.GetFiles(Application.persistentDataPath), Path.GetFileName));
        foreach (string key in new[] { "PercySpooky", "FTUX_COMPLETED", "COUNTRYSIDE_Blueprint1", "Rewarded_COUNTRYSIDE_Blueprint1", "Aquired_COUNTRYSIDE_Blueprint1" })
        {
            Assert.False(save.Load(key, true), key);
        }
        Assert.True(save.Load("LorvoliaClassic", false));
        Assert.Equal((0, 3, 0), (save.Load("GearCollected", -1), save.Load("GearNeeded", -1), save.Load("CurrentWinnableObjectIndex", -1)));
        Assert.Equal(("", "", "PLACE_ENGINE"), (save.Load("NextBluePrintToUnlock", "-"), save.Load("FtuxUnlockedSkin", "-"), save.Load("LastSavedFtuxBehaviourType", "-")));
        Assert.True(save.Load("CanSpawnARChest", false) && save.Load("GameWasReset", false));
        Assert.False(GenericFunctions.IsPackLockedInStore(MINI));
        EngineLoop.Step(2);
        Dictionary<string, object> popup = Get<Dictionary<string, object>>(flow.CurrentView, "m_Parameters");
        ((DialogBuilder)popup[DialogBuilder.DIALOG_KEY]).Confirm();
        Assert.Equal("GO_TO_INTRO", flow.LastUsedActionKey);
    }
}
