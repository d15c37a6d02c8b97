/*
 * Checks progression: gears collected by a train fill the bag, the bag gives the next winnable
 * reward in the collection, blueprints are built from the tray and rewarded, booklet payoffs
 * follow completed blueprints, and the winnable order and finished state are decided. Facts start
 * from NewGame, which seeds a map and any items already won, then use static TestScene helpers to
 * open the menu, play a map, drag, tap and swipe, while StepUntil advances frames until a
 * condition holds within a limit. State passes through SaveManager keys such as GearCollected and
 * item flags, WinnableObjectManager's current reward, and store ownership, which here counts only
 * after SetOwned is followed by a restore and, where items must reload, LoadWinnableItems.
 */
using System;
using System.IO;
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
    /// <summary>
    /// Used as a blueprint resource name, as the save flag set once that blueprint is complete, and
    /// as the name of the player's saved map file.
    /// </summary>
    private const string BLUEPRINT = "COUNTRYSIDE_Blueprint1";

    /// <summary>
    /// What the free pack's bags hold, all won: nothing more to win for free.
    /// </summary>
    private static readonly string[] FREE_PACK_WON = { "TrainStation", "StandardLoopVertical", "GrassMountain", "WindmillVertical", "StandardWhirlRail" };

    [Fact]
    public void ThreeGearsCollectedByTheTrainOpenTheBagOnTheNextRewardAndGoToTheCollection()
    {
        // J25
        FlowManager flow = NewGame(LOOP_MAP);
        // Starting at 1, the train's next gear makes 2 with nothing won yet; the one after fills
        // the bag.
        SaveManager.Instance.Save("GearCollected", 1);
        // PlayFromMenu returns the played map, and pushing its speed lever sends the train out to
        // pick up gears.
        PushSpeedLever(PlayFromMenu(OpenMainMenu(flow), "MyGrid"));

        StepUntil(() => ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears == 2, 90f);
        Assert.False(SaveManager.Instance.Load("TrainStation", false));
        // The limit given to StepUntil bounds how long it waits for the condition.
        StepUntil(() => flow.CurrentView is Collection, 90f);

        // The filled bag sends the flow to the collection, the free pack's first item is the
        // reward and saved as won, and the gear count starts over at 0.
        Assert.Equal("GO_TO_COLLECTION", flow.LastUsedActionKey);
        Assert.Equal("TrainStation", WinnableObjectManager.Instance.WinnableItem);
        Assert.True(SaveManager.Instance.Load("TrainStation", false));
        Assert.Equal(0, SaveManager.Instance.Load("GearCollected", -1));
    }

    [Fact]
    public void AMapPlayedAfterAWaitInTheMenuGetsItsFirstGearAfterTheSpawnTimeNotAsTheSceneOpens()
    {
        // J25: the visit's gear timer starts when the game scene's controls are set up.
        FlowManager flow = NewGame(LOOP_MAP);
        MainMenuView menu = OpenMainMenu(flow);
        // 360 steps in the menu before the map is played.
        EngineLoop.Step(30 * 12);
        GearSpawner spawner = PlayFromMenu(menu, "MyGrid").GetComponentInChildren<GearSpawner>();

        // No gear on arrival shows the menu wait did not count toward the spawn; one then appears
        // within the limit.
        Assert.Empty(spawner.GearsOnGrid);
        StepUntil(() => spawner.GearsOnGrid.Count > 0, 45f);
    }

    [Fact]
    public void WithNothingLeftToWinForFreeTheBagIsLockedTappingItOpensTheStoreOnTheTopPackAndClosingItBreaksTheGears()
    {
        // J26
        // A loop in the middle of the board and a tree below it, where the bag shows.
        string map = Map(9, 6, (22, "TopRightTurn"), (23, "TopLeftTurn"), (31, "BottomRightTurn"), (32, "BottomLeftTurn"))
            .Replace("\"TrainCount\":0", LOOP_TRAIN.Replace("\"TrainPosX\":1", "\"TrainPosX\":3").Replace("\"TrainPosZ\":1", "\"TrainPosZ\":2.4").Replace("270", "0"))
            .Replace("\"RoamingIndexCount\":0", "\"RoamingIndexCount\":1,\"RoamingIndex0\":{\"RoamingObject\":\"RoundTree\",\"ObjectType\":4,\"RoamingObjectPosX\":4,"
            + "\"RoamingObjectPosY\":0,\"RoamingObjectPosZ\":0,\"RoamingObjectPRotationX\":0,\"RoamingObjectRotationY\":0,\"RoamingObjectRotationZ\":0}");
        // The map above edits generated JSON: the empty train list becomes LOOP_TRAIN moved and
        // with every "270" set to "0", and the empty roaming list gains one RoundTree.
        FlowManager flow = NewGame(map, FREE_PACK_WON);
        // Two gears saved, so the next one collected is the third.
        SaveManager.Instance.Save("GearCollected", 2);
        // With every free item won, the upsell is already on before play.
        Assert.True(Global.UpsellHelper.IsInUpsell);
        PushSpeedLever(PlayFromMenu(OpenMainMenu(flow), "MyGrid"));

        Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
        // The bag takes touches once its collider is enabled, and shows its locked display rather
        // than opening the collection.
        StepUntil(() => FieldOf<Collider>(bag, "m_TouchCollider").enabled, 90f);
        Assert.True(FieldOf<Transform>(bag, "m_LockedDisplay").gameObject.activeSelf);
        Assert.IsType<BuilderView>(flow.CurrentView);
        Tap(bag, 30 * 3);

        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
        // Tapping the locked bag opens the store on SPOOKY_FOREST, marks the upsell seen, and
        // keeps the three gears until the store closes.
        Assert.Equal("SPOOKY_FOREST", FieldOf<Component>(store, "m_StoreButton").name);
        Assert.True(SaveManager.Instance.Load("UPSELL_SEEN_KEY", false));
        Assert.Equal(3, ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears);
        UIPanel close = FieldOf<UIPanel>(store, "m_CloseButtonUIPanel");
        // The close tap only lands once its panel has a collider, so it waits for one.
        StepUntil(() => close.GetComponentInChildren<Collider>() != null, 5f);
        Tap(close, 0);
        // Closing the store without buying resets the saved gears to 0 and returns to the builder.
        StepUntil(() => SaveManager.Instance.Load("GearCollected", -1) == 0, 20f);
        Assert.IsType<BuilderView>(flow.CurrentView);
    }

    [Fact]
    public void BuildingABookletsBlueprintPieceByPieceCompletesItAndRewardsItsTrainSkinInTheCollection()
    {
        // J10, J27
        FlowManager flow = NewGame(LOOP_MAP);
        // The booklet's map: two straights on a two-tile board.
        Seed(Global.BuilderModeSaveData.BlueprintMapPath + BLUEPRINT, typeof(TextAsset), new TextAsset("{\"GridWidth\":2,\"GridDepth\":1,"
            + "\"TileIndex1\":{\"SnapObject\":\"StraightHorizontal\",\"SnapObjectOrientation\":0},\"TileIndex2\":{\"SnapObject\":\"StraightHorizontal\",\"SnapObjectOrientation\":0},"
            + "\"RoamingIndexCount\":0,\"TrainCount\":0}"));
        // Seed put a two-tile map at the blueprint's resource path, so completing it takes two
        // grass tiles and two straights.
        PlayFromMenu(OpenMainMenu(flow), BLUEPRINT);
        Assert.True(ToolProvider.GetCurrentBuilderMode().IsBlueprint);

        // The ground first, then the track.
        DragFromTray("ShortGreenGrass", 1);
        DragFromTray("ShortGreenGrass", 2);
        // With the ground laid, the only track the blueprint accepts is the straight.
        Assert.Equal(new[] { "StraightHorizontal" }, BlueprintController.Instance.ValidTrackItems);
        DragFromTray("StraightHorizontal", 1);
        // One straight of two leaves the blueprint unfinished.
        Assert.False(SaveManager.Instance.Load(BLUEPRINT, false));
        // The booklet's map, played from the menu, gets its gears.
        StepUntil(() => ToolProvider.GetCurrentBuilderMode().GearSpawner.GearsOnGrid.Count > 0, 90f);
        DragFromTray("StraightHorizontal", 2);
        // The second straight completes it and sets its save flag at once.
        Assert.True(SaveManager.Instance.Load(BLUEPRINT, false));
        StepUntil(() => flow.CurrentView is Collection, 20f);

        // The collection then shows it rewarded, with the blueprint's train skin as the reward.
        Assert.True(Global.Blueprints.IsRewarded(BLUEPRINT));
        Assert.Equal("LorvoliaConstruction", WinnableObjectManager.Instance.WinnableItem);
        Assert.Equal(GameEnums.eRewardType.TRAIN_SKIN, WinnableObjectManager.Instance.RewardType);
    }

    [Fact]
    public void ABookletsGroundIsPaintedFromTheTrayOverItsGhostsWhichStayAndReturnLeadsToTheMenu()
    {
        // J27
        FlowManager flow = NewGame(LOOP_MAP);
        // Played from the menu, the blueprint gives every tile a ghost.
        PlayFromMenu(OpenMainMenu(flow), BLUEPRINT);
        BuilderMode map = ToolProvider.GetCurrentBuilderMode();
        Assert.All(map.Grid.TileList, tile => Assert.NotNull(tile.GhostObject));

        // The grass is dropped on tile 23 over its ghost.
        DragFromTray("ShortGreenGrass", 23);
        // A drag started on a ghost tile paints too.
        Swipe(TileOnScreen(41), TileOnScreen(37));
        EngineLoop.Step(30);

        // Painting fills the tile's snapped object, and every ghost remains.
        Assert.Equal("ShortGreenGrass", map.Grid.GetTileFromIndex(23).SnappedObject.ObjectID);
        Assert.All(map.Grid.TileList, tile => Assert.NotNull(tile.GhostObject));
        // The return panel's button leads back to the menu.
        Tap(FieldOf<UIButton>(ToolProvider.GetGameUIController().ReturnPanel, "m_Button"), 150);
        Assert.IsType<MainMenuView>(flow.CurrentView);
    }

    [Fact]
    public void ToysDroppedOnTheirGhostsTakeTheirPlacesAndCompleteTheBooklet()
    {
        // J27
        FlowManager flow = NewGame(LOOP_MAP);
        // The player's booklet, built but for its toys.
        string blueprint = Resources.Load<TextAsset>(Global.BuilderModeSaveData.BlueprintMapPath + BLUEPRINT).text;
        // The saved map copies the blueprint with its roaming count set from 5 to 0, so the built
        // map has every piece but the five toys.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, BLUEPRINT + ".json"), blueprint.Replace("\"RoamingIndexCount\":5", "\"RoamingIndexCount\":0"));
        PlayFromMenu(OpenMainMenu(flow), BLUEPRINT);
        // A drag started on a toy's ghost leaves it where it is.
        Swipe(TileOnScreen(23), TileOnScreen(41));
        EngineLoop.Step(30);

        string[] toys = { "Cottage1", "WaterTower", "RoundTree", "RockFormation1", "RockFormation2" };
        for (int i = 0; i < toys.Length; i++)
        {
            // The toys are dropped on tiles 21 to 25 in order.
            DragFromTray(toys[i], 21 + i);
        }

        // Five objects, none a ghost: each drop took its ghost's place rather than adding a new
        // one.
        Assert.All(ToolProvider.GetCurrentBuilderMode().FreeGridObjects, toy => Assert.False(toy.IsInGhostState));
        Assert.Equal(toys.Length, ToolProvider.GetCurrentBuilderMode().FreeGridObjects.Count);
        // Completion follows within the limit.
        StepUntil(() => SaveManager.Instance.Load(BLUEPRINT, false), 5f);
    }

    [Fact]
    public void TheCollectionRevealsTheWonSkinOnItsShelfAndBackInTheGameItsPackHasNewItems()
    {
        // J28
        FlowManager flow = NewGame(LOOP_MAP, FREE_PACK_WON);
        // Ownership counts after RestorePurchases, and LoadWinnableItems then brings the pack's
        // items into the winnable list.
        AppStoreStandIn.SetOwned("MINI_PACK_1");
        InAppStoreController.Instance.RestorePurchases();
        WinnableObjectManager.Instance.LoadWinnableItems();
        // Two saved gears; the third the train collects fills the bag.
        SaveManager.Instance.Save("GearCollected", 2);
        PushSpeedLever(PlayFromMenu(OpenMainMenu(flow), "MyGrid"));
        StepUntil(() => flow.CurrentView is Collection, 90f);
        Collection collection = (Collection)flow.CurrentView;
        Assert.Equal("IronBertNeon", WinnableObjectManager.Instance.WinnableItem);
        // The skin is the reward but not yet won.
        Assert.DoesNotContain("IronBertNeon", WinnableObjectManager.Instance.FreeAndUnlockedItems);

        // Opening the bag wins it: saved, listed, and its shelf item unlocked.
        OpenBag(collection);

        Assert.True(SaveManager.Instance.Load("IronBertNeon", false));
        Assert.Contains("IronBertNeon", WinnableObjectManager.Instance.FreeAndUnlockedItems);
        Assert.False(collection.GetComponentsInChildren<ShelfItem>(true).Single(item => item.ItemName == "IronBertNeon").IsItemLocked);
        Tap(FieldOf<UIButton>(collection, "m_BackButton"), 60);
        Assert.IsType<BuilderView>(flow.CurrentView);
        // Back in the game the pack is marked as having new items and the reward is cleared.
        Assert.Equal("MINI_PACK_1", SaveManager.Instance.Load("NewItemsInCollection", ""));
        Assert.Equal("", WinnableObjectManager.Instance.WinnableItem);
    }

    [Fact]
    public void FromTheMenuTheCollectionShowcasesAnItemALockedShelfLeadsToItsPackInTheStoreAndBackLeadsToTheMenu()
    {
        // J28
        FlowManager flow = NewGame(LOOP_MAP);
        // The collection button on the menu's UI controller opens the collection.
        Tap(FieldOf<UIButton>(FieldOf<MainMenuUIController>(OpenMainMenu(flow), "m_MainMenuUIController"), "m_CollectionButton"), 120);
        Collection collection = Assert.IsType<Collection>(flow.CurrentView);

        // Tapping a shelf item showcases it; the showcase's button ends it.
        Tap(collection.GetComponentsInChildren<ShelfItem>().First(item => item.ItemName == "LorvoliaClassic"), 60);
        Assert.True(ShowcaseManager.Instance.TrainShowcase.IsShowcasing);
        Tap(FieldOf<UIButton>(ShowcaseManager.Instance.TrainShowcase, "m_Button"), 60);
        Assert.False(ShowcaseManager.Instance.IsShowcasing);

        // A swipe along the bottom of the shelves, to the next one: the winter pack's, locked.
        Bounds area = collection.ShelfTrayController.GetComponentInChildren<ScrollTouchController>().GetComponent<Collider>().bounds;
        // The swipe runs 50 pixels above the bottom of the shelf tray's scroll collider, projected
        // to screen by the GUI camera, from 100 pixels short of the right edge to 100 from the
        // left, scrolling to the next shelf.
        float bottom = CameraManager.Instance.GUICamera.WorldToScreenPoint(area.min).y + 50f;
        Swipe(new Vector2(Screen.width - 100f, bottom), new Vector2(100f, bottom));
        EngineLoop.Step(60);
        Shelf winter = collection.GetComponentsInChildren<Shelf>().Single(shelf => shelf.PackName == "WINTER_WONDERLAND");
        Assert.True(winter.IsLocked);
        // A locked shelf's button opens the store on that shelf's pack.
        Tap(FieldOf<UIButton>(winter, "m_UIButton"), 120);

        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
        Assert.Equal("WINTER_WONDERLAND", FieldOf<Component>(store, "m_StoreButton").name);

        // Closed, the store hands the collection back, whose back button leads to the menu.
        UIPanel close = FieldOf<UIPanel>(store, "m_CloseButtonUIPanel");
        StepUntil(() => close.GetComponentInChildren<Collider>() != null, 5f);
        Tap(close, 0);
        StepUntil(() => flow.CurrentView is Collection, 10f);
        // The store hands back the same collection instance, whose back button then returns to the
        // menu.
        Tap(FieldOf<UIButton>(collection, "m_BackButton"), 120);
        Assert.IsType<MainMenuView>(flow.CurrentView);
    }

    [Fact]
    public void PacksRestoredFromTheCollectionsStoreShowTheirItemsUnlockedAndEachNewItemSparklesOnce()
    {
        // J28: each restore sets the shelves again; the winter shelf's items stay locked through the
        // first and are unlocked by the second.
        FlowManager flow = NewGame(LOOP_MAP);
        Tap(FieldOf<UIButton>(FieldOf<MainMenuUIController>(OpenMainMenu(flow), "m_MainMenuUIController"), "m_CollectionButton"), 120);
        Collection collection = Assert.IsType<Collection>(flow.CurrentView);
        // The same route as the fact above: scroll to the winter shelf and open its pack in the
        // store.
        Bounds area = collection.ShelfTrayController.GetComponentInChildren<ScrollTouchController>().GetComponent<Collider>().bounds;
        float bottom = CameraManager.Instance.GUICamera.WorldToScreenPoint(area.min).y + 50f;
        Swipe(new Vector2(Screen.width - 100f, bottom), new Vector2(100f, bottom));
        EngineLoop.Step(60);
        Tap(FieldOf<UIButton>(collection.GetComponentsInChildren<Shelf>().Single(shelf => shelf.PackName == "WINTER_WONDERLAND"), "m_UIButton"), 120);
        StoreLorvoliaView store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);

        foreach (string pack in new[] { "SPOOKY_FOREST", "WINTER_WONDERLAND" })
        {
            // Each pass owns a pack and taps restore with the store still open over the
            // collection.
            AppStoreStandIn.SetOwned(pack);
            TapAt(FieldOf<UIButton>(store, "m_RestoreButton"));
            EngineLoop.Step(30);
        }

        ShelfItem[] items = collection.GetComponentsInChildren<ShelfItem>(true);
        ShelfItem cottage = items.Single(item => item.ItemName == "Cottage3");
        // Cottage3 is unlocked and its icon's material colour matches Cottage1's.
        Assert.False(cottage.IsItemLocked);
        Assert.Equal(items.Single(item => item.ItemName == "Cottage1").IconSprite.MeshRenderer.sharedMaterial.color, cottage.IconSprite.MeshRenderer.sharedMaterial.color);
        // Cottage3 and LorvoliaClassic each carry exactly one m_TryMeSparkles particle system,
        // inactive ones included.
        Assert.All(new[] { cottage, items.Single(item => item.ItemName == "LorvoliaClassic") },
            item => Assert.Single(item.GetComponentsInChildren<ParticleSystem>(true), sparkles => sparkles.name.StartsWith("m_TryMeSparkles")));
    }

    [Fact]
    public void AnItemCompletingABlueprintOpensItsBookletPayoffAndTheGameGetsGearsAgainAfter()
    {
        // J29
        FlowManager flow = NewGame(LOOP_MAP, "TrainStation");
        SaveManager.Instance.Save("GearCollected", 2);
        PushSpeedLever(PlayFromMenu(OpenMainMenu(flow), "MyGrid"));
        StepUntil(() => flow.CurrentView is Collection, 90f);
        Collection collection = (Collection)flow.CurrentView;
        Assert.Equal("StandardLoopVertical", WinnableObjectManager.Instance.WinnableItem);

        // Opening the bag wins the item and, the blueprint now complete, goes to its booklet
        // payoff.
        OpenBag(collection);

        // The booklet shows until a tap.
        Assert.True(Global.Blueprints.BlueprintRequirementsCompleted("COUNTRYSIDE_Blueprint2"));
        BookletPayoffView payoff = Assert.IsType<BookletPayoffView>(flow.CurrentView);
        Assert.Equal("COUNTRYSIDE_Blueprint2", payoff.GetComponentInChildren<Booklet>().BlueprintId);
        // The "?" default shows an empty next blueprint was stored.
        Assert.Equal("", SaveManager.Instance.Load("NextBluePrintToUnlock", "?"));
        // 300 steps without a tap leave the payoff up; it waits for the tap.
        EngineLoop.Step(300);
        Assert.Same(payoff, flow.CurrentView);
        Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
        EngineLoop.Step(2);
        Assert.Same(collection, flow.CurrentView);
        // The tap returns to the same collection, with BOOKLET_PAYOFF as last active view and its
        // back button shown.
        Assert.Equal("BOOKLET_PAYOFF", flow.LastActiveViewKey);
        UIButton back = FieldOf<UIButton>(collection, "m_BackButton");
        Assert.True(back.gameObject.activeSelf);
        Tap(back, 60);
        Assert.IsType<BuilderView>(flow.CurrentView);
        // Back in the game, gears spawn again.
        StepUntil(() => ToolProvider.GetCurrentBuilderMode().GearSpawner.GearsOnGrid.Count > 0, 60f);
    }

    [Fact]
    public void NextWinnableIsTheBlueprintsNextPieceThenTheNextLevelsBlueprintThenAnOwnedPacksSkin()
    {
        // No map is loaded; only the winnable rules are exercised.
        NewGame(null);
        WinnableObjectManager winnables = WinnableObjectManager.Instance;

        // Level 1 of the free pack is complete from the start; level 2's first pieces are given.
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("COUNTRYSIDE_Blueprint2", winnables.NextBlueprintToUnlock);
        Assert.Equal("TrainStation", winnables.WinnableItem);
        Assert.Equal(GameEnums.eRewardType.TOY_TRACK, winnables.RewardType);

        // Win marks items as won between calls.
        Win("TrainStation");
        Assert.True(winnables.FindNextWinnableObject(true));
        Assert.Equal("StandardLoopVertical", winnables.WinnableItem);

        Win("StandardLoopVertical");
        Assert.True(winnables.FindNextWinnableObject(true));
        // Winning both of level 2's items moves the blueprint on to level 3.
        Assert.Equal("COUNTRYSIDE_Blueprint3", winnables.NextBlueprintToUnlock);
        Assert.Equal("GrassMountain", winnables.WinnableItem);

        // Once the free pack is all won, only a bought pack's skins are left.
        Win("GrassMountain", "WindmillVertical", "StandardWhirlRail");
        // With the free pack all won, nothing is left until a pack is owned.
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
        NewGame(null);
        // The free pack starts at level 1, a locked pack at 0 with its first blueprint incomplete.
        Assert.Equal(1, Global.Blueprints.CurrentBlueprintLevel("COUNTRYSIDE"));
        Assert.Equal(0, Global.Blueprints.CurrentBlueprintLevel("SPOOKY_FOREST"));
        Assert.False(Global.Blueprints.BlueprintRequirementsCompleted("SPOOKY_FOREST_Blueprint1"));

        Win("TrainStation", "StandardLoopVertical");
        Assert.True(Global.Blueprints.BlueprintRequirementsCompleted("COUNTRYSIDE_Blueprint2"));
        // Winning level 2's items completes its blueprint and raises the level.
        Assert.Equal(2, Global.Blueprints.CurrentBlueprintLevel("COUNTRYSIDE"));

        // Bought, the pack's free pieces complete its first blueprint.
        AppStoreStandIn.SetOwned("SPOOKY_FOREST");
        InAppStoreController.Instance.RestorePurchases();
        WinnableObjectManager.Instance.LoadWinnableItems();
        // Owning the pack and reloading the items lifts it to level 1.
        Assert.Equal(1, Global.Blueprints.CurrentBlueprintLevel("SPOOKY_FOREST"));

        // Rewards are still left, so the game is not finished.
        Assert.False(WinnableObjectManager.Instance.UpdateIsGameFinished());
        WinEverything();
        Assert.True(WinnableObjectManager.Instance.IsGameFinished());

        // One half of a two-part piece taken back is a reward left to win.
        SaveManager.Instance.Save("SeaSerpentTail", false);
        // Clearing one half's save flag makes the game unfinished again, both when recomputed and
        // when read afterwards.
        Assert.False(WinnableObjectManager.Instance.UpdateIsGameFinished());
        Assert.False(WinnableObjectManager.Instance.IsGameFinished());
    }

    [Fact]
    public void GearsSpawnOnlyInTheGameSceneInBuildModeAfterTheTutorialUntilEverythingIsWon()
    {
        FlowManager flow = NewGame(LOOP_MAP);
        MainMenuView menu = OpenMainMenu(flow);
        GearSpawner spawner = ToolProvider.GetBuilderMode("MyGrid").GearSpawner;
        // In the menu the map's spawner refuses gears; once played it can spawn.
        Assert.False(spawner.CanSpawnGear());
        PlayFromMenu(menu, "MyGrid");
        Assert.True(spawner.CanSpawnGear());

        ToolProvider.GetGameUIController().GameMode = GameEnums.eGameMode.AR_MODE;
        // AR mode blocks spawning.
        Assert.False(spawner.CanSpawnGear());
        ToolProvider.GetGameUIController().GameMode = GameEnums.eGameMode.BUILD_MODE;
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        // So does an unfinished tutorial flag.
        Assert.False(spawner.CanSpawnGear());
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        WinEverything();
        // And so does having every reward won.
        Assert.False(spawner.CanSpawnGear());
    }
}
