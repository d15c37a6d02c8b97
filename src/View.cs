using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A screen of the flow. FlowManager creates it, hands it the action's parameters (OnViewLoaded),
/// opens it once it is done loading (OnViewOpened), keeps it under a popup (LoseFocus/GainFocus)
/// and closes it (CloseView, then OnViewClosed, then the object is destroyed).
/// </summary>
public class View : SubjectObserver
{
    public enum eStateId
    {
        LOADED,
        OPENING,
        OPENED,
        FOCUS_LOST,
        CLOSING,
        CLOSED
    }

    protected eStateId m_StateId;
    protected Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
    protected List<ViewComponent> m_ViewComponents = new List<ViewComponent>();

    /// <summary>
    /// While true, FlowManager waits before opening this view.
    /// </summary>
    public bool IsLoading { get; protected set; }

    /// <summary>
    /// Key of this view in the flow table.
    /// </summary>
    public string ViewKey { get; set; }

    /// <summary>
    /// Key of the view that was current when this one was opened ("" at launch).
    /// </summary>
    public string FromViewKey { get; set; }

    protected virtual void
    Awake()
    {
    }

    /// <summary>
    /// The view's components are gathered here, so that those its Awake added take part too.
    /// </summary>
    public virtual void
    OnViewLoaded(Dictionary<string, object> parameters)
    {
        m_StateId = eStateId.LOADED;
        m_Parameters = parameters ?? new Dictionary<string, object>();
        m_ViewComponents = new List<ViewComponent>(GetComponentsInChildren<ViewComponent>(true));
        foreach (ViewComponent vc in m_ViewComponents)
        {
            vc.OnViewLoaded(m_Parameters);
        }
    }

    /// <summary>
    /// Called by FlowManager once the view is loaded and the previous one is closed or covered.
    /// </summary>
    public void
    OpenView()
    {
        m_StateId = eStateId.OPENING;
        OnViewOpened();
    }

    protected virtual void
    OnViewOpened()
    {
        m_StateId = eStateId.OPENED;
    }

    /// <summary>
    /// A popup opens over this view.
    /// </summary>
    public virtual void
    LoseFocus(Dictionary<string, object> parameters)
    {
        m_StateId = eStateId.FOCUS_LOST;
        OnFocusLost();
    }

    protected virtual void
    OnFocusLost()
    {
    }

    /// <summary>
    /// The popup over this view closed; its parameters become this view's.
    /// </summary>
    public virtual void
    GainFocus(Dictionary<string, object> parameters)
    {
        m_StateId = eStateId.OPENING;
        m_Parameters = parameters ?? new Dictionary<string, object>();
        foreach (ViewComponent vc in m_ViewComponents)
        {
            vc.GainFocus(m_Parameters);
        }
        StartFocusGainingSequence();
    }

    protected void
    StartFocusGainingSequence()
    {
        m_StateId = eStateId.OPENED;
        OnFocusGain();
    }

    protected virtual void
    OnFocusGain()
    {
    }

    public virtual void
    CloseView(Dictionary<string, object> parameters)
    {
        m_StateId = eStateId.CLOSING;
        StartClosingSequence();
    }

    protected virtual void
    StartClosingSequence()
    {
        OnViewClosed();
    }

    /// <summary>
    /// The view is closed: its components are told and the object goes at the end of the frame.
    /// </summary>
    protected virtual void
    OnViewClosed()
    {
        m_StateId = eStateId.CLOSED;
        foreach (ViewComponent vc in m_ViewComponents)
        {
            vc.OnViewClosed();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// An action the flow table does not know is handed to the current view.
    /// </summary>
    public virtual void
    HandleAction(string action, Dictionary<string, object> parameters)
    {
    }
}
