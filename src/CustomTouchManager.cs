/*
 * Cancels all touches and resubmits current input with every event forced to Began.
 */
using UnityEngine;

public class CustomTouchManager : TouchManager
{
	public void SimulateTouchReleaseAndTouchDown()
	{
		CancelAllTouches ();

		UpdateTouchInput (ForceTouchEventBegan);		
	}

	private static TouchEvent ForceTouchEventBegan(TouchEvent evt)
	{
		evt.phase = TouchPhase.Began;
		return evt;
	}

}
