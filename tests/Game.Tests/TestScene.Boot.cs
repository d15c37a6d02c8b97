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
    /// The first scene as the start makes it: a fresh save (or the one kept at dataPath), a store
    /// that owns nothing, the cameras, touches and the flow.
    /// </summary>
    public static FlowManager NewFirstScene(string dataPath = null)
    {
        EngineLoop.Reset();
        Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory("boot").FullName;
        GameObject cameras = new GameObject("CameraManager");
        cameras.SetActive(false);
        cameras.AddComponent<CameraManager>();
        Camera mainCamera = Child(cameras, CameraManager.MAIN_CAMERA_NAME, true).AddComponent<Camera>();
        mainCamera.tag = "MainCamera";
        Set(mainCamera.gameObject.AddComponent<CameraBackgroundHandler>(), "m_BackgroundRenderer", Child(mainCamera.gameObject, "Background", true).AddComponent<MeshRenderer>());
        Child(cameras, CameraManager.GUI_CAMERA_NAME, true).AddComponent<Camera>();
        cameras.SetActive(true);
        new GameObject("TouchManager").AddComponent<CustomTouchManager>();
        return new GameObject("FlowManager").AddComponent<FlowManager>();
    }

    /// <summary>
    /// The first scene with the prefabs the intro and the first install load: the builder mode, its
    /// camera, the train, the ambience, the title, and the intro's scene.
    /// </summary>
    public static FlowManager NewLaunchScene()
    {
        FlowManager flow = NewFirstScene();
        BuilderModePrefab();
        NewVehiclePrefab(false);
        AmbiencePrefab();
        ScaffoldPrefab<LocalizedAppTitle>(LocalizedAppTitle.GetTitlePrefabLocation());
        IntroBuilderShowCaseView intro = ScaffoldPrefab<IntroBuilderShowCaseView>("Scenes/IntroBuilderShowCase");
        Set(intro, "m_IntroPathAnchors", new List<Transform> { Child(intro.gameObject, "Start", true).transform, Child(intro.gameObject, "TrackAnchor", true).transform });
        Set(intro, "m_SplashParticles", new List<ParticleSystem> { intro.gameObject.AddComponent<ParticleSystem>(), intro.gameObject.AddComponent<ParticleSystem>() });
        Seed("Scenes/IntroBuilderShowCase", typeof(GameObject), intro.gameObject);
        return flow;
    }

    /// <summary>
    /// The ambience prefab: a day and a night light, one sky box, the ocean, no shore waves.
    /// </summary>
    public static AmbienceController AmbiencePrefab()
    {
        AmbienceController ambience = ScaffoldPrefab<AmbienceController>("Prefabs/Ambience/AmbienceController");
        IList lights = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(AmbienceController).GetNestedType("LightData", BindingFlags.NonPublic)));
        foreach (AmbienceController.eLightType light in Enum.GetValues(typeof(AmbienceController.eLightType)))
        {
            object data = Activator.CreateInstance(lights.GetType().GetGenericArguments()[0]);
            Set(data, "m_ID", light);
            lights.Add(data);
        }
        Set(ambience, "m_LightDatas", lights);
        Set(ambience, "m_SkyboxRenderers", new List<Renderer> { Child(ambience.gameObject, "SkyBox", true).AddComponent<MeshRenderer>() });
        Set(ambience, "m_ShoresIPad", new List<ParticleSystem>());
        Set(ambience, "m_ShoresIPhone", new List<ParticleSystem>());
        return ambience;
    }
}
