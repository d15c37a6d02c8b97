/*
 * Drives the box-opening reward animation: the box glows and shakes, bounces and vanishes in an
 * explosion, its contents appear and idle, then fly one by one into a collection button that then
 * shrinks away. Init must run first; it stores the box, clones both background materials and
 * builds one item per train and per free or bagged pack entry. StartPayoffSequence then drives a
 * chain in which each stage starts the next through a tween OnComplete, a Timer callback or an
 * item's shown event. Update must keep ticking both timers for the chain to advance. Touch input
 * is off from the start of the sequence until OnPayoffDone turns it back on and raises
 * m_OnBoxPayoffDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraTia.Extensions;
using DG.Tweening;
using System.Linq;

public class BoxPayoff : MonoBehaviour
{
	/// <summary>
	/// Raised once by OnPayoffDone after the collection button has shrunk away; OnDestroy clears
	/// it.
	/// </summary>
	public System.Action m_OnBoxPayoffDone;
	public LocalizedText m_AdsDisabledText;

    [SerializeField] protected Renderer m_SemiDarkBackground;
    [SerializeField] protected Renderer m_Background;
    [SerializeField] protected BudgeSprite m_BoxGlowSprite;
    [SerializeField] protected ParticleSystem m_ExplosionParticles;
    [SerializeField] protected ParticleSystem m_OverallParticles;
    [SerializeField] protected ParticleSystem m_GodRaysParticles;
    [SerializeField] protected Transform m_CollectionButtonContainer;
    [SerializeField] protected BudgeSprite m_CollectionButtonGlowSprite;
    [SerializeField] protected Transform m_CollectionButtonSonicBoom;
    [SerializeField] protected GameObject m_AdsDisabledParent;
    [SerializeField] protected List<Transform> m_GodRays = new List<Transform>();
    [SerializeField] protected List<Transform> m_SonicBooms = new List<Transform>();
    /// <summary>
    /// Placement slots for the created items, matched by index; PreplaceBoxItems needs at least as
    /// many anchors as items or the indexer throws.
    /// </summary>
    [SerializeField] protected List<Transform> m_BoxItemsAnchors = new List<Transform>();
    protected List<BoxPayoff2DItem> m_BoxItems = new List<BoxPayoff2DItem>();
    /// <summary>
    /// The same items ordered by descending world x, built when they start flying; completions are
    /// matched against this order by index.
    /// </summary>
    protected List<BoxPayoff2DItem> m_SortedBoxItems = new List<BoxPayoff2DItem>();
    protected Box m_Box;
    /// <summary>
    /// Reused for two stages: idle time before the button shows, then the wait before the items
    /// fly.
    /// </summary>
    protected Timer m_GeneralTimer = new Timer(0.0f);
    protected Timer m_ExplosionTimer = new Timer(0.0f);
    /// <summary>
    /// These three fields gate how often the collection button may restart its flash while items
    /// keep arriving.
    /// </summary>
    protected bool m_CollectionButtonFlashing;
    protected bool m_CanForceCollectionButtonFlash;
    protected int m_CanForceCollectionButtonFlashCount;
    /// <summary>
    /// Counts finished item flights; it is never reset, so one instance supports one run.
    /// </summary>
    protected int m_ItemMovementCompleteCount;
    protected float m_GodRaysParticlesFullEmissionCount;
    protected Tweener m_CollectionButtonGlowTweener;
    protected Tweener m_CollectionButtonSonicBoomTweener;
    /// <summary>
    /// One scale tween per sorted item, indexed like m_SortedBoxItems, so OnDestroy can kill any
    /// still running.
    /// </summary>
    protected Tweener[] m_BoxItemsScaleDownTweeners;
    protected Tweener m_UpdateBoxGlowAlphaTweener;
    protected Tweener m_UpdateGodRaysEmissionRateTweener;
    protected Tweener m_UpdateSemiDarkBackgroundAlphaTweener;
    protected Tweener m_UpdateBackgroundAlphaTweener;

    protected const float BG_APPEARANCE_DURATION = 0.5f;
    protected const float BOX_GLOW_APPEARANCE_DURATION = 3.5f;
    protected const float BOX_GLOW_DISAPPEARANCE_DURATION = 0.8f;
    protected const float GOD_RAYS_APPEARANCE_DURATION = 0.3f;
    protected const float GOD_RAYS_DISAPPEARANCE_DURATION = 0.3f;
    protected readonly Vector3 SONIC_BOOM_FULL_SCALE = new Vector3( 6.25f, 6.25f, 6.25f );
    protected const float TIME_BETWEEN_SONIC_BOOM = 0.12f;
    protected const string BOX_PAYOFF_ITEM_PREFAB_PATH = "prefabs/StoreBoxes/BoxPayoffItem";
    protected const float BOX_ITEM_IDLING_DURATION = 2.0f;
    protected const float COLLECTION_BUTTON_DURATION_BEFORE_FLASH_FOR_PRESENTATION = 0.75f;
    protected const float COLLECTION_BUTTON_GLOW_DURATION = 0.25f;
    protected readonly Vector3 COLLECTION_BUTTON_SONIC_BOOM_FULL_SCALE = new Vector3( 0.9f, 0.9f, 0.9f );
    protected const float MIN_TOY_MOVEMENT_DURATION = 1.0f;
    protected const int FORCE_COLLECTION_BUTTON_FLASH_COUNT = 3;
    protected const string BAGS_FLY_TO_BUTTON_TAG = "BagsFlyToButtonTag";

    /// <summary>
    /// Tween target for the semi-dark fade. The setter writes sharedMaterial, which after Init is
    /// this renderer's own copy, so other users of the original material keep their alpha.
    /// </summary>
    protected float UpdateSemiDarkBackgroundAlpha
    {
        get
        {
            return m_SemiDarkBackground.material.color.a;
        }

        set
        {
            Color color = m_SemiDarkBackground.material.color;
            color.a = value;
            m_SemiDarkBackground.sharedMaterial.color = color;
        }
    }

    protected float UpdateBackgroundAlpha
    {
        get
        {
            return m_Background.material.color.a;
        }

        set
        {
            Color color = m_Background.material.color;
            color.a = value;
            m_Background.sharedMaterial.color = color;
        }
    }

    protected float UpdateBoxGlowAlpha
    {
        get
        {
            return m_BoxGlowSprite.Alpha;
        }

        set
        {
            m_BoxGlowSprite.Alpha = value;
        }
    }

    protected float UpdateGodRaysEmissionRate
    {
        get
        {
            return m_GodRaysParticles.emissionRate;
        }

        set
        {
            m_GodRaysParticles.emissionRate = value;
        }
    }

    protected float UpdateCollectionButtonGlowAlpha
    {
        get
        {
            return m_CollectionButtonGlowSprite.Alpha;
        }

        set
        {
            m_CollectionButtonGlowSprite.Alpha = value;
        }
    }

	// Unity Methods
    protected void Update()
    {
        // The timers advance only here, so the explosion and collection stages stall if this
        // component is disabled.
        m_GeneralTimer.Update();
        m_ExplosionTimer.Update();
    }

	protected void OnDestroy()
	{
		// Dropping the callback and killing the stored tweens stops a late OnComplete from
		// reaching this destroyed object.
		m_OnBoxPayoffDone = null;

		if( m_CollectionButtonGlowTweener != null )
		{
			m_CollectionButtonGlowTweener.Kill();
			m_CollectionButtonGlowTweener = null;
		}

		if( m_CollectionButtonSonicBoomTweener != null )
		{
			m_CollectionButtonSonicBoomTweener.Kill();
			m_CollectionButtonSonicBoomTweener = null;
		}

		// The item objects are children of this transform, so only the list itself is released
		// here.
		m_BoxItems.Clear();
		m_BoxItems = null;

        if (m_BoxItemsScaleDownTweeners != null)
        {
            for (int i = 0; i < m_BoxItemsScaleDownTweeners.Length; ++i)
            {
                if (m_BoxItemsScaleDownTweeners[i] != null)
                {
                    m_BoxItemsScaleDownTweeners[i].Kill();
                    m_BoxItemsScaleDownTweeners[i] = null;
                }
            }
        }

		if( m_UpdateBoxGlowAlphaTweener != null )
		{
			m_UpdateBoxGlowAlphaTweener.Kill();
			m_UpdateBoxGlowAlphaTweener = null;
		}

		if( m_UpdateGodRaysEmissionRateTweener != null )
		{
			m_UpdateGodRaysEmissionRateTweener.Kill();
			m_UpdateGodRaysEmissionRateTweener = null;
		}

		if( m_UpdateSemiDarkBackgroundAlphaTweener != null )
		{
			m_UpdateSemiDarkBackgroundAlphaTweener.Kill();
			m_UpdateSemiDarkBackgroundAlphaTweener = null;
		}

		if( m_UpdateBackgroundAlphaTweener != null )
		{
			m_UpdateBackgroundAlphaTweener.Kill();
			m_UpdateBackgroundAlphaTweener = null;
		}

	}

    // Custom Methods
	public void Init( Box box )
	{
		// Everything below needs m_Box, so it is stored before any other step.
		m_Box = box;
        
		SetGlowSize();

		// Instantiate the background container
		m_Background.material = new Material( m_Background.material );
		// The cloned material starts fully transparent so the later fade to 1 begins from nothing.
		Color backgroundColor = m_Background.sharedMaterial.color; backgroundColor.a = 0.0f; m_Background.sharedMaterial.color = backgroundColor;
        // Moving the background under the current view lets it cover that view rather than only
        // this object's area.
        m_Background.transform.parent = FlowManager.Instance.CurrentView.transform;
        m_Background.gameObject.SetActive( false );

		// Instantiate the semi-dark background container
		m_SemiDarkBackground.material = new Material( m_SemiDarkBackground.material );
		Color semiDarkBackgroundColor = m_SemiDarkBackground.sharedMaterial.color; semiDarkBackgroundColor.a = 0.0f; m_SemiDarkBackground.sharedMaterial.color = semiDarkBackgroundColor;
        // The cast assumes the current view is a StoreLorvoliaView; any other view makes the cast
        // yield null and the parent lookup throw.
        m_SemiDarkBackground.transform.parent = ( FlowManager.Instance.CurrentView as StoreLorvoliaView ).BoxPayoffSemiDarkBackgroundAnchor;
		// Clears the local offset so the background sits exactly on its new anchor.
		m_SemiDarkBackground.transform.Reset();
        m_SemiDarkBackground.gameObject.SetActive( false );

		// Instantiate the box glow sprite container
		m_BoxGlowSprite.Alpha = 0.0f;
		m_BoxGlowSprite.gameObject.SetActive( false );

		// Reset the god rays
		for( int i=0; i<m_GodRays.Count; ++i )
		{
			// God rays and sonic booms start at zero scale because their appearance is a scale-up
			// from nothing.
			m_GodRays[i].localScale = Vector3.zero;
			m_GodRays[i].gameObject.SetActive( false );
		}

		// Reset the sonic booms
		for( int i=0; i<m_SonicBooms.Count; ++i )
		{
			m_SonicBooms[i].localScale = Vector3.zero;
			m_SonicBooms[i].gameObject.SetActive( false );
		}

		// Instantiate the collection button container
		m_CollectionButtonContainer.localScale = Vector3.zero;
		m_CollectionButtonContainer.gameObject.SetActive( false );

		// Instantiate the collection button glow sprite container
		m_CollectionButtonGlowSprite.Alpha = 0.0f;
		m_CollectionButtonGlowSprite.gameObject.SetActive( false );

		// Instantiate the collection button sonic boom container
		m_CollectionButtonSonicBoom.localScale = Vector3.zero;
		m_CollectionButtonSonicBoom.gameObject.SetActive( false );

		// Items must exist before they can be placed, so creation comes first.
		CreateBoxItems();
        PreplaceBoxItems();
	}

    protected void SetGlowSize()
    {
        // Pack IDs containing "MINI" get a smaller glow shifted down; the others keep their
        // position and only get a larger scale.
        if( m_Box.PackID.Contains( "MINI" ) )
        {
            m_BoxGlowSprite.transform.localPosition = new Vector3( 0, -37, -100 );
            m_BoxGlowSprite.transform.localScale = new Vector3( 0.7f, 1.2f, 1.0f );
        }

        else
        {
            m_BoxGlowSprite.transform.localScale = new Vector3( 1.3f, 1.7f, 1.0f );
        }
    }

	public void ShowSemiDarkenBackground()
	{
        m_SemiDarkBackground.gameObject.SetActive( true );

		if( m_UpdateSemiDarkBackgroundAlphaTweener != null )
		{
			m_UpdateSemiDarkBackgroundAlphaTweener.Kill();
			m_UpdateSemiDarkBackgroundAlphaTweener = null;
		}

        // Fades to half opacity over 1.5 seconds; a tween still running is killed first so two
        // tweens never fight over the alpha.
        m_UpdateSemiDarkBackgroundAlphaTweener = DOTween.To( () => UpdateSemiDarkBackgroundAlpha, x => { UpdateSemiDarkBackgroundAlpha = x; }, 0.5f, 1.5f )
            .SetEase( Ease.InOutQuad );
	}

    public void StartPayoffSequence()
    {
        // Cancelling current touches and then disabling input keeps the player from interacting
        // until OnPayoffDone turns it back on.
        TouchManager.Instance.CancelAllTouches();
        TouchManager.Instance.IsHandlingTouches = false;

        // The glow and god rays are reparented before the glow starts so they follow the box's
        // shake and bounce.
        SetFXParentToBox();
        PlayBoxGlowing();

        AudioManager.Instance.PlaySFX( "TRSB_PS_BoxOpens" );
    }

    // Pre-bounce & explosion
    protected void PlayBoxGlowing()
    {
        m_BoxGlowSprite.gameObject.SetActive( true );

        if( m_UpdateBoxGlowAlphaTweener != null )
        {
            m_UpdateBoxGlowAlphaTweener.Kill();
        }

        // The glow rises to full over 3.5 seconds, and its completion starts the bounce, so this
        // tween sets the pace of the whole opening.
        m_UpdateBoxGlowAlphaTweener = DOTween.To( () => UpdateBoxGlowAlpha, x => { UpdateBoxGlowAlpha = x; }, 1.0f, BOX_GLOW_APPEARANCE_DURATION )
            .SetEase( Ease.InQuad )
            .OnComplete( PlayPreExplosionBounce );

        // The two shakes last 0.7 plus 2.8 seconds, matching the 3.5 second glow, so the shaking
        // ends as the bounce begins; the second shake is wider and uses more vibrations.
        Sequence sequenceY = DOTween.Sequence();
        sequenceY.Append( m_Box.BoxAnchor.DOShakePosition( 0.7f, new Vector3( 0.025f, 0.025f, 0.0f ), 5, 90.0f, false, false ).SetEase( Ease.InQuad ) );
        sequenceY.Append( m_Box.BoxAnchor.DOShakePosition( 2.8f, new Vector3( 0.065f, 0.065f, 0.0f ), 10, 90.0f, false, false ).SetEase( Ease.OutExpo ) );

        StartCoroutine( ShowGodRays() );

        // The current rate is saved, then emission starts at zero and ramps to 1 alongside the
        // glow.
        m_GodRaysParticlesFullEmissionCount = m_GodRaysParticles.emissionRate;
        m_GodRaysParticles.emissionRate = 0;
        m_GodRaysParticles.Play();

        if( m_UpdateGodRaysEmissionRateTweener != null )
        {
            m_UpdateGodRaysEmissionRateTweener.Kill();
        }

        m_UpdateGodRaysEmissionRateTweener = DOTween.To( () => UpdateGodRaysEmissionRate, x => { UpdateGodRaysEmissionRate = x; }, 1.0f, BOX_GLOW_APPEARANCE_DURATION )
            .SetEase( Ease.InQuad );
    }
    
    protected IEnumerator ShowGodRays()
    {
        // The rays begin halfway through the glow, 1.75 seconds after it starts.
        yield return new WaitForSeconds( BOX_GLOW_APPEARANCE_DURATION / 2.0f );

        float totalGodRaysDuration = 1.45f;
        // Spreads the rays across 1.45 seconds; with 5 rays each starts 0.29 seconds after the
        // previous one.
        float delayBetweenGodRay = totalGodRaysDuration / m_GodRays.Count;
        for( int i=0; i<m_GodRays.Count; ++i )
        {
            m_GodRays[i].gameObject.SetActive( true );

            float delay = delayBetweenGodRay * i;
            // The rays are children of the box anchor, so dividing by its world x-scale makes them
            // reach a world x-scale of about 1 whatever the box's size.
            float scale = 1.0f / m_Box.BoxAnchor.lossyScale.x;
			m_GodRays[i].DOScale( scale, GOD_RAYS_APPEARANCE_DURATION ).SetDelay( delay );
        }
    }

    protected void PlayPreExplosionBounce()
    {
        // The explosion begins 0.7 seconds in, while the bounce below is still growing the box
        // (0.4 to 0.8 seconds).
        m_ExplosionTimer.m_OnDone = PlayExplosionSegment;
        m_ExplosionTimer.IsHandlingPauseManager = true;
        m_ExplosionTimer.Start( 0.7f );

        Vector3 fullBoxScale = m_Box.BoxAnchor.localScale;

        Sequence bounceSequence = DOTween.Sequence();
        // The bounce shrinks the anchor to 0.8 of its size and then swells it to 1.6 times over
        // the next 0.4 seconds.
        bounceSequence.Append( m_Box.BoxAnchor.DOScale( fullBoxScale * BOX_GLOW_DISAPPEARANCE_DURATION, 0.4f ).SetEase( Ease.InOutQuad ) );
        bounceSequence.Append( m_Box.BoxAnchor.DOScale( fullBoxScale * 1.6f, 0.4f ).SetEase( Ease.InOutCirc ) );
        // The container vanishes while the anchor is restored in the same step, so the anchor ends
        // at its original scale with the box hidden.
        bounceSequence.Append( m_Box.BoxContainer.DOScale( 0.0f, 0.4f ).SetEase( Ease.InCirc ).OnComplete( OnBoxHidden ) );
        bounceSequence.Join( m_Box.BoxAnchor.DOScale( fullBoxScale, 0.4f ).SetEase( Ease.InCirc ) );
    }

    protected void PlayExplosionSegment()
    {
        if( m_UpdateBoxGlowAlphaTweener != null )
        {
            m_UpdateBoxGlowAlphaTweener.Kill();
        }

        // The glow fades out linearly over 0.8 seconds and is then deactivated.
        m_UpdateBoxGlowAlphaTweener = DOTween.To( () => UpdateBoxGlowAlpha, x => { UpdateBoxGlowAlpha = x; }, 0.0f, BOX_GLOW_DISAPPEARANCE_DURATION )
            .SetEase( Ease.Linear )
            .OnComplete( OnBoxGlowDisappeared );

        for( int i=0; i<m_GodRays.Count; ++i )
        {
            // The last ray runs 5 percent longer, so its OnComplete, which hides all rays, fires
            // after every other ray has shrunk.
            if( i == m_GodRays.Count - 1 )
            {
                m_GodRays[i].DOScale( 0.0f, GOD_RAYS_DISAPPEARANCE_DURATION * 1.05f )
                    .OnComplete( OnGodRaysHidden );
            }

            else
            {
                m_GodRays[i].DOScale( 0.0f, GOD_RAYS_DISAPPEARANCE_DURATION );
            }
        }

        m_Background.gameObject.SetActive( true );

		if( m_UpdateBackgroundAlphaTweener != null )
		{
			m_UpdateBackgroundAlphaTweener.Kill();
			m_UpdateBackgroundAlphaTweener = null;
		}

        m_UpdateBackgroundAlphaTweener = DOTween.To( () => UpdateBackgroundAlpha, x => { UpdateBackgroundAlpha = x; }, 1.0f, BG_APPEARANCE_DURATION )
            .SetEase( Ease.InQuad );

		if( m_UpdateSemiDarkBackgroundAlphaTweener != null )
		{
			m_UpdateSemiDarkBackgroundAlphaTweener.Kill();
			m_UpdateSemiDarkBackgroundAlphaTweener = null;
		}

        // The semi-dark layer tweens to 0.5 again over 1.5 seconds and is then deactivated,
        // leaving the opaque background in front.
        m_UpdateSemiDarkBackgroundAlphaTweener = DOTween.To( () => UpdateSemiDarkBackgroundAlpha, x => { UpdateSemiDarkBackgroundAlpha = x; }, 0.5f, 1.5f )
            .SetEase( Ease.InOutQuad )
            .OnComplete( OnSemiDarkBackgroundHidden );

        m_GodRaysParticles.Stop();
        m_ExplosionParticles.Play();
        m_OverallParticles.Play();

        // Started by name, so a call to StopCoroutine with the same name can stop it.
        StartCoroutine( "PlaySonicBooms" );

        // Hooking the last item's shown event starts the idle stage when that item finishes
        // showing; m_BoxItems must hold at least one item or this index fails.
        m_BoxItems[m_BoxItems.Count - 1].m_OnItemShown += PlayBoughtToysIdleAnimationSegment;

        for( int i=0; i<m_BoxItems.Count; ++i )
        {
            m_BoxItems[i].Show();
        }
    }

    protected void PlayBoughtToysIdleAnimationSegment()
    {
        for( int i=0; i<m_BoxItems.Count; ++i )
        {
            m_BoxItems[i].PlayIdleAnimation();
        }

        // After the items have idled for 2 seconds the collection button appears.
        m_GeneralTimer.m_OnDone = ShowCollectionButton;
        m_GeneralTimer.IsHandlingPauseManager = true;
        m_GeneralTimer.Start( BOX_ITEM_IDLING_DURATION );
    }

    // Collection button
    protected void ShowCollectionButton()
    {
        // The items start flying 0.75 seconds after the button begins its 1 second grow, so they
        // set off while it is still growing.
        m_GeneralTimer.m_OnDone = PlayBoughtToysMovementToCollection;
        m_GeneralTimer.IsHandlingPauseManager = true;
        m_GeneralTimer.Start( COLLECTION_BUTTON_DURATION_BEFORE_FLASH_FOR_PRESENTATION );

        PlayCollectionButtonPresentationSequence();

        AudioManager.Instance.PlaySFX( "TRSB_PS_ButtonIN" );
    }

    protected void PlayBoughtToysMovementToCollection()
    {
        m_BoxItemsScaleDownTweeners = new Tweener[ m_BoxItems.Count ];
        // Sorting by descending x sends the rightmost item first.
        m_SortedBoxItems = m_BoxItems.OrderByDescending( o => o.transform.position.x ).ToList();

        for( int i=0; i<m_SortedBoxItems.Count; ++i )
        {
            m_SortedBoxItems[i].StopIdleAnimation();

            // This is each item's flight duration: 1.0 plus 0.12 per position, so item 2 takes
            // 1.24 seconds. Durations rise with the index, so items arrive in sorted order.
            float delay = MIN_TOY_MOVEMENT_DURATION + TIME_BETWEEN_SONIC_BOOM * i;

            // Picks at random which axis lands 3 percent early; only the slower axis gets the
            // completion callback, so each item reports exactly once.
            int randomTrue = Random.Range( 0, 2 );
            if( randomTrue == 0 )
            {
                m_SortedBoxItems[i].transform.DOMoveX( m_CollectionButtonContainer.transform.position.x, delay * 0.97f ).SetEase( Ease.InQuart );
                m_SortedBoxItems[i].transform.DOMoveY( m_CollectionButtonContainer.transform.position.y, delay ).SetEase( Ease.InQuart ).OnComplete( OnSingleBoxItemMovementCompleted );
            }

            else
            {
                m_SortedBoxItems[i].transform.DOMoveX( m_CollectionButtonContainer.transform.position.x, delay ).SetEase( Ease.InQuart ).OnComplete( OnSingleBoxItemMovementCompleted );
                m_SortedBoxItems[i].transform.DOMoveY( m_CollectionButtonContainer.transform.position.y, delay * 0.97f ).SetEase( Ease.InQuart );
            }

            // Each item ends at half its starting x-scale, applied to all axes, over the same
            // duration as its flight.
            m_BoxItemsScaleDownTweeners[i] = m_SortedBoxItems[i].transform.DOScale( m_SortedBoxItems[i].transform.localScale.x * 0.5f, delay ).SetEase( Ease.InQuart );
        }        

        // The looping flight sound is started only if it is not already playing, so it is never
        // layered.
        if( !AudioManager.Instance.IsLoopingSFXPlaying( BAGS_FLY_TO_BUTTON_TAG ) )
        {
            AudioManager.Instance.PlayLoopingSFX( BAGS_FLY_TO_BUTTON_TAG, "TRSB_PS_BagsFly" );
        }
    }

    protected void OnSingleBoxItemMovementCompleted()
	{
        // Relies on arrival in sorted order, so the item at the current count is the one that just
        // landed.
        m_SortedBoxItems[m_ItemMovementCompleteCount].gameObject.SetActive( false );
        m_ItemMovementCompleteCount++;

        PlayCollectionButtonFlash();

		// Only the final arrival ends the flight stage and stops the looping sound.
		if( m_ItemMovementCompleteCount == m_SortedBoxItems.Count )
		{
			OnLastToysMovedToCollection();

            if( AudioManager.Instance.IsLoopingSFXPlaying( BAGS_FLY_TO_BUTTON_TAG ) )
            {
                AudioManager.Instance.StopLoopingSFX( BAGS_FLY_TO_BUTTON_TAG );
            }
		}
	}

    protected void OnLastToysMovedToCollection()
    {
        m_OverallParticles.Stop();

        // The button waits one glow duration (0.25 seconds) so the last flash can show, then
        // shrinks over 0.5 seconds before the payoff ends.
        m_CollectionButtonContainer.DOScale( 0.0f, 0.5f ).SetEase( Ease.OutExpo ).SetDelay( COLLECTION_BUTTON_GLOW_DURATION ).OnComplete( OnCollectionButtonHidden );

        AudioManager.Instance.PlaySFX( "TRSB_PS_ButtonOUT" );
    }

    protected void OnCollectionButtonHidden()
    {
        m_CollectionButtonContainer.gameObject.SetActive( false );

        OnPayoffDone();
    }

    protected void OnPayoffDone()
    {
        // Input comes back before the callback runs, so the callback's handler can already accept
        // touches.
        TouchManager.Instance.IsHandlingTouches = true;

        if( m_OnBoxPayoffDone != null )
            m_OnBoxPayoffDone();

        m_AdsDisabledText.gameObject.SetActive( false );
    }

    protected void CreateBoxItems()
    {
        // The prefab is loaded once and reused for every item.
        BoxPayoff2DItem prefab = Resources.Load<BoxPayoff2DItem>( BOX_PAYOFF_ITEM_PREFAB_PATH );

        // Train payoffs
        List<ToyStoreData> trains = m_Box.Trains;
        // Items are added trains first, then free pack items, then bagged ones; this order decides
        // which anchor each one gets and which item is last to show.
        for( int i=0; i<trains.Count; ++i )
        {
            BoxPayoff2DItem instance = GameObject.Instantiate<BoxPayoff2DItem>( prefab );
            instance.transform.parent = transform;
            string assetName = trains[i].name;
            // Train names containing "Classic" get true as the second Init argument, the others
            // false.
            if( assetName.Contains( "Classic" ) )
            {
                instance.Init( assetName.AssetNameToEnum<GameEnums.eEngineId>(), true );
            }

            else
            {
                instance.Init( assetName.AssetNameToEnum<GameEnums.eEngineId>(), false );
            }

            m_BoxItems.Add( instance );
        }

        // Pack payoffs
        string packID = m_Box.PackID;
        WinnableObjectManager.FreeAndBaggedLists packItems = WinnableObjectManager.Instance.GetAllPackItems( packID );

        for( int i=0; i<packItems.Free.Count; ++i )
        {
            BoxPayoff2DItem instance = GameObject.Instantiate<BoxPayoff2DItem>( prefab );
            instance.transform.parent = transform;
            // Free pack items get true and bagged ones false as the second Init argument.
            instance.Init( packItems.Free[i], true );
            m_BoxItems.Add( instance );
        }

        for( int i=0; i<packItems.Bagged.Count; ++i )
        {
            BoxPayoff2DItem instance = GameObject.Instantiate<BoxPayoff2DItem>( prefab );
            instance.transform.parent = transform;
            instance.Init( packItems.Bagged[i], false );
            m_BoxItems.Add( instance );
        }
    }

    protected void PreplaceBoxItems()
    {
        for( int i=0; i<m_BoxItems.Count; ++i )
        {
            // Item i goes to anchor i.
            m_BoxItems[i].transform.position = m_BoxItemsAnchors[i].position;
        }
    }

    protected void SetFXParentToBox()
    {
        // Puts the glow and rays under the box anchor so they follow its transforms.
        m_BoxGlowSprite.transform.parent = m_Box.BoxAnchor;

        for( int i=0; i<m_GodRays.Count; ++i )
        {
            m_GodRays[i].parent = m_Box.BoxAnchor;
        }
    }

    protected void SetFXParentToBoxPayoff()
    {
        // Moves the glow and rays back under this object.
        m_BoxGlowSprite.transform.parent = transform;

        for( int i=0; i<m_GodRays.Count; ++i )
        {
            m_GodRays[i].parent = transform;
        }
    }

    protected void OnBoxHidden()
    {
        m_Box.BoxContainer.gameObject.SetActive( false );
    }

    protected void OnBoxGlowDisappeared()
    {
        m_BoxGlowSprite.gameObject.SetActive( false );
    }

    protected void OnGodRaysHidden()
    {
        for( int i=0; i<m_GodRays.Count; ++i )
        {
            m_GodRays[i].gameObject.SetActive( false );
        }
    }
    
    protected IEnumerator PlaySonicBooms()
    {
        // Needs at least two sonic booms; the second starts 0.12 seconds after the first, and each
        // grows to 6.25 over 0.3 seconds before it is hidden.
        m_SonicBooms[0].gameObject.SetActive( true );
        m_SonicBooms[0].DOScale( SONIC_BOOM_FULL_SCALE, 0.3f ).SetEase( Ease.OutQuad ).OnComplete( OnSonicBoom1Complete );

        yield return new WaitForSeconds( TIME_BETWEEN_SONIC_BOOM );

        m_SonicBooms[1].gameObject.SetActive( true );
        m_SonicBooms[1].DOScale( SONIC_BOOM_FULL_SCALE, 0.3f ).SetEase( Ease.OutQuad ).OnComplete( OnSonicBoom2Complete );
    }

    protected void OnSonicBoom1Complete()
    {
        m_SonicBooms[0].gameObject.SetActive( false );
    }

    protected void OnSonicBoom2Complete()
    {
        m_SonicBooms[1].gameObject.SetActive( false );

        // The ads message shows only the first time; seeing it saves the flag so later payoffs
        // keep it hidden.
        if( SaveManager.Instance.Load( "HasSeenAdMessage", false ) )
        {
            m_AdsDisabledParent.SetActive( false );
        }

        else
        {
            m_AdsDisabledParent.SetActive( true );
            SaveManager.Instance.Save( "HasSeenAdMessage", true );
        }
    }

    protected void PlayCollectionButtonPresentationSequence()
    {
        m_CollectionButtonContainer.gameObject.SetActive( true );
        m_CollectionButtonContainer.transform.DOScale( 1.0f, 1.0f ).SetEase( Ease.OutBack );
    }

    protected void PlayCollectionButtonFlash()
    {
        // A flash starts when none is running or when a restart is allowed. Items arrive 0.12
        // seconds apart and a flash lasts 0.5 seconds: the first arrival starts one, the next
        // three only count, the third sets the restart flag, and the fourth, at 0.48 seconds,
        // restarts the flash.
        if( !m_CollectionButtonFlashing || m_CanForceCollectionButtonFlash )
        {
            m_CollectionButtonFlashing = true;
            m_CanForceCollectionButtonFlash = false;
            
            if( m_CollectionButtonGlowTweener != null )
            {
                m_CollectionButtonGlowTweener.Kill();
            }

            if( m_CollectionButtonSonicBoomTweener != null )
            {
                m_CollectionButtonSonicBoomTweener.Kill();
            }

            // Glow
            m_CollectionButtonGlowSprite.gameObject.SetActive( true );
            m_CollectionButtonGlowSprite.Alpha = 0.0f;
            // The glow rises over 0.25 seconds and yoyos back, 0.5 seconds in all, before clearing
            // the flashing state.
            m_CollectionButtonGlowTweener = DOTween.To( () => UpdateCollectionButtonGlowAlpha, x => { UpdateCollectionButtonGlowAlpha = x; }, 1.0f, COLLECTION_BUTTON_GLOW_DURATION )
                .SetLoops( 2, LoopType.Yoyo )
                .SetEase( Ease.InOutQuad )
                .OnComplete( OnCollectionButtonGlowComplete );

            // Sonic boom
            m_CollectionButtonSonicBoom.gameObject.SetActive( true );
            m_CollectionButtonSonicBoom.localScale = Vector3.zero;
            // The button's boom restarts from zero each flash, grows to 0.9 over 0.25 seconds and
            // is then hidden.
            m_CollectionButtonSonicBoomTweener = m_CollectionButtonSonicBoom.DOScale( COLLECTION_BUTTON_SONIC_BOOM_FULL_SCALE, COLLECTION_BUTTON_GLOW_DURATION ).SetEase( Ease.InOutQuad ).OnComplete( OnCollectionButtonSonicBoomComplete );
        }

        else if( !m_CanForceCollectionButtonFlash )
        {
            m_CanForceCollectionButtonFlashCount++;
            if( m_CanForceCollectionButtonFlashCount == FORCE_COLLECTION_BUTTON_FLASH_COUNT )
            {
                m_CanForceCollectionButtonFlashCount = 0;
                m_CanForceCollectionButtonFlash = true;
            }
        }
    }

    protected void OnCollectionButtonGlowComplete()
    {
        m_CollectionButtonFlashing = false;
        // A finished flash leaves a restart allowed, so the next call always starts a fresh flash.
        m_CanForceCollectionButtonFlash = true;
        m_CollectionButtonGlowSprite.gameObject.SetActive( false );
    }

    protected void OnCollectionButtonSonicBoomComplete()
    {
        m_CollectionButtonSonicBoom.gameObject.SetActive( false );
    }

    protected void OnSemiDarkBackgroundHidden()
    {
        m_SemiDarkBackground.gameObject.SetActive( false );
    }
}
