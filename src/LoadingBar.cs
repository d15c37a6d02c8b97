/*
 * Shows loading progress by easing a displayed ratio toward the clamped target set through
 * SetProgress. Each unpaused frame, SmoothDamp moves the ratio, both text meshes print it as a
 * whole percent, and the shared material's _Progress value receives it.
 */
using UnityEngine;

public class LoadingBar : MonoBehaviour
{
	[SerializeField] protected MeshRenderer m_MeshRenderer;
	[SerializeField] private TextMesh m_Text;
	[SerializeField] private TextMesh m_TextShadow;

	private float m_CurrentRatio;
	private float m_TargetRatio;

	private float m_Velocity;

	public void SetProgress(float ratio)
	{
		m_TargetRatio = Mathf.Clamp01(ratio);
	}

	void Update()
	{
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

		m_CurrentRatio = Mathf.SmoothDamp(m_CurrentRatio, m_TargetRatio, ref m_Velocity, Time.deltaTime);
		m_Text.text = string.Format("{0:0} %", m_CurrentRatio * 100);
		m_TextShadow.text = string.Format("{0:0} %", m_CurrentRatio * 100);
		m_MeshRenderer.sharedMaterial.SetFloat("_Progress", m_CurrentRatio);
	}
}
