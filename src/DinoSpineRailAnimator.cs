/*
 * Drives five spine transforms between open and closed poses using DOTween rotations, and tracks a
 * four-state cycle so callers can call Open or Close at any time. Open and Close each start five
 * half-second InOutSine rotations, one per spine. Only the spine-0 tween carries the completion
 * callback that sets OPENED or CLOSED, and the five tweens share a duration, so they end together.
 * A request in the direction already running or reached is ignored. OnDestroy kills any live
 * tweens so none outlive the object.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DinoSpineRailAnimator : MonoBehaviour 
{
	public enum eDinoSpineAnimStates
	{
		CLOSED,
		CLOSING,
		OPENING,
		OPENED,
	}

	protected Tweener m_Spine0Tweener;
	protected Tweener m_Spine1Tweener;
	protected Tweener m_Spine2Tweener;
	protected Tweener m_Spine3Tweener;
	protected Tweener m_Spine4Tweener;

	/// <summary>
	/// Starts as CLOSED, the enum's first value, so the first call that does anything is Open.
	/// </summary>
	protected eDinoSpineAnimStates m_CurrentAnimState;

	[SerializeField]
	protected List<Transform> m_Spines = new List<Transform>();

	[SerializeField]
	protected List<Transform> m_SpineCloseAnchors = new List<Transform>();

	[SerializeField]
	protected List<Transform> m_SpineOpenAnchors = new List<Transform>();
	
	#region MonoBehaviour methods
	
	/// <summary>
	/// Kills all tweeners.
	/// </summary>
	protected void OnDestroy()
	{
		if (m_Spine0Tweener != null)
		{
			// Passing false stops the tween where it is instead of jumping it to its end value.
			m_Spine0Tweener.Kill(false);
			m_Spine0Tweener = null;
		}

		if (m_Spine1Tweener != null)
		{
			m_Spine1Tweener.Kill(false);
			m_Spine1Tweener = null;
		}

		if (m_Spine2Tweener != null)
		{
			m_Spine2Tweener.Kill(false);
			m_Spine2Tweener = null;
		}

		if (m_Spine3Tweener != null)
		{
			m_Spine3Tweener.Kill(false);
			m_Spine3Tweener = null;
		}

		if (m_Spine4Tweener != null)
		{
			m_Spine4Tweener.Kill(false);
			m_Spine4Tweener = null;
		}
	}

	#endregion

	/// <summary>
	/// Opens the spine.
	/// </summary>
	public void Open()
	{
		// Reversing mid-close finishes the running rotations at once so the new ones start from
		// the closed pose.
		if (m_CurrentAnimState == eDinoSpineAnimStates.CLOSING)
		{
			m_Spine0Tweener.Complete();
			m_Spine1Tweener.Complete();
			m_Spine2Tweener.Complete();
			m_Spine3Tweener.Complete();
			m_Spine4Tweener.Complete();
		}

		// In OPENING or OPENED this does nothing, so repeated Open calls don't stack rotations.
		if (m_CurrentAnimState == eDinoSpineAnimStates.CLOSING || m_CurrentAnimState == eDinoSpineAnimStates.CLOSED)
		{
			m_CurrentAnimState = eDinoSpineAnimStates.OPENING;
			// WorldAxisAdd adds the anchor's euler angles to the current rotation about world axes
			// instead of using them as an absolute target. The open anchor therefore gives how far
			// to turn from the closed pose.
			m_Spine0Tweener = m_Spines[0].DORotate(m_SpineOpenAnchors[0].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine).OnComplete(OnSpineOpened);
			m_Spine1Tweener = m_Spines[1].DORotate(m_SpineOpenAnchors[1].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine2Tweener = m_Spines[2].DORotate(m_SpineOpenAnchors[2].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine3Tweener = m_Spines[3].DORotate(m_SpineOpenAnchors[3].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine4Tweener = m_Spines[4].DORotate(m_SpineOpenAnchors[4].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
		}
	}

	/// <summary>
	/// Closes the spine.
	/// </summary>
	public void Close()
	{
		if (m_CurrentAnimState == eDinoSpineAnimStates.OPENING)
		{
			// A close during opening stops the open tweens where they are, without completing
			// them, and the close rotations below start from that pose.
			KillAllTweeners();
		}

		if (m_CurrentAnimState == eDinoSpineAnimStates.OPENING || m_CurrentAnimState == eDinoSpineAnimStates.OPENED)
		{
			m_CurrentAnimState = eDinoSpineAnimStates.CLOSING;
			m_Spine0Tweener = m_Spines[0].DORotate(m_SpineCloseAnchors[0].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine).OnComplete(OnSpineClosed);
			m_Spine1Tweener = m_Spines[1].DORotate(m_SpineCloseAnchors[1].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine2Tweener = m_Spines[2].DORotate(m_SpineCloseAnchors[2].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine3Tweener = m_Spines[3].DORotate(m_SpineCloseAnchors[3].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
			m_Spine4Tweener = m_Spines[4].DORotate(m_SpineCloseAnchors[4].eulerAngles, 0.5f, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine);
		}
	}

	/// <summary>
	/// Kills all tweeners respecting their order in the hierarchy.
	/// </summary>
	protected void KillAllTweeners()
	{
		if (m_Spine0Tweener != null)
		{
			m_Spine0Tweener.Kill(false);
		}

		if (m_Spine1Tweener != null)
		{
			m_Spine1Tweener.Kill(false);
		}

		if (m_Spine2Tweener != null)
		{
			m_Spine2Tweener.Kill(false);
		}
				
		if (m_Spine3Tweener != null)
		{
			m_Spine3Tweener.Kill(false);
		}

		if (m_Spine4Tweener != null)
		{
			m_Spine4Tweener.Kill(false);
		}
	}


	#region Callback methods
	
	protected void OnSpineOpened()
	{
		// Reached only through the spine-0 open tween's OnComplete. A tween killed with
		// Kill(false) does not fire it.
		m_CurrentAnimState = eDinoSpineAnimStates.OPENED;		
	}

	protected void OnSpineClosed()
	{
		m_CurrentAnimState = eDinoSpineAnimStates.CLOSED;
	}
	#endregion
}
