/*
 * Drives a showcase of one collection item inside a placeholder builder mode that hosts the grid,
 * track and train controller. SetupShowcaseMode clears any earlier preset, maps the item to a
 * preset and a prefab path, and has the preset build its track and train. StartShowcase then turns
 * physics on, puts the showcase camera back from the grid's look-at point, sets the train speed
 * and hands audio to the showcase listener. StopShowcase undoes each of these steps. RotateCamera
 * orbits about the point StartShowcase stored, so it is meant to follow StartShowcase.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles all the aspects of BuilderMode that we use for Collection Showcse
/// </summary>
public class CollectionBuilderModeHandler : MonoBehaviour
{
    private const string TRAIN_SFX_LOOPING_TAG = "CollectionShowcaseTrainSFX";

    [SerializeField]
    protected CollectionBuilderModePresets m_CollectionBuildeModePresets = null;

    [SerializeField]
    protected Camera m_ShowCaseCamera = null;

    [SerializeField]
    protected AudioListener m_ShowcaseAudioListener = null;

    [SerializeField]
    protected string m_TestObject = "SpookyCastleRampLeft";

    [SerializeField]
    protected float m_ShowcaseRotationSpeed = 10f;

    protected BuilderMode m_BuilderMode = null;
    protected CollectionPreset m_CurrentCollectionPreset = null;

    protected Vector3 m_RotationPoint = Vector3.zero;

    protected bool m_IsShowcaseActive = false;

    private Coroutine m_StartTrainCoroutine = null;   
    protected void Awake()
    {
        // With no FlowManager instance the showcase owns the scene: it turns off the main camera,
        // builds its builder mode now and stops async auto-loading. Otherwise the builder mode is
        // built lazily in SetupShowcaseMode and the showcase camera stays off until StartShowcase.
        if (FlowManager.IsInstanceNull)
        {
            CameraManager.Instance.MainCamera.enabled = false;
            IntializeBuilderMode();

            //Ondemand loading
            ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = false;
        }
        else
        {
            m_ShowCaseCamera.enabled = false;
        }

        m_ShowcaseAudioListener.enabled = false;
    }    

    /// <summary>
    /// Called From UI - EventHandler
    /// </summary>
    /// <param name="upEulerAngle"></param>
    public void RotateCamera(float upEulerAngle)
    {
        // The pivot is m_RotationPoint, which stays Vector3.zero until StartShowcase sets it; the
        // angle is negated before orbiting about world up.
        m_ShowCaseCamera.transform.RotateAround(m_RotationPoint, Vector3.up, -upEulerAngle);
    }

    /// <summary>
    /// Setup the showcase activity for the given object and terrain
    /// </summary>
    /// <param name="objectID"></param>
    /// <param name="terrainType"></param>
    public void SetupShowcaseMode(string objectID, GameEnums.eTerrainType terrainType, string trainId = "LORVOLIA")
    {        
        // Lazy creation for the case where Awake found a FlowManager and skipped it.
        if (m_BuilderMode == null)
        {
            IntializeBuilderMode();
        }

        // Removes the previous item's pieces and train so they do not remain beside the new track.
        if (m_CurrentCollectionPreset != null)
        {
            m_CurrentCollectionPreset.ClearTrack();
            m_CurrentCollectionPreset = null;
        }

        // objectID is passed by ref, so the lookup may rewrite it, and the rewritten id is what
        // the prefab lookup and load path below use.
        CollectionBuilderModePresets.ePreset preset = CollectionData.GetPresetForObject(ref objectID);
        if (preset == CollectionBuilderModePresets.ePreset.NOT_FOUND)
        {
            Debug.LogError("Showcase Preset not found for : " + objectID + ". Make sure item is present in CollectionData.cs");
            return;
        }

        // Null when no preset in the list has this ID; nothing is built then and StartShowcase
        // returns early.
        m_CurrentCollectionPreset = m_CollectionBuildeModePresets.GetPresetByID(preset);
        if (m_CurrentCollectionPreset != null)
        {
            string prefabPath = CollectionData.GetPrefabPathForItem(objectID);            
            // Dropping the preset here makes a later StartShowcase return without starting.
            if (string.IsNullOrEmpty(prefabPath))
            {
                // Something wrong - return
                m_CurrentCollectionPreset = null;
                return;
            }

            // The folder is joined directly to the id, so it must end with its own separator.
            m_CurrentCollectionPreset.CreateTrack(prefabPath + objectID, terrainType, trainId);
        }
    }

    /// <summary>
    /// Start Preset Based Showcasing
    /// </summary>
    public void StartShowcase(string objectID, GameEnums.eTerrainType terrainType, string trainId = "LORVOLIA", bool isPreloaded = false)
    {
        // With isPreloaded the caller has already run SetupShowcaseMode; objectID is still used
        // below for the height check.
        if (!isPreloaded)
        {
            SetupShowcaseMode(objectID, terrainType, trainId);
        }

        // Covers a failed setup: unknown item, missing preset or empty prefab path.
        if (m_CurrentCollectionPreset == null)
        {
            return;
        }

        PhysicsController.PhysicsEnabled = true;
        Vector3 lookAt = m_BuilderMode.BuilderCamera.GetLookAtPosition(m_BuilderMode.SnapGridObjects);
        m_RotationPoint = lookAt;

        m_ShowCaseCamera.enabled = true;
        Vector3 topOffSet = Vector3.up * 0.3f;
        if (objectID.Contains("Skyscraper"))
        {
            topOffSet = Vector3.up * 1.3f;
        }
        // Raises the point and backs off along the camera's current forward without turning it;
        // with zoom 7.5, forward (0,0,1) and a non-Skyscraper item the camera lands at lookAt +
        // (0, 0.3, -7.5).
        m_ShowCaseCamera.transform.position = lookAt + topOffSet + m_ShowCaseCamera.transform.forward * -m_CurrentCollectionPreset.ZoomValue;

        m_IsShowcaseActive = true;

        // Always Play E2 on Showcase
        m_BuilderMode.TrainController.SetTargetSpeedWithUIUpdate(1.5f);
        // The global listener goes off before the showcase one goes on, so only the showcase
        // camera hears.
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.NONE);
        m_ShowcaseAudioListener.enabled = true;

        // The looping train sound starts only when at least one engine is on the track.
        if(m_BuilderMode.TrainController.EnginesOnTrackIds.Count > 0)
        {
            AudioManager.Instance.PlayLoopingSFX(TRAIN_SFX_LOOPING_TAG, "TRSB_Nav_Layer_1", 1f);
        }
    }

    /// <summary>
    /// Stop Preset Based Showcasing
    /// </summary>
    public void StopShowcase()
    {
        PhysicsController.PhysicsEnabled = false;

        // Cancels a pending delayed start so it cannot raise the speed again after it is zeroed
        // below.
        if(m_StartTrainCoroutine != null)
        {
            StopCoroutine(m_StartTrainCoroutine);
            m_StartTrainCoroutine = null;
        }

        m_BuilderMode.TrainController.SetTargetSpeedWithUIUpdate(0);
        if (m_CurrentCollectionPreset != null)
        {
            m_CurrentCollectionPreset.ClearTrack();
            m_CurrentCollectionPreset = null;
        }

        m_ShowCaseCamera.enabled = false;

        // Restores the GUI camera listener that StartShowcase switched off.
        ToolProvider.SetAudioListener(GameEnums.eAudioListenerType.GUI_CAMERA);
        m_ShowcaseAudioListener.enabled = false;

        // Stops the loop only if it is playing, since StartShowcase may not have started it.
        if(AudioManager.Instance.IsLoopingSFXPlaying(TRAIN_SFX_LOOPING_TAG))
        {
            AudioManager.Instance.StopLoopingSFX(TRAIN_SFX_LOOPING_TAG, false);
        }
    }

    protected IEnumerator WaitAndStartMovingTrain()
    {
        yield return new WaitForSeconds(0.8f);
        m_BuilderMode.TrainController.SetTargetSpeedWithUIUpdate(1f);
    }

    protected void IntializeBuilderMode()
    {
        // Just placeholder BM to handle the Train Controller & Ground in this. 
        m_BuilderMode = BuilderMode.GetEmptyBuilderMode();
        // ToolProvider is pointed at this builder mode because the presets fetch the grid and
        // train controller through it.
        m_BuilderMode.Initialize("CollectionBuilderMode", false, true);
        ToolProvider.SetCurrentBuilderMode(m_BuilderMode);
        // Parented under this object so the placeholder lives in this handler's hierarchy.
        m_BuilderMode.transform.parent = transform;

        // Make Sure
        m_BuilderMode.BuilderCamera.gameObject.SetActive(false);
        m_BuilderMode.Grid.GridVisual.enabled = false;
        
        // Readies the item lookups that SetupShowcaseMode relies on.
        CollectionData.Initialize(false);
    }
}
