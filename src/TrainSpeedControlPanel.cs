/*
 * Shows the speed lever panel and keeps the train speed in step with the trains on the track.
 * Initialize subscribes this panel to the current builder mode's TrainController and adds the
 * builder camera as an observer of this panel. It opens the panel only after the first-time flow
 * in navigation mode, then sends "RestartInactivity" to observers. OnNotify sets the target speed
 * to 0 when the track empties and to 2 when trains are on it, and mirrors speed changes on the
 * lever visuals. OnDestroy undoes the registrations.
 */
using UnityEngine;

public class TrainSpeedControlPanel : SubjectObserver {
	[Header("Components")]
	[SerializeField]
	private UIPanel m_Panel = null;
	[SerializeField]
	private GameObject m_DisabledButton = null;
	[SerializeField]
	private GameObject m_VisualContainer = null;

	[SerializeField]
	protected SpeedLever m_SpeedLever = null;
	public SpeedLever SpeedLever { get { return m_SpeedLever; } }

	public float AnimationDuration {
		get {
			// Returns zero when hidden, so a caller does not wait for an animation that will not
			// play.
			return m_Panel.IsHidden?0:m_Panel.m_AnimationDuration;
		}
	}

	protected override void OnDestroy () {
		if(ToolProvider.GetCurrentBuilderMode() != null &&
			ToolProvider.GetCurrentBuilderMode().TrainController != null) {
			ToolProvider.GetCurrentBuilderMode().TrainController.UnregisterObserver(this);

			//Needs to check with the camera, because camera sends send the update mode command
			UnregisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
		}

		//Unregister all outdated observers
		ToolProvider.UnRegisterObserverFromAllBuilderModes(this);

		base.OnDestroy();
	}

	public void Initialize() {
		m_DisabledButton.SetActive(false);
		m_SpeedLever.Init();
		ToolProvider.GetCurrentBuilderMode().TrainController.RegisterObserver(this);

		//Needs to check with the camera, because camera sends send the update mode command
		RegisterObserver(ToolProvider.GetCurrentBuilderMode().BuilderCamera);
		
		//Update position
		if(SaveManager.Instance.Load("FTUX_COMPLETED", false) &&
			ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE) {
			OpenPanel();
		}
		else {
			ClosePanel();
		}

		TriggerPlayButtonLogic();
	}

	public void OpenPanel() {
		m_Panel.Show();

		// The lever stays inactive while the disabled overlay is showing.
		if(!m_DisabledButton.activeSelf) {
			m_SpeedLever.Activate();
		}
	}
	
	public void ClosePanel() {
		m_Panel.Hide();
		m_SpeedLever.Deactivate();
	}

	public void SetVisualActivationStatus(bool isActivate) {
		m_VisualContainer.gameObject.SetActive(isActivate);
	}

	public void SetDisableState(bool disabled) {
		// The overlay's active state is also what OpenPanel checks before activating the lever.
		m_DisabledButton.SetActive(disabled);

		if(disabled) {
			m_SpeedLever.Deactivate(true);
		}
		else {
			m_SpeedLever.Activate();
		}
	}

	public override void OnNotify (ISubject aSubject, object aArgs)
	{
		base.OnNotify(aSubject, aArgs);

		if(aSubject is TrainController) {
			// Notifications from TrainController carry an sNotification in aArgs.
			sNotification notification = (sNotification)aArgs;

			if(notification.Key == "TrainsOnTrackUpdated") {
				// An empty track sets the target speed to 0, and the lever is deactivated only
				// after the first-time flow and while the panel is hidden.
				if(ToolProvider.GetCurrentBuilderMode().TrainController.EnginesOnTrackIds.Count == 0) {
					ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0.0f);

					if(SaveManager.Instance.Load("FTUX_COMPLETED", false) &&
						m_Panel.IsHidden) {
						m_SpeedLever.Deactivate();
					}
				}
				else {
					// Any engine on the track sets the target speed to 2, and the lever becomes
					// active when the panel is visible after the first-time flow.
					ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2.0f);

					if(SaveManager.Instance.Load("FTUX_COMPLETED", false) &&
						!m_Panel.IsHidden) {
						m_SpeedLever.Activate();
					}
				}
			}
			else if(notification.Key == "TrainsSpeedChanged") {
				//Update visual
				float targetSpeed = (float)notification.args[0];
				// Only the visual changes here: any non-zero target speed shows as on.
				m_SpeedLever.UpdateVisualOnly(targetSpeed != 0.0f);
			}
		}
	}

	protected void TriggerPlayButtonLogic() {
		// The notification carries this panel as its single argument.
		NotifyObservers(new sNotification("RestartInactivity", new System.Object[]{this}));
	}
}
