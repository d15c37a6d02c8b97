/*
 * Plays the intro that runs before the first-install or main-menu flow. A theme is read from the
 * save data, and the next one is saved for the following launch. That theme's map is loaded into
 * an empty builder mode, its grid objects are lifted out of sight, and a train is spawned. The
 * intro then runs as a chain of coroutines, DOTween tweens and timers: the train flies in, the
 * tiles drop back down, the camera follows the train and then moves to the title. When the title
 * is shown or the intro is skipped, a white fade starts, and its completion tears down the scene
 * and triggers the next flow action. KillTweeners and KillCoroutines stop every step of the chain
 * from shared fields, both on completion and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Benchmark;
using TelraTia.Extensions;
using TelraTia.Settings.Configurations;
using TelraTia.Voiceovers;
using DG.Tweening;
using UnityEngine;


/// <summary>
/// View for Intro Builder
/// </summary>
public class IntroBuilderShowCaseView : View
{
    #region Constants

    /// <summary>
    /// Save key holding the integer index of the theme to play on this launch. SetTheme reads it
    /// and immediately overwrites it with the next theme's index.
    /// </summary>
    protected const string THEME_SAVE_KEY = "IntroTheme";
    /// <summary>
    /// Save key for a flag that OnViewClosed sets to true. While it is still false (the default),
    /// the skip enabler is not registered and the train always uses the classic skin.
    /// </summary>
    protected const string SKIP_SAVE_KEY = "SkipIntroPossible";
    
    /// <summary>
    /// Total spread, in seconds, of the start delays in each drop wave. Each wave divides its value
    /// by the object count. For example, 4.6 s over 10 snapped objects gives 0.46 s between drops,
    /// so the last one starts at 4.14 s.
    /// </summary>
    protected const float NEVER_CHANGING_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME = 4.6f;
    protected const float NEVER_CHANGING_FREE_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME = 3.2f;
    protected const float THEME_BASES_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME = 2.5f;
    protected const float THEME_BASES_FREE_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME = 1.25f;
    /// <summary>
    /// World-space height that HideAllGridObjects adds to every grid object and that the show
    /// coroutines subtract again. The two must stay in step, or objects land at the wrong height.
    /// </summary>
    protected const float HIDDEN_Y_OFFSET = 11f;

    /// <summary>
    /// Seconds between the train snapping onto the track and the acceleration plus the theme-based
    /// tile drop starting.
    /// </summary>
    protected const float TIME_TO_GET_TO_TUNNEL = 1f;
    protected const float TRAIN_ACCELERATION_DURATION = 2.5f;
    /// <summary>
    /// Duration handed to the navigation camera when it leaves third person and moves to the title
    /// presentation anchor.
    /// </summary>
    protected const float CAMERA_MOVEMENT_TO_MAP_PRESENTATION_DURATION = 6f;

    /// <summary>
    /// Spawn position for the app title, far above the scene, so it stays out of view until
    /// ShowTitleLogo resets its local position to zero.
    /// </summary>
    protected readonly Vector3 OFFSCREEN_POSITION_TITLE = new Vector3(0, 10000, 0);

    
    /// <summary>
    /// Map id per theme, passed to BuilderMode.Initialize. The indexer throws for a theme with no
    /// entry, so every theme that SetTheme can produce needs a key here.
    /// </summary>
    protected readonly Dictionary<GameEnums.eTheme, string> THEME_MAP_IDS = new Dictionary<GameEnums.eTheme, string>
                                                                            {
                                                                               { GameEnums.eTheme.COUNTRY_SIDE, "IntroMapCountrySide" },
                                                                               { GameEnums.eTheme.JURASSIC, "IntroMapJurassic" },
                                                                               { GameEnums.eTheme.BEACH, "IntroMapBeach" },
                                                                               { GameEnums.eTheme.SPOOKY, "IntroMapSpooky" },
                                                                               { GameEnums.eTheme.CITY, "IntroMapCity" },
                                                                               { GameEnums.eTheme.WINTER, "IntroMapWinter" },
                                                                            };

    /// <summary>
    /// Train skins per theme. GetTrainSkin picks one of them at random once skipping is allowed.
    /// Each list must be non-empty, and each name must resolve through EnumToAssetName to a train
    /// prefab.
    /// </summary>
    protected readonly Dictionary<GameEnums.eTheme, List<string>> THEME_MAP_AND_TRAIN_SKINS_RELATION = new Dictionary<GameEnums.eTheme, List<string>>
                                                                                                        {
                                                                                                           { GameEnums.eTheme.COUNTRY_SIDE, new List<string>
                                                                                                                                        {
                                                                                                                                           "LORVOLIA_CLASSIC",
                                                                                                                                           "PERCY_CLASSIC",
                                                                                                                                           "VICTOR_CLASSIC",
                                                                                                                                           "SPENCER_CLASSIC",
                                                                                                                                           "JAMES_CLASSIC",
                                                                                                                                           "GORDON_CLASSIC",
                                                                                                                                           "HIRO_CLASSIC",
                                                                                                                                           "MILLIE_CLASSIC",
                                                                                                                                           "TOBY_CLASSIC",
                                                                                                                                           "IRON_BERT_CLASSIC"
                                                                                                                                        }
                                                                                                           },
                                                                                                           { GameEnums.eTheme.JURASSIC, new List<string>
                                                                                                                                        {
                                                                                                                                           "PERCY_DINO",
                                                                                                                                           "PERCY_ANIMAL",
                                                                                                                                           "JAMES_DINO",
                                                                                                                                           "HIRO_ANIMAL",
                                                                                                                                           "MILLIE_ANIMAL"
                                                                                                                                        }
                                                                                                           },
                                                                                                           { GameEnums.eTheme.WINTER, new List<string>
                                                                                                                                        {
                                                                                                                                           "VICTOR_NIGHTTIME",
                                                                                                                                           "MILLIE_NIGHTTIME",
                                                                                                                                           "GORDON_CHILLIN",
                                                                                                                                           "TOBY_ADVENT",
                                                                                                                                        }
                                                                                                           },
                                                                                                           { GameEnums.eTheme.SPOOKY, new List<string>
                                                                                                                                        {
                                                                                                                                           "LORVOLIA_SPOOKY",
                                                                                                                                           "PERCY_SPOOKY",
                                                                                                                                           "SPENCER_SPOOKY",
                                                                                                                                           "JAMES_NEON",
                                                                                                                                           "TOBY_NEON",
                                                                                                                                           "IRON_BERT_NEON",
                                                                                                                                           "HIRO_PATCHWORK"
                                                                                                                                        }
                                                                                                           },
                                                                                                           { GameEnums.eTheme.BEACH, new List<string>
                                                                                                                                        {
                                                                                                                                           "LORVOLIA_AQUATIC",
                                                                                                                                           "VICTOR_AQUATIC",
                                                                                                                                           "SPENCER_AQUATIC",
                                                                                                                                           "IRON_BERT_AQUATIC"
                                                                                                                                        }
                                                                                                           },
                                                                                                           { GameEnums.eTheme.CITY, new List<string>
                                                                                                                                        {
                                                                                                                                           "LORVOLIA_HERO",
                                                                                                                                           "VICTOR_HERO",
                                                                                                                                           "HIRO_HERO",
                                                                                                                                           "VICTOR_GRAFFITI",
                                                                                                                                           "GORDON_GRAFFITI",
                                                                                                                                           "TOBY_GRAFFITI",
                                                                                                                                           "LORVOLIA_CONSTRUCTION",
                                                                                                                                           "MILLIE_CONSTRUCTION"
                                                                                                                                        }
                                                                                                           }
                                                                                                        };

    /// <summary>
    /// Seconds from the train snapping onto the track until QuitThirdPersonMode moves the camera to
    /// the title. This is read by indexer, so the chosen theme must have an entry.
    /// </summary>
    protected readonly Dictionary<GameEnums.eTheme, float> TIME_BEFORE_QUITTING_THIRD_PERSON = new Dictionary<GameEnums.eTheme, float>
                                                                                               {
                                                                                                  {GameEnums.eTheme.COUNTRY_SIDE, 13.5f},
                                                                                                  {GameEnums.eTheme.JURASSIC, 14f},
                                                                                                  {GameEnums.eTheme.WINTER, 14f},
                                                                                                  {GameEnums.eTheme.SPOOKY, 14f},
                                                                                                  {GameEnums.eTheme.BEACH, 14.9f},
                                                                                                  {GameEnums.eTheme.CITY, 10.7f}
                                                                                               };

    private const string AMBIENCE_LOOPING_SFX_TAG = "AmbienceSFX";
    /// <summary>
    /// Ambience loop per theme, started in Initialize and stopped in FadeInWhiteScreen. Both uses
    /// check ContainsKey first, so a theme without an entry simply plays no ambience.
    /// </summary>
    private static readonly Dictionary<GameEnums.eTheme, AudioManager.LoopingSFXHelper> INTRO_THEME_TO_SFX = new Dictionary<GameEnums.eTheme, AudioManager.LoopingSFXHelper>
                                                                                                              {
                                                                                                                 {
                                                                                                                    GameEnums.eTheme.COUNTRY_SIDE,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_Countryside_START", "TRSB_AMB_Countryside_LOOP", "TRSB_AMB_Countryside_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }, {
                                                                                                                    GameEnums.eTheme.WINTER,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_Winter_START", "TRSB_AMB_Winter_LOOP", "TRSB_AMB_Winter_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }, {
                                                                                                                    GameEnums.eTheme.BEACH,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_WaterPark_START", "TRSB_AMB_WaterPark_LOOP", "TRSB_AMB_WaterPark_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }, {
                                                                                                                    GameEnums.eTheme.JURASSIC,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_Jurrassic_START", "TRSB_AMB_Jurrassic_LOOP", "TRSB_AMB_Jurrassic_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }, {
                                                                                                                    GameEnums.eTheme.SPOOKY,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_Spooky_START", "TRSB_AMB_Spooky_LOOP", "TRSB_AMB_Spooky_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }, {
                                                                                                                    GameEnums.eTheme.CITY,
                                                                                                                    new AudioManager.LoopingSFXHelper("TRSB_AMB_City_START", "TRSB_AMB_City_LOOP", "TRSB_AMB_City_END", AMBIENCE_LOOPING_SFX_TAG)
                                                                                                                 }
                                                                                                              };

    /// <summary>
    /// Tile indices whose objects drop in the first wave, regardless of theme. Objects on any other
    /// tile wait for the theme-based wave that follows the train reaching the track.
    /// </summary>
    protected readonly List<int> NEVER_CHANGING_TILES_IDS = new List<int> { 10, 11, 19, 20, 28, 29, 37, 38, 46, 47, 48 };
    /// <summary>
    /// Delay before each splash particle plays, one entry per splash. m_SplashParticles must hold
    /// at least this many entries, because OnSplashTimerDone indexes it with the same counter.
    /// </summary>
    protected readonly List<float> SPLASH_TIMES = new List<float> { 0.4f, 0.4f };

    #endregion


    #region Members

    /// <summary>
    /// Builder mode created empty in Initialize and loaded with the theme map. It owns the grid,
    /// ambience, weather and train controller used throughout the sequence, and it is destroyed in
    /// OnIntroBuilderShowcaseViewCompleted.
    /// </summary>
    protected BuilderMode m_BuilderMode;

    [SerializeField]
    protected Renderer m_WhiteRenderer;

    [SerializeField]
    protected NavigationCamera m_NavigationCamera;

    [SerializeField]
    protected Renderer m_Background;

    /// <summary>
    /// Ordered world positions that the train's fly-in path passes through. Element 0 is also the
    /// spawn point and rotation, so the list needs at least one entry.
    /// </summary>
    [SerializeField]
    protected List<Transform> m_IntroPathAnchors = new List<Transform>();

    [SerializeField]
    protected Transform m_TitlePresentationAnchor;

    [SerializeField]
    protected Transform m_TitleAnchor;

    [SerializeField]
    protected UIButtonPanel m_SkipButtonPanel;

    [SerializeField]
    protected UIButton m_SkipButton;

    /// <summary>
    /// Only this button is registered as an observer in Initialize, and only when skipping is
    /// allowed. Firing it deactivates it and skips the intro.
    /// </summary>
    [SerializeField]
    protected UIButton m_SkipButtonEnabler;
    
    [SerializeField]
    protected ParticleSystem m_TrainSparkles;

    [SerializeField]
	protected ParticleSystem m_TrainSnapToGridParticles;
    
    [SerializeField]
    protected TrailRenderer m_TrailRendererLeft;
    
    [SerializeField]
    protected TrailRenderer m_TrailRendererRight;

    /// <summary>
    /// Splash effects played one after another by the splash timer, at the delays in SPLASH_TIMES.
    /// </summary>
    [SerializeField]
    protected List<ParticleSystem> m_SplashParticles = new List<ParticleSystem>();

    protected LocalizedAppTitle m_LocalizedAppTitle;
    
    /// <summary>
    /// Theme read from the save data in SetTheme. It selects the map, train skin, ambience loop and
    /// third-person duration, and it drives the special case in WaitToGetToTunnel.
    /// </summary>
    protected GameEnums.eTheme m_ChosenTheme;

    /// <summary>
    /// The four lists below split the map's objects by two rules: snapped to a tile or free, and on
    /// a never-changing tile or not. Each list is filled and sorted once in SortGridObjects.
    /// KillTweeners sets all four to null.
    /// </summary>
    protected List<GridObject> m_NeverChangingGridObjects = new List<GridObject>();
    protected List<GridObject> m_NeverChangingFreeGridObjects = new List<GridObject>();
    protected List<GridObject> m_ThemeBasedGridObjects = new List<GridObject>();
    protected List<GridObject> m_ThemeBasedFreeGridObjects = new List<GridObject>();

    /// <summary>
    /// Counts down the delay before the next splash. The index into SPLASH_TIMES and
    /// m_SplashParticles is m_SplashCount, which is never reset, so the splash chain runs once per
    /// view.
    /// </summary>
    protected Timer m_SplashTimer = new Timer(0f);
    protected int m_SplashCount;

    protected GridObjectVehicle m_GridObjectVehicle;
    /// <summary>
    /// Target speed given to the train controller on snapping; the acceleration tween then drives
    /// it from 2 to 2.5.
    /// </summary>
    protected float m_TrainSpeed = 2f;
    
    /// <summary>
    /// Started in OnTrainAtTrackAnchor with the theme's duration from
    /// TIME_BEFORE_QUITTING_THIRD_PERSON. When done, it calls QuitThirdPersonMode.
    /// </summary>
    protected Timer m_QuitThirdPersonViewTimer = new Timer(0f);

    /// <summary>
    /// Set once the white fade-in starts and never cleared. It makes both fade methods no-ops from
    /// then on, so the completion path runs at most once even if skipping and the title wait both
    /// ask for the fade.
    /// </summary>
    protected bool m_IsWhiteScreenFadingIn;

    /// <summary>
    /// Seconds of unpaused time since the intro voiceover started, compared with m_IntroVoDuration
    /// to decide how long the title stays on screen.
    /// </summary>
    protected float m_IntroVoTimeCounter;
    protected string m_CurrentIntroVoName;
    protected float m_IntroVoDuration;

    /// <summary>
    /// Running tween handles are kept so that KillTweeners and SkipIntro can stop them.
    /// </summary>
    protected Tweener m_AccelerationTweener;
    protected List<Tweener> m_FallTweeners = new List<Tweener>();
    protected Tweener m_WhiteRendererTweener;

    /// <summary>
    /// One handle per coroutine in the chain, so KillCoroutines can stop whichever ones are still
    /// running.
    /// </summary>
    protected StoppableCoroutine m_StartSequenceCoroutine;
    protected StoppableCoroutine m_ShowNeverChangingGridObjectsCoroutine;
    protected StoppableCoroutine m_PlayDrivingAnimationCoroutine;
    protected StoppableCoroutine m_StartFollowTrainCoroutine;
    protected StoppableCoroutine m_WaitToGetToTunnelCoroutine;
    protected StoppableCoroutine m_ShowThemeBasedMapGridObjectsCoroutine;
    protected StoppableCoroutine m_ShowTitleLogoCoroutine;
    protected StoppableCoroutine m_WaitWhileShowingTitleCoroutine;

    #endregion


    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Both timers are flagged here, in Awake, before the intro sequence starts either of them.
        m_SplashTimer.IsHandlingPauseManager = true;
        m_QuitThirdPersonViewTimer.IsHandlingPauseManager = true;
    }


    protected void Update()
    {
        // Both timers are ticked by hand every frame; their m_OnDone callbacks fire from inside
        // these calls.
        m_QuitThirdPersonViewTimer.Update();
        m_SplashTimer.Update();

        // Increment game time only if not paused
        if (!PauseManager.IsInstanceNull && !PauseManager.Instance.IsPaused)
        {
            // Unpaused time is counted only while a pause manager exists and is not paused. With
            // no instance, the counter stays still.
            m_IntroVoTimeCounter += Time.deltaTime;
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Tweens and coroutines are stopped before the object goes away, so no callback runs
        // afterwards against this view or the builder mode.
        KillTweeners();
        KillCoroutines();
    }

    #endregion


    #region View Overrides

    /// <summary>
    /// Audio is routed to the GUI camera while the view loads, before Initialize creates any scene
    /// camera.
    /// </summary>
    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);

        // Clean up unused assets
        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Initialize builds the whole scene and starts the sequence. The train navigation sound and
    /// the looping driver music are set up after it.
    /// </summary>
    protected override void OnViewOpened()
    {
        base.OnViewOpened();

        Initialize();

        Global.SFXData.SetTrainNavigationSFX(true, true, true);
        Global.SFXData.AdjustTrainNavigationSFXVolume(0, 1f);
        
        AudioManager.Instance.PlayMusic(Global.MusicData.GetNextDriverModeMusic(), true, 0.6f);
        AudioManager.Instance.SetMusicAsLooping(true);
    }


    /// <summary>
    /// Tears down the train and physics of whichever builder mode ToolProvider reports, then resets
    /// the light on and destroys this view's own ambience controller component, before the base
    /// close runs.
    /// </summary>
    public override void CloseView(Dictionary<string, object> parameters)
    {
        BuilderMode builderMode = ToolProvider.GetCurrentBuilderMode();
        if (builderMode != null)
        {
            if (builderMode.TrainController != null)
            {
                // CleanUp runs first. TrainController is then checked again before the speed is
                // set to 0, so a null controller after cleanup is skipped.
                builderMode.TrainController.CleanUp();

                // Stop train completely
                if (builderMode.TrainController != null)
                {
                    builderMode.TrainController.SetTargetSpeedWithUIUpdate(0);
                }
            }

            if (builderMode.PhysicsController != null)
            {
                builderMode.PhysicsController.ForceResetPhysicsComponents();
            }
        }

        // Release camera
        PhysicsController.PhysicsEnabled = false;

        // The light is set to day instantly before the ambience controller is destroyed, so the
        // scene that follows starts from daylight.
        m_BuilderMode.AmbienceController.SetToLightInstantly(AmbienceController.eLightType.DAY);
        
        Destroy(m_BuilderMode.AmbienceController);

        // Clean up unused assets
        Resources.UnloadUnusedAssets();

        base.CloseView(parameters);
    }


    protected override void OnViewClosed()
    {
        base.OnViewClosed();

        ToolProvider.ResetCurrentTools();

        Global.SFXData.SetTrainNavigationSFX(false, false, true);
        
        // To allow saving game
        ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = true;

        // Once the intro has closed, later launches allow skipping and pick random themed train
        // skins (see Initialize and GetTrainSkin).
        SaveManager.Instance.Save(SKIP_SAVE_KEY, true);

        // Wagons held by the station handler are destroyed here, after the base close has run.
        m_BuilderMode.StationHandler.DestroyWagons();
    }

    #endregion


    #region Initialization

    /// <summary>
    /// Builds the intro scene. The order matters: the theme must be set before the map id is looked
    /// up, the grid must be loaded before objects are sorted and hidden, and the train must exist
    /// before StartSequence uses it.
    /// </summary>
    protected void Initialize()
    {
        // Deactivate main camera
        CameraManager.Instance.MainCamera.gameObject.SetActive(false);
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);

        // Is skipping allowed
        if (SaveManager.Instance.Load(SKIP_SAVE_KEY, false))
        {
            // Only the enabler button is registered. OnNotify routes its fire event to
            // EnableSkipButton, which skips straight away.
            m_SkipButtonEnabler.RegisterObserver(this);
        }

        // The renderer gets its own material copy. The later fades change this copy's alpha
        // through sharedMaterial, not the asset the prefab references.
        m_WhiteRenderer.material = new Material(m_WhiteRenderer.material);

        // SetTheme also saves the next theme, so every launch that reaches this view advances the
        // cycle once.
        SetTheme();

        m_BuilderMode = BuilderMode.GetEmptyBuilderMode();

        // Room environment not needed since this view has its own environment (white ground, skybox)
        m_BuilderMode.NeedRoomEnvironment = false;

        // To not unload intro custom placeholders and only use optional placeholders
        ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = false;

        // Initialize and load grid by root prefab
        m_BuilderMode.Initialize(THEME_MAP_IDS[m_ChosenTheme]);
        // The grid must be loaded before SortGridObjects, which reads the builder mode's snapped
        // and free object lists.
        m_BuilderMode.LoadGrid(false, true, true);

        // Hide grid
        m_BuilderMode.GridHandler.Grid.GridVisual.enabled = false;

        // Attach to parent
        m_BuilderMode.transform.SetParent(transform);
        m_BuilderMode.transform.localPosition = Vector3.zero;
        m_BuilderMode.transform.localRotation = new Quaternion();
        m_BuilderMode.transform.localScale = Vector3.one;

        // Disable main builder camera
        m_BuilderMode.SetBuilderCameraStatus(false);

        // Initialize for game scene
        m_BuilderMode.InitializeForGameScene();

        // Weather
        m_BuilderMode.WeatherController.Disable(true);

        // Shadows
        m_BuilderMode.AmbienceController.DisableShadows();

        // Ambience
            // Hide background
        m_BuilderMode.AmbienceController.m_OnTransitionToNavigationModeDone += OnSkyboxShown;
            // Show sky box and water
        m_BuilderMode.AmbienceController.ShowOceanAndSkyBox();

        // Spawn and display app title
        m_LocalizedAppTitle = Instantiate(Resources.Load<LocalizedAppTitle>(LocalizedAppTitle.GetTitlePrefabLocation()), OFFSCREEN_POSITION_TITLE, Quaternion.identity, m_TitleAnchor);
        // The title is created at the offscreen spawn point and shown there. ShowTitleLogo later
        // brings it into view by zeroing its local position.
        m_LocalizedAppTitle.Show();
        
        // Disable scene transition camera
        if (ToolProvider.SceneTransitionCamera != null)
        {
            ToolProvider.SceneTransitionCamera.enabled = false;
            ToolProvider.SceneTransitionCamera.gameObject.SetActive(false);
        }

        // Sorting must come before hiding, because HideAllGridObjects only moves objects that are
        // already in the four lists.
        SortGridObjects();
        HideAllGridObjects();
        SpawnTrain();

        if (INTRO_THEME_TO_SFX.ContainsKey(m_ChosenTheme))
        {
            INTRO_THEME_TO_SFX[m_ChosenTheme].PlayLoopingSFX();
        }

        // The handle is kept so that KillCoroutines can stop the sequence.
        m_StartSequenceCoroutine = this.StartStoppableCoroutine(StartSequence());
    }


    // Executed when reading intro video
    protected IEnumerator StartSequence()
    {
        // Timeline: the white overlay fades out over 1.5 s. After 0.5 s the camera is attached to
        // the train and the fly-in starts. 0.75 s later, the never-changing tiles begin to drop
        // and the intro voiceover starts.
        FadeOutWhiteScreen();

        yield return new WaitForSeconds(0.5f);
        
        m_NavigationCamera.SetCameraForIntro(m_GridObjectVehicle.Train);

        DoTrainFlyIntro();

        yield return new WaitForSeconds(0.75f);
        
        m_ShowNeverChangingGridObjectsCoroutine = this.StartStoppableCoroutine(ShowNeverChangingGridObjects());

        // The voiceover's duration and name are stored, and the counter is reset to zero.
        // WaitWhileShowingTitle uses them to hold the title only while this same voiceover is
        // still playing.
        TelraTia.Voiceovers.VoiceoverResources.VoiceoverResource randomVoPlaying = VOController.PlayCustomRandomVoiceover("GAME_INTRO_VIDEO_RANDOM");
        m_IntroVoDuration = randomVoPlaying.PlaybackDuration;
        m_CurrentIntroVoName = randomVoPlaying.Name;
        m_IntroVoTimeCounter = 0f;
    }


    /// <summary>
    /// Fills the four object lists and orders them, which sets the order in which the drop tweens
    /// start. On the LOW quality setting, station components are also deactivated.
    /// </summary>
    protected void SortGridObjects()
    {
        // Load android quality
        int androidQuality = UserPreferences.Load<int>("ANDROID_QUALITY", BenchmarkQuality.LOW);
        // The stored preference is read as an int, with LOW as the default when nothing is stored,
        // and then cast to the quality enum.
        BenchmarkQuality androidBenchmarkQuality = (BenchmarkQuality)androidQuality;

        // Snap grid objects
        List<GridObject> snappedGridObjects = m_BuilderMode.SnapGridObjects;
        for (int i = 0; i < snappedGridObjects.Count; i++)
        {
            // Objects that are null or have no associated tile are skipped, so they are neither
            // hidden nor dropped.
            if (snappedGridObjects[i] != null && snappedGridObjects[i].AssociatedTile != null)
            {
                // Save grid objects filtered
                if (NEVER_CHANGING_TILES_IDS.Contains(snappedGridObjects[i].AssociatedTile.TileIndex))
                {
                    m_NeverChangingGridObjects.Add(snappedGridObjects[i]);
                }
                else
                {
                    m_ThemeBasedGridObjects.Add(snappedGridObjects[i]);
                }

                // Applies only to the LOW setting, and only to snapped objects that have a
                // BaseStation component.
                if (androidBenchmarkQuality == BenchmarkQuality.LOW && snappedGridObjects[i].GetGridComponent<BaseStation>() != null)
                {
                    snappedGridObjects[i].GetGridComponent<BaseStation>().IsStationActive = false;
                }
            }
        }

        // Free grid objects
        List<GridObject> freeGridObjects = m_BuilderMode.FreeGridObjects;
        for (int j = 0; j < freeGridObjects.Count; j++)
        {
            // Save grid objects filtered
            if (freeGridObjects[j] != null)
            {
                Vector3 pos = freeGridObjects[j].transform.position;
                // Free objects have no tile of their own, so their tile is found from their world
                // position. Every free object found lands in one of the two free lists.
                int tileIndex = m_BuilderMode.GridHandler.GetTileIndexFromWorldPosition(pos);
                if (NEVER_CHANGING_TILES_IDS.Contains(tileIndex))
                {
                    m_NeverChangingFreeGridObjects.Add(freeGridObjects[j]);
                }
                else
                {
                    m_ThemeBasedFreeGridObjects.Add(freeGridObjects[j]);
                }
            }
        }

        // Sort grid objects
        m_NeverChangingGridObjects = m_NeverChangingGridObjects.OrderBy(o => o.transform.position.z).ToList();
        // Never-changing objects are ordered by z and theme-based ones by x. Each wave therefore
        // drops along one axis: the lowest coordinate falls first, and later ones follow at the
        // per-object delay.
        m_ThemeBasedGridObjects = m_ThemeBasedGridObjects.OrderBy(o => o.transform.position.x).ToList();
        m_NeverChangingFreeGridObjects = m_NeverChangingFreeGridObjects.OrderBy(o => o.transform.position.z).ToList();
        m_ThemeBasedFreeGridObjects = m_ThemeBasedFreeGridObjects.OrderBy(o => o.transform.position.x).ToList();
    }


    /// <summary>
    /// Raises every sorted object by HIDDEN_Y_OFFSET. The show coroutines move each object down by
    /// the same offset from its current height, so each object must be hidden once and shown once
    /// to end where the map placed it.
    /// </summary>
    protected void HideAllGridObjects()
    {
        // snapped Grid objects
        for (int i = 0; i < m_NeverChangingGridObjects.Count; i++)
        {
            // Set position
            m_NeverChangingGridObjects[i].transform.position = new Vector3(m_NeverChangingGridObjects[i].transform.position.x, m_NeverChangingGridObjects[i].transform.position.y + HIDDEN_Y_OFFSET, m_NeverChangingGridObjects[i].transform.position.z);
        }
        for (int i = 0; i < m_ThemeBasedGridObjects.Count; i++)
        {
            // Set position
            m_ThemeBasedGridObjects[i].transform.position = new Vector3(m_ThemeBasedGridObjects[i].transform.position.x, m_ThemeBasedGridObjects[i].transform.position.y + HIDDEN_Y_OFFSET, m_ThemeBasedGridObjects[i].transform.position.z);
        }

        // Free grid objects
        for (int i = 0; i < m_NeverChangingFreeGridObjects.Count; i++)
        {
            // Set position
            m_NeverChangingFreeGridObjects[i].transform.position = new Vector3(m_NeverChangingFreeGridObjects[i].transform.position.x, m_NeverChangingFreeGridObjects[i].transform.position.y + HIDDEN_Y_OFFSET, m_NeverChangingFreeGridObjects[i].transform.position.z);
        }
        for (int i = 0; i < m_ThemeBasedFreeGridObjects.Count; i++)
        {
            // Set position
            m_ThemeBasedFreeGridObjects[i].transform.position = new Vector3(m_ThemeBasedFreeGridObjects[i].transform.position.x, m_ThemeBasedFreeGridObjects[i].transform.position.y + HIDDEN_Y_OFFSET, m_ThemeBasedFreeGridObjects[i].transform.position.z);
        }
    }


    /// <summary>
    /// First drop wave. It also starts the splash chain, then drops the snapped never-changing
    /// objects, and 1.5 s later the free ones. Each object plays a landing sound at its destination
    /// when its tween completes.
    /// </summary>
    protected IEnumerator ShowNeverChangingGridObjects()
    {
        StartSplashTimer();

        // Snapped
        if (m_NeverChangingGridObjects != null && m_NeverChangingFreeGridObjects != null)
        {
            // With an empty list this is an infinite value, but the loop then runs zero times, so
            // no tween is created.
            float delayBetweenGridObjectAppearance = NEVER_CHANGING_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME / m_NeverChangingGridObjects.Count;
            for (int i = 0; i < m_NeverChangingGridObjects.Count; i++)
            {
                Vector3 objectDestinationPosition = m_NeverChangingGridObjects[i].transform.position - new Vector3(0, HIDDEN_Y_OFFSET, 0);

                // Each object falls for 0.8 s after a start delay of i times the step. The
                // destination is captured before the tween, so the landing sound plays where the
                // object settles.
                Tweener tweener = m_NeverChangingGridObjects[i].transform.DOMoveY(m_NeverChangingGridObjects[i].transform.position.y - HIDDEN_Y_OFFSET, 0.8f).SetDelay(i * delayBetweenGridObjectAppearance).SetEase(Ease.OutBack, 0.8f, 0f).OnComplete(delegate
                {
                    AudioManager.Instance.PlayTileDroppingSFXAtPosition(objectDestinationPosition);
                });
                m_FallTweeners.Add(tweener);
            }

            // The free objects start 1.5 s after the snapped wave began, so the two waves overlap.
            yield return new WaitForSeconds(1.5f);
            
            // Free
            float delayBetweenFreeGridObjectAppearance = NEVER_CHANGING_FREE_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME / m_NeverChangingFreeGridObjects.Count;
            // Same drop as above with a 3.2 s spread and a smaller overshoot. With 8 free objects
            // the step is 0.4 s, and the last one starts 2.8 s into this loop.
            for (int i = 0; i < m_NeverChangingFreeGridObjects.Count; i++)
            {
                Vector3 objectDestinationPosition = m_NeverChangingFreeGridObjects[i].transform.position - new Vector3(0, HIDDEN_Y_OFFSET, 0);
                Tweener tweener = m_NeverChangingFreeGridObjects[i].transform.DOMoveY(m_NeverChangingFreeGridObjects[i].transform.position.y - HIDDEN_Y_OFFSET, 0.8f).SetDelay(i * delayBetweenFreeGridObjectAppearance).SetEase(Ease.OutBack, 0.5f, 0f).OnComplete(delegate
                {
                    AudioManager.Instance.PlayTileDroppingSFXAtPosition(objectDestinationPosition);
                });
                m_FallTweeners.Add(tweener);
            }
        }
    }


    /// <summary>
    /// Second drop wave, started after the train reaches the track. Only the tween of the last
    /// snapped object in x order also calls OnAllGridObjectFallen, which turns the weather on.
    /// </summary>
    protected IEnumerator ShowThemeBasedMapGridObjects()
    {
        // Snapped
        if (m_ThemeBasedGridObjects != null)
        {
            // With 20 snapped objects the step is 0.125 s. The last one starts at 2.375 s and
            // lands 1.0 s later, and that is when weather is enabled. With an empty list, no tween
            // is created and weather is not enabled here.
            float delayBetweenGridObjectAppearance = THEME_BASES_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME / m_ThemeBasedGridObjects.Count;
            for (int i = 0; i < m_ThemeBasedGridObjects.Count; i++)
            {
                Vector3 objectDestinationPosition = m_ThemeBasedGridObjects[i].transform.position - new Vector3(0, HIDDEN_Y_OFFSET, 0);
                Tweener tweener = m_ThemeBasedGridObjects[i].transform.DOMoveY(m_ThemeBasedGridObjects[i].transform.position.y - HIDDEN_Y_OFFSET, 1.0f).SetDelay(i * delayBetweenGridObjectAppearance).SetEase(Ease.OutBack, 0.5f, 0.5f);
                // Every tween has the same duration, so the one with the largest delay finishes
                // last among the snapped objects. Free objects dropping after it may still be
                // falling.
                if (i == m_ThemeBasedGridObjects.Count - 1)
                {
                    tweener.OnComplete(delegate
                    {
                        AudioManager.Instance.PlayTileDroppingSFXAtPosition(objectDestinationPosition);
                        OnAllGridObjectFallen();
                    });
                }
                else
                {
                    tweener.OnComplete(delegate
                    {
                        AudioManager.Instance.PlayTileDroppingSFXAtPosition(objectDestinationPosition);
                    });
                }
                m_FallTweeners.Add(tweener);
            }

            // As in the first wave, the free objects start 1.5 s after the snapped drops begin.
            yield return new WaitForSeconds(1.5f);

            // Free
            float delayBetweenFreeGridObjectAppearance = THEME_BASES_FREE_GRIDOBJECTS_TOTAL_APPEAREANCE_TIME / m_ThemeBasedFreeGridObjects.Count;
            for (int i = 0; i < m_ThemeBasedFreeGridObjects.Count; i++)
            {
                Vector3 objectDestinationPosition = m_ThemeBasedFreeGridObjects[i].transform.position - new Vector3(0, HIDDEN_Y_OFFSET, 0);
                Tweener tweener = m_ThemeBasedFreeGridObjects[i].transform.DOMoveY(m_ThemeBasedFreeGridObjects[i].transform.position.y - HIDDEN_Y_OFFSET, 1.0f).SetDelay(i * delayBetweenFreeGridObjectAppearance).SetEase(Ease.OutBack, 0.5f, 0.5f).OnComplete(delegate
                {
                    AudioManager.Instance.PlayTileDroppingSFXAtPosition(objectDestinationPosition);
                });
                m_FallTweeners.Add(tweener);
            }
        }
    }

    
    // Called when all grid objects have fallen
    protected void OnAllGridObjectFallen()
    {
        // Apply weather
        m_BuilderMode.WeatherController.Enable(true);
    }


    /// <summary>
    /// Arms the splash timer with the delay for the current splash index and points its callback at
    /// OnSplashTimerDone.
    /// </summary>
    protected void StartSplashTimer()
    {
        m_SplashTimer.Start(SPLASH_TIMES[m_SplashCount]);
        m_SplashTimer.m_OnDone = OnSplashTimerDone;
    }

    /// <summary>
    /// Plays the current splash and advances the index. It re-arms the timer only while a delay
    /// remains, so with two delays, splash 0 plays at 0.4 s and splash 1 at 0.8 s.
    /// </summary>
    protected void OnSplashTimerDone()
    {
        m_SplashParticles[m_SplashCount].Play();

        m_SplashCount++;
        if (m_SplashCount < SPLASH_TIMES.Count)
        {
            StartSplashTimer();
        }
    }


    /// <summary>
    /// Loads the train prefab for the chosen skin, places it at the first path anchor, and parents
    /// the sparkle, snap and trail effects to it. From then on, the effects follow the train
    /// through the fly-in.
    /// </summary>
    protected void SpawnTrain()
    {
        string trainSkin = GetTrainSkin();
        string gridObjectTypeName = Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TRAIN].PrefabFolderPath;

        // The loaded object is cast with "as", and everything after this line uses it as a
        // GridObjectVehicle.
        GridObject train = BuilderItemLoader.LoadGridObject(trainSkin.EnumToAssetName(), gridObjectTypeName);
        m_GridObjectVehicle = train as GridObjectVehicle;
        m_GridObjectVehicle.transform.parent = transform;
        m_GridObjectVehicle.transform.position = m_IntroPathAnchors[0].position;
        m_GridObjectVehicle.transform.eulerAngles = m_IntroPathAnchors[0].eulerAngles;
        // The skin name goes in raw here, while the loader above received its asset-name form.
        m_GridObjectVehicle.InitializeTrain(trainSkin);
        
        // Trail Particles
        m_TrainSparkles.transform.parent = m_GridObjectVehicle.transform;
        m_TrainSparkles.transform.localPosition = new Vector3(0, 0.1f, 0);
        m_TrainSparkles.transform.localEulerAngles = new Vector3(0, 180, 0);
        m_TrainSparkles.Play();

        // Snap To Grid Particles
        m_TrainSnapToGridParticles.transform.parent = m_GridObjectVehicle.transform;
        m_TrainSnapToGridParticles.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_TrainSnapToGridParticles.transform.localEulerAngles = new Vector3(270, 0, 0);
        
        // Trail Particles
        m_TrailRendererLeft.transform.parent = m_GridObjectVehicle.transform;
        // The left and right trails sit at opposite x offsets on the train, ±0.128 in its local
        // space. They are turned on here and then faded and disabled after the train snaps.
        m_TrailRendererLeft.transform.localPosition = new Vector3(-0.128f, 0, 0);
        m_TrailRendererLeft.transform.localEulerAngles = new Vector3(0, 0, 0);
        m_TrailRendererLeft.enabled = true;

        m_TrailRendererRight.transform.parent = m_GridObjectVehicle.transform;
        m_TrailRendererRight.transform.localPosition = new Vector3(0.128f, 0, 0);
        m_TrailRendererRight.transform.localEulerAngles = new Vector3(0, 0, 0);
        m_TrailRendererRight.enabled = true;
    }


    /// <summary>
    /// Returns a random skin of the chosen theme once skipping is allowed. Before that, it always
    /// returns the classic skin.
    /// </summary>
    protected string GetTrainSkin()
    {
        if (SaveManager.Instance.Load(SKIP_SAVE_KEY, false))
        {
            List<string> skins = THEME_MAP_AND_TRAIN_SKINS_RELATION[m_ChosenTheme];
            // UnityEngine.Random.Range with ints excludes the upper bound, so any index from 0 to
            // Count - 1 can be picked.
            return skins[UnityEngine.Random.Range(0, skins.Count)];
        }

        return "LORVOLIA_CLASSIC";
    }


    /// <summary>
    /// Starts the 4.25 s fly-in along the anchor path with the boost effect active. The driving
    /// animation and the camera follow run as coroutines alongside it. Arrival calls
    /// OnTrainAtTrackAnchor, which starts the rest of the chain.
    /// </summary>
    protected void DoTrainFlyIntro()
    {
        // Position train at start anchor
        m_GridObjectVehicle.Train.TrainVFXController.ActivateVFX(eTrainVFXType.BOOST);

        // Create path by position
        Vector3[] path = new Vector3[m_IntroPathAnchors.Count];
        // The path runs through every anchor in list order as a Catmull-Rom curve at linear speed.
        // The train looks 0.2 ahead along the path, and each update OnTrainFlyUpdate removes its
        // roll.
        for (int i = 0; i < m_IntroPathAnchors.Count; i++)
        {
            path[i] = m_IntroPathAnchors[i].position;
        }

        // Do fly to anchor and snap to grid animation with rotation
        m_GridObjectVehicle.transform.DOPath(path, 4.25f, PathType.CatmullRom, PathMode.Full3D).SetLookAt(0.2f).SetEase(Ease.Linear).OnUpdate(OnTrainFlyUpdate).OnComplete(OnTrainAtTrackAnchor);

        // SFX
        AudioManager.Instance.PlaySFX("TRSB_Intro_TrainIN");

        // play driving animation
        m_PlayDrivingAnimationCoroutine = this.StartStoppableCoroutine(PlayDrivingAnimation());

        // Follow train
        m_StartFollowTrainCoroutine = this.StartStoppableCoroutine(StartFollowTrain());
    }


    /// <summary>
    /// Runs on every path update and zeroes the local z angle, so looking along the curve only
    /// pitches and turns the train and never rolls it.
    /// </summary>
    protected void OnTrainFlyUpdate()
    {
        Vector3 localEulerAngels = m_GridObjectVehicle.transform.localEulerAngles;
        m_GridObjectVehicle.transform.localEulerAngles = new Vector3(localEulerAngels.x, localEulerAngels.y, 0);
    }


    protected IEnumerator PlayDrivingAnimation()
    {
        // The driving animation starts one frame end after the fly-in is set up.
        yield return new WaitForEndOfFrame();
        m_GridObjectVehicle.Train.PlayDrivingAnimation();
    }


    /// <summary>
    /// 2.5 s into the 4.25 s flight, the camera switches from the intro view to third person, and
    /// audio moves to the navigation camera.
    /// </summary>
    protected IEnumerator StartFollowTrain()
    {
        yield return new WaitForSeconds(2.5f);

        m_NavigationCamera.TransitionCameraForIntroToThirdPerson();
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.NAVIGATION_CAMERA);
    }


    /// <summary>
    /// End of the fly-in. The boost stops, the trails shrink away, the train snaps onto the grid
    /// and is set to speed 2, and the third-person timer starts. Physics is enabled, and the tunnel
    /// wait begins.
    /// </summary>
    protected void OnTrainAtTrackAnchor()
    {
        // Start snap to grid effects
        m_GridObjectVehicle.Train.TrainVFXController.DeactivateVFX(eTrainVFXType.BOOST, false);

        // Trail Particles
        m_TrailRendererLeft.DOTime(0, 1.0f).OnComplete(OnTrailRendererLeftTimeReducedToZero);
        m_TrailRendererRight.DOTime(0, 1.0f).OnComplete(OnTrailRendererRightTimeReducedToZero);
        
        m_TrainSparkles.Stop();
        m_GridObjectVehicle.SnapToGrid(true, false);
        m_TrainSnapToGridParticles.Play();

        // The speed is set through ToolProvider's current builder mode, not m_BuilderMode. The
        // acceleration update later uses the same path.
        ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(m_TrainSpeed);
		
        // Start transition to third person view
        m_QuitThirdPersonViewTimer.m_OnDone = QuitThirdPersonMode;
        // The callback is set before Start, so it is in place whatever the duration is. For
        // example, CITY leaves third person 10.7 s after the snap.
        m_QuitThirdPersonViewTimer.Start(TIME_BEFORE_QUITTING_THIRD_PERSON[m_ChosenTheme]);
        
        OnIntroEnded();

        // One second later, the train accelerates and the theme-based wave drops.
        m_WaitToGetToTunnelCoroutine = this.StartStoppableCoroutine(WaitToGetToTunnel());
    }


    protected void OnTrailRendererLeftTimeReducedToZero()
    {
        m_TrailRendererLeft.enabled = false;
    }


    protected void OnTrailRendererRightTimeReducedToZero()
    {
        m_TrailRendererRight.enabled = false;
    }


    /// <summary>
    /// Waits TIME_TO_GET_TO_TUNNEL, then for SPOOKY only switches the ambience. For every theme it
    /// then accelerates the train and drops the theme-based tiles.
    /// </summary>
    protected IEnumerator WaitToGetToTunnel()
    {
        yield return new WaitForSeconds(TIME_TO_GET_TO_TUNNEL);
        
        if (m_ChosenTheme == GameEnums.eTheme.SPOOKY)
        {
            m_BuilderMode.AmbienceController.Switch();
        }
        
        AccelerateTrain();

        m_ShowThemeBasedMapGridObjectsCoroutine = this.StartStoppableCoroutine(ShowThemeBasedMapGridObjects());
    }

    
    // Called when skybox is shown (POINT Of VIEW)
    protected void OnSkyboxShown()
    {
        // Unsubscribes on the first call, so this handler runs only once for the event it was
        // added to in Initialize.
        m_BuilderMode.AmbienceController.m_OnTransitionToNavigationModeDone -= OnSkyboxShown;

        // Hide grid
        m_BuilderMode.GridHandler.Grid.GridVisual.enabled = false;

        if (m_Background != null)
        {
            m_Background.enabled = false;
        }
    }


    /// <summary>
    /// Any earlier acceleration tween is killed, so only one tween ever drives m_TrainSpeed.
    /// </summary>
    protected void AccelerateTrain()
    {
        if (m_AccelerationTweener != null)
        {
            m_AccelerationTweener.Kill();
        }

        // Tweens m_TrainSpeed from its current value (2 after the snap) to 2.5 over 2.5 s. Each
        // update pushes the new value to the train controller.
        m_AccelerationTweener = DOTween.To(() => m_TrainSpeed, x => m_TrainSpeed = x, 2.5f, TRAIN_ACCELERATION_DURATION).OnUpdate(OnTrainAccelationUpdate);
    }


    protected void OnTrainAccelationUpdate()
    {
        ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(m_TrainSpeed);
    }


    /// <summary>
    /// Called by the third-person timer. The camera starts its 6 s move to the title anchor, the
    /// title logo appears 4 s into that move, and audio returns to the GUI camera.
    /// </summary>
    protected void QuitThirdPersonMode()
    {
        m_NavigationCamera.GoToTitlePresentation(m_TitlePresentationAnchor, CAMERA_MOVEMENT_TO_MAP_PRESENTATION_DURATION);
        m_ShowTitleLogoCoroutine = this.StartStoppableCoroutine(ShowTitleLogo());

        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
    }


    /// <summary>
    /// Turns on the moving-train sound, notifies the train list observers, and enables physics, all
    /// at the moment the train reaches the track.
    /// </summary>
    protected void OnIntroEnded()
    {
        // Start train moving sfx
        m_BuilderMode.TrainController.ManageTrainsMovingSFX();
        ToolProvider.GetCurrentBuilderMode().TrainController.NotifyObserversOnTrainListUpdate(false);

        // Allow physics
        PhysicsController.PhysicsEnabled = true;
    }


    protected IEnumerator ShowTitleLogo()
    {
        yield return new WaitForSeconds(4f);
        // Zeroing the local position moves the title from the offscreen spawn point onto
        // m_TitleAnchor. OnTitleShown is passed to Initialize before the fade-in starts.
        m_LocalizedAppTitle.transform.localPosition = Vector3.zero;
        m_LocalizedAppTitle.Initialize(OnTitleShown);
        m_LocalizedAppTitle.FadeIn();

        // SFX
        AudioManager.Instance.PlaySFX("TRSB_Intro_Title");
    }


    /// <summary>
    /// Starts the wait that decides how long the title stays up before the white fade.
    /// </summary>
    protected void OnTitleShown()
    {
        m_WaitWhileShowingTitleCoroutine = this.StartStoppableCoroutine(WaitWhileShowingTitle());
    }


    /// <summary>
    /// Holds the title while the intro voiceover is still the current one and more than 1 s of it
    /// remains, up to 10 s of unpaused time. Then it starts the white fade.
    /// </summary>
    protected IEnumerator WaitWhileShowingTitle()
    {
        float overAllWaitingTime = 0;
        // Example: with a 20 s voiceover and 15 s already counted, the loop runs until about 19 s.
        // It also exits at once if another voiceover has replaced the intro one.
        while (VOController.CurrentVoiceOver == m_CurrentIntroVoName && m_IntroVoDuration - m_IntroVoTimeCounter > 1)
        {
            // Increment game time only if not paused
            if (!PauseManager.IsInstanceNull && !PauseManager.Instance.IsPaused)
            {
                overAllWaitingTime += Time.deltaTime;
            }

            // Paused frames are not counted, so the 10 s cap is measured in unpaused time only.
            if (overAllWaitingTime < 10.0f)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        FadeInWhiteScreen();
    }


    /// <summary>
    /// Starts the same white fade as the end of the title wait.
    /// </summary>
    protected void OnTitleHidden()
    {
        FadeInWhiteScreen();
    }

    /// <summary>
    /// Fades the white overlay to transparent over 1.5 s. It does nothing once the fade-in has
    /// started, so a late call cannot undo the final fade.
    /// </summary>
    protected void FadeOutWhiteScreen()
    {
        if (m_IsWhiteScreenFadingIn)
        {
            return;
        }

        if (m_WhiteRendererTweener != null)
        {
            m_WhiteRendererTweener.Kill();
        }

        // The tween acts on sharedMaterial, which is the instance created in Initialize, so only
        // this view's overlay changes.
        m_WhiteRendererTweener = m_WhiteRenderer.sharedMaterial.DOFade(0, 1.5f).SetEase(Ease.Linear);
    }
    
    /// <summary>
    /// Starts the final 1.5 s fade to white. On completion, the view is torn down and the flow
    /// moves on. The flag set below makes any later call return immediately.
    /// </summary>
    protected void FadeInWhiteScreen()
    {
        if (m_IsWhiteScreenFadingIn) 
            return;

        // When some blueprint screenshots are still missing, the title is moved to one unit past
        // the white renderer's z before the fade.
        if (!AreAllBlueprintsPicturesTaken() && m_LocalizedAppTitle != null)
        {
            m_LocalizedAppTitle.SetDepth(m_WhiteRenderer.transform.position.z + 1);
        }
        
        m_IsWhiteScreenFadingIn = true;
        if (m_WhiteRendererTweener != null)
        {
            m_WhiteRendererTweener.Kill();
        }

        // The tween only starts at this point; the teardown runs in OnWhiteScreenFadeIn when it
        // completes. The skip UI is hidden and the theme's ambience loop is stopped at the start
        // of the fade.
        m_WhiteRendererTweener = m_WhiteRenderer.sharedMaterial.DOFade(1, 1.5f).OnComplete(OnWhiteScreenFadeIn).SetEase(Ease.Linear);

        m_SkipButtonPanel.Hide();
        m_SkipButtonEnabler.SetEnabled(false);

        if (INTRO_THEME_TO_SFX.ContainsKey(m_ChosenTheme))
        {
            INTRO_THEME_TO_SFX[m_ChosenTheme].StopLoopingSFX();
        }
    }


    protected void OnWhiteScreenFadeIn()
    {
        OnIntroBuilderShowcaseViewCompleted();
    }


    /// <summary>
    /// Runs once the screen is fully white. It stops all tweens and coroutines and the intro
    /// voiceover if it is still current, then deletes the train and builder mode and picks the next
    /// flow action.
    /// </summary>
    protected void OnIntroBuilderShowcaseViewCompleted()
    {
        KillTweeners();
        KillCoroutines();

        if (VOController.CurrentVoiceOver == m_CurrentIntroVoName)
        {
            VOController.StopCurrentVoiceOver();
        }

        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
        // The train and builder mode objects are destroyed here. After this, the navigation camera
        // is disabled, so nothing keeps following the deleted train.
        m_GridObjectVehicle.StartDeletionProcess(true);
        Destroy(m_BuilderMode.AmbienceController.gameObject);
        Destroy(m_BuilderMode.gameObject);
        m_NavigationCamera.enabled = false;

        // Any blueprint without a saved screenshot leads to the first-install flow; otherwise the
        // main menu loads. Both are loaded additively.
        if (!AreAllBlueprintsPicturesTaken())
        {
            FlowManager.Instance.TriggerAction("GO_TO_FIRST_INSTALL", null, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
        else
        {
            FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", null, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
    }


    /// <summary>
    /// The enabler is deactivated before the skip, so it cannot fire a second time.
    /// </summary>
    protected void EnableSkipButton()
    {
        m_SkipButtonEnabler.gameObject.SetActive(false);
        SkipIntro();
    }


    /// <summary>
    /// Stops the acceleration, unregisters from both buttons and hides the skip panel. It then
    /// starts the white fade and silences all voiceovers and sound effects, so completion follows
    /// the same path as a normal end.
    /// </summary>
    protected void SkipIntro()
    {
        // Stop acceleration
        if (m_AccelerationTweener != null)
        {
            m_AccelerationTweener.Kill();
            m_AccelerationTweener = null;
        }

        m_SkipButton.UnregisterObserver(this);
        m_SkipButtonEnabler.UnregisterObserver(this);

        // Hide skip button
        m_SkipButtonPanel.Hide();

        // Fade in white screen
        FadeInWhiteScreen();

        VOController.StopAllVoiceOvers();
        AudioManager.Instance.StopSFX();
    }


    /// <summary>
    /// Stops all tweens and also sets the four grid object lists to null. The drop coroutines test
    /// for null and then create no further tweens.
    /// </summary>
    protected void KillTweeners()
    {
        if (m_NeverChangingGridObjects != null)
        {
            m_NeverChangingGridObjects.Clear();
            m_NeverChangingGridObjects = null;
        }

        if (m_NeverChangingFreeGridObjects != null)
        {
            m_NeverChangingFreeGridObjects.Clear();
            m_NeverChangingFreeGridObjects = null;
        }

        if (m_ThemeBasedGridObjects != null)
        {
            m_ThemeBasedGridObjects.Clear();
            m_ThemeBasedGridObjects = null;
        }

        if (m_ThemeBasedFreeGridObjects != null)
        {
            m_ThemeBasedFreeGridObjects.Clear();
            m_ThemeBasedFreeGridObjects = null;
        }

        if (m_AccelerationTweener != null)
        {
            m_AccelerationTweener.Kill();
            m_AccelerationTweener = null;
        }

        // Killed entries are set to null but the list keeps its length, so a second call only
        // skips them.
        for (int i = 0; i < m_FallTweeners.Count; i++)
        {
            if (m_FallTweeners[i] != null)
            {
                m_FallTweeners[i].Kill();
                m_FallTweeners[i] = null;
            }
        }

        if (m_WhiteRendererTweener != null)
        {
            m_WhiteRendererTweener.Kill();
            m_WhiteRendererTweener = null;
        }
    }


    /// <summary>
    /// Stops each coroutine that was started. A handle is null only if its coroutine never began,
    /// so stopping one that already finished is harmless.
    /// </summary>
    protected void KillCoroutines()
    {
        if (m_StartSequenceCoroutine != null)
        {
            StopCoroutine(m_StartSequenceCoroutine);
        }

        if (m_ShowNeverChangingGridObjectsCoroutine != null)
        {
            StopCoroutine(m_ShowNeverChangingGridObjectsCoroutine);
        }

        if (m_PlayDrivingAnimationCoroutine != null)
        {
            StopCoroutine(m_PlayDrivingAnimationCoroutine);
        }

        if (m_StartFollowTrainCoroutine != null)
        {
            StopCoroutine(m_StartFollowTrainCoroutine);
        }

        if (m_WaitToGetToTunnelCoroutine != null)
        {
            StopCoroutine(m_WaitToGetToTunnelCoroutine);
        }

        if (m_ShowThemeBasedMapGridObjectsCoroutine != null)
        {
            StopCoroutine(m_ShowThemeBasedMapGridObjectsCoroutine);
        }

        if (m_ShowTitleLogoCoroutine != null)
        {
            StopCoroutine(m_ShowTitleLogoCoroutine);
        }

        if (m_WaitWhileShowingTitleCoroutine != null)
        {
            StopCoroutine(m_WaitWhileShowingTitleCoroutine);
        }
    }

    #endregion


    #region Helpers

    /// <summary>
    /// Returns true only if every blueprint id has its screenshot flag saved. It stops at the first
    /// missing one, and returns true for an empty list.
    /// </summary>
    private bool AreAllBlueprintsPicturesTaken()
    {
        bool areAllBlueprintsTakenAPicture = true;
        List<string> allBlueprintId = Global.Blueprints.BlueprintIds;
        for (int i = 0; i < allBlueprintId.Count; i++)
        {
            // Each flag is stored under the blueprint id followed by the
            // "_BlueprintScreenshotSaved" suffix, with false as the default.
            if (!SaveManager.Instance.Load(allBlueprintId[i] + "_BlueprintScreenshotSaved", false))
            {
                areAllBlueprintsTakenAPicture = false;
                break;
            }
        }

        return areAllBlueprintsTakenAPicture;
    }

    #endregion


    #region ObserverPattern

    /// <summary>
    /// Handles only the fire state of UIButtons. The skip button skips directly, and the enabler
    /// goes through EnableSkipButton. Every other subject or state is ignored after the base call.
    /// </summary>
    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if (subject is UIButton)
        {
            UIButton button = subject as UIButton;
            if (button != null)
            {
                // The args value is cast straight to ButtonState, so UIButton notifications must
                // carry that type.
                if ((ButtonComponent.ButtonState)args == ButtonComponent.ButtonState.ButtonFire)
                {
                    if (button == m_SkipButton)
                    {
                        SkipIntro();
                    }
                    else if (button == m_SkipButtonEnabler)
                    {
                        EnableSkipButton();
                    }
                }
            }
        }
    }

    #endregion


    #region Theme

    /// <summary>
    /// Loads the saved theme index, 0 when nothing is saved, and stores the following theme right
    /// away. Each launch therefore gets the next theme in turn.
    /// </summary>
    private void SetTheme()
    {
        m_ChosenTheme = (GameEnums.eTheme)SaveManager.Instance.Load(THEME_SAVE_KEY, 0);
        UpdateThemeForNextReboot();
    }


    /// <summary>
    /// Moves to the next enum value and wraps to COUNTRY_SIDE past the last one. With six values,
    /// index 5 becomes 6, which is not below 6, so COUNTRY_SIDE is saved. This relies on the enum
    /// values running 0 to count - 1.
    /// </summary>
    private void UpdateThemeForNextReboot()
    {
        GameEnums.eTheme nextTheme = m_ChosenTheme;
        nextTheme++;

        int themesCount = System.Enum.GetValues(typeof(GameEnums.eTheme)).Length;
        if ((int)nextTheme >= themesCount)
        {
            nextTheme = GameEnums.eTheme.COUNTRY_SIDE;
        }

        // Stored as an int, matching how SetTheme reads it back.
        SaveManager.Instance.Save(THEME_SAVE_KEY, (int)nextTheme);
    }
    #endregion
}
