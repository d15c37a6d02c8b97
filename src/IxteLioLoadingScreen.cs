/*
 * Animates a loading screen in which a planet and a train spin without end and puffs of smoke
 * spawn in turn from a pool of sprites on a repeating timer. Every tween is stored in one list, so
 * re-showing, hiding or destroying the screen can kill them all at once. On LOW_END devices, the
 * base shown notification is held back by a 1.5 second pausable timer.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// IxteLioLoadingScreen.
/// </summary>
public class IxteLioLoadingScreen : LoadingScreen
{
	//============================================================
	// Inspector Fields
	//------------------------------------------------------------
	[Header("Lorvolia Minis Related Components")]
	[SerializeField]
	private Transform m_LoadingPlanetTransform;

	[SerializeField]
	private Transform m_LoadingTrainTransform;

	[SerializeField]
	private List<Transform> m_TrainSmokeSprites = new List<Transform>();

	[SerializeField]
	private Transform m_TrainSmokeStartAnchor;

	[SerializeField]
	private Transform m_TrainSmokeTargetAnchor;

	//============================================================
	// Fields
	//------------------------------------------------------------
	private int m_CurrentSmokeIndex;
	/// <summary>
	/// Both timers advance only through this component's Update.
	/// </summary>
	private Timer m_TrainSmokeTimer = new Timer(0);
	private Timer m_CallBaseOnShownTimer = new Timer(0);

	private List<Tween> m_LoadingSequences = new List<Tween>();

	//============================================================
	// Method
	//------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		// Awake wires the delayed callback once, then hides all smoke sprites.
		m_CallBaseOnShownTimer.m_OnDone = CallBaseOnShown;
		m_CallBaseOnShownTimer.IsHandlingPauseManager = true;
		StopLoadingTween();
	}

	private void Update()
	{
		m_TrainSmokeTimer.Update();
		m_CallBaseOnShownTimer.Update();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		StopLoadingTween();

		if (m_TrainSmokeTimer != null)
		{
			m_TrainSmokeTimer.Stop();
			m_TrainSmokeTimer.m_OnDone = null;
		}
	}

	protected override void OnShowSequenceStarted()
	{
		base.OnShowSequenceStarted();

		// Clears tweens left from an earlier show, so a second show doesn't stack extra rotations.
		StopLoadingTween();

		//Start earth rotation
		m_LoadingSequences.Add(m_LoadingPlanetTransform.DOLocalRotate(Vector3.forward * 360.0f, 15.0f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetRelative(true).SetLoops(-1, LoopType.Incremental));

		//Start train rotation
		m_LoadingSequences.Add(m_LoadingTrainTransform.DOLocalRotate(Vector3.forward * -360.0f, 5.0f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetRelative(true).SetLoops(-1, LoopType.Incremental));

		Sequence loadingSequence = DOTween.Sequence();
		m_LoadingSequences.Add(loadingSequence);

		m_TrainSmokeTimer.IsHandlingPauseManager = true;
		m_TrainSmokeTimer.m_OnDone = OnTrainSmokeTimerDone;
		// The first puff comes 0.3 seconds after the show starts, and OnTrainSmokeTimerDone keeps
		// the chain going from there.
		m_TrainSmokeTimer.Start(0.3f);
	}

	protected override void OnShown()
	{
		//NOTE: Wait until it finish loading to call it
		DelayedShown();
	}

	protected override void OnHidingSequenceStarted()
	{
		base.OnHidingSequenceStarted();
		StopLoadingTween();
	}

	/// <summary>
	/// Kills the stored tweens, including smoke puffs still in flight, and hides every smoke
	/// sprite. It also stops the smoke timer and drops its callback so that no new puff can spawn
	/// afterwards.
	/// </summary>
	private void StopLoadingTween()
	{
		for (int i = 0; i < m_LoadingSequences.Count; i++)
		{
			if (m_LoadingSequences[i] != null)
			{
				m_LoadingSequences[i].Kill();
			}
		}
		m_LoadingSequences.Clear();

		for (int i = 0; i < m_TrainSmokeSprites.Count; i++)
		{
			m_TrainSmokeSprites[i].gameObject.SetActive(false);
		}

		if (m_TrainSmokeTimer != null)
		{
			m_TrainSmokeTimer.Stop();
			m_TrainSmokeTimer.m_OnDone = null;
		}
	}

	private void OnTrainSmokeTimerDone()
	{
		// Wraps the pool index back to the start.
		if (m_CurrentSmokeIndex >= m_TrainSmokeSprites.Count - 1)
		{
			m_CurrentSmokeIndex = 0;
		}

		Transform currentSmokeTransform = m_TrainSmokeSprites[m_CurrentSmokeIndex];
		// A sprite that is still mid-puff is skipped, and the index does not advance, so that slot
		// is tried again on the next tick.
		if (!currentSmokeTransform.gameObject.activeSelf)
		{
			currentSmokeTransform.gameObject.SetActive(true);
			currentSmokeTransform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			currentSmokeTransform.position = m_TrainSmokeStartAnchor.position;

			Sequence seq = DOTween.Sequence();
			// Over 0.5 seconds the puff grows from zero scale to 48 by 37 while it moves and turns
			// from the start anchor towards the target anchor. Once complete, it hides itself so
			// it can be reused.
			seq.Append(currentSmokeTransform.DOScale(new Vector3(48.0f, 37.0f, 1.0f), 0.5f));
			seq.Join(currentSmokeTransform.DOMove(m_TrainSmokeTargetAnchor.position, 0.5f, false));
			seq.Join(currentSmokeTransform.DORotate(m_TrainSmokeTargetAnchor.eulerAngles, 0.5f, RotateMode.Fast));
			seq.OnComplete(() =>
			{
				currentSmokeTransform.gameObject.SetActive(false);
			});

			m_LoadingSequences.Add(seq);
			m_CurrentSmokeIndex++;
		}

		// Restarts the timer each time, so puffs keep spawning until StopLoadingTween clears the
		// callback.
		m_TrainSmokeTimer.Start();
	}

	private void DelayedShown()
	{
		if (LODManager.Instance.Level == LODManager.eDeviceStrength.LOW_END)
		{
			m_CallBaseOnShownTimer.Start(1.5f);
		}
		else
		{
			base.OnShown();
		}
	}

	private void CallBaseOnShown()
	{
		base.OnShown();
	}
}
