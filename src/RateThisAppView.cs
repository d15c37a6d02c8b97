using UnityEngine;

/// <summary>
/// The popup asking to rate the app; "rate it" asks the age gate first, "remind me later" closes it.
/// </summary>
public class RateThisAppView : View
{
    [SerializeField]
    protected UIButton m_RateIt;
    [SerializeField]
    protected UIButton m_RemindLater;

    protected override void
    Awake()
    {
        base.Awake();
        if (m_RateIt != null)
        {
            m_RateIt.ButtonFiredResponse += OnRateItFired;
        }
        if (m_RemindLater != null)
        {
            m_RemindLater.ButtonFiredResponse += OnRemindLaterFired;
        }
    }

    protected void
    OnRateItFired()
    {
        FlowManager.Instance.TriggerAction("GO_TO_AGE_GATE");
    }

    protected void
    OnRemindLaterFired()
    {
        FlowManager.Instance.TriggerAction("CLOSE");
    }
}
