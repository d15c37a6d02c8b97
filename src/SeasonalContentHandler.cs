/*
 * Animates a seasonal piece out of a bag and back. Play moves, rotates and scales the anchor over
 * half a second while starting the ray and star particles, then switches to a looping punch-scale
 * wiggle. Stop returns the anchor to origin, unit scale and its initial rotation, and stops and
 * clears the particles. Each of these first kills any running in or out sequence, so the calls can
 * interrupt one another at any point. The wiggle reuses m_InSequence, so Stop and OnDestroy end it
 * too.
 */
using UnityEngine;
using DG.Tweening;

public class SeasonalContentHandler : MonoBehaviour
{
	public const string SEASONAL_CONTENT_ANIMATION_PATH = "Prefabs/StoreBoxes/SeasonalContentAnimation";

	[SerializeField] protected Transform m_AnimationAnchor;
	[SerializeField] protected ParticleSystem m_RayParticles;
	[SerializeField] protected ParticleSystem m_StarParticles;
	[SerializeField] protected LocalizedText m_Text;

	/// <summary>
	/// Target pose of the anchor once it is out of the bag; Stop goes back to zero position and
	/// unit scale.
	/// </summary>
	protected readonly Vector3 ANIMATION_ANCHOR_LOCAL_POSTION = new Vector3(0.0f, -1.75f, -2.75f);
	protected readonly Vector3 ANIMATION_ANCHOR_LOCAL_ROTATION = new Vector3(0.0f, 270.0f, 90.0f);
	protected readonly Vector3 ANIMATION_ANCHOR_LOCAL_ROTATION_INITIAL_VALUE = new Vector3(0.0f, 270.0f, 90.0f);
	protected readonly Vector3 ANIMATION_ANCHOR_LOCAL_SCALE = new Vector3(1.2f, 1.2f, 1.2f);
	protected readonly Vector3 WIGGLE_SCALE_PUNCH = new Vector3(0.1f, 0.1f, 0.1f);

	protected const int WIGGLE_VIBRATO = 5;
	protected const float ANIMATION_DURATION = 0.5f;

	private Sequence m_InSequence;
	private Sequence m_OutSequence;

	protected void OnDestroy()
	{
		KillPlayingTweens();
	}
	
	public void Play()
	{
		KillPlayingTweens();

		// Animate in from the top of the bag
		m_InSequence = DOTween.Sequence();

		m_InSequence.Join(m_AnimationAnchor.DOLocalMove(ANIMATION_ANCHOR_LOCAL_POSTION, ANIMATION_DURATION));
		m_InSequence.Join(m_AnimationAnchor.DOLocalRotate(ANIMATION_ANCHOR_LOCAL_ROTATION, ANIMATION_DURATION));
		// OnComplete is set on the sequence that Join returns, so PlayIdle runs once all three
		// half-second tweens have finished.
		m_InSequence.Join(m_AnimationAnchor.DOScale(ANIMATION_ANCHOR_LOCAL_SCALE, ANIMATION_DURATION)).OnComplete(PlayIdle);

		if (m_RayParticles != null)
		{
			m_RayParticles.Play();
		}

		if (m_StarParticles != null)
		{
			m_StarParticles.Play();
		}
	}

	private void PlayIdle()
    {
		// Replaces the finished in-sequence with the looping idle one, so only one sequence is
		// held in m_InSequence.
		KillPlayingTweens();

		// Set up idle sequence
		m_InSequence = DOTween.Sequence();
		// -1 repeats the punch until the sequence is killed.
		m_InSequence.SetLoops(-1);

		// A punch of 0.1 on each axis with vibrato 5 shakes around the 1.2 scale reached in Play,
		// then returns to it.
		m_InSequence.Append(m_AnimationAnchor.DOPunchScale(WIGGLE_SCALE_PUNCH, ANIMATION_DURATION, WIGGLE_VIBRATO).SetEase(Ease.InOutSine));
	}

	public void Stop()
	{
		KillPlayingTweens();

		// Animate back up into the bag
		m_OutSequence = DOTween.Sequence();

		m_OutSequence.Join(m_AnimationAnchor.DOLocalMove(Vector3.zero, ANIMATION_DURATION));
		m_OutSequence.Join(m_AnimationAnchor.DOLocalRotate(ANIMATION_ANCHOR_LOCAL_ROTATION_INITIAL_VALUE, ANIMATION_DURATION));
		m_OutSequence.Join(m_AnimationAnchor.DOScale(Vector3.one, ANIMATION_DURATION));

		if (m_RayParticles != null)
		{
			m_RayParticles.Stop();
			m_RayParticles.Clear();
		}

		if (m_StarParticles != null)
		{
			m_StarParticles.Stop();
			m_StarParticles.Clear();
		}
	}

	public void SetToLayer(int layer)
	{
		GenericFunctions.SetLayerRecursively(gameObject, layer);
	}

	public void RefreshLocalizedText()
	{
		if (m_Text != null)
		{
			m_Text.RefreshText();
		}
    }

	protected void KillPlayingTweens()
	{
		if (m_InSequence != null)
		{
			m_InSequence.Kill();
			m_InSequence = null;
		}

		if (m_OutSequence != null)
		{
			m_OutSequence.Kill();
			m_OutSequence = null;
		}
	}
}
