/*
 * Reveals a won train in the train collection showcase after the bag opens. PreloadShowcaseObject
 * sets up the showcase for the won item and parks it away, and ShowcaseObject later moves it back
 * and plays it. A coroutine then waits until the showcase reports it is done through
 * m_OnShowCaseDone. After that the item's icon sprite is shown, a 3D model is spawned under the
 * anchor for its tray type when one exists, and CompletePayoff stops the showcase and reports the
 * item. The call-out voice-over runs alongside, followed by the train's description.
 */
using TelraTia.Extensions;
using TelraTia.Voiceovers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PayoffSkin : Payoff
{
    [SerializeField] protected BudgeSprite m_UnlockedObjectIcon = null;
    [SerializeField] protected CollectionTrainShowcase m_CollectionShowcase = null;

    /// <summary>
    /// Set by OnShowcaseCancelled when the showcase finishes and polled by WaitAndCompletePayoff.
    /// It is cleared only in Reset, so Reset has to run between payoffs or the next wait ends at
    /// once.
    /// </summary>
    protected bool m_ShowcaseCancelled;

    private Vector3 m_SpinAroundPosition;

    public BudgeSprite UnlockedObjectIcon { get { return m_UnlockedObjectIcon; } }

    public override GameObject ShowcasedObject
    {
        get { return m_UnlockedObjectIcon.gameObject; }
    }

    protected override void Start()
    {
        base.Start();

        if (m_CollectionShowcase == null)
        {
            // Falls back to the shared train showcase when none is assigned in the inspector;
            // LoadCollectionShowcase repeats the same check.
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.TrainShowcase;
        }

        m_UnlockedObjectIcon.gameObject.SetActive(false);
    }

    public override void Reset()
    {
        if (m_CollectionShowcase != null)
        {
            m_CollectionShowcase.StopShowcase();
        }

        m_ShowcaseCancelled = false;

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
        // The real position is saved and only x is changed, to -3000, so that ShowcaseObject(true)
        // can restore it exactly.
        m_InitialShowCasePosition = m_CollectionShowcase.transform.position;
        m_CollectionShowcase.transform.position = new Vector3(-3000.0f, m_InitialShowCasePosition.y, m_InitialShowCasePosition.z);
    }

    protected override void ShowcaseObject(bool isCurrentlyPreloaded = false)
    {
        base.ShowcaseObject(isCurrentlyPreloaded);
        // OnShowcaseCancelled unsubscribes itself when it fires, so this subscription lasts for
        // one showcase run.
        m_CollectionShowcase.m_OnShowCaseDone += OnShowcaseCancelled;

        if (isCurrentlyPreloaded)
        {
            m_CollectionShowcase.transform.position = m_InitialShowCasePosition;
        }
        else
        {
            LoadCollectionShowcase();
        }

        PlayShowCase();
        DisplayItem();
    }

    protected override void LoadCollectionShowcase()
    {
        if (m_CollectionShowcase == null)
        {
            m_CollectionShowcase = SingletonComponent<ShowcaseManager>.Instance.TrainShowcase;
        }

        // The won item's asset name is converted to its enum to choose which train is set up.
        m_CollectionShowcase.SetupShowcaseTrain(WinnableObjectManager.Instance.WinnableItem.AssetNameToEnum());
    }

    protected override void PlayShowCase()
    {
        base.PlayShowCase();
        m_CollectionShowcase.ShowcaseTrain(WinnableObjectManager.Instance.WinnableItem.AssetNameToEnum(), true, true);
    }

    protected override void CompletePayoff()
    {
        base.CompletePayoff();
        m_CollectionShowcase.StopShowcase();
        // Reports the won item's asset name to whoever is listening on m_OnShowcaseCompleted.
        m_OnShowcaseCompleted(WinnableObjectManager.Instance.WinnableItem);
    }

    protected override void PlayRewardItemVO()
    {
        // vo - calll out the cool train
        // delay before playing track vo
        this.StartStoppableCoroutine(PlayNewTrainUnlockedVo());
    }

    private void DisplayItem()
    {
        this.StartStoppableCoroutine(WaitAndCompletePayoff());
    }

    private void OnShowcaseCancelled()
    {
        m_ShowcaseCancelled = true;
        m_CollectionShowcase.m_OnShowCaseDone -= OnShowcaseCancelled;
        m_Bag.HideBag();
        m_Bag.StopOverallParticles();
    }

    private IEnumerator PlayNewTrainUnlockedVo()
    {
        VOController.StopAllVoiceOvers();
        // The following wait is 1.2 times the clip length, for example 2.4 seconds for a 2 second
        // clip, so the call-out ends before the description starts.
        VOController.PlayVoiceOver("CALL_NEW_MINI");

        // wait for total amount of time that previous voice over will play, so word out will not be cut
        yield return new WaitForSeconds(VOController.GetClipLength("CALL_NEW_MINI") * 1.2f);

        // play train description
        // wait this to be played for FTUX
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false) == true)
        {
            // After FTUX the won train is described; before it, the train named in the FTUX data
            // is described instead.
            VOController.PlayTrainOnGridVO(WinnableObjectManager.Instance.WinnableItem.AssetNameToEnum());
        }
        else
        {
            VOController.PlayTrainOnGridVO(Global.FTUXData.m_UnlockedTrainName.AssetNameToEnum());
        }
    }

    private IEnumerator WaitAndCompletePayoff()
    {
        var waitIfPaused = new WaitIfPaused(true);

        // Touch stays off for at least one second after the showcase starts, even if the showcase
        // has already ended.
        yield return new WaitForSeconds(1.0f);

        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;

        // Checked once per frame until OnShowcaseCancelled reports that the showcase has finished.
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

        m_UnlockedObjectIcon.gameObject.SetActive(true);
        m_UnlockedObjectIcon.SwitchCollectionAndSprite(atlasData, winnableItem);

        // add the grid item in scene model, hide mesh
        GameEnums.eGridObjectType gridObjectType = CollectionData.GetTrayFromItem(winnableItem);
        // Only tray types in the anchor map get a 3D model; for any other type the sprite mesh
        // stays visible.
        if (m_PayoffItemTypeToAnchor.ContainsKey(gridObjectType))
        {
            m_UnlockedObjectIcon.MeshRenderer.enabled = false;

            GridObject gridObject;
            if (gridObjectType == GameEnums.eGridObjectType.TRAIN)
            {
                gridObject = GenericFunctions.SpawnTrain(winnableItem.AssetNameToEnum());
            }
            else
            {
                gridObject = BuilderItemLoader.LoadGridObject(winnableItem, Global.TrayItemData.TRAY_ITEM_PATHS[gridObjectType].PrefabFolderPath);
            }

            // multi grid objects use their own anchor
            Transform anchor = (gridObject as MultiGridObject) != null ? m_MultiGridItemAnchor : m_PayoffItemTypeToAnchor[gridObjectType];

            // Parenting with worldPositionStays false, switching to the anchor's layer and
            // resetting the transform place the model at its anchor.
            gridObject.transform.SetParent(anchor, false);
            gridObject.gameObject.ChangeLayersRecursively(anchor.gameObject.layer);
            gridObject.transform.Reset();

            // The icon is moved by the negated anchor x and y; for example, an anchor at local
            // (20, -140, 5) moves it by (-20, 140, 0).
            m_UnlockedObjectIcon.transform.position -= new Vector3(anchor.localPosition.x, anchor.localPosition.y, 0.0f);
        }
    }
}
