using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Resets Renderer settings.
/// Use when changing the scene to change Graphic settings (Shadows, or any other setting)
/// </summary>
public class RendererResetter : MonoBehaviour
{
	private Renderer m_Renderer;
	private List<FieldInfo> m_Fields;

	private void OnDestroy()
	{
		if (m_Fields != null)
		{
			m_Fields.Clear();
			m_Fields = null;
		}

		if (!RendererResetManager.IsInstanceNull)
		{
			RendererResetManager.Instance.RemoveRendererResetter(this);
		}
	}

	public void Initialize(Renderer renderer)
	{
		m_Renderer = renderer;
		// Registering also triggers a reset of every registered renderer, this one included.
		RendererResetManager.Instance.AddRendererReseter(this);
	}

	public void Reset()
	{
		// Each property is written back to its own value, which pushes the current settings to the
		// renderer again after a graphics change.
		m_Renderer.receiveShadows = m_Renderer.receiveShadows;
		m_Renderer.shadowCastingMode = m_Renderer.shadowCastingMode;
		m_Renderer.lightProbeUsage = m_Renderer.lightProbeUsage;
		m_Renderer.reflectionProbeUsage = m_Renderer.reflectionProbeUsage;
	}
}
