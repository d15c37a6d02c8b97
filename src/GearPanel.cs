/*
 * Drives an in-game gear counter panel. It spawns a gear container prefab and a bag prefab under
 * its anchors, shows the collected gear count, slides the panel in and out, and plays DOTween
 * shake animations on the bag. Initialize must run first, because the other members reach through
 * m_CurrentGearPanelContainer or m_Bag, and the bag is parented to the container's BagAnchor. Gear
 * scaling and destruction are forwarded to GearPanelContainer, and its scale-down completion is
 * relayed out through m_OnGearsScaledDown. Store purchase and restore events, and the bag's
 * lock-icon event, update the lock icon shown on the container.
 */
using TelraTia.Voiceovers.VoiceoverResources;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GearPanel : MonoBehaviour
{
    /// <summary>
    /// Raised once per ScaleDownGears call, when the container reports that its gears have reached
    /// zero scale. It is cleared in OnDestroy so no listener outlives the panel.
    /// </summary>
    public System.Action m_OnGearsScaledDown = null;

    protected const string PANEL_3_GEARS_PREFAB_PATH = "Prefabs/UI/GearPanel/GearUIPanel";
    protected const string BAG_PREFAB_PATH = "Prefabs/UI/Bag";

    protected const int UPSELL_BLOCKER_REPEAT_COUNT = 3;

    [SerializeField] protected UIPanel m_Panel;
    [SerializeField] protected ParticleSystem m_ParticleSystem;
    [SerializeField] protected Transform m_GearPanelContainerAnchor;

    protected GearPanelContainer m_CurrentGearPanelContainer = null;

    /// <summary>
    /// Added to a gear anchor's world position to place the burst particles; only the z coordinate
    /// moves, by 0.1.
    /// </summary>
    protected readonly Vector3 ON_GEAR_ANCHORED_PARTICLE_OFFSET = new Vector3(0.0f, 0.0f, 0.1f);

    protected Bag m_Bag = null;
    private Coroutine m_AllSkinsLockedCoroutine = null;

    /// <summary>
    /// Holds the running bag shake sequence; null means none is running, which
    /// StartBagShakeSequence uses to decide whether to start a new one.
    /// </summary>
    private Sequence m_SurprisePackFtuxHintSequence = null;
    private Tweener m_SurprisePackShake = null;

    private static int m_UpsellBlockerCount = 0;

    /// <summary>Property for UIPanel.</summary>
    public UIPanel UIPanel { get { return m_Panel; } }
    public Bag Bag { get { return m_Bag; } }
    /// <summary>
    /// Reads through the container, so it is only usable after Initialize has created it.
    /// </summary>
    public BudgeSprite LockedIcon { get { return m_CurrentGearPanelContainer.LockIcon; } }

    private void Awake()
    {
        // Subscribes only when a store instance exists; OnDestroy checks the same way before
        // unsubscribing.
        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded += OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded += OnRestoreSuccess;
        }
    } 

    private void OnDestroy()
    {
        m_OnGearsScaledDown = null;
        if (!InAppStore.IsInstanceNull)
        {
            InAppStore.Instance.m_PurchaseSucceeded -= OnPurchaseSuccess;
            InAppStore.Instance.m_RestoreSucceeded -= OnRestoreSuccess;
        }

        // Kills any bag tween so it does not keep animating a torn-down bag; passing false skips
        // the upsell lock display update during teardown.
        StopBagShakeSequence(true, false);

        if (m_Bag != null)
        {
            // Detaches from the bag so its event no longer calls into this destroyed panel.
            m_Bag.m_OnLockedIconStatusChanged -= OnBagLockIconStatusChanged;
        }
    }

    public void Initialize()
    {
        // Reads the current builder mode's gear totals. The container is created before
        // UpdateGearCount and before the bag, which is parented to the container's BagAnchor.
        int gearCountNeeded = ToolProvider.GetCurrentBuilderMode().GearController.GearsNeeded;
        int collectedGears = ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears;

        InstantiateGearPanelContainer(gearCountNeeded);
        m_CurrentGearPanelContainer.UpdateGearCount(collectedGears);

        InstantiateBag(false);

        // The lock icon starts visible only when no winnable object remains.
        m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(AreAllItemsLocked());

        // The panel ends Initialize hidden; SlideOut does nothing if it already is.
        SlideOut();
    }

    public void OnGearAnchored(int index)
    {
        // index must be a valid position in the container's GearAnchors list.
        m_ParticleSystem.transform.position = m_CurrentGearPanelContainer.GearAnchors[index].position + ON_GEAR_ANCHORED_PARTICLE_OFFSET;
        m_ParticleSystem.Play();

        // The bag shakes only after FTUX has been completed and only for the first collected gear:
        // a CollectedGears of 1 shakes, 2 does not.
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false) && ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears == 1)
        {
            ShakeBagOnGearAnchored();
        }
    }

    protected void InstantiateGearPanelContainer(int gearTotal)
    {
        // Creates the container once; later calls keep the existing one. The prefab is parented to
        // the anchor and its local transform is reset, so it sits exactly on the anchor at unit
        // scale.
        if(m_CurrentGearPanelContainer == null)
        {
            m_CurrentGearPanelContainer = Instantiate(Resources.Load<GearPanelContainer>("Prefabs/UI/GearPanel/GearUIPanel3"));
            m_CurrentGearPanelContainer.transform.parent = m_GearPanelContainerAnchor;
            m_CurrentGearPanelContainer.transform.localPosition = Vector3.zero;
            m_CurrentGearPanelContainer.transform.localEulerAngles = Vector3.zero;
            m_CurrentGearPanelContainer.transform.localScale = Vector3.one;
        }
    }

    public void InstantiateBag(bool destroyPreviousBag = false)
    {
        // With destroyPreviousBag true, the old bag's event is detached before the bag is
        // destroyed, and the null check below builds a replacement. With false, an existing bag is
        // kept.
        if (destroyPreviousBag && m_Bag != null)
        {
            m_Bag.m_OnLockedIconStatusChanged -= OnBagLockIconStatusChanged;
            Destroy(m_Bag.gameObject);
            m_Bag = null;
        }

        if (m_Bag == null)
        {
            m_Bag = Instantiate(Resources.Load<Bag>(BAG_PREFAB_PATH));

            // Requires the container to exist, since the bag hangs off its BagAnchor.
            m_Bag.transform.parent = m_CurrentGearPanelContainer.BagAnchor;
            m_Bag.transform.localPosition = Vector3.zero;
            m_Bag.transform.localEulerAngles = Vector3.zero;
            m_Bag.transform.localScale = Vector3.one;

            m_Bag.Init();

            // Subscribed after Init, so nothing Init raises reaches OnBagLockIconStatusChanged.
            m_Bag.m_OnLockedIconStatusChanged += OnBagLockIconStatusChanged;
        }
    }

    public void UpdateIcons()
    {
        // Scales are reset first because ScaleDownGears can leave gears at zero scale; then the
        // first CollectedGears gears are made active.
        m_CurrentGearPanelContainer.ResetGearScales();
        m_CurrentGearPanelContainer.UpdateGearCount(ToolProvider.GetCurrentBuilderMode().GearController.CollectedGears);
    }

    public Transform GetGearAnchor(int index)
    {
        return m_CurrentGearPanelContainer.GearAnchors[index];
    }

    public void SlideIn()
    {
        // Guards on IsHidden so Show and Hide are only called on an actual state change.
        if(m_Panel.IsHidden)
        {
            m_Panel.Show(true, true);
        }
    }

    public void SlideOut()
    {
        if(!m_Panel.IsHidden)
        {
            m_Panel.Hide(true, true);
        }
    }

    public void StopLockedSkinCoroutine()
    {
        if(m_AllSkinsLockedCoroutine != null)
        {
            StopCoroutine(m_AllSkinsLockedCoroutine);
            m_AllSkinsLockedCoroutine = null;

            if(!m_Panel.IsHidden)
            {
                SlideOut();
            }
        }
    }

    protected void ShakeBagOnGearAnchored()
    {
        // Kills any running shake first. It then forces the bag's unlocked look for the hint,
        // overriding any locked display the stop may have set during upsell.
        StopBagShakeSequence(true, true);
        m_Bag.UpdateLockedDisplay(false, false);

        m_SurprisePackFtuxHintSequence = DOTween.Sequence();
        // Timeline of 1.5 s in total. For 1 s the anchor shakes around z with strength 65, vibrato
        // 5 and randomness 20 while scaling to 1.5. Then, over 0.5 s, it scales back to 1 and
        // rotates back to zero.
        m_SurprisePackFtuxHintSequence.Append(m_Bag.PanelShakeAnchor.transform.DOShakeRotation(1.0f, Vector3.back * 65.0f, 5, 20.0f));
        m_SurprisePackFtuxHintSequence.Join(m_Bag.PanelShakeAnchor.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 1.0f));
        m_SurprisePackFtuxHintSequence.Append(m_Bag.PanelShakeAnchor.transform.DOScale(Vector3.one, 0.5f));
        m_SurprisePackFtuxHintSequence.Join(m_Bag.PanelShakeAnchor.transform.DOLocalRotate(Vector3.zero, 0.5f));
    }

    public void StartBagShakeSequence(bool interruptExistingSequence = false)
    {
        // A running shake is left alone unless interruptExistingSequence is true.
        if (m_SurprisePackFtuxHintSequence != null && !interruptExistingSequence)
        {
            return;
        }

        StopBagShakeSequence(true, true);
        m_Bag.UpdateLockedDisplay(false, false);

        m_SurprisePackFtuxHintSequence = DOTween.Sequence();
        // Grows the anchor to 1.5 on x and y over 0.5 s with a joined punch. It then punches 15
        // degrees around z each second, looping int.MaxValue times, so it keeps going until
        // StopBagShakeSequence kills it.
        m_SurprisePackFtuxHintSequence.Append(m_Bag.PanelShakeAnchor.transform.DOScale(new Vector3(1.5f, 1.5f, 1.0f), 0.5f));
        m_SurprisePackFtuxHintSequence.Join(m_Bag.PanelShakeAnchor.transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0.0f), 0.5f, 2, 0.15f));
        m_SurprisePackFtuxHintSequence.Append(m_Bag.PanelShakeAnchor.transform.DOPunchRotation(new Vector3(0.0f, 0.0f, 15.0f), 1.0f, 3, 1.0f).SetLoops(int.MaxValue));

        m_Bag.PlayFTUXParticles();
    }

    public void StopBagShakeSequence(bool resetBagImmediately, bool updateUpsellStatus = true)
    {
        if(m_SurprisePackFtuxHintSequence != null)
        {
            // Kill(false) does not jump to the end, so the bag may be left mid-scale;
            // ResetPanelShakeScale at the end restores it.
            m_SurprisePackFtuxHintSequence.Kill(false);
            m_SurprisePackFtuxHintSequence = null;
        }

        // FTUX particles are stopped only while the builder FTUX is active.
        if(ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated)
        {
            m_Bag.StopFTUXParticles();
        }

        // During upsell the lock icon and the bag's locked display are turned back on, unless the
        // caller passes updateUpsellStatus false.
        if(updateUpsellStatus && Global.UpsellHelper.IsInUpsell)
        {
            if(m_CurrentGearPanelContainer != null)
            {
                m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(true);
            }

            if(m_Bag != null)
            {
                m_Bag.UpdateLockedDisplay(true, false);
            }
        }

        if(m_Bag != null)
        {
            m_Bag.ResetPanelShakeScale(resetBagImmediately);
        }
    }

    /// <summary>Handle Shrink the Gears.</summary>
    public void ScaleDownGears()
    {
        // Subscribes before starting the scale-down so that the completion from the first gear's
        // tween reaches OnGearsHidden.
        m_CurrentGearPanelContainer.m_OnGearsScaledDown += OnGearsHidden;
        m_CurrentGearPanelContainer.ScaleDownGears();
    }

    protected void OnGearsHidden()
    {
        // Unsubscribes itself, so each ScaleDownGears call relays completion once.
        m_CurrentGearPanelContainer.m_OnGearsScaledDown -= OnGearsHidden;
        if (m_OnGearsScaledDown != null)
        {
            m_OnGearsScaledDown();
        }
    }

    /// <summary>Handle Enlarge the Gears.</summary>
    public void ScaleUpGears()
    {
        m_CurrentGearPanelContainer.ScaleUpGears();
    }

    /// <summary>Handle Trigger Gear Destruction.</summary>
    public void TriggerGearDestruction(System.Action onAnimationDone)
    {
        // The container moves and scales the panel, bursts the gears, then invokes
        // onAnimationDone; ResetGearPanelPostPayoff returns it to its resting size.
        m_CurrentGearPanelContainer.StartGearDestructionPanelScale(onAnimationDone);
    }

    /// <summary>Handle Reset the Gears.</summary>
    public void ResetGearPanelPostPayoff()
    {
        m_CurrentGearPanelContainer.ResetGearPanelSizePosition();
    }

    private void OnBagLockIconStatusChanged(bool isIconActive)
    {
        // When the bag shows its own lock icon, the panel's icon is hidden; false leaves the
        // panel's icon unchanged.
        if (isIconActive)
        {
            m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(false);
        }
    }

    private IEnumerator AllGearsLockedCoroutine()
    {
        var waitForHiddenDuration = new WaitForSeconds(ConfigurationManager.Instance.GetFloatValue("GearSpawnTimer", 30.0f));
        var waitForVisibleDuration = new WaitForSeconds(5.0f);

        bool allTrainsLocked = AreAllItemsLocked();
        m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(allTrainsLocked);

        while (allTrainsLocked)
        {
            if (m_Panel.IsHidden)
            {
                yield return waitForHiddenDuration;
                SlideIn();
            }

            m_SurprisePackShake = m_Bag.transform.DOShakeRotation(4.8f, Vector3.back * 20.0f, 5, 20.0f);

            if (m_UpsellBlockerCount == 0)
            {
                VOController.PlayVoiceOver("COLLECTION_UPSELL_BLOCKER_SEQUENCE");
            }

            m_UpsellBlockerCount = ++m_UpsellBlockerCount % UPSELL_BLOCKER_REPEAT_COUNT;

            yield return waitForVisibleDuration;
            m_SurprisePackShake.Kill(false);
            m_SurprisePackShake = null;
            SlideOut();

            allTrainsLocked = AreAllItemsLocked();
        }

        yield return null;
    }

    private bool AreAllItemsLocked()
    {
#pragma warning disable 612
        return !WinnableObjectManager.Instance.FindNextWinnableObject();
#pragma warning restore 612
    }

    private void OnPurchaseSuccess(string productPriceIdentifier)
    {
        // Rechecks the lock state after a purchase; the product identifier is not used.
        bool allGearsLocked = AreAllItemsLocked();
        if (!allGearsLocked)
        {
            StopLockedSkinCoroutine();
        }
        m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(!allGearsLocked);
    }

    private void OnRestoreSuccess(List<string> restoredProductIDs)
    {
        // Mirrors OnPurchaseSuccess for restored products; the restored IDs are not used.
        bool allGearsLocked = AreAllItemsLocked();
        if (!allGearsLocked)
        {
            StopLockedSkinCoroutine();
        }
        m_CurrentGearPanelContainer.LockIcon.gameObject.SetActive(!allGearsLocked);
    }
}
