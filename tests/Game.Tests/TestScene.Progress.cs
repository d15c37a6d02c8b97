using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppStore;
using TelraTia.Extensions;
using UnityEngine;
using Xunit;

public static partial class TestScene
{
    #region Progress
    /// <summary>
    /// A fresh save with the tutorial done, a store that owns nothing and the winnable items loaded
    /// as the game's start loads them.
    /// </summary>
    public static void NewProgress()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("progress").FullName;
        StartProgress();
    }

    /// <summary>
    /// The tutorial done, a store that owns nothing, the winnable items loaded afresh from the save.
    /// </summary>
    public static void StartProgress()
    {
        if (!InAppStore.IsInstanceNull)
        {
            // A store that read an earlier test's receipt goes, as on a fresh install.
            UnityEngine.Object.DestroyImmediate(InAppStore.Instance.gameObject);
        }
        // The atlases the game keeps once read are read afresh, as at a start.
        foreach (FieldInfo atlas in typeof(GenericFunctions).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            if (atlas.FieldType == typeof(BudgeSpriteAtlasData))
            {
                atlas.SetValue(null, null);
            }
        }
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        typeof(Singleton<WinnableObjectManager>).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        InAppStore.Instance.UpdateStore();
        WinnableObjectManager.Instance.LoadWinnableItems();
    }

    /// <summary>
    /// Saves the items as won and reloads the winnable items, as a later start would see them.
    /// </summary>
    public static void Win(params string[] items)
    {
        foreach (string item in items)
        {
            GenericFunctions.SaveUnlockedItem(item);
        }
        WinnableObjectManager.Instance.LoadWinnableItems();
    }

    /// <summary>
    /// Saves every reward of every pack as won: all blueprints' pieces and the other items.
    /// </summary>
    public static void WinEverything()
    {
        foreach (List<string> requirements in Global.Blueprints.BlueprintsRequirements.Values)
        {
            requirements.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
        }
        Global.Blueprints.NonBlueprintItems.ForEach(item => GenericFunctions.SaveUnlockedItem(item.EnumToAssetName()));
    }

    /// <summary>
    /// The gear spawner's prefabs, as the builder mode prefab holds them: the gear that falls on
    /// the grid (its pick-up trigger, collider, trail and particles) and the one flown to the panel.
    /// </summary>
    public static void SeedGears(GearSpawner spawner)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        Gear gear = Child(prefabs, "Gear", true).AddComponent<Gear>();
        TrackEvent trigger = NewTrackEvent(gear);
        ((BoxCollider)trigger.GetComponent<Collider>()).size = new Vector3(0.5f, 2.5f, 0.5f);
        Set(gear, "m_TrackEvent", trigger);
        Set(gear, "m_TrackEventCollider", trigger.GetComponent<Collider>());
        Set(gear, "m_Collider", gear.gameObject.AddComponent<BoxCollider>());
        Scaffold(gear);
        GameObject gearForAnim = Child(prefabs, "GearForAnim", true);
        Child(gearForAnim, "Particles", true).AddComponent<ParticleSystem>();
        Set(spawner, "m_GearForGridPrefab", gear.gameObject);
        Set(spawner, "m_GearForAnimPrefab", gearForAnim);
    }

    /// <summary>
    /// The map the main menu hands the game scene: made from the builder mode prefab, current,
    /// initialized, its grid loaded (a blueprint's as its booklet loads it, else empty).
    /// </summary>
    public static BuilderMode SelectMap(string id)
    {
        BuilderMode map = BuilderMode.GetEmptyBuilderMode();
        ToolProvider.SetCurrentBuilderMode(map);
        map.Initialize(id, true, true);
        if (!Global.Blueprints.BlueprintIds.Contains(id))
        {
            // A map the player saved: as empty as the game flow's.
            File.Copy(Path.Combine(Application.persistentDataPath, "TestGrid.json"), Path.Combine(Application.persistentDataPath, id + ".json"), true);
        }
        map.LoadGrid(false, true);
        return map;
    }

    /// <summary>
    /// A blueprint's original map, where the game finds it: a width by depth grid holding the
    /// pieces (tile index, item) as ghosts to build over.
    /// </summary>
    public static void SeedBlueprint(string id, int width, int depth, params (int tile, string item)[] pieces)
    {
        List<string> entries = new List<string> { "\"GridWidth\":" + width, "\"GridDepth\":" + depth, "\"RoamingIndexCount\":0", "\"TrainCount\":0" };
        for (int i = 1; i <= width * depth; i++)
        {
            (int tile, string item) piece = Array.Find(pieces, p => p.tile == i);
            entries.Add("\"TileIndex" + i + "\":{\"SnapObject\":\"" + (piece.item ?? "None") + "\",\"SnapObjectOrientation\":0}");
        }
        Seed(Global.BuilderModeSaveData.BlueprintMapPath + id, typeof(TextAsset), new TextAsset("{" + string.Join(",", entries) + "}"));
    }

    /// <summary>
    /// The tray layout's five tabs (terrain, track, stunt, toy, train: button, panel, anchor), as
    /// its prefab holds them.
    /// </summary>
    public static void SeedTabs()
    {
        TrayTabsController tabs = Resources.Load<BuilderTrayData>(Global.TrayItemData.BUILDER_TRAY_LAYOUT_LOCATIONS[Global.Device.BuilderTrayLayoutMode]).m_TrayTabsController;
        List<UIPanel> panels = FieldOf<List<UIPanel>>(tabs, "m_TabButtonPanels");
        List<Transform> anchors = FieldOf<List<Transform>>(tabs, "m_TabAnchors");
        List<UIToggleButton> buttons = tabs.ToggleButtonGroup.m_ToggleBtnList;
        panels.Clear();
        anchors.Clear();
        buttons.Clear();
        for (int i = 0; i < 5; i++)
        {
            GameObject tab = Child(tabs.gameObject, "Tab" + i, true);
            panels.Add(Scaffold(tab.AddComponent<UIPanel>()));
            anchors.Add(tab.transform);
            buttons.Add(Scaffold(Child(tab, "Button", true).AddComponent<CustomUIToggleButton>()));
        }
    }

    /// <summary>
    /// Steps frames until the spawner's timer has dropped a gear and it has landed (at most
    /// 90 s), and returns it.
    /// </summary>
    public static Gear NextGear(GearSpawner spawner)
    {
        for (int i = 0; i < 90 * 30; i++)
        {
            EngineLoop.Step();
            Gear landed = spawner.GearsOnGrid.Find(gear => gear.GetComponentInChildren<TrackEvent>() != null);
            if (landed != null)
            {
                // Its trigger starts the next frame.
                EngineLoop.Step();
                return landed;
            }
        }
        throw new TimeoutException("no gear landed");
    }

    /// <summary>
    /// The train runs on until its collider enters the gear's trigger (at most 10 s).
    /// </summary>
    public static void DriveOver(BasicTrain train, Gear gear)
    {
        Enter(gear.GetComponentInChildren<TrackEvent>(), train);
    }

    /// <summary>
    /// A bag as its prefab holds it: four layers, four light rays, two sonic booms.
    /// </summary>
    public static void FillBag(Bag bag)
    {
        foreach (string parts in new[] { "m_CoreBagPieces", "m_LightsRays" })
        {
            FieldOf<List<GameObject>>(bag, parts).Clear();
            for (int i = 0; i < 4; i++)
            {
                FieldOf<List<GameObject>>(bag, parts).Add(Child(bag.gameObject, parts + i, true));
            }
        }
        FieldOf<List<Transform>>(bag, "m_SonicBooms").Clear();
        for (int i = 0; i < 2; i++)
        {
            FieldOf<List<Transform>>(bag, "m_SonicBooms").Add(Child(bag.gameObject, "SonicBoom" + i, true).transform);
        }
    }

    /// <summary>
    /// The collection scene as a scene prefab the flow opens: its payoffs and showcases, and one
    /// shelf (its id) of the pack holding the items.
    /// </summary>
    public static void SeedCollection(string pack, string shelfId, params string[] items)
    {
        GameObject scenes = new GameObject("Scenes");
        scenes.SetActive(false);
        Collection collection = Child(scenes, "Collection", true).AddComponent<Collection>();
        ShowcaseManager showcases = Scaffold(collection.gameObject.AddComponent<ShowcaseManager>());
        Scaffold(collection);
        PayoffSkin payoff = FieldOf<PayoffSkin>(collection, "m_PayoffSkin");
        Set(payoff, "m_CollectionShowcase", showcases.TrainShowcase);
        FillBag(FieldOf<Bag>(payoff, "m_Bag"));
        ScrollData scrollData = collection.ShelfTrayController.ScrollData;
        ShelfScrollerDataItem shelfData = Child(scrollData.gameObject, shelfId, true).AddComponent<ShelfScrollerDataItem>();
        shelfData.m_ItemId = shelfId;
        Shelf shelf = Scaffold(Child(shelfData.gameObject, "Shelf", true).AddComponent<Shelf>());
        Set(shelf, "m_PackName", pack);
        Set(shelfData, "m_Shelf", shelf);
        foreach (string item in items)
        {
            ShelfItem shelfItem = (ShelfItem)Child(shelf.gameObject, item, true).AddComponent(GenericFunctions.IsItemATrain(item) ? typeof(ShelfTrainItem) : typeof(ShelfToyItem));
            Set(shelfItem, "m_ItemName", item);
            shelf.ShelfItems.Add(Scaffold(shelfItem));
            // A skin's material, for the train shown.
            Seed("Materials/Trains/" + item, typeof(UnityEngine.Object), new Material((Shader)null));
        }
        scrollData.m_ComponentList.Add(shelfData);
        Seed("Scenes/Collection", typeof(GameObject), collection.gameObject);
    }

    /// <summary>
    /// The player taps the collection's reward bag open (four taps) and, once the reward is
    /// shown, leaves its showcase.
    /// </summary>
    public static void OpenBag(Collection collection)
    {
        EngineLoop.Step(30);
        Bag bag = FieldOf<Bag>(FieldOf<PayoffSkin>(collection, "m_PayoffSkin"), "m_Bag");
        for (int i = 0; i < 4; i++)
        {
            Press(bag);
            EngineLoop.Step(20);
        }
        EngineLoop.Step(60);
        Assert.True(ShowcaseManager.Instance.IsShowcasing);
        Press(FieldOf<UIButton>(ShowcaseManager.Instance.TrainShowcase, "m_Button"));
        EngineLoop.Step(30 * 5);
    }

    /// <summary>
    /// A part of a view that keeps the parameters the view was last opened with.
    /// </summary>
    public class OpenedWith : ViewComponent
    {
        public static Dictionary<string, object> Parameters;

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            Parameters = parameters;
        }
    }

    /// <summary>
    /// The view's scene as a prefab holding the view and its <see cref="OpenedWith"/>.
    /// </summary>
    public static void SeedView(string name)
    {
        GameObject scenes = new GameObject("Scenes");
        scenes.SetActive(false);
        View view = Child(scenes, name, true).AddComponent<View>();
        view.gameObject.AddComponent<OpenedWith>();
        OpenedWith.Parameters = null;
        Seed("Scenes/" + name, typeof(GameObject), view.gameObject);
    }

    /// <summary>
    /// The player's finger goes down and up on the object.
    /// </summary>
    public static void Press(ITouchable touched)
    {
        touched.OnTouchBegan(new TouchEvent { phase = TouchPhase.Began });
        touched.OnTouchEnded(new TouchEvent { phase = TouchPhase.Ended });
    }

    #endregion
}
