/*
 * Shows pulsing hint borders and corners and enables the touch colliders while the area is active,
 * and fades the hints out and disables the colliders when it is not. Awake copies the two base
 * materials with alpha set to zero and puts each copy on every renderer in its group, so a single
 * tween per group fades every border or every corner together. IsInTouchArea turns a screen point
 * into a world point and tests it against the collider bounds, storing the hit. GetDeltaVector
 * then uses that stored hit, so it only reflects touches that a prior IsInTouchArea call accepted.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// What this class does:
///   This area is use for camera movement in 3d mode (which is on the starting screen)
///   This area will give hint when in active state by providing hint border objects and hint corner objects
///   This object also contains the colliders that will serve as hit detection for touch inside drag area
/// </summary>
public class BuilderCameraDragArea : MonoBehaviour
{
    /// <summary>
    /// Origin for GetDeltaVector: the returned direction points from this transform towards the
    /// last accepted touch.
    /// </summary>
    [SerializeField] protected Transform m_ReferenceAnchor;
    /// <summary>
    /// Moved to every point that IsInTouchArea tests, whether or not the point lands inside a
    /// collider.
    /// </summary>
    [SerializeField] protected Transform m_ClickLocator;

    [Header("Renderer Related Components")]
    [SerializeField] protected Material m_HintBorderMaterialBase;
    [Space]
    [SerializeField] protected Material m_HintCornerMaterialBase;

    protected bool m_IsActive = false;

    /// <summary>
    /// Kept so that a later SetActive call or OnDestroy can kill a fade that is still running.
    /// </summary>
    protected Tweener m_HintBorderTween;
    protected Tweener m_HintCornerTween;

    /// <summary>
    /// Per-instance copies made in InitializeMaterials and shared by all renderers of their group.
    /// </summary>
    protected Material m_HintBorderMaterial;
    protected Material m_HintCornerMaterial;

    [Header("Core Components")]
    [SerializeField] protected List<BoxCollider> m_TouchColliders = new List<BoxCollider>();
    [SerializeField] protected List<Renderer> m_BorderRenderers = new List<Renderer>();
    [SerializeField] protected List<Renderer> m_CornerRenderers = new List<Renderer>();

    /// <summary>
    /// Last point found inside a collider, with z already replaced; it stays zero until the first
    /// hit.
    /// </summary>
    protected Vector3 m_CurrentScreenTouchPosition = Vector3.zero;

    public bool IsDragAreaActive { get { return m_IsActive; } }

    private void Awake()
    {
        // SetActive(true) calls DOFade on these materials directly, so they are created here
        // first.
        InitializeMaterials();
    }

    protected void OnDestroy()
    {
        if (m_HintBorderTween != null)
        {
            m_HintBorderTween.Kill();
            m_HintBorderTween = null;
        }
        if (m_HintCornerTween != null)
        {
            m_HintCornerTween.Kill();
            m_HintCornerTween = null;
        }
    }

    public void SetActive(bool isActive)
    {
        // Colliders needs to be set first
        for (int i = 0; i < m_TouchColliders.Count; i++)
        {
            // A disabled collider reports empty bounds, so IsInTouchArea stops matching at once,
            // even while the hints are still fading out.
            m_TouchColliders[i].enabled = isActive;
        }

        // Reset Tweens
        if (m_HintBorderTween != null)
        {
            // Killing without completing skips OnComplete, so an unfinished fade-out cannot switch
            // the renderers off after the area has been turned on again.
            m_HintBorderTween.Kill();
            m_HintBorderTween = null;
        }
        if (m_HintCornerTween != null)
        {
            m_HintCornerTween.Kill();
            m_HintCornerTween = null;
        }

        if (isActive)
        {
            // Show animated area
            SetRenderersEnabled(m_BorderRenderers, true);
            // Fades from the current alpha to 1 over one second and yoyos forever. Starting from 0
            // after Awake, it pulses 0→1→0. Reactivated halfway through a fade-out at 0.5, it
            // pulses between 0.5 and 1 instead.
            m_HintBorderTween = m_HintBorderMaterial.DOFade(1, 1f)
                .SetLoops(-1, LoopType.Yoyo);

            // Show animated corners
            SetRenderersEnabled(m_CornerRenderers, true);
            m_HintCornerTween = m_HintCornerMaterial.DOFade(1, 1f)
                .SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            // Hide animated area
            if (m_HintBorderMaterial != null)
            {
                // After the 0.4 s fade-out, the renderers are switched off so the invisible hints
                // stop rendering.
                m_HintBorderTween = m_HintBorderMaterial.DOFade(0, 0.4f)
                    .OnComplete(DisableBorderRenderers);
            }

            // Hide animated corners
            if (m_HintCornerMaterial != null)
            {
                m_HintCornerTween = m_HintCornerMaterial.DOFade(0, 0.4f)
                    .OnComplete(DisableCornerRenderers);
            }
        }

        m_IsActive = isActive;
    }

    private void DisableBorderRenderers()
    {
        SetRenderersEnabled(m_BorderRenderers, false);
    }

    private void DisableCornerRenderers()
    {
        SetRenderersEnabled(m_CornerRenderers, false);
    }

    /// <summary>
    /// A null list or a null entry is skipped rather than throwing.
    /// </summary>
    private void SetRenderersEnabled(IList<Renderer> renderers, bool isEnabled)
    {
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                Renderer rend = renderers[i];
                if (rend != null)
                {
                    rend.enabled = isEnabled;
                }
            }
        }
    }

    public bool IsInTouchArea(Vector3 worldPosition)
    {
        if (!CameraManager.IsInstanceNull)
        {
            // The argument goes through ScreenToWorldPoint on the GUI camera, so it is read as a
            // screen position. Without a CameraManager, this method returns false and nothing is
            // stored.
            Vector3 touchLocatorPosition = CameraManager.Instance.GUICamera.ScreenToWorldPoint(worldPosition);

            // Depth is forced to one unit past this object, so a touch only matches colliders
            // whose bounds span that z.
            touchLocatorPosition.z = transform.position.z + 1;
            m_ClickLocator.transform.position = touchLocatorPosition;

            for (int i = 0; i < m_TouchColliders.Count; i++)
            {
                // The first collider containing the point wins. Its point is stored for
                // GetDeltaVector.
                if (m_TouchColliders[i].bounds.Contains(touchLocatorPosition))
                {
                    m_CurrentScreenTouchPosition = touchLocatorPosition;
                    return true;
                }
            }
        }

        return false;
    }

    public Vector2 GetDeltaVector()
    {
        // Subtracting the anchor and assigning to Vector2 drops z. A touch at (3,4) with the
        // anchor at (0,0) gives (0.6,0.8). A touch on the anchor normalizes to zero.
        Vector2 delta = m_CurrentScreenTouchPosition - m_ReferenceAnchor.position;
        delta.Normalize();
        return delta;
    }

    private void InitializeMaterials()
    {
        if (m_HintBorderMaterial == null)
        {
            // The null check means the copy is made only once. Alpha starts at 0 so the hints are
            // invisible until the first fade-in.
            m_HintBorderMaterial = new Material(m_HintBorderMaterialBase);
            Color tempColor = m_HintBorderMaterial.color;
            tempColor.a = 0;
            m_HintBorderMaterial.color = tempColor;
        }

        for (int i = 0; i < m_BorderRenderers.Count; i++)
        {
            // sharedMaterial makes every border renderer point at the same instance, which the
            // border tween animates.
            m_BorderRenderers[i].sharedMaterial = m_HintBorderMaterial;
        }

        if (m_HintCornerMaterial == null)
        {
            m_HintCornerMaterial = new Material(m_HintCornerMaterialBase);
            Color tempColor = m_HintCornerMaterial.color;
            tempColor.a = 0;
            m_HintCornerMaterial.color = tempColor;
        }

        for (int i = 0; i < m_CornerRenderers.Count; i++)
        {
            m_CornerRenderers[i].sharedMaterial = m_HintCornerMaterial;
        }
    }
}
