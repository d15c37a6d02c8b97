/*
 * Shelf entry for a toy. When locked, it swaps the icon's material for a lock material shared by
 * every ShelfToyItem and restores the original on unlock. It also punch-rotates the icon for the
 * locked animation and opens the toy showcase by item name.
 */
using TelraTia.Extensions;
using DG.Tweening;
using UnityEngine;

public class ShelfToyItem : ShelfItem 
{
    #region Variables

    /// <summary>
    /// Static and separate from the same-named fields of the other shelf item classes; it is built
    /// lazily by the first icon that locks.
    /// </summary>
    protected static Material m_SharedLockMaterial = null;
    protected Material m_InitialMaterial = null;

    #endregion

    #region MonoBehaviour Implementation

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing the static affects all instances; the next lock creates a fresh material.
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
        // The original material is recorded only on the first lock, so later locks cannot
        // overwrite it with the lock material.
        if (m_InitialMaterial == null)
        {
            m_InitialMaterial = m_IconSprite.MeshRenderer.material;
        }

        if (m_SharedLockMaterial == null)
        {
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
        // Passes the item name unchanged, unlike the train showcase, which takes an enum.
        ShowcaseManager.Instance.ToyShowcase.ShowcaseToy(m_ItemName);
    }
    
    protected override void PlayLockedAnimation()
    {
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill();
            m_IconSprite.transform.eulerAngles = Vector3.zero;
            m_RotateTween = null;
        }

        // Killing the previous tween and zeroing the rotation first stops repeated taps from
        // accumulating rotation.
        m_RotateTween = m_IconSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f, 10, 1f);
        base.PlayLockedAnimation();
    }

    #endregion
}
