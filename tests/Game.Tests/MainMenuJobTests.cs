/*
 * Opens the main menu in a fresh scene, drives it with touches on its private buttons, tray
 * scrolling, deep links and the bomb, then checks the flow action, the selected tray item and
 * saved files. Private fields are reached through FieldOf by name, and maps are written beforehand
 * with SaveMap and the LastSavedBuilderId key, which decides the item the menu opens on. Frame
 * counts passed to EngineLoop.Step set timing: the bomb tests rely on the deletion happening after
 * 80 held frames and within 120. The last tests pin down the tray's order: locked pack boxes, then
 * booklets, then saved maps, then a free slot.
 */
using System.Collections.Generic;
using System.IO;
using AppStore;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// The main menu's jobs: browsing the tray (J06), playing a map (J07), a new grid (J08), the bomb
/// (J09), booklets (J10), store boxes (J11) and the pack deep link (J42); then the rules its item
/// list rests on.
/// </summary>
public class MainMenuJobTests
{
    /// <summary>
    /// The tray's expected order of locked pack boxes. The order test appends to this list, and the
    /// free slot test skips its length plus the one booklet.
    /// </summary>
    private static readonly string[] LOCKED_PACKS = { "MINI_PACK_1", "MINI_PACK_2", "MINI_PACK_3", "MINI_PACK_4", "AQUA_PARK", "SPOOKY_FOREST", "CITY_BLOCK", "JURASSIC_COVE", "WINTER_WONDERLAND" };

    private static MainMenuUIController UI(MainMenuView view)
    {
        // Reads the menu's private UI controller by field name.
        return FieldOf<MainMenuUIController>(view, "m_MainMenuUIController");
    }

    /// <summary>
    /// The menu opened on the map 4242, saved and played last.
    /// </summary>
    private static MainMenuView OpenOnSavedMap(FlowManager flow)
    {
        SaveMap("4242");
        // Marking 4242 as last saved is what makes the menu open with it selected.
        SaveManager.Instance.Save("LastSavedBuilderId", "4242");
        return OpenMainMenu(flow);
    }

    // J06
    [Fact]
    public void MenuOpensOnTheFirstStoreBoxAndTheArrowsBrowseTheTray()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenMainMenu(flow);
        MainMenuUIController ui = UI(view);

        Assert.Equal("MINI_PACK_1", view.BuilderModeTrayController.SelectedItemId);
        Assert.False(FieldOf<UIPanel>(ui, "m_ShowcasePlayPanel").IsHidden);

        // Each arrow touch, given 30 frames, moves the selection by one tray item.
        Touch(OnScreen(FieldOf<UIButton>(ui, "m_AutoScrollRight")));
        EngineLoop.Step(30);
        Assert.Equal("MINI_PACK_2", view.BuilderModeTrayController.SelectedItemId);
        Touch(OnScreen(FieldOf<UIButton>(ui, "m_AutoScrollLeft")));
        EngineLoop.Step(30);
        Assert.Equal("MINI_PACK_1", view.BuilderModeTrayController.SelectedItemId);
    }

    // J07
    [Fact]
    public void PlayOnASavedMapTakesItIntoTheGameScene()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenOnSavedMap(flow);
        Assert.Equal("4242", view.BuilderModeTrayController.SelectedItemId);

        Touch(OnScreen(FieldOf<UIButton>(UI(view), "m_PlayButton")));
        EngineLoop.Step(40);

        Assert.Equal("GO_TO_GAME_SCENE", flow.LastUsedActionKey);
        Assert.IsType<BuilderView>(flow.CurrentView);
        Assert.Equal("4242", ToolProvider.SelectedBuilderModeId);
        BuilderMode played = ToolProvider.GetCurrentBuilderMode();
        Assert.Equal("4242", played.ID);
        // The map SaveMap writes is expected to hold one snapped piece, here and in the bomb tests
        // below.
        Assert.Single(played.SnapGridObjects);
        Assert.True(played.transform.IsChildOf(flow.CurrentView.transform));
        // The menu's room environment handler is handed to the game view through its parameters.
        Assert.Same(view.RoomEnvironmentHandler, FieldOf<Dictionary<string, object>>(flow.CurrentView, "m_Parameters")["ROOM_ENVIRONMENT_HANDLER"]);
    }

    // J08
    [Fact]
    public void NewOnTheEmptySlotStartsAGridUnderANewId()
    {
        FlowManager flow = NewMainMenuScene();
        SaveMap("4242");
        MainMenuView view = OpenMainMenu(flow);
        // Scrolls straight to the free slot instead of stepping there with the arrows.
        view.BuilderModeTrayController.StartAutoScrollingSequence("EmptyBuilder");
        EngineLoop.Step(30);
        Assert.Equal("EmptyBuilder", view.BuilderModeTrayController.SelectedItemId);

        Touch(OnScreen(FieldOf<UIButton>(FieldOf<NewGridButtonController>(UI(view), "m_NewGridButtonController"), "m_NewGridButton")));
        EngineLoop.Step(40);

        string id = ToolProvider.SelectedBuilderModeId;
        // The new id must parse as a whole number from 0 up to 999998.
        Assert.True(int.TryParse(id, out int number) && number >= 0 && number < 999999);
        Assert.NotEqual("4242", id);
        Assert.Equal(id, ToolProvider.GetCurrentBuilderMode().ID);
        // The saved id list puts the new map ahead of 4242.
        Assert.Equal(new[] { id, "4242" }, GridLoader.LoadSavedBuilderModeIds());
        Assert.Equal("GO_TO_GAME_SCENE", flow.LastUsedActionKey);
    }

    // J09
    [Fact]
    public void HoldingTheBombDeletesTheSavedMapAndFreesItsSlot()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenOnSavedMap(flow);
        UIButton bomb = FieldOf<UIButton>(UI(view).BombDeletionBehaviour, "m_BombButton");

        bomb.OnButtonDown();
        EngineLoop.Step(60);
        // Still on disk after 60 held frames; the file must be gone by 120.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "4242.json")));
        EngineLoop.Step(60);

        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "4242.json")));
        Assert.Equal("EmptyBuilder", view.BuilderModeTrayController.SelectedItemId);
        Assert.Empty(view.BuilderModeTrayController.SelectedBuilderMode.SnapGridObjects);
        bomb.OnButtonUp();
        // Pausing the app is what writes the tray's saved list to SaveData.json.
        EngineLoop.SendApplicationPause(true);
        Assert.Empty(GridLoader.LoadSavedBuilderModeIds());
        // What the tray saved as the app paused reached the file: the list no longer holds the map.
        Assert.DoesNotContain("4242,", File.ReadAllText(Path.Combine(Application.persistentDataPath, "SaveData.json")));
    }

    // J10
    [Fact]
    public void BookletOpensOnSnapAndPlayStartsItsBlueprint()
    {
        FlowManager flow = NewMainMenuScene();
        // Naming the blueprint as last saved makes the menu open on its booklet.
        SaveManager.Instance.Save("LastSavedBuilderId", "COUNTRYSIDE_Blueprint1");
        MainMenuView view = OpenMainMenu(flow);
        Assert.Equal("COUNTRYSIDE_Blueprint1", view.BuilderModeTrayController.SelectedItemId);
        Booklet booklet = view.BuilderModeTrayController.SelectedBooklet;
        Assert.True(booklet.IsOpen);
        // The booklet opens at once, but its builder mode needs up to 60 frames to load.
        EngineLoop.Step(60);
        Assert.True(booklet.IsBuilderModeLoaded);

        Touch(OnScreen(FieldOf<UIButton>(UI(view), "m_PlayButton")));
        EngineLoop.Step(40);

        // Playing a blueprint records a started flag under its id.
        Assert.True(SaveManager.Instance.Load("STARTED_BLUEPRINT_COUNTRYSIDE_Blueprint1", false));
        Assert.Equal("COUNTRYSIDE_Blueprint1", ToolProvider.SelectedBuilderModeId);
        Assert.Equal("COUNTRYSIDE_Blueprint1", ToolProvider.GetBuilderMode("COUNTRYSIDE_Blueprint1").ID);
        Assert.Equal("GO_TO_GAME_SCENE", flow.LastUsedActionKey);
    }

    // J10
    [Fact]
    public void BookletPlayedAgainPlaysTheMapItBroughtBackFromTheGame()
    {
        FlowManager flow = NewGame(null);
        PlayFromMenu(OpenMainMenu(flow), "COUNTRYSIDE_Blueprint1");
        Touch(OnScreen(FieldOf<UIButton>(ToolProvider.GetGameUIController().ReturnPanel, "m_Button")));
        // 400 frames for the trip back from the game to the main menu.
        EngineLoop.Step(400);
        BuilderMode broughtBack = ToolProvider.GetBuilderMode("COUNTRYSIDE_Blueprint1");

        PlayFromMenu(Assert.IsType<MainMenuView>(flow.CurrentView), "COUNTRYSIDE_Blueprint1");

        Assert.Same(broughtBack, ToolProvider.GetCurrentBuilderMode());
        // Only one BuilderMode exists, so the blueprint was not loaded a second time.
        Assert.Single(Object.FindObjectsOfType<BuilderMode>());
    }

    // J11
    [Fact]
    public void BuyOnALockedStoreBoxOpensTheStoreWithThatBox()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenMainMenu(flow);
        // Precondition: the first pack has to be locked for Play to lead to the store.
        Assert.True(GenericFunctions.IsPackLockedInStore("MINI_PACK_1"));

        Touch(OnScreen(FieldOf<UIButton>(UI(view), "m_ShowcasePlayButton")));
        EngineLoop.Step(20);

        Assert.Equal("GO_TO_STORE", flow.LastUsedActionKey);
        // The store receives the pack's Box under the Product parameter.
        Box box = Assert.IsType<Box>(FieldOf<Dictionary<string, object>>(flow.CurrentView, "m_Parameters")["Product"]);
        Assert.Equal("MINI_PACK_1", box.PackID);
    }

    // J11
    [Fact]
    public void BigPacksBoxReachedPastAnOpenBookletShowsItsPacksMapInTheStore()
    {
        FlowManager flow = NewMainMenuScene();
        StoreLorvoliaView store = OpenStoreBox(flow, OpenOnSavedMap(flow), "SPOOKY_FOREST");

        Box box = FieldOf<Box>(store, "m_Box");
        BuilderMode map = FieldOf<BuilderMode>(box, "m_BuilderMode");
        // The box's map is parented under the box's builder anchor.
        Assert.Same(FieldOf<Transform>(box, "m_BuilderAnchor"), map.transform.parent);
        Assert.Contains(map.SnapGridObjects, piece => piece.ObjectID == "SpookyMansion");
    }

    // J42
    [Fact]
    public void SelectPackDeepLinkScrollsTheMenuToThePack()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenMainMenu(flow);

        // With snapToTarget=yes the tray does not move off the first pack.
        Link("exampleapp://SELECT_MAIN_MENU_PACK?pack=CITY_BLOCK&snapToTarget=yes");
        EngineLoop.Step(10);
        Assert.Equal("MINI_PACK_1", view.BuilderModeTrayController.SelectedItemId);

        // Only snapToTarget=true moves the selection to the linked pack.
        Link("exampleapp://SELECT_MAIN_MENU_PACK?pack=CITY_BLOCK&snapToTarget=true");
        EngineLoop.Step(10);

        Assert.Equal("CITY_BLOCK", view.BuilderModeTrayController.SelectedItemId);
    }

    /// <summary>
    /// A pack with no box in the tray (one the player owns): the menu stays on the
    /// saved map with Play and the bomb, and the arrows still browse.
    /// </summary>
    [Theory]
    [InlineData("COUNTRYSIDE")]
    [InlineData("COUNTRYSIDE&snapToTarget=true")]
    public void PackDeepLinkWithNoBoxInTheTrayLeavesTheMenuAsItWas(string query)
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenOnSavedMap(flow);

        // COUNTRYSIDE is not among the locked packs, so the tray has no box to scroll to.
        Link("exampleapp://SELECT_MAIN_MENU_PACK?pack=" + query);
        EngineLoop.Step(30);

        Assert.Equal("4242", view.BuilderModeTrayController.SelectedItemId);
        Assert.True(UI(view).IsBombPanelShown);
        Touch(OnScreen(FieldOf<UIButton>(UI(view), "m_AutoScrollRight")));
        EngineLoop.Step(30);
        // The item after 4242 is the free slot.
        Assert.Equal("EmptyBuilder", view.BuilderModeTrayController.SelectedItemId);
    }

    [Fact]
    public void TrayListsStoreBoxesForLockedPacksThenBookletsThenSavedMapsAndAFreeSlot()
    {
        FlowManager flow = NewMainMenuScene();
        SaveMap("101");

        // Locked boxes, the one booklet, the saved map 101 and the free slot, in that order.
        List<string> expected = new List<string>(LOCKED_PACKS) { "COUNTRYSIDE_Blueprint1", "101", "EmptyBuilder" };
        Assert.Equal(expected, TrayItems(OpenMainMenu(flow)));
    }

    [Fact]
    public void OwnedPackShowsTheBookletsOfItsCompletedLevelsInsteadOfItsBox()
    {
        FlowManager flow = NewMainMenuScene();
        AppStoreStandIn.SetOwned("SPOOKY_FOREST");
        // Ownership is set, purchases restored and winnable items reloaded before the menu opens,
        // so the tray is built from the new state.
        InAppStoreController.Instance.RestorePurchases();
        WinnableObjectManager.Instance.LoadWinnableItems();

        List<string> items = TrayItems(OpenMainMenu(flow));

        Assert.DoesNotContain("SPOOKY_FOREST", items);
        Assert.Contains("SPOOKY_FOREST_Blueprint1", items);
        // Only the first blueprint of the owned pack appears in the tray.
        Assert.DoesNotContain("SPOOKY_FOREST_Blueprint2", items);
        Assert.Contains("CITY_BLOCK", items);
        Assert.DoesNotContain("CITY_BLOCK_Blueprint1", items);
    }

    /// <summary>
    /// No free slot once the saves reach MaxNumberOfSaves (5), nor while a saved map's file is
    /// missing; that map keeps its place at the end.
    /// </summary>
    [Theory]
    [InlineData(5, "", "101 102 103 104 105")]
    [InlineData(3, "102", "101 103 102")]
    public void FreeSlotOnlyWhileSavesAreUnderTheLimitAndAllOnDisk(int saves, string missing, string maps)
    {
        FlowManager flow = NewMainMenuScene();
        for (int i = 1; i <= saves; i++)
        {
            SaveMap("10" + i);
        }
        // With an empty name this deletes .json, which is absent; File.Delete does not throw for a
        // missing file.
        File.Delete(Path.Combine(Application.persistentDataPath, missing + ".json"));

        List<string> items = TrayItems(OpenMainMenu(flow));

        // Skips the locked boxes and the booklet. With five saves no free slot follows; with three
        // saves and 102 deleted, 102 moves to the end and there is no free slot.
        Assert.Equal(maps.Split(' '), items.GetRange(LOCKED_PACKS.Length + 1, items.Count - LOCKED_PACKS.Length - 1));
    }

    [Fact]
    public void BombLetGoBeforeTheFuseBurnsDownKeepsTheMap()
    {
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenOnSavedMap(flow);
        UIButton bomb = FieldOf<UIButton>(UI(view).BombDeletionBehaviour, "m_BombButton");

        bomb.OnButtonDown();
        EngineLoop.Step(80);
        bomb.OnButtonUp();
        // 80 held frames are not enough, and 120 more frames after release confirm that nothing is
        // deleted late.
        EngineLoop.Step(120);

        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "4242.json")));
        Assert.Equal("4242", view.BuilderModeTrayController.SelectedItemId);
        Assert.Single(view.BuilderModeTrayController.SelectedBuilderMode.SnapGridObjects);
    }

    [Fact]
    public void BombHeldNearlyToTheEndFlattensTheMapWithoutTurningItUpsideDown()
    {
        // J09
        FlowManager flow = NewMainMenuScene();
        MainMenuView view = OpenOnSavedMap(flow);
        UIButton bomb = FieldOf<UIButton>(UI(view).BombDeletionBehaviour, "m_BombButton");
        GridObject track = Assert.Single(view.BuilderModeTrayController.SelectedBuilderMode.SnapGridObjects);

        bomb.OnButtonDown();
        EngineLoop.Step(80);

        // After 80 held frames the piece's height scale is exactly zero rather than negative.
        Assert.Equal(0f, track.transform.localScale.y);
        bomb.OnButtonUp();
    }
}
