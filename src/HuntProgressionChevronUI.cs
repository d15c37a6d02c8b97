/*
 * Fades a chevron's glow in when the gauge ratio reaches m_ActivationRatio and fades it out when
 * the ratio drops below it, over 0.25 s each way. m_IsGlowActive makes each crossing fire once.
 * For example, with a threshold of 0.5, going from 0.49 to 0.5 shows the glow and plays the burst,
 * and a later 0.48 starts the fade-out. The glow object is enabled before fading in and disabled
 * only after the fade-out completes.
 */
using UnityEngine;
using DG.Tweening;

public class HuntProgressionChevronUI : MonoBehaviour
{
    [SerializeField]
    protected BudgeSprite m_ChevronGlowSprite;

    [SerializeField]
    protected float m_ActivationRatio;

    [SerializeField]
    protected ParticleSystem m_ActivationParticles;

    protected bool m_IsGlowActive;

    protected Tweener m_AlphaTweener;

    /*
     * Native methods
     */
    protected void OnDestroy()
    {
        // Kill the tween if it exists
        if (m_AlphaTweener != null)
        {
            m_AlphaTweener.Kill();
            m_AlphaTweener = null;
        }
    }

    /*
     * Init
     */
    public void Init()
    {
        m_ChevronGlowSprite.Alpha = 0f;
    }

    /*
     * Update
     */
    public void OnFillerRatioChanged(float ratio)
    {
        if (m_IsGlowActive && ratio < m_ActivationRatio)
        {
            HideGlow();
        } else if (!m_IsGlowActive && ratio >= m_ActivationRatio)
        {
            ShowGlow();
        }
    }

    protected void ShowGlow()
    {
        m_ChevronGlowSprite.gameObject.SetActive(true);

        m_IsGlowActive = true;

        if (m_AlphaTweener != null)
        {
            // Kill without completing also drops a pending hide's OnComplete, so the object is not
            // disabled during the new fade-in.
            m_AlphaTweener.Kill();
        }

        m_AlphaTweener = DOTween.To(
            () => { return m_ChevronGlowSprite.Alpha; }
            , x => m_ChevronGlowSprite.Alpha = x
            , 1f
            , 0.25f
        ).SetEase(Ease.Linear);

        // Play the payoff burst
        if (m_ActivationParticles != null)
        {
            m_ActivationParticles.Play();
        }
    }

    protected void HideGlow()
    {
        m_IsGlowActive = false;

        if (m_AlphaTweener != null)
        {
            m_AlphaTweener.Kill();
        }

        m_AlphaTweener = DOTween.To(
            () => { return m_ChevronGlowSprite.Alpha; }
            , x => m_ChevronGlowSprite.Alpha = x
            , 0f
            , 0.25f
        ).SetEase(Ease.Linear).OnComplete(OnChevronGlowHidden);
    }

    protected void OnChevronGlowHidden()
    {
        m_ChevronGlowSprite.gameObject.SetActive(false);
    }
}
