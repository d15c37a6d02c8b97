/*
 * Shelf entry for a track. When locked, it swaps the icon's material for a lock material shared by
 * every ShelfTrackItem, and it re-records the icon's own material whenever it locks from a
 * non-locked material. It also punch-rotates the icon for the locked animation and opens the track
 * showcase with terrain and archetype.
 */
using TelraTia.Extensions;
using DG.Tweening;
using UnityEngine;

public class ShelfTrackItem : ShelfItem 
{
    #region Variables

    /// <summary>
    /// Static and separate from the other shelf item classes; it is built from the first icon that
    /// locks.
    /// </summary>
    protected static Material m_SharedLockMaterial = null;
    protected Material m_InitialMaterial = null;

    #endregion

    #region MonoBehaviour Implementation

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_SharedLockMaterial    = null;
        m_InitialMaterial       = null;
    }

    #endregion

    #region ShelfItem Implementation

    protected override void SetLockedVisual()
    {
        base.SetLockedVisual();

        if (m_IsItemLocked)
        {
            SetLockedMaterial();
        }
        else
        {
            SetUnlockedMaterial();
        }
    }

    protected void SetLockedMaterial()
    {
        // Unlike the first-lock-only capture in the other shelf items, this records the current
        // material whenever the icon is not already showing the lock material. On the first lock
        // the static is still null, so the comparison is true and the capture happens.
        if (m_IconSprite.MeshRenderer.sharedMaterial != m_SharedLockMaterial)
        {
            m_InitialMaterial = m_IconSprite.MeshRenderer.material;
        }

        if (m_SharedLockMaterial == null)
        {
            // Copies the icon's material, then applies the lock shader, the locked tint and
            // _Locked = 1.
            m_SharedLockMaterial = new Material(m_IconSprite.MeshRenderer.material);
            m_SharedLockMaterial.shader = m_LockShader;
            m_SharedLockMaterial.color = LOCKED_COLOR;
            m_SharedLockMaterial.SetFloat("_Locked", 1.0f);
        }

        m_IconSprite.MeshRenderer.material = m_SharedLockMaterial;
    }

    protected void SetUnlockedMaterial()
    {
        if (m_InitialMaterial != null)
        {
            m_IconSprite.MeshRenderer.material = m_InitialMaterial;
        }
    }

    protected override void ShowcaseItem(string itemId)
    {
        base.ShowcaseItem(itemId);

        string item = m_ItemName;

        // The first entry of the mapped list is used for terrain and archetype; the showcase still
        // gets m_ItemName.
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(m_ItemName))
        {
            item = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[m_ItemName][0];
        }

        GameEnums.eTerrainType      terrainType     = GenericFunctions.GetTerrainTypeForItem(item);
        GameEnums.eEngineArcheType  trainArchetype  = GenericFunctions.GetTrainArchetypeForItem(item);

        ShowcaseManager.Instance.TrackShowcase.ShowcaseTrackOrStunt(m_ItemName, terrainType, trainArchetype.ToString());
    }

    protected override void PlayLockedAnimation()
    {
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill();
            m_IconSprite.transform.eulerAngles = Vector3.zero;
            m_RotateTween = null;
        }

        // Any running punch is killed and the rotation zeroed first, so taps do not stack
        // rotations.
        m_RotateTween = m_IconSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f, 10, 1f);
        base.PlayLockedAnimation();
    }
    
    #endregion
}
