using System;
using System.Collections.Generic;
using System.IO;
using AppStore;
using TelraTia.Extensions;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// Progress jobs: gears and the bag (J25), the upsell (J26), blueprints (J27), the collection
/// (J28) and the booklet payoff (J29), and the rules of what is won next.
/// </summary>
public class ProgressJobTests
{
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
        foreach (List<string> requirements in Global.Blueprints.BlueprintsRequirements.Values)
        {
            requirements.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
        }
        Global.Blueprints.NonBlueprintItems.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
        Assert.True(WinnableObjectManager.Instance.IsGameFinished());

        // One half of a two-part piece taken back is a reward left to win.
        SaveManager.Instance.Save("SeaSerpentTail", false);
        Assert.False(WinnableObjectManager.Instance.UpdateIsGameFinished());
        Assert.False(WinnableObjectManager.Instance.IsGameFinished());
    }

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
    public void WithNothingLeftToWinForFreeTheBagIsLockedAndTappingItOpensTheStoreOnTheTopPack()
    {
        // J26
        FlowManager flow = NewGameFlow(3, 2);
        StartProgress();
        Win("TrainStation", "StandardLoopVertical", "GrassMountain", "WindmillVertical", "StandardWhirlRail");
        SaveManager.Instance.Save("GearCollected", 2);
        SeedStore("SPOOKY_FOREST");
        BuilderMode builderMode = SelectMap("MyGrid");
        OpenGameScene(flow);
        BasicTrain train = NewLoopWithTrain(builderMode, "StraightHorizontal", TRACKS);
        Assert.True(Global.UpsellHelper.IsInUpsell);

        DriveOver(train, NextGear(builderMode.GearSpawner));
        EngineLoop.Step(30 * 6);
        Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
        Assert.True(PartOf<Transform>(bag, "m_LockedDisplay").gameObject.activeSelf);
        Assert.Equal("GO_TO_GAME_SCENE", flow.LastUsedActionKey);

        Press(bag);
        EngineLoop.Step(30 * 3);

        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
        Assert.Equal("SPOOKY_FOREST", PartOf<Component>(store, "m_StoreButton").name);
        Assert.True(SaveManager.Instance.Load("UPSELL_SEEN_KEY", false));
        Assert.Equal(3, builderMode.GearController.CollectedGears);
    }
}

public class ProgressExplore
{
    [Fact]
    public void Explore()
    {
        StringWriter log = new StringWriter();
        TextWriter old = Console.Error;
        Console.SetError(log);
        try
        {
            FlowManager flow = NewGameFlow(3, 2);
            StartProgress();
            SeedTabs();
            SeedBlueprint("COUNTRYSIDE_Blueprint1", 2, 1, (1, "StraightHorizontal"), (2, "StraightHorizontal"));
            BuilderMode builderMode = SelectMap("COUNTRYSIDE_Blueprint1");
            Console.Error.WriteLine("BP " + builderMode.IsBlueprint + " ghost " + (builderMode.Grid.GetTileFromIndex(2).GhostObject != null));
            OpenGameScene(flow);
            var tt = ToolProvider.GetGameUIController().TrayTabsController;
            Console.Error.WriteLine("TABS " + tt.ToggleButtonGroup.m_ToggleBtnList.Count + " pressed " + tt.ToggleButtonGroup.PressedButtonId + " anchors " + PartOf<System.Collections.Generic.List<Transform>>(tt, "m_TabAnchors").Count);
            Console.Error.WriteLine("remaining " + string.Join(",", BlueprintController.Instance.GetRemainingUnplacedObjects()));
            Drop(builderMode, "StraightHorizontal", TRACKS, 1);
            Console.Error.WriteLine("saved1 " + SaveManager.Instance.Load("COUNTRYSIDE_Blueprint1", false));
            Drop(builderMode, "StraightHorizontal", TRACKS, 2);
            Console.Error.WriteLine("saved " + SaveManager.Instance.Load("COUNTRYSIDE_Blueprint1", false));
            EngineLoop.Step(30 * 10);
            Console.Error.WriteLine("END " + flow.LastUsedActionKey + " " + WinnableObjectManager.Instance.WinnableItem + " rewarded " + Global.Blueprints.IsRewarded("COUNTRYSIDE_Blueprint1"));
        }
        finally
        {
            Console.SetError(old);
            File.WriteAllText("/tmp/w2prog_explore.txt", log.ToString());
        }
    }
}
