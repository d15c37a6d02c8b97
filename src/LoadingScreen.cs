using System;
using UnityEngine;

/// <summary>
/// Screen shown while the flow swaps views for a *_LOADING action. Show starts the show sequence,
/// and the caller goes on when OnShown runs (subclasses may hold it back); Hide runs the hiding
/// sequence and deactivates the screen.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    protected Action m_OnShown;

    protected virtual void
    Awake()
    {
    }

    protected virtual void
    OnDestroy()
    {
        m_OnShown = null;
    }

    public void
    Show(Action onShown)
    {
        m_OnShown = onShown;
        gameObject.SetActive(true);
        OnShowSequenceStarted();
        OnShown();
    }

    public void
    Hide()
    {
        OnHidingSequenceStarted();
        gameObject.SetActive(false);
    }

    protected virtual void
    OnShowSequenceStarted()
    {
    }

    /// <summary>
    /// The screen covers everything: the waiting caller goes on.
    /// </summary>
    protected virtual void
    OnShown()
    {
        Action callback = m_OnShown;
        m_OnShown = null;
        if (callback != null)
        {
            callback();
        }
    }

    protected virtual void
    OnHidingSequenceStarted()
    {
    }
}
