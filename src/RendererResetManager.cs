/*
 * A singleton registry of RendererResetter components.
 */
using System.Collections.Generic;
using TelraTia.Extensions;

public class RendererResetManager : SingletonComponent<RendererResetManager>
{
	private List<RendererResetter> m_RenrererResetters = new List<RendererResetter>();

	public void AddRendererReseter(RendererResetter rendererResetter)
	{
		m_RenrererResetters.AddIfNewAndValid(rendererResetter);
		// Each registration triggers a reset pass over every registered resetter, including the
		// one just added.
		ResetRenderers();
	}

	public void RemoveRendererResetter(RendererResetter rendererResetter)
	{
		m_RenrererResetters.RemoveIfExists(rendererResetter);
	}

	/// <summary>
	/// The list is cleared and nulled before the base teardown runs.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_RenrererResetters != null)
		{
			m_RenrererResetters.Clear();
			m_RenrererResetters = null;
		}

		base.OnDestroy();
	}

	private void ResetRenderers()
	{
		for(int i = 0; i < m_RenrererResetters.Count; i++)
		{
			m_RenrererResetters[i].Reset();
		}
	}

}
