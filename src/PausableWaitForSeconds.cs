using System.Collections;
using UnityEngine;

/// <summary>
/// A custom WaitForSeconds class to be use in coroutines.
/// Check: http://answers.unity3d.com/questions/879618/coroutine-pausing.html
/// </summary>
/// <remarks>
///  private IEnumerator PausableWaitCoroutine()
///  {
///  yield return new PausableWaitForSeconds(3.2f);
///  }
///  </remarks>
public class PausableWaitForSeconds : IEnumerator
{
	private System.Func<bool> m_Predicate;
	private float m_CurrentTime;
	private float m_SecondsToWait;
	private float m_InitialSecondsToWait;
	private bool m_TimeScaled = true;

	public PausableWaitForSeconds(float seconds, bool timeScaled = true)
	{
		m_InitialSecondsToWait = seconds;
		m_TimeScaled = timeScaled;
		Reset();
	}

	public object Current
	{
		get
		{
			return null;
		}
	}

	public bool MoveNext()
	{
		// Returning false ends the wait; the predicate also resets state on completion, so the
		// same instance can be yielded again.
		return m_Predicate();
	}

	public void Reset()
	{
		m_SecondsToWait = m_InitialSecondsToWait;
		m_CurrentTime = 0;
		m_Predicate = ShouldKeepWaiting;
	}

	private bool ShouldKeepWaiting()
	{
		//When Timer object has been paused by the PauseManager, add some time into the following variables. 
		//If we didn't add any time, then the coroutine will end when the game was unpaused
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			// While paused, both counters grow by the same delta, so the time still left stays the
			// same and the wait resumes where it stopped; with 3.2 seconds requested and 1 second
			// paused, it finishes after 4.2.
			m_SecondsToWait += m_TimeScaled ? Time.deltaTime : Time.unscaledDeltaTime;
			m_CurrentTime += m_TimeScaled ? Time.deltaTime : Time.unscaledDeltaTime;
		}
		else
		{
			//Set the current time using Time.deltaTime or Time.unscaledDeltaTime depending on the timeScaled bool
			m_CurrentTime += m_TimeScaled ? Time.deltaTime : Time.unscaledDeltaTime;
		}

		//Hold the coroutine until the wait time has been reached
		//This allows us to pause the coroutine in method that are called multiple times such as Update()
		if (m_CurrentTime >= m_SecondsToWait)
		{
			Reset();
			return false;
		}

		return true;
	}
}
