/*
 * Runs a back button panel: Initialize parents a tap-hint prefab, observes the button, shows the
 * panel and sets sprites from the saved FTUX flag and the game mode. If UpdateSprite flags the
 * blueprint state, a 5 second timer ticked from Update repeatedly wiggles the button. A fired
 * button reaches BackButtonPressed. When the panel is visible and nothing is being dragged or
 * painted, it notifies this panel's observers and stops the wiggle and its timer.
 */
using UnityEngine;
using DG.Tweening;

public class ReturnPanel : SubjectObserver
{
    public const string RETURN_BUTTON_PRESSED_KEY = "ReturnButtonPressed";
    
	// sprites
	private const string BUILDER_MODE_UP_SPRITE_NAME = "Button_Back_Up";
	private const string BUILDER_MODE_DOWN_SPRITE_NAME = "Button_Back_Down";
	private const string NAVIGATION_MODE_UP_SPRITE_NAME = "Button_Back_Up";
	private const string NAVIGATION_MODE_DOWN_SPRITE_NAME = "Button_Back_Down";
    private const string BLUEPRINT_MODE_SPRITE_NAME = "Button_Blueprint";

    private const string TAP_HINT_PATH = "Prefabs/Hints/TapHint";

    private const float WIGGLE_HINT_WAIT_TIME = 5.0f;

    #region Components
    [Header("Components")]
    [SerializeField]
	private UIPanel m_Panel;

	[SerializeField]
	private UIButton m_Button;

	[SerializeField]
	private BluePrintCompletionCheckMark m_BluePrintCompletionCheckMark;
    #endregion

    private TapHint m_TapHint;

	private bool m_IsBlueprintSprite;

    /// <summary>
    /// Created with zero duration; each Start call supplies WIGGLE_HINT_WAIT_TIME, and the done
    /// callback restarts it, so it repeats until BackButtonPressed stops it and clears the
    /// callback.
    /// </summary>
    private Timer m_WiggleHintTimer = new Timer(0f);
    private Sequence m_WiggleSequence;

    private int m_VoHintCounter;

	// properties
	public float AnimationDuration
    {
        // Reports zero while the panel is hidden, otherwise the panel's configured animation
        // duration.
        get { return m_Panel.IsHidden ? 0.0f : m_Panel.m_AnimationDuration; }
    }

    #region MonoBehaviour Functions

    private void Update()
    {
        m_WiggleHintTimer.Update();
    }

    #endregion

    public void Initialize()
    {
	    m_IsBlueprintSprite = false;

	    m_TapHint = Instantiate(Resources.Load<TapHint>(TAP_HINT_PATH));
	    m_TapHint.transform.SetParent(transform, false);
        m_TapHint.transform.Reset();

        m_Button.RegisterObserver(this);

        Open();
        // UpdateSprite must run before the wiggle block below, because it is the only place that
        // sets m_IsBlueprintSprite to true.
        UpdateSprite();

        #region Wiggle Hint
        // Stopping the timer and clearing its callback first keeps a repeated Initialize from
        // leaving an earlier callback attached.
        m_WiggleHintTimer.Stop();
        m_WiggleHintTimer.m_OnDone = null;
        if( m_IsBlueprintSprite )
        {
            m_WiggleHintTimer.IsHandlingPauseManager = true;
            m_WiggleHintTimer.m_OnDone = OnWiggleHintTimerDone;
            m_WiggleHintTimer.Start(WIGGLE_HINT_WAIT_TIME);

            //play VO if FTUX Completed
            if (SaveManager.Instance.Load("FTUX_COMPLETED", false))
                VOController.PlayVoiceOver("BLUEPRINT_BOOK_UNLOCK_RANDOM");
        }        
        #endregion

    }

    public void Open() { m_Panel.Show(); }

    public void Close() { m_Panel.Hide(); }

    public void UpdateSprite()
    {
        // With FTUX completed the sprites follow the game mode, and modes other than build and
        // navigation leave the sprite names as they were; without it the navigation sprites are
        // used and m_IsBlueprintSprite is set.
        if (SaveManager.Instance.Load("FTUX_COMPLETED", false) == true)
        {
            switch (ToolProvider.GetGameUIController().GameMode)
            {
                case GameEnums.eGameMode.BUILD_MODE:
                    {
                        m_Button.m_ButtonUpSpriteName = BUILDER_MODE_UP_SPRITE_NAME;
                        m_Button.m_ButtonDownSpriteName = BUILDER_MODE_DOWN_SPRITE_NAME;
                    }
                    break;
                case GameEnums.eGameMode.NAVIGATION_MODE:
                    {
                        if (m_BluePrintCompletionCheckMark != null)
                        {
                            m_BluePrintCompletionCheckMark.StopFX();
                        }

                        m_Button.m_ButtonUpSpriteName = NAVIGATION_MODE_UP_SPRITE_NAME;
                        m_Button.m_ButtonDownSpriteName = NAVIGATION_MODE_DOWN_SPRITE_NAME;
                    }
                    break;
            }
        }
        else
        {
            m_Button.m_ButtonUpSpriteName = NAVIGATION_MODE_UP_SPRITE_NAME;
            m_Button.m_ButtonDownSpriteName = NAVIGATION_MODE_DOWN_SPRITE_NAME;
            m_IsBlueprintSprite = true;
        }

        m_Button.RefreshVisualStartState();
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);

        // Only a fire state from this panel's own button counts; other subjects and states go no
        // further than the base handler.
        if (subject is UIButton &&
            (UIButton)subject == m_Button &&
            ((UIButton)subject).State == ButtonComponent.ButtonState.ButtonFire)
        {
            BackButtonPressed();
        }
    }

    public void BackButtonPressed()
    {
        GameUIController gameUIController = ToolProvider.GetGameUIController();
        // While no game UI controller exists or a camera transition is running, the press is
        // ignored entirely, so the flow manager's back callback is kept.
        if (gameUIController == null ||
            gameUIController.IsCameraTransitionning)
        {
            return;
        }

        // Disable back button in case the navigation mode is triggered by something other than the back button
        // (Navigation Start HUD button, Try It Out button in Blueprint payoff scene or Try It Out button in Challenge)
        FlowManager.Instance.OnBackButtonPressed = null;

        // The callback above is cleared even when this check fails; the notification needs a
        // visible panel and no grid object drag or grid painting in progress.
        if (m_Panel.IsHidden == false &&
            ToolProvider.IsCurrentBuilderModeDraggingGridObject() == false &&
            ToolProvider.GridPainter.IsPainting == false)
        {
            sNotification notification = new sNotification(RETURN_BUTTON_PRESSED_KEY);
            NotifyObservers(notification);

            StopWiggleHint();

            // Clearing the done callback keeps the timer from rescheduling itself, since
            // OnWiggleHintTimerDone restarts it.
            m_WiggleHintTimer.Stop();
            m_WiggleHintTimer.m_OnDone = null;
        }
    }

    public void PlayTapHint()
    {
        m_TapHint.transform.position = m_Button.transform.position + Vector3.forward * -15;
        m_TapHint.StartHint();
    }

    public void StopTapHint()
    {
        m_TapHint.StopHint();
    }

    #region Wiggle Hint Functions
    /// <summary>
    /// Each firing wiggles the button and waits another 5 seconds. The counter passes 10 on the
    /// eleventh firing, about 55 seconds of timer time after the first start; that plays the
    /// voice-over when FTUX is completed and resets the count.
    /// </summary>
    private void OnWiggleHintTimerDone()
    {
        PlayWiggleHint();
        m_WiggleHintTimer.Start(WIGGLE_HINT_WAIT_TIME);

        //play VO once the wiggle has repeated more than 10 times
        m_VoHintCounter++;
        if (m_VoHintCounter > 10)
        {
            //play VO if FTUX Completed
            if (SaveManager.Instance.Load("FTUX_COMPLETED", false))
                VOController.PlayVoiceOver("BLUEPRINT_BOOK_UNLOCK_RANDOM");
            m_VoHintCounter = 0;
        }

    }

    private void PlayWiggleHint()
    {
        // Killing the previous sequence and restoring rotation and scale first keeps punches from
        // stacking on a transform left mid-animation.
        StopWiggleHint();

        if (m_Button != null)
        {
            m_WiggleSequence = DOTween.Sequence();
            // Append then Join runs both punches together over one second: a 15 degree z rotation
            // with 3 vibrations and full elasticity, and a 0.35 x/y scale pulse with 2 vibrations
            // and 0.15 elasticity.
            m_WiggleSequence.Append(m_Button.transform.DOPunchRotation(new Vector3(0, 0, 15), 1.0f, 3, 1.0f));
            m_WiggleSequence.Join(m_Button.transform.DOPunchScale(new Vector3(0.35f, 0.35f, 0), 1.0f, 2, 0.15f));
        }
    }

    private void StopWiggleHint()
    {
        if (m_WiggleSequence != null)
        {
            m_WiggleSequence.Kill();
            m_WiggleSequence = null;
        }

        if (m_Button != null)
        {
            // Treats zero rotation and unit scale as the button's resting pose.
            m_Button.transform.localEulerAngles = Vector3.zero;
            m_Button.transform.localScale = Vector3.one;
        }
    }
    #endregion
}
