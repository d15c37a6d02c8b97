// The start: does Unity's part. It creates the first scene's objects from the game's own classes,
// triggers the flow's first view and steps the player loop frame by frame, playing the player's input.
// Usage: dotnet run --project host -- [frames] [--input FILE|-] [--screen WxH (default 2048x1536)]
//        [--save DIR (default ~/.train-track-builder)] [--price PRODUCT=AMOUNT ...]
// Input lines (HostDevice) are played from FILE, from the standard input with "-", or from the
// standard input when it is not a terminal and no frame count is given; the frames given (none by
// default) are stepped first. With no input it steps the frames given (default 300). At quit or
// at the input's end the app quits, so the save is written. --price sets the price the app store
// lists the product at.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int
    Main(string[] args)
    {
        int? frames = null;
        string input = null;
        string saveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".train-track-builder");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--save" && i + 1 < args.Length)
            {
                saveDir = args[++i];
            }
            else if (args[i] == "--input" && i + 1 < args.Length)
            {
                input = args[++i];
            }
            else if (args[i] == "--screen" && i + 1 < args.Length)
            {
                string[] size = args[++i].Split('x');
                Screen.width = int.Parse(size[0]);
                Screen.height = int.Parse(size[1]);
            }
            else if (args[i] == "--price" && i + 1 < args.Length)
            {
                string[] price = args[++i].Split('=');
                AppStore.AppStoreStandIn.SetPrice(price[0], double.Parse(price[1], CultureInfo.InvariantCulture));
            }
            else
            {
                frames = int.Parse(args[i]);
            }
        }
        if (input == null && frames == null && Console.IsInputRedirected)
        {
            input = "-";
        }

        Setup(saveDir);
        FlowManager.Instance.TriggerAction("START");
        EngineLoop.Step(frames ?? (input == null ? 300 : 0));

        bool quit = false;
        if (input != null)
        {
            TextReader reader = input == "-" ? Console.In : new StreamReader(input);
            HostDevice device = new HostDevice(Console.Out);
            string line;
            for (int number = 1; !quit && (line = reader.ReadLine()) != null; number++)
            {
                try
                {
                    quit = !device.Play(line);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine("input line " + number + " not understood (" + e.Message + "): " + line);
                }
            }
        }

        View view = FlowManager.Instance.CurrentView;
        Console.WriteLine("start: " + Time.frameCount + " frames stepped, current view " + (view != null ? view.ViewKey : "none"));
        if (!quit)
        {
            // The app is closed: what keeps state saves it.
            EngineLoop.SendApplicationQuit();
        }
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
        SetField(mainCamera.AddComponent<CameraBackgroundHandler>(), "m_BackgroundRenderer", background.AddComponent<MeshRenderer>());
        GameObject guiCamera = new GameObject(CameraManager.GUI_CAMERA_NAME);
        guiCamera.transform.SetParent(cameras.transform, false);
        // The interface camera sees a pixel as a unit, its interface in front of it, far from the board.
        Camera gui = guiCamera.AddComponent<Camera>();
        gui.orthographic = true;
        gui.orthographicSize = Screen.height / 2f;
        guiCamera.transform.position = new Vector3(0f, 0f, -5500f);
        AudioListener listener = guiCamera.AddComponent<AudioListener>();
        AudioListenerHandler handler = guiCamera.AddComponent<AudioListenerHandler>();
        SetField(handler, "m_AudioListenerType", GameEnums.eAudioListenerType.GUI_CAMERA);
        SetField(handler, "m_AudioListener", listener);
        cameras.SetActive(true);

        // The first scene's managers, in the order the game first uses them: components get an
        // object each, plain singletons are made by asking for their Instance.
        Add<PauseManager>();
        Add<SaveManager>();
        Add<DataServerClient>();
        Add<LODManager>();
        Run(() => _ = ConfigurationManager.Instance);
        Run(() => _ = LocalizationManager.Instance);
        Run(() => _ = TelraTia.PackDefinitionModule.PackDefinition.Instance);
        Add<InAppStore>();
        Run(() => _ = InAppStoreController.Instance);
        Run(() => _ = WinnableObjectManager.Instance);
        Add<AudioManager>();
        Add<TelraTia.Voiceovers.VoiceoverManager>();
        Add<CustomTouchManager>();
        Add<StaticUIController>();
        Add<TrackController>();
        Add<BlueprintController>();
        Add<RendererResetManager>();
        Add<TMLoadingScreen>();
        Add<MoreAppsManager>();
        Add<BudgeInternetReachability>();
        Add<SwrveComponent>();
        Add<TelraTia.IxteLio.Marketing>();
        Add<RateThisAppManager>();
        Add<SharingManager>();
        Add<TelraTia.Utilities.DeepLinks.DeepLinkListener>();

        // No caller in the game does these two: the start does.
        Run(() => WinnableObjectManager.Instance.LoadWinnableItems());
        Run(BuilderMode.PreloadBuilderModes);

        Add<FlowManager>();
    }

    private static void
    Add<T>() where T : Component
    {
        new GameObject(typeof(T).Name).AddComponent<T>();
    }

    /// <summary>
    /// Runs game code as the engine would: an exception is logged and the start goes on.
    /// </summary>
    private static void
    Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void
    SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
