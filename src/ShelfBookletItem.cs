/*
 * A shelf item whose lock state comes from completing a blueprint rather than from the store. Its
 * id joins the pack name, the blueprint base id and the booklet number. Tapping it while locked
 * punch-rotates the lock sprite and plays a voice line if none is playing, and showcasing it
 * punch-rotates the icon.
 */
using DG.Tweening;
using TelraTia.Voiceovers.VoiceoverResources;
using UnityEngine;

public class ShelfBookletItem : ShelfItem
{
    [Header("Booklet Parameters")]
    [SerializeField] private int m_BookletId = default;

    /// <summary>
    /// Plain concatenation: pack "Farm", base id "_B" and booklet 2 give "Farm_B2".
    /// </summary>
    public string BlueprintID { get { return m_PackName + Global.Blueprints.BlueprintBaseID + m_BookletId; } }

    //---Initialize
    public override void Initialize(bool shelfLocked, string packName, Shelf shelf)
    {
        base.Initialize(shelfLocked, packName, shelf);
    }
    #region Locked Item
    protected override void UpdateItemLockedStatus()
    {
        // The item stays locked until the blueprint's requirements are completed.
        m_IsItemLocked = !Global.Blueprints.BlueprintRequirementsCompleted(BlueprintID);
    }

    protected override void SetLockedVisual()
    {
        // Shows exactly one of the lock and the icon. It does not call the base method, so the
        // base shader lookup never runs for booklets.
        m_LockSprite.gameObject.SetActive(m_IsItemLocked);
        m_IconSprite.gameObject.SetActive(!m_IsItemLocked);
    }

    protected override void PlayLockedAnimation()
    {
        // The running punch is killed without completing and the rotation is zeroed, so a new
        // punch does not start from a mid-punch angle.
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill(false);
            m_LockSprite.transform.eulerAngles = Vector3.zero;
            m_RotateTween = null;
        }
        m_RotateTween = m_LockSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f);

        //Voice Over
        if (!VOController.IsPlaying)
        {
            // The voice line plays only when no other voiceover is playing.
            VOController.PlayVoiceOver("BLUEPRINT_BOOK_NEED_MORE_PIECES_A");
        }
        base.PlayLockedAnimation();
    }
    #endregion

    protected override void ShowcaseItem(string itemId)
    {
        base.ShowcaseItem(itemId);

        // Shares m_RotateTween with the locked animation, so this punch replaces any lock punch
        // still running.
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill(false);
            m_IconSprite.transform.eulerAngles = Vector3.zero;
            m_RotateTween = null;
        }
        m_RotateTween = m_IconSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f);
    }
}
