/*
 * Turns a grid object into a booster. Placing it hooks its track event to OnTrackEventTriggered,
 * and removing it clears that hook. Each train passing through gets a "SpeedBoostTrigger"
 * notification carrying the boost power and effect type. The visual container is taken from the
 * auto-loader's completion notification, so the rotating visuals only react once loading has
 * finished. SpeedBoostData holds a default speed factor and duration, and Reset restores them.
 */
using DG.Tweening;
using ResourceAssetLoader;
using UnityEngine;

public class SpeedBooster : GridObjectComponent
{
    #region Members

    #region Editor

    [Header("Components")]
    [SerializeField]
    private TrackEvent m_TrackEvent;

    [TypeSafeEnum(typeof(eTrainVFXType))]
    public string m_TrainVFX;

    #endregion Editor
    protected SpeedBoosterVisualContainer m_VisualContainer;


    [SerializeField] protected int m_BoostPower = 1;

    #endregion Members

    #region Overridden methods

    public override void OnGridObjectPlaced(GridHandler gridHandler)
    {
        base.OnGridObjectPlaced(gridHandler);
        ActivateBooster();
    }

    public override void OnGridObjectRemoved(GridHandler gridHandler)
    {
        base.OnGridObjectRemoved(gridHandler);
        DeactivateBooster();
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        if(subject is AutoLoader)
        {
            // args is cast without a check, so any notification from an AutoLoader must carry an
            // sNotification. The first element of its args is taken as the loaded GameObject.
            sNotification notification = (sNotification)args;

            if (string.Equals(notification.Key, AUTO_LOAD_COMPLETED))
            {
                m_VisualContainer = ((GameObject)notification.args[0]).GetComponent<SpeedBoosterVisualContainer>();
            }
        }
    }

    #endregion Overridden methods

    public override void ScalePunchGhostVisuals()
    {
        Vector3 itemScale= m_AutoLoadedVisuals.transform.localScale;
        m_AutoLoadedVisuals.transform.localScale = Vector3.zero;
        // The visual is shrunk to zero and tweened back to its stored scale over 0.3 s. OutBack
        // overshoots slightly before settling.
        m_AutoLoadedVisuals.transform.DOScale(itemScale, 0.3f).SetEase(Ease.OutBack);
    }

    #region Private methods

    /// <summary>
    /// Callback for when a monster has passed through our track event
    /// </summary>
    /// <param name="train"></param>
    /// <param name="trackEvent"></param>
    protected virtual void OnTrackEventTriggered(BasicTrain train, TrackEvent trackEvent)
    {
        train.TrainEventHandler.HandleEvent(new sNotification("SpeedBoostTrigger", m_BoostPower, (eTrainVFXType)m_TrainVFX));

        // Null until the auto-loader completes. Before then, only the notification is sent.
        if (m_VisualContainer != null)
        {
            m_VisualContainer.DirectedVisualElement.UpdateDirection(train.transform);
            foreach (var rotatingVisual in m_VisualContainer.RotatingVisualElements)
            {
                rotatingVisual.StartRotating(1.5f);
            }
        }
    }

    protected virtual void ActivateBooster()
    {
        if (m_TrackEvent != null)
        {
            // Track when Monsters use us
            m_TrackEvent.Initialize(OnTrackEventTriggered, null);
        }
    }

    protected virtual void DeactivateBooster()
    {
        if(m_TrackEvent)
        {
            m_TrackEvent.ClearCallBacks();
        }
    }

    #endregion Private methods
}

[System.Serializable]
public class SpeedBoostData
{
    public float m_SpeedBoostFactor = 0.75f;    // Affect speed by 75%
    public float m_Duration = 4f;   // For 4 sec

    public void Reset()
    {
        m_SpeedBoostFactor = 0.75f;
        m_Duration = 4f;
    }
}
