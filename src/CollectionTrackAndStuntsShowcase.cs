using UnityEngine;
using System.Collections;
using TelraTia.Voiceovers;
using TelraTia.Voiceovers.VoiceoverResources;
using DG.Tweening;
using static Global;
using static FlowManager;

/**
 * @brief Class that handles the showcasing of tracks and stunts
 */
public class CollectionTrackAndStuntsShowcase : CollectionShowcase
{
    [SerializeField] protected CollectionBuilderModeHandler m_BuilderModeHandler;
    
    public void SetupShowcaseTrackOrStunt(string itemID, GameEnums.eTerrainType terrainType, string trainId)
    {
        m_BuilderModeHandler.SetupShowcaseMode(itemID, terrainType, trainId);
    }

    /**Showcase the given track or stunt in the 3D showcase along with a train passed
     * @param itemID Grid object item ID of either a stunt or a track to showcase
     * @param terrainType whether the Id is a Stunt or a Track
     * @param trainId train to showcase along with the Track or Stunt
     * @param isPreloaded whether the showcased objects have already been loaded before calling this function
     */
    public void ShowcaseTrackOrStunt(string itemID, GameEnums.eTerrainType terrainType, string trainId, bool isPreloaded = false, bool isPayoff = false)
    {
        if (!isPayoff)
        {
            PlayShowcaseVO(itemID);
        }
        m_BuilderModeHandler.StartShowcase(itemID, terrainType, trainId, isPreloaded);
        // The showcase passes null because rotation goes to the builder-mode camera, not to an
        // object.
        m_ShowcaseCoroutine = StartCoroutine(Showcase(null));
    }

    /**Base showcase coroutine handling extra builder mode rotation
     */
    protected override IEnumerator Showcase(GameObject spawnedObject)
    {
        yield return base.Showcase(spawnedObject);
        // Reached only when the loop exits normally; OnTap instead stops the coroutine and relies
        // on StopShowcaseCoroutine to call StopShowcase.
        m_BuilderModeHandler.StopShowcase();
    }

    /**Override rotate function as rotation is managed by the builder mode handler
     */
    protected override void RotateShowcasedObject(float eulerUpAngle)
    {
        // Skips rotation once the coroutine handle is cleared, so no camera moves after the
        // showcase stops.
        if (IsShowcasing)
        {
            base.RotateShowcasedObject(eulerUpAngle);
            m_BuilderModeHandler.RotateCamera(eulerUpAngle);
        }
    }

    /**Stop the builder mode showcase anytime any showcase is stoped
     */
    protected override void StopShowcaseCoroutine()
    {
        base.StopShowcaseCoroutine();
        m_BuilderModeHandler.StopShowcase();
    }
}
