using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class TestScene
{
    /// <summary>
    /// The first game: the game flow with the tutorial not done, the game scene's tutorial
    /// controller holding one behaviour of each step and the train prefab an engine.
    /// </summary>
    public static FlowManager NewFtuxFlow(string dataPath = null)
    {
        FlowManager flow = NewGameFlow(dataPath: dataPath);
        SaveManager.Instance.Save("FTUX_COMPLETED", false);
        NewVehiclePrefab(false);
        BuilderModeFtuxController ftux = FieldOf<BuilderModeFtuxController>(Resources.Load<GameObject>("Scenes/GameScene").GetComponent<BuilderView>(), "m_FtuxController");
        List<BaseBuilderModeFtuxBehaviour> behaviours = FieldOf<List<BaseBuilderModeFtuxBehaviour>>(ftux, "m_FtuxBehaviours");
        foreach (Type type in typeof(BuilderView).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseBuilderModeFtuxBehaviour)) && !t.IsAbstract))
        {
            behaviours.Add((BaseBuilderModeFtuxBehaviour)Scaffold(Child(ftux.gameObject, type.Name, true).AddComponent(type)));
        }
        return flow;
    }
}
