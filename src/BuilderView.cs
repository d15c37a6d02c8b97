/*
 * Runs the builder screen of the game scene. On opening, Initialize finds or creates the current
 * BuilderMode, parents it under a device-specific anchor, and hooks up AR, store events and
 * stations. It then either plays the intro sequence or calls OnIntroEnded directly, which enters
 * build mode and sets up trays, the first-time tutorial, the camera and physics. Focus loss saves
 * the grid and parks the train, and focus gain restores it and branches on the "FROM" parameter
 * into the collection-return or store-upsell flows. CloseView and OnViewClosed stop trains,
 * physics, ambience, sound and AR. The white screen overlay is faded with one DOTween tweener at a
 * time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using TelraTia.PackDefinitionModule;
using TelraTia.Extensions;
using DG.Tweening;

public class BuilderView : View
{
	#region Used Delegates
	/// <summary>
	/// Key under which the previous view may pass a ColorRampBlendHandler in m_Parameters;
	/// Initialize copies it into this scene's background handler when arriving from the main menu.
	/// </summary>
	public static class FlowManagerKeys
	{
		public const string COLOR_RAMP_BLEND_HANDLER_KEY = "ColorRampBlendHandler";
	}
	#endregion

	#region Variables
	#region Exposed Attributes
	[Header("Core Components"), SerializeField] protected GameUIController m_GameUIController;
	[SerializeField] protected BuilderModeFtuxController m_FtuxController;
	[SerializeField] protected GridPainter m_GridPainter;
	/// <summary>
	/// Full-screen overlay. Initialize gives it a new copy of its material, so later changes
	/// through sharedMaterial act on that copy.
	/// </summary>
	[SerializeField] protected MeshRenderer m_WhiteScreen;
	/// <summary>
	/// Initialize uses this anchor when the tray layout mode is IPAD_MODE, and the iPhone anchor
	/// below in every other case.
	/// </summary>
	[SerializeField] protected Transform m_IPadBuilderModeAnchor;
	[SerializeField] protected Transform m_IPhoneBuilderModeAnchor;
	#endregion

	#region Regular
	protected BuilderMode m_BuilderMode;
	private ColorRampBlendHandler m_BackgroundHandler;
	/// <summary>
	/// Train speed stored by OnFocusLost and handed back by OnFocusGain; it stays 0 if focus is
	/// gained without an earlier loss while a builder mode existed.
	/// </summary>
	private float m_SpeedOnFocusLost;
	#endregion

	#region Behaviours
	[Header("Behaviour Scripts"), SerializeField] private GameSceneIntroBehaviour m_IntroBehaviour;
	#endregion

	#region Timers
	/// <summary>
	/// Repeating sound timer. OnViewOpened starts it at 18 seconds, OnTrainNavigationSFXTimerDone
	/// restarts it, and Update must tick it every frame.
	/// </summary>
	protected Timer m_TrainNavigationSFXTimer = new Timer(0f);
	#endregion

	#region Tweening
	/// <summary>
	/// The only white-screen fade tween; each new fade kills the previous one first so two tweens
	/// never drive the same alpha.
	/// </summary>
	protected Tweener m_WhiteFadeTweener;
	#endregion

	#region Pausable Component
	/// <summary>
	/// Created only in Start when a FlowManager exists, so it can be null and OnDestroy checks it.
	/// </summary>
	protected BuilderViewPauseHandler m_PauseHandler;
	#endregion
	#endregion

	#region Properties
	public MeshRenderer WhiteScreen
	{
		get
		{
			return m_WhiteScreen;
		}
	}
	#endregion

	#region Methods
	#region Unity
	/// <summary>
	/// Without a FlowManager instance the view runs DebugInitialize and Initialize itself;
	/// otherwise only the pause handler is created here and Initialize runs from OnViewOpened.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		m_GameUIController.m_OnModeSwitch += OnModeSwitch;

		#region Debug
		if (FlowManager.IsInstanceNull)
		{
			DebugInitialize();
			Initialize();
		}
		#endregion

		#region Initialize Post-Super Call
		else
		{
			m_PauseHandler = new BuilderViewPauseHandler();
		}
		#endregion

		// The subscription above only catches later switches, so the back-button mapping for the
		// mode already active is applied here.
		OnModeSwitch(m_GameUIController.GameMode);
	}

	/// <summary>
	/// In showcase mode back returns the camera to build mode, in AR mode it leaves AR; in every
	/// other mode it goes to the return panel.
	/// </summary>
	protected void OnModeSwitch(GameEnums.eGameMode mode)
	{
		// Each branch replaces the FlowManager back handler outright, so only the action for the
		// latest mode ever fires.
		if (mode == GameEnums.eGameMode.SHOW_CASE_MODE)
		{
			FlowManager.Instance.OnBackButtonPressed = m_BuilderMode.BuilderCamera.ReturnToBuildMode;
		}
		else if (mode == GameEnums.eGameMode.AR_MODE)
		{
			FlowManager.Instance.OnBackButtonPressed = m_GameUIController.GoToBuilderModeFromARMode;
		}
		else
		{
			FlowManager.Instance.OnBackButtonPressed = m_GameUIController.ReturnPanel.BackButtonPressed;
		}
	}

	protected void Update()
	{
		//Check if train navigation SFX Should be played
		m_TrainNavigationSFXTimer.Update();
	}

	/// <summary>
	/// Kill(false) stops the fade without completing it, so completion callbacks such as the jump
	/// to the collection are not run during teardown.
	/// </summary>
	protected override void OnDestroy ()
	{
		if (null != m_WhiteFadeTweener)
		{
			m_WhiteFadeTweener.Kill(false);
			m_WhiteFadeTweener = null;
		}

		#region Pausable Component
		if (m_PauseHandler != null)
		{
			m_PauseHandler.PausableComponent.Unregister();
		}
		#endregion

		base.OnDestroy ();
		m_TrainNavigationSFXTimer.Stop();
		// Clearing the callback keeps OnTrainNavigationSFXTimerDone from restarting the timer
		// after destruction.
		m_TrainNavigationSFXTimer.m_OnDone = null;
		#region In App Store
		// Store events are only unsubscribed while the store instance still exists.
		if (false == InAppStore.IsInstanceNull)
		{
			InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSucceeded;
			InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSucceeded;
		}
		#endregion

		m_GameUIController.m_OnModeSwitch -= OnModeSwitch;
	}

	#endregion

	#region Virtual Methods
	/// <summary>
	/// Before the first-time tutorial is done, it unlocks the LORVOLIA_SPOOKY engine and shows it
	/// as the payoff with the given object. Afterwards, it leaves AR if possible and shows the
	/// pending winnable item, unless in blueprint mode. It records that item's pack under
	/// "NewItemsInCollection" and clears the gears once the game is finished. Both paths clear
	/// WinnableItem.
	/// </summary>
	public void OnComingBackFromCollectionScene(GameObject payoffObject = null)
	{
		if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			string enumValue = GameEnums.eEngineId.LORVOLIA_SPOOKY.ToString().EnumToAssetName();
			GenericFunctions.SaveUnlockedItem(GameEnums.eEngineId.LORVOLIA_SPOOKY);
			ToolProvider.GetGameUIController().TriggerPayoffUI(false);
			m_GameUIController.PopPayoffItem(enumValue, payoffObject);
			Singleton<WinnableObjectManager>.Instance.WinnableItem = string.Empty;
		}
		else
		{
			if (ARController.Instance.IsARActivationPossible())
			{
				ARController.Instance.HideAllARUI();

				#region Go To Build Mode
				m_GameUIController.GotoBuildMode();
				#endregion
			}

			if (false == m_BuilderMode.IsBlueprint)
			{
				m_GameUIController.PopPayoffItem(Singleton<WinnableObjectManager>.Instance.WinnableItem, null);
			}

			// The pack lookup must run before WinnableItem is cleared below, or it would look up
			// an empty name.
			string enumname = Singleton<WinnableObjectManager>.Instance.WinnableItem.AssetNameToEnum();
			Pack unlockedPack = Singleton<PackDefinition>.Instance.GetPackForItem(enumname);
			string unlocked = unlockedPack.Name;
			SaveManager.Instance.Save("NewItemsInCollection", unlocked);

			Singleton<WinnableObjectManager>.Instance.WinnableItem = string.Empty;

			if (Singleton<WinnableObjectManager>.Instance.IsGameFinished())
			{
				//Throw away last gear, to prepare the game for the next gear !
				(ToolProvider.GetCurrentBuilderMode()).GearSpawner.DestroyAllGearOnGrid();
			}
		}
	}
	#endregion

	#region IView
	/// <summary>
	/// Resets the back handler while another view has focus; OnFocusGain reinstalls it through
	/// OnModeSwitch.
	/// </summary>
	public override void LoseFocus(Dictionary<string, object> parameters)
	{
		#region Focusable
		base.LoseFocus(parameters);
		#endregion

		ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);

		// reset current back button pressed
		FlowManager.Instance.OnBackButtonPressed = null;
	}

	/// <summary>
	/// Shuts the builder down in order. It stops and cleans trains, resets physics components,
	/// removes aerial objects and notifies the builder mode. Then it disables physics globally,
	/// sets daylight before destroying the ambience controller, and saves the grid.
	/// </summary>
	public override void CloseView(Dictionary<string, object> parameters)
	{
		BuilderMode bm = ToolProvider.GetCurrentBuilderMode();
		if(bm != null)
		{
			if(bm.TrainController != null)
			{
				bm.TrainController.CleanUp();

				// TrainController is checked again after CleanUp, so the speed reset is skipped if
				// cleanup left it null.
				if(bm.TrainController != null)
				{
					bm.TrainController.SetTargetSpeedWithUIUpdate(0.0f);
				}
			}

			if(bm.PhysicsController != null)
			{
				bm.PhysicsController.ForceResetPhysicsComponents();
			}

			bm.CleanUpAerialObjects();

			bm.OnClosingBuilderView();
		}

		PhysicsController.PhysicsEnabled = false;
		m_BuilderMode.AmbienceController.SetToLightInstantly(AmbienceController.eLightType.DAY);
		UnityEngine.Object.Destroy(m_BuilderMode.AmbienceController);

		if(bm != null)
		{
			bm.SaveGrid(true, false);
		}

		if(m_BuilderMode.IsBlueprint)
		{
			// Initialize reads "LastSavedBuilderId" when no builder mode is current, so the next
			// opening reloads this blueprint.
			SaveManager.Instance.Save("LastSavedBuilderId", m_BuilderMode.ID);
			SaveManager.Instance.Save("LastSavedBuilderCompleted", true);
		}

		base.CloseView(parameters);
	}

	protected void Initialize()
	{
		// The main camera is switched off; the scene transition camera and the builder camera take
		// over later.
		CameraManager.Instance.MainCamera.gameObject.SetActive(false);

		if(m_WhiteScreen != null)
		{
			#region Setup White Screen
			m_WhiteScreen.material = new Material(m_WhiteScreen.material);
			#endregion
		}

		// The white screen fades out only before the tutorial is done; otherwise it is hidden at
		// once.
		if(!SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			FadeOutWhiteScreen();
		}
		else
		{
			HideInstantlyWhiteScreen();
		}

		// Must run before the IsGameFinished check further down, which reads the updated state.
		Singleton<WinnableObjectManager>.Instance.UpdateIsGameFinished();

		m_BuilderMode = ToolProvider.GetCurrentBuilderMode();
		#region Precautions
		bool isComingFromMainMenu = IsComingFromMainMenu();
		// Fallback when no builder mode is current. It builds an empty one, registers it, and
		// loads the last saved builder id (default "EmptyBuilder") if its grid exists, or an empty
		// grid otherwise. Forcing isComingFromMainMenu to false skips the intro for this path.
		if(m_BuilderMode == null)
		{
			isComingFromMainMenu = false;

			m_BuilderMode = BuilderMode.GetEmptyBuilderMode();
			ToolProvider.SetCurrentBuilderMode(m_BuilderMode);
			m_BuilderMode.Initialize(SaveManager.Instance.Load("LastSavedBuilderId", "EmptyBuilder"), false, true);

			//This will load the last savedBuilder.
			if(GridLoader.DoesBuilderModeIdExist(m_BuilderMode.ID, false))
			{
				m_BuilderMode.LoadGrid(false, true, true);
			}
			else
			{
				m_BuilderMode.LoadEmptyGrid();
			}
		}

		if (Singleton<WinnableObjectManager>.Instance.IsGameFinished() && (ToolProvider.GetCurrentBuilderMode()).GearSpawner.GearsSpawned > 0)
		{
			//Throw away last gear, to prepare the game for the next gear !
			(ToolProvider.GetCurrentBuilderMode()).GearSpawner.DestroyAllGearOnGrid();
		}
		#endregion

		if(m_BuilderMode != null && m_BuilderMode.IsBlueprint)
		{
			#region Blueprint Mode
			SingletonComponent<BlueprintController>.Instance.Reset();
			#endregion
		}

		// The builder is parented to the anchor and placed at the negated anchor offset. With
		// anchor at (2, -1, 0) it gets local (-2, 1, 0), so with an unrotated, unit-scaled anchor
		// it lands on the anchor parent's origin. The anchor offset itself is kept in
		// InitialBuilderModeAnchorLocalPosition.
		if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
		{
			m_BuilderMode.InitialBuilderModeAnchorLocalPosition = m_IPadBuilderModeAnchor.localPosition;
			m_BuilderMode.transform.SetParent(m_IPadBuilderModeAnchor);
			m_BuilderMode.transform.localPosition = new Vector3(-1 * m_IPadBuilderModeAnchor.localPosition.x, -1 * m_IPadBuilderModeAnchor.localPosition.y, -1 * m_IPadBuilderModeAnchor.localPosition.z);
		}
		else
		{
			m_BuilderMode.InitialBuilderModeAnchorLocalPosition = m_IPhoneBuilderModeAnchor.localPosition;
			m_BuilderMode.transform.SetParent(m_IPhoneBuilderModeAnchor);
			m_BuilderMode.transform.localPosition = new Vector3(-1 * m_IPhoneBuilderModeAnchor.localPosition.x, -1 * m_IPhoneBuilderModeAnchor.localPosition.y, -1 * m_IPhoneBuilderModeAnchor.localPosition.z);
		}
			
		m_BuilderMode.transform.localRotation = new Quaternion();
		m_BuilderMode.transform.localScale = Vector3.one;

		ToolProvider.SetBuilderModeFtuxController(m_FtuxController);

		if(m_GridPainter != null && m_BuilderMode != null)
		{
			m_GridPainter.Initialize(m_BuilderMode);
		}

		// Taken from the builder camera; when a handler is passed in m_Parameters below, its
		// settings are copied into this one.
		m_BackgroundHandler = m_BuilderMode.BuilderCamera.ColorRampBlendHandler;

		// Once the tutorial is done, AR is set up, and the native session is started only if one
		// was ever started before. Before that, the AR compatibility result is sent to telemetry
		// once, guarded by the "AR_COMPATIBILITY" flag.
		if(SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			ARController.Instance.Init();

			if(SaveManager.Instance.Load("ArNativeSessionEverInitialized", false))
			{
				ARController.Instance.TryInitializeNativeARSession();
			}
		}
		else if(!SaveManager.Instance.Load("AR_COMPATIBILITY", false))
		{
			SaveManager.Instance.Save("AR_COMPATIBILITY", true);

			Telemetry.AR_Compatibility(ARController.Instance.TestARCompatibility().ToString());
		}

		if(isComingFromMainMenu)
		{
			// The builder camera stays off while the intro plays through the scene transition
			// camera; OnIntroEnded turns it back on.
			m_BuilderMode.SetBuilderCameraStatus(false);

			m_IntroBehaviour.StartIntroSequence(ToolProvider.SceneTransitionCamera);
			m_IntroBehaviour.m_OnSequenceEnded = OnIntroEnded;

			#region Initialize Builder Mode
			// The builder mode gets 1.5 times the intro length, for example 3 seconds for a
			// 2-second intro.
			m_BuilderMode.InitializeForGameScene(m_GameUIController, true, (m_IntroBehaviour.SequenceDuration * (1.5f)));
			#endregion

			#region Game UI Controller
			// INTRO_MODE lasts until OnIntroEnded switches to BUILD_MODE.
			m_GameUIController.GameMode = GameEnums.eGameMode.INTRO_MODE;
			#endregion

			if (m_Parameters.ContainsKey(FlowManagerKeys.COLOR_RAMP_BLEND_HANDLER_KEY)) 
			{
				if (null != m_Parameters[FlowManagerKeys.COLOR_RAMP_BLEND_HANDLER_KEY]) 
				{
					ColorRampBlendHandler backgroundHandler = (ColorRampBlendHandler) m_Parameters[FlowManagerKeys.COLOR_RAMP_BLEND_HANDLER_KEY];
					m_BackgroundHandler.DuplicateOther (backgroundHandler, true, true);
				}
			}

			if (m_Parameters.ContainsKey("ROOM_ENVIRONMENT_HANDLER"))
			{
				if (m_BuilderMode != null)
				{
					m_BuilderMode.RoomEnvironmentHandler = m_Parameters["ROOM_ENVIRONMENT_HANDLER"] as RoomEnvironmentHandler;
				}
			}
		}
		else
		{
			ToolProvider.SetCurrentBuilderMode(m_BuilderMode);

			#region Initialize Builder Mode
			m_BuilderMode.InitializeForGameScene(m_GameUIController, false, 0f);
			#endregion

			// With no intro, build-mode setup runs immediately.
			OnIntroEnded();
		}
		m_BuilderMode.BuilderCamera.Camera.transform.localScale = Vector3.one;

		#region In App Store
		// Removing before adding leaves exactly one subscription even when Initialize runs again.
		InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSucceeded;
		InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSucceeded;
		InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSucceeded;
		InAppStore.Instance.m_RestoreSucceeded += OnRestoreSucceeded;
		#endregion

		// Every station is initialized here and reset in OnViewClosed.
		foreach (StationHandler.WagonForStation wagonForStation in m_BuilderMode.StationHandler.WagonForStationList)
		{
			wagonForStation.Station.Initialize();
		}
	}

	protected void OnPurchaseSucceeded(string productName)
	{
		TryUpdateTray();
	}

	protected void OnRestoreSucceeded(List<string> productNames)
	{
		TryUpdateTray();
	}

	/// <summary>
	/// Tray icons are refreshed after a purchase or restore only outside blueprint mode and after
	/// the tutorial is done.
	/// </summary>
	protected void TryUpdateTray()
	{
		if (m_GameUIController != null)
		{
			if (ToolProvider.GetCurrentBuilderMode().IsBlueprint == false) 
			{
				if (SaveManager.Instance.Load ("FTUX_COMPLETED", false) == true) {

					m_GameUIController.TrayController.RefreshTrayIcons ();
				}
			}
		}
	}

	/// <summary>
	/// True only when "FROM" holds exactly the string "MAIN_MENU"; a missing key, null parameters
	/// or a non-string value give false.
	/// </summary>
	protected bool IsComingFromMainMenu()
	{
		bool returnValue = false;
		#region Went from Main Menu
		string comingFromString = string.Empty;
		if(m_Parameters != null && m_Parameters.ContainsKey("FROM"))
		{
			#region Coming from info
			comingFromString = m_Parameters["FROM"] as string;
			if(comingFromString == "MAIN_MENU")
			{
				returnValue = true;
			}
			#endregion
		}
		#endregion

		return returnValue;
	}

	/// <summary>
	/// Returning from a view whose "FROM" contains "COLLECTION" sets the navigation sound volume
	/// from the number of trains on track and rerolls the sound. With no "FROM" key it uses 0
	/// trains, and any other "FROM" leaves the volume unchanged.
	/// </summary>
	protected override void OnViewOpened()
	{
		base.OnViewOpened();
		Initialize();
		ToolProvider.StaticUIController.SetActivateVignetteObject(true);

		//Trainsound
		Global.SFXData.SetTrainNavigationSFX(true, true, true);

		if(m_Parameters.ContainsKey("FROM"))
		{
			string createFrom = m_Parameters["FROM"] as string;

			if(!string.IsNullOrEmpty(createFrom) && createFrom.Contains("COLLECTION"))
			{
				Global.SFXData.AdjustTrainNavigationSFXVolume(m_BuilderMode.TrainController.TrainsOnTrack.Count, 1f);
				Global.SFXData.RerollTrainNavigationSFX();
			}
		}
		else
		{
			Global.SFXData.AdjustTrainNavigationSFXVolume(0, 1f);
		}
		// Stopping first discards any countdown left from an earlier opening before the 18-second
		// cycle restarts.
		m_TrainNavigationSFXTimer.Stop();
		m_TrainNavigationSFXTimer.IsHandlingPauseManager = true;
		m_TrainNavigationSFXTimer.m_OnDone = OnTrainNavigationSFXTimerDone;
		m_TrainNavigationSFXTimer.Start(18f);
	}

	/// <summary>
	/// Undoes what opening set up: station states, current tools, train navigation sound, the
	/// ambience loop and AR.
	/// </summary>
	protected override void OnViewClosed()
	{	
		base.OnViewClosed();
		foreach (StationHandler.WagonForStation wagonForStation in m_BuilderMode.StationHandler.WagonForStationList)
		{
			wagonForStation.Station.ResetStation();
		}
		ToolProvider.ResetCurrentTools();
		Global.SFXData.SetTrainNavigationSFX(false, false, true);
		ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
		if (AudioManager.Instance.IsLoopingSFXPlaying("AmbienceSFX"))
		{
			AudioManager.Instance.StopLoopingSFX("AmbienceSFX", false);
		}

		#region AR Related
		if (false == ARController.IsInstanceNull)
		{
			ARController.Instance.CleanUp();
		}
		#endregion

	}

	/// <summary>
	/// Saves the grid and remembers the train speed before setting it to 0, so OnFocusGain can
	/// resume at the same speed; dragged objects are dropped so none are left half-placed.
	/// </summary>
	protected override void OnFocusLost()
	{
		#region Focusable
		base.OnFocusLost();
		#endregion

		if (ToolProvider.GetCurrentBuilderMode() != null)
		{
			//Save for hibernation.
			ToolProvider.GetCurrentBuilderMode().SaveGrid(true, false);

			//Save train's speed in memory
			m_SpeedOnFocusLost = ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed;
			//Pause the train
			ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0f);

			//Delete any draggedObject in the grid
			m_BuilderMode.ClearAllDraggedObjects();
		}
	}

	/// <summary>
	/// Reinstalls the back handler, resumes the train, reinitializes the gear panel and returns
	/// audio to the builder camera. Then "FROM" picks a flow: "COLLECTION" runs the collection
	/// return. "STORE" checks the gears: with all gears collected and no upsell running it fades to
	/// white and opens the collection. With all gears but an upsell still running it plays the
	/// failed-upsell bag effect. With gears missing it goes back to build mode.
	/// </summary>
	protected override void OnFocusGain()
	{
		#region Focusable
		base.OnFocusGain();
		#endregion

		//Move back building mode
		OnModeSwitch(m_GameUIController.GameMode);

		//Restore train's speed
		ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(m_SpeedOnFocusLost);

		ToolProvider.GetGameUIController().GearPanel.Initialize();

		ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.BUILDER_CAMERA);

		if(m_Parameters != null && m_Parameters.ContainsKey("FROM"))
		{
			string createFrom = m_Parameters["FROM"] as string;

			if(!string.IsNullOrEmpty(createFrom) && createFrom.Contains("COLLECTION"))
			{
				OnComingBackFromCollectionScene(null);
			}

			if(!string.IsNullOrEmpty(createFrom) && createFrom.Contains("STORE"))
			{
				if(ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears == ToolProvider.GetCurrentBuilderMode().GearController.GearsNeeded)
				{
					if(!Global.UpsellHelper.IsInUpsell)
					{
						//Reset in case of some strange behaviour.
						Global.UpsellHelper.IsPlayingGearCollectionSequence = false;

						//Just in case Payoff had not been collected.
						Singleton<WinnableObjectManager>.Instance.FindNextWinnableObject(true);

						Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;

						bag.gameObject.SetActive(true);
						bag.UpdateLockedDisplay(false, false);

						if(m_WhiteFadeTweener != null)
						{
							m_WhiteFadeTweener.Kill(false);
							m_WhiteFadeTweener = null;
						}

						m_WhiteScreen.enabled = true;

						// Keeps the upsell alpha with white color; from alpha 0.6 the linear fade
						// reaches 1 in 1.5 seconds, about 0.27 per second.
						Color whiteScreenColor = new Color(1.0f, 1.0f, 1.0f, Global.UpsellHelper.WHITE_SCREEN_UPSELL_COLOR.a);
						m_WhiteScreen.sharedMaterial.color = whiteScreenColor;
						m_WhiteFadeTweener = m_WhiteScreen.sharedMaterial.DOFade(1.0f, 1.5f).SetEase(Ease.Linear);

						m_WhiteFadeTweener.OnComplete(() => {
							FlowManager.Instance.TriggerAction("GO_TO_COLLECTION", null, null,LoadSceneMode.Additive);
						});
					}
					else
					{
						AudioManager.Instance.StopMusic(true);

						//Disable Padlock while the bag is drawn on screen
						ToolProvider.GetGameUIController().GearPanel.LockedIcon.gameObject.SetActive(false);
						ToolProvider.GetGameUIController().GearPanel.SlideIn();

						Bag bag = m_GameUIController.GearPanel.Bag;

						bag.gameObject.SetActive(true);
						bag.UpdateLockedDisplay(false, false);

						bag.TriggerUpsellFailedEffect();
						// The handler removes itself in OnBagUpsellEffectDone.
						bag.m_OnUpsellFailedEffectDone += OnBagUpsellEffectDone;

						m_WhiteScreen.enabled = true;
						m_WhiteScreen.sharedMaterial.color = Global.UpsellHelper.WHITE_SCREEN_UPSELL_COLOR;

						//Deactivate touches for now
						SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
					}
				}
				else
				{
					m_GameUIController.GotoBuildMode();
				}
			}
		}

		// Tracks are refreshed now and again one frame later; the delayed call checks for null
		// again because the builder mode can change within that frame.
		if(m_BuilderMode != null && m_BuilderMode.TrainController != null)
		{
			m_BuilderMode.TrainController.RefreshTrainsCurrentTracks();
		}

		DelayCall.ByOneFrame(() => {
			if(m_BuilderMode != null && m_BuilderMode.TrainController != null)
			{
				m_BuilderMode.TrainController.RefreshTrainsCurrentTracks();
			}
		});
	}

	/// <summary>
	/// The grid is saved on quit and on application pause so progress survives the app being closed
	/// or suspended.
	/// </summary>
	protected virtual void OnApplicationQuit()
	{
		if(ToolProvider.GetCurrentBuilderMode() != null)
		{
			ToolProvider.GetCurrentBuilderMode().SaveGrid(true, false);
		}
	}

	protected virtual void OnApplicationPause()
	{
		if(ToolProvider.GetCurrentBuilderMode() != null)
		{
			ToolProvider.GetCurrentBuilderMode().SaveGrid(true, false);
		}
	}

	/// <summary>
	/// Rerolls the sound and restarts the timer, so the reroll repeats until OnDestroy stops it or
	/// OnViewOpened restarts it.
	/// </summary>
	protected void OnTrainNavigationSFXTimerDone()
	{
		Global.SFXData.RerollTrainNavigationSFX();
		m_TrainNavigationSFXTimer.Start();
	}

	/// <summary>
	/// Unsubscribes first so it runs once per effect. It then restores the white screen, rebuilds
	/// the bag and starts the gear destruction countdown, which ends in OnGearDestructionDone.
	/// </summary>
	protected void OnBagUpsellEffectDone()
	{
		m_GameUIController.GearPanel.Bag.m_OnUpsellFailedEffectDone -= OnBagUpsellEffectDone;
		m_WhiteScreen.sharedMaterial.color = Color.white;
		m_WhiteScreen.enabled = false;
		m_GameUIController.GearPanel.InstantiateBag(true);
		//Start counterdown and then destroy all gears in grid.
		m_GameUIController.GearPanel.TriggerGearDestruction(OnGearDestructionDone);
	}

	/// <summary>
	/// Ends the failed-upsell flow by resetting gear progress, the gear panel, the current tray and
	/// the payoff UI, and it lets touches through again.
	/// </summary>
	protected void OnGearDestructionDone()
	{
		Global.UpsellHelper.IsPlayingGearCollectionSequence = false;
		(ToolProvider.GetCurrentBuilderMode()).GearController.ResetGearProgress();
		ToolProvider.GetGameUIController().GearPanel.ResetGearPanelPostPayoff();
		m_GameUIController.TrayController.ChangeTray(m_GameUIController.CurrentTrayID, true, true);
		m_GameUIController.TriggerPayoffUI(false);

		//Activate touches back
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

		m_BuilderMode.GearController.ResetGearController(true);
	}

	protected override void StartClosingSequence ()
	{
		base.StartClosingSequence();

		#region Reset MoreApps
		MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
		#endregion
	}
	#endregion

	#region Debug
	private void DebugInitialize()
	{
	}
	#endregion
	#endregion
	#region Events
	/// <summary>
	/// Moves into build mode. Before the tutorial is done, trays come from the tutorial controller.
	/// Afterwards, blueprint mode opens the train tray while objects remain unplaced, other modes
	/// open no tray, and a pending winnable item after the "COLLECTION" view runs the collection
	/// return. It then enables the builder camera, zoom, tracks and physics.
	/// </summary>
	private void OnIntroEnded()
	{
		m_IntroBehaviour.m_OnSequenceEnded = null;

		#region Game UI Controller
		m_GameUIController.GameMode = GameEnums.eGameMode.BUILD_MODE;
		#endregion
		
		m_BuilderMode.TrainController.ManageTrainsMovingSFX();

		if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			#region Initizalize FTUX Controller
			m_FtuxController.Initialize();
			#endregion

			m_GameUIController.Initialize(m_FtuxController.InitialTrayType, !m_FtuxController.OpenTrayOnStart);
		}
		else
		{
			if(m_BuilderMode.IsBlueprint == true)
			{
				SingletonComponent<BlueprintController>.Instance.OnBluePrintModeStarted(m_GameUIController);

				bool areAllObjectsPlaced = SingletonComponent<BlueprintController>.Instance.AreAllObjectsPlaced;
				#region Initialize Tray
				m_GameUIController.Initialize(GameEnums.eGridObjectType.TRAIN, !areAllObjectsPlaced);
				#endregion

				SingletonComponent<BlueprintController>.Instance.UpdateBlueprintTrays(!areAllObjectsPlaced, true);
			}
			else
			{
				#region Initialize Tray
				m_GameUIController.Initialize(GameEnums.eGridObjectType.NONE, false);
				#endregion
			}

			if (FlowManager.Instance.LastActiveViewKey == "COLLECTION" && string.IsNullOrEmpty(Singleton<WinnableObjectManager>.Instance.WinnableItem) == false)
			{
				OnComingBackFromCollectionScene(null);
			}
		}

		ToolProvider.GetCurrentBuilderMode().AmbienceController.InitializeDelegates();
		ToolProvider.GetCurrentBuilderMode().ActivateBuildMode(true);
		if (ToolProvider.SceneTransitionCamera != null)
		{
			ToolProvider.SceneTransitionCamera.enabled = false;
			ToolProvider.SceneTransitionCamera.gameObject.SetActive(false);
		}
		ToolProvider.GetCurrentBuilderMode().SetBuilderCameraStatus(true);

		string ftuxTypeString = SaveManager.Instance.Load("LastSavedFtuxBehaviourType", string.Empty);
		// && binds tighter than ||. Zoom runs when the tutorial is done, or when a tutorial type
		// is saved that is not PLACE_ENGINE; an empty or PLACE_ENGINE value turns auto zoom off.
		if (SaveManager.Instance.Load("FTUX_COMPLETED", false) || ftuxTypeString != string.Empty && ftuxTypeString != GameEnums.eBuilderModeFTUXType.PLACE_ENGINE.ToString())
		{
			ToolProvider.GetCurrentBuilderMode().UpdateCameraZoom(0.75f);
		}
		else
		{
			ToolProvider.GetCurrentBuilderMode().IsCameraAutoZooming = false;
		}

		#region Initialize Train Delegates
		ToolProvider.GetCurrentBuilderMode().TrainController.NotifyObserversOnTrainListUpdate(false);
		#endregion

		//Need to init before Refresh Train Current Tracks which need trackSegmentDictionary to be initialized.
		ToolProvider.TrackHelper.Init();

		// Physics starts only after the tracks are ready; CloseView turns it off again.
		PhysicsController.PhysicsEnabled = true;

		if (!SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			#region Activate UI
			m_GameUIController.SetFtuxUI();
			#endregion

			#region Start FTUX Behaviour
			m_FtuxController.StartFtuxBehaviour(m_GameUIController, m_GameUIController.TrayController.ScrollItemController);
			// OnFtuxCompleted clears this callback again when it fires.
			m_FtuxController.m_OnFtuxCompleted = OnFtuxCompleted;
			#endregion
		}
		ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.BUILDER_CAMERA);
		m_BuilderMode.BuilderCamera.Camera.transform.localScale = Vector3.one;

		DelayCall.ByOneFrame(() => {
			if(m_BuilderMode != null && m_BuilderMode.TrainController != null)
			{
				m_BuilderMode.TrainController.RefreshTrainsCurrentTracks();
			}
		});
	}

	private void OnFtuxCompleted()
	{
		m_FtuxController.m_OnFtuxCompleted = null;

		//Block Touches for now
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

		// Touches stay blocked until the scene changes to the main menu at the end of
		// PostFtuxSequence.
		this.StartStoppableCoroutine(PostFtuxSequence(), true);

	}

	/// <summary>
	/// The loop runs while the camera is moving or the voice-over has not finished, so both must be
	/// over. With a 3-second clip and a 1-second transition it waits 3 seconds; with a 5-second
	/// transition, 5 seconds. It then passes the room environment to the main menu when there is
	/// one.
	/// </summary>
	private IEnumerator PostFtuxSequence()
	{

		float fallbackTimeCounter = 0.0f;
		float ftuxCompletedVOLength = VOController.GetClipLength(VOController.CurrentVoiceOver);

		while(m_GameUIController.IsCameraTransitionning || fallbackTimeCounter < ftuxCompletedVOLength)
		{
			fallbackTimeCounter += Time.deltaTime;
			yield return null;
		}

		yield return new WaitForEndOfFrame();
				
		if (m_BuilderMode.RoomEnvironmentHandler != null)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add ("ROOM_ENVIRONMENT_HANDLER", m_BuilderMode.RoomEnvironmentHandler);
						
			m_GameUIController.StartTransitionToMainMenu(parameters);
		}
		else
		{
			m_GameUIController.StartTransitionToMainMenu(null);
		}
	}

	/// <summary>
	/// Sets only the alpha to 0, keeping the color, and disables the renderer at once.
	/// </summary>
	private void HideInstantlyWhiteScreen()
	{
		if(m_WhiteScreen != null)
		{
			Color temp = m_WhiteScreen.sharedMaterial.color;
			temp.a = 0.0f;
			m_WhiteScreen.sharedMaterial.color = temp;
			m_WhiteScreen.enabled = false;
		}
	}

	/// <summary>
	/// Fades the alpha to 0 over 2 seconds after killing any running fade; the renderer is disabled
	/// on completion.
	/// </summary>
	private void FadeOutWhiteScreen()
	{
		if(m_WhiteScreen != null)
		{
			if(m_WhiteFadeTweener != null)
			{
				m_WhiteFadeTweener.Kill(false);
			}

			m_WhiteScreen.enabled = true;
			m_WhiteFadeTweener = m_WhiteScreen.sharedMaterial.DOFade(0.0f, 2.0f).SetEase(Ease.Linear).OnComplete(OnWhiteScreenFadeOutCompleted);
		}
	}

	private void OnWhiteScreenFadeOutCompleted()
	{
		if(m_WhiteScreen != null)
		{
			m_WhiteScreen.enabled = false;
		}
	}
	#endregion
}
