/*
 * Plays a looping new-item highlight in which the light rays spin endlessly and the light circle
 * keeps growing from zero to full size, fading over its last quarter. The tween handles are kept
 * so StopEffect can kill them, and Awake hides the container.
 */
using UnityEngine;
using DG.Tweening;

public class NewItemEffect : MonoBehaviour
{
	[Header("Components")]
	[SerializeField]
	private GameObject m_NewItemEffectContainer;
	[SerializeField]
	private BudgeSprite m_NewItemLightCircle;
	[SerializeField]
	private BudgeSprite m_NewItemLightRays;

	private Tween m_RotateTween;
	private Tween m_GlowTween;

	public GameObject NewItemEffectContainer { get { return m_NewItemEffectContainer; } }

	// Use this for initialization
	public void Awake()
	{
		StopEffect();
	}

	public void PlayEffect()
	{
		// Kills any running tweens but leaves the container on, so repeated calls don't stack
		// tweens.
		StopEffect(false);

		m_NewItemEffectContainer.SetActive(true);

		// Incremental looping adds 360 degrees on each 5-second loop.
		m_RotateTween =
		m_NewItemLightRays.transform.DOLocalRotate(new Vector3(0f, 0f, 360.0f), 5.0f, RotateMode.LocalAxisAdd)
									.SetEase(Ease.Linear)
									.SetLoops(-1, LoopType.Incremental);

		m_NewItemLightCircle.transform.localScale = new Vector3(0f, 0f, 1f);
		m_GlowTween =
		m_NewItemLightCircle.transform.DOScale(Vector3.one, 2f)
										.SetEase(Ease.Linear)
										.SetLoops(-1, LoopType.Restart)
										.OnUpdate(() =>
										{
											float scaleVal = m_NewItemLightCircle.transform.localScale.x;
											float adjustThreshold = 0.75f;
											if(scaleVal > adjustThreshold)
											{
												// Maps scale 0.75 to 1 onto 0 to 1; for example,
												// scale 0.875 gives 0.5, so alpha is 0.5.
												float lerpVal = (scaleVal - adjustThreshold) / (1f - adjustThreshold);
												m_NewItemLightCircle.Alpha = Mathf.Lerp(1f, 0f, lerpVal);
											}
											else
											{
												m_NewItemLightCircle.Alpha = 1f;
											}
										});
	}

	public void StopEffect(bool turnOffVisuals = true)
	{
		if(m_RotateTween != null)
		{
			// Passing false kills the tween without completing it, so the transform stays where it
			// stopped.
			m_RotateTween.Kill(false);
			m_RotateTween = null;
		}
		if(m_GlowTween != null)
		{
			m_GlowTween.Kill(false);
			m_GlowTween = null;
		}

		if(turnOffVisuals)
		{
			m_NewItemEffectContainer.SetActive(false);
		}
	}
}
