using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TelraTia.Extensions;
using TelraTia.Voiceovers;

/// <summary>
/// Gear controller.
/// Controls the entire Gear sequence from cheese to payoff.
/// </summary>
public class GearController : MonoBehaviour
{
	public static readonly Vector3 ROTATE_TO_CENTER_VECTOR = new Vector3(720, 720, 0);

	public static readonly Vector3 PUNCH_VECTOR = new Vector3(0.3f, 0.3f, 1);

	private const string TRAIN_PAYOFF_PREFAB_PATH = "Prefabs/Collection/TrainPayoffFtux";

	private const float POST_GEAR_TO_PANEL_ANIMATED_WAIT_TIME = 1.5f;
	private const float POST_GEAR_TO_PANEL_NON_ANIMATED_WAIT_TIME = 1.00f;

	private const float GEAR_TO_CENTER_MAIN_ANIMATION_DURATION = 1.875f;
	private const float GEAR_TO_PANEL_MAIN_ANIMATION_DURATION = 0.45f;

	public Action m_OnCollectionSequenceDone;

	private int m_NeededGears = 3;
	private int m_CollectedGears;
	private int m_GearsCollectedConfirmed;
	private float m_SpeedOnCollect;
	private bool m_CanForceSpawn;

	private DG.Tweening.Sequence m_GearRotate;
	private DG.Tweening.Tweener m_GearToCenterAnimation;
	private DG.Tweening.Tweener m_GearToPanelAnimation;
	private DG.Tweening.Tweener m_GearToPanelRotationAnimation;
	private DG.Tweening.Tweener m_GearToPanelScaleAnimation;
	private DG.Tweening.Tweener m_BagMovementToCenter;
	private DG.Tweening.Tweener m_BagScaleToCenter;
	private DG.Tweening.Tweener m_MoveUp;
	protected DG.Tweening.Tweener m_WhiteScreenTweener;

	private Timer m_EndGearToPanelAnimation;

	private PayoffSkin m_FtuxPayoffSkin;

	private ParticleSystem m_ParticleSystem;

	/// <summary>
	/// Gets or sets the collected gears.
	/// </summary>
	/// <value>The collected gears.</value>
	public int CollectedGears
	{
		get{ return m_CollectedGears; }
		set{ m_CollectedGears = value; }
	}

	/// <summary>
	/// Gets or sets the collected gears counter to display.
	/// This can be separated from the actually collected gears as we display the progress when we play the bag sequence.
	/// </summary>
	/// <value>The gears collected confirmed.</value>
	public int GearsCollectedConfirmed
	{
		get{ return m_GearsCollectedConfirmed; }
		set{ m_GearsCollectedConfirmed = value; }
	}

	/// <summary>
	/// Gets or sets the needed gears.
	/// </summary>
	/// <value>The needed gears.</value>
	public int GearsNeeded
	{
		get{ return m_NeededGears; }
		set{ m_NeededGears = value; }
	}

	/// <summary>
	/// Gets or sets the speed of the on collect.
	/// </summary>
	/// <value>The speed of the on collect.</value>
	public float SpeedOnCollect
	{
		get{ return m_SpeedOnCollect; }
		set{ m_SpeedOnCollect = value; }
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="GearController"/> can force spawn.
	/// </summary>
	/// <value><c>true</c> if can force spawn; otherwise, <c>false</c>.</value>
	public bool CanForceSpawn
	{
		get{ return m_CanForceSpawn; }
		set{ m_CanForceSpawn = value; }
	}

	/// <summary>
	/// Unity hook for initialization (replacement for Awake).
	/// </summary>
	protected void Start()
	{
		m_CanForceSpawn = true;

		// initalise the timers that we need
		m_EndGearToPanelAnimation = new Timer(POST_GEAR_TO_PANEL_ANIMATED_WAIT_TIME);
		// The timer is made pause-aware so the post-panel wait freezes while the game is paused.
		m_EndGearToPanelAnimation.IsHandlingPauseManager = true;
	}

	/// <summary>
	/// A frame update
	/// </summary>
	protected void Update()
	{
		// Timer is not self-driven; it only ticks from here, and only once started.
		if(m_EndGearToPanelAnimation != null && m_EndGearToPanelAnimation.IsStarted)
		{
			m_EndGearToPanelAnimation.Update();
		}		
	}

	/// <summary>
	/// Unity hook for clean up (replacement for destructor).
	/// </summary>
	protected void OnDestroy()
	{
		// Clearing the callback means no listener is invoked after this object is destroyed.
		m_OnCollectionSequenceDone = null;

		if(m_GearToCenterAnimation != null)
		{
			// Kill(false) does not complete the tween, so OnComplete handlers such as
			// OnBagCenteredToScreen do not run during teardown.
			m_GearToCenterAnimation.Kill(false);
			m_GearToCenterAnimation = null;
		}

		if(m_GearToPanelAnimation != null)
		{
			m_GearToPanelAnimation.Kill(false);
			m_GearToPanelAnimation = null;
		}

		if(m_GearToPanelRotationAnimation != null)
		{
			m_GearToPanelRotationAnimation.Kill(false);
			m_GearToPanelRotationAnimation = null;
		}

		if(m_GearToPanelScaleAnimation != null)
		{
			m_GearToPanelScaleAnimation.Kill(false);
			m_GearToPanelScaleAnimation = null;
		}

		if(m_BagMovementToCenter != null)
		{
			m_BagMovementToCenter.Kill(false);
			m_BagMovementToCenter = null;
		}

		if(m_BagScaleToCenter != null)
		{
			m_BagScaleToCenter.Kill(false);
			m_BagScaleToCenter = null;
		}

		if(m_MoveUp != null)
		{
			m_MoveUp.Kill(false);
			m_MoveUp = null;
		}

		if(m_WhiteScreenTweener != null)
		{
			m_WhiteScreenTweener.Kill(false);
			m_WhiteScreenTweener = null;
		}
	}

	/// <summary>
	/// Starts the gear collection.
	/// </summary>
	/// <param name="gearToBeCollected">Gear to be collected.</param>
	public void StartGearCollection(Gear gearToBeCollected)
	{
		// Collection telemetry is only sent once the first-run experience is completed.
		if(SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			Telemetry.Gears_Collected();
		}
		ToolProvider.GetGameUIController().TrayController.ScrollItemController.StopHint(false);
		Global.UpsellHelper.IsPlayingGearCollectionSequence = true;
		SingletonComponent<TouchManager>.Instance.CancelAllTouches();
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

		// Increment the number of collected gears
		m_CollectedGears++;

		// On the last gear the display counter is left as it was; it stays one short until the
		// payoff sequence resets both counters to zero.
		if(m_CollectedGears != m_NeededGears)
		{
			// if its the 1st or 2nd gear lets increment the display counter here incase the user exits before the end of the animation
			m_GearsCollectedConfirmed = m_CollectedGears;
		}

		// Set flags and remember the current speed of the train
		m_CanForceSpawn = false;
		ToolProvider.GetCurrentBuilderMode().HasBuilderModeChanged = true;
		// The speed is remembered so ResetGearController can restore it. That only happens after
		// the first-run experience and when resetTrainsSpeed is true.
		m_SpeedOnCollect = ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed;
		ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0);

		// Only the completing gear in upsell forces the camera back to build mode, since the bag
		// sequence that follows plays there.
		if(Global.UpsellHelper.IsInUpsell && m_CollectedGears == m_NeededGears
		   && ToolProvider.GetGameUIController().GameMode != GameEnums.eGameMode.BUILD_MODE)
		{
			// When a user is in the navigation mode and succeeds to find the gear, we need to move the camera
			// back to the builder mode
			ToolProvider.GetGameUIController().GotoBuildMode();
		}

		ToolProvider.GetGameUIController().TriggerPayoffUI(true);

		// Step 1 : Move the gear to center
		MoveGearToCenterOfScreen(gearToBeCollected);
	}

	/// <summary>
	/// Resets the gear controller.
	/// </summary>
	/// <param name="resetTrainsSpeed">If set to <c>true</c> reset trains speed.</param>
	public void ResetGearController(bool resetTrainsSpeed = true)
	{
		if(SaveManager.Instance.Load("FTUX_COMPLETED", false) && resetTrainsSpeed)
		{
			ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(m_SpeedOnCollect);
		}

		// The animation gear is hidden and the spawner timer restarted, so another gear can
		// appear.
		ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim.gameObject.SetActive(false);
		ToolProvider.GetCurrentBuilderMode().GearSpawner.RestartTimer();

		m_CanForceSpawn = true;
	}

	/// <summary>
	/// Starts the payoff sequence.
	/// </summary>
	public void StartPayoffSequence()
	{
		WinnableObjectManager.Instance.FindNextWinnableObject(true);

		TriggerPayoff();
	}

	/// <summary>
	/// Unlocks the last gear for testing only (not hooked up yet)
	/// </summary>
	public void UnlockSecondtoLastGear()
	{
		// Setting the count one short of the target makes the next pickup complete the set.
		m_CollectedGears = (m_NeededGears - 1);
		m_GearsCollectedConfirmed = m_CollectedGears;
		SaveManager.Instance.Save("GearCollected", m_GearsCollectedConfirmed);

		ToolProvider.GetGameUIController().GearPanel.UpdateIcons();
	}

	/// <summary>
	/// Resets the gear progress.
	/// </summary>
	public void ResetGearProgress()
	{
		m_CollectedGears = 0;
		m_GearsCollectedConfirmed = 0;
		SaveManager.Instance.Save("GearCollected", m_GearsCollectedConfirmed);

		ToolProvider.GetGameUIController().GearPanel.UpdateIcons();
	}

	/// <summary>
	/// Triggers the payoff.
	/// </summary>
	protected void TriggerPayoff()
	{
		if(m_BagMovementToCenter != null)
		{
			m_BagMovementToCenter.Kill(false);
		}

		if(m_BagScaleToCenter != null)
		{
			m_BagScaleToCenter.Kill(false);
		}

		ToolProvider.GetGameUIController().TrayController.ScrollItemController.StopHint(false);
		Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
		bag.UpdateLockedDisplay(false, false);
		// In upsell the sequence flag stays set until the bag is tapped; otherwise it is cleared
		// here, before the bag moves.
		if(Global.UpsellHelper.IsInUpsell)
		{
			ToolProvider.GetGameUIController().GearPanel.LockedIcon.gameObject.SetActive(false);
		}
		else
		{
			Global.UpsellHelper.IsPlayingGearCollectionSequence = false;
		}
		Global.ARHelper.CanSpawnARChest = true;

		// Start the bag moving into view
		OnGearsScaledDown();
	}

	/// <summary>
	/// Starts the gear panel scale down sequence.
	/// </summary>
	protected void ScaleDownGears()
	{
		ToolProvider.GetGameUIController().GearPanel.m_OnGearsScaledDown += OnGearsScaledDown;
		ToolProvider.GetGameUIController().GearPanel.ScaleDownGears();
	}

	/// <summary>
	/// Raises the gears scaled down event.
	/// </summary>
	protected void OnGearsScaledDown()
	{
		// Unsubscribing is harmless when this is reached directly from TriggerPayoff, because
		// removing a handler that was never added does nothing.
		ToolProvider.GetGameUIController().GearPanel.m_OnGearsScaledDown -= OnGearsScaledDown;

		// Start bag animation
		float horizontalMoveDuration = 1.125f;
		float otherMoveDuration = 0.75f;

		// Set up the bag to move to the center of the screen
		Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
		// The bag is reparented into the builder scene so the following world-space tweens place
		// it relative to the scene rather than the panel.
		bag.transform.parent = ToolProvider.GetCurrentBuilderMode().transform;
		// Only the X move drives completion (1.125 s). Y and Z finish earlier at 0.75 s, and the
		// scale runs the same 1.125 s as X.
		m_BagMovementToCenter = bag.transform.DOMoveX(0, horizontalMoveDuration).SetEase(Ease.InOutQuad).OnComplete(OnBagCenteredToScreen);
		bag.transform.DOMoveY(-60, otherMoveDuration).SetEase(Ease.InOutQuad);
		bag.transform.DOMoveZ(-410, otherMoveDuration).SetEase(Ease.InOutQuad);
		m_BagScaleToCenter = bag.transform.DOScale(new Vector3(130, 130, 130), horizontalMoveDuration).SetEase(Ease.InOutQuad);
		bag.PlayBagGlowAnimation();
		bag.PlayOverallParticles();
		bag.PlayMovementParticles();

		StartCoroutine(HideGearPanelAndFadeInWhiteScreenWhileBagMovingToCenter());
	}

	protected IEnumerator HideGearPanelAndFadeInWhiteScreenWhileBagMovingToCenter()
	{
		// The panel slide-out and white fade start 1.0 s after the bag starts moving, so they
		// overlap the bag's travel.
		yield return new WaitForSeconds(POST_GEAR_TO_PANEL_NON_ANIMATED_WAIT_TIME);

		// When the panel is hidden, scale up the gears again slightly
		ToolProvider.GetGameUIController().GearPanel.UIPanel.PanelAnimationComplete += OnGearPanelHidden;
		ToolProvider.GetGameUIController().GearPanel.SlideOut();

		if(SaveManager.Instance.Load("FTUX_COMPLETED", false) && FlowManager.Instance.CurrentView is BuilderView)
		{
			// Animate the white screen
			BuilderView currentBuilder = FlowManager.Instance.CurrentView as BuilderView;
			MeshRenderer whiteScreen = currentBuilder.WhiteScreen;
			whiteScreen.enabled = true;
			// The screen is placed at z -370 in front of the scene; the upsell branch moves it to
			// -90 instead.
			whiteScreen.transform.position = new Vector3(whiteScreen.transform.position.x,
			                                             whiteScreen.transform.position.y,
			                                             -370);
			if(m_WhiteScreenTweener != null)
			{
				m_WhiteScreenTweener.Kill(false);
			}

			if(Global.UpsellHelper.IsInUpsell)
			{
				Color whiteColor = Global.UpsellHelper.WHITE_SCREEN_UPSELL_COLOR;
				// The upsell fade starts from alpha 0 and rises to the upsell colour's own alpha.
				// The other branch fades to 1 from the material's current alpha.
				whiteColor.a = 0;
				// This writes to the shared material, so the change reaches every renderer using
				// it and persists until it is set back in OnUpsellBagTapped.
				whiteScreen.sharedMaterial.color = whiteColor;
				whiteScreen.transform.position = new Vector3(whiteScreen.transform.position.x,
				                                             whiteScreen.transform.position.y,
				                                             -90);
				m_WhiteScreenTweener = whiteScreen.sharedMaterial.DOFade(Global.UpsellHelper.WHITE_SCREEN_UPSELL_COLOR.a, 0.5f).SetEase(Ease.Linear);
			}
			else
			{
				m_WhiteScreenTweener = whiteScreen.sharedMaterial.DOFade(1f, 0.5f).SetEase(Ease.Linear);
			}
		}
	}

	/// <summary>
	/// Raises the gear panel hidden event.
	/// </summary>
	/// <param name="isHidden">If set to <c>true</c> is hidden.</param>
	protected void OnGearPanelHidden(bool isHidden)
	{
		if(isHidden)
		{
			ToolProvider.GetGameUIController().GearPanel.UIPanel.PanelAnimationComplete -= OnGearPanelHidden;
			ToolProvider.GetGameUIController().GearPanel.ScaleUpGears();
		}
	}

	/// <summary>
	/// Moves the gear to center of screen.
	/// </summary>
	/// <param name="gearToBeCollected">Gear to be collected.</param>
	private void MoveGearToCenterOfScreen(Gear gearToBeCollected)
	{
		// retrieve the gear that is always spawned in the Spawner
		GameObject gearForAnim = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;

		Vector3 worldPos = Vector3.zero;
		if(ToolProvider.GetGameUIController() != null &&
		   ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE)
		{
			// convert the world space of the gear to screen space
			if(ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera != null)
			{
				worldPos = ToolProvider.GetGameUIController().NavigationHandler.NavigationCamera.Camera.WorldToViewportPoint(gearToBeCollected.transform.position);
			}
		}
		else
		{
			// convert the world space of the gear to screen space
			if(ToolProvider.GetCurrentBuilderMode().BuilderCamera != null)
			{
				worldPos = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.WorldToViewportPoint(gearToBeCollected.transform.position);
			}
		}

		// convert back from the screen space to the gui space
		Vector3 screenPos = CameraManager.Instance.GUICamera.ViewportToWorldPoint(worldPos);

		// set the position of the gear to be animated to the same place as the world location gear
		gearForAnim.transform.position = screenPos;

		gearForAnim.gameObject.SetActive(true);

		m_ParticleSystem = gearForAnim.GetComponentInChildren<ParticleSystem>();

		ToolProvider.GetCurrentBuilderMode().GearSpawner.CollectGear(gearToBeCollected);

		if(m_GearToCenterAnimation != null)
		{
			m_GearToCenterAnimation.Kill(false);
		}

		Vector3 zRotate = new Vector3(90f, gearForAnim.transform.rotation.y, gearForAnim.transform.rotation.z);

		m_GearRotate = DOTween.Sequence();
		// The gear spins an extra 720 degrees on X and Y over 1.875 s, then settles over 0.5 s.
		// The sound plays at 1.875 s, the end of the spin, and the sequence completes at 2.375 s.
		m_GearRotate.Append(gearForAnim.transform.DOLocalRotate(ROTATE_TO_CENTER_VECTOR, GEAR_TO_CENTER_MAIN_ANIMATION_DURATION, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
		m_GearRotate.Append(gearForAnim.transform.DORotate(zRotate, 0.5f, RotateMode.Fast).SetEase(Ease.OutQuad));
		m_GearRotate.InsertCallback(GEAR_TO_CENTER_MAIN_ANIMATION_DURATION,() =>{AudioManager.Instance.PlaySFX("TRSB_Gear_InPlace");});
		m_GearRotate.OnComplete(PlayToPanelAnimation);
		m_GearRotate.Play();

		Vector3 finalPosition = new Vector3(CameraManager.Instance.GUICamera.transform.position.x, CameraManager.Instance.GUICamera.transform.position.y, -600);
		// Move and scale take 1.875 × 0.75 = 1.40625 s, so the particles start before the spin
		// ends. PlayToPanelAnimation stops them.
		gearForAnim.transform.DOMove(finalPosition, GEAR_TO_CENTER_MAIN_ANIMATION_DURATION * 0.75f).SetEase(Ease.InQuad);
		m_GearToCenterAnimation = gearForAnim.transform.DOScale(800, GEAR_TO_CENTER_MAIN_ANIMATION_DURATION * 0.75f).SetEase(Ease.InQuad).OnComplete(PlayParticleSystem);
	}

	/// <summary>
	/// Plays the particle system.
	/// </summary>
	private void PlayParticleSystem()
	{
		m_ParticleSystem.Play(true);
	}

	/// <summary>
	/// Stops the particle system.
	/// </summary>
	private void StopParticleSystem()
	{
		m_ParticleSystem.Stop(true);
	}

	/// <summary>
	/// Raises the bag centered to screen event.
	/// </summary>
	private void OnBagCenteredToScreen()
	{
		if(SaveManager.Instance.Load("FTUX_COMPLETED", false) && !Global.UpsellHelper.IsInUpsell)
		{
			GenericFunctions.SaveUnlockedItem(WinnableObjectManager.Instance.WinnableItem);
			WinnableObjectManager.Instance.IsWinningBlueprintReward = false;

			// Stop the live drawing from painting rails on the map
			if(ToolProvider.GridPainter != null)
			{
				ToolProvider.GridPainter.StopPainting();
			}

			// Progress is zeroed and saved before the scene change, so leaving at this point
			// cannot award the bag twice.
			m_CollectedGears = 0;
			m_GearsCollectedConfirmed = 0;
			SaveManager.Instance.Save("GearCollected", m_GearsCollectedConfirmed);

			// Let the user collect the payoff by moving to collection
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			int t;
			// The flag is true when the builder mode ID does not parse as an integer.
			parameters.Add("GIFT_RECEIVED_LOCATION", !int.TryParse(ToolProvider.GetCurrentBuilderMode().ID, out t));
			FlowManager.Instance.TriggerAction("GO_TO_COLLECTION", parameters);
		}
		else if(SaveManager.Instance.Load("FTUX_COMPLETED", false) && Global.UpsellHelper.IsInUpsell)
		{
			Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
			bag.Activate();
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
			bag.m_OnUpsellTapedDelegate += OnUpsellBagTapped;
		}
		else
		{
			// Let the user go to the payoff prior to collecting gears
			Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
			bag.gameObject.SetActive(false);

			ResetGearController();

			// special case here for first time. 
			if(string.IsNullOrEmpty(SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty)))
			{
				// Set the unlocked reward to be Lorvolia Spooky            
				string skinName = GameEnums.eEngineId.LORVOLIA_SPOOKY.ToString().EnumToAssetName();
				WinnableObjectManager.Instance.WinnableItem = skinName;
				GenericFunctions.SaveUnlockedItem(WinnableObjectManager.Instance.WinnableItem);

				// Set the skin in the FTUXdata 
				Global.FTUXData.m_UnlockedTrainName = WinnableObjectManager.Instance.WinnableItem;
				SaveManager.Instance.Save("FtuxUnlockedSkin", Global.FTUXData.m_UnlockedTrainName);
			}
			else
			{
				WinnableObjectManager.Instance.WinnableItem = SaveManager.Instance.Load("FtuxUnlockedSkin", string.Empty);
				Global.FTUXData.m_UnlockedTrainName = WinnableObjectManager.Instance.WinnableItem;
			}

			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

			m_FtuxPayoffSkin = Instantiate(Resources.Load<PayoffSkin>(TRAIN_PAYOFF_PREFAB_PATH));
			m_FtuxPayoffSkin.transform.parent = ToolProvider.GetCurrentBuilderMode().transform;
			m_FtuxPayoffSkin.Initialize();
			m_FtuxPayoffSkin.ActivatePayoffSequence();
			// The showcase callback is set after ActivatePayoffSequence has been called.
			m_FtuxPayoffSkin.m_OnShowcaseCompleted = OnFtuxPayoffShowcaseComplete;
		}
	}

    private void OnUpsellBagTapped()
    {
		// First-view telemetry fires only before the key is saved below, so only once per save.
		if (!SaveManager.Instance.Load("UPSELL_SEEN_KEY", false))
		{
			Telemetry.Upsell_First_Time_Seen();
		}
		SaveManager.Instance.Save("UPSELL_SEEN_KEY", true);

		Bag bag = ToolProvider.GetGameUIController().GearPanel.Bag;
		bag.m_OnUpsellTapedDelegate -= OnUpsellBagTapped;

		BuilderView currentBuilder = FlowManager.Instance.CurrentView as BuilderView;
		MeshRenderer whiteScreen = currentBuilder.WhiteScreen;
		whiteScreen.enabled = false;
		// The shared material is restored to opaque white, undoing the upsell tint applied during
		// the fade.
		Color whiteColor = Color.white;
		whiteScreen.sharedMaterial.color = whiteColor;

		bag.gameObject.SetActive(false);

		// With no store pack to offer, the flow falls back to the main menu.
		string topPackName = Global.UpsellHelper.GetTopPriorityStorePackName();
		if (string.IsNullOrEmpty(topPackName))
		{
			FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU");
		}
		else
		{
			GenericFunctions.ShowStore(topPackName, ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera,
				ToolProvider.GetGameUIController().TrayTabsController.gameObject, true);
		}
    }

	/// <summary>
	/// Raises the ftux payoff showcase complete event.
	/// </summary>
	/// <param name="showcaseItemId">Showcase item identifier.</param>
	private void OnFtuxPayoffShowcaseComplete(string showcaseItemId)
	{
		// Touches stay off until CollectGearDone turns them back on at the end of this method.
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

		// Reset the gear count
		m_CollectedGears = 0;
		m_GearsCollectedConfirmed = 0;

		(FlowManager.Instance.CurrentView as BuilderView).OnComingBackFromCollectionScene(m_FtuxPayoffSkin.ShowcasedObject);
		ToolProvider.GetGameUIController().GearPanel.InstantiateBag(true);
		CollectGearDone();
	}

	/// <summary>
	/// Plays to panel animation.
	/// </summary>
	private void PlayToPanelAnimation()
	{
		if(m_GearToPanelAnimation != null)
		{
			m_GearToPanelAnimation.Kill(false);
		}

		if(m_GearToPanelRotationAnimation != null)
		{
			m_GearToPanelRotationAnimation.Kill(false);
		}

		if(m_GearToPanelScaleAnimation != null)
		{
			m_GearToPanelScaleAnimation.Kill(false);
		}

		// Stop particles
		StopParticleSystem();

		GameObject gearForAnim = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;
		// Anchors are zero-based, so with 3 gears needed the third gear flies to anchor 2.
		// m_CollectedGears is at least 1 here because StartGearCollection incremented it.
		Transform gearAnchor = ToolProvider.GetGameUIController().GearPanel.GetGearAnchor(m_CollectedGears - 1);

		m_GearToPanelAnimation = gearForAnim.transform.DOMove(gearAnchor.position, GEAR_TO_PANEL_MAIN_ANIMATION_DURATION);
		m_GearToPanelRotationAnimation = gearForAnim.transform.DORotate(gearAnchor.localEulerAngles, GEAR_TO_PANEL_MAIN_ANIMATION_DURATION, RotateMode.Fast);
		m_GearToPanelScaleAnimation = gearForAnim.transform.DOScale(gearAnchor.lossyScale, GEAR_TO_PANEL_MAIN_ANIMATION_DURATION);

		// Example with 3 needed: the first gear leaves 2, the second leaves 1 and the last leaves
		// 0. The first-run voice line is therefore tied to the first gear only.
		int numActiveGearsLeft = m_NeededGears - m_CollectedGears;

		bool ftuxPlayedVO = false;
		// FTUX VO for 1st gear anim
		if (numActiveGearsLeft == 2 && !SaveManager.Instance.Load("FTUX_COMPLETED", false))
		{
			ftuxPlayedVO = true;
			VOController.PlayVoiceOver("FTUX_1ST_GEAR_COLLECTED_SEQUENCE");
		}
		// "X gears left to collect"
		else if (numActiveGearsLeft > 0)
		{
			VOController.PlayGearsStillNeededVO(numActiveGearsLeft);
		}
		else if(Global.UpsellHelper.IsInUpsell)
		{
			VOController.StopAllVoiceOvers();
			VOController.PlayVoiceOver("COLLECTION_UPSELL_BLOCKER_SEQUENCE");
		}

		if (ftuxPlayedVO)
		{
			float voTimeLeft = VOController.GetClipLength("FTUX_1ST_GEAR_COLLECTED_SEQUENCE");
			if(!AudioManager.Instance.IsVOEnabled)
			{
				// With voice-overs disabled the clip length is ignored, so the fixed 1.5 s wait is
				// used instead.
				voTimeLeft = POST_GEAR_TO_PANEL_ANIMATED_WAIT_TIME;
			}
			StartCoroutine(MoveToGearPanelWithDelay(voTimeLeft));
		}
		else
		{
			// Clean up and hide the active gear
			m_GearToPanelAnimation.OnComplete(MoveToGearPannel);
		}
	}

	/// <summary>
	/// Waits for the given amount of time before moving to the gear panel.
	/// </summary>
	/// <returns>The to gear panel with delay.</returns>
	/// <param name="time">Time.</param>
	private IEnumerator MoveToGearPanelWithDelay(float time)
	{
		// The countdown only advances while a PauseManager exists and play is not paused. The bag
		// shake is requested again on every frame until the wait ends.
		while(time > 0)
		{
			if(!PauseManager.IsInstanceNull && !PauseManager.Instance.IsPaused)
			{
				time -= Time.deltaTime;
			}
			ToolProvider.GetGameUIController().GearPanel.StartBagShakeSequence(false);
			yield return null;
		}

		ToolProvider.GetGameUIController().GearPanel.StopBagShakeSequence(false, true);

		MoveToGearPannel();

		AudioManager.Instance.PlaySFX("TRSB_FTUX_GearShineTray");
	}

	/// <summary>
	/// Moves to gear pannel.
	/// </summary>
	private void MoveToGearPannel()
	{
		ToolProvider.GetGameUIController().GearPanel.UpdateIcons();

		// Clean up and hide the active gear
		GameObject gearForAnim = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;
		gearForAnim.SetActive(false);

		// Depending on the number of gears collected, this is the first, second or last gear we are adding to the panel
		if(m_CollectedGears == 1)
		{
			// The first gear gets the longer 1.5 s wait and later gears get 1.0 s before m_OnDone
			// fires.
			m_EndGearToPanelAnimation.Start(POST_GEAR_TO_PANEL_ANIMATED_WAIT_TIME);
		}
		else
		{
			m_EndGearToPanelAnimation.Start(POST_GEAR_TO_PANEL_NON_ANIMATED_WAIT_TIME);
		}

		// The last gear hands over to the payoff sequence instead of ending the collection.
		// Assigning m_OnDone replaces any earlier handler, so only one of the two ever runs.
		if(m_CollectedGears == m_NeededGears)
		{
			ToolProvider.GetGameUIController().GearPanel.OnGearAnchored(GearsNeeded - 1);
			m_EndGearToPanelAnimation.m_OnDone = StartPayoffSequence;
		}
		else
		{
			ToolProvider.GetGameUIController().GearPanel.OnGearAnchored(m_CollectedGears - 1);
			m_EndGearToPanelAnimation.m_OnDone = CollectGearDone;
		}
	}

	/// <summary>
	/// Collect done
	/// </summary>
	private void CollectGearDone()
	{
		Global.UpsellHelper.IsPlayingGearCollectionSequence = false;
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
		ToolProvider.GetGameUIController().TriggerPayoffUI(false);

		ResetGearController();

		if(m_OnCollectionSequenceDone != null)
		{
			m_OnCollectionSequenceDone();
		}

		// An interstitial is requested each time a collection sequence ends through this method.
		TelraTia.IxteLio.Marketing.ShowInterstitial("ActivityGear");
	}
}
