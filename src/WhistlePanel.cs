/*
 * Shows or hides a UI panel while turning a whistle on or off; Initialize starts both in the off
 * state.
 */
using UnityEngine;

public class WhistlePanel : MonoBehaviour
{
	[Header("Components")]
	[SerializeField]
	private						UIPanel m_Panel;

	[SerializeField]
	private						Whistle m_Whistle;

	public void Initialize()
	{
		Deactivate();
	}

	public void Activate()
	{
		m_Panel.Show(true, true);
		m_Whistle.ActivateWhistle();
	}

	public void Deactivate()
	{
		m_Panel.Hide(true, true);
		m_Whistle.DeactivateWhistle();
	}
}
