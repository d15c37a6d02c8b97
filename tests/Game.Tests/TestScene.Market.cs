using System.IO;
using System.Reflection;
using AppStore;
using UnityEngine;
using Xunit;

public static partial class TestScene
{
    /// <summary>
    /// A fresh save, a store that owns nothing, and the first scene's cameras, touches and flow
    /// with a view open (the one the market's popups open over).
    /// </summary>
    public static FlowManager NewMarketScene()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("market").FullName;
        InAppStore.Instance.UpdateStore();
        WinnableObjectManager.Instance.LoadWinnableItems();
        GameObject cameras = new GameObject("CameraManager");
        cameras.AddComponent<CameraManager>();
        Child(cameras, CameraManager.GUI_CAMERA_NAME, true).AddComponent<Camera>();
        new GameObject("TouchManager").AddComponent<CustomTouchManager>();
        FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        return flow;
    }

    /// <summary>
    /// Gives the listed serialized fields plain objects, as the flow table's "fields" do.
    /// </summary>
    public static void Fill(Component owner, params string[] specs)
    {
        MethodInfo fill = typeof(FlowManager).GetMethod("FillField", BindingFlags.NonPublic | BindingFlags.Static);
        foreach (string spec in specs)
        {
            fill.Invoke(null, new object[] { owner, spec });
        }
    }

    /// <summary>
    /// The store's room prefab, a pack's store box prefab (lid, container, toys loader, animation)
    /// and its toys, the last two seeded where the store's and the box's loaders look (their key).
    /// </summary>
    public static void SeedStore(string pack)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        RoomEnvironmentHandler room = Child(prefabs, "RoomBG", true).AddComponent<RoomEnvironmentHandler>();
        Fill(room, "m_RoomDecorationContainer", "m_ScrollerTextureOffsetter");
        Seed("Prefabs/BuilderModeTray/RoomBG", typeof(RoomEnvironmentHandler), room);
        Box box = Child(prefabs, pack, true).AddComponent<Box>();
        Fill(box, "m_Trails", "m_BoxAnimationHandler", "m_TopBoxAnchor", "m_BoxAnchor", "m_BoxContainer", "m_ContainerAnchorLoader", "m_ExplosionParticles", "m_BuilderAnchor");
        Seed(pack, typeof(GameObject), box.gameObject);
        GameObject toys = Child(prefabs, pack + "_TOYS", true);
        toys.AddComponent<ToysStoreContainer>();
        Seed(pack + "_TOYS", typeof(GameObject), toys);
    }

    /// <summary>
    /// The purchase payoff prefab: backgrounds, glows, particles, god rays, sonic booms, the
    /// collection button and an anchor for each item shown.
    /// </summary>
    public static void SeedBoxPayoff(int items)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        BoxPayoff payoff = Child(prefabs, "BoxPayoff", true).AddComponent<BoxPayoff>();
        Fill(payoff, "m_AdsDisabledText", "m_SemiDarkBackground", "m_Background", "m_BoxGlowSprite", "m_ExplosionParticles", "m_OverallParticles", "m_GodRaysParticles",
            "m_CollectionButtonContainer", "m_CollectionButtonGlowSprite", "m_CollectionButtonSonicBoom", "m_AdsDisabledParent", "m_GodRays:2", "m_SonicBooms:2", "m_BoxItemsAnchors:" + items);
        Seed("prefabs/StoreBoxes/BoxPayoff", typeof(BoxPayoff), payoff);
        BoxPayoff2DItem item = Child(prefabs, "BoxPayoffItem", true).AddComponent<BoxPayoff2DItem>();
        Fill(item, "m_ItemSprite", "m_GlowSprite");
        Seed("prefabs/StoreBoxes/BoxPayoffItem", typeof(BoxPayoff2DItem), item);
    }

    /// <summary>
    /// The player's finger taps the button: the buttons get colliders as their prefabs give them,
    /// this one in the middle of the interface camera's view, the others aside.
    /// </summary>
    public static void TapOnly(Component button)
    {
        foreach (ButtonComponent other in Object.FindObjectsOfType<ButtonComponent>())
        {
            other.transform.position = new Vector3(other == button ? 0f : 50f, 0f, 10f);
            if (other.GetComponent<BoxCollider>() == null)
            {
                other.gameObject.AddComponent<BoxCollider>();
            }
        }
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
        {
            Input.QueueTouch(0, new Vector2(Screen.width / 2, Screen.height / 2), phase);
            EngineLoop.Step();
        }
    }

    /// <summary>
    /// The app starts again on the same device: the save is written and read back.
    /// </summary>
    public static void Relaunch()
    {
        Object.Destroy(SaveManager.Instance.gameObject);
        EngineLoop.Step();
        Assert.False(SaveManager.Instance.IsFirstLauch);
    }

    /// <summary>
    /// A prefab that is a button (the more-apps button's anchor, its overlay's close button).
    /// </summary>
    public static void SeedButtonPrefab(string path)
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject prefab = Child(prefabs, path.Substring(path.LastIndexOf('/') + 1), true);
        Child(prefab, "Button", true).AddComponent<UIButton>();
        Seed(path, typeof(GameObject), prefab);
    }
}
