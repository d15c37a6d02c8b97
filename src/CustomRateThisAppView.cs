/*
 * A rate-this-app view that pauses the game while open and resumes it on close, and that handles
 * coming back from an age-gate view. When it regains focus it checks which view and action the
 * flow manager used last. A success from the age gate counts as pressing rate-it and closes this
 * view; any other action from the age gate only closes it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Custom rate this app view.
/// </summary>
public class CustomRateThisAppView : RateThisAppView 
{
	protected const int NUM_AGE_GATE_FAILS_FOR_FORCE_CLOSE = 2;

	[SerializeField]
	protected int m_NumAgeGateFails;

	private const string AGE_GATE_VIEW_NAME = "AGE_GATE";
	private const string AGE_GATE_OPEN_ACTION = "GO_TO_AGE_GATE";
	private const string AGE_GATE_SUCCESS_TAG = "SUCCESS";

	protected override void Awake()
	{
		base.Awake();
		SetupButtons();
	}

	/// <summary>
	/// Returns true only when the last view was the age gate and its last action was the success
	/// tag. A non-success return triggers CLOSE and returns false; any other last view does
	/// nothing.
	/// </summary>
	public static bool OnReturnFromRateThisAppAgeGate(bool forceCloseView = false)
	{
		if (FlowManager.Instance.LastActiveViewKey.CompareTo(AGE_GATE_VIEW_NAME) == 0)
		{
			if (FlowManager.Instance.LastUsedActionKey.CompareTo(AGE_GATE_SUCCESS_TAG) == 0)
			{
				SingletonComponent<RateThisAppManager>.Instance.HandleRateItPressed();
			
				if (forceCloseView)
				{
					FlowManager.Instance.TriggerAction("CLOSE", null, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
				}
				return true;
			}
			else
			{
				FlowManager.Instance.TriggerAction("CLOSE", null, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			}
		}
	
		return false;
	}

	public override void GainFocus(Dictionary<string,object> parameters)
	{
		base.GainFocus(parameters);
		OnReturnFromRateThisAppAgeGate(true);
	}

	public override void OnViewLoaded(Dictionary<string, object> parameters)
	{
		base.OnViewLoaded(parameters);


	}

	protected override void OnViewOpened()
	{
		base.OnViewOpened();
		PauseManager.Instance.Pause();
	}

	protected override void OnViewClosed()
	{
		base.OnViewClosed();	
		PauseManager.Instance.Resume();
	}

	private void SetupButtons()
	{
		if (m_RemindLater != null)
		{
			m_RemindLater.ButtonFiredResponse += OnRemindLaterButtonPressed;
		}
	}

	private void OnRemindLaterButtonPressed()
	{
		
	}


}
