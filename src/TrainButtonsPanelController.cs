/*
 * Manages the row of train buttons and the tap hints that point players at them. UpdateTrainPanels
 * assigns train ids to buttons by index, opens or closes each button and subscribes to its clicks.
 * Each click is rebroadcast to observers as a "ButtonPressed" notification carrying the train id.
 * A single Timer, ticked in Update, schedules hints: 5 seconds after trains are listed, and 60
 * seconds after the panel opens or a hint plays. When the timer expires, OnTapHintWaitTimerDone
 * picks a random train and plays its hint, which restarts the 60-second wait. Initialize must run
 * before hints can play or stop, since it creates the TapHint instance.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TrainButtonsPanelController : SubjectObserver {
	public const string BUTTON_PRESSED_KEY = "ButtonPressed";
	
	private const string TAP_HINT_PATH = "Prefabs/Hints/TapHint";
	private const float FIRST_HINT_WAIT_TIME = 5.0f;					//Set to 5 seconds
	private const float OTHER_HINT_WAIT_TIME = 60.0f;
	private static readonly Vector3 BIG_HINT_MAX_SIZE = new Vector3(12, 12, 1);
	private const float PANEL_HIDE_ANIMATION_DURATION = 1.0f;
	private const float BIG_HINT_DURATION = 1.5f;
	private const float Y_OffsetBuilderModeIPad = -112.0f;

	[SerializeField]
	private UIPanel m_PanelController = null;

	[Header("Hint Component")]
	[SerializeField]
	private Transform m_BigHint = null;			//BIG hint for the start of the game or when build mode gets the hint back
	private TapHint m_TapHint = null;

	private DG.Tweening.Tweener m_BigHintTweener = null;

	private float m_InitialLocalY;

	[Header("Components")]
	[SerializeField]
	private List<TrainButtonsPanel> m_TrainButtonPanels = new List<TrainButtonsPanel>();

	private Timer m_TapHintWaitTimer = new Timer(0);

	public float AnimationDuration {
		get { 
			// Reports zero when the panel is already hidden, so a caller waiting on a close does
			// not wait a full second for a panel that will not animate.
			return m_PanelController.IsHidden?0.0f:PANEL_HIDE_ANIMATION_DURATION;
		}
	}

	protected override void Start() {
		base.Start();

		m_BigHint.gameObject.SetActive(false);
		// The Y is captured before any offset, so SetTrainButtonsToOffset and ResetButtonsPosition
		// both work from the same base and never stack offsets.
		m_InitialLocalY = transform.localPosition.y;
		SetTrainButtonsToOffset();
	}

	protected void Update() {
		m_TapHintWaitTimer.Update();
	}

	protected override void OnDestroy() {
		if(m_TrainButtonPanels != null) {
			m_TrainButtonPanels.Clear();
			m_TrainButtonPanels = null;
		}

		m_TapHintWaitTimer.Stop();
		// Clearing m_OnDone keeps the stopped timer from calling back into this destroyed object.
		m_TapHintWaitTimer.m_OnDone = null;

		base.OnDestroy();
	}

	public void Initialize() {
		m_TapHint = GameObject.Instantiate(Resources.Load<TapHint>(TAP_HINT_PATH));
		m_TapHint.transform.SetParent(transform, false);
		m_TapHint.transform.Reset();

		for(int i = 0; i < m_TrainButtonPanels.Count; i++) {
			m_TrainButtonPanels[i].Initialize();
		}

		// Opening the panel also starts the 60-second hint wait.
		OpenPanel();
	}
	
	public void SetSelectedButton(GameEnums.eEngineId trainId) {
		for(int i = 0; i < m_TrainButtonPanels.Count; i++) {
			// A NONE id matches no button, so passing it deselects every button.
			if(m_TrainButtonPanels[i].TrainId == trainId &&
				trainId != GameEnums.eEngineId.NONE) {
				m_TrainButtonPanels[i].SetSelectedStatus(true);
			}
			else {
				m_TrainButtonPanels[i].SetSelectedStatus(false);
			}
		}
	}

	public void UpdateTrainPanels(List<GameEnums.eEngineId> trainIds) {
		UpdateTrainButtonPanels(trainIds);
	}
	
	public void ClosePanel() {
		m_PanelController.Hide(PANEL_HIDE_ANIMATION_DURATION);
		// Any big or tap hint in progress is ended along with the panel hiding over one second.
		StopHint();
		m_TapHintWaitTimer.Reset();
	}
	
	public void OpenPanel() {
		m_PanelController.Show();
		m_TapHintWaitTimer.Stop();
		m_TapHintWaitTimer.IsHandlingPauseManager = true;
		// Stopping before reassigning and starting replaces a wait that is already running instead
		// of leaving it to fire.
		m_TapHintWaitTimer.m_OnDone = OnTapHintWaitTimerDone;
		m_TapHintWaitTimer.Start(OTHER_HINT_WAIT_TIME);
	}

	public void PlayButtonHint(GameEnums.eEngineId trainId) {
		for(int i = 0; i < m_TrainButtonPanels.Count; i++) {
			if(m_TrainButtonPanels[i].TrainId == trainId) {
				PlayTapHint(m_TrainButtonPanels[i]);
				// Only the first button holding this id gets the hint.
				break;
			}
		}
	}

	public void StopHint() {
		if(m_BigHintTweener != null) {
			m_BigHintTweener.Kill();
			m_BigHintTweener = null;
		}

		m_BigHint.localScale = Vector3.zero;
		m_BigHint.gameObject.SetActive(false);

		m_TapHint.StopHint();
	}

	public void ReadyPanelForDriverMode() {
		ResetButtonsPosition();
	}

	public void ReadyPanelForBuilderMode() {
		SetTrainButtonsToOffset();
	}

	private void UpdateTrainButtonPanels(List<GameEnums.eEngineId> trainIds) {
		bool isTrainsInTheList = false;

		for(int i = 0; i < m_TrainButtonPanels.Count; i++) {
			// Ids map to buttons by index. With three buttons and ids [A, B], buttons 0 and 1 show
			// A and B and button 2 closes, while ids past the last button get no button.
			if(trainIds.Count > i ) {
				m_TrainButtonPanels[i].SetTrainId(trainIds[i]);
				m_TrainButtonPanels[i].OpenPanel();
				// Removing before adding keeps one subscription however often the list is updated.
				m_TrainButtonPanels[i].m_OnTrainButtonClicked -= OnTrainButtonClicked;
				m_TrainButtonPanels[i].m_OnTrainButtonClicked += OnTrainButtonClicked;
				isTrainsInTheList = true;
			}
			else {
				m_TrainButtonPanels[i].ClosePanel();
				m_TrainButtonPanels[i].m_OnTrainButtonClicked -= OnTrainButtonClicked;
			}
		}

		// A shorter 5-second wait follows a non-empty list so the first hint comes soon after
		// trains appear, and an empty list leaves the timer as it was.
		if(isTrainsInTheList) {
			m_TapHintWaitTimer.Stop();
			m_TapHintWaitTimer.IsHandlingPauseManager = true;
			m_TapHintWaitTimer.m_OnDone = OnTapHintWaitTimerDone;
			m_TapHintWaitTimer.Start(FIRST_HINT_WAIT_TIME);
		}
	}

	private void OnTrainButtonClicked(GameEnums.eEngineId trainId) {
		// Clicks are dropped while FlowManager reports busy.
		if(FlowManager.Instance.IsBusy) {
			return;
		}

		sNotification customNotification = new sNotification();
		customNotification.Key = BUTTON_PRESSED_KEY;
		customNotification.args = new object[]{ trainId };

		NotifyObservers(customNotification);
	}

	private void PlayTapHint(TrainButtonsPanel trainButtonPanel) {
		// Any running hint is stopped first, so only one button is hinted at a time.
		StopHint();

		//If the scene already destroyed, then do not proceed further
		//If panel is hidden, then do not proceed further
		if(ToolProvider.GetGameUIController() != null &&
			!m_PanelController.IsHidden) {
			if(ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE ||
				ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE) {
				// The hint sits 15 units toward negative Z from the button's world position.
				Vector3 hintOffset = Vector3.forward * -15;
				m_BigHint.position = trainButtonPanel.ButtonTransform.position + hintOffset;
				m_TapHint.transform.position = trainButtonPanel.ButtonTransform.position + hintOffset;

				if(ToolProvider.GetBuilderModeFtuxController() != null &&
					ToolProvider.GetBuilderModeFtuxController().FtuxActivated) {
					// During the first-time flow a big hint shrinks from scale 12 to 0 over 1.5
					// seconds and then the small tap hint starts; otherwise the tap hint starts at
					// once.
					m_BigHint.localScale = BIG_HINT_MAX_SIZE;
					m_BigHint.gameObject.SetActive(true);

					m_BigHintTweener = m_BigHint.DOScale(Vector3.zero, BIG_HINT_DURATION).OnComplete(()=>{ 
						m_BigHint.gameObject.SetActive(false);
						m_TapHint.StartHint();
					});
				}
				else {
					m_BigHint.gameObject.SetActive(false);
					m_TapHint.StartHint();
				}
			}
		}

		// The 60-second wait restarts even when no hint was shown because the panel was hidden or
		// the mode did not match, so hints keep being retried once a minute.
		m_TapHintWaitTimer.Stop();
		m_TapHintWaitTimer.IsHandlingPauseManager = true;
		m_TapHintWaitTimer.m_OnDone = OnTapHintWaitTimerDone;
		m_TapHintWaitTimer.Start(OTHER_HINT_WAIT_TIME);
	}

	private void OnTapHintWaitTimerDone() {	
		// Hints come only in build mode, outside the first-time flow, with at least one engine on
		// the track.
		if(ToolProvider.GetCurrentBuilderMode() != null &&
			ToolProvider.GetCurrentBuilderMode().TrainController != null &&
			ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds.Count > 0 &&
			ToolProvider.GetBuilderModeFtuxController() != null &&
			!ToolProvider.GetBuilderModeFtuxController().FtuxActivated &&
			ToolProvider.GetGameUIController() != null &&
			ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE) {
			// Random.Range with int arguments excludes the upper bound.
			int randomNumber = Random.Range(0, ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds.Count);
			PlayButtonHint(ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnGridIds[randomNumber]);
		}
	}

	private void SetTrainButtonsToOffset() {
		if(HardwareManager.Instance.ScreenRatio >= BIG_HINT_DURATION) {
			// The -112 offset is applied to the stored initial Y, so calling this twice still
			// lands at the same height.
			transform.localPosition = new Vector3(transform.localPosition.x, m_InitialLocalY + Y_OffsetBuilderModeIPad, transform.localPosition.z);
		}
	}

	private void ResetButtonsPosition() {
		// Restores the Y recorded in Start, undoing the builder offset.
		transform.localPosition = new Vector3(transform.localPosition.x, m_InitialLocalY, transform.localPosition.z);
	}
}
