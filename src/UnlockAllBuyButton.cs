/*
 * The unlock-all panel of a buy button, with a background that scrolls horizontally through
 * slides. Show picks tablet or phone anchors by layout mode, sets up the background and shows the
 * panel. When the show animation finishes, a timer starts. Each time the timer expires,
 * m_BackGroundRatio is tweened from 0 to 1 over one second, shifting the texture offset by a
 * third. Then the offset is snapped, the timer restarts and the dot index advances, wrapping
 * around. Every LateUpdate feeds the clipping anchors' x positions to the background material.
 * Hide hides the panel and stops the timer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UnlockAllBuyButton : CustomStoreBuyButton
{
    #region Constants

    /// <summary>
    /// One slide step in texture offset units. Three steps make about one full wrap of the texture
    /// (3 × 0.33333 = 0.99999).
    /// </summary>
    protected const float OFFSET_BASE = 0.33333f;
    protected const float CHANGE_BACKGROUND_TIME = 2f;
    protected const string ACTIF_DOT = "ActiveDot";
    protected const string DEACTIF_DOT = "UnactiveDot";
    protected static List<string> TITLE_PANEL_KEYS = new List<string>
                                                     {"UNLOCK_ALL_BLUEPRINT", "UNLOCK_ALL_BUILDING", "UNLOCK_ALL_ENGINES"};

    #endregion Constants

    #region Members

    #region Editor

    [SerializeField] protected UIPanel m_UnlockAllPanel;
    [SerializeField] protected Renderer m_BackgroundMateriel;
    [SerializeField] protected Transform m_LeftBackgroundAnchor;
    [SerializeField] protected Transform m_RightBackgroundAnchor;
    [SerializeField] protected Transform m_LeftBackgroundPhoneAnchor;
    [SerializeField] protected Transform m_RightBackgroundPhoneAnchor;
    [SerializeField] protected GameObject m_TabletBackground;
    [SerializeField] protected GameObject m_PhoneBackground;
    [SerializeField] protected Transform m_ScrollingBackground;
    [SerializeField] protected Transform m_ScrollingBackgroundTabletAnchor;
    [SerializeField] protected Transform m_ScrollingBackgroundPhoneAnchor;
    [SerializeField] protected Transform m_Foreground;
    [SerializeField] protected Transform m_ForegroundTabletAnchor;
    [SerializeField] protected Transform m_ForegroundPhoneAnchor;


    [SerializeField] protected List<BudgeSprite> m_Dots = new List<BudgeSprite>();

    #endregion Editor

    #region Protected

    /// <summary>
    /// Drives the cycle: each expiry starts one slide, and UpdateDotAndTitle restarts the timer
    /// only after the slide ends. Each slide therefore takes a 2 s wait plus a 1 s tween.
    /// </summary>
    protected Timer m_ChangeBackgroundTimer = new Timer(CHANGE_BACKGROUND_TIME);
    protected int m_CurrentBackgroundIndex;     //use for increament
    protected float m_TextureOffset;            //how much we need to movethe background
    protected float m_BackGroundRatio;      // value from 0 to 1
    protected float m_CurrentOffset;    // current texture offset x
    protected Transform m_LeftBgClippingAnchor;
    protected Transform m_RightBgClippingAnchor;

    #endregion Protected

    #region Private

    protected Tweener m_GoToNextBackgroundTweener;

    #endregion Private

    #endregion Members

    #region Properties

    public UIPanel UIPanel
    {
        get
        {
            return m_UnlockAllPanel;
        }
    }

    #endregion Properties

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        m_ChangeBackgroundTimer.IsHandlingPauseManager = true;
        m_ChangeBackgroundTimer.m_OnDone = OnChangeBackgroundTimerDone;
        m_UnlockAllPanel.PanelAnimationComplete = OnUnlockAllPanelMoveDone;

        // Integer Random.Range excludes its maximum, so this gives 0 to Count−1. An empty dot list
        // gives 0.
        m_CurrentBackgroundIndex = Random.Range(0, m_Dots.Count);   //start at random background
        // Kept off until CommonSetup, so UpdateBackgroundClipping does nothing before Show.
        m_BackgroundMateriel.gameObject.SetActive(false);
    }

    protected virtual void Update()
    {
        m_ChangeBackgroundTimer.Update();
    }

    protected virtual void LateUpdate()
    {
        UpdateBackgroundClipping();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_ChangeBackgroundTimer != null)
            m_ChangeBackgroundTimer.m_OnDone = null;

        if (m_UnlockAllPanel != null)
            m_UnlockAllPanel.PanelAnimationComplete = null;

        if (m_GoToNextBackgroundTweener != null)
        {
            m_GoToNextBackgroundTweener.Kill();
            m_GoToNextBackgroundTweener = null;
        }
    }

    #endregion Unity Methods

    #region Public Methods

    public virtual void Show()
    {
        if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
        {
            SetupForTablet();
        }
        else
        {
            SetupForPhone();
        }

        CommonSetup();

        // The panel's completion callback, set in Awake, later calls OnShowDone, which starts the
        // background timer.
        m_UnlockAllPanel.Show(true, true);
    }

    protected void SetupForTablet()
    {
        SetScrollingBackgroundParent(m_ScrollingBackgroundTabletAnchor);
        SetForegroundParent(m_ForegroundTabletAnchor);
        m_LeftBgClippingAnchor = m_LeftBackgroundAnchor;
        m_RightBgClippingAnchor = m_RightBackgroundAnchor;
        m_TabletBackground.SetActive(true);
        m_PhoneBackground.SetActive(false);
    }

    protected void SetupForPhone()
    {
        SetScrollingBackgroundParent(m_ScrollingBackgroundPhoneAnchor);
        SetForegroundParent(m_ForegroundPhoneAnchor);

        m_LeftBgClippingAnchor = m_LeftBackgroundPhoneAnchor;
        m_RightBgClippingAnchor = m_RightBackgroundPhoneAnchor;
        m_TabletBackground.SetActive(false);
        m_PhoneBackground.SetActive(true);
    }

    protected void CommonSetup()
    {
        m_BackgroundMateriel.gameObject.SetActive(true);
        UpdateBackgroundClipping();

        // The initial offset matches m_CurrentOffset, the value UpdateBackground tweens from.
        m_BackgroundMateriel.material.mainTextureOffset = new Vector2(m_CurrentOffset, 0);
        UpdateDots();
    }

    protected void SetScrollingBackgroundParent(Transform parent)
    {
        m_ScrollingBackground.SetParent(parent);
        // Resetting local position and scale makes the object sit exactly on its new anchor,
        // wherever it was before.
        m_ScrollingBackground.localPosition = Vector3.zero;
        m_ScrollingBackground.localScale = Vector3.one;
    }

    protected void SetForegroundParent(Transform parent)
    {
        m_Foreground.SetParent(parent);
        m_Foreground.localPosition = Vector3.zero;
        m_Foreground.localScale = Vector3.one;
    }

    protected void UpdateBackgroundClipping()
    {
        if (m_BackgroundMateriel.gameObject.activeInHierarchy &&
            m_LeftBgClippingAnchor != null &&
            m_RightBgClippingAnchor != null)
        {
            // World-space x positions are sent every frame, so the edges follow the anchors as
            // they move.
            m_BackgroundMateriel.material.SetFloat("_PositionLeft", m_LeftBgClippingAnchor.position.x);
            m_BackgroundMateriel.material.SetFloat("_PositionRight", m_RightBgClippingAnchor.position.x);
        }
    }

    public virtual void Hide()
    {
        m_UnlockAllPanel.Hide(true, true);
        // A slide tween already under way is not killed. When it completes, UpdateDotAndTitle
        // restarts the timer.
        m_ChangeBackgroundTimer.Stop();
    }

    public void SetShowHideDuration(float newDuration)
    {
        m_UnlockAllPanel.m_AnimationDuration = newDuration;
    }

    #endregion Public Methods

    #region Protected

    protected virtual void GotoNextBackground()
    {
        if (m_GoToNextBackgroundTweener != null)
        {
            // Kills any unfinished slide so that two tweens never write m_BackGroundRatio at the
            // same time.
            m_GoToNextBackgroundTweener.Kill();
        }

        // Tweens the ratio from its current value (reset to 0 after each slide) to 1 over one
        // second. Each update recomputes the offset from m_CurrentOffset, so the result does not
        // depend on the previous frame's offset.
        m_GoToNextBackgroundTweener = DOTween.To(() => { return m_BackGroundRatio; }, (x) => { m_BackGroundRatio = x; }, 1f, 1).
        OnUpdate(UpdateBackground).
        OnComplete(UpdateDotAndTitle);
    }

    protected virtual void UpdateBackground()
    {
        // Example: starting from m_CurrentOffset 0.33333, a ratio of 0.5 gives 0.33333 + 0.166665
        // = 0.499995. A ratio of 1 reaches 0.66666.
        float newOffsetValue = m_CurrentOffset + m_BackGroundRatio * OFFSET_BASE;
        m_BackgroundMateriel.material.mainTextureOffset = new Vector2(newOffsetValue, 0);
    }

    protected virtual void UpdateDotAndTitle()
    {
        //avoid derivation
        ReCaliberateMainTextureOffset();

        // Read after recalibration, so the next slide starts from the snapped value.
        m_CurrentOffset = m_BackgroundMateriel.material.mainTextureOffset.x;

        //begin again
        m_BackGroundRatio = 0;
        m_ChangeBackgroundTimer.Start();

        //update dots...
        UpdateDots();

        // The index advances only after UpdateDots. The dot lit after a slide is therefore the one
        // the index held before the slide. The index wraps to 0 at m_Dots.Count.
        m_CurrentBackgroundIndex += 1;
        if (m_CurrentBackgroundIndex >= m_Dots.Count)
        {
            m_CurrentBackgroundIndex = 0;
        }
    }

    protected virtual void UpdateDots()
    {
        for (int i = 0; i < m_Dots.Count; i++)
        {
            bool actif = i == m_CurrentBackgroundIndex;
            SetDot(i, actif);
        }
    }

    protected virtual void SetDot(int index, bool actif = true)
    {
        m_Dots[index].SwitchSprite(actif ? ACTIF_DOT : DEACTIF_DOT);
    }

    #endregion Protected

    #region Event Delegate

    protected virtual void OnChangeBackgroundTimerDone()
    {
        GotoNextBackground();
    }

    protected virtual void OnUnlockAllPanelMoveDone(bool isHidden)
    {
        if (isHidden)
        {
            OnHideDone();
        }
        else
        {
            OnShowDone();
        }
    }

    protected virtual void OnHideDone()
    {

    }

    protected virtual void OnShowDone()
    {
        // The timer first starts here, after the show animation finishes, so the background stays
        // still while the panel moves in.
        m_ChangeBackgroundTimer.Start();
    }

    protected virtual void OnWaitBackgroundTimerDone()
    {
        m_UnlockAllPanel.Show(true, true);
    }

    #endregion Event Delegate

    #region Private

    private void ReCaliberateMainTextureOffset()
    {
        float newOffset = m_BackgroundMateriel.material.mainTextureOffset.x;
        // Keeps only the fractional part: 1.3 becomes 0.3. The int cast truncates toward zero, so
        // -0.4 stays -0.4.
        newOffset -= (int)newOffset;

        // Rounds to the nearest multiple of OFFSET_BASE, removing drift left by the tween.
        // Example: about 1.33332 truncates to 0.33332, and 0.33332 / 0.33333 rounds to 1, giving
        // 0.33333.
        newOffset = OFFSET_BASE * Mathf.RoundToInt(newOffset / OFFSET_BASE);

        m_BackgroundMateriel.material.mainTextureOffset = new Vector2(newOffset, 0);
    }

    #endregion
}
