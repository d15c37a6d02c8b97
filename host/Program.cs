// The start: does Unity's part. It creates the first scene's objects from the game's own classes,
// triggers the flow's first view and steps the player loop frame by frame.
// Usage: dotnet run --project host -- [frames (default 300)] [--save DIR (default ~/.train-track-builder)]
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// The first scene's managers, in the order the game first uses them. Components get an object
    /// each; plain singletons are made by asking for their Instance. A class not in the build is
    /// left out (and said so).
    /// </summary>
    private static readonly string[] FIRST_SCENE =
    {
        "PauseManager",
        "SaveManager",
        "DataServerClient",
        "LODManager",
        "ConfigurationManager",
        "LocalizationManager",
        "TelraTia.PackDefinitionModule.PackDefinition",
        "InAppStore",
        "InAppStoreController",
        "WinnableObjectManager",
        "AudioManager",
        "TelraTia.Voiceovers.VoiceoverManager",
        "CustomTouchManager",
        "StaticUIController",
        "TrackController",
        "BlueprintController",
        "RendererResetManager",
        "TMLoadingScreen",
        "TelraTia.IxteLio.Marketing",
        "MoreAppsManager",
        "BudgeInternetReachability",
        "SwrveComponent",
        "RateThisAppManager",
        "SharingManager",
    };

    public static int
    Main(string[] args)
    {
        int frames = 300;
        string saveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".train-track-builder");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--save" && i + 1 < args.Length)
            {
                saveDir = args[++i];
            }
            else
            {
                frames = int.Parse(args[i]);
            }
        }

        Setup(saveDir);
        FlowManager.Instance.TriggerAction("START");
        EngineLoop.Step(frames);

        View view = FlowManager.Instance.CurrentView;
        Console.WriteLine("start: " + frames + " frames stepped, current view " + (view != null ? view.ViewKey : "none"));
        // The app is closed: what keeps state saves it.
        EngineLoop.SendApplicationQuit();
        return 0;
    }

    /// <summary>
    /// Creates the first scene: save folder, cameras, managers, flow.
    /// </summary>
    public static void
    Setup(string saveDir)
    {
        Directory.CreateDirectory(saveDir);
        Application.persistentDataPath = Path.GetFullPath(saveDir);

        GameObject cameras = new GameObject("CameraManager");
        cameras.SetActive(false);
        cameras.AddComponent<CameraManager>();
        GameObject mainCamera = new GameObject(CameraManager.MAIN_CAMERA_NAME);
        mainCamera.tag = "MainCamera";
        mainCamera.transform.SetParent(cameras.transform, false);
        mainCamera.AddComponent<Camera>();
        // The background behind the builder cameras, its material shared through ToolProvider.
        GameObject background = new GameObject("CameraBackground");
        background.transform.SetParent(mainCamera.transform, false);
        SetField(Add(mainCamera, "CameraBackgroundHandler"), "m_BackgroundRenderer", background.AddComponent<MeshRenderer>());
        GameObject guiCamera = new GameObject(CameraManager.GUI_CAMERA_NAME);
        guiCamera.transform.SetParent(cameras.transform, false);
        guiCamera.AddComponent<Camera>();
        AudioListener listener = guiCamera.AddComponent<AudioListener>();
        Component handler = Add(guiCamera, "AudioListenerHandler");
        if (handler != null)
        {
            SetField(handler, "m_AudioListenerType", Enum.Parse(GameType("GameEnums+eAudioListenerType"), "GUI_CAMERA"));
            SetField(handler, "m_AudioListener", listener);
        }
        cameras.SetActive(true);

        foreach (string typeName in FIRST_SCENE)
        {
            Type type = GameType(typeName);
            if (type == null)
            {
                Console.WriteLine("start: " + typeName + " is not in the build, left out");
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                new GameObject(type.Name).AddComponent(type);
            }
            else
            {
                try
                {
                    type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        // No caller in the game does these two: the start does.
        Call("WinnableObjectManager", "LoadWinnableItems");
        Call("BuilderMode", "PreloadBuilderModes");

        new GameObject("FlowManager").AddComponent<FlowManager>();
    }

    /// <summary>
    /// A class of the game, or of the stand-ins for outside packages.
    /// </summary>
    private static Type
    GameType(string name)
    {
        return typeof(FlowManager).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType(name);
    }

    private static Component
    Add(GameObject gameObject, string typeName)
    {
        Type type = GameType(typeName);
        return type != null ? gameObject.AddComponent(type) : null;
    }

    private static void
    SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// Calls a static method, or the method of the class's Instance.
    /// </summary>
    private static void
    Call(string typeName, string method)
    {
        Type type = GameType(typeName);
        if (type == null)
        {
            return;
        }
        MethodInfo info = type.GetMethod(method, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
        object instance = info.IsStatic ? null : type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        try
        {
            info.Invoke(instance, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }
}
