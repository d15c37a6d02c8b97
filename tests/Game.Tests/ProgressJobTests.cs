using System;
using System.Linq;
using AppStore;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Progress jobs: gears and the bag (J25), the upsell (J26), blueprints (J27), the collection
/// (J28) and the booklet payoff (J29), and the rules of what is won next.
/// </summary>
public class ProgressJobTests
{
    private const string BLUEPRINT = "COUNTRYSIDE_Blueprint1";

    [Fact]
    public void ThreeGearsCollectedByTheTrainOpenTheBagOnTheNextRewardAndGoToTheCollection()
    {
        // J25
        FlowManager flow = NewGameFlow(3, 2);
        StartProgress();
        BuilderMode builderMode = SelectMap("MyGrid");
        OpenGameScene(flow);
        BasicTrain train = NewLoopWithTrain(builderMode, "StraightHorizontal", TRACKS);

        for (int i = 0; i < 2; i++)
        {
            DriveOver(train, NextGear(builderMode.GearSpawner));
            EngineLoop.Step(30 * 6);
        }
        Assert.Equal(2, builderMode.GearController.CollectedGears);
        Assert.False(SaveManager.Instance.Load("TrainStation", false));
        DriveOver(train, NextGear(builderMode.GearSpawner));
        EngineLoop.Step(30 * 6);

        Assert.Equal("GO_TO_COLLECTION", flow.LastUsedActionKey);
        Assert.Equal("TrainStation", WinnableObjectManager.Instance.WinnableItem);
        Assert.True(SaveManager.Instance.Load("TrainStation", false));
        Assert.Equal(0, SaveManager.Instance.Load("GearCollected", -1));
    }

    [Fact]
    public void GearsSpawnOnABookletPlayedFromTheMenuAndAgainBackFromTheCollection()
    {
        // J10, J25, J28
        FlowManager flow = NewMainMenuScene(NewGameFlow());
        SeedTabs();
        SeedCollection("COUNTRYSIDE", "Lorvolia", "LorvoliaClassic");
        SeedBlueprint(BLUEPRINT, 2, 1, (1, "StraightHorizontal"), (2, "StraightHorizontal"));
        SaveManager.Instance.Save("LastSavedBuilderId", BLUEPRINT);
        OpenMainMenu(flow);
        EngineLoop.Step(60);
        FieldOf<UIButton>(ToolProvider.GetMainMenuUIController(), "m_PlayButton").OnButtonFire();
        EngineLoop.Step(60);
        Assert.IsType<BuilderView>(flow.CurrentView);
        Drop(ToolProvider.GetCurrentBuilderMode(), "StraightHorizontal", TRACKS, 1);
        NextGear(ToolProvider.GetCurrentBuilderMode().GearSpawner);

        flow.TriggerAction("GO_TO_COLLECTION");
        EngineLoop.Step(30);
        Press(FieldOf<UIButton>(Assert.IsType<Collection>(flow.CurrentView), "m_BackButton"));
        EngineLoop.Step(5);

        Assert.IsType<BuilderView>(flow.CurrentView);
        NextGear(ToolProvider.GetCurrentBuilderMode().GearSpawner);
    }

    [Fact]
    public void WithNothingLeftToWinForFreeTheBagIsLockedAndTappingItOpensTheStoreOnTheTopPack()
    {
        // J26
        FlowManager flow = NewGameFlow(3, 2);
        StartProgress();
        Win("TrainStation", "StandardLoopVertical", "GrassMountain", "WindmillVertical", "StandardWhirlRail");
        SaveManager.Instance.Save("GearCollected", 2);
        BuilderMode builderMode = SelectMap("MyGrid");
        OpenGameScene(flow);
        BasicTrain train = NewLoopWithTrain(builderMode, "StraightHorizontal", TRACKS);
        Assert.True(Global.UpsellHelper.IsInUpsell);

        DriveOver(train, NextGear(builderMode.GearSpawner));
        EngineLoop.Step(30 * 6);
        Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
        Assert.True(FieldOf<Transform>(bag, "m_LockedDisplay").gameObject.activeSelf);
        Assert.Equal("GO_TO_GAME_SCENE", flow.LastUsedActionKey);

        Press(bag);
        EngineLoop.Step(30 * 3);

        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
        Assert.Equal("SPOOKY_FOREST", FieldOf<Component>(store, "m_StoreButton").name);
        Assert.True(SaveManager.Instance.Load("UPSELL_SEEN_KEY", false));
        Assert.Equal(3, builderMode.GearController.CollectedGears);
    }

    [Fact]
    public void PlacingTheLastBlueprintPieceCompletesItAndRewardsItsTrainSkin()
    {
        // J27
        FlowManager flow = NewGameFlow();
        StartProgress();
        SeedTabs();
        SeedCollection("COUNTRYSIDE", "Lorvolia", "LorvoliaConstruction");
        SeedBlueprint(BLUEPRINT, 2, 1, (1, "StraightHorizontal"), (2, "StraightHorizontal"));
        BuilderMode builderMode = SelectMap(BLUEPRINT);
        OpenGameScene(flow);
        Assert.Equal(new[] { "StraightHorizontal" }, BlueprintController.Instance.ValidTrackItems);

        Drop(builderMode, "StraightHorizontal", TRACKS, 1);
        Assert.False(SaveManager.Instance.Load(BLUEPRINT, false));
        Drop(builderMode, "StraightHorizontal", TRACKS, 2);
        Assert.True(SaveManager.Instance.Load(BLUEPRINT, false));
        Assert.False(Global.Blueprints.IsRewarded(BLUEPRINT));
        EngineLoop.Step(30 * 12);

        Assert.True(Global.Blueprints.IsRewarded(BLUEPRINT));
        Assert.Equal("LorvoliaConstruction", WinnableObjectManager.Instance.WinnableItem);
        Assert.Equal(GameEnums.eRewardType.TRAIN_SKIN, WinnableObjectManager.Instance.RewardType);
        Assert.IsType<Collection>(flow.CurrentView);
    }

    [Fact]
    public void TheCollectionShowsTheWonSkinOnItsShelfAndBackInTheGameItsPackHasNewItems()
    {
        // J28
        FlowManager flow = NewGameFlow();
        StartProgress();
        SeedCollection("COUNTRYSIDE", "Lorvolia", "LorvoliaClassic", "LorvoliaConstruction");
        SelectMap("MyGrid");
        OpenGameScene(flow);

        // A completed blueprint's reward; the bag flies to the collection.
        WinnableObjectManager.Instance.FindNextBlueprintReward(BLUEPRINT);
        ToolProvider.GetGameUIController().ActivateBag();
        EngineLoop.Step(60);
        Collection collection = Assert.IsType<Collection>(flow.CurrentView);
        ShelfItem shelfItem = collection.GetComponentsInChildren<ShelfItem>().First(item => item.ItemName == "LorvoliaConstruction");
        Assert.True(shelfItem.IsItemLocked);
        OpenBag(collection);

        Assert.True(SaveManager.Instance.Load("LorvoliaConstruction", false));
        Assert.Contains("LorvoliaConstruction", WinnableObjectManager.Instance.FreeAndUnlockedItems);
        Assert.False(shelfItem.IsItemLocked);
        UIButton back = FieldOf<UIButton>(collection, "m_BackButton");
        Assert.True(back.gameObject.activeSelf);
        Press(back);
        EngineLoop.Step(5);

        Assert.IsType<BuilderView>(flow.CurrentView);
        Assert.Equal("COUNTRYSIDE", SaveManager.Instance.Load("NewItemsInCollection", ""));
        Assert.Equal("", WinnableObjectManager.Instance.WinnableItem);
    }

    [Fact]
    public void AnItemCompletingABlueprintOpensItsBookletPayoffAndTheCollectionCarriesOnAfter()
    {
        // J29
        FlowManager flow = NewGameFlow();
        StartProgress();
        AppStoreStandIn.SetOwned("SPOOKY_FOREST");
        InAppStoreController.Instance.RestorePurchases();
        Win("TrainStation", "StandardLoopVertical", "SpookyCastleRampRight", "PileOfDeadLeavesVertical", "HollowLogTunnelVertical", "PirateShip");
        SeedCollection("SPOOKY_FOREST", "Percy", "PercyClassic", "PercyDino");
        SeedView("BookletPayoff");
        SelectMap("MyGrid");
        OpenGameScene(flow);
        // The gear bag's payoff picks the reward and goes to the collection.
        Assert.True(WinnableObjectManager.Instance.FindNextWinnableObject(true));
        Assert.Equal("PercyDino", WinnableObjectManager.Instance.WinnableItem);
        flow.TriggerAction("GO_TO_COLLECTION");
        EngineLoop.Step(2);
        Collection collection = Assert.IsType<Collection>(flow.CurrentView);

        OpenBag(collection);

        Assert.True(Global.Blueprints.BlueprintRequirementsCompleted("SPOOKY_FOREST_Blueprint2"));
        Assert.Equal("SPOOKY_FOREST", OpenedWith.Parameters["PackIDKey"]);
        Assert.Equal(2, OpenedWith.Parameters["PackLevelKey"]);
        Assert.Same(collection, flow.CurrentView);
        Assert.Equal("BOOKLET_PAYOFF", flow.LastActiveViewKey);
        Assert.True(FieldOf<UIButton>(collection, "m_BackButton").gameObject.activeSelf);
        Assert.Equal("", SaveManager.Instance.Load("NextBluePrintToUnlock", "?"));
    }

    [Fact]
    public void NextWinnableIsTheBlueprintsNextPieceThenTheNextLevelsBlueprintThenAnOwnedPacksSkin()
    {
        NewProgress();
        WinnableObjectManager winnables = WinnableObjectManager.Instance;

        // Level 1 of the free pack is complete from the start; level 2's first pieces are given.
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("COUNTRYSIDE_Blueprint2", winnables.NextBlueprintToUnlock);
        Assert.Equal("TrainStation", winnables.WinnableItem);
        Assert.Equal(GameEnums.eRewardType.TOY_TRACK, winnables.RewardType);

        Win("TrainStation");
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("StandardLoopVertical", winnables.WinnableItem);

        Win("StandardLoopVertical");
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("COUNTRYSIDE_Blueprint3", winnables.NextBlueprintToUnlock);
        Assert.Equal("GrassMountain", winnables.WinnableItem);

        // Once the free pack is all won, only a bought pack's skins are left.
        Win("GrassMountain", "WindmillVertical", "StandardWhirlRail");
        Assert.False(winnables.FindNextWinnableObject(true));
        AppStoreStandIn.SetOwned("MINI_PACK_1");
        InAppStoreController.Instance.RestorePurchases();
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("IronBertNeon", winnables.WinnableItem);
        Assert.Equal(GameEnums.eRewardType.TRAIN_SKIN, winnables.RewardType);
    }

    [Fact]
    public void LockedPacksHaveNoBlueprintLevelAndTheGameIsFinishedOnlyWhileEveryRewardIsWon()
    {
        NewProgress();
        Assert.Equal(1, Global.Blueprints.CurrentBlueprintLevel("COUNTRYSIDE"));
        Assert.Equal(0, Global.Blueprints.CurrentBlueprintLevel("SPOOKY_FOREST"));
        Assert.False(Global.Blueprints.BlueprintRequirementsCompleted("SPOOKY_FOREST_Blueprint1"));

        Win("TrainStation", "StandardLoopVertical");
        Assert.True(Global.Blueprints.BlueprintRequirementsCompleted("COUNTRYSIDE_Blueprint2"));
        Assert.Equal(2, Global.Blueprints.CurrentBlueprintLevel("COUNTRYSIDE"));

        // Bought, the pack's free pieces complete its first blueprint.
        AppStoreStandIn.SetOwned("SPOOKY_FOREST");
        InAppStoreController.Instance.RestorePurchases();
        WinnableObjectManager.Instance.LoadWinnableItems();
        Assert.Equal(1, Global.Blueprints.CurrentBlueprintLevel("SPOOKY_FOREST"));

        Assert.False(WinnableObjectManager.Instance.UpdateIsGameFinished());
        WinEverything();
        Assert.True(WinnableObjectManager.Instance.IsGameFinished());

        // One half of a two-part piece taken back is a reward left to win.
        SaveManager.Instance.Save("SeaSerpentTail", false);
        Assert.False(WinnableObjectManager.Instance.UpdateIsGameFinished());
        Assert.False(WinnableObjectManager.Instance.IsGameFinished());
    }

    [Fact]
    public void GearsSpawnOnlyInTheGameSceneInBuildModeAfterTheTutorialUntilEverythingIsWon()
    {
        FlowManager flow = NewGameFlow();
        StartProgress();
        GearSpawner spawner = SelectMap("MyGrid").GearSpawner;
        Assert.False(spawner.CanSpawnGear());
        OpenGameScene(flow);
        Assert.True(spawner.CanSpawnGear());

        ToolProvider.GetGameUIController().GameMode = GameEnums.eGameMode.AR_MODE;
        Assert.False(spawner.CanSpawnGear());
        ToolProvider.GetGameUIController().GameMode = GameEnums.eGameMode.BUILD_MODE;
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        Assert.False(spawner.CanSpawnGear());
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        WinEverything();
        Assert.False(spawner.CanSpawnGear());
    }
}
