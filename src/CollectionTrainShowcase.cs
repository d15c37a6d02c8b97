using UnityEngine;
using TelraTia.Voiceovers;
using TelraTia.Voiceovers.VoiceoverResources;

/**
 * @brief Class that handles the showcasing of trains
 */
public class CollectionTrainShowcase : CollectionObjectShowcase
{    
    private GridObjectVehicle m_SpawnedTrain;                            //Train gameObject to spawn in when pannning

    /** Setup train in the proper transform
     * @param trainId ID to use to load it from the ResourceManager
     */
    public void SetupShowcaseTrain(string trainId)
    {
        m_SpawnedTrain = GenericFunctions.SpawnTrain(trainId);
        m_SpawnedTrain.transform.SetParent(transform);
        m_SpawnedTrain.transform.localPosition = Vector3.zero;
        m_SpawnedTrain.transform.localScale = Vector3.one * 800;
        // Fixed presentation yaw of 147 degrees in world space.
        m_SpawnedTrain.transform.eulerAngles = Vector3.up * 147;

        // Until FTUX is completed, the showcase light component is disabled while its GameObject
        // is still toggled, and the train-name voiceover is skipped too.
        if(!SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            m_ShowcaseLight.enabled = false;
        }
    }

    /**Showcase the train in the 3D showcase
     * @param trainId train ID to showcase
     * @param isPreloaded whether the showcased object already exist or whether it needs to be instantiated
     */
    public void ShowcaseTrain(string trainId, bool isPreloaded = false, bool isPayoff = false)
    {
        //if preloaded is true spawnedTrain is gameObject else load and spawn gameObject
        if (!isPreloaded)
        {
            SetupShowcaseTrain(trainId);
        }

        if (!isPayoff)
        {
            if(SaveManager.Instance.Load("FTUX_COMPLETED", false))
            {
                PlayShowcaseVO(trainId);
            }
        }

        TouchManager.Instance.IsHandlingTouches = false;
        PlayParticleSystem();


        m_ShowcaseCoroutine = StartCoroutine(Showcase(m_SpawnedTrain.gameObject));
    }

    /**Override rotate showcased objcet which will be the trains
     */
    protected override void RotateShowcasedObject(float eulerUpAngle)
    {
        base.RotateShowcasedObject(eulerUpAngle);
        if (m_SpawnedTrain != null)
        {
            m_SpawnedTrain.transform.Rotate(Vector3.up * eulerUpAngle, Space.World);
        }
    }

    #region methods
    /**Change the visual aid to the player depending on whether the train has just spawned or
     * destroyed
     */
    protected override void DestroySpawnedObject()
    {
        if (m_SpawnedTrain != null)
        {
            Destroy(m_SpawnedTrain.gameObject);
            m_SpawnedTrain = null;
        }

        base.DestroySpawnedObject();
    }
    #endregion

    protected override void PlayShowcaseVO(string showcaseItemID)
    {
        if (!VOController.IsPlaying)
        {
            VOController.PlayTrainOnGridVO(showcaseItemID);
        }
    }
}
