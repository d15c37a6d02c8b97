/*
 * Plays the blueprint reward effect. Touch input is cancelled and blocked, and idle particles play
 * while a store background fades from opaque to transparent. Then the blueprint shrinks, swells
 * and settles, with an explosion and two expanding rings firing partway through. Init must run
 * first to supply the renderer and blueprint and to reset the rings. When the scale sequence ends,
 * touch input is restored and m_OnPayoffDone fires. The explosion delay runs on a Timer that
 * Update ticks each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;

public class MainMenuBlueprintPayoff : MonoBehaviour
{
    // INSPECTOR SERIALIZED FIELDS
    [SerializeField]
    protected ParticleSystem m_IdleParticles;
    [SerializeField]
    protected ParticleSystem m_ExplosionParticles;
    [SerializeField]
    protected List<Transform> m_SonicBooms = new List<Transform>();

    /// <summary>
    /// Uses its own copy of the background material, made on the first Init, so fading changes that
    /// copy.
    /// </summary>
    protected Renderer m_BackgroundRenderer;
    protected Booklet m_Blueprint;
    protected Timer m_ExplosionTimer = new Timer(0.0f);

    protected Tweener m_UpdateBackgroundAlphaTweener;

    protected readonly Vector3 SONIC_BOOM_FULL_SCALE = new Vector3(6.25f, 6.25f, 1.0f);
    protected const float BG_DISAPPEARANCE_DURATION = 1.0f;
    protected const float TIME_BETWEEN_SONIC_BOOM = 0.12f;

    public System.Action m_OnPayoffDone;



    // MonoBehaviour
    // ------------------------------------------------------------------------
    protected void Update()
    {
        m_ExplosionTimer.Update();
    }

    protected void OnDestroy()
    {
        m_OnPayoffDone = null;
        m_BackgroundRenderer = null;
        m_Blueprint = null;
        if (m_UpdateBackgroundAlphaTweener != null)
        {
            m_UpdateBackgroundAlphaTweener.Kill();
            m_UpdateBackgroundAlphaTweener = null;
        }
    }

    // Getters and Setters
    // ------------------------------------------------------------------------
    protected float UpdateBackgroundAlpha
    {
        get { return m_BackgroundRenderer.material.color.a; }
        set
        {
            // The current colour is read and written back with only its alpha replaced, so the
            // tween changes transparency alone.
            Color col = m_BackgroundRenderer.material.color;
            col.a = value;
            m_BackgroundRenderer.sharedMaterial.color = col;
        }
    }


    // General Functions
    // ------------------------------------------------------------------------
    public void Init(Renderer storeBackgroundRenderer, Booklet blueprint)
    {
        // Only the first renderer passed in is kept; later calls reuse it and just restore full
        // alpha and hide it.
        if (m_BackgroundRenderer == null)
        {
            m_BackgroundRenderer = storeBackgroundRenderer;
            m_BackgroundRenderer.material = new Material(m_BackgroundRenderer.material);
        }
        Color col = m_BackgroundRenderer.material.color;
        col.a = 1.0f;
        m_BackgroundRenderer.sharedMaterial.color = col;
        m_BackgroundRenderer.gameObject.SetActive(false);
        
        m_Blueprint = blueprint;

        for (int i = 0; i < m_SonicBooms.Count; i++)
        {
            // Rings start hidden at zero scale so PlaySonicBooms can grow them from nothing.
            m_SonicBooms[i].localScale = Vector3.zero;
            m_SonicBooms[i].gameObject.SetActive(false);
        }
    }

    public void StartPayoffSequence()
    {
        SingletonComponent<TouchManager>.Instance.CancelAllTouches();
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        m_IdleParticles.Play();

        FadeOutBackground();
    }


    protected void FadeOutBackground()
    {
        m_BackgroundRenderer.gameObject.SetActive(true);
        // Any fade still running is killed first so two tweens never drive the alpha at once.
        if (m_UpdateBackgroundAlphaTweener != null)
        {
            m_UpdateBackgroundAlphaTweener.Kill();
            m_UpdateBackgroundAlphaTweener = null;
        }
        // Alpha falls from its current value, 1 after Init, to 0 over 1 second; the InCirc ease
        // keeps it nearly opaque early and drops it quickly at the end.
        m_UpdateBackgroundAlphaTweener = DOTween.To(() => UpdateBackgroundAlpha, x => UpdateBackgroundAlpha = x, 0.0f, BG_DISAPPEARANCE_DURATION)
            .SetEase(Ease.InCirc)
            .OnComplete(PlayBlueprintScaleSequence);
    }

    protected void PlayBlueprintScaleSequence()
    {
        m_IdleParticles.Stop();

        // The explosion fires 0.65 seconds into the 1.2-second scale sequence, during the swell
        // from 0.8x toward 1.6x.
        m_ExplosionTimer.m_OnDone = PlayExplosionSegment;
        m_ExplosionTimer.IsHandlingPauseManager = true;
        m_ExplosionTimer.Start(0.65f);

        Vector3 StartScale = m_Blueprint.transform.localScale;
        Sequence scaleSeq = DOTween.Sequence();

        scaleSeq.Append(m_Blueprint.transform.DOScale(StartScale * 0.8f, 0.4f).SetEase(Ease.InOutQuad));
        scaleSeq.Append(m_Blueprint.transform.DOScale(StartScale * 1.6f, 0.4f).SetEase(Ease.InOutCirc));
        // Append returns the sequence, so OnComplete hangs on the whole three-step sequence and
        // fires when the return to the start scale ends, 1.2 seconds in.
        scaleSeq.Append(m_Blueprint.transform.DOScale(StartScale, 0.4f).SetEase(Ease.InCirc)).OnComplete(OnBlueprintBackToNormalScale);
    }

    protected void PlayExplosionSegment()
    {
        m_ExplosionParticles.Play();
        // The coroutine indexes the first two rings, so m_SonicBooms needs at least two entries.
        StartCoroutine("PlaySonicBooms");
    }

    protected void OnBlueprintBackToNormalScale()
    {
        OnPayoffDone();
    }

    protected void OnPayoffDone()
    {
        // Touch handling comes back before the callback runs, so the callback can take input
        // straight away.
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
        if (m_OnPayoffDone != null)
        {
            m_OnPayoffDone();
        }
    }

    protected IEnumerator PlaySonicBooms()
    {
        // The second ring starts 0.12 seconds after the first; each grows over 0.3 seconds and
        // hides itself when done, so both are visible together for 0.18 seconds.
        m_SonicBooms[0].gameObject.SetActive(true);
        m_SonicBooms[0].DOScale(SONIC_BOOM_FULL_SCALE, 0.3f).SetEase(Ease.OutQuad).OnComplete(OnSonicBoom1Complete);

        yield return new WaitForSeconds(TIME_BETWEEN_SONIC_BOOM);

        m_SonicBooms[1].gameObject.SetActive(true);
        m_SonicBooms[1].DOScale(SONIC_BOOM_FULL_SCALE, 0.3f).SetEase(Ease.OutQuad).OnComplete(OnSonicBoom2Complete);
    }

    protected void OnSonicBoom1Complete()
    {
        m_SonicBooms[0].gameObject.SetActive(false);
    }

    protected void OnSonicBoom2Complete()
    {
        m_SonicBooms[1].gameObject.SetActive(false);
    }
}
