/*
 * Connects the pause system to the builder scene: the PausableComponent is built around this
 * handler, so pausing drops dragged builder objects and resuming refreshes the garbage bin, each
 * skipped when no target exists.
 */
using UnityEngine;

public class BuilderViewPauseHandler : IPausable
{
	#region Pausable Component
	protected PausableComponent m_PausableComponent;
	#endregion

	#region Properties
	public PausableComponent PausableComponent
	{
		get
		{
			return m_PausableComponent;
		}
	}
	#endregion

	public BuilderViewPauseHandler()
	{
		#region Pausable Component
		m_PausableComponent = new PausableComponent(this);
		#endregion
	}

	#region IPausable
	public virtual void OnPause()
	{
		BuilderMode bmode = ToolProvider.GetCurrentBuilderMode();

		if(bmode != null)
		{
			bmode.ClearAllDraggedObjects();
		}
	}

	public virtual void OnResume()
	{
		GameUIController gameUiController = ToolProvider.GetGameUIController();

		if(gameUiController != null)
		{
			gameUiController.TriggerGarbageBinRefresh();
		}
	}
	#endregion
}
