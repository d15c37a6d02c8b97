/*
 * Start calls Initialize once to record where the panel was placed; Show and Hide call it too, so
 * a call before Start still captures that position first. Every move goes through Move, which
 * stops any running tween before starting the next, then reports through OnAnimationComplete.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A piece of interface that slides out of the screen when hidden: hiding moves it by
/// m_HiddenPositionDiff from where it was placed, showing moves it back, each over
/// m_AnimationDuration. Both delegates are told when a move ends (true: now hidden).
/// </summary>
public class UIPanel : SubjectObserver
{
    public delegate void PanelAnimationCompleteDelegate(bool isHidden);

    public PanelAnimationCompleteDelegate PanelAnimationComplete;

    public float m_AnimationDuration = 0.3f;
    public Vector3 m_HiddenPositionDiff;

    [SerializeField]
    protected bool m_HideOnStart;

    /// <summary>
    /// Flips when a move starts, not when it ends, so IsHidden and the delegates report the target
    /// state.
    /// </summary>
    protected bool m_IsHidden;
    protected PanelAnimationCompleteDelegate m_PanelAnimationCompleteDelegate;
    protected Tween m_MoveTweener;
    protected bool m_Initialized;
    /// <summary>
    /// Both targets derive from this; moving the panel by other means afterwards does not change
    /// them.
    /// </summary>
    protected Vector3 m_ShownLocalPosition;

    public bool IsHidden { get { return m_IsHidden; } }

    protected override void
    Start()
    {
        base.Start();
        Initialize();
    }

    protected override void
    OnDestroy()
    {
        base.OnDestroy();
        if (m_MoveTweener != null)
        {
            m_MoveTweener.Kill();
            m_MoveTweener = null;
        }
    }

    public virtual void
    Show(bool playSFX = true, bool canPause = true)
    {
        Initialize();
        // A repeated Show returns here without restarting the move or calling the delegates.
        if (!m_IsHidden)
        {
            return;
        }
        m_IsHidden = false;
        Move(m_ShownLocalPosition, m_AnimationDuration);
    }

    public void
    Hide(bool playSFX = true, bool canPause = true)
    {
        Hide(m_AnimationDuration, playSFX, canPause);
    }

    public virtual void
    Hide(float duration, bool playSFX = true, bool canPause = true)
    {
        Initialize();
        if (m_IsHidden)
        {
            return;
        }
        m_IsHidden = true;
        Move(m_ShownLocalPosition + m_HiddenPositionDiff, duration);
    }

    public void
    HideImmediate()
    {
        Hide(0f, false, false);
    }

    protected void
    Initialize()
    {
        if (m_Initialized)
        {
            return;
        }
        // Set before HideImmediate, because Hide calls Initialize again and would otherwise
        // recurse without end.
        m_Initialized = true;
        m_ShownLocalPosition = transform.localPosition;
        if (m_HideOnStart)
        {
            HideImmediate();
        }
    }

    protected void
    Move(Vector3 localPosition, float duration)
    {
        if (m_MoveTweener != null)
        {
            // DOTween's Kill skips OnComplete by default, so an interrupted move reports nothing;
            // the new one starts from the current spot.
            m_MoveTweener.Kill();
            m_MoveTweener = null;
        }
        // HideImmediate passes 0f: the panel jumps to the shown position plus m_HiddenPositionDiff
        // and the delegates run before Hide returns.
        if (duration <= 0f)
        {
            transform.localPosition = localPosition;
            OnAnimationComplete();
            return;
        }
        m_MoveTweener = transform.DOLocalMove(localPosition, duration).OnComplete(OnAnimationComplete);
    }

    protected void
    OnAnimationComplete()
    {
        m_MoveTweener = null;
        if (m_PanelAnimationCompleteDelegate != null)
        {
            m_PanelAnimationCompleteDelegate(m_IsHidden);
        }
        if (PanelAnimationComplete != null)
        {
            PanelAnimationComplete(m_IsHidden);
        }
    }
}
