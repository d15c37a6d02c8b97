using System.Collections.Generic;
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
        FlowManager flow = NewFirstScene();
        InAppStore.Instance.UpdateStore();
        WinnableObjectManager.Instance.LoadWinnableItems();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        return flow;
    }

    /// <summary>
    /// The store's room prefab, a pack's store box prefab (lid, container, toys loader, animation)
    /// and its toys, the last two seeded where the store's and the box's loaders look (their key).
    /// </summary>
    public static void SeedStore(string pack)
    {
        RoomPrefab();
        Box box = ScaffoldPrefab<Box>(pack);
        Seed(pack, typeof(GameObject), box.gameObject);
        GameObject toys = Child(box.transform.parent.gameObject, pack + "_TOYS", true);
        toys.AddComponent<ToysStoreContainer>();
        Seed(pack + "_TOYS", typeof(GameObject), toys);
    }

    /// <summary>
    /// The purchase payoff prefab: backgrounds, glows, particles, god rays, sonic booms, the
    /// collection button and an anchor for each item shown.
    /// </summary>
    public static void SeedBoxPayoff(int items)
    {
        BoxPayoff payoff = ScaffoldPrefab<BoxPayoff>("prefabs/StoreBoxes/BoxPayoff");
        List<Transform> anchors = new List<Transform>();
        for (int i = 0; i < items; i++)
        {
            anchors.Add(Child(payoff.gameObject, "Anchor" + i, true).transform);
        }
        Set(payoff, "m_BoxItemsAnchors", anchors);
        ScaffoldPrefab<BoxPayoff2DItem>("prefabs/StoreBoxes/BoxPayoffItem");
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
    /// The adult reads the age gate's sum and taps the right number, or a wrong one.
    /// </summary>
    public static void AnswerAgeGate(FlowManager flow, bool right)
    {
        TelraTia.AgeGates.AgeGateView gate = Assert.IsType<TelraTia.AgeGates.AgeGateView>(flow.CurrentView);
        string[] sum = gate.transform.Find("Question").GetComponent<TextMesh>().text.Split(' ');
        string answer = (int.Parse(sum[0]) * int.Parse(sum[2])).ToString();
        Touch(OnScreen(System.Array.Find(gate.GetComponentsInChildren<UIButton>(), b => b.name.StartsWith("Number") && (b.GetComponent<TextMesh>().text == answer) == right)));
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
