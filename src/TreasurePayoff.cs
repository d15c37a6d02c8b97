/*
 * Runs two animated chest sequences on a separate payoff camera: a showcase intro that pops a
 * chest in at screen center and sends it into the world, and a payoff that brings a found chest to
 * the center, opens it and flies its gear into the UI gear panel. Both hide the "Treasure" layer
 * from the AR camera and draw it on the payoff camera, then swap it back when they finish. Each
 * step starts the next through DOTween completion callbacks, Timer callbacks ticked in Update, or
 * events on the treasure and on the dark fader of TreasureHuntController, and each event handler
 * unsubscribes itself. Init must run before either entry point.
 */
using System;
using System.Collections;
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using DG.Tweening;
using UnityEngine;

public class TreasurePayoff : MonoBehaviour
{
	/// <summary>
	/// Shared by the move, rotate and scale tweens in MoveTreasureToCenter. The 1.5 second camera
	/// zoom outlasts them, so the squash that its completion triggers starts only after the chest
	/// has settled.
	/// </summary>
	protected const float MOVE_TO_CENTER_DURATION = 0.75f;

	protected const float CAMERA_ZOOM_DURATION = 1.5f;

	protected const string TREASURE_PAYOFF_LAYER_NAME = "TreasurePayoff";

	protected const string TREASURE_NORMAL_LAYER_NAME = "Treasure";

	/// <summary>
	/// Squash and stretch scales played in order, pushing x and y in opposite directions while z
	/// stays at 1.
	/// </summary>
	protected readonly Vector3 SQUASH_VALUE = new Vector3(1.4f, 0.6f, 1f);

	protected readonly Vector3 STRETCH_VALUE = new Vector3(0.5f, 1.5f, 1f);

	protected readonly Vector3 SQUASH_VALUE_B = new Vector3(1.1f, 0.9f, 1f);

	protected readonly Vector3 STRETCH_VALUE_B = new Vector3(0.9f, 1.1f, 1f);

	protected readonly Vector3 APPEARANCE_PARTICLES_ANGLE_OFFSET = new Vector3(270f, 180f, 0f);

	protected readonly Vector3 DISAPPEARANCE_PARTICLES_ANGLE_OFFSET = new Vector3(270f, 180f, 0f);

	/// <summary>
	/// Invoked only on the path where the gear panel is still incomplete; cleared in OnDestroy.
	/// </summary>
	public Action m_OnPayoffDone;

	[SerializeField]
	protected Transform m_TreasureInScreenCenterAnchor;

	[SerializeField]
	protected Transform m_IntroTreasureInScreenCenterAnchor;

	[SerializeField]
	protected Camera m_PayoffCamera;

	[SerializeField]
	protected Camera m_ARCamera;

	[SerializeField]
	protected ARCameraWorldScale m_PayoffCameraWorldScale;

	[SerializeField]
	protected ARCameraWorldScale m_ARCameraWorldScale;

	[SerializeField]
	protected ParticleSystem m_AppearParticles;

	[SerializeField]
	protected ParticleSystem m_DiseappearParticles;

	[SerializeField]
	protected ARIpadHint m_ARIpadHint;

	[SerializeField]
	protected ParticleSystem m_DiseappearSparksParticles;

	protected TreasureHuntController m_TreasureHuntController;

	/// <summary>
	/// Non-null from StartPayoff until OnPayoffDoneGearPanelIncomplete clears it; IsPlayingPayoff
	/// reads it.
	/// </summary>
	protected Treasure m_Treasure;

	protected Treasure m_ShowCaseTreasure;

	protected Action m_OnIntroEnded;

	/// <summary>
	/// These timers only advance while Update ticks them.
	/// </summary>
	private Timer m_EndGearToPanelAnimation = new Timer(1.5f);

	private Timer m_IntroTimer = new Timer(6f);

	private Timer m_StartIntroSequenceTimer = new Timer(1f);

	public bool IsPlayingPayoff
	{
		get
		{
			return m_Treasure != null;
		}
	}

	protected void OnDestroy()
	{
		m_OnPayoffDone = null;
	}

	protected void Update()
	{
		m_EndGearToPanelAnimation.Update();
		m_IntroTimer.Update();
		m_StartIntroSequenceTimer.Update();
	}

	/// <summary>
	/// When a FlowManager exists, the payoff camera and its world scale are turned off, with
	/// automatic scaling off, until a sequence enables them.
	/// </summary>
	public void Init(TreasureHuntController treasureHuntController)
	{
		m_TreasureHuntController = treasureHuntController;
		if (!FlowManager.IsInstanceNull)
		{
			m_PayoffCamera.enabled = false;
			m_PayoffCameraWorldScale.Init(ARController.Instance.ARToolsController.ARHitController.HitTransform);
			m_PayoffCameraWorldScale.IsScalingAutomatically = false;
			m_PayoffCameraWorldScale.enabled = false;
		}
		m_ARIpadHint.Initialize(OnIPadHintDone);
	}

	public void StartChestIntro(Treasure showCaseTreasure, Action onIntroEnded)
	{
		int mode;
		// Telemetry reports "Freeform" when the builder mode ID parses as an integer, for example
		// "3", and "Blueprint" otherwise; the item ID is empty when no grid object is chosen.
		string item_id = ((!(m_TreasureHuntController.ChosenGridObject == null)) ? m_TreasureHuntController.ChosenGridObject.ObjectID : string.Empty);
		Telemetry.AR_Chest_Presented((!int.TryParse(ToolProvider.GetCurrentBuilderMode().ID, out mode)) ? "Blueprint" : "Freeform", item_id);
		showCaseTreasure.ActivateInBuilderMode(null);
		m_ShowCaseTreasure = showCaseTreasure;
		m_OnIntroEnded = onIntroEnded;
		m_PayoffCamera.enabled = true;
		m_PayoffCameraWorldScale.enabled = true;
		m_PayoffCameraWorldScale.WorldScale = 1f;
		if (m_ARCamera != null)
		{
			// Clearing bit 1 << layer takes the Treasure layer out of the AR camera's mask, so
			// only the payoff camera draws the chest.
			m_ARCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Treasure"));
		}
		m_PayoffCamera.cullingMask |= 1 << LayerMask.NameToLayer("Treasure");
		showCaseTreasure.transform.parent = m_IntroTreasureInScreenCenterAnchor;
		showCaseTreasure.transform.localEulerAngles = Vector3.zero;
		showCaseTreasure.transform.localPosition = Vector3.zero;
		// The chest waits at zero scale on the intro anchor until the timer below calls
		// StartIntroSequence.
		showCaseTreasure.transform.localScale = Vector3.zero;
		m_StartIntroSequenceTimer.m_OnDone = StartIntroSequence;
		m_StartIntroSequenceTimer.IsHandlingPauseManager = true;
		m_StartIntroSequenceTimer.Start();
		m_TreasureHuntController.ShowDarkFader();
	}

	/// <summary>
	/// Stops the train, cancels and blocks touches, and counts the gear before any animation.
	/// GearsCollectedConfirmed is only updated when the count has not reached GearsNeeded; with 3
	/// needed, going from 1 to 2 confirms 2, but going from 2 to 3 leaves it unchanged.
	/// </summary>
	public void StartPayoff(Treasure foundTreasure)
	{
		m_Treasure = foundTreasure;
		if (ToolProvider.GetCurrentBuilderMode() != null)
		{
			GearController gearController = ToolProvider.GetCurrentBuilderMode().GearController;
			SingletonComponent<TouchManager>.Instance.CancelAllTouches();
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
			gearController.CanForceSpawn = false;
			gearController.SpeedOnCollect = ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed;
			ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0f);
			gearController.CollectedGears++;
			if (gearController.CollectedGears != gearController.GearsNeeded)
			{
				gearController.GearsCollectedConfirmed = gearController.CollectedGears;
			}
		}
		if (!ARController.IsInstanceNull && ARController.Instance.ARUIController != null)
		{
			ARController.Instance.ARUIController.OnPayoffStart();
		}
		if (m_ARCamera != null)
		{
			m_ARCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Treasure"));
		}
		m_PayoffCamera.cullingMask |= 1 << LayerMask.NameToLayer("Treasure");
		m_PayoffCamera.enabled = true;
		if (m_PayoffCameraWorldScale != null)
		{
			m_PayoffCameraWorldScale.enabled = true;
			if (m_ARCamera != null)
			{
				// The payoff camera starts at the AR camera's world scale, and
				// MoveTreasureToCenter then tweens it to 1 so the view zooms smoothly.
				m_PayoffCameraWorldScale.WorldScale = m_ARCameraWorldScale.WorldScale;
			}
		}
		m_Treasure.OnFound();
		MoveTreasureToCenter();
		m_Treasure.SetVisualStatus(true, false);
		this.StartStoppableCoroutine(PlayTreasureFoundVO(), true);
		AudioManager.Instance.StopMusic();
		AudioManager.Instance.PlayMusicClipOnce("TM_Gear_Collection_Payoff");
		AudioManager.Instance.PlaySFX("TRSB_AR_ChestTap");
	}

	protected void StartIntroSequence()
	{
		if (m_AppearParticles != null)
		{
			m_AppearParticles.transform.parent = m_TreasureInScreenCenterAnchor;
			m_AppearParticles.transform.localPosition = Vector3.zero;
			m_AppearParticles.transform.localEulerAngles = APPEARANCE_PARTICLES_ANGLE_OFFSET;
			m_AppearParticles.Play();
		}
		AudioManager.Instance.PlaySFX("TRSB_AR_ChestIN");
		AudioManager.Instance.PlayMusicClipOnce("TM_AR_ChestIN_Jingle");
		Sequence s = DOTween.Sequence();
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.3f).SetDelay(0.25f));
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.3f));
		// After a 0.25 second delay the chest grows to 1.3, dips to 0.8 and settles at 1, each
		// step taking 0.3 seconds, and then MoveChestIntoWorld runs.
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f).OnComplete(MoveChestIntoWorld));
	}

	protected void MoveChestIntoWorld()
	{
		Vector3 apexPoint = m_ShowCaseTreasure.transform.position + new Vector3(0f, 0.5f, 0f);
		Vector3 endPoint = m_ShowCaseTreasure.transform.position + new Vector3(0f, 0.1f, 0f);
		Sequence s = DOTween.Sequence();
		// The chest shrinks to zero over 1 second while the joined move tweens carry it toward
		// points 0.5 and 0.1 above where it started; OnChestInWorld runs when the whole sequence
		// completes.
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(0f, 0f, 0f), 1f).SetDelay(0.25f).SetEase(Ease.InQuad));
		s.Join(m_ShowCaseTreasure.transform.DOMove(apexPoint, 0.5f).SetEase(Ease.InQuad));
		s.Join(m_ShowCaseTreasure.transform.DOMove(endPoint, 0.5f).SetEase(Ease.Linear));
		s.OnComplete(OnChestInWorld);
	}

	protected void OnChestInWorld()
	{
		// The sparks only play when the chest has a center anchor to place them at.
		if (m_ShowCaseTreasure.CenterAnchor != null)
		{
			m_DiseappearSparksParticles.transform.position = m_ShowCaseTreasure.CenterAnchor.position;
			m_DiseappearSparksParticles.Play();
		}
		m_IntroTimer.m_OnDone = PlayIPadHint;
		m_IntroTimer.IsHandlingPauseManager = true;
		// A duration of 1 is passed here instead of relying on the 6 given to the timer at
		// construction.
		m_IntroTimer.Start(1f);
	}

	protected void PlayIPadHint()
	{
		m_ARIpadHint.PlayHint();
	}

	/// <summary>
	/// Called by the hint through the callback registered in Init. OnIntroEnded is subscribed
	/// before the fader is hidden, so the intro ends once the fade out has finished.
	/// </summary>
	protected void OnIPadHintDone()
	{
		m_TreasureHuntController.m_OnDarkFaderHidden += OnIntroEnded;
		m_TreasureHuntController.HideDarkFader();
	}

	/// <summary>
	/// Alternative ending: the chest bounces and shrinks to zero while the disappear particles
	/// play, and the intro timer then calls OnIntroEnded.
	/// </summary>
	protected void EndIntroSequence()
	{
		Sequence s = DOTween.Sequence();
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.3f).SetDelay(0.25f));
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.3f));
		s.Append(m_ShowCaseTreasure.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f));
		s.Append(m_ShowCaseTreasure.transform.DOScale(Vector3.zero, 0.3f));
		if (m_DiseappearParticles != null)
		{
			m_DiseappearParticles.transform.parent = m_TreasureInScreenCenterAnchor;
			m_DiseappearParticles.transform.localPosition = Vector3.zero;
			m_DiseappearParticles.transform.localEulerAngles = DISAPPEARANCE_PARTICLES_ANGLE_OFFSET;
			m_DiseappearParticles.Play();
		}
		AudioManager.Instance.PlaySFX("TRSB_AR_ChestOUT");
		m_IntroTimer.m_OnDone = OnIntroEnded;
		m_IntroTimer.IsHandlingPauseManager = true;
		m_IntroTimer.Start();
	}

	protected void HideDarkFader()
	{
		m_TreasureHuntController.HideDarkFader();
	}

	/// <summary>
	/// Undoes the intro's setup: it unsubscribes from the fader, turns off the payoff camera and
	/// its scaling, gives the Treasure layer back to the AR camera, and then notifies the caller.
	/// </summary>
	protected void OnIntroEnded()
	{
		m_TreasureHuntController.m_OnDarkFaderHidden -= OnIntroEnded;
		m_PayoffCamera.enabled = false;
		m_PayoffCameraWorldScale.enabled = false;
		m_IntroTimer.m_OnDone = null;
		m_PayoffCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Treasure"));
		if (m_ARCamera != null)
		{
			m_ARCamera.cullingMask |= 1 << LayerMask.NameToLayer("Treasure");
		}
		if (m_OnIntroEnded != null)
		{
			m_OnIntroEnded();
		}
	}

	protected void MoveTreasureToCenter()
	{
		// After reparenting, the local tweens toward zero position, zero rotation and unit scale
		// center the chest on the anchor.
		m_Treasure.transform.parent = m_TreasureInScreenCenterAnchor;
		m_Treasure.transform.DOLocalMove(Vector3.zero, MOVE_TO_CENTER_DURATION).SetEase(Ease.InOutQuad);
		m_Treasure.transform.DOLocalRotate(Vector3.zero, MOVE_TO_CENTER_DURATION).SetEase(Ease.InOutQuad);
		m_Treasure.transform.DOScale(Vector3.one, MOVE_TO_CENTER_DURATION).SetEase(Ease.InOutQuad);
		DOTween.To(() => m_PayoffCameraWorldScale.WorldScale, delegate(float x)
		{
			m_PayoffCameraWorldScale.WorldScale = x;
		}, 1f, CAMERA_ZOOM_DURATION).SetEase(Ease.InOutQuad).OnComplete(DoTreasureSquashAndStretch);
	}

	protected void DoTreasureSquashAndStretch()
	{
		m_TreasureHuntController.ShowDarkFader();
		m_Treasure.transform.DOScale(SQUASH_VALUE, 0.2f).SetEase(Ease.InQuad).OnComplete(OnTreasureReadyForPayoff);
	}

	/// <summary>
	/// The gear is shown inside before opening, and a 0.9 second stretch wobble plays. The opened
	/// handler is subscribed before Open, so a completion that fires right away is not missed.
	/// </summary>
	protected void OnTreasureReadyForPayoff()
	{
		m_Treasure.ShowGearInside();
		Sequence s = DOTween.Sequence();
		s.Append(m_Treasure.transform.DOScale(STRETCH_VALUE, 0.2f).SetEase(Ease.Linear));
		s.Append(m_Treasure.transform.DOScale(SQUASH_VALUE_B, 0.2f).SetEase(Ease.Linear));
		s.Append(m_Treasure.transform.DOScale(STRETCH_VALUE_B, 0.2f).SetEase(Ease.Linear));
		s.Append(m_Treasure.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear));
		s.Play();
		m_Treasure.m_OnTreasureOpened += OnTreasureOpened;
		m_Treasure.Open();
		AudioManager.Instance.PlaySFX("TRSB_AR_ChestOpens");
	}

	protected void OnTreasureOpened()
	{
		m_Treasure.m_OnTreasureOpened -= OnTreasureOpened;
		m_Treasure.m_OnGearMovedOutsideDone += OnGearMovedOutside;
		m_Treasure.MoveGearOutside();
	}

	protected void OnGearMovedOutside()
	{
		m_Treasure.m_OnGearMovedOutsideDone -= OnGearMovedOutside;
		MoveGearForAnimToCenter();
	}

	/// <summary>
	/// The gear is mapped from the payoff camera's viewport into the GUI camera's world, so the UI
	/// copy appears where the chest's gear sat on screen; the chest's own gear is then hidden. The
	/// rotation sequence runs for 3 seconds in total and then calls MoveGearToGearPanel. Alongside
	/// it, the gear moves to the GUI camera's x and y at a z of -600 and scales to 800 over 2.5
	/// seconds.
	/// </summary>
	private void MoveGearForAnimToCenter()
	{
		ToolProvider.GetGameUIController().GearPanel.SlideIn();
		GameObject gearObject = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;
		Vector3 v = m_PayoffCamera.WorldToViewportPoint(m_Treasure.Gear.transform.position);
		Vector3 localPointInTarget = CameraManager.Instance.GUICamera.ViewportToWorldPoint(v);
		gearObject.transform.position = localPointInTarget + new Vector3(11.98463f, 5.78306f, -12.40183f);
		gearObject.transform.eulerAngles = new Vector3(65f, 180f, 0f);
		gearObject.transform.SetLossyScale(new Vector3(471.6f, 471.6f, 471.6f));
		gearObject.gameObject.SetActive(true);
		m_Treasure.HideGear();
		Vector3 toVector = new Vector3(90f, gearObject.transform.rotation.y, gearObject.transform.rotation.z);
		Sequence s = DOTween.Sequence();
		s.Append(gearObject.transform.DOLocalRotate(GearController.ROTATE_TO_CENTER_VECTOR, 2.5f, RotateMode.LocalAxisAdd).SetEase(Ease.InQuad));
		s.Append(gearObject.transform.DORotate(toVector, 0.5f).SetEase(Ease.OutQuad));
		s.OnComplete(MoveGearToGearPanel);
		s.Play();
		Vector3 endPosition = new Vector3(CameraManager.Instance.GUICamera.transform.position.x, CameraManager.Instance.GUICamera.transform.position.y, -600f);
		gearObject.transform.DOMove(endPosition, 2.5f).SetEase(Ease.InOutQuad);
		gearObject.transform.DOScale(800f, 2.5f).SetEase(Ease.InOutQuad);
	}

	protected void MoveGearToGearPanel()
	{
		ScaleDownTreasure();
		GearController gearController = ToolProvider.GetCurrentBuilderMode().GearController;
		GameObject gearObject = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;
		// The anchor index is zero-based, so the second gear collected goes to anchor 1.
		Transform gearAnchor = ToolProvider.GetGameUIController().GearPanel.GetGearAnchor(gearController.CollectedGears - 1);
		gearObject.transform.DOMove(gearAnchor.position, 0.9f).OnComplete(OnGearMovedToPanel);
		gearObject.transform.DORotate(gearAnchor.localEulerAngles, 0.9f);
		gearObject.transform.DOScale(gearAnchor.lossyScale, 0.9f);
		AudioManager.Instance.PlaySFX("TRSB_Gear_InPlace");
		// Gears still needed: a positive count plays the count line, and zero or less plays the
		// completion line.
		int voice = gearController.GearsNeeded - gearController.CollectedGears;
		if (voice > 0)
		{
			VOController.PlayGearsStillNeededVO(voice);
		}
		else if (voice <= 0)
		{
			VOController.PlayVoiceOver("PROGRESSION_COMPLETE");
		}
	}

	protected void ScaleDownTreasure()
	{
		m_Treasure.Close();
		m_Treasure.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InExpo);
	}

	/// <summary>
	/// Hides the animation gear, then waits for a 1.5 second timer before hiding the fader. The
	/// fader's hidden event then runs OnPayoffDoneCommon.
	/// </summary>
	protected void OnGearMovedToPanel()
	{
		GearController gearController = ToolProvider.GetCurrentBuilderMode().GearController;
		GearPanel gearPanel = ToolProvider.GetGameUIController().GearPanel;
		gearPanel.UpdateIcons();
		GameObject gearObject = ToolProvider.GetCurrentBuilderMode().GearSpawner.GearForAnim;
		gearObject.SetActive(false);
		m_TreasureHuntController.m_OnDarkFaderHidden += OnPayoffDoneCommon;
		m_EndGearToPanelAnimation.m_OnDone = HideDarkFader;
		m_EndGearToPanelAnimation.IsHandlingPauseManager = true;
		m_EndGearToPanelAnimation.Start();
		if (gearController.CollectedGears == gearController.GearsNeeded)
		{
			gearPanel.OnGearAnchored(gearController.GearsNeeded - 1);
		}
		else
		{
			gearPanel.OnGearAnchored(gearController.CollectedGears - 1);
		}
	}

	/// <summary>
	/// Restores the cameras and the layer masks, and returns the chest to TreasureHuntController
	/// with the Treasure layer set on every child. Its branch compares the counts after
	/// ResetGearController(true) has run.
	/// </summary>
	protected void OnPayoffDoneCommon()
	{
		m_TreasureHuntController.m_OnDarkFaderHidden -= OnPayoffDoneCommon;
		m_PayoffCamera.enabled = false;
		m_PayoffCameraWorldScale.enabled = false;
		m_PayoffCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Treasure"));
		m_ARCamera.cullingMask |= 1 << LayerMask.NameToLayer("Treasure");
		m_Treasure.transform.parent = m_TreasureHuntController.transform;
		GenericFunctions.SetLayerRecursively(m_Treasure.gameObject, LayerMask.NameToLayer("Treasure"));
		GearController gearController = ToolProvider.GetCurrentBuilderMode().GearController;
		gearController.ResetGearController(true);
		Global.ARHelper.CanSpawnARChest = false;
		if (gearController.CollectedGears == gearController.GearsNeeded)
		{
			OnPayoffDoneGearPanelComplete();
		}
		else
		{
			OnPayoffDoneGearPanelIncomplete();
		}
	}

	/// <summary>
	/// A full panel leaves AR mode for the builder and starts the gear controller's own payoff
	/// sequence.
	/// </summary>
	protected void OnPayoffDoneGearPanelComplete()
	{
		ToolProvider.GetGameUIController().GoToBuilderModeFromARMode();
		ToolProvider.GetCurrentBuilderMode().GearController.StartPayoffSequence();
	}

	/// <summary>
	/// Re-enables the touches that StartPayoff blocked and clears m_Treasure, which makes
	/// IsPlayingPayoff false before m_OnPayoffDone runs.
	/// </summary>
	protected void OnPayoffDoneGearPanelIncomplete()
	{
		ToolProvider.GetGameUIController().GearPanel.SlideOut();
		SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
		ARController.Instance.ARUIController.OnPayoffDone();
		m_Treasure = null;
		if (m_OnPayoffDone != null)
		{
			m_OnPayoffDone();
		}
	}

	/// <summary>
	/// Stops any voiceover that is playing, plays the found line, and after a 2 second scaled-time
	/// wait plays the gear collected line.
	/// </summary>
	protected IEnumerator PlayTreasureFoundVO()
	{
		VOController.StopCurrentVoiceOver();
		VOController.PlayVoiceOver("AR_HUNT_TREASURE_FOUND_RANDOM");
		yield return new WaitForSeconds(2f);
		VOController.PlayGearCollectedVO();
	}
}
