using UnityEngine;
using DG.Tweening;

/// <summary>
/// Pulses the home button glow once after a blueprint challenge is completed, driven by saved flags
/// keyed on the builder mode ID.
/// </summary>
public class BluePrintCompletionCheckMark : MonoBehaviour
{
#region Inspector Variables

    [SerializeField]
    protected BudgeSprite m_HomeButtonGlow;

#endregion

    protected bool   m_IsShown = false;
    protected Tweener   m_GlowTween = null;

    // on destroy
    protected void OnDestroy()
    {
        // kill the home button glow tweening
        if (m_GlowTween != null)
        {
            m_GlowTween.Kill(false);
            m_GlowTween = null;
        }
    }

    // initialize the check mark object
    public void Initialize()
    {
        if (m_HomeButtonGlow != null)
        {
            m_HomeButtonGlow.gameObject.SetActive(false);
        }

        // given the current builder mode and track ID get the completed saved state
        if (ToolProvider.GetCurrentBuilderMode() != null && ToolProvider.GetCurrentBuilderMode().IsBlueprint)
        {
            if (SaveManager.Instance.Load(ToolProvider.GetCurrentBuilderMode().ID, false) == true)
            {
                // The pulse flag is cleared before starting the effect, so it plays only once per
                // set flag even if Initialize runs again.
                if (SaveManager.Instance.Load(ToolProvider.GetCurrentBuilderMode().ID + "BackButtonPulse", false) == true)
                {
                    SaveManager.Instance.Save(ToolProvider.GetCurrentBuilderMode().ID + "BackButtonPulse", false);
                    StartFX();
                }
            }
        }
    }

    // stop any fx
    public void StopFX()
    {
        // stop back button tweening
        if (m_GlowTween != null)
        {
            // The reference is kept after the kill; OnDestroy and StartFX kill it again.
            m_GlowTween.Kill(false);
        }
        if (m_HomeButtonGlow != null)
        {
            m_HomeButtonGlow.gameObject.SetActive(false);
        }
    }

    // start the fx
    protected void StartFX()
    {
        // Guards against stacking a second pulse on the same object; m_IsShown is never reset, so
        // StopFX does not allow a restart.
        if (m_IsShown == false)
        {
            m_IsShown = true;

            // pulse on the back button in case the kid has completed the challenge on the first time for this session
            if (m_HomeButtonGlow != null)
            {
                m_HomeButtonGlow.gameObject.SetActive(true);
                // Starting from zero alpha makes the first loop fade in rather than jump.
                m_HomeButtonGlow.Alpha = 0;

                if (m_GlowTween != null)
                {
                    m_GlowTween.Kill(false);
                }
                // Four yoyo loops of 0.5s give two full in/out pulses after a 2s delay; completion
                // chains into the repeating glow.
                m_GlowTween = DOTween.To(() => m_HomeButtonGlow.Alpha, x => m_HomeButtonGlow.Alpha = x, 1f, 0.5f).SetLoops(4, LoopType.Yoyo).SetDelay(2.0f).SetEase(Ease.InOutQuad).OnComplete(PlayGlowAnimation);
            }
        }
    }

    // play the glow animation
    protected void PlayGlowAnimation()
    {
        if (m_HomeButtonGlow != null)
        {
            if (m_GlowTween != null)
            {
                m_GlowTween.Kill(false);
            }
            // Re-arms itself on completion, so the glow repeats every 5s plus 2s of pulsing until
            // StopFX or OnDestroy kills it.
            m_GlowTween = DOTween.To(() => m_HomeButtonGlow.Alpha, x => m_HomeButtonGlow.Alpha = x, 1f, 0.5f).SetLoops(4, LoopType.Yoyo).SetDelay(5.0f).SetEase(Ease.InOutQuad).OnComplete(PlayGlowAnimation);
        }
    }
}
