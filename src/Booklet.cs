/*
 * Drives one blueprint booklet in the main menu, from its closed look through a live builder
 * preview to the hand-off into the game scene. InitBooklet fills the covers, band, titles and
 * screenshot for one pack and level, and Open tweens the booklet and its embedded grids open. When
 * the opening finishes, OnOpenDone either relinks a BuilderMode kept by ToolProvider or builds a
 * new one in a coroutine, and a shared ratio tween grows the preview from 0 to 2 and settles it at
 * 1. If play was requested, GotoBuildMode then moves the builder, camera, table and room into the
 * game scene; Close runs the reverse, scaling the builder to 0 before tweening the booklet back to
 * where InitBooklet found it.
 */
using System;
using TelraTia.Voiceovers;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Booklet : MonoBehaviour
{
    /// <summary>
    /// Sprite names that InitBooklet hands to m_NumberTitleSprite for levels 1, 2 and 3; any other
    /// level leaves the number sprite as it was.
    /// </summary>
    private const string NUMBER_TITLE_1_NAME = "HorNum-1-3";
    private const string NUMBER_TITLE_2_NAME = "HorNum-2-3";
    private const string NUMBER_TITLE_3_NAME = "HorNum-3-3";

    /// <summary>
    /// Maps a BlueprintId to the panel asset that InitBooklet loads under m_TitlePanel, with the
    /// three levels of a pack sharing one panel. InitBooklet indexes it directly, so an id that is
    /// not listed here throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, string> PANEL_NAME_BY_BOOKLET_NAME;

    /// <summary>
    /// Runs once, before Booklet is first used, so the table is filled before any InitBooklet reads
    /// it.
    /// </summary>
    static Booklet()
    {
        PANEL_NAME_BY_BOOKLET_NAME = new Dictionary<string, string>()
        {
            { "COUNTRYSIDE_Blueprint1",         "BP-Lorvolia" },
            { "COUNTRYSIDE_Blueprint2",         "BP-Lorvolia" },
            { "COUNTRYSIDE_Blueprint3",         "BP-Lorvolia" },
            { "WINTER_WONDERLAND_Blueprint1",   "BP-Winter" },
            { "WINTER_WONDERLAND_Blueprint2",   "BP-Winter" },
            { "WINTER_WONDERLAND_Blueprint3",   "BP-Winter" },
            { "SPOOKY_FOREST_Blueprint1",       "BP-Spookie" },
            { "SPOOKY_FOREST_Blueprint2",       "BP-Spookie" },
            { "SPOOKY_FOREST_Blueprint3",       "BP-Spookie" },
            { "AQUA_PARK_Blueprint1",           "BP-WaterParc" },
            { "AQUA_PARK_Blueprint2",           "BP-WaterParc" },
            { "AQUA_PARK_Blueprint3",           "BP-WaterParc" },
            { "JURASSIC_COVE_Blueprint1",       "BP-Jurasic" },
            { "JURASSIC_COVE_Blueprint2",       "BP-Jurasic" },
            { "JURASSIC_COVE_Blueprint3",       "BP-Jurasic" },
            { "CITY_BLOCK_Blueprint1",          "BP-City" },
            { "CITY_BLOCK_Blueprint2",          "BP-City" },
            { "CITY_BLOCK_Blueprint3",          "BP-City" },
        };
    } // End of Constructor

    private const float FIRST_TIME_OPEN_BOOKLET_HINT_TIME = 10f; // This is for 1st time the player opens the booklet.
    private const float OPEN_BOOKLET_HINT_TIME = 20f; // This is literally every {number} seconds the player opens the builder mode after the 1st time.
    /// <summary>
    /// Ticked every frame by Update. OnOpenDone starts it with FIRST_TIME_OPEN_BOOKLET_HINT_TIME,
    /// and each time it fires, OnOpenBookletHintTimerDone starts it again with
    /// OPEN_BOOKLET_HINT_TIME.
    /// </summary>
    private Timer m_OpenBookletHintTimer = new Timer(0f);

    /// <summary>
    /// Invoked from OnCloseComplete once the title panel has finished rotating shut, which is about
    /// 0.25 s before the other closing tweens end.
    /// </summary>
    public Action m_OnBookletClose;
    /// <summary>
    /// Invoked at the start of Open, before any tween or builder work, and only when the booklet
    /// was not already open.
    /// </summary>
    public Action<Booklet> m_OnBookletOpen;
    public Action m_OnBookletOpenDone;

    [SerializeField] protected Transform m_BookletFrontSide;
    [SerializeField] protected Transform m_BookletBackSide;
    [SerializeField] protected Transform m_OpenAnchor;
    [SerializeField] protected GameObject m_PayoffTouchBlocker;

    [SerializeField] protected Renderer m_BookletBlueprintRenderer;
    [SerializeField] protected Renderer m_BookletCoverRendererTop;
    [SerializeField] protected Renderer m_BandFrontRenderer;
    [SerializeField] protected Renderer m_BandBackRenderer;
    [SerializeField] protected Renderer m_BandCenterRenderer;

    [SerializeField] protected BudgeSprite m_TitleBackgroundSprite;
    [SerializeField] protected BoundedText m_Title;
    [SerializeField] protected BoundedText m_TitleInside;
    [SerializeField] protected GameObject m_Bag;
    [SerializeField] protected GameObject m_GameTitle;

    [SerializeField] protected Transform m_TitlePanelPivot;
    /// <summary>
    /// Receives the panel asset chosen through PANEL_NAME_BY_BOOKLET_NAME; the panel is parented
    /// under the loader's own transform.
    /// </summary>
    [SerializeField] protected ResourceAssetLoader.Loader m_TitlePanel;
    [SerializeField] protected BoundedText m_SurpriseBagText;
    [SerializeField] protected BudgeSprite m_NumberTitleSprite;

    [Header("Embedded Grid Components")]
    [SerializeField] protected Transform m_IpadGridLeft;
    [SerializeField] protected Transform m_IpadGridRight;
    [SerializeField] protected Transform m_IphoneGridLeft;
    [SerializeField] protected Transform m_IphoneGridRight;

    [Header("Embedded Grid Colro Ramp Handlers")]
    [SerializeField] protected ColorRampBlendHandler m_IpadGridLeftColorRampHandler;
    [SerializeField] protected ColorRampBlendHandler m_IpadGridRightColorRampHandler;
    [SerializeField] protected ColorRampBlendHandler m_IphoneGridLeftColorRampHandler;
    [SerializeField] protected ColorRampBlendHandler m_IphoneGridRightColorRampHandler;

    [Header("Builder Anchors")]
    [SerializeField] protected Transform m_BuilderAnchorIpad;
    [SerializeField] protected Transform m_BuilderAnchorIphone;

    /// <summary>
    /// Together with Global.Blueprints.BlueprintBaseID, these two values make BlueprintId, which is
    /// the key for every per-blueprint lookup.
    /// </summary>
    protected string m_PackId;
    protected int m_Level;
    protected BuilderMode m_BuilderMode;

    /// <summary>
    /// Only stored and returned by Enable and GetEnable.
    /// </summary>
    protected bool m_Enable = false;
    /// <summary>
    /// Set to true at the start of Open and to false at the start of Close. Both methods return
    /// early on a repeated call, and OnOpenDone reads it to decide whether to build the preview or
    /// start closing.
    /// </summary>
    protected bool m_Opened = false;

    /// <summary>
    /// Local pose of an open booklet. The closed pose is m_StartPosition with zero rotation on the
    /// booklet, both covers and the title pivot.
    /// </summary>
    private readonly Vector3 BOOKLET_OPENED_ANGLE = new Vector3(0, 90, 0);
    private readonly Vector3 BOOKLET_OPENED_POSITION = new Vector3(1.23f, 0, -3.15f);

    private readonly Vector3 FRONT_COVER_OPENED_ANGLE = new Vector3(0, 0, 270);
    private readonly Vector3 BACK_COVER_OPENED_ANGLE = new Vector3(0, 0, 90);

    private readonly Vector3 TITLE_PANEL_OPENED_ANGLE = new Vector3(0, 0, 90);

    /// <summary>
    /// A y scale of 0 flattens the grids before they are deactivated; the show scale is the full
    /// size.
    /// </summary>
    private readonly Vector3 BOOKLET_HIDE_SCALE = new Vector3(1f, 0f, 1f);
    private readonly Vector3 BOOKLET_SHOW_SCALE = new Vector3(1f, 1f, 1f);

    private readonly float BOOKLET_ANIMATION_DURATION = 1f;

    /// <summary>
    /// The single tween that drives m_BuilderSclaleRatio. ScaleUpBuilder, ScaleDownBuilder and
    /// ScaleToDefault each kill it before starting a new one, so only one scale tween runs at a
    /// time.
    /// </summary>
    private Tweener m_SclaleTweener;
    /// <summary>
    /// Handle used by Open and GenerateBuildMode to stop a builder load that has not yet reached
    /// ScaleUpBuilder.
    /// </summary>
    private Coroutine m_BuilderModeLoadingCoroutine = null;

    private MainMenuUIController m_MainMenuUIController;

    private Camera m_PerspectiveCamera;

    private Vector3 m_StartPosition;

    private GameObject m_Object3D;

    /// <summary>
    /// Renderer on the first child of the front side. InitBooklet sets it, and OnUpdateDarken tints
    /// it, so InitBooklet has to run before StartUpdateDarken.
    /// </summary>
    private Renderer m_BookletRenderer;
    private float m_DarkenRatio = 0;
    private bool m_IsSetDarken;
    
    private Sequence m_OpenSequence;
    private Sequence m_CloseSequence;
    
    /// <summary>
    /// Value passed to BuilderMode.UpdateScale. It is 0 when the preview is hidden, peaks at 2
    /// while growing and rests at 1 when the preview is shown.
    /// </summary>
    private float m_BuilderSclaleRatio;
    /// <summary>
    /// Set by OnPlayButtonFire. When the preview settles or is already loaded, this flag sends the
    /// booklet into GotoBuildMode and is then cleared.
    /// </summary>
    private bool m_ReadyToPlay;
    /// <summary>
    /// True once the preview has reached its default scale or has been relinked. Close sets it back
    /// to false.
    /// </summary>
    private bool m_BuilderModeLoaded;

    /// <summary>
    /// Assigned in Awake from whichever grid pair matches the layout mode.
    /// </summary>
    private Transform m_EmbeddedGridLeft;
    private Transform m_EmbeddedGridRight;
    protected Tweener m_EmbeddedGridLeftTweener;
    protected Tweener m_EmbeddedGridRightTweener;

    protected Tweener m_DarkenRatioTweener;

    /// <summary>
    /// Handlers for the active grid pair only. Awake initializes them, and Open gives them the
    /// pack's grid texture each time the booklet opens.
    /// </summary>
    protected List<ColorRampBlendHandler> m_EmbeddedGridColorRampHandlers = new List<ColorRampBlendHandler>();
    /// <summary>
    /// Supplied by OnPlayButtonFire and forwarded to the game scene under the
    /// "ColorRampBlendHandler" parameter when it is not null.
    /// </summary>
    protected ColorRampBlendHandler       m_MainMenuBackgroundColorRampHandler;

#region Public Get / Set
    /// <summary>
    /// The pack id, the base id and the level are joined as plain strings. The result has to match
    /// the keys of PANEL_NAME_BY_BOOKLET_NAME and of the Global.Blueprints tables, or those lookups
    /// throw.
    /// </summary>
    public string BlueprintId => (m_PackId + Global.Blueprints.BlueprintBaseID + m_Level);
    public bool IsOpen => m_Opened;
    public bool IsBuilderModeLoaded => m_BuilderModeLoaded;
    public Renderer BookletCoverFront => m_BookletCoverRendererTop;
    public bool ReadyToPlay { get => m_ReadyToPlay; set => m_ReadyToPlay = value; }
#endregion // Public Get / Set

    /// <summary>
    /// Hides all four grids so that none shows until Open grows the active pair. It then keeps the
    /// layout's pair and initializes its ramp handlers, which Open later retextures.
    /// </summary>
    protected virtual void Awake()
    {
        // Mobile refactor requirement goals.
        m_IpadGridLeft.gameObject.SetActive(false);
        m_IpadGridRight.gameObject.SetActive(false);

        m_IphoneGridLeft.gameObject.SetActive(false);
        m_IphoneGridRight.gameObject.SetActive(false);

        m_EmbeddedGridColorRampHandlers.Clear();
        if (Global.Device.BuilderTrayLayoutMode == UI.BuilderModeTrayData.LayoutMode.iPad)
        {
            m_EmbeddedGridLeft                          = m_IpadGridLeft;
            m_EmbeddedGridRight                         = m_IpadGridRight;
            m_EmbeddedGridColorRampHandlers.Add(m_IpadGridLeftColorRampHandler);
            m_EmbeddedGridColorRampHandlers.Add(m_IpadGridRightColorRampHandler);
        }
        else
        {
            m_EmbeddedGridLeft                          = m_IphoneGridLeft;
            m_EmbeddedGridRight                         = m_IphoneGridRight;
            m_EmbeddedGridColorRampHandlers.Add(m_IphoneGridLeftColorRampHandler);
            m_EmbeddedGridColorRampHandlers.Add(m_IphoneGridRightColorRampHandler);
        }

        for (int i = 0; i < m_EmbeddedGridColorRampHandlers.Count; i++) 
        {
            m_EmbeddedGridColorRampHandlers[i].Initialize();
        }
    }

    protected virtual void Update()
    {
        // Keeps the hint timer counting down, so its m_OnDone callback can fire while the booklet
        // stays open.
        m_OpenBookletHintTimer.Update();
    }

    /// <summary>
    /// Clears the hint timer and the callbacks, then kills the scale, darken and grid tweens so
    /// that none of their update or complete callbacks runs on this destroyed component. Coroutines
    /// stop with the component, so only the handle is cleared.
    /// </summary>
    protected virtual void OnDestroy()
    {
        StopOpenBookletHintTimer();
        m_BuilderModeLoadingCoroutine   = null;
        m_OnBookletClose                = null;
        m_OnBookletOpen                 = null;

        if (m_SclaleTweener != null)
        {
            m_SclaleTweener.Kill();
            m_SclaleTweener = null;
        }

        if (m_DarkenRatioTweener != null)
        {
            m_DarkenRatioTweener.Kill();
            m_DarkenRatioTweener = null;
        }

        if (m_EmbeddedGridLeftTweener != null)
        {
            m_EmbeddedGridLeftTweener.Kill();
            m_EmbeddedGridLeftTweener = null;
        }

        if (m_EmbeddedGridRightTweener != null)
        {
            m_EmbeddedGridRightTweener.Kill();
            m_EmbeddedGridRightTweener = null;
        }
    }

    /// <summary>
    /// Has to run before Open, Close or StartUpdateDarken. It records the closed position that the
    /// close tween returns to and caches the renderer used for darkening.
    /// </summary>
    public void InitBooklet(string PackId, int level)
    {
        m_PayoffTouchBlocker.SetActive(false);
        m_StartPosition     = transform.localPosition;
        m_PackId            = PackId;
        m_Level             = level;

        m_BookletRenderer   = m_BookletFrontSide.GetChild(0).GetComponent<Renderer>();
        
        SetBandColor();
        SetBlueprintTexture();
        SetTitle();

        // The two checks are opposite, so exactly one of the bag and the game title is shown,
        // depending on whether this blueprint has been rewarded.
        m_Bag.gameObject.SetActive(!Global.Blueprints.IsRewarded(BlueprintId));
        m_GameTitle.gameObject.SetActive(Global.Blueprints.IsRewarded(BlueprintId));

        m_TitlePanel.LoadAndAssignAssetAsChildren(PANEL_NAME_BY_BOOKLET_NAME[BlueprintId], m_TitlePanel.transform);
        m_TitleInside.UpdateText(LocalizationManager.Instance.GetLocalizedString(Global.Blueprints.BluePrintIdToLocalizedKey[BlueprintId]));

        // A level outside 1 to 3 matches no case and leaves the number sprite unchanged.
        switch (m_Level)
        {
            case 1: m_NumberTitleSprite.SwitchSprite(NUMBER_TITLE_1_NAME); break;
            case 2: m_NumberTitleSprite.SwitchSprite(NUMBER_TITLE_2_NAME); break;
            case 3: m_NumberTitleSprite.SwitchSprite(NUMBER_TITLE_3_NAME); break;
        }

        // In the StoreLorvoliaView the back cover is hidden. It stays inactive for this booklet's
        // lifetime, because nothing here turns it on again.
        if (FlowManager.Instance.CurrentView is StoreLorvoliaView)
        {
            m_BookletBackSide.gameObject.SetActive(false);
        }
    } // End of InitBooklet

    /// <summary>
    /// Loads the ramp texture named by BannerColorPerBluePrint from Resources and puts the same
    /// texture into "_RampTex" on all three band materials.
    /// </summary>
    protected void SetBandColor()
    {
        Texture bandColor = Resources.Load<Texture>("Textures/BookletColorRamp/" + Global.Blueprints.BannerColorPerBluePrint[BlueprintId]);
        m_BandFrontRenderer.material.SetTexture("_RampTex", bandColor);
        m_BandBackRenderer.material.SetTexture("_RampTex", bandColor);
        m_BandCenterRenderer.material.SetTexture("_RampTex", bandColor);
    } // End of SetBandColor

    /// <summary>
    /// Render queue 2999 draws the title background right after the blueprint screenshot, which
    /// uses 2998, so the title sits on top of it.
    /// </summary>
    protected void SetTitle()
    {
        m_TitleBackgroundSprite.SwitchSprite(Global.Blueprints.TitlecolorPerBluePrint[BlueprintId]);
        m_TitleBackgroundSprite.GetComponent<Renderer>().material.renderQueue = 2999;

        m_Title.UpdateText(LocalizationManager.Instance.GetLocalizedString(Global.Blueprints.BluePrintIdToLocalizedKey[BlueprintId]) + " ");
        m_Title.UpdateText(m_Title.CurrentText.Substring(0,m_Title.CurrentText.Length - 1));
    }

    /// <summary>
    /// Resets the ratio to 0 and tweens it to 1 over 1 s, killing any darken tween still running so
    /// that two never fight over the ratio.
    /// </summary>
    public void StartUpdateDarken(bool setDarken)
    {
        m_IsSetDarken = setDarken;
        m_DarkenRatio = 0;

        if (m_DarkenRatioTweener != null)
        {
            m_DarkenRatioTweener.Kill();
        }

        m_DarkenRatioTweener = DOTween.To(() => { return m_DarkenRatio; }, (x) => { m_DarkenRatio = x; }, 1f, 1f)
        .OnUpdate(() => { OnUpdateDarken(); });
    }

    /// <summary>
    /// Reads the current color again on every update and lerps it toward the target by the ratio.
    /// For example, at ratio 0.5 the color moves halfway from wherever it is now, and at ratio 1 it
    /// lands exactly on the target. When setDarken is false the target is white, which undoes an
    /// earlier darken.
    /// </summary>
    public void OnUpdateDarken()
    {
        Color startColor = m_BookletRenderer.material.color;
        Color endColor = Color.white;
        if (m_IsSetDarken)
        {
            endColor = UnityEngine.Color.white.Darken(0.5f);
        }

        m_BookletRenderer.material.color = Color.Lerp(startColor, endColor, m_DarkenRatio);
    }
    
    public void Enable(bool enable = true)
    {
        m_Enable = enable;
    } // End of Enable

    public bool GetEnable()
    {
        return m_Enable;
    } // End of GetEnable

    /// <summary>
    /// Opening order matters. The grids get their texture and the listener is told first, m_Opened
    /// is raised, a pending builder load is stopped, and every running tween and any old builder
    /// are cleared. The animated or instant pose change then leads to OnOpenDone.
    /// </summary>
    public void Open(bool instantly = false)
    {
        if (m_Opened)
        {
            return;
        }

        for (int i = 0; i < m_EmbeddedGridColorRampHandlers.Count; i++) 
        {
            m_EmbeddedGridColorRampHandlers[i].ChangeTexture(Global.ThemeHelper.GetGridTextureWithId(m_PackId), true, true);
        }

        if (m_OnBookletOpen != null)
        {
            m_OnBookletOpen(this);
        }

        // Raised before OnOpenDone can run, including the synchronous call on the instant path,
        // because OnOpenDone treats a false flag as a close.
        m_Opened = true;

        if (m_BuilderModeLoadingCoroutine != null)
        {
            StopCoroutine(m_BuilderModeLoadingCoroutine);
            m_BuilderModeLoadingCoroutine = null;
        }

        OpenEmbeddedGrid(instantly);

        if (m_CloseSequence != null)
        {
            m_CloseSequence.Kill();
        }

        if (m_OpenSequence != null)
        {
            m_OpenSequence.Kill();
        }

        if (m_SclaleTweener != null)
        {
            m_SclaleTweener.Kill();
        }

        // Discards any previous preview so that OnOpenDone always relinks or builds a fresh one.
        if (m_BuilderMode != null)
        {
            Destroy(m_BuilderMode.gameObject);
            m_BuilderMode = null;
        }

        if (instantly)
        {
            // The instant path jumps to the final pose and calls OnOpenDone synchronously, so the
            // builder load starts within this call.
            transform.localEulerAngles = BOOKLET_OPENED_ANGLE;
            transform.localPosition = BOOKLET_OPENED_POSITION;

            m_BookletFrontSide.localEulerAngles = FRONT_COVER_OPENED_ANGLE;
            m_BookletBackSide.localEulerAngles = BACK_COVER_OPENED_ANGLE;

            m_TitlePanelPivot.transform.localEulerAngles = TITLE_PANEL_OPENED_ANGLE;

            OnOpenDone();
        }
        else
        {
            m_OpenSequence = DOTween.Sequence();

            // Only the move tween carries OnOpenDone. Every joined tween lasts
            // BOOKLET_ANIMATION_DURATION, so that callback marks the end of the whole opening.
            m_OpenSequence.Append(transform.DOLocalMove(BOOKLET_OPENED_POSITION, BOOKLET_ANIMATION_DURATION)
                .OnComplete(OnOpenDone));
            m_OpenSequence.Join(transform.DOLocalRotate(BOOKLET_OPENED_ANGLE, BOOKLET_ANIMATION_DURATION));

            m_OpenSequence.Join(m_BookletFrontSide.DOLocalRotate(FRONT_COVER_OPENED_ANGLE, BOOKLET_ANIMATION_DURATION));
            m_OpenSequence.Join(m_BookletBackSide.DOLocalRotate(BACK_COVER_OPENED_ANGLE, BOOKLET_ANIMATION_DURATION));

            m_OpenSequence.Join(m_TitlePanelPivot.transform.DOLocalRotate(TITLE_PANEL_OPENED_ANGLE, BOOKLET_ANIMATION_DURATION));

            AudioManager.Instance.TryPlaySFX("TRSB_BP_BluePrintOpens");
        }
    }

    /// <summary>
    /// Killing m_OpenSequence also drops its pending OnOpenDone, so a close during the opening
    /// tween builds no preview. The builder scale-down runs first, and OnBuilderScaleDownDone
    /// tweens the booklet shut after 0.25 s.
    /// </summary>
    public void Close()
    {
        if (!m_Opened)
        {
            return;
        }

        if (m_OpenSequence != null)
        {
            m_OpenSequence.Kill();
        }

        if (m_CloseSequence != null)
        {
            m_CloseSequence.Kill();
        }

        m_ReadyToPlay = false;
        m_Opened = false;

        m_BuilderModeLoaded = false;

        HideButtons();
        ScaleDownBuilder();

        m_Title.gameObject.SetActive(true);
        StopOpenBookletHintTimer();
    }

    /// <summary>
    /// Only fills the controller cache that HideButtons also uses.
    /// </summary>
    public void ShowButtons()
    {
        if (m_MainMenuUIController == null)
        {
            m_MainMenuUIController = ToolProvider.GetMainMenuUIController();
        }
    }

    /// <summary>
    /// Rebuilds the title from the localization manager and refreshes the surprise bag text.
    /// </summary>
    public void ForceTextUpdate()
    {
        SetTitle();
        m_SurpriseBagText.ForceRefresh();
    }

    protected void OnResetButtonFired()
    {
        StopOpenBookletHintTimer();
    }

    /// <summary>
    /// If the booklet was closed by the time this runs, it skips the preview and runs the closing
    /// tween. Otherwise it loads the preview and starts the hint timer, first with the 10 s delay.
    /// </summary>
    protected void OnOpenDone()
    {
        if (!m_Opened)
        {
            OnBuilderScaleDownDone();
            return;
        }

        // A builder is reused only when the saved selection contains this id and ToolProvider
        // still holds a builder for it; otherwise a new builder is generated.
        if (ToolProvider.SelectedBuilderModeId.Contains(BlueprintId) && ToolProvider.GetBuilderMode(BlueprintId) != null)
        {
            RelinkBuildMode(BlueprintId);
        }
        else
        {
            GenerateBuildMode();
        }
        m_TitleInside.gameObject.SetActive(true);

        // Stopped before its callback and duration are set, so an earlier countdown cannot carry
        // over.
        m_OpenBookletHintTimer.Stop();
        m_OpenBookletHintTimer.IsHandlingPauseManager = true;
        m_OpenBookletHintTimer.m_OnDone = OnOpenBookletHintTimerDone;
        m_OpenBookletHintTimer.Start(FIRST_TIME_OPEN_BOOKLET_HINT_TIME);
    }

    /// <summary>
    /// Grows the ratio from its current value to 2 over 0.66 s with an InQuart ease, then
    /// OnBuilderScaleUpDone settles it at 1 over 0.33 s. From 0, the preview therefore overshoots
    /// to twice its size and rests after about 0.99 s.
    /// </summary>
    private void ScaleUpBuilder()
    {
        if (m_SclaleTweener != null)
        {
            m_SclaleTweener.Kill();
        }

        m_SclaleTweener = DOTween.To(() =>
                                {
                                    return m_BuilderSclaleRatio;
                                }, (x) =>
                                {
                                    m_BuilderSclaleRatio = x;
                                }, 2f, 0.66f)
            .OnUpdate(() => { ScaleUpAll(); })
            .OnComplete(OnBuilderScaleUpDone)
            .SetEase(Ease.InQuart);
            
        AudioManager.Instance.PlaySFX("TRSB_BP_PreviewAppear");
    }

    /// <summary>
    /// Shrinks the ratio to 0 over a fixed 0.25 s from wherever it is, so a preview caught at 1.6
    /// while growing takes the same time as one at 1.
    /// </summary>
    private void ScaleDownBuilder()
    {
        if (m_SclaleTweener != null)
        {
            m_SclaleTweener.Kill();
        }

        m_SclaleTweener = DOTween.To(() =>
                                {
                                    return m_BuilderSclaleRatio;
                                }, (x) =>
                                {
                                    m_BuilderSclaleRatio = x;
                                }, 0f, 0.25f)
            .OnUpdate(() => { ScaleUpAll(); })
            .OnComplete(OnBuilderScaleDownDone);
    }

    private void ScaleToDefault()
    {
        if (m_SclaleTweener != null)
        {
            m_SclaleTweener.Kill();
        }

        m_SclaleTweener = DOTween.To(() =>
                                {
                                    return m_BuilderSclaleRatio;
                                }, (x) =>
                                {
                                    m_BuilderSclaleRatio = x;
                                }, 1f, 0.33f)
            .OnUpdate(() => { ScaleUpAll(); })
            .OnComplete(OnBuilderScaleToDefaultDone);
    }

    /// <summary>
    /// Called on every update of all three scale tweens, for shrinking as well as growing. The null
    /// check covers the period before a builder exists.
    /// </summary>
    private void ScaleUpAll()
    {
        if (m_BuilderMode != null)
        {
            m_BuilderMode.UpdateScale(m_BuilderSclaleRatio);
        }
    }

    /// <summary>
    /// Tweens the booklet back to m_StartPosition with zero rotations while the grids fold away and
    /// the builder is destroyed. The title pivot uses 0.75 of the duration, and its completion is
    /// what fires OnCloseComplete.
    /// </summary>
    protected void OnBuilderScaleDownDone()
    {

        if (m_CloseSequence != null)
        {
            m_CloseSequence.Kill();
        }

        m_CloseSequence = DOTween.Sequence();

        m_CloseSequence.Append(transform.DOLocalMove(m_StartPosition, BOOKLET_ANIMATION_DURATION));
        m_CloseSequence.Join(transform.DOLocalRotate(Vector3.zero, BOOKLET_ANIMATION_DURATION));

        m_CloseSequence.Join(m_BookletFrontSide.DOLocalRotate(Vector3.zero, BOOKLET_ANIMATION_DURATION));
        m_CloseSequence.Join(m_BookletBackSide.DOLocalRotate(Vector3.zero, BOOKLET_ANIMATION_DURATION));

        m_CloseSequence.Join(m_TitlePanelPivot.transform.DOLocalRotate(Vector3.zero, BOOKLET_ANIMATION_DURATION * 0.75f)
            .OnComplete(OnCloseComplete));

        CloseEmbeddedGrid();

        if (m_BuilderMode != null)
        {
            Destroy(m_BuilderMode.gameObject);
        }
    }

    protected void OnKillScaleDown()
    {
        if (m_BuilderMode != null)
        {
            Destroy(m_BuilderMode.gameObject);
        }
    }

    /// <summary>
    /// This is where a play press made during loading takes effect: once the preview settles, the
    /// booklet goes straight into build mode.
    /// </summary>
    protected void OnBuilderScaleToDefaultDone()
    {
        m_BuilderModeLoaded = true;

        if (m_ReadyToPlay)
        {
            GotoBuildMode();
            m_ReadyToPlay = false;
        }
    }

    protected void OnBuilderScaleUpDone()
    {
        ScaleToDefault();
    }

    /// <summary>
    /// "Tapped" telemetry is sent on every press, while "started" is sent only the first time,
    /// tracked by a saved per-blueprint flag. If the preview is not loaded yet, m_ReadyToPlay stays
    /// true so that OnBuilderScaleToDefaultDone continues into build mode. An already open booklet
    /// ignores Open and simply waits for the load.
    /// </summary>
    public void OnPlayButtonFire(ColorRampBlendHandler mainMenuBackgroundColorRampHandler)
    {
        Telemetry.Blueprint_Tapped(BlueprintId);

        if (SaveManager.Instance.Load("STARTED_BLUEPRINT_" + BlueprintId, false) == false)
        {
            SaveManager.Instance.Save("STARTED_BLUEPRINT_" + BlueprintId, true);
            Telemetry.Blueprint_Started(BlueprintId);
        }

        m_MainMenuBackgroundColorRampHandler = mainMenuBackgroundColorRampHandler;
        m_ReadyToPlay = true;
        ToolProvider.GetMainMenuUIController().HidePanels(false);
        if (m_BuilderModeLoaded)
        {
            GotoBuildMode();
            m_ReadyToPlay = false;
        }
        else
        {
            Open();
        }
    }

    protected void HideButtons()
    {
        if (m_MainMenuUIController == null)
        {
            m_MainMenuUIController = ToolProvider.GetMainMenuUIController();
        }
    
        m_MainMenuUIController.HidePanels();
    }

    protected void HideBags()
    {

    }

    /// <summary>
    /// Stops a load still in progress and destroys its builder before starting a new coroutine, so
    /// that only one load runs at a time.
    /// </summary>
    public void GenerateBuildMode()
    {
        if (m_BuilderModeLoadingCoroutine != null)
        {
            if (m_BuilderMode != null)
            {
                Destroy(m_BuilderMode.gameObject);
            }

            StopCoroutine(m_BuilderModeLoadingCoroutine);
            m_BuilderModeLoadingCoroutine = null;
        }

        m_BuilderModeLoadingCoroutine = StartCoroutine(GenerateBuilderModeCoroutine());
    }

    /// <summary>
    /// Reuses a builder that ToolProvider kept, without any scale-up animation, so the booklet
    /// counts as loaded as soon as this finishes. The grid visual stays off inside the booklet, and
    /// GotoBuilderModePostScrollerSpaceOut turns it back on.
    /// </summary>
    protected void RelinkBuildMode(string BuilderModeId)
    {
        m_BuilderMode = ToolProvider.GetBuilderMode(BuilderModeId);

        if(Global.Device.BuilderTrayLayoutMode == UI.BuilderModeTrayData.LayoutMode.iPad)
        {
            m_BuilderMode.transform.SetParent(m_BuilderAnchorIpad, true);
        }
        else
        {
            m_BuilderMode.transform.SetParent(m_BuilderAnchorIphone, true);
        }

        m_BuilderMode.transform.localPosition = Vector3.zero;
        m_BuilderMode.transform.localEulerAngles = Vector3.zero;

        // The camera is moved out while the builder's scale is reset and moved back with
        // worldPositionStays, so the reset does not carry into the camera's world scale. The saved
        // local offset is then restored.
        Vector3 cameraOffset = m_BuilderMode.BuilderCamera.Camera.transform.localPosition;

        m_BuilderMode.BuilderCamera.Camera.transform.SetParent(transform, true);
        m_BuilderMode.transform.localScale = Vector3.one;

        m_BuilderMode.BuilderCamera.Camera.transform.SetParent(m_BuilderMode.BuilderCamera.transform, true);
        m_BuilderMode.BuilderCamera.Camera.transform.localPosition = cameraOffset;

        m_BuilderModeLoaded = true;
        m_BuilderMode.GridHandler.Grid.GridVisual.enabled = false;
    } // End of RelinkBuildMode

    /// <summary>
    /// Replaces any current builder with an empty one, registers it with ToolProvider and loads its
    /// grid. It parents the builder under the layout anchor at scale 0 so that nothing shows until
    /// ScaleUpBuilder grows it. The coroutine waits one frame before growing the builder, and then
    /// offers the bomb panel only when GridLoader reports this id and play has not been pressed.
    /// </summary>
    public IEnumerator GenerateBuilderModeCoroutine()
    {
        if (m_BuilderMode != null)
        {
            BuilderMode tmpBuilderMode = m_BuilderMode;
            Destroy(tmpBuilderMode.gameObject);
        }

        m_BuilderMode = BuilderMode.GetEmptyBuilderMode();
        ToolProvider.SetCurrentBuilderMode(m_BuilderMode);
        m_BuilderMode.Initialize(BlueprintId,true, true);
        m_BuilderMode.LoadGrid(false, true);

        if(Global.Device.BuilderTrayLayoutMode == UI.BuilderModeTrayData.LayoutMode.iPad)
        {
            // Assigning parent keeps the world pose; transform.Reset then sets the builder
            // relative to the anchor.
            m_BuilderMode.transform.parent = m_BuilderAnchorIpad;
        }
        else
        {
            m_BuilderMode.transform.parent = m_BuilderAnchorIphone;
        }
        
        m_BuilderMode.transform.Reset();
        m_BuilderMode.GridHandler.Grid.GridVisual.enabled = false;
        m_BuilderMode.UpdateScale(0f);
        m_BuilderMode.GearSpawner.StopAllGearTimer();

        m_BuilderModeLoadingCoroutine = null;

        yield return null;
        ScaleUpBuilder();
        if(m_BuilderMode != null && GridLoader.DoesBuilderModeIdExist(BlueprintId,true)==true && m_ReadyToPlay==false)
        {
            ToolProvider.GetMainMenuUIController().BombPanel.Show();
            ToolProvider.GetMainMenuUIController().BombDeletionBehaviour.AssignBuilderMode(BlueprintId);
        }
    } // End of GenerateBuilderModeCoroutine

    /// <summary>
    /// Has to run while FlowManager's current view is a MainMenuView; with any other view the
    /// as-cast yields null and the first line throws. The 0.78 s delay outlasts the 0.65 s tray
    /// spacing, so the hand-off starts after the trays have moved apart.
    /// </summary>
    protected void GotoBuildMode()
    {
        m_PerspectiveCamera = (FlowManager.Instance.CurrentView as MainMenuView).MainMenuCamera;
        MainMenuView view = (FlowManager.Instance.CurrentView as MainMenuView);
        
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false))
        {
            VOController.StopAllVoiceOvers();
            VOController.PlayVoiceOver("READY_SET_BUILD");
        }
        
        AudioManager.Instance.StopMusic(true);
        ToolProvider.GetMainMenuUIController().HidePanels(false);
        
        // OnOpenDone checks this selection on a later opening to relink the same builder instead
        // of generating a new one.
        ToolProvider.SelectedBuilderModeId = BlueprintId;
        SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        view.RoomEnvironmentHandler.ScrollerTextureOffsetter.SetUpdateStatus(false);
        view.BuilderModeTrayController.SpaceOutTrayContainers(BlueprintId, false, 0.65f);

        DelayCall.BySeconds(0.78f, GotoBuilderModePostScrollerSpaceOut);
    } // End of GotoBuildMode

    /// <summary>
    /// Moves the menu camera, the selected tray table and the room environment under the builder,
    /// keeping their world poses, so that they travel with it into the game scene.
    /// </summary>
    protected void GotoBuilderModePostScrollerSpaceOut()
    {
        m_PerspectiveCamera.transform.SetParent(m_BuilderMode.transform, true);
        MainMenuView view = (FlowManager.Instance.CurrentView as MainMenuView);

        Transform table = (view.BuilderModeTrayController.GetSelectedComponent() as BuilderModeTrayDataItem).TableTransform;
        
        table.SetParent(m_BuilderMode.transform, true);
        m_BuilderMode.TableTransform = table;

        view.RoomEnvironmentHandler.transform.SetParent(m_BuilderMode.transform, true);
        m_BuilderMode.RoomEnvironmentHandler = view.RoomEnvironmentHandler;
        
        // Any previous transition camera is destroyed before the menu camera takes its place, so
        // only one is kept.
        if (ToolProvider.SceneTransitionCamera != null)
        {
            Destroy(ToolProvider.SceneTransitionCamera.gameObject);
            ToolProvider.SceneTransitionCamera = null;
        }

        ToolProvider.SceneTransitionCamera = m_PerspectiveCamera;
        
        // Leaves ToolProvider holding only this builder, registered under its own ID.
        ToolProvider.RemoveBuilderMode(m_BuilderMode.ID);
        ToolProvider.ClearAllBuilderMode();
        ToolProvider.AddBuilderMode(m_BuilderMode.ID, m_BuilderMode, true);
        
        // The builder is moved under FlowManager, out of the booklet's hierarchy, before the scene
        // action is triggered.
        m_BuilderMode.transform.SetParent(FlowManager.Instance.transform, true);
        BuilderMode.IsDisplayingDebugButtons = true;
        m_BuilderMode.GridHandler.Grid.GridVisual.enabled = true;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        if (m_MainMenuBackgroundColorRampHandler != null)
        {
            parameters.Add("ColorRampBlendHandler", m_MainMenuBackgroundColorRampHandler);
        }
        FlowManager.Instance.TriggerAction("GO_TO_GAME_SCENE",parameters);
    } // End of GotoBuilderModePostScrollerSpaceOut

    /// <summary>
    /// Notifies the listener and then stops the hint timer, so no hint plays once the booklet is
    /// shut.
    /// </summary>
    protected void OnCloseComplete()
    {
        if (m_OnBookletClose != null)
        {
            m_OnBookletClose();
        }

        StopOpenBookletHintTimer();
    }

    /// <summary>
    /// Kills running grid tweens and then either snaps both grids to full size or scales them from
    /// their current scale over 1 s after a 0.15 s delay. Activation waits for OnStart, so the
    /// grids stay hidden during the delay.
    /// </summary>
    protected void OpenEmbeddedGrid(bool instant = false)
    {
        if (m_EmbeddedGridLeftTweener != null)
        {
            m_EmbeddedGridLeftTweener.Kill();
            m_EmbeddedGridLeftTweener = null;
        }

        if (m_EmbeddedGridRightTweener != null)
        {
            m_EmbeddedGridRightTweener.Kill();
            m_EmbeddedGridRightTweener = null;
        }

        if (instant)
        {
            m_EmbeddedGridLeft.gameObject.SetActive(true);
            m_EmbeddedGridRight.gameObject.SetActive(true);

            m_EmbeddedGridLeft.localScale = BOOKLET_SHOW_SCALE;
            m_EmbeddedGridRight.localScale = BOOKLET_SHOW_SCALE;
        }
        else
        {
            m_EmbeddedGridLeftTweener = m_EmbeddedGridLeft.DOScale(BOOKLET_SHOW_SCALE, BOOKLET_ANIMATION_DURATION).SetDelay(0.15f)
                .OnStart(() =>
                {
                    m_EmbeddedGridLeft.gameObject.SetActive(true);
                });

            m_EmbeddedGridRightTweener = m_EmbeddedGridRight.DOScale(BOOKLET_SHOW_SCALE, BOOKLET_ANIMATION_DURATION).SetDelay(0.15f)
                .OnStart(() =>
                {
                    m_EmbeddedGridRight.gameObject.SetActive(true);
                });
        }
    }

    /// <summary>
    /// The reverse of OpenEmbeddedGrid without the delay: the grids flatten to a y scale of 0 and
    /// are deactivated only after the tween completes, so they stay visible while folding.
    /// </summary>
    protected void CloseEmbeddedGrid(bool instant = false)
    {
        if (m_EmbeddedGridLeftTweener != null)
        {
            m_EmbeddedGridLeftTweener.Kill();
            m_EmbeddedGridLeftTweener = null;
        }
        
        if (m_EmbeddedGridRightTweener != null)
        {
            m_EmbeddedGridRightTweener.Kill();
            m_EmbeddedGridRightTweener = null;
        }

        if (instant)
        {
            m_EmbeddedGridLeft.localScale = BOOKLET_HIDE_SCALE;
            m_EmbeddedGridRight.localScale = BOOKLET_HIDE_SCALE;

            m_EmbeddedGridLeft.gameObject.SetActive(false);
            m_EmbeddedGridRight.gameObject.SetActive(false);
        }
        else
        {
            m_EmbeddedGridLeftTweener = m_EmbeddedGridLeft.DOScale(BOOKLET_HIDE_SCALE, BOOKLET_ANIMATION_DURATION)
                .OnComplete(() =>
                {
                    m_EmbeddedGridLeft.gameObject.SetActive(false);
                });

            m_EmbeddedGridRightTweener = m_EmbeddedGridRight.DOScale(BOOKLET_HIDE_SCALE, BOOKLET_ANIMATION_DURATION)
                .OnComplete(() =>
                {
                    m_EmbeddedGridRight.gameObject.SetActive(false);
                });
        }
    }

    /// <summary>
    /// While no voice-over is playing, it plays one hint and re-arms the timer for 20 s. A saved
    /// grid for this id with a draw above 0.5 gives the bomb prompt, which happens about half of
    /// the time; otherwise the booklet explanation plays. If a voice-over is already playing,
    /// Restart is called instead, so no line is cut off.
    /// </summary>
    private void OnOpenBookletHintTimerDone()
    {
        if (VOController.IsPlaying == false)
        {
            if(GridLoader.DoesBuilderModeIdExist(BlueprintId,true)==true && UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
            {
                VOController.PlayVoiceOver("BOMB_PROMPT_HINT");
            }
            else
            {
                VOController.PlayVoiceOver("BLUEPRINT_BOOK_EXPLANATION_A");
            }

            m_OpenBookletHintTimer.Start(OPEN_BOOKLET_HINT_TIME);
        }
        else
        {
            m_OpenBookletHintTimer.Restart();
        }
    }

    /// <summary>
    /// Clearing m_OnDone as well as stopping the timer keeps any later completion from playing a
    /// hint after a close or destroy.
    /// </summary>
    private void StopOpenBookletHintTimer()
    {
        m_OpenBookletHintTimer.Stop();
        m_OpenBookletHintTimer.m_OnDone = null;
    }

    /// <summary>
    /// With no screenshot on disk, the material keeps its current texture. Render queue 2998 draws
    /// the screenshot before the 2999 title background.
    /// </summary>
    private void SetBlueprintTexture()
    {
        Texture2D texture = GetBlueprintTexture();
        if (texture != null)
        {
            m_BookletBlueprintRenderer.material.SetTexture("_MainTex", texture);
            m_BookletBlueprintRenderer.material.renderQueue = 2998;
        }
    }

    /// <summary>
    /// Asks ImageManager for the image stored under BlueprintId in the screenshot folder; a null
    /// result means none was found.
    /// </summary>
    private Texture2D GetBlueprintTexture()
    {
        return ImageManager.LoadTextureFromDisk(GetBlueprintTextureSavePath(), BlueprintId);
    }

    /// <summary>
    /// The folder sits inside Application.persistentDataPath, so the screenshots stay available
    /// between sessions.
    /// </summary>
    private string GetBlueprintTextureSavePath()
    {
        return Path.Combine(Application.persistentDataPath, "Blueprints/Screenshots");
    }
} // End of Booklet
