/*
 * Runs a press-and-hold delete button. A press scales the wick visual in, and counting starts only
 * when that tween finishes. While held, Update adds to m_ButtonDownTime and uses it to move the
 * wick along the bezier path, set the shader's right edge, shake the grid container and shrink the
 * builder mode's objects; m_OnDeletionTriggered fires past DESTRUCTION_DURATION. After release the
 * time drains five times faster, and at zero the wick coils back and hides. Initialize must run
 * first to hook the button events; AssignBuilderMode or SetGridTransform supply the grid.
 */
using DG.Tweening;
using UnityEngine;

public class BombDeletionBehaviour : MonoBehaviour {
	/// <summary>
	/// Held seconds at which deletion fires; also the divisor mapping time onto the wick path, so
	/// 1.5 s puts the wick at 1 - 0.5 = 0.5.
	/// </summary>
	private const float DESTRUCTION_DURATION		= 3.0f;
	/// <summary>
	/// Drain multiplier after release: 1.5 s of held time drains in 1.5 / 5 = 0.3 s.
	/// </summary>
	private const float RETURN_TO_NORMAL_FACTOR		= 5.0f;
	/// <summary>
	/// Held time at which ButtonDownTimeRatio reaches 1, giving full shake strength and zero grid
	/// scale.
	/// </summary>
	private static readonly float MAX_SCALE_DURATION = 1.98f;
	private const string SHADER_POSITION_RIGHT_VARIABLE_NAME = "_PositionRight";

	/// <summary>
	/// Shake strength on X and Z only, multiplied by ButtonDownTimeRatio; the low-end variant is
	/// used when quality is 0.
	/// </summary>
	private static readonly Vector3 GRID_SHAKE_INTENSITY = new Vector3(0.15f, 0.0f, 0.15f);
	private static readonly Vector3 GRID_SHAKE_INTENSITY_LOW_END = new Vector3(0.08f, 0.0f, 0.08f);

	private const string TEXTURE_PATH_IPAD = "Configs/ShowcaseMaps/IpadShowcaseShots/";
	private const string TEXTURE_PATH_IPHONE = "Configs/ShowcaseMaps/IphoneShowcaseShots/";
	private const string TEXTURE_NAME_SUFFIX = "_IMG";

	private const float BOMB_WICK_ANIMATION_DURATION = 0.15f;
	/// <summary>
	/// Zero X width hides the wick visual; it is the resting scale between holds.
	/// </summary>
	private readonly Vector3 BOMB_VISUALS_OFF_SCALE = new Vector3(0.0f, 1.0f, 1.0f);
	/// <summary>
	/// Squash pose held by the first half of the coil-back sequence before X collapses to 0.
	/// </summary>
	private readonly Vector3 BOMB_VISUALS_COIL_SCALE = new Vector3(1.3f, 0.5f, 1.0f);
	
	[Header("Components")]
	[SerializeField]
	private UIButton m_BombButton = null;

	[SerializeField]
	private BudgeSprite m_BombSprite = null;

	[SerializeField]
	private Transform m_BombIconTransform = null;

	[Header("Bomb Wick")]
	[SerializeField]
	private GameObject m_BombWickContainer = null;

	[SerializeField]
	private BezierPath m_BezierPath = null;

	[SerializeField]
	private Transform m_PathObject = null;

	[SerializeField]
	private Renderer m_VisualRenderer = null;

	[SerializeField]
	private Transform m_BombWickVisualContainer = null;

	[SerializeField]
	private ParticleSystem m_SparklesParticleSystem = null;

	[SerializeField]
	private ParticleSystem m_SparksParticleSystem = null;

	[SerializeField]
	private ParticleSystem m_SmokeParticleSystem = null;

	[SerializeField]
	private ParticleSystem m_ChuncksPaticleSystem = null;

	private float m_ButtonDownTime = 0.0f;
	/// <summary>
	/// Set only by the scale-in completion callback, so counting begins
	/// BOMB_WICK_ANIMATION_DURATION after the press.
	/// </summary>
	private bool m_StartCounting = false;
	private bool m_ButtonDown = false;
	/// <summary>
	/// True from CoilBackWick until the next ShowBombWick, so Update starts the coil-back once per
	/// release instead of every frame.
	/// </summary>
	private bool m_CoilingBack = false;
	/// <summary>
	/// Keeps the explode sound to one play per hold; cleared on release.
	/// </summary>
	private bool m_SetExplodeSFXPlayed = false;

	/// <summary>
	/// Not clamped to 1; past MAX_SCALE_DURATION it exceeds 1, so the build scale 1 - ratio is
	/// held at 0 where it is applied.
	/// </summary>
	private float ButtonDownTimeRatio { get { return (m_ButtonDownTime / MAX_SCALE_DURATION); } }

	private Tweener m_GridShakeTweener;
	private Tweener m_WickVisualTweener;
	private Sequence m_WickSequence;

	private Transform m_GridContainer;
	private Vector3 m_GridInitialLocalPosition;
	private string m_BuilderModeId;
	/// <summary>
	/// Tray layout mode 0 selects the iPad folder; any other value selects the iPhone folder.
	/// </summary>
	private string TexturePath { get { return ((int)Global.Device.BuilderTrayLayoutMode == 0) ? TEXTURE_PATH_IPAD : TEXTURE_PATH_IPHONE; } }

	/// <summary>
	/// Raised each frame the held time is past DESTRUCTION_DURATION; only when a handler is set
	/// does the wick reset, which stops further calls.
	/// </summary>
	public System.Action m_OnDeletionTriggered;
	public System.Action m_OnDeletionTimerStarted;
	public System.Action m_OnDeletionTimerCancelled;

	/// <summary>
	/// Read in Initialize; value 0 selects the lighter shake and skips grid object scaling.
	/// </summary>
	Benchmark.BenchmarkQuality m_Quality;

	private void Update()
	{
		// Nothing advances while paused or without a pause manager: held time neither grows nor
		// drains.
		if (PauseManager.IsInstanceNull || PauseManager.Instance.IsPaused)
		{
			return;
		}

		if(m_StartCounting)
		{
			m_ButtonDownTime += Time.deltaTime;

			if(m_ButtonDownTime > DESTRUCTION_DURATION)
			{
				m_ButtonDownTime = DESTRUCTION_DURATION;

				if(m_OnDeletionTriggered != null)
				{
					m_OnDeletionTriggered();
					// ResetBombWick zeroes the time and clears counting, so the trigger is not
					// raised again next frame.
					ResetBombWick();
					m_BombWickVisualContainer.localScale = BOMB_VISUALS_OFF_SCALE;
				}

			}
			else if( m_ButtonDownTime > 2.25 && !m_SetExplodeSFXPlayed )
			{
				AudioManager.Instance.StopSFX( "TRSB_MM_BombHold" );
				AudioManager.Instance.PlaySFX( "TRSB_MM_SetExplodes" );
				m_SetExplodeSFXPlayed = true;
			}


			// Path points are precalculated in ResetBombWick; until then the wick stays put.
			if (m_BezierPath.IsPreCalculated)
			{
				MoveBombWick();
			}
			
			UpdateGridContainerShake();
			UpdateGridObjectsScale();
		}
		else if (m_ButtonDownTime > 0f)
		{
			m_ButtonDownTime -= Time.deltaTime * RETURN_TO_NORMAL_FACTOR;
			if (m_ButtonDownTime < 0f)
			{
				m_ButtonDownTime = 0f;
			}

			MoveBombWick();
			UpdateGridContainerShake();
			UpdateGridObjectsScale();

		}
		else if (!m_ButtonDown && !m_CoilingBack)
		{
			CoilBackWick();
		}
	}

	private void OnDestroy()
	{
		// Fired and cancelled events are also routed to OnButtonUp, so each way a press can end
		// stops the count.
		m_BombButton.ButtonUpResponse		-= OnButtonUp;
		m_BombButton.ButtonDownResponse		-= OnButtonDown;
		m_BombButton.ButtonFiredResponse	-= OnButtonUp;
		m_BombButton.ButtonCancelResponse	-= OnButtonUp;

		if (m_GridShakeTweener != null)
		{
			m_GridShakeTweener.Kill();
			m_GridShakeTweener = null;
		}
		
		if (m_WickVisualTweener != null)
		{
			m_WickVisualTweener.Kill();
			m_WickVisualTweener = null;
		}

		m_GridContainer = null;
		m_OnDeletionTriggered = null;
	}

	public void Initialize()
	{
        // Removing before adding keeps repeated Initialize calls from subscribing a handler twice.
        m_BombButton.ButtonUpResponse          -= OnButtonUp;
        m_BombButton.ButtonUpResponse          += OnButtonUp;
        m_BombButton.ButtonFiredResponse       -= OnButtonUp;
        m_BombButton.ButtonFiredResponse       += OnButtonUp;
        m_BombButton.ButtonCancelResponse      -= OnButtonUp;
        m_BombButton.ButtonCancelResponse      += OnButtonUp;
        m_BombButton.ButtonDownResponse        -= OnButtonDown;
		m_BombButton.ButtonDownResponse		   += OnButtonDown;

		// Gives the renderer its own material copy, so the shader value later set through
		// sharedMaterial changes only this copy.
		m_VisualRenderer.material	= new Material(m_VisualRenderer.material);

		ResetBombWick();

		// Saved quality preference, defaulting to LOW when none is stored.
		int quality = TelraTia.Settings.Configurations.UserPreferences.Load<int>("ANDROID_QUALITY", Benchmark.BenchmarkQuality.LOW);
		m_Quality = (Benchmark.BenchmarkQuality) quality;
	}

	public void SetGridTransform(Transform gridTransform)
	{
		m_GridContainer				= gridTransform;
		// Resting position that the shake snaps back to.
		m_GridInitialLocalPosition	= m_GridContainer.localPosition;

		string builtInModeId		= m_BuilderModeId;
		if (!Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Contains(builtInModeId))
		{
			builtInModeId			= "EmptyBuilder";
		}
	}
	
	public void AssignBuilderMode(string builderModeId)
	{
		m_BuilderModeId	= builderModeId;
		// The builder mode is dereferenced directly, so the id must resolve to one.
		SetGridTransform(ToolProvider.GetBuilderMode(m_BuilderModeId).transform);
	}

	public void RemoveGridTransform()
	{
		// Runs while the grid is still assigned, so the shake is stopped, the position restored
		// and objects rescaled to 1 before the references are cleared.
		ResetBombWick();

		m_BuilderModeId				= string.Empty;
		m_GridContainer				= null;
		m_GridInitialLocalPosition	= Vector3.zero;
	}

	public void ResetBombWick()
	{
		m_ButtonDown = false;
		m_StartCounting = false;
		// Time is zeroed before the shake and scale updates, so they apply the rest state: no
		// shake and scale 1.
		m_ButtonDownTime	= 0.0f;
		UpdateGridContainerShake();
		UpdateGridObjectsScale();

		if ((m_BezierPath != null) && !m_BezierPath.IsPreCalculated)
		{
			m_BezierPath.PreCalculatePoints();
		}

		if(m_WickSequence != null)
		{
			m_WickSequence.Kill();
			m_WickSequence = null;
		}

		StopAllParticles();

		if (m_VisualRenderer != null)
		{
			// 1.0 is the value MoveBombWick writes at zero held time: a full-length wick.
			m_VisualRenderer.sharedMaterial.SetFloat(SHADER_POSITION_RIGHT_VARIABLE_NAME, 1.0f);
		}

		if (m_BombWickContainer != null && m_BombWickContainer.activeInHierarchy)
		{
			m_BombWickContainer.SetActive(false);
		}

		m_BombWickVisualContainer.localScale = BOMB_VISUALS_OFF_SCALE;
	}

	private void OnButtonUp()
	{
		// Raised on every release, fire or cancel, even when counting never began.
		if(m_OnDeletionTimerCancelled != null)
		{
			m_OnDeletionTimerCancelled();
		}

		m_StartCounting = false;
		m_ButtonDown = false;
		m_SetExplodeSFXPlayed = false;

		// Killing an unfinished scale-in tween stops its completion callback from starting the
		// count after release.
		if (!m_CoilingBack && m_WickVisualTweener != null)
		{
			m_WickVisualTweener.Kill();
			m_WickVisualTweener = null;
		}

		StopAllParticles();

		AudioManager.Instance.StopSFX( "TRSB_MM_BombHold" );
	}

	private void OnButtonDown()
	{
		// Repeated down events are ignored until a release clears m_ButtonDown.
		if (m_ButtonDown)
		{
			return;
		}
		
		if(m_OnDeletionTimerStarted != null)
		{
			m_OnDeletionTimerStarted();
		}

		m_ButtonDown			= true;

		// The grid's transform and resting position are re-read only while no shake runs, so a
		// shaken offset is never stored as the rest position.
		if ((m_GridShakeTweener == null) && !string.IsNullOrEmpty(m_BuilderModeId) && (ToolProvider.GetBuilderMode(m_BuilderModeId) != null))
		{ 
			SetGridTransform(ToolProvider.GetBuilderMode(m_BuilderModeId).transform);
		}

		if (!VOController.IsPlaying)
		{
			// Ids containing the blueprint base id get the reset line, all others the delete hint.
			if(m_BuilderModeId.Contains(Global.Blueprints.BlueprintBaseID) )
			{
				VOController.PlayVoiceOver("BLUEPRINT_BOOK_RESET");
			}
			else
			{
				VOController.PlayVoiceOver("HINT_DELETE_SET");
			}
		}
		ShowBombWick();
		AudioManager.Instance.PlaySFX( "TRSB_MM_BombHold" );
		AudioManager.Instance.PlaySFX( "TRSB_MM_BombHold" );
	}

	private void ShowBombWick()
	{
		// Cleared so a later drain to zero can start a new coil-back.
		m_CoilingBack = false;

		if (!m_BombWickContainer.activeInHierarchy)
		{
			m_BombWickContainer.SetActive(true);
		}

		if(m_WickVisualTweener != null)
		{
			m_WickVisualTweener.Kill();
			m_WickVisualTweener = null;
		}
		if(m_WickSequence != null)
		{
			m_WickSequence.Kill();
			m_WickSequence = null;
		}
		
		// Only on completion do counting and particles begin; killing this tween first cancels
		// both.
		m_WickVisualTweener = m_BombWickVisualContainer.DOScale(Vector3.one, BOMB_WICK_ANIMATION_DURATION).OnStepComplete(() =>
		{
			m_StartCounting = true;
			PlayAllParticles();
		});
	}

	private void MoveBombWick()
	{
		// Path parameter runs from 1 at zero held time to 0 at DESTRUCTION_DURATION; 2.25 s gives
		// 1 - 0.75 = 0.25, and the shader gets the same value.
		m_PathObject.position = m_BezierPath.GetPointOnPath(1 - (m_ButtonDownTime/DESTRUCTION_DURATION), Space.World);
		m_VisualRenderer.sharedMaterial.SetFloat(SHADER_POSITION_RIGHT_VARIABLE_NAME, 1 - (m_ButtonDownTime / DESTRUCTION_DURATION));
	}

	private void CoilBackWick()
	{
		m_CoilingBack = true;

		if(m_WickVisualTweener != null)
		{
			m_WickVisualTweener.Kill();
			m_WickVisualTweener = null;
		}
		if(m_WickSequence != null)
		{
			m_WickSequence.Kill();
			m_WickSequence = null;
		}

		// Squashes to the coil pose, then collapses X to 0; on completion the container is hidden
		// and the off scale set.
		m_WickSequence = DOTween.Sequence();
		m_WickSequence.Append(m_BombWickVisualContainer.DOScale(BOMB_VISUALS_COIL_SCALE, BOMB_WICK_ANIMATION_DURATION));
		m_WickSequence.Append(m_BombWickVisualContainer.DOScaleX(0.0f, BOMB_WICK_ANIMATION_DURATION));

		m_WickSequence.OnComplete(() =>
		{
			if (m_BombWickContainer.activeInHierarchy)
			{
				m_BombWickContainer.SetActive(false);
			}
			m_BombWickVisualContainer.localScale = BOMB_VISUALS_OFF_SCALE;
		});
		
	}
	
	private void StopAllParticles()
	{
		if (m_SparklesParticleSystem	!= null) m_SparklesParticleSystem.Stop();
		if (m_SparksParticleSystem		!= null) m_SparksParticleSystem.Stop();
		if (m_SmokeParticleSystem		!= null) m_SmokeParticleSystem.Stop();
		if (m_ChuncksPaticleSystem		!= null) m_ChuncksPaticleSystem.Stop();
	}

	private void PlayAllParticles()
	{
		if (m_SparklesParticleSystem	!= null) m_SparklesParticleSystem.Play();
		if (m_SparksParticleSystem		!= null) m_SparksParticleSystem.Play();
		if (m_SmokeParticleSystem		!= null) m_SmokeParticleSystem.Play();
		if (m_ChuncksPaticleSystem		!= null) m_ChuncksPaticleSystem.Play();
	}

	private void UpdateGridContainerShake()
	{
		// DOShakePosition's strength is fixed when the tween is created, so the shake is rebuilt
		// on every call to follow the current ratio.
		bool wasShaking = false;
		if (m_GridShakeTweener != null)
		{
			wasShaking = true;
			m_GridShakeTweener.Kill();
			m_GridShakeTweener = null;
		}

		if (m_GridContainer == null)
		{
			return;
		}

		if (m_ButtonDownTime > 0f)
		{
			Vector3 configuredShakeIntensity = (int)m_Quality == 0 ? GRID_SHAKE_INTENSITY_LOW_END : GRID_SHAKE_INTENSITY;

			// At 0.99 s full quality gives strength (0.075, 0, 0.075); the tween loops until the
			// next call kills it.
			m_GridShakeTweener = m_GridContainer.DOShakePosition(1.0f, configuredShakeIntensity * ButtonDownTimeRatio, 10).SetLoops(-1, LoopType.Restart).OnKill(() =>
			{
				m_GridShakeTweener = null;
			});
			
			// If killed shakes left the container farther from rest than the full-strength
			// magnitude, it snaps back, bounding the drift.
			if (Vector3.Distance(m_GridContainer.localPosition, m_GridInitialLocalPosition) > GRID_SHAKE_INTENSITY.magnitude)
			{
				m_GridContainer.localPosition = m_GridInitialLocalPosition;
			}
		}
		else if (wasShaking)
		{
			// With time at zero, a shake that was running is replaced by the resting position.
			m_GridContainer.localPosition = m_GridInitialLocalPosition;
		}
	}

	private void UpdateGridObjectsScale()
	{
		if (!string.IsNullOrEmpty(m_BuilderModeId) && (ToolProvider.GetBuilderMode(m_BuilderModeId) != null) && (int)m_Quality != 0)
		{
			// Scale is max(0, 1 - ratio): 0.99 s gives 0.5, and past 1.98 s it stays 0.
			ToolProvider.GetBuilderMode(m_BuilderModeId).UpdateScale(Mathf.Max(0f, 1f - ButtonDownTimeRatio));
		}
	}
}
