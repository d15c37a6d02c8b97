/*
 * This class handles the scaling in/out of a panel
 */
using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shows and hides itself by tweening local scale between two configured values, turning the button
/// and its collider on when shown and off when hidden. m_IsHidden starts false, so the Show(0)
/// branch of Initialize returns at once and leaves the scale as set in the scene, while Hide(0)
/// tweens to the hide scale.
/// </summary>
public class UIScaleButtonPanel : MonoBehaviour
{
	public Action m_OnHidden;

	[Header("Scale Panel Parameters")]
	[SerializeField]
	protected Vector3 m_ShowLocalScale;
	[SerializeField]
	protected Vector3 m_HideLocalScale;
	[SerializeField]
	protected float m_ShowDuration;
	[SerializeField]
	protected float m_HideDuration;
	[SerializeField]
	protected Ease m_ShowEaseType;
	[SerializeField]
	protected Ease m_HideEaseType;
	[SerializeField]
	protected bool m_HideOnStart;

	[Header("ButtonComponents")]
	[SerializeField]
	protected UIButton m_UIButton;

	protected bool m_Initialized;
	protected bool m_IsHidden;

	protected Tween m_ScaleTweener;

	protected Collider m_ButtonCollider;

	public float AnimationDuration
	{
		// The longer of the two configured durations, ignoring any duration passed to Show or
		// Hide.
		get { return Mathf.Max(m_ShowDuration, m_HideDuration); }
	}

	protected void Awake()
	{
		Initialize();
	}

	protected void OnDestroy()
	{
		if (m_ScaleTweener != null)
		{
			m_ScaleTweener.Kill();
			m_ScaleTweener = null;
		}
	}

	public void Show(float duration = -1.0f, float delay = 0.0f)
	{
		if (!m_IsHidden)
		{
			return;
		}
		m_IsHidden = false;

		if (m_UIButton != null)
		{
			m_UIButton.gameObject.SetActive(true);
			m_UIButton.enabled = true;

			if (m_ButtonCollider != null)
			{
				m_ButtonCollider.enabled = true;
			}
		}

		if (m_ScaleTweener != null)
		{
			m_ScaleTweener.Kill();
			m_ScaleTweener = null;
		}
			
		// A duration of -1 selects the inspector duration; any other value, including 0, is used
		// as given.
		float animationDuration = duration == -1 ? m_ShowDuration : duration;
		// OnKill clears the field when the tween completes or is killed, so a non-null
		// m_ScaleTweener means a tween is still live.
		m_ScaleTweener = transform.DOScale(m_ShowLocalScale, animationDuration).SetEase(m_ShowEaseType).OnKill(ResetScaleTweener).SetDelay(delay);
	}

	public void Hide(float duration = -1.0f)
	{
		if (m_IsHidden)
		{
			return;
		}
		m_IsHidden = true;

		if (m_UIButton != null)
		{
			// The button object stays active while the panel scales down; OnHidden may deactivate
			// it afterwards.
			m_UIButton.enabled = false;

			if (m_ButtonCollider != null)
			{
				m_ButtonCollider.enabled = false;
			}
		}

		if (m_ScaleTweener != null)
		{
			m_ScaleTweener.Kill();
			m_ScaleTweener = null;
		}
			
		float animationDuration = duration == -1 ? m_HideDuration : duration;
		m_ScaleTweener = transform.DOScale(m_HideLocalScale, animationDuration).SetEase(m_HideEaseType).OnKill(ResetScaleTweener).OnComplete(OnHidden);
	}

	protected void OnHidden()
	{
		// The button object is deactivated only if the panel has really shrunk to about zero, so a
		// non-zero hide scale leaves it active but disabled.
		if (m_UIButton != null && GenericFunctions.AreVectorSimilar(transform.localScale, Vector3.zero))
		{
			m_UIButton.gameObject.SetActive(false);
		}

		if (m_OnHidden != null)
		{
			m_OnHidden();
		}
	}

	private void Initialize()
	{
		if (m_Initialized)
		{
			return;
		}
		m_Initialized = true;

		if (m_UIButton != null)
		{
			m_ButtonCollider = this.GetComponentInChildren<Collider>();
		}

		if (m_HideOnStart)
		{
			Hide(0);
		}
		else
		{
			Show(0);
		}
	}

	private void ResetScaleTweener()
	{
		m_ScaleTweener = null;
	}
}
