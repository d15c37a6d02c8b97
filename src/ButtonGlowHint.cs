using DG.Tweening;

using UnityEngine;


/// <summary>
/// This component controls the begin button glow effect and other related animations.
/// </summary>
public class ButtonGlowHint : MonoBehaviour 
{
	[Header("Components")]
	[SerializeField]
	private BudgeSprite m_ButtonGlowSprite = null;
	
	private Tween m_GlowTween;

	/// <summary>
	/// Starts hidden so the glow appears only after PlayEffect.
	/// </summary>
	public void Awake()
	{
		StopEffect();
	}
	
	protected void OnDestroy()
	{
		if (m_GlowTween != null)
		{
			DOTween.Kill(m_GlowTween);
			m_GlowTween = null;
		}
	}

	/// <summary>
	/// Starts the "glow" effect for this component.
	/// </summary>
	public void PlayEffect() 
	{
		// StopEffect leaves alpha at 1 and the renderer off; both are overwritten next so the
		// pulse starts from invisible.
		StopEffect();

		m_ButtonGlowSprite.MeshRenderer.enabled = true;
		m_ButtonGlowSprite.Alpha = 0f;

		if (m_GlowTween != null)
		{
			DOTween.Kill(m_GlowTween);
		}

		// Alpha ping-pongs between 0 and 1 each second until stopped.
		m_GlowTween = DOTween.To(() =>
			{
				return m_ButtonGlowSprite.Alpha;
			},
			(float x) =>
			{
				m_ButtonGlowSprite.Alpha = x;
			},
			1f, 1).SetLoops(-1, LoopType.Yoyo);
	}
	
	public void StopEffect()
	{
		if (m_GlowTween != null)
		{
			DOTween.Kill(m_GlowTween);
			m_GlowTween = null;
		}

		m_ButtonGlowSprite.Alpha = 1f;
		m_ButtonGlowSprite.MeshRenderer.enabled = false;
	}
}
