/*
 * Reveals a won stunt, track or toy in the matching collection showcase once the bag is opened.
 * The showcase is chosen by the item's kind, and stunts and tracks are also given its terrain and
 * train archetype. When no showcase is found the reveal logs an error and goes straight to
 * completion. Otherwise a coroutine waits for m_OnShowCaseDone; then the item's icon is shown,
 * after FTUX a 3D model replaces it under its tray's anchor, and CompletePayoff stops the showcase
 * and reports the item name. Unlike the train payoff, the wait flag is cleared each time a
 * showcase starts.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PayoffToysAndTracks : Payoff
{
    [SerializeField] protected BudgeSprite m_UnlockedObjectIcon = null;
    /// <summary>
    /// Not serialized; assigned only by LoadCollectionShowcase and PlayShowCase from the
    /// ShowcaseManager, so it stays null until a showcase is found.
    /// </summary>
    protected CollectionShowcase m_CollectionShowcase;

    protected bool m_ShowcaseCancelled;

    public BudgeSprite UnlockedObjectIcon { get { return m_UnlockedObjectIcon; } }

    public override GameObject ShowcasedObject { get { return m_UnlockedObjectIcon.gameObject; } }

    protected override void Awake()
    {
        // Guarded because the icon field may be unassigned; the base Awake then builds the anchor
        // map.
        if (m_UnlockedObjectIcon != null)
        {
            m_UnlockedObjectIcon.gameObject.SetActive(false);
        }
        base.Awake();
    }

    public override void Reset()
    {
        if (m_CollectionShowcase != null)
        {
            m_CollectionShowcase.StopShowcase();
        }

        base.Reset();
    }

    protected override void OnDestroy()
    {
        if (m_CollectionShowcase != null)
        {
            m_CollectionShowcase.m_OnShowCaseDone = null;
        }

        base.OnDestroy();
    }

    protected override void PreloadShowcaseObject()
    {
        LoadCollectionShowcase();
        // Still null when the item's archetype is NONE or no stunt, track or toy check matches; in
        // that case nothing is parked.
        if (m_CollectionShowcase == null)
        {
            return;
        }
        m_InitialShowCasePosition = m_CollectionShowcase.transform.position;
        // Only x is changed, to -3000, and the saved position is what ShowcaseObject restores.
        m_CollectionShowcase.transform.position = new Vector3(-3000.0f, m_InitialShowCasePosition.y, m_InitialShowCasePosition.z);
    }

    protected override void ShowcaseObject(bool isCurrentlyPreloaded = false)
    {
        // A preloaded showcase only needs moving back; otherwise it is set up now, which can still
        // leave the field null.
        if (isCurrentlyPreloaded && m_CollectionShowcase != null)
        {
            m_CollectionShowcase.transform.position = m_InitialShowCasePosition;
        }
        else
        {
            LoadCollectionShowcase();
        }

        // CollectionShowcase not found
        if (m_CollectionShowcase == null)
        {
            // Marking the showcase as finished before DisplayItem makes the coroutine's wait loop
            // end at once, so completion follows the one second delay with no showcase played.
            Debug.LogError(string.Format("Could not find object type (Stunt, Track, Toy) for item : {0}", WinnableObjectManager.Instance.WinnableItem));
            OnShowcaseCancelled();
            DisplayItem();
            return;
        }

        // Cleared on every run so that a flag left from a previous payoff does not skip the wait.
        m_ShowcaseCancelled = false;
        // OnShowcaseCancelled unsubscribes itself when it fires, so the handler runs once per
        // showcase.
        m_CollectionShowcase.m_OnShowCaseDone += OnShowcaseCancelled;

        PlayShowCase();
        DisplayItem();
    }

    protected override void LoadCollectionShowcase()
    {
        // The archetype's enum name is passed to the showcase as a string, together with the
        // terrain.
        GameEnums.eTerrainType terrainType = GenericFunctions.GetTerrainTypeForItem(WinnableObjectManager.Instance.WinnableItem);
        GameEnums.eEngineArcheType trainType = GenericFunctions.GetTrainArchetypeForItem(WinnableObjectManager.Instance.WinnableItem);

        // Returns without touching m_CollectionShowcase, which keeps whatever value it held
        // before.
        if (trainType == GameEnums.eEngineArcheType.NONE || trainType.ToString() == string.Empty)
        {
            return;
        }

        // Checks run stunt, then track, then toy, and the first match wins; an item that matches
        // none leaves the field as it was.
        if (GenericFunctions.IsItemAStunt(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.StuntShowcase;
            if (m_CollectionShowcase != null)
            {
                // Set up through the manager's property, which is the same showcase just stored in
                // the field.
                SingletonComponent<ShowcaseManager>.Instance.StuntShowcase.SetupShowcaseTrackOrStunt(WinnableObjectManager.Instance.WinnableItem, terrainType, trainType.ToString());
            }
        }
        else if (GenericFunctions.IsItemATrack(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.TrackShowcase;
            if (m_CollectionShowcase != null)
            {
                SingletonComponent<ShowcaseManager>.Instance.TrackShowcase.SetupShowcaseTrackOrStunt(WinnableObjectManager.Instance.WinnableItem, terrainType, trainType.ToString());
            }
        }
        else if (GenericFunctions.IsItemAToy(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.ToyShowcase;
            if (m_CollectionShowcase != null)
            {
                SingletonComponent<ShowcaseManager>.Instance.ToyShowcase.SetupToyShowCase(WinnableObjectManager.Instance.WinnableItem);
            }
        }
    }

    protected override void PlayShowCase()
    {
        base.PlayShowCase();

        // Terrain and archetype are read again here rather than kept from LoadCollectionShowcase.
        GameEnums.eTerrainType terrainType = GenericFunctions.GetTerrainTypeForItem(WinnableObjectManager.Instance.WinnableItem);
        GameEnums.eEngineArcheType trainType = GenericFunctions.GetTrainArchetypeForItem(WinnableObjectManager.Instance.WinnableItem);

        // Chooses the showcase again in the same stunt, track, toy order and plays it, after the
        // base call has started fading the screen back.
        if (GenericFunctions.IsItemAStunt(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.StuntShowcase;
            if (m_CollectionShowcase != null)
            {
                SingletonComponent<ShowcaseManager>.Instance.StuntShowcase.ShowcaseTrackOrStunt(WinnableObjectManager.Instance.WinnableItem, terrainType, trainType.ToString(), true, true);
            }
        }
        else if (GenericFunctions.IsItemATrack(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.TrackShowcase;
            if (m_CollectionShowcase != null)
            {
                SingletonComponent<ShowcaseManager>.Instance.TrackShowcase.ShowcaseTrackOrStunt(WinnableObjectManager.Instance.WinnableItem, terrainType, trainType.ToString(), true, true);
            }
        }
        else if (GenericFunctions.IsItemAToy(WinnableObjectManager.Instance.WinnableItem))
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.ToyShowcase;
            if (m_CollectionShowcase != null)
            {
                SingletonComponent<ShowcaseManager>.Instance.ToyShowcase.ShowcaseToy(WinnableObjectManager.Instance.WinnableItem, true, true);
            }
        }
    }

    protected override void CompletePayoff()
    {
        base.CompletePayoff();
        // On the error path above, m_CollectionShowcase is null
        // here.
        if (m_CollectionShowcase != null)
        {
            m_CollectionShowcase.StopShowcase();
        }
        // The name reported is the original winnable item, not the exception name that
        // GenerateIcon may have used for the sprite.
        m_OnShowcaseCompleted(WinnableObjectManager.Instance.WinnableItem);
    }

    protected override void PlayRewardItemVO()
    {
        // Cuts off any hint that is still talking, then plays the item's name at once, with no
        // call-out delay as in the train payoff.
        VOController.StopAllVoiceOvers();

        // vo - calll out the cool train followed by name of special track/stunt/toy
        VOController.PlayGridObjectName(WinnableObjectManager.Instance.WinnableItem);
    }

    private void DisplayItem()
    {
        StartCoroutine(WaitAndCompletePayoff());
    }

    private void OnShowcaseCancelled()
    {
        // Also called directly from ShowcaseObject's error path, where the showcase is null, hence
        // the guard before unsubscribing.
        m_ShowcaseCancelled = true;
        if (m_CollectionShowcase != null)
        {
            m_CollectionShowcase.m_OnShowCaseDone -= OnShowcaseCancelled;
        }
        m_Bag.HideBag();
        m_Bag.StopOverallParticles();
    }

    private IEnumerator WaitAndCompletePayoff()
    {
        WaitIfPaused waitIfPaused = new WaitIfPaused(true);

        // Touch stays off for at least one second after the reveal starts, even when no showcase
        // played.
        yield return new WaitForSeconds(1.0f);

        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

        // Checked once per frame until the showcase reports it is done or the error path has
        // already set the flag.
        while (m_ShowcaseCancelled == false)
        {
            yield return waitIfPaused;
        }

        // The icon is built before CompletePayoff so it is in place when listeners are notified.
        GenerateIcon();

        CompletePayoff();
    }

    private void GenerateIcon()
    {
        string winnableItem = WinnableObjectManager.Instance.WinnableItem;
        BudgeSpriteAtlasData atlasData = GenericFunctions.GetAtlasDataForItem(WinnableObjectManager.Instance.WinnableItem);

        // special cases, some stunts are also supplies
        if (WinnableObjectManager.Instance.AssetToExceptions.ContainsKey(winnableItem))
        {
            // Every listed name that exists as a sprite in the item's atlas replaces the name; the
            // loop does not stop at a match, so the last one wins, for example exceptions A and B
            // both in the atlas give B.
            List<string> exceptions = WinnableObjectManager.Instance.AssetToExceptions[winnableItem];

            // we have special names for collection Images and Stunt name in terms of supply...
            // so since we are initialized with images stunts..overwrite it here, if needed for supply version since its always late to overwrite it
            for (int i = 0, count = exceptions.Count; i < count; i++)
            {
                if (atlasData.Sprites.Contains(exceptions[i]))
                {
                    winnableItem = exceptions[i];
                }
            }
        }

        m_UnlockedObjectIcon.gameObject.SetActive(true);
        // The sprite is shown first and stays visible unless a 3D model replaces it below.
        m_UnlockedObjectIcon.SwitchCollectionAndSprite(atlasData, winnableItem);

        // only add grid items in scene model, hide mesh
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false) == true)
        {
            // The tray lookup uses the name that may have been replaced above.
            GameEnums.eGridObjectType eGridObjectType = CollectionData.GetTrayFromItem(winnableItem);
            GridObject gridObject = null;
            // Before FTUX completes, or for trays without an anchor, only the sprite is shown.
            if (m_PayoffItemTypeToAnchor.ContainsKey(eGridObjectType))
            {
                m_UnlockedObjectIcon.MeshRenderer.enabled = false;
                if (eGridObjectType == GameEnums.eGridObjectType.TRAIN)
                {
                    // Trains are spawned from their enum; all other tray types load a prefab from
                    // that tray's folder.
                    gridObject = GenericFunctions.SpawnTrain(winnableItem.AssetNameToEnum());
                }
                else
                {
                    gridObject = BuilderItemLoader.LoadGridObject(winnableItem, Global.TrayItemData.TRAY_ITEM_PATHS[eGridObjectType].PrefabFolderPath);
                }

                Transform anchor = null;

                // check to replace the prefab if it's multi grid object
                if (gridObject as MultiGridObject != null)
                {
                    // Multi-grid objects share one separate anchor and take its layer; all other
                    // objects use their tray's anchor.
                    gridObject.transform.SetParent(m_MultiGridItemAnchor, false);
                    gridObject.gameObject.ChangeLayersRecursively(m_MultiGridItemAnchor.gameObject.layer);
                    anchor = m_MultiGridItemAnchor;
                }
                else
                {
                    gridObject.transform.SetParent(m_PayoffItemTypeToAnchor[eGridObjectType].transform, false);
                    gridObject.gameObject.ChangeLayersRecursively(m_PayoffItemTypeToAnchor[eGridObjectType].gameObject.layer);
                    anchor = m_PayoffItemTypeToAnchor[eGridObjectType];
                }

                // Parenting with worldPositionStays false and then resetting the transform place
                // the model at its anchor.
                gridObject.transform.Reset();

                // The icon is moved by the negated anchor x and y; for example, an anchor at local
                // (20, -140, 5) moves it by (-20, 140, 0).
                m_UnlockedObjectIcon.transform.position += new Vector3(anchor.localPosition.x * -1.0f, anchor.localPosition.y * -1.0f, 0.0f);
            }
        }
    }
}
