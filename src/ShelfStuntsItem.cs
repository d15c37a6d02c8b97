/*
 * Shelf entry for a stunt. When locked, it swaps the icon's material for a lock material shared by
 * every ShelfStuntsItem, and it restores the icon's own material on unlock. It also punch-rotates
 * the icon for the locked animation and opens the stunt showcase with the item's terrain and train
 * archetype.
 */
using TelraTia.Extensions;
using DG.Tweening;
using UnityEngine;

public class ShelfStuntsItem : ShelfItem 
{
    #region Variables

    /// <summary>
    /// This static is declared in this class, so it is separate from the same-named field in the
    /// other shelf item classes. It is created from the first icon that locks.
    /// </summary>
    protected static Material m_SharedLockMaterial = null;
    /// <summary>
    /// The icon's material from before its first lock, kept so it can be restored on unlock.
    /// </summary>
    protected Material m_InitialMaterial = null;

    #endregion

    #region MonoBehaviour Implementation

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing the static drops the shared lock material for all instances; the next lock
        // builds a new one.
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
        // Captured only once, so a repeat lock does not record the lock material as the original.
        if (m_InitialMaterial == null)
        {
            m_InitialMaterial = m_IconSprite.MeshRenderer.material;
        }

        if (m_SharedLockMaterial == null)
        {
            // Copies the current icon material, then sets the lock shader, the locked tint and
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

        // The first mapped name is used only for the terrain and archetype lookups; the showcase
        // still receives m_ItemName.
        if (Singleton<WinnableObjectManager>.Instance.AssetToExceptions.ContainsKey(m_ItemName))
        {
            item = Singleton<WinnableObjectManager>.Instance.AssetToExceptions[m_ItemName][0];
        }

        GameEnums.eEngineArcheType  trainArchetype  = GenericFunctions.GetTrainArchetypeForItem(item);
        GameEnums.eTerrainType      terrainType     = GenericFunctions.GetTerrainTypeForItem(item);

        ShowcaseManager.Instance.StuntShowcase.ShowcaseTrackOrStunt(m_ItemName, terrainType, trainArchetype.ToString());
    }

    protected override void PlayLockedAnimation()
    {
        // Killing the previous punch and zeroing the rotation stops rapid taps from stacking
        // rotations.
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill();
            m_IconSprite.transform.eulerAngles = Vector3.zero;
            m_RotateTween = null;
        }

        // Punches 15 degrees about -z for 0.5 s with 10 vibrations and elasticity 1.
        m_RotateTween = m_IconSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f, 10, 1f);
        base.PlayLockedAnimation();
    }
    
    #endregion
}
