using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppStore;
using UnityEngine;

/// <summary>
/// The first scene and the prefabs the launch views load, for the boot jobs.
/// </summary>
public static partial class TestScene
{
    /// <summary>
    /// The first scene as the start makes it (cameras, managers, flow), on a fresh save or the one
    /// kept at dataPath.
    /// </summary>
    public static FlowManager NewFirstScene(string dataPath = null)
    {
        EngineLoop.Reset();
        Program.Setup(dataPath ?? Directory.CreateTempSubdirectory("boot").FullName);
        return FlowManager.Instance;
    }
}
