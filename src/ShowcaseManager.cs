using UnityEngine;

/**
 * @brief Class that manage showcase ramifications
 */
public class ShowcaseManager : SingletonComponent<ShowcaseManager>
{
    [SerializeField] protected Light m_CollectionDirectionalLight;          //A light in the collection to turn off when showcasing (perf)
    [SerializeField] protected CollectionTrainShowcase m_TrainShowcase;     //Instance to the train showcasing system, reference for other class to use
    [SerializeField] protected CollectionToyShowcase m_ToyShowcase;
    [SerializeField] protected CollectionTrackAndStuntsShowcase m_TrackStuntsShowcase;


    /**Properties
     * \{ */
    public CollectionTrainShowcase TrainShowcase
    {
        get { return m_TrainShowcase; }
    }

    public CollectionToyShowcase ToyShowcase
    {
        get { return m_ToyShowcase; }
    }

    /// <summary>
    /// Tracks and stunts share one showcase instance.
    /// </summary>
    public CollectionTrackAndStuntsShowcase TrackShowcase
    {
        get { return m_TrackStuntsShowcase; }
    }

    public CollectionTrackAndStuntsShowcase StuntShowcase
    {
        get { return m_TrackStuntsShowcase; }
    }

    public bool IsShowcasing
    {
        // True while any of the three showcases still holds its coroutine.
        get
        {
            if(m_TrainShowcase.IsShowcasing
                || m_ToyShowcase.IsShowcasing
                || m_TrackStuntsShowcase.IsShowcasing)
            {
                return true;
            }

            return false;
        }
    }
    /**\} */

    #region public methods
    /**When showcase begins call
     */
    public void OnShowCaseStart()
    {
        // The collection light is disabled during a showcase to save performance; the null check
        // allows scenes without it.
        if(m_CollectionDirectionalLight != null)
        {
            m_CollectionDirectionalLight.enabled = false;
        }
    }

    /**When a showcase ends/stops call
     */
    public void OnShowcaseStopped()
    {
        if(m_CollectionDirectionalLight != null)
        {
            m_CollectionDirectionalLight.enabled = true;
        }
    }
    #endregion
}
