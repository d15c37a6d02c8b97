/*
 * Controls a treasure chest: placing it on an anchor, its aura particles, lid open and close
 * tweens, and a gear shown inside that can be tweened out. Init stores the controller, creates the
 * payoff particle system under m_PayoffAnchor, and hides the visual and gear. Open and Close
 * rotate the lid to the local angles of an anchor transform and report completion through
 * m_OnTreasureOpened and m_OnTreasureClosed. MoveGearOutside reports completion through
 * m_OnGearMovedOutsideDone. Deactivate hides the chest and re-parents it under the controller.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Treasure : MonoBehaviour
{
    //CONST
    protected const float MOVE_OUTSIDE_DURATION = 1f;

    /// <summary>
    /// Loaded with Resources.Load in Init, so the prefab must sit at this path under a Resources
    /// folder.
    /// </summary>
    protected const string TREASURE_PAYOFF_PREFAB_PATH = "Prefabs/AR/ChestPayoff";

    //EVENT
    public System.Action m_OnTreasureOpened;
    public System.Action m_OnTreasureClosed;
    public System.Action m_OnGearMovedOutsideDone;

    // Serializable
    [SerializeField]
    protected GameObject m_Visual;

    [SerializeField]
    protected ParticleSystem m_AuraParticles;

    [SerializeField]
    protected Transform m_TopTreasure;

    [SerializeField]
    protected Transform m_ClosedAnchor;

    [SerializeField]
    protected Transform m_OpenedAnchor;

    [SerializeField]
    protected Transform m_Gear;

    [SerializeField]
    protected Transform m_GearInsideAnchor;

    [SerializeField]
    protected Transform m_GearOutsideAnchor;

    [SerializeField]
    protected Transform m_PayoffAnchor;

    [SerializeField]
    protected Transform m_CenterAnchor;

    //PROPERTIES
    public bool IsActivated
    {
        // SetVisualStatus(false) makes this false while keeping the anchor, and Deactivate clears
        // both.
        get { return m_CurrentTreasureAnchor != null && m_Visual.activeSelf; }
    }

    public TreasureAnchorComponent.TreasureAnchor TreasureAnchor
    {
        get { return m_CurrentTreasureAnchor; }
    }

    public Transform Gear
    {
        get { return m_Gear; }
    }

    public Transform CenterAnchor
    {
        get { return m_CenterAnchor; }
    }

    //VFX
    protected ParticleSystem m_ChestPayoffVFX;

    // Internals
    protected TreasureHuntController m_TreasureHuntController;
    protected TreasureAnchorComponent.TreasureAnchor m_CurrentTreasureAnchor;

    /*
     * Native methods
     */
    protected void OnDestroy()
    {
        m_OnTreasureOpened = null;
        m_OnTreasureClosed = null;
        m_OnGearMovedOutsideDone = null;
    }

    // Init and activation
    public void Init(TreasureHuntController treasureHuntController)
    {
        m_TreasureHuntController = treasureHuntController;

        // Instanciate the chest payoff vfx
        m_ChestPayoffVFX = GameObject.Instantiate(Resources.Load<ParticleSystem>(TREASURE_PAYOFF_PREFAB_PATH)) as ParticleSystem;
        m_ChestPayoffVFX.transform.parent = m_PayoffAnchor;
        m_ChestPayoffVFX.transform.ResetLocalPosition();

        m_Visual.SetActive(false);
        HideGear();
    }

    // Called by the builder to place the treasure on an anchor
    public void ActivateInBuilderMode(TreasureAnchorComponent.TreasureAnchor treasureAnchor)
    {
        // A null anchor keeps the current parent and anchor, but the transform is still zeroed and
        // the chest shown.
        if (treasureAnchor != null)
        {
            m_CurrentTreasureAnchor = treasureAnchor;

            transform.parent = treasureAnchor.Anchor;
        }

        // Identity local values seat the chest exactly on the anchor's transform.
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        m_Visual.SetActive(true);
        HideGear();

        PlayAuraParticles(true);
    }

    // Deactivates the treasure visual and reset all state vars
    public void Deactivate()
    {
        m_Visual.SetActive(false);
        m_CurrentTreasureAnchor = null;
        // If Init has not run, the chest stays under its current parent.
        if (m_TreasureHuntController != null)
        {
            transform.parent = m_TreasureHuntController.transform; // Set the parent back to the treasure hunt controller
        }
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        PlayAuraParticles(false);
    }

    public void SetVisualStatus(bool isVisible, bool playAura = true)
    {
        m_Visual.SetActive(isVisible);

        // The aura plays only when the chest is visible and playAura is true. Every other
        // combination stops it.
        if (isVisible && playAura)
        {
            PlayAuraParticles(true);
        } else
        {
            PlayAuraParticles(false);
        }        
    }

    // Stops the aura once the treasure is found
    public void OnFound()
    {
        PlayAuraParticles(false);
    }

    // Animate the treasure to the opened state
    public void Open()
    {
        // The payoff burst starts at once, while the opened event waits for the 0.4 s lid tween to
        // finish.
        m_TopTreasure.DOLocalRotate(m_OpenedAnchor.localEulerAngles, 0.4f).OnComplete(OnTreasureOpened);

        if (m_ChestPayoffVFX != null)
        {
            m_ChestPayoffVFX.Play(true);
        }
    }

    public void Close()
    {
        m_TopTreasure.DOLocalRotate(m_ClosedAnchor.localEulerAngles, 1f).OnComplete(OnTreasureClosed);
    }

    public void HideGear()
    {
        m_Gear.gameObject.SetActive(false);
    }

    public void ShowGearInside()
    {
        m_Gear.gameObject.SetActive(true);

        // Zeroing after re-parenting places the gear exactly at the inside anchor.
        m_Gear.parent = m_GearInsideAnchor;
        m_Gear.localPosition = Vector3.zero;
        m_Gear.localEulerAngles = Vector3.zero;
        m_Gear.localScale = Vector3.one;
    }

    public void MoveGearOutside()
    {
        // Setting Transform.parent keeps the world pose, so the gear starts with local offsets
        // from the outside anchor. Tweening them back to identity visibly moves it out.
        m_Gear.parent = m_GearOutsideAnchor;
        // Only the position tween carries the callback. Rotation and scale use the same duration
        // and ease, so all three finish together.
        m_Gear.DOLocalMove(Vector3.zero, MOVE_OUTSIDE_DURATION).SetEase(Ease.InOutQuad).OnComplete(OnGearMovedOutside);
        m_Gear.DOLocalRotate(Vector3.zero, MOVE_OUTSIDE_DURATION).SetEase(Ease.InOutQuad);
        m_Gear.DOScale(Vector3.one, MOVE_OUTSIDE_DURATION).SetEase(Ease.InOutQuad);
    }

    // Internals
    protected void PlayAuraParticles(bool play)
    {
        // A missing aura system is tolerated, and play and stop calls are skipped.
        if(m_AuraParticles != null)
        {
            if(play)
            {
                m_AuraParticles.Play();
            } else
            {
                m_AuraParticles.Stop();
            }
        }
    }

    // Called when the treasure completed it opening tween
    protected void OnTreasureOpened()
    {
        if (m_OnTreasureOpened != null)
        {
            m_OnTreasureOpened();
        }
    }

    // Called when the treasure is closed
    protected void OnTreasureClosed()
    {
        if (m_OnTreasureClosed != null)
        {
            m_OnTreasureClosed();
        }
    }

    // Called when the gear moved outside the treasure
    protected void OnGearMovedOutside()
    {
        if (m_OnGearMovedOutsideDone != null)
        {
            m_OnGearMovedOutsideDone();
        }
    }



}
