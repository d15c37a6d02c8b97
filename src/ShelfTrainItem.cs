/*
 * Shelf entry for a train. Unlike the other shelf items, it does its own lock setup without
 * calling the base, and it shows the lock state only through the icon's material. It shares one
 * lock material across every ShelfTrainItem, punch-rotates the icon for the locked animation, and
 * opens the train showcase with the name converted to an enum.
 */
using TelraTia.Extensions;
using DG.Tweening;
using UnityEngine;

public class ShelfTrainItem : ShelfItem 
{
    #region Variables

    /// <summary>
    /// Static and separate from the same-named fields of the other shelf item classes.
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
        if (m_LockShader == null)
        {
            // Looks up the lock shader by name on first use, because this override does not go
            // through the base setup.
            m_LockShader = Shader.Find(SHADER_NAME);
        }

        // Any name containing "Classic" is forced to unlocked here, whatever lock state was set
        // earlier.
        if (m_ItemName.Contains("Classic"))
        {
            m_IsItemLocked = false;
        }

        // The icon is always shown and the lock sprite always hidden, so a locked train differs
        // only by its material.
        m_IconSprite.gameObject.SetActive(true);
        m_LockSprite.gameObject.SetActive(false);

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
        // Recorded only on the first lock so the original can be restored later.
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
        // The showcase takes an enum, so the asset name is converted with AssetNameToEnum.
        ShowcaseManager.Instance.TrainShowcase.ShowcaseTrain(m_ItemName.AssetNameToEnum());
    }

    protected override void PlayLockedAnimation()
    {
        if (m_RotateTween != null)
        {
            m_RotateTween.Kill();
            m_IconSprite.transform.eulerAngles = Vector3.up;
            m_RotateTween = null;
        }

        m_RotateTween = m_IconSprite.transform.DOPunchRotation(Vector3.back * 15f, 0.5f, 10, 1f);
        base.PlayLockedAnimation();
    }

    #endregion
}
