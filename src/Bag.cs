/*
 * Drives a tap-to-open bag animation. After Init and Activate, each accepted tap on the bag's
 * collider advances m_CurrentIndex: it swaps the visible core layer, flings one group of pieces
 * outward, grows a light ray, punches and enlarges the bag and strengthens its looping shake. Only
 * one tap counts per touch, and only after the previous 0.45 s punch has ended. The fourth tap
 * turns touch off and raises m_OnLastTapDelegate; once the core layers run out, a center piece
 * bursts open, and the last ray's scale-up shrinks all rays and then hides every layer. While an
 * upsell is on in a BuilderView, a tap instead drops the bag off screen, and a separate
 * upsell-failed path shakes, hides and reports through two timers ticked in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelraTia.Extensions;
using DG.Tweening;

using Random = UnityEngine.Random;

/// <summary>
/// Payout bag animation controller.
/// </summary>
public class Bag : MonoBehaviour, ITouchable
{
	/// <summary>
	/// Total tap count to progress fully on the bag.
	/// </summary>
	protected const int TOTAL_TAP = 4;

	/// <summary>
	/// Force pushing for pieces.
	/// </summary>
	protected const float FORCE_PUSH = 1300.0f;

	/// <summary>
	/// Push duration in seconds.
	/// </summary>
	protected const float PUSH_DURATION = 0.2f;
	/// <summary>
	/// Base punch-rotation strength per axis; PlayTapAnimation scales it by (taps + 1), so tap 1
	/// punches by (7.5, 3, 7.5) and tap 4 by (18.75, 7.5, 18.75).
	/// </summary>
	protected readonly Vector3 INITIAL_PUNCH_SCALE = new Vector3( 3.75f, 1.5f, 3.75f );
	protected int PUNCH_SCALE_VIBRATO = 10;
	protected float PUNCH_SCALE_ELASTICITY = 1.0f;
	/// <summary>
	/// Added to the starting bag scale once per tap taken so far: with a starting scale of (1, 1,
	/// 1), tap 2 tweens the bag to (31, 31, 31).
	/// </summary>
	protected readonly Vector3 BAG_SCALE_UP_PER_HIT = new Vector3( 15, 15, 15 );

	/// <summary>
	/// Time between sonic booms.
	/// </summary>
	protected const float TIME_BETWEEN_SONIC_BOOM = 0.12f;


	/// <summary>
	/// Target scale of each sonic boom ring; they grow to it from zero over 0.3 s.
	/// </summary>
	protected readonly Vector3 SONIC_BOOM_FULL_SCALE = new Vector3( 5.0f, 5.0f, 5.0f );
	/// <summary>
	/// PlayShakeAnimation uses 0.02 × (taps + 1): 0.02 on Activate, 0.08 after tap 3 and 0.1 for
	/// the single closing shake on tap 4.
	/// </summary>
	protected float SHAKE_STRENGHT_PER_TAP = 0.02f;
	protected int SHAKE_VIBRATO = 10;
	protected float SHAKE_RANDOMNESS = 90;

	/// <summary>
	/// Overall particle emission amount per tap, this value is added to the bag's overall
	/// particle initial emission amount per tap.
	/// </summary>
	protected const float OVERALL_PARTICLES_EMISSION_PER_TAP = 10.0f;

	/// <summary>
	/// Alpha the glow material gets on Reset and fades to in HideBagGlow.
	/// </summary>
	protected const float BAG_GLOW_RENDERER_INVISIBLE_ALPHA = 0.0f;
	/// <summary>
	/// Also reused as the sonic boom grow duration in SonicBooms.
	/// </summary>
	protected const float BAG_GLOW_RENDERER_FADE_OUT_DURATION = 0.3f;

	/// <summary>
	/// Raised on every accepted tap before the visuals advance; the last-tap delegate follows on
	/// the fourth tap, after Progress has run.
	/// </summary>
	public Action m_OnTapDelegate = null;
	public Action m_OnLastTapDelegate = null;

	/// <summary>
	/// Raised 0.15 s after the center piece starts scaling up, in the final branch of Progress.
	/// </summary>
	public Action m_OnFinalBagPiecePushedDelegate = null;

	/// <summary>
	/// Raised only on the upsell path of OnTapped, after the bag's 0.75 s drop and before its
	/// position is put back.
	/// </summary>
	public Action m_OnUpsellTapedDelegate = null;

	/// <summary>
	/// Raised at the end of the upsell-failed sequence, 3.5 s after TriggerUpsellFailedEffect (2 s
	/// disappear timer plus 1.5 s effect timer).
	/// </summary>
	public Action m_OnUpsellFailedEffectDone = null;

	/// <summary>
	/// Receives the locked display's activeSelf each time UpdateLockedDisplay sets it.
	/// </summary>
	public Action<bool> m_OnLockedIconStatusChanged = null;

	/// <summary>
	/// When false, a caller must call Init before Activate, because Init creates the touch
	/// component and records the starting scale.
	/// </summary>
	[Header( "Note that the touch component's settings are set inside this script" )]
	[SerializeField]
	protected bool m_InitOnAwake = false;

	/// <summary>
	/// Enabled only between Activate and DeactivateTouch; Init calls DeactivateTouch, so the bag
	/// can't be tapped until Activate.
	/// </summary>
	[SerializeField]
	protected Collider m_TouchCollider = null;

	/// <summary>
	/// Receives the looping scale shake and the upsell-failed rotation shake, apart from the bag
	/// transform that gets the punch and scale-up.
	/// </summary>
	[SerializeField]
	protected Transform m_ShakeAnchor = null;

	/// <summary>
	/// Center piece shown only on the final layer transition; it scales to 30 and is then
	/// deactivated.
	/// </summary>
	[SerializeField]
	protected GameObject m_InYourFacePiece = null;

	[SerializeField]
	protected Renderer m_BagGlowRenderer = null;

	[SerializeField]
	protected ParticleSystem m_OnTapParticles = null;

	[SerializeField]
	protected ParticleSystem m_OverallParticles = null;

	[SerializeField]
	protected ParticleSystem m_MovementParticles = null;

	[Header( "Animation Anchors" )]
	[SerializeField]
	protected Transform m_ShakePanelAnchor = null;

	[Header( "Upsell Related Component" )]
	[SerializeField]
	protected Transform m_LockedDisplay = null;
	
	[SerializeField]
	protected ParticleSystem m_UpsellFailedParticleEffect = null;

	[Header( "FTUX Related Effects" )]
	[SerializeField]
	protected ParticleSystem m_FTUXParticleEffect = null;

	/// <summary>
	/// One visible layer per stage: Reset leaves only element 0 on, and each tap turns off element
	/// taps − 1 and turns on element taps while one exists.
	/// </summary>
	[SerializeField]
	protected List<GameObject> m_CoreBagPieces = new List<GameObject>();

	/// <summary>
	/// Indexed by taps − 1, so it needs at least TOTAL_TAP entries; entry 0's shrink completion is
	/// what hides all layers at the end.
	/// </summary>
	[SerializeField]
	protected List<GameObject> m_LightsRays = new List<GameObject>();

	/// <summary>
	/// Groups B, C, D and E are flung out on taps 1 to 4 respectively, through m_AllBagPieceLists.
	/// </summary>
	[SerializeField]
	protected List<GameObject> m_BagPiecesB = new List<GameObject>();

	[SerializeField]
	protected List<GameObject> m_BagPiecesC = new List<GameObject>();

	[SerializeField]
	protected List<GameObject> m_BagPiecesD = new List<GameObject>();

	[SerializeField]
	protected List<GameObject> m_BagPiecesE = new List<GameObject>();

	/// <summary>
	/// SonicBooms uses entries 0 and 1 only.
	/// </summary>
	[SerializeField]
	protected List<Transform> m_SonicBooms = new List<Transform>();

	/// <summary>
	/// Parallel by index to m_BagPiecesB; filled in Awake and read by Reset to put flung pieces
	/// back.
	/// </summary>
	protected List<Vector3> m_InitialBagPiecesBLocalPosition = new List<Vector3>();
	protected List<Vector3> m_InitialBagPiecesBLocalRotation = new List<Vector3>();

	protected List<Vector3> m_InitialBagPiecesCLocalPosition = new List<Vector3>();
	protected List<Vector3> m_InitialBagPiecesCLocalRotation = new List<Vector3>();

	protected List<Vector3> m_InitialBagPiecesDLocalPosition = new List<Vector3>();
	protected List<Vector3> m_InitialBagPiecesDLocalRotation = new List<Vector3>();

	protected List<Vector3> m_InitialBagPiecesELocalPosition = new List<Vector3>();
	protected List<Vector3> m_InitialBagPiecesELocalRotation = new List<Vector3>();

	/// <summary>
	/// Holds B, C, D and E in that order and is rebuilt on each Init; PushBagPieces picks list taps
	/// − 1.
	/// </summary>
	protected List<List<GameObject>> m_AllBagPieceLists = new List<List<GameObject>>();

	protected int m_LightRaysToShakeIndex = -1;

	/// <summary>
	/// Captured in Init and restored by ResetPanelShakeScale.
	/// </summary>
	private Vector3 m_ShakePanelAnchorLocalInitialPosition = Vector3.zero;
	private Vector3 m_ShakePanelAnchorLocalInitialEulerAngles = Vector3.zero;
	private Vector3 m_ShakePanelAnchorLocalInitialScale = Vector3.zero;

	/// <summary>
	/// Captured in Awake before any tap changes the center piece, so Reset can undo its scale-up
	/// and 232 degree spin.
	/// </summary>
	protected Vector3 m_InitialInYourFacePieceLocalScale;
	protected Vector3 m_InitialInYourFacePieceLocalRotation;

	/// <summary>
	/// Accepted taps since the last Init: 0 before the first tap, TOTAL_TAP after the last.
	/// </summary>
	protected int m_CurrentIndex = 0;

	protected bool m_IsActive = false;

	protected TouchableComponent m_TouchComponent;

	/// <summary>
	/// Latch set by OnTouchBegan and cleared by OnTouchEnded, so a held touch counts as one tap.
	/// </summary>
	protected bool m_IsTouching = false;

	/// <summary>
	/// True during the 0.45 s punch rotation after each tap; OnTapped ignores taps while it is set.
	/// </summary>
	protected bool m_IsTapAnimationPlaying = false;

	/// <summary>
	/// Recorded on the first Init only, so a later Init, after taps have enlarged the bag, still
	/// resets it to its original size.
	/// </summary>
	protected Vector3 m_InitialBagScale;
	/// <summary>
	/// Emission rate at Init, the base to which PlayOverallParticles adds 10 per tap.
	/// </summary>
	protected float m_InitialOverallEmission = 0.0f;

	protected Tweener m_ShakeTween;
	protected Tweener m_LightShake0;
	protected Tweener m_LightShake1;
	protected Tweener m_LightShake2;
	protected Tweener m_LightShake3;
	protected Tweener m_SonicBoom1Tween;
	protected Tweener m_SonicBoom2Tween;
	protected Tweener m_BagGlowRendererTween;

	private Tweener m_UpsellFailShakeTweener;
	/// <summary>
	/// Second upsell-failed stage: started when the 2 s timer ends, it raises
	/// m_OnUpsellFailedEffectDone after 1.5 s.
	/// </summary>
	private Timer m_UpsellFailedEffectTimer = new Timer( 1.5f );
	/// <summary>
	/// First upsell-failed stage: 2 s after TriggerUpsellFailedEffect it hides the bag and starts
	/// the 1.5 s timer.
	/// </summary>
	private Timer m_UpsellFailedBagDisappearTimer = new Timer( 2.0f );

	// ----------------------------------------------
	public Transform PanelShakeAnchor
	{
		get { return m_ShakePanelAnchor; }
	}

	// ----------------------------------------------
	protected void Awake()
	{
		// Set initial values for specific fields.
		FillInitialValuesLists();

		// FillInitialValuesLists has run first, so the Reset inside Init has the starting piece
		// transforms to restore.
		if( m_InitOnAwake )
		{
			Init();
		}
	}

	// ----------------------------------------------
	protected void Update()
	{
		// Both upsell-failed timers are ticked from here each frame.
		m_UpsellFailedEffectTimer.Update();
		m_UpsellFailedBagDisappearTimer.Update();
	}

	// ----------------------------------------------
	protected void OnDestroy()
	{
		// Unregisters touch and kills tweens with Kill(false), which does not run their OnComplete
		// callbacks.
		if( m_TouchComponent != null )
		{
			m_TouchComponent.UnregisterTouchComponent();
			m_TouchComponent = null;
		}

		m_OnTapDelegate = null;
		m_OnLastTapDelegate = null;
		m_OnFinalBagPiecePushedDelegate = null;

		if( m_ShakeTween != null )
		{
			m_ShakeTween.Kill( false );
			m_ShakeTween = null;
		}

		if( m_SonicBoom1Tween != null )
		{
			m_SonicBoom1Tween.Kill( false );
			m_SonicBoom1Tween = null;
		}

		if( m_SonicBoom2Tween != null )
		{
			m_SonicBoom2Tween.Kill( false );
			m_SonicBoom2Tween = null;
		}

		if( m_BagGlowRendererTween != null )
		{
			m_BagGlowRendererTween.Kill( false );
			m_BagGlowRendererTween = null;
		}

		// Stop/Clear Upsell Failed Effect Timer.
		m_UpsellFailedEffectTimer.Stop();
		// The callbacks are cleared as well as the timers stopped, dropping their references to
		// this component's methods.
		m_UpsellFailedEffectTimer.m_OnDone = null;

		// Stop/Clear Upsell Failed Bag Disappear Timer.
		m_UpsellFailedBagDisappearTimer.Stop();
		m_UpsellFailedBagDisappearTimer.m_OnDone = null;
	}

	// ----------------------------------------------
	public void Init()
	{
		// Can be called again to replay the bag: the tap count restarts at 0, while the touch
		// component and the starting bag scale are set up only the first time.
		m_CurrentIndex = 0;

		bool _isFirstInit = m_TouchComponent == null;

		if( m_TouchComponent == null )
		{
			m_TouchComponent = new TouchableComponent( this, true );
			m_TouchComponent.RegisterTouchComponent( TouchHandler.Priority.Interface1 );

			// But should swallow the touch.
			m_TouchComponent.getTouchHandler().m_swallowsTouches = true;

			// Bag should enable to handle multiple touch.
			m_TouchComponent.getTouchHandler().m_HandleMultipleTouch = true;
		}
			
		// Touch stays off after Init; Activate turns it on.
		DeactivateTouch();

		// Must come before Reset, whose DeactivateLayers walks m_AllBagPieceLists to hide every
		// piece.
		FillAllBagPieceLists();

		if( _isFirstInit )
		{
			m_InitialBagScale = transform.localScale;
		}

		for( int i = 0; i < m_SonicBooms.Count; i++ )
		{
			// Reparenting the sonic booms to the bag's parent means the bag's own punch rotation
			// and per-tap scale-up are not applied to them through it.
			m_SonicBooms[ i ].parent = transform.parent;
		}

		if( m_BagGlowRenderer != null )
		{
			// The glow renderer gets its own material copy, so the alpha changes below touch only
			// this copy and not other renderers sharing the original; each Init makes a new copy.
			m_BagGlowRenderer.sharedMaterial = new Material( m_BagGlowRenderer.sharedMaterial );
		}

		if( m_OverallParticles != null )
		{
			m_InitialOverallEmission = m_OverallParticles.emissionRate;
		}

		// Initial value.
		if( m_ShakePanelAnchor != null )
		{
			// Captured on every Init, so the anchor's pose at that moment becomes the pose
			// ResetPanelShakeScale returns to.
			m_ShakePanelAnchorLocalInitialPosition = m_ShakePanelAnchor.localPosition;
			m_ShakePanelAnchorLocalInitialEulerAngles = m_ShakePanelAnchor.localEulerAngles;
			m_ShakePanelAnchorLocalInitialScale = m_ShakePanelAnchor.localScale;
		}

		Reset();
	}

	// ----------------------------------------------
	public void Reset()
	{
		// Undoes what a tap sequence changes; the loops index the initial-value lists by each
		// piece list's count, so those lists must keep the sizes they had in Awake.
		transform.localScale = m_InitialBagScale;

		m_LightRaysToShakeIndex = -1;

		for( int i = 0; i < m_BagPiecesB.Count; i++ )
		{
			m_BagPiecesB[ i ].transform.localPosition = m_InitialBagPiecesBLocalPosition[ i ];
			m_BagPiecesB[ i ].transform.localEulerAngles = m_InitialBagPiecesBLocalRotation[ i ];
		}

		for( int i = 0; i < m_BagPiecesC.Count; i++ )
		{
			m_BagPiecesC[ i ].transform.localPosition = m_InitialBagPiecesCLocalPosition[ i ];
			m_BagPiecesC[ i ].transform.localEulerAngles = m_InitialBagPiecesCLocalRotation[ i ];
		}

		for( int i = 0; i < m_BagPiecesD.Count; i++ )
		{
			m_BagPiecesD[ i ].transform.localPosition = m_InitialBagPiecesDLocalPosition[ i ];
			m_BagPiecesD[ i ].transform.localEulerAngles = m_InitialBagPiecesDLocalRotation[ i ];
		}

		for( int i = 0; i < m_BagPiecesE.Count; i++ )
		{
			m_BagPiecesE[ i ].transform.localPosition = m_InitialBagPiecesELocalPosition[ i ];
			m_BagPiecesE[ i ].transform.localEulerAngles = m_InitialBagPiecesELocalRotation[ i ];
		}

		m_InYourFacePiece.transform.localScale = m_InitialInYourFacePieceLocalScale;
		m_InYourFacePiece.transform.localEulerAngles = m_InitialInYourFacePieceLocalRotation;

		for( int i = 0; i < m_SonicBooms.Count; i++ )
		{
			// Sonic booms restart hidden at zero scale; SonicBooms reactivates them on each tap.
			m_SonicBooms[ i ].localScale = new Vector3( 0.0f, 0.0f, 0.0f );
			m_SonicBooms[ i ].gameObject.SetActive( false );
		}

		if( m_BagGlowRenderer != null )
		{
			// Glow starts fully transparent; Activate raises it to alpha 1.
			Color _bagGlowRendererColor = m_BagGlowRenderer.sharedMaterial.color;
			_bagGlowRendererColor.a = BAG_GLOW_RENDERER_INVISIBLE_ALPHA;
			m_BagGlowRenderer.sharedMaterial.color = _bagGlowRendererColor;
		}

		// Leaves only core layer 0 visible and hides every ray, flung piece and the center piece.
		DeactivateLayers( false );
	}

	// ----------------------------------------------
	public void Activate()
	{
		// Starts the idle state: shake at strength 0.02 (tap count 0), glow set straight to alpha
		// 1 and then pulsing, and overall particles.
		m_IsActive = true;
		m_TouchCollider.enabled = true;

		PlayShakeAnimation();
		PlayBagGlowAnimation( true, true );
		PlayOverallParticles();
	}

	// ----------------------------------------------
	public void DeactivateTouch()
	{
		// OnTapped checks this flag too, so taps are refused even if a touch still reaches
		// OnTouchBegan.
		m_IsActive = false;
		m_TouchCollider.enabled = false;
	}

	// ----------------------------------------------
	// Called from outside.
	// This hide the bag completely.
	public void HideBag()
	{
		// Shrinks all light rays and then hides every layer; see Hide.
		Hide();
	}

	// ----------------------------------------------
	/// <summary>
	/// Plays the bag glow animation.
	/// </summary>
	/// <param name="instantly">True will cause bag glow to play/loop instantly.</param>
	/// <param name="loopGlow">True will cause bag glow to loop.</param>
	public void PlayBagGlowAnimation( bool instantly = false, bool loopGlow = false )
	{
		// Instant mode sets alpha 1 at once and, when looping, hands over to LoopBagGlow;
		// otherwise any running glow tween is killed and a 1.5 s fade to 1 starts, which chains
		// into LoopBagGlow when loopGlow is true.
		if( m_BagGlowRenderer != null )
		{
			if( instantly )
			{
				Color _bagGlowRendererColor = m_BagGlowRenderer.sharedMaterial.color;
				_bagGlowRendererColor.a = 1.0f;
				m_BagGlowRenderer.sharedMaterial.color = _bagGlowRendererColor;

				if( loopGlow )
				{
					LoopBagGlow();
				}
			}
			else
			{
				if( m_BagGlowRendererTween != null )
				{
					m_BagGlowRendererTween.Kill( false );
				}

				if( loopGlow )
				{
					m_BagGlowRendererTween = m_BagGlowRenderer.sharedMaterial.DOFade( 1.0f, 1.5f ).SetEase( Ease.InOutQuad ).OnComplete( LoopBagGlow );
				}
				else
				{
					m_BagGlowRendererTween = m_BagGlowRenderer.sharedMaterial.DOFade( 1.0f, 1.5f ).SetEase( Ease.InOutQuad );
				}
			}
		}
	}

	// ----------------------------------------------
	public void HideBagGlow()
	{
		// The pulse is killed before the 0.3 s fade to alpha 0, so the looping fade can't pull the
		// alpha back up.
		if( m_BagGlowRenderer != null )
		{
			if( m_BagGlowRendererTween != null )
			{
				m_BagGlowRendererTween.Kill( false );
			}

			m_BagGlowRendererTween = m_BagGlowRenderer.sharedMaterial.DOFade( BAG_GLOW_RENDERER_INVISIBLE_ALPHA, BAG_GLOW_RENDERER_FADE_OUT_DURATION ).SetEase( Ease.InOutQuad );
		}
	}

	// ----------------------------------------------
	public void PlayOverallParticles()
	{
		// If the system isn't playing it is only started, keeping its current rate; if it is, the
		// rate becomes base + 10 × taps, e.g. base + 30 after tap 3.
		if( !m_OverallParticles.isPlaying )
		{
			m_OverallParticles.Play();
		}
		else
		{
			m_OverallParticles.emissionRate = m_InitialOverallEmission + ( m_CurrentIndex * OVERALL_PARTICLES_EMISSION_PER_TAP );
		}
	}

	// ----------------------------------------------
	public void StopOverallParticles()
	{
		m_OverallParticles.Stop();
	}

	// ----------------------------------------------
	public void PlayMovementParticles()
	{
		// Play is skipped while the system is already playing, so repeated calls don't restart it.
		if( !m_MovementParticles.isPlaying )
		{
			m_MovementParticles.Play();
		}
	}

	// ----------------------------------------------
	public void StopMovementParticles()
	{
		m_MovementParticles.Stop();
	}

	// ----------------------------------------------
	public void PlayFTUXParticles()
	{
		m_FTUXParticleEffect.Play();
	}

	// ----------------------------------------------
	public void StopFTUXParticles()
	{
		m_FTUXParticleEffect.Stop();
	}

	// ----------------------------------------------
	public void ResetPanelShakeScale( bool immediately )
	{
		// Returns the panel anchor to its Init pose, either at once or through three 0.5 s tweens
		// for position, rotation and scale.
		if( immediately )
		{
			m_ShakePanelAnchor.localPosition = m_ShakePanelAnchorLocalInitialPosition;
			m_ShakePanelAnchor.localEulerAngles = m_ShakePanelAnchorLocalInitialEulerAngles;
			m_ShakePanelAnchor.localScale = m_ShakePanelAnchorLocalInitialScale;
		}
		else
		{
			m_ShakePanelAnchor.DOLocalMove( m_ShakePanelAnchorLocalInitialPosition, 0.5f );
			m_ShakePanelAnchor.DOLocalRotate( m_ShakePanelAnchorLocalInitialEulerAngles, 0.5f );
			m_ShakePanelAnchor.DOScale( m_ShakePanelAnchorLocalInitialScale, 0.5f );
		}
	}

	// ----------------------------------------------
	public void UpdateLockedDisplay( bool useForceValue = false, bool forceValue = false )
	{
		// With no locked display assigned, nothing is shown and the listener is not told.
		if( m_LockedDisplay != null )
		{
			// A forced value overrides the upsell state from Global.UpsellHelper; the listener
			// gets the resulting activeSelf either way.
			if( useForceValue )
			{
				m_LockedDisplay.gameObject.SetActive( forceValue );
			}
			else
			{
				m_LockedDisplay.gameObject.SetActive( Global.UpsellHelper.IsInUpsell );
			}

			if( m_OnLockedIconStatusChanged != null )
			{
				m_OnLockedIconStatusChanged( m_LockedDisplay.gameObject.activeSelf );
			}
		}
	}

	// ----------------------------------------------
	public void TriggerUpsellFailedEffect()
	{
		// Hide Bag Glow.
		m_BagGlowRenderer.enabled = false;

		// Stop all particle effects.
		m_OnTapParticles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
		m_OverallParticles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
		m_MovementParticles.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );

		// Any earlier fail shake is killed first so two calls don't stack shakes; the new one
		// rotates m_ShakeAnchor on z by up to 45 degrees, 0.75 s per loop, endlessly until the
		// disappear timer ends.
		if( m_UpsellFailShakeTweener != null )
		{
			m_UpsellFailShakeTweener.Kill( false );
			m_UpsellFailShakeTweener = null;
		}

		// Start Bag Rotating Shake.
		m_UpsellFailShakeTweener = m_ShakeAnchor
			.DOShakeRotation( 0.75f, new Vector3(0, 0, 45), 5, 30, false )
			.SetEase( Ease.Linear )
			.SetLoops( -1, LoopType.Incremental );

		// Start Diappearing Bag Timer.
		m_UpsellFailedBagDisappearTimer.Stop();

		// The timer was stopped just above, so a repeat call restarts the full 2 s countdown to
		// OnUpsellFailedBagDisappearedTimerDone.
		m_UpsellFailedBagDisappearTimer.IsHandlingPauseManager = true;
		m_UpsellFailedBagDisappearTimer.m_OnDone = OnUpsellFailedBagDisappearedTimerDone;
		m_UpsellFailedBagDisappearTimer.Start();
	}

	// ----------------------------------------------
	protected void OnUpsellFailedBagDisappearedTimerDone()
	{
		// Hide/Deactivate Layers.
		DeactivateLayers( deactivateAll : true );

		// Hide Bag Locked.
		m_LockedDisplay.gameObject.SetActive( false );

		// The endless rotation shake is killed and the anchor's rotation zeroed, because the
		// killed shake leaves it at whatever angle it had reached.
		if( m_UpsellFailShakeTweener != null )
		{
			m_UpsellFailShakeTweener.Kill( false );
			m_UpsellFailShakeTweener = null;
		}

		m_ShakeAnchor.localEulerAngles = Vector3.zero;

		// Trigger Upsell Failed Particle Effects
		if( m_UpsellFailedParticleEffect != null )
		{
			m_UpsellFailedParticleEffect.Play();
		}

		// Start Timer For Upsell Failed Effect Duration.
		m_UpsellFailedEffectTimer.Stop();

		// 1.5 s after this start, OnUpsellFailedEffectTimerDone raises the done delegate.
		m_UpsellFailedEffectTimer.IsHandlingPauseManager = true;
		m_UpsellFailedEffectTimer.m_OnDone = OnUpsellFailedEffectTimerDone;
		m_UpsellFailedEffectTimer.Start();
	}

	// ----------------------------------------------
	protected void OnUpsellFailedEffectTimerDone()
	{
		if( m_OnUpsellFailedEffectDone != null )
		{
			m_OnUpsellFailedEffectDone();
		}
	}

	// ----------------------------------------------
	protected void OnTapped()
	{
		// The upsell path ignores m_IsActive and the tap count; it turns off TouchManager touch
		// handling and drops the bag 1000 units in 0.75 s.
		if( Global.UpsellHelper.IsInUpsell && FlowManager.Instance.CurrentView as BuilderView != null )
		{
			// Captured before the tween, so the bag returns to its pre-drop position right after
			// the delegate runs.
			Vector3 initialLocalPosition = transform.localPosition;
			SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;

			transform.DOLocalMoveY( -1000.0f, 0.75f ).OnComplete( () => 
				{
					if( m_OnUpsellTapedDelegate != null )
					{
						m_OnUpsellTapedDelegate();
					}

					transform.localPosition = initialLocalPosition;
				}
			);
		}
		else
		{
			// Taps count only while active and after the previous punch ends; with TOTAL_TAP = 4
			// the fourth accepted tap turns touch off, so m_CurrentIndex stops at 4 here.
			if( m_IsActive && !m_IsTapAnimationPlaying )
			{
				m_CurrentIndex++;

				if( m_OnTapDelegate != null )
				{
					m_OnTapDelegate();
				}

				Progress();

				if( m_CurrentIndex == TOTAL_TAP )
				{
					DeactivateTouch();

					if( m_OnLastTapDelegate != null )
					{
						m_OnLastTapDelegate();
					}
				}
			}
		}
	}

	// ----------------------------------------------
	protected void Progress()
	{
		// Disable currently active layer.
		m_CoreBagPieces[ m_CurrentIndex - 1 ].SetActive( false );

		// m_CurrentIndex is 1 to 4 here and layer taps − 1 has just been hidden. With four core
		// layers, taps 1 to 3 show layers 1 to 3 and play that tap's SFX; tap 4 opens the bag: the
		// glow fades and the center piece scales to 30 in 0.25 s while spinning 232 degrees.
		if( m_CurrentIndex < m_CoreBagPieces.Count )
		{
			// Enable next layer.
			m_CoreBagPieces[ m_CurrentIndex ].SetActive( true );

			// Play bag shaking loop sfx.
			Global.SFXData.PlayTabPayoffBagSFX( m_CurrentIndex );
		}
		else
		{
			// Deactivate Bag Glow.
			HideBagGlow();
			
			// Activate middle bag piece.
			// Deactivation is done at OnInYourFacePieceScaledUp
			m_InYourFacePiece.SetActive( true );

			// Scale bag middle piece on the middle of last tap.
			m_InYourFacePiece.transform.DOScale( 30, 0.25f ).SetEase( Ease.InQuad ).OnComplete( OnInYourFacePieceScaledUp );

			// A coroutine, so the final-piece delegate fires 0.15 s into the 0.25 s scale-up,
			// before it finishes.
			this.StartStoppableCoroutine( OnLastPieceAlmostScaledUp() );

			m_InYourFacePiece.transform.DOLocalRotate( new Vector3( 0, 0, 232.0f ), 0.22f, RotateMode.LocalAxisAdd );
			AudioManager.Instance.PlaySFX( "TRSB_PO_BagOpen" );
		}

		// Push current index.
		PushBagPieces();

		// Light rays.
		ScaleUpLightRays();

		// Bag punch.
		PlayTapAnimation();

		// Bag shake.
		PlayShakeAnimation();
	}

	// ----------------------------------------------
	protected void PushBagPieces()
	{
		// Get the references of the bag pieces to push.
		List<GameObject> _bagPiecesToPush = m_AllBagPieceLists[ m_CurrentIndex - 1 ];

		// Push the bag piece towards the front.
		for( int i = 0; i < _bagPiecesToPush.Count; i++ )
		{
			// Each piece goes, in 0.2 s, to the world point direction × 1300, where direction is
			// the unit vector from the bag to the piece with the z difference removed. A piece 3
			// right of and 4 above the bag goes to (780, 1040, 0); a piece on the bag's x and y
			// gets a zero direction and goes to the world origin.
			_bagPiecesToPush[ i ].SetActive( true );
			Vector3 _direction = ( new Vector3( _bagPiecesToPush[ i ].transform.position.x, _bagPiecesToPush[ i ].transform.position.y, transform.position.z ) - transform.position ).normalized;
			Vector3 _force = _direction * FORCE_PUSH;

			_bagPiecesToPush[ i ].transform.DOMove( _force, PUSH_DURATION ).SetEase( Ease.InQuad );
		}
	}

	// ----------------------------------------------
	protected IEnumerator OnLastPieceAlmostScaledUp()
	{
		// WaitForSeconds runs on scaled time, so this delay follows the time scale.
		yield return new WaitForSeconds( 0.15f );

		if( m_OnFinalBagPiecePushedDelegate != null )
		{
			m_OnFinalBagPiecePushedDelegate();
		}
	}

	// ----------------------------------------------
	protected void OnInYourFacePieceScaledUp()
	{
		m_InYourFacePiece.SetActive( false );
	}

	// ----------------------------------------------
	protected void ScaleUpLightRays()
	{
		// This counter starts at -1 and is set back to -1 in Reset. Taps 1 to 4 make it 0 to
		// 3, and OnLightRayScaleUp reads its value only when the 0.2 s scale-up ends.
		m_LightRaysToShakeIndex++;

		m_LightsRays[ m_CurrentIndex - 1 ].SetActive( true );
		m_LightsRays[ m_CurrentIndex - 1 ].transform.DOScale( 1.0f, PUSH_DURATION ).SetEase( Ease.InQuad ).OnComplete( OnLightRayScaleUp );
	}

	// ----------------------------------------------
	protected void OnLightRayScaleUp()
	{
		// Reads the shared counter when the 0.2 s ray scale-up ends; taps are blocked for the 0.45
		// s punch, so the counter still matches the ray that finished. Rays 0 to 2 get an endless
		// scale shake; ray 3 finishing ends the sequence by killing those shakes and calling Hide.
		if( m_LightRaysToShakeIndex == 0 )
		{
			m_LightShake0 = m_LightsRays[ m_LightRaysToShakeIndex ].transform
				.DOShakeScale( 1.0f, 0.05f, 20, 90, false )
				.SetLoops( -1, LoopType.Incremental );
		}
		else if( m_LightRaysToShakeIndex == 1 )
		{
			m_LightShake1 = m_LightsRays[ m_LightRaysToShakeIndex ].transform
				.DOShakeScale( 1.0f, 0.05f, 20, 90, false )
				.SetLoops( -1, LoopType.Incremental );
		}
		else if( m_LightRaysToShakeIndex == 2 )
		{
			m_LightShake2 = m_LightsRays[ m_LightRaysToShakeIndex ].transform
				.DOShakeScale( 1.0f, 0.05f, 20, 90, false )
				.SetLoops( -1, LoopType.Incremental );
		}
		else if( m_LightRaysToShakeIndex == 3 )
		{
			m_LightShake0.Kill( false );
			m_LightShake1.Kill( false );
			m_LightShake2.Kill( false );

			Hide();
		}
	}

	// ----------------------------------------------
	protected void Hide()
	{
		// Kills the ray shakes that exist, then shrinks every ray to zero over 0.75 s; only ray
		// 0's tween calls OnReadyToHide, which deactivates all layers once the shrink ends.
		if( m_LightShake0 != null )
		{
			m_LightShake0.Kill( false );
		}

		if( m_LightShake1 != null )
		{
			m_LightShake1.Kill( false );
		}

		if( m_LightShake2 != null )
		{
			m_LightShake2.Kill( false );
		}

		if( m_LightShake3 != null )
		{
			m_LightShake3.Kill( false );
		}

		for( int i = 0; i < m_LightsRays.Count; i++ )
		{
			if( i == 0 )
			{
				m_LightsRays[ i ].transform.DOScale( Vector3.zero, 0.75f ).SetEase( Ease.InQuad ).OnComplete( OnReadyToHide );
			}
			else
			{
				m_LightsRays[ i ].transform.DOScale( Vector3.zero, 0.75f ).SetEase( Ease.InQuad );
			}
		}

	}

	// ----------------------------------------------
	protected void PlayTapAnimation()
	{
		// Cleared by the punch's OnComplete 0.45 s later; OnTapped refuses taps in between.
		m_IsTapAnimationPlaying = true;

		// Punch strength is INITIAL_PUNCH_SCALE × (taps + 1) and the scale target is
		// m_InitialBagScale + 15 × taps per axis, both over 0.45 s, so each tap hits harder and
		// leaves the bag bigger.
		base.transform
			.DOPunchRotation( INITIAL_PUNCH_SCALE + ( INITIAL_PUNCH_SCALE * m_CurrentIndex ), 0.45f, this.PUNCH_SCALE_VIBRATO, this.PUNCH_SCALE_ELASTICITY )
			.OnComplete( OnTapAnimationDone );
		
		base.transform
			.DOScale( m_InitialBagScale +  ( BAG_SCALE_UP_PER_HIT * m_CurrentIndex ), 0.45f )
			.SetEase( Ease.OutBounce );

		// A coroutine, because the second boom starts 0.12 s after the first.
		this.StartStoppableCoroutine( SonicBooms() );

		// Stop and Clear before Play make each tap burst start from empty instead of adding to the
		// last one's particles.
		m_OnTapParticles.Stop();

		// Clear old on tap particles.
		m_OnTapParticles.Clear();

		m_OnTapParticles.Play();
		PlayOverallParticles();
	}

	// ----------------------------------------------
	protected void PlayShakeAnimation()
	{
		// Only one shake runs on m_ShakeAnchor. Below TOTAL_TAP it loops endlessly at 0.02 × (taps
		// + 1); at TOTAL_TAP a single 0.5 s shake at 0.1 with fade-out takes over.
		if( m_ShakeTween != null )
		{
			m_ShakeTween.Kill( false );
		}

		if( m_CurrentIndex < ( TOTAL_TAP ) )
		{
			// SHAKE INDEFINITELY UNTIL THE BAG OPENS.
			m_ShakeTween = m_ShakeAnchor
				.DOShakeScale( 1.0f, SHAKE_STRENGHT_PER_TAP * ( m_CurrentIndex + 1 ), this.SHAKE_VIBRATO, this.SHAKE_RANDOMNESS, false )
				.SetLoops( -1, LoopType.Incremental );
		}
		else
		{
			// SHAKE ONCE, WHEN THE BAG OPENS.
			m_ShakeTween = m_ShakeAnchor
				.DOShakeScale( 0.5f, SHAKE_STRENGHT_PER_TAP * ( m_CurrentIndex + 1 ), this.SHAKE_VIBRATO, this.SHAKE_RANDOMNESS, true );
		}
	}

	// ----------------------------------------------
	protected IEnumerator SonicBooms()
	{
		////SONIC BOOM 1
		//////////////////

		if( m_SonicBoom1Tween != null )
		{
			// Kill(false) skips OnSonicBoom1Complete, so the ring stays active; the next two lines
			// restart it from zero.
			m_SonicBoom1Tween.Kill( false );
		}

		m_SonicBooms[ 0 ].gameObject.SetActive( true );
		m_SonicBooms[ 0 ].localScale = Vector3.zero;

		m_SonicBoom1Tween = m_SonicBooms[ 0 ]
			.DOScale( SONIC_BOOM_FULL_SCALE, BAG_GLOW_RENDERER_FADE_OUT_DURATION )
			.SetEase( Ease.OutQuad )
			.OnComplete( OnSonicBoom1Complete );

		// A 0.12 s gap, shorter than the 0.3 s grow, so the two rings overlap.
		yield return new WaitForSeconds( TIME_BETWEEN_SONIC_BOOM );

		////SONIC BOOM 2
		//////////////////

		if( m_SonicBoom2Tween != null )
		{
			m_SonicBoom2Tween.Kill( false );
		}

		m_SonicBooms[ 1 ].gameObject.SetActive( true );
		m_SonicBooms[ 1 ].localScale = Vector3.zero;

		m_SonicBoom2Tween = m_SonicBooms[ 1 ]
			.DOScale( SONIC_BOOM_FULL_SCALE, BAG_GLOW_RENDERER_FADE_OUT_DURATION )
			.SetEase( Ease.OutQuad )
			.OnComplete( OnSonicBoom2Complete );
	}

	// ----------------------------------------------
	protected void OnSonicBoom1Complete()
	{
		// Each ring returns to zero scale and is hidden once its grow completes.
		m_SonicBooms[ 0 ].localScale = Vector3.zero;
		m_SonicBooms[ 0 ].gameObject.SetActive( false );
	}

	// ----------------------------------------------
	protected void OnSonicBoom2Complete()
	{
		m_SonicBooms[ 1 ].localScale = Vector3.zero;
		m_SonicBooms[ 1 ].gameObject.SetActive( false );
	}

	// ----------------------------------------------
	protected void OnTapAnimationDone()
	{
		m_IsTapAnimationPlaying = false;
	}

	// ----------------------------------------------
	protected void LoopBagGlow()
	{
		// Yoyo loop between the starting alpha and 0.75, 2 s per leg: after a fade to 1, the glow
		// pulses 1 → 0.75 → 1 until killed.
		if( m_BagGlowRendererTween != null )
		{
			m_BagGlowRendererTween.Kill( false );
		}

		m_BagGlowRendererTween = m_BagGlowRenderer.sharedMaterial
			.DOFade( 0.75f, 2.0f )
			.SetEase( Ease.InOutQuad )
			.SetLoops( -1, LoopType.Yoyo );
	}

	// ----------------------------------------------
	protected void FillInitialValuesLists()
	{
		// Note that this only have to be called once (unless clear is necessary for any reason).
		// If you need to reset, call Reset() instead.

		m_InitialBagPiecesBLocalPosition.Clear();
		// Clearing first keeps these lists parallel to the piece lists if this runs again; Awake
		// calls it before any tap moves the pieces.
		m_InitialBagPiecesBLocalRotation.Clear();

		m_InitialBagPiecesCLocalPosition.Clear();
		m_InitialBagPiecesCLocalRotation.Clear();

		m_InitialBagPiecesDLocalPosition.Clear();
		m_InitialBagPiecesDLocalRotation.Clear();

		m_InitialBagPiecesELocalPosition.Clear();
		m_InitialBagPiecesELocalRotation.Clear();

		for( int i = 0; i < m_BagPiecesB.Count; i++ )
		{
			m_InitialBagPiecesBLocalPosition.Add( m_BagPiecesB[ i ].transform.localPosition );
			m_InitialBagPiecesBLocalRotation.Add( m_BagPiecesB[ i ].transform.localEulerAngles );
		}

		for( int i = 0; i < m_BagPiecesC.Count; i++ )
		{
			m_InitialBagPiecesCLocalPosition.Add( m_BagPiecesC[ i ].transform.localPosition );
			m_InitialBagPiecesCLocalRotation.Add( m_BagPiecesC[ i ].transform.localEulerAngles );
		}

		for( int i = 0; i < m_BagPiecesD.Count; i++ )
		{
			m_InitialBagPiecesDLocalPosition.Add( m_BagPiecesD[ i ].transform.localPosition );
			m_InitialBagPiecesDLocalRotation.Add( m_BagPiecesD[ i ].transform.localEulerAngles );
		}

		for( int i = 0; i < m_BagPiecesE.Count; i++ )
		{
			m_InitialBagPiecesELocalPosition.Add( m_BagPiecesE[ i ].transform.localPosition );
			m_InitialBagPiecesELocalRotation.Add( m_BagPiecesE[ i ].transform.localEulerAngles );
		}

		// Also records the center piece's scale and rotation, which the final tap changes.
		m_InitialInYourFacePieceLocalScale = m_InYourFacePiece.transform.localScale;
		m_InitialInYourFacePieceLocalRotation = m_InYourFacePiece.transform.localEulerAngles;
	}

	// ----------------------------------------------
	protected void FillAllBagPieceLists()
	{
		// The order sets which group a tap flings: B on tap 1 through E on tap 4.
		m_AllBagPieceLists.Clear();
		m_AllBagPieceLists.Add( m_BagPiecesB );
		m_AllBagPieceLists.Add( m_BagPiecesC );
		m_AllBagPieceLists.Add( m_BagPiecesD );
		m_AllBagPieceLists.Add( m_BagPiecesE );
	}

	// ----------------------------------------------
	protected void DeactivateLayers( bool deactivateAll )
	{
		// With deactivateAll false only core layer 0 stays on (Reset); with true every core layer
		// is hidden. Rays go to zero scale so their next DOScale to 1 grows from nothing.
		for( int i = 0; i < m_CoreBagPieces.Count; i++)
		{
			if( deactivateAll )
			{
				m_CoreBagPieces[ i ].SetActive( false );
			}
			else
			{
				m_CoreBagPieces[ i ].SetActive( i == 0 );
			}
		}

		for( int i = 0; i < m_LightsRays.Count; i++)
		{
			m_LightsRays[ i ].transform.localScale = Vector3.zero;
			m_LightsRays[ i ].SetActive( false );
		}

		for( int i = 0; i < m_AllBagPieceLists.Count; i++ )
		{
			for( int j = 0; j < m_AllBagPieceLists[ i ].Count; j++ )
			{
				m_AllBagPieceLists[ i ][ j ].SetActive( false );
			}
		}

		m_InYourFacePiece.SetActive( false );
	}

	// ----------------------------------------------
	protected void OnReadyToHide()
	{
		DeactivateLayers( true );
	}

	// ----------------------------------------------
	public bool OnTouchBegan( TouchEvent evt )
	{
		// Only the first touch-began since the last touch ended becomes a tap; true is returned
		// whether or not a tap was taken.
		if( !m_IsTouching )
		{
			m_IsTouching = true;
			OnTapped();
		}

		return true;
	}

	// ----------------------------------------------
	public void OnTouchMoved( TouchEvent evt )
	{
	}

	// ----------------------------------------------
	public void OnTouchEnded( TouchEvent evt )
	{
		// Re-arms OnTouchBegan for the next tap.
		m_IsTouching = false;
	}
}
