/*
 * Drives a fill gauge that grows while the screen centre is over a treasure area and drains while
 * it is outside. Activate subscribes two handlers to the treasure hunt controller, but only when
 * DoScaleAnim is true. Each handler call moves m_ProgressRatio by PROGRESSION_SPEED *
 * Time.deltaTime, writes it to the filler material's _Cutoff and passes it to every chevron. The
 * first fill step scales the gauge in, and draining back to zero scales it out. Reaching 1 marks
 * the gauge full, unsubscribes, plays a sound and invokes m_OnProgressionDone. Init must run
 * before Activate because it creates the material that UpdateFiller writes to.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class ARTreasureHuntProgressionUI : MonoBehaviour
{
    //CONST
    protected const float PROGRESSION_SPEED = 0.25f;
    /// <summary>
    /// Used with SetSpeedBased, so this is units per second rather than a duration. Going from
    /// HIDDEN_SCALE to SHOWN_SCALE covers about 3.54 units, which takes roughly 0.35 s.
    /// </summary>
    protected const float SCALE_SPEED = 10f;

    //EVENT
    public System.Action m_OnProgressionDone;

    //SERIALIZABLE
    [SerializeField]
    protected Renderer m_FillerRenderer;

    [SerializeField]
    protected List<HuntProgressionChevronUI> m_HuntProgressionChevronUI = new List<HuntProgressionChevronUI>();

    //PROPERTIES
    public bool IsFull
    {
        get { return m_IsFull; }
    }

    /// <summary>
    /// When false, Activate subscribes nothing, so progress only advances through
    /// UpdateProgressionManually, and Show and Hide set the scale instantly.
    /// </summary>
    protected bool m_DoScaleAnim = true;
    public bool DoScaleAnim
    {
        get { return m_DoScaleAnim; }
        set { m_DoScaleAnim = value; }
    }

    protected bool m_IsActive;
    public bool IsUIActive
    {
        get { return m_IsActive; }
    }

    //STATEVAR
    protected float m_ProgressRatio;
    /// <summary>
    /// Once true, both handlers ignore further calls until Activate or Deactivate resets it.
    /// </summary>
    protected bool m_IsFull;

    /// <summary>
    /// Records the last requested Show or Hide, not whether the scale tween has finished.
    /// </summary>
    protected bool m_IsShown;

    protected Tweener m_ScaleTweener;

    //READONLY
    protected readonly Vector3 SHOWN_SCALE = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Larger than SHOWN_SCALE, so showing shrinks the gauge down from an oversized ring.
    /// </summary>
    protected readonly Vector3 HIDDEN_SCALE = new Vector3(3.5f, 3.5f, 1f);

    //NATIVE METHODS
    protected void OnDestroy()
    {
        m_OnProgressionDone = null;

        // Kill the tweener if it exists
        if (m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill();
            m_ScaleTweener = null;
        }
    }

    //INIT
    public void Init()
    {
        if (m_DoScaleAnim)
        {
            transform.localScale = HIDDEN_SCALE;
        } else
        {
            transform.localScale = SHOWN_SCALE;
        }

        // Gives this renderer its own material copy so _Cutoff changes do not affect other users
        // of the asset. After this assignment, sharedMaterial refers to that copy, so UpdateFiller
        // edits it without creating another one.
        m_FillerRenderer.material = new Material(m_FillerRenderer.material);
        m_FillerRenderer.sharedMaterial.SetFloat("_Cutoff", 0f);

        for (int i = 0; i < m_HuntProgressionChevronUI.Count; ++i)
        {
            m_HuntProgressionChevronUI[i].Init();
        }
    }

    public void Activate()
    {
        m_IsActive = true;
        m_IsShown = false;

        if (m_DoScaleAnim)
        {
            transform.localScale = HIDDEN_SCALE;

            ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOnTreasureArea += OnTargetOverTreasureArea;
            ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOutsideTreasureArea += OnTargetOutsideTreasureArea;
        }

        // Each activation starts from an empty, non-full gauge with the chevrons refreshed to
        // match.
        m_IsFull = false;
        m_ProgressRatio = 0f;
        UpdateFiller();
    }

    public void Deactivate()
    {
        m_IsActive = false;
        m_IsShown = false;

        if (m_DoScaleAnim)
        {
            transform.localScale = HIDDEN_SCALE;

            ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOnTreasureArea -= OnTargetOverTreasureArea;
            ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOutsideTreasureArea -= OnTargetOutsideTreasureArea;
        }

        m_IsFull = false;
        m_ProgressRatio = 0f;
        UpdateFiller();

        // Dropping listeners here means a later completion cannot reach callers from a previous
        // activation.
        m_OnProgressionDone = null;
    }

    public void UpdateProgressionManually()
    {
        // Goes through the same pause check, increment and completion path as the event, so
        // calling it once per frame also fills in about 4 seconds.
        OnTargetOverTreasureArea();
    }

    public void Show()
    {
        m_IsShown = true;

        if (m_ScaleTweener != null)
        {
            // Kill(false) stops the current scale tween where it is instead of jumping to its end,
            // so the new tween starts from the current scale.
            m_ScaleTweener.Kill(false);
        }

        if (m_DoScaleAnim)
        {
            m_ScaleTweener = transform.DOScale(SHOWN_SCALE, SCALE_SPEED).SetSpeedBased().SetEase(Ease.InOutQuad);
        } else
        {
            transform.localScale = SHOWN_SCALE;
        }
    }

    public void Hide()
    {
        m_IsShown = false;

        if (m_ScaleTweener != null)
        {
            m_ScaleTweener.Kill(false);
        }

        if (m_DoScaleAnim)
        {
            m_ScaleTweener = transform.DOScale(HIDDEN_SCALE, SCALE_SPEED).SetSpeedBased().SetEase(Ease.InOutQuad);
        } else
        {
            transform.localScale = HIDDEN_SCALE;
        }
    }

    //UPDATE
    protected void UpdateFiller()
    {
        // Writes to the per-instance copy made in Init.
        m_FillerRenderer.sharedMaterial.SetFloat("_Cutoff", m_ProgressRatio);

        for (int i = 0; i < m_HuntProgressionChevronUI.Count; ++i)
        {
            m_HuntProgressionChevronUI[i].OnFillerRatioChanged(m_ProgressRatio);
        }
    }

    //EVENTS REGISTERD
    protected void OnTargetOverTreasureArea()
    {
        //Skip if game is being paused, no update has to be done is it
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            // While paused, progress is frozen, and no show or sound is triggered.
            return;
        }

        if (!m_IsFull)
        {
            if (!m_IsShown)
            {
                // The gauge only appears on the first step of filling, not on Activate.
                Show();
            }

            m_ProgressRatio += PROGRESSION_SPEED * Time.deltaTime;
            // Clamping lets an overshoot still finish. For example, 0.995 + 0.25 * 0.033 ≈ 1.003
            // becomes 1, so the completion check below passes.
            m_ProgressRatio = Mathf.Clamp01(m_ProgressRatio);

            UpdateFiller();

            PlayTargetFillingLoopingSFX();

            if (m_ProgressRatio >= 1f)
            {
                OnProgressionDone();
            }
        }
    }

    protected void OnTargetOutsideTreasureArea()
    {
        if (!m_IsFull)
        {
            m_ProgressRatio -= PROGRESSION_SPEED * Time.deltaTime;
            m_ProgressRatio = Mathf.Clamp01(m_ProgressRatio);

            UpdateFiller();

            // Leaving the area silences the fill loop even though the ratio only decreases
            // gradually.
            StopTargetFillingLooppingSFX();

            if (m_ProgressRatio <= 0f)
            {
                // For example, 0.004 - 0.25 * 0.033 clamps to 0, which triggers the hide.
                OnProgressionBackToZero();
            }
        }
    }

    protected void OnProgressionDone()
    {
        m_IsFull = true;

        // Unsubscribing stops further fill or drain once full, so the ratio stays at 1.
        ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOnTreasureArea -= OnTargetOverTreasureArea;
        ARController.Instance.ARToolsController.TreasureHuntController.m_OnScreenCenterOutsideTreasureArea -= OnTargetOutsideTreasureArea;

        StopTargetFillingLooppingSFX();

        AudioManager.Instance.PlaySFX("TRSB_AR_TargetFull");

        if (m_OnProgressionDone != null)
        {
            m_OnProgressionDone();
        }
    }

    protected void OnProgressionBackToZero()
    {
        // Guarded so that repeated zero-ratio calls do not restart the hide tween every frame.
        if (m_IsShown)
        {
            Hide();
        }
    }

    //SFX
    private void PlayTargetFillingLoopingSFX()
    {
        // The loop key "ARFillingTarget" is shared with the stop method, so at most one filling
        // loop plays.
        if (!AudioManager.Instance.IsLoopingSFXPlaying("ARFillingTarget"))
        {
            AudioManager.Instance.PlayLoopingSFX("ARFillingTarget", "TRSB_AR_TargetFills");
        }
    }

    private void StopTargetFillingLooppingSFX()
    {
        if (AudioManager.Instance.IsLoopingSFXPlaying("ARFillingTarget"))
        {
            AudioManager.Instance.StopLoopingSFX("ARFillingTarget");
        }
    }
}
