using TelraTia.Voiceovers;

using UnityEngine;
using TelraTia.Voiceovers.VoiceoverResources;


/// <summary>
/// AR controller. This is main controller for AR. Performing actions
/// and setting what should and should not happening in AR: Unity scene.
/// </summary>
public class ARController : MonoBehaviour 
{
	//constants
	/// <summary>
	/// The AR tools prefab.
	/// </summary>
    protected const string AR_TOOLS_PREFAB_PATH = "Prefabs/AR/ARToolsController";
	
	/// <summary>
	/// The AR UI prefab.
	/// </summary>
	protected const string AR_UI_PREFAB_PATH = "Prefabs/AR/ARUIController";

    /// <summary>
    /// The AR preview for iPhone grid prefab.
    /// </summary>
    protected const string AR_PREVIEW_IPHONE_PREFAB_PATH = "Prefabs/AR/ARPreviewGridIphone";
    
    /// <summary>
    /// The AR preview for iPad grid prefab.
    /// </summary>
    protected const string AR_PREVIEW_IPAD_PREFAB_PATH = "Prefabs/AR/ARPreviewGridIpad";

	/// <summary>
	/// The hint timer duration for first hint.
	/// </summary>
	protected const float FIRST_HINT_TIMER_DURATION = 1;

    /// <summary>
    /// The hint timer duration.
    /// </summary>
    protected const float HINT_TIMER_DURATION = 25;

	/// <summary>
	/// The treasure hunt hint wait time.
	/// </summary>
	protected const float TREASURE_HUNT_HINT_WAIT_TIME = 25;

	/// <summary>
	/// The treasure hunt hint short wait time for when VO is playing and needs to try again later
	/// </summary>
	protected const float TREASURE_HUNT_HINT_SHORT_WAIT_TIME = 10;

	/// <summary>
	/// The unity AR camera manager.
	/// </summary>
	[SerializeField]
	protected UnityARCameraManager m_UnityARCameraManager;

	/// <summary>
	/// The container for AR preview grid.
	/// </summary>
	[SerializeField]
	protected Transform m_ARPreviewContainer;

	/// <summary>
	/// The anchor for AR preview grid.
	/// </summary>
	[SerializeField]
	protected Transform m_ARPreviewGridAnchor;
    
    /// <summary>
    /// The AR tools controller.
    /// </summary>
    protected ARToolsController m_ARToolsController;

	/// <summary>
	/// The AR UI.
	/// </summary>
	protected ARUIController m_ARUIController;
	
	/// <summary>
	/// Has this instance been initialized
	/// </summary>
	protected bool m_IsInit;

	/// <summary>
	/// Is AR currently active.
	/// </summary>
	protected bool m_IsActive;
    
    /// <summary>
    /// Determines if device is supported before initialization.
    /// </summary>
    protected bool m_IsSupported;
    
    /// <summary>
    /// Sound changes before AR activation.
    /// </summary>
    protected bool m_WasSFXMuted;
    
    /// <summary>
    /// Music changes before AR activation.
    /// </summary>
    protected bool m_WasMusicMuted;
    
    /// <summary>
    /// Determines if the First hint should be playing VO
    /// </summary>
    protected bool m_IsIntro;

	/// <summary>
	/// The hint timer.
	/// </summary>
	protected Timer m_HintTimer = new Timer();

	/// <summary>
	/// The treasure hunt hint timer for picking up treasure.
	/// </summary>
	protected Timer m_TreasureHuntHintTimer = new Timer();

	/// <summary>
	/// The instance.
	/// </summary>
	protected static ARController m_Instance = null;

    /// <summary>
    /// Gets a value indicating whether device is supported.
    /// </summary>
    /// <value><c>true</c> if supported; otherwise, <c>false</c>.</value>
    public bool IsSupported
    {
		// Before Init this reports unsupported no matter what the device can do.
		get
		{
			if(m_IsInit)
			{
				return m_IsSupported;			
			}

			return false;
		} 
	}

	/// <summary>
	/// Gets a value indicating whether this instance is active.
	/// </summary>
	public bool IsActive
    {
		get { return m_IsActive; } 
	}

	/// <summary>
	/// Gets the unity AR camera manager.
	/// </summary>
	/// <value>The unity AR camera manager.</value>
	public UnityARCameraManager UnityARCameraManager
    {
		get { return m_UnityARCameraManager; } 
	}

	/// <summary>
	/// Gets the AR tools.
	/// </summary>
	/// <value>The AR tools.</value>
	public ARToolsController ARToolsController
    {
		get { return m_ARToolsController; } 
	}

	/// <summary>
	/// Gets the AR UI.
	/// </summary>
	/// <value>The AR UI.</value>
	public ARUIController ARUIController
    {
		get { return m_ARUIController; } 
	}

	/// <summary>
	/// Gets a value indicating whether this instance is teasure panel shown.
	/// </summary>
	/// <value><c>true</c> if the treasure panel is shown; otherwise, <c>false</c>.</value>
	public bool IsTreasurePanelShown
    {
		get { return m_ARUIController.IsTeasurePanelShown; } 
	}

	/// <summary>
	/// Gets a value indicating whether the instance is null.
	/// </summary>
	public static bool IsInstanceNull
    {
		get { return m_Instance == null; }
	}
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static ARController Instance
    {
		get
		{
			if(m_Instance == null)
			{
				m_Instance = FindObjectOfType<ARController>();
			}

			return m_Instance;
		}
	}
    
    /// <summary>
    /// Gets a value indicating whether this AR native session is initialized.
    /// </summary>
    /// <value><c>true</c> if this AR native session is initialized; otherwise, <c>false</c>.</value>
    public bool IsARNativeSessionInitialized
    {
        get { return m_UnityARCameraManager.IsARNativeSessionInitialized; }
    }

	// MonoBehaviour Functions
	/// <summary>
	/// Update this instance.
	/// </summary>
	protected void Update()
    {
		// Both hint timers freeze while the game pause is on, because their updates are skipped
		// here.
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

		m_HintTimer.Update();
		m_TreasureHuntHintTimer.Update();

		// The treasure hint stops once no treasure is active, so it cannot fire after the hunt
		// ends.
		if(m_IsInit && m_IsSupported && m_ARToolsController != null && !m_ARToolsController.TreasureHuntController.IsTreasureActive)
		{
			StopTreasureHuntHintTimer();
		}
	}

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected void OnDestroy()
    {
		StopTreasureHuntHintTimer();
    }

    /// <summary>
    /// Called when application is paused or resumed.
    /// </summary>
    /// <param name="pauseStatus">If set to <c>true</c> the application is paused.</param>
    protected void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background while locked forces an unlock, so the session resumes in the
        // placement state.
        if (pauseStatus && m_IsActive && m_ARToolsController.ARHitController.IsLocked)
        {
            m_ARUIController.ForceUnlock();
        }
    }

    // Public Functions
    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
	{
        if (!m_IsInit)
        {
            m_IsInit = true;

			//Required for both supported and unsupported
            m_UnityARCameraManager.Init();

			//For Unsupported devices, we just use this to get the IsSupported bool
			m_IsSupported = SingletonComponent<BravoVik>.Instance.IsSupported;

			// The tools, UI, event hooks and preview grid only exist on supported devices; calls
			// such as Activate need them and would fail on unsupported ones.
			if (m_IsSupported)
            {
                m_ARToolsController = Instantiate(Resources.Load<ARToolsController>(AR_TOOLS_PREFAB_PATH));
                m_ARUIController = Instantiate(Resources.Load<ARUIController>(AR_UI_PREFAB_PATH));

                m_ARToolsController.transform.parent = transform;
                m_ARUIController.transform.parent = transform;

                m_ARToolsController.Init(this, m_ARPreviewContainer);
                m_ARUIController.Init(this);

                // Each hook added here has a matching removal in CleanUp, which must run before
                // this object is dropped so the builder does not keep calling it.
                ToolProvider.GridPainter.m_OnPaintingStarted += OnGridPaintingStarted;
                ToolProvider.GridPainter.m_OnPaintingStopped += OnGridPaintingStopped;
                ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnGridObjectAttached;
                ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved += OnGridObjectRemoved;

                ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawn += OnGearSpawn;
                ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawned += OnGearSpawned;

                // The hint callback is added with +=, which Init's single run keeps from being
                // added twice.
                m_HintTimer.m_OnDone += OnHintTimerDone;
                m_HintTimer.IsHandlingPauseManager = true;

                LoadPreviewGrid();

                //register the unlock method so returning from the app unlocks AR properly
				if(m_ARToolsController != null && m_ARToolsController.ARHitController != null && m_ARUIController != null)
				{
					m_ARToolsController.ARHitController.RegisterUnlockMethod(m_ARUIController.ForceUnlock);
				}
			}
			else 
			{
				m_ARPreviewContainer.gameObject.SetActive(false);
			}
        }
	}

    /// <summary>
    /// Tests the AR compatibility.
    /// </summary>
    public bool TestARCompatibility()
    {
        // This always returns false.
        bool areVandalsCompatible = false;

        return areVandalsCompatible;
    }

	/// <summary>
	/// Clean up
	/// </summary>
	public void CleanUp()
	{
		// The null checks let CleanUp run after the builder or painter is already gone.
		if(ToolProvider.GridPainter != null)
		{
			ToolProvider.GridPainter.m_OnPaintingStarted -= OnGridPaintingStarted;
			ToolProvider.GridPainter.m_OnPaintingStopped -= OnGridPaintingStopped;
		}

		if(ToolProvider.GetCurrentBuilderMode() != null)
		{
			ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached -= OnGridObjectAttached;
			ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved -= OnGridObjectRemoved;

			if(ToolProvider.GetCurrentBuilderMode().GearSpawner != null)
			{
				ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawn -= OnGearSpawn;
				ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawned -= OnGearSpawned;
			}
		}
	}

    /// <summary>
    /// Determines whether AR activation is possible.
    /// </summary>
    /// <returns><c>true</c> if this instance is AR activation possible; otherwise, <c>false</c>.</returns>
    public bool IsARActivationPossible()
    {
		//check to see if all objects on current store are attached or allowed to be activated for AR
		if (m_IsSupported
			&& ToolProvider.GetCurrentBuilderMode().SnapGridObjects.Count >= 1
			&& (bool)SaveManager.Instance.Load("FTUX_COMPLETED", false)
			&& !ToolProvider.GridPainter.IsPainting
			&& ToolProvider.GetGameUIController().GameMode != GameEnums.eGameMode.NAVIGATION_MODE
			&& ToolProvider.GetGameUIController().GameMode != GameEnums.eGameMode.SHOW_CASE_MODE)
        {
			// Blueprint builds may only enter AR once the remaining unplaced objects are all
			// terrain that the tray can place.
			if (!ToolProvider.GetCurrentBuilderMode().IsBlueprint || SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlacedByTray(SingletonComponent<BlueprintController>.Instance.GetRemainingUnplacedObjects(), GameEnums.eGridObjectType.TERRAIN))
			{
				return true;
			}
        }

		return false;
    }

	/// <summary>
	/// Shows the AR activation UI panel.
	/// </summary>
	public void ShowARActivationUIPanel()
    {
		if (m_IsSupported)
        {
            if (IsARActivationPossible())
            {
                m_ARUIController.ShowARActivationPanel();
            }
            else
            {
                m_ARUIController.HideAllARUI();
            }
        }
	}

	/// <summary>
	/// Hides all AR User interfaces.
	/// </summary>
	public void HideAllARUI()
    {
		if (m_IsSupported)
        {
			m_ARUIController.HideAllARUI();
		}
	}

    /// <summary>
    /// Tries to initialize native AR session.
    /// </summary>
    public void TryInitializeNativeARSession()
    {
        if(m_IsSupported)
        {
            m_UnityARCameraManager.InitializeARNativeSession();
        }
    }

	/// <summary>
	/// Activate this instance.
	/// </summary>
	public void Activate()
    {
        SingletonComponent<BravoVik>.Instance.Resume();

        // The player's own mute settings are saved before muting, so MuteSounds never unmutes
        // channels the player had muted.
        m_WasSFXMuted = AudioManager.Instance.IsSFXMuted;
        m_WasMusicMuted = AudioManager.Instance.IsMusicMuted;

        // Sounds stay muted while the player is looking for a surface and come back when the build
        // is locked.
        MuteSounds(true);

        m_IsActive = true;
		m_ARToolsController.Activate();
		m_ARUIController.OnARActivation();

		//if The Treasure Hunt is active, we should do the intro
		m_IsIntro = m_ARToolsController.TreasureHuntController.IsTreasureActive;

		// The first surface hint comes after 1 second; later ones repeat every 25 seconds.
		m_HintTimer.Start(FIRST_HINT_TIMER_DURATION);
    }

    /// <summary>
    /// Deactivate this instance.
    /// </summary>
    public void Deactivate()
    {
        SingletonComponent<BravoVik>.Instance.Pause();

        m_IsActive = false;
        m_ARToolsController.Deactivate();
        m_ARUIController.OnARDeactivation();
        ForceStopHint();
    }

	/// <summary>
	/// Called when AR activation button is fired
	/// </summary>
	public void OnARActivationButtonFired()
    {
		if (ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE && !ToolProvider.IsCurrentBuilderModeDraggingGridObject())
        {
			ToolProvider.GetGameUIController().GoToARMode();
		}
	}

	/// <summary>
	/// Called when AR return button is fired.
	/// </summary>
	public void OnARReturnButtonFired()
    {
		// Voice overs stop even when the game is not in AR mode, while sound is only restored when
		// it is.
		VOController.StopAllVoiceOvers();

		if (ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.AR_MODE)
        {
            MuteSounds(false);

            ToolProvider.GetGameUIController().GoToBuilderModeFromARMode();
        }
	}

	/// <summary>
	/// Called when lock button is fired.
	/// </summary>
	public void OnLockButtonFired()
    {
        // Locking onto a surface turns sound back on, and unlocking mutes it again.
        MuteSounds(false);

		m_ARToolsController.OnLockButtonFired();

		m_ARToolsController.ARCameraWorldScale.IsScalingAutomatically = false;
        
		ForceStopHint();
        
        // The grid scale is reset before the intro starts.
        m_ARUIController.ResetGridScale();

		if (m_IsIntro)
        {
			// The UI stays hidden during the chest intro and comes back in OnChestIntroDone.
			m_ARUIController.HideAllARUI();

            m_ARToolsController.TreasureHuntController.OnIntroBegin();

            m_ARToolsController.TreasureHuntController.TreasurePayoff.StartChestIntro(m_ARToolsController.TreasureHuntController.ShowCaseTreasure, OnChestIntroDone);

			//to not do more intros
			m_IsIntro = false;
		}
		else if (ToolProvider.GetCurrentBuilderMode() != null)
        {
			ToolProvider.GetCurrentBuilderMode().TrainController.ManageTrainsMovingSFX();
		}
	}

	/// <summary>
	/// Called when unlock button is fired.
	/// </summary>
	public void OnUnlockButtonFired()
    {
        MuteSounds(true);

		m_ARToolsController.OnUnlockButtonFired();

		m_ARToolsController.ARCameraWorldScale.IsScalingAutomatically = true;

		m_HintTimer.Start(HINT_TIMER_DURATION);

		StopTreasureHuntHintTimer();
	}

	/// <summary>
	/// Called when zoom slider is moved.
	/// </summary>
	/// <param name='ratio'>
	/// Ratio.
	/// </param>
	public void OnZoomSliderMoved(float ratio)
    {
		m_ARToolsController.OnZoomSliderMoved(ratio);
	}

	/// <summary>
	/// Called when picture button is fired.
	/// </summary>
	public void OnPictureButtonFired()
    {
		m_ARToolsController.OnPictureButtonFired();
	}

	/// <summary>
	/// Called when grid object containing treasure is destroyed.
	/// </summary>
	/// <param name="treasureAnchorComponent">Treasure anchor component.</param>
	public void OnGridObjectContainingTreasureDestroyed(TreasureAnchorComponent treasureAnchorComponent)
    {
		m_ARToolsController.TreasureHuntController.OnGridObjectContainingTreasureDestroyed(treasureAnchorComponent);
	}

	// Protected Functions
	/// <summary>
	/// Mutes all sounds.
	/// </summary>
	protected void MuteSounds(bool isMuted)
    {
        // Only channels that were unmuted when AR started are touched, so this never overrides the
        // player's own mute.
        if (!m_WasMusicMuted)
        {
            AudioManager.Instance.MuteMusic(isMuted);
        }

        if (!m_WasSFXMuted)
        {
            AudioManager.Instance.MuteSFX(isMuted);
        }
    }

	/// <summary>
	/// Called when chest intro done.
	/// </summary>
	protected void OnChestIntroDone()
    {
		m_ARUIController.ShowAllARInLockedModeUI();

		// The treasure hint only starts if the hunt is still active once the intro ends.
		if (m_ARToolsController.TreasureHuntController.IsTreasureActive)
        {
			m_ARToolsController.TreasureHuntController.OnIntroDone();

			StartTreasureHuntHintTimer();
		}

		if (ToolProvider.GetCurrentBuilderMode() != null)
        {
			ToolProvider.GetCurrentBuilderMode().TrainController.ManageTrainsMovingSFX();
		}
	}

    /// <summary>
    /// Loads the preview grid.
    /// Which is based on Builder grid flat mesh.
    /// </summary>
    protected void LoadPreviewGrid()
    {
        Transform arPreviewGrid = null;

        //load the correct iphone or ipad preview, this ensures that we never load anything similar to an ipad preview on an iphone
        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
        {
            arPreviewGrid = Instantiate(Resources.Load<Transform>(AR_PREVIEW_IPHONE_PREFAB_PATH));
        }
        else
        {
            arPreviewGrid = Instantiate(Resources.Load<Transform>(AR_PREVIEW_IPAD_PREFAB_PATH));
        }

        arPreviewGrid.parent = m_ARPreviewGridAnchor;

        // Position, rotation and scale are reset so the grid sits exactly on the anchor, whatever
        // values the prefab was saved with.
        arPreviewGrid.localPosition = Vector3.zero;
        arPreviewGrid.localEulerAngles = Vector3.zero;
        arPreviewGrid.localScale = Vector3.one;
    }

	/// <summary>
	/// Called when grid painting started.
	/// </summary>
	protected void OnGridPaintingStarted()
	{
        if (m_ARUIController.IsActivationPanelShown)
        {
			m_ARUIController.HideAllARUI();
        }
	}

	/// <summary>
	/// Called when grid painting stopped.
	/// </summary>
	protected void OnGridPaintingStopped()
	{
		ShowARActivationUIPanel();
		m_ARToolsController.TreasureHuntController.CheckIfHuntPossible();
	}

	/// <summary>
	/// Called when grid object attached.
	/// </summary>
	/// <param name='gridObject'>
	/// Grid object.
	/// </param>
	protected void OnGridObjectAttached(GridObject gridObject)
	{
		// While AR is active or painting is in progress, changes to the build do not bring back
		// the activation panel.
		if (!m_IsActive && !ToolProvider.GridPainter.IsPainting)
		{
			ShowARActivationUIPanel();
			m_ARToolsController.TreasureHuntController.CheckIfHuntPossible();
		}
	}

	/// <summary>
	/// Called when grid object removed.
	/// </summary>
	/// <param name='gridObject'>
	/// Grid object.
	/// </param>
	protected void OnGridObjectRemoved(GridObject gridObject)
	{
		if (!m_IsActive && !ToolProvider.GridPainter.IsPainting)
		{
			ShowARActivationUIPanel();
			m_ARToolsController.TreasureHuntController.CheckIfHuntPossible();
		}
	}

	/// <summary>
	/// Called when gear is spawned.
	/// </summary>
	protected void OnGearSpawn()
    {
		m_ARUIController.HideAllARUI();
	}

	/// <summary>
	/// Called when gear has spawned.
	/// </summary>
	protected void OnGearSpawned()
    {
		if (!m_IsActive)
		{
			ShowARActivationUIPanel();
			m_ARToolsController.TreasureHuntController.CheckIfHuntPossible();
		}
	}

	/// <summary>
	/// Called when hint timer is done.
	/// </summary>
	protected void OnHintTimerDone()
    {
        VOController.PlayVoiceOver("AR_FIND_SURFACE", null);
		// The hint repeats every 25 seconds until it is stopped by locking or deactivating.
		m_HintTimer.Start(HINT_TIMER_DURATION);
	}

	/// <summary>
	/// Forces the stop hint.
	/// </summary>
	protected void ForceStopHint()
    {
		m_HintTimer.Stop();
	}

	/// <summary>
	/// Starts the treasure hunt hint timer.
	/// </summary>
	protected void StartTreasureHuntHintTimer()
    {
		m_TreasureHuntHintTimer.Stop();
		m_TreasureHuntHintTimer.IsHandlingPauseManager = true;
		m_TreasureHuntHintTimer.m_OnDone = OnTreasureHuntHintTimerDone;
		m_TreasureHuntHintTimer.Start(TREASURE_HUNT_HINT_WAIT_TIME);
	}

	/// <summary>
	/// Called when treasure hunt hint timer is done.
	/// </summary>
	protected void OnTreasureHuntHintTimerDone()
    {
        // If a voice over is already playing, the hint is tried again after 10 seconds instead of
        // the usual 25, so hints never talk over each other.
        if (!VOController.IsPlaying)
        {
            VOController.PlayVoiceOver("AR_HUNT_LOOK_RANDOM", null);

            m_TreasureHuntHintTimer.m_OnDone = OnTreasureHuntHintTimerDone;
            m_TreasureHuntHintTimer.Start(TREASURE_HUNT_HINT_WAIT_TIME);
        }
        else
        {
            m_TreasureHuntHintTimer.m_OnDone = OnTreasureHuntHintTimerDone;
            m_TreasureHuntHintTimer.Start(TREASURE_HUNT_HINT_SHORT_WAIT_TIME);
        }
    }

	/// <summary>
	/// Stops the treasure hunt hint timer.
	/// </summary>
	protected void StopTreasureHuntHintTimer()
    {
		m_TreasureHuntHintTimer.Stop();
		// Clearing the callback means a stopped timer cannot bring the hint back when it is
		// restarted elsewhere.
		m_TreasureHuntHintTimer.m_OnDone = null;
	}
}
