using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class TestScene
{
    /// <summary>
    /// The first game: the game flow with the tutorial not done.
    /// </summary>
    public static FlowManager NewFtuxFlow(string dataPath = null)
    {
        FlowManager flow = NewGameFlow(dataPath: dataPath);
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        return flow;
    }

    /// <summary>
    /// Taps the button, then takes it out of the finger's way.
    /// </summary>
    public static void Tap(UIButton button)
    {
        TapButton(button);
        button.transform.position = Vector3.one * 10000f;
    }

    /// <summary>
    /// The game flow on a device with AR: its AR rig (camera and world scale) and the AR prefabs
    /// the game scene loads.
    /// </summary>
    public static FlowManager NewARFlow()
    {
        FlowManager flow = NewGameFlow();
        Set(BravoVik.Instance, "m_IsSupported", true);
        // No chest paid yet (the game keeps this flag in memory across scenes).
        Global.ARHelper.CanSpawnARChest = true;
        GameObject rig = new GameObject("BudgeARCore");
        rig.SetActive(false);
        BudgeARCore core = rig.AddComponent<BudgeARCore>();
        // The device held 1.5 m above the floor, 1.5 m back, looking at the floor's origin.
        Camera camera = Child(rig, "ARCamera", true).AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 1.5f, -1.5f);
        camera.transform.LookAt(Vector3.zero);
        Set(core, "m_Camera", camera);
        Set(core, "m_ARCameraWorldScale", Scaffold(camera.gameObject.AddComponent<ARCameraWorldScale>()));
        rig.SetActive(true);
        // The hunt's chests: colliders on the Treasure layer its casts look for, those not in use
        // kept out of sight under the floor.
        TreasureHuntController hunt = ScaffoldPrefab<ARToolsController>("Prefabs/AR/ARToolsController").TreasureHuntController;
        hunt.transform.localPosition = Vector3.down * 100f;
        Set(hunt, "m_TreasureLayer", (LayerMask)(1 << 20));
        Set(hunt, "m_RayCastLayerMask", (LayerMask)(1 << 20));
        foreach (Treasure treasure in hunt.Treasures)
        {
            treasure.gameObject.layer = 20;
            treasure.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
        }
        // The AR interface starts hidden.
        foreach (UIPanel panel in ScaffoldPrefab<ARUIController>("Prefabs/AR/ARUIController").GetComponentsInChildren<UIPanel>(true))
        {
            Set(panel, "m_HideOnStart", true);
        }
        return flow;
    }
}
