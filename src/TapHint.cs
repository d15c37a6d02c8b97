/*
 * Shows the object and pulses its scale between its rest size and 80% of it, half a second each
 * way, until stopped or destroyed.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A hand that taps where the player should: shown and pulsing while started.
/// </summary>
public class TapHint : MonoBehaviour
{
    protected const float TAP_DURATION = 0.5f;
    protected const float TAP_SCALE = 0.8f;

    protected Tween m_TapTweener;
    protected Vector3 m_InitialScale = Vector3.one;

    public void
    StartHint()
    {
        // Stopping first puts back the rest scale, so a restart records that size rather than a
        // mid-pulse one that would shrink every later pulse.
        StopHint();
        gameObject.SetActive(true);
        m_InitialScale = transform.localScale;
        m_TapTweener = transform.DOScale(m_InitialScale * TAP_SCALE, TAP_DURATION).SetLoops(-1, LoopType.Yoyo);
    }

    public void
    StartHint(Vector3 position)
    {
        transform.position = position;
        StartHint();
    }

    public void
    StopHint()
    {
        if (m_TapTweener != null)
        {
            // The rest size is restored only when a pulse was running; the object is hidden either
            // way.
            m_TapTweener.Kill();
            m_TapTweener = null;
            transform.localScale = m_InitialScale;
        }
        gameObject.SetActive(false);
    }

    protected void
    OnDestroy()
    {
        if (m_TapTweener != null)
        {
            m_TapTweener.Kill();
        }
    }
}
