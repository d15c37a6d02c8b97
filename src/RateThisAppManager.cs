using UnityEngine;

/// <summary>
/// Decides when to ask the player to rate the app: on every m_TriggersPerPopup-th chance, never
/// again once they chose to rate it. The counts are kept in the save.
/// </summary>
public class RateThisAppManager : SingletonComponent<RateThisAppManager>
{
    private const string TRIGGER_COUNT_KEY = "RateThisAppTriggerCount";
    private const string RATED_KEY = "RateThisAppRated";

    [SerializeField]
    protected int m_TriggersPerPopup = 3;

    /// <summary>
    /// One chance to ask; true when the RATE_THIS_APP popup was opened.
    /// </summary>
    public bool
    TriggerPopup()
    {
        if (SaveManager.Instance.Load(RATED_KEY, false))
        {
            return false;
        }

        int triggerCount = SaveManager.Instance.Load(TRIGGER_COUNT_KEY, 0) + 1;
        SaveManager.Instance.Save(TRIGGER_COUNT_KEY, triggerCount);
        if (triggerCount % m_TriggersPerPopup != 0)
        {
            return false;
        }

        FlowManager.Instance.TriggerAction("GO_TO_RATE_THIS_APP");
        return true;
    }

    /// <summary>
    /// The player passed the age gate to rate the app: the store's rating page would open here,
    /// and the popup is not offered again.
    /// </summary>
    public void
    HandleRateItPressed()
    {
        SaveManager.Instance.Save(RATED_KEY, true);
    }
}
