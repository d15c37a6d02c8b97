using UnityEngine;

/// <summary>
/// The popup asking to rate the app; "remind me later" closes it.
/// </summary>
public class RateThisAppView : View
{
    [SerializeField]
    protected UIButton m_RemindLater;

    protected override void
    Awake()
    {
        base.Awake();
        if (m_RemindLater != null)
        {
            m_RemindLater.ButtonFiredResponse += OnRemindLaterFired;
        }
    }

    protected void
    OnRemindLaterFired()
    {
        FlowManager.Instance.TriggerAction("CLOSE");
    }
}
