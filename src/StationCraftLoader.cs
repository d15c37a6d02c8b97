/*
 * Loads the craft model for a station as a child of this transform and grows or shrinks it.
 * SetCraft loads a model only when none is held, hides the container at zero scale, and marks it
 * ready after a yield through WaitIfPaused; ShowRepresentation then restores the container scale
 * captured in Awake and scales the child from zero to one. ShrinkCraft scales the child to zero
 * after m_ShrinkDelay and destroys it, which lets the next SetCraft load anew.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using TelraTia.Extensions;
using ResourceAssetLoader;

[RequireComponent(typeof(Loader))]
public class StationCraftLoader : Subject
{
    [SerializeField]
    protected Loader m_Loader;
    [SerializeField]
    protected float m_ShrinkDelay;
    [SerializeField]
    protected float m_ShrinkTime = 0.5f;

    /// <summary>
    /// Container scale captured in Awake, restored by ShowRepresentation after SetCraft has set it
    /// to zero.
    /// </summary>
    private Vector3 m_InitialScale = Vector3.one;
    protected GameObject m_CraftRepresentation;
    private string m_CraftId = string.Empty;
    /// <summary>
    /// Set after the first wait and never cleared, so later shows scale in at once.
    /// </summary>
    private bool m_IsReadyToShowRepresentation;

    public GameObject CraftRepresentation => m_CraftRepresentation;

    /// <summary>
    /// Single scale tween shared by showing and shrinking; each start kills the previous one so
    /// they never overlap.
    /// </summary>
    protected Tweener m_ScaleTween;

    private void Awake()
    {
        if (m_Loader == null)
        {
            m_Loader = GetComponent<Loader>();
        }

        m_InitialScale = transform.localScale;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_ScaleTween != null)
        {
            m_ScaleTween.Kill();
            m_ScaleTween = null;
        }
    }

    public void OnGridObjectAttachedToGrid(bool reset)
    {
        // Without reset nothing changes; with it, a missing model is loaded and shown, an existing
        // one is shown again.
        if (reset)
        {
            if (m_CraftRepresentation == null)
            {
                SetCraft(true);
            }
            else
            {
                ShowRepresentation();
            }
        }
    }

    public void OnGridObjectRemovedFromGrid()
    {
        ShrinkCraft();
    }

    public void SetCraft(bool isAttachedToGrid, string craftId = "")
    {
        // An empty id keeps the previous m_CraftId; a new id while a model exists is only stored
        // and loads the next time no model is held.
        if (!string.IsNullOrEmpty(craftId))
        {
            m_CraftId = craftId.EnumToAssetName();
        }

        if (m_CraftRepresentation == null)
        {
            m_CraftRepresentation = m_Loader.LoadAndAssignAssetAsChildren(m_CraftId, transform, true, true, true);
            // The container stays invisible until ShowRepresentation restores its scale.
            transform.localScale = Vector3.zero;
            if (isAttachedToGrid)
            {
                StartCoroutine(WaitAFrameAnSetTransform());
            }
            else
            {
                StartCoroutine(WaitAFrame());
            }
        }
    }

    public void ShrinkCraft()
    {
        if (m_ScaleTween != null)
        {
            m_ScaleTween.Kill();
        }

        if (m_CraftRepresentation != null)
        {
            // The shrink tween destroys the model when it completes, so CraftRepresentation turns
            // null only after the delay and shrink time have passed.
            m_ScaleTween = m_CraftRepresentation.transform.DOScale(Vector3.zero, m_ShrinkTime)
            .OnComplete(DestroyAndCleanRepresentation)
            .SetDelay(m_ShrinkDelay);
        }
    }

    private void ShowRepresentation()
    {
        if (m_IsReadyToShowRepresentation)
        {
            if (m_ScaleTween != null)
            {
                m_ScaleTween.Kill();
            }

            // Child position and scale are reset, so a model caught mid-shrink grows back from
            // zero.
            m_CraftRepresentation.transform.localPosition = Vector3.zero;
            m_CraftRepresentation.transform.localScale = Vector3.zero;
            transform.localScale = m_InitialScale;
            m_ScaleTween = m_CraftRepresentation.transform.DOScale(Vector3.one, m_ShrinkTime);
        }
        else
        {
            // Not ready yet: wait, mark ready, then come back here.
            StartCoroutine(WaitAFrameAnSetTransform());
        }
    }

    //Yes we need this because on attach the train will not have reposition properly. 
    private IEnumerator WaitAFrameAnSetTransform()
    {
        yield return new WaitIfPaused(true);
        m_IsReadyToShowRepresentation = true;
        ShowRepresentation();
    }

    //Yes we need this because on attach the train will not have reposition properly. 
    private IEnumerator WaitAFrame()
    {
        yield return new WaitIfPaused(true);
        m_IsReadyToShowRepresentation = true;
    }

    private void DestroyAndCleanRepresentation()
    {
        // Nulling the field lets SetCraft load a model again.
        Destroy(m_CraftRepresentation);
        m_CraftRepresentation = null;
    }
}
