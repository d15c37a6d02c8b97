/*
 * Each LateUpdate, unless the game is paused, writes m_Color into the material of the single
 * renderer and of every renderer in the array.
 */
using UnityEngine;

public class ColorAnimation : MonoBehaviour 
{

	public Renderer m_Renderer;
	public Renderer[] m_Renderers;
	public Color m_Color;

	void LateUpdate()
	{
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

		if (m_Renderer != null)
		{
			m_Renderer.material.color = m_Color;
		}

		if (m_Renderers != null)
		{
			foreach (Renderer r in m_Renderers)
			{
				r.material.color = m_Color;
			}
		}

	}
}
