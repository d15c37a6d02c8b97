/*
 * Shows and hides the showcase and screenshot buttons for the current builder. Initialize runs
 * once: it reparents the showcase panel to an iPhone or iPad anchor and subscribes to grid
 * painting, grid object, gear spawning and game mode events, each of which re-evaluates
 * CanManualTriggerShowcaseMode. Entering showcase mode outside a blueprint payoff starts a one
 * second timer that reveals the screenshot button. Pressing it plays a flash, renders the builder
 * camera into a 2048x1536 texture and hands it to the photo frame flow with AfterRenderTexture as
 * the callback, which restores the button and touch blocker. OnDestroy removes the same
 * subscriptions.
 */
using UnityEngine;
using System.Collections;
using TelraTia.Extensions;
using DG.Tweening;
using System.Collections.Generic;

public class ShowcaseUIHandler : MonoBehaviour
{   
    /// <summary>
    /// Delay before the screenshot button appears after entering showcase mode; passed to the
    /// timer's constructor, and Start is later called without a duration.
    /// </summary>
    private const float SCREEN_SHOT_TIMER_SHOW_WAIT_TIME = 1.0f;
    
    private const int PHOTO_RESOLUTION_WIDTH = 2048;
    private const int PHOTO_RESOLUTION_HEIGHT = 1536;
    /// <summary>
    /// Added to the showcase button's local y in the iPad layout when AR is supported.
    /// </summary>
    private const float SHOWCASE_BUTTON_IPAD_NO_AR_Y_OFFSET = -85f;


    #region Showcase Button Components
    [Header("Showcase Button Components")]
    [SerializeField]
    private UIPanel m_ShowcaseButtonPanel;

    [SerializeField]
    private UIButton m_ShowcaseButton;
    #endregion

    #region Showcase Anchors
    [Header("Showcase Anchors")]
    [SerializeField]
    private Transform m_IPadAnchor;

    [SerializeField]
    private Transform m_IPhoneAnchor;
    #endregion

    #region Showcase Back Button Components
    [Header("Showcase Back Button Components")]
    [SerializeField]
    private UIPanel m_BackButtonPanel;

    [SerializeField]
    private UIButton m_BackButton;
    #endregion

    #region Sceenshot Button Components
    [Header("Sceenshot Button Components")]
    [SerializeField]
    private UIPanel m_ScreenshotButtonPanel;

    [SerializeField]
    private UIButton m_ScreenshotButton;

    [SerializeField]
    private Renderer m_CameraFlashRenderer;
    #endregion

    private TouchShowCaseBlocker TouchShowcaseBlocker
    {
        get
        {
            if (ToolProvider.GetCurrentBuilderMode() != null)
            {
                if (ToolProvider.GetCurrentBuilderMode().BuilderCamera != null)
                {
                    return ToolProvider.GetCurrentBuilderMode().BuilderCamera.TouchShowcaseBlocker;
                }
            }
            return null;
        }
    }

    #region Timers
    private Timer m_ScreenshotPanelTimer = new Timer(SCREEN_SHOT_TIMER_SHOW_WAIT_TIME);
    #endregion

    /// <summary>
    /// Set while a flash and capture are in progress so repeated screenshot presses are ignored;
    /// AfterRenderTexture clears it.
    /// </summary>
    protected bool m_IsTakingPicture;

    /// <summary>
    /// Guards Initialize: a second run would add every event handler again and flip the hidden
    /// offset sign back.
    /// </summary>
    private bool m_HasInitialized = false;
    /// <summary>
    /// The builder mode subscribed to in Initialize. It is kept so that OnDestroy unsubscribes from
    /// that same instance even if the current builder mode has changed since.
    /// </summary>
    private BuilderMode m_AttachedBuilderMode;

    public float AnimationDuration
    {
        get { return m_ShowcaseButtonPanel.IsHidden ? 0.0f : m_ShowcaseButtonPanel.m_AnimationDuration; }
    }

    #region MonoBehaviour Functions
    private void Update()
    {
        m_ScreenshotPanelTimer.Update();
    }
    #endregion

    private void OnDestroy()
    {
        if (m_AttachedBuilderMode != null)
        {
            m_AttachedBuilderMode.m_OnGridObjectAttached -= OnBuilderModeUpdatedWithGridObject;
            m_AttachedBuilderMode.m_OnGridObjectRemoved -= OnBuilderModeUpdatedWithGridObject;

            if (m_AttachedBuilderMode.GearSpawner != null)
            {
                m_AttachedBuilderMode.GearSpawner.m_OnGearSpawn -= OnBuilderModeUpdated;
                m_AttachedBuilderMode.GearSpawner.m_OnGearSpawned -= OnBuilderModeUpdated;
            }
        }

        // The grid painter and game UI controller are looked up again at destroy time rather than
        // stored, and are skipped when absent.
        if (ToolProvider.GridPainter != null)
        {
            ToolProvider.GridPainter.m_OnPaintingStarted -= OnBuilderModeUpdated;
            ToolProvider.GridPainter.m_OnPaintingStopped -= OnBuilderModeUpdated;
        }

        if (ToolProvider.GetGameUIController() != null)
        {
            ToolProvider.GetGameUIController().m_OnModeSwitch -= OnGameModeSwitched;
        }

        // Stopping the timer and clearing its callback leaves no pending screenshot reveal
        // attached to this component.
        m_ScreenshotPanelTimer.Stop();
        m_ScreenshotPanelTimer.m_OnDone = null;
    }

    public void Initialize()
    {
		if(m_HasInitialized == true)
		{
			return;
		}

		m_HasInitialized = true;

	    if (Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPHONE_MODE)
	    {
	        if (m_IPhoneAnchor != null && m_ShowcaseButtonPanel != null)
	        {
                m_ShowcaseButtonPanel.transform.SetParent(m_IPhoneAnchor);
                m_ShowcaseButtonPanel.transform.localScale = Vector3.one;
                m_ShowcaseButtonPanel.transform.localPosition = Vector3.zero;
                // Negating the x offset flips the horizontal direction the panel slides when
                // hidden; the once-only guard keeps this to a single flip.
                m_ShowcaseButtonPanel.m_HiddenPositionDiff.x *= -1;
            }
        }
	    else
	    {
            // When AR is supported the button moves 85 units down in local y, the constant being
            // negative.
            if (ARController.Instance.IsSupported)
            {
                Vector3 showcasePos = m_ShowcaseButton.transform.localPosition;
                showcasePos.y += SHOWCASE_BUTTON_IPAD_NO_AR_Y_OFFSET;
                m_ShowcaseButton.transform.localPosition = showcasePos; 
            }

            if (m_IPadAnchor != null && m_ShowcaseButtonPanel != null)
            {
                m_ShowcaseButtonPanel.transform.SetParent(m_IPadAnchor);
                m_ShowcaseButtonPanel.transform.localScale = Vector3.one;
                m_ShowcaseButtonPanel.transform.localPosition = Vector3.zero;
                m_ShowcaseButtonPanel.m_HiddenPositionDiff.x *= 1;
            }            
	    }

        // Snap the showcase panel to its hidden position after reparenting
        if (m_ShowcaseButtonPanel.IsHidden)
        {
            m_ShowcaseButtonPanel.HideImmediate();
        }

        // Need to listen to the parent camera created in each builder instead,
        // because this ShowcaseUIHandler script holds data which varies per builder.
        ToolProvider.GridPainter.m_OnPaintingStarted += OnBuilderModeUpdated;
        ToolProvider.GridPainter.m_OnPaintingStopped += OnBuilderModeUpdated;

        // The builder mode's grid object and gear spawner events keep the showcase button in step
        // with every change to the build.
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectAttached += OnBuilderModeUpdatedWithGridObject;
        ToolProvider.GetCurrentBuilderMode().m_OnGridObjectRemoved += OnBuilderModeUpdatedWithGridObject;
        ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawn += OnBuilderModeUpdated;
        ToolProvider.GetCurrentBuilderMode().GearSpawner.m_OnGearSpawned += OnBuilderModeUpdated;
        ToolProvider.GetGameUIController().m_OnModeSwitch += OnGameModeSwitched;

        m_AttachedBuilderMode = ToolProvider.GetCurrentBuilderMode();

        m_ShowcaseButton.ButtonFiredResponse += OnShowcaseButtonFired;
        m_ScreenshotButton.ButtonFiredResponse += OnScreenshotButtonFired;

        // Sets the initial showcase button visibility before any event has fired.
        UpdateShowcasePanel();

        m_ScreenshotPanelTimer.IsHandlingPauseManager = true;
    }

    /// <summary>
    /// Leaving payoff replays OnGameModeSwitched with the current mode, restoring the panels that
    /// mode calls for.
    /// </summary>
    public void SetPayoffMode(bool isPayoff)
    {
        if (isPayoff)
        {
            HideAllPanels();
        }
        else
        {
            OnGameModeSwitched(ToolProvider.GetGameUIController().GameMode);
        }
    }

    public void HideAllPanels()
    {
        m_ShowcaseButtonPanel.Hide();
        m_ScreenshotButtonPanel.Hide();
    }
    
    private void UpdateShowcasePanel()
    {
        if (CanManualTriggerShowcaseMode())
        {
            m_ShowcaseButtonPanel.Show();
        }
        else
        {
            m_ShowcaseButtonPanel.Hide();
        }
    }

	/// <summary>
	/// Will check if we can manually trigger showcase mode. This method can be called 
	/// repeatedly in situations where we want to hide / show the showcase UI but are
	/// not sure if the builder has finishded initilization yet or not.
	/// </summary>
	/// <returns><c>true</c>, if trigger showcase mode was caned, <c>false</c> otherwise.</returns>
	private bool CanManualTriggerShowcaseMode()
	{
		// Check if the current builder is intialized and able to go into showcase mode.
        // Check is the FTUX passed first because CanGoToShowCaseMode flag does not get
        // reset until the Freeform FTUX assignment is created.
        if (ToolProvider.GetCurrentBuilderMode() != null &&
            ToolProvider.GetCurrentBuilderMode().BuilderCamera.CanGoToShowCaseMode() &&
            ToolProvider.GetGameUIController() != null &&
            ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.BUILD_MODE)
        {
            // With the four outer checks passed, the FTUX controller must be absent or inactive.
            // The result is then true only if FTUX did not finish this session and no gear
            // collection sequence is playing; every other path returns false.
            if (ToolProvider.GetBuilderModeFtuxController() == null ||
                 ToolProvider.GetBuilderModeFtuxController().FtuxActivated == false)
            {
                return !Global.FTUXData.FTUX_FINISHED_THIS_GAME_SESSION
                && !Global.UpsellHelper.IsPlayingGearCollectionSequence;
            }
        }

        return false;
    }

    #region Screenshot Panel Functions
    private void StartShowingScreenshotPanel()
    {
        // The done callback is assigned on every start because StopShowingScreeshotPanel clears
        // it.
        m_ScreenshotPanelTimer.m_OnDone = OnShowingScreenshotTimerDone;
        m_ScreenshotPanelTimer.IsHandlingPauseManager = true;
        m_ScreenshotPanelTimer.Start();
    }

    private void OnShowingScreenshotTimerDone()
    {
        m_ScreenshotButtonPanel.Show();
    }

    private void StopShowingScreeshotPanel()
    {
        // Stopping the timer as well as hiding covers a mode switch that arrives before the one
        // second delay has passed.
        m_ScreenshotPanelTimer.Stop();
        m_ScreenshotPanelTimer.m_OnDone = null;

        m_ScreenshotButtonPanel.Hide();
    }
    #endregion

    #region Screenshot Functions
    protected void TakeScreenshot()
    {
        m_ScreenshotButtonPanel.Hide();
        this.StartStoppableCoroutine(RenderTexture(), true);
    }

    protected IEnumerator RenderTexture()
    {
        // Waiting for the end of the frame lets the current frame finish before the builder camera
        // is rendered.
        yield return new WaitForEndOfFrame();

        Telemetry.Camera_Showcase_Photo_Taken();

        // get the builder mode's camera
        Camera screenshotCamera = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera;

        // render camera content to texture
        var texture = ImageManager.RenderToTexture(screenshotCamera, PHOTO_RESOLUTION_WIDTH, PHOTO_RESOLUTION_HEIGHT, TextureFormat.RGBA32, RenderTextureFormat.Default);

        // get the photo frame scene ready with the texture
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // The photo frame flow receives the texture and AfterRenderTexture under the
        // PHOTOFRAME_TEXTURE and PHOTOFRAME_CALLBACK keys; the callback's bool is not used by
        // AfterRenderTexture.
        System.Action<bool> callback = AfterRenderTexture;
        parameters.Add("PHOTOFRAME_CALLBACK", callback);
        parameters.Add("PHOTOFRAME_TEXTURE", texture);

        yield return new WaitForEndOfFrame();

        // go to photo frame scene
        FlowManager.Instance.TriggerAction("GO_TO_PHOTOFRAME", parameters);
    }

    protected void AfterRenderTexture(bool photoTaken)
    {
        // Clearing the flag, reshowing the screenshot button and re-enabling blocker events undo
        // what OnScreenshotButtonFired and TakeScreenshot changed, so another photo can be taken.
        m_IsTakingPicture = false;
        m_ScreenshotButtonPanel.Show();

        TouchShowcaseBlocker.SetSendEvent(true);
    }
    #endregion

    #region Listeners
    private void OnBuilderModeUpdated()
    {
        UpdateShowcasePanel();
    }

    /// <summary>
    /// The grid object argument is ignored; any attach or removal just re-evaluates visibility.
    /// </summary>
    private void OnBuilderModeUpdatedWithGridObject(GridObject updatedGridObject)
    {
        UpdateShowcasePanel();
    }

    private void OnGameModeSwitched(GameEnums.eGameMode newGameMode)
    {
        // Example: switching to SHOW_CASE_MODE falls to the last branch and hides the showcase
        // button. The second check below then starts the screenshot timer, so the screenshot
        // button appears one second later unless a blueprint payoff is running.
        if (newGameMode == GameEnums.eGameMode.BUILD_MODE)
        {
            UpdateShowcasePanel();
        }
        else if (newGameMode == GameEnums.eGameMode.NAVIGATION_MODE)
        {
            // Switching to navigation also forces the builder camera out of showcase.
            m_AttachedBuilderMode.BuilderCamera.ForceStopShowcase();
            m_ShowcaseButtonPanel.Hide();
        }
        else
        {
            m_ShowcaseButtonPanel.Hide();
        }

        // Any mode other than showcase, or showcase during a blueprint payoff, stops the pending
        // timer and hides the screenshot button.
        if (newGameMode == GameEnums.eGameMode.SHOW_CASE_MODE && SingletonComponent<BlueprintController>.Instance.IsInBlueprintPayoff == false)
        {
            StartShowingScreenshotPanel();
        }
        else
        {
            StopShowingScreeshotPanel();
        }
    }

	private void OnShowcaseButtonFired()
	{     
		// The visibility rule is checked again at press time, together with no grid object being
		// dragged, because conditions can change after the button was shown.
		if(CanManualTriggerShowcaseMode() == true && ToolProvider.IsCurrentBuilderModeDraggingGridObject() == false)
		{
            // Telemetry records the builder's ID for blueprint builders, otherwise the literal
            // Freeform.
            Telemetry.Camera_Showcase_Entered(ToolProvider.GetCurrentBuilderMode().IsBlueprint ? ToolProvider.GetCurrentBuilderMode().ID : "Freeform");
            ToolProvider.GetCurrentBuilderMode().BuilderCamera.GoToShowCaseMode();
        }
    }
    
    private void OnScreenshotButtonFired()
    {        
        // Ignoring presses while a picture is in progress or the panel is hidden stops a second
        // capture from starting.
        if (!m_IsTakingPicture && !m_ScreenshotButtonPanel.IsHidden)
        {
            m_IsTakingPicture = true;

            // Blocker events stay off for the whole capture and are restored in
            // AfterRenderTexture.
            TouchShowcaseBlocker.SetSendEvent(false);
            
            AudioManager.Instance.PlaySFX( "TRSB_Photo_Flash");
            
            VOController.PlayVOAsSFX("TAKE_SCREENSHOT_CHEER_RANDOM");

            // The flash fades to full alpha in 0.25 s and, with two yoyo loops, back to its
            // starting alpha, so TakeScreenshot runs about 0.5 s after the press.
            m_CameraFlashRenderer.material.DOFade(1, 0.25f).SetEase(Ease.InOutExpo).SetLoops(2, LoopType.Yoyo).OnComplete(TakeScreenshot);
        }
    }
    #endregion
}
