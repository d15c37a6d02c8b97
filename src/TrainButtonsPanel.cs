/*
 * Drives one selectable train button: a controller assigns it a train id, opens or closes it, and
 * marks it selected, and a fired UIButton is passed on through m_OnTrainButtonClicked with that
 * id. Initialize must run first, since it records the container's resting position and scale and
 * the icon transform that SetSelectedStatus later restores and rescales. The button starts closed.
 * OpenPanel subscribes OnButtonFired once, and ClosePanel unsubscribes it, disables the UIButton
 * and clears the selected look.
 */
using UnityEngine;

public class TrainButtonsPanel : MonoBehaviour {
	public delegate void TrainButtonClicked(GameEnums.eEngineId trainId);
	public TrainButtonClicked m_OnTrainButtonClicked = null;

	private const string BUTTON_UP_SPRITE_NAME = "ViewButtonTab_Up";
	private const string BUTTON_DOWN_SPRITE_NAME = "ViewButtonTab_Down";
	/// <summary>
	/// A selected button shifts 40 units along X from the resting position captured in Initialize,
	/// and its icon drops from scale 60 to 55.
	/// </summary>
	private static readonly Vector3 SELECTED_LOCAL_POSITION_CHANGE = new Vector3(40, 0, 0);
	private static readonly Vector3 RENDER_TEXTURE_BUTTON_UP_SCALE = new Vector3(60, 60, 1);
	private static readonly Vector3 RENDER_TEXTURE_BUTTON_DOWN_SCALE = new Vector3(55, 55, 1);

	[Header("Components")]
	[SerializeField]
	private UIPanel m_Panel = null;
	[SerializeField]
	private UIButton m_UIButton = null;
	[SerializeField]
	private BudgeSprite m_BackgroundSprite = null;
	[SerializeField]
	private Renderer m_TrainIconRenderer = null;
	[SerializeField]
	private Transform m_VisualContainer = null;

	private GameEnums.eEngineId m_TrainId = GameEnums.eEngineId.NONE;
	public GameEnums.eEngineId TrainId { get { return m_TrainId; } }
	/// <summary>
	/// Exposes the icon renderer's transform so hints can be placed over this button.
	/// </summary>
	public Transform ButtonTransform { get { return m_TrainIconRenderer.transform; } }

	private Vector3 m_InitialLocalPosition = Vector3.zero;
	private Vector3 m_InitialLocalScale = Vector3.zero;
	private Transform m_IconTransform = null;

	void OnDestroy() {
		m_OnTrainButtonClicked = null;
	}

	public void Initialize() {
		m_InitialLocalPosition = m_VisualContainer.localPosition;
		m_InitialLocalScale = m_VisualContainer.localScale;
		m_IconTransform = m_UIButton.m_IconObject;

		ClosePanel();
	}

	public void SetTrainId(GameEnums.eEngineId newTrainId) {
		m_TrainId = newTrainId;
		// The icon shows the render texture the UI controller returns for this id, so the
		// projection for the id should exist before this runs.
		m_TrainIconRenderer.material.mainTexture = ToolProvider.GetGameUIController().GetTrainProjectionTexture(m_TrainId);
	}
	
	public void OpenPanel() {
		m_Panel.Show();

		SetTrainButton(true);
	}

	public void ClosePanel() {
		m_Panel.Hide();

		SetTrainButton(false);
	}

	public void SetSelectedStatus(bool isSelected) {
		if(isSelected) {
			m_VisualContainer.localPosition = m_InitialLocalPosition + SELECTED_LOCAL_POSITION_CHANGE;

			// Empty sprite names keep the UIButton from swapping sprites while the tab is held in
			// its down look, and the icon is detached from the button while this scale is forced.
			m_UIButton.m_ButtonUpSpriteName = string.Empty;
			m_UIButton.m_ButtonDownSpriteName = string.Empty;
			m_UIButton.SwitchSprite(BUTTON_DOWN_SPRITE_NAME);
			m_UIButton.m_IconObject = null;
			m_IconTransform.localScale = RENDER_TEXTURE_BUTTON_DOWN_SCALE;
		}
		else {
			m_VisualContainer.localPosition = m_InitialLocalPosition;
			m_VisualContainer.localScale = m_InitialLocalScale;
			m_UIButton.m_ButtonUpSpriteName = BUTTON_UP_SPRITE_NAME;
			m_UIButton.m_ButtonDownSpriteName = BUTTON_DOWN_SPRITE_NAME;
			m_UIButton.m_IconObject = m_IconTransform;
			// The handler is detached around OnButtonUp so that any ButtonFiredResponse raised
			// while resetting the visual does not reach listeners, then attached again.
			m_UIButton.ButtonFiredResponse -= OnButtonFired;
			m_UIButton.OnButtonUp();
			m_UIButton.ButtonFiredResponse += OnButtonFired;
			m_IconTransform.localScale = RENDER_TEXTURE_BUTTON_UP_SCALE;
		}
	}

	private void SetTrainButton(bool isActive) {
		if(isActive) {
			m_UIButton.enabled = true;
			// Removing before adding keeps a single subscription, because removing a handler that
			// is not attached does nothing.
			m_UIButton.ButtonFiredResponse -= OnButtonFired;
			m_UIButton.ButtonFiredResponse += OnButtonFired;
		}
		else {
			m_UIButton.ButtonFiredResponse -= OnButtonFired;
			m_UIButton.enabled = false;

			SetSelectedStatus(false);
		}
	}

	private void OnButtonFired() {
		if(m_OnTrainButtonClicked != null) {
			m_OnTrainButtonClicked(m_TrainId);
		}
	}
}
