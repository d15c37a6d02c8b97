using UnityEngine;

/// <summary>
/// Turns a touch-driven lever into go and stop commands for the current builder's train. Init
/// deactivates the lever and registers a touch component that swallows touches. Activate and
/// Deactivate toggle m_IsActive and the sprite renderer and resync the lever with the train's
/// speed. Swipes and taps inside the collider call SetSpeedLever, which sets a target speed of 2 or
/// 0 while active. Update separately counts idle time in navigation mode for a one-time voice-over
/// prompt.
/// </summary>
public class SpeedLever : MonoBehaviour, ITouchable
{
    /// <summary>
    /// Minimum distance a touch must travel from the last recorded position, in the touch's screen
    /// coordinates, to count as a swipe.
    /// </summary>
    protected const float MOVEMENT_THRESHOLD = 10.0f;

    protected const string SPEED_LEVER_UP_SPRITE_NAME = "PlayButton_Go";
    protected const string SPEED_LEVER_DOWN_SPRITE_NAME = "PlayButton_Stop";

    #region Components
    [SerializeField]
    protected BudgeSprite m_SpeedLeverSprite;

    [SerializeField]
    protected Collider m_TouchCollider;
    #endregion

    public bool IsSpeedLeverUp
    {
        get { return m_SpeedLeverUp; }
    }

    #region Protected Members
    protected bool m_IsActive;
    protected TouchableComponent m_TouchComponent;

    protected Vector2 m_LastTouchPosition;
    protected bool m_IsTouching;
    protected bool m_Dragging;
    protected bool m_SpeedLeverUp;
    /// <summary>
    /// Direction the current drag is taken to be moving; reset to up at each touch start.
    /// </summary>
    protected bool m_DraggingUp = true;

    /// <summary>
    /// Seconds accumulated in Update since the last activation, deactivation or active lever
    /// change.
    /// </summary>
    private float m_NavigationModeDriverHandleIdleTimeCounter;
    #endregion

    #region Monobehaviour Functions
    private void Update()
    {
        // Time accumulates only when an FTUX controller exists but is inactive, the game is in
        // navigation mode and a pause manager exists and is not paused.
        if (ToolProvider.GetBuilderModeFtuxController() != null &&
            ToolProvider.GetBuilderModeFtuxController().FtuxActivated == false &&
            ToolProvider.GetGameUIController() != null &&
            ToolProvider.GetGameUIController().GameMode == GameEnums.eGameMode.NAVIGATION_MODE &&
            PauseManager.IsInstanceNull == false &&
            PauseManager.Instance.IsPaused == false)
        {
            m_NavigationModeDriverHandleIdleTimeCounter += Time.deltaTime;

            // The prompt plays once per session, after at least 5 idle seconds with the lever up
            // and no other voice-over playing.
            if (IsSpeedLeverUp &&
                VOController.HasFTUXDriverHandleAPlayedThisSession == false &&
                m_NavigationModeDriverHandleIdleTimeCounter >= 5f &&
                VOController.IsPlaying == false)
            {
                VOController.PlayVoiceOver("FTUX_DRIVER_HANDLE_A");
                VOController.HasFTUXDriverHandleAPlayedThisSession = true;
            }
        }
    }
    #endregion

    protected void OnDestroy()
    {
        if (m_TouchComponent != null)
        {
            m_TouchComponent.UnregisterTouchComponent();
            m_TouchComponent = null;
        }
    }

    public void Init()
    {
        // On a freshly created lever m_IsActive is false, so Deactivate only syncs m_SpeedLeverUp
        // to the train speed and hides the sprite.
        Deactivate();

        m_TouchComponent = new TouchableComponent(this);
        m_TouchComponent.RegisterTouchComponent(TouchHandler.Priority.Interface6);
        m_TouchComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchComponent.getTouchHandler().m_HandleMultipleTouch = true;
    }

    public void Activate(bool playVO = false)
    {
        m_IsActive = true;
        m_SpeedLeverSprite.MeshRenderer.enabled = true;
        UpdateVisual(playVO);
        m_NavigationModeDriverHandleIdleTimeCounter = 0f;
    }

    public void Deactivate(bool deactivateRenderer = true)
    {
        // UpdateVisual runs before m_IsActive is cleared, so an active lever applies its sprite,
        // target speed and sound once more from the train speed before going inactive.
        UpdateVisual();

        if (deactivateRenderer)
        {
            m_SpeedLeverSprite.MeshRenderer.enabled = false;
        }

        m_IsActive = false;
        m_NavigationModeDriverHandleIdleTimeCounter = 0f;
    }

    public void UpdateVisualOnly(bool isUp)
    {
        // Unlike SetSpeedLever, this changes only the sprite and sound, never the target speed,
        // voice-over or idle counter. It does nothing when inactive or already in the requested
        // state.
        if (m_IsActive && m_SpeedLeverUp != isUp)
        {
            m_SpeedLeverUp = isUp;

            // Stop the power up SFX first
            AudioManager.Instance.StopSFX("TRSB_Nav_PowerUp");
            AudioManager.Instance.StopSFX("TRSB_Nav_PowerDown");

            if (isUp)
            {
                m_SpeedLeverSprite.SwitchSprite(SPEED_LEVER_UP_SPRITE_NAME);

                AudioManager.Instance.PlaySFX("TRSB_Nav_PowerUp");
            }
            else
            {
                m_SpeedLeverSprite.SwitchSprite(SPEED_LEVER_DOWN_SPRITE_NAME);

                AudioManager.Instance.PlaySFX("TRSB_Nav_PowerDown");
            }
        }
    }

    #region Protected Functions

    protected void UpdateVisual(bool playVO = false)
    {
        // Any positive speed puts the lever up, zero or negative puts it down; voice-over defaults
        // off here, while swipes and taps use SetSpeedLever's default of true.
        if (ToolProvider.GetCurrentBuilderMode().TrainController.CurrentSpeed > 0.0f)
        {
            SetSpeedLever(true, playVO);
        }
        else
        {
            SetSpeedLever(false, playVO);
        }
    }

    protected void OnSwipeUp()
    {
        if (m_SpeedLeverUp == false)
        {
            SetSpeedLever(true);
        }
    }

    protected void OnSwipeDown()
    {
        if (m_SpeedLeverUp == true)
        {
            SetSpeedLever(false);
        }
    }

    protected void OnTapped()
    {
        if (m_SpeedLeverUp == true)
        {
            SetSpeedLever(false);
        }
        else
        {
            SetSpeedLever(true);
        }
    }

    protected void SetSpeedLever(bool isUp, bool playVO = true)
    {
        // The state is recorded even while inactive, but sprite, target speed, sounds and
        // voice-over change only when active.
        m_SpeedLeverUp = isUp;

        if (m_IsActive)
        {
            // Stop the power up SFX first
            AudioManager.Instance.StopSFX("TRSB_Nav_PowerUp");
            AudioManager.Instance.StopSFX("TRSB_Nav_PowerDown");

            if (isUp)
            {
                m_SpeedLeverSprite.SwitchSprite(SPEED_LEVER_UP_SPRITE_NAME);

                ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(2f);

                if(playVO)
                {
                    VOController.PlayVoiceOver("DRIVE_BTN_GO");
                }

                AudioManager.Instance.PlaySFX("TRSB_Nav_PowerUp");
            }
            else
            {
                m_SpeedLeverSprite.SwitchSprite(SPEED_LEVER_DOWN_SPRITE_NAME);

                ToolProvider.GetCurrentBuilderMode().TrainController.SetTargetSpeedWithUIUpdate(0f);

                if (playVO)
                {
                    VOController.PlayVoiceOver("DRIVE_BTN_STOP");
                }

                AudioManager.Instance.PlaySFX("TRSB_Nav_PowerDown");
            }

            m_NavigationModeDriverHandleIdleTimeCounter = 0f;
        }
    }

    protected bool IsTouchInsideCollider(Vector2 touchPosition)
    {
        // Projects the touch through the GUI camera at the collider's center depth, then tests
        // only x and y against the bounds, edges inclusive. Example: center (0, 0) with extents
        // (1, 2) accepts (0.5, 2.0) but rejects (0.5, 2.5).
        Vector3 intersectPos = CameraManager.Instance.GUICamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, m_TouchCollider.bounds.center.z));

        float halfX = m_TouchCollider.bounds.extents.x;
        float halfY = m_TouchCollider.bounds.extents.y;

        float minX = m_TouchCollider.bounds.center.x - halfX;
        float maxX = m_TouchCollider.bounds.center.x + halfX;

        float minY = m_TouchCollider.bounds.center.y - halfY;
        float maxY = m_TouchCollider.bounds.center.y + halfY;

        if (intersectPos.x < minX || intersectPos.x > maxX)
        {
            return false;
        }

        if (intersectPos.y < minY || intersectPos.y > maxY)
        {
            return false;
        }

        return true;
    }
    #endregion

    #region Touch Response
    public bool OnTouchBegan(TouchEvent evt)
    {
        m_IsTouching = true;
        m_LastTouchPosition = evt.position;
        m_DraggingUp = true;
        m_Dragging = false;

        // Always accepts the touch, starting a possible tap with no drag and the upward direction.
        return true;
    }

    public void OnTouchMoved(TouchEvent evt)
    {
        Vector2 touchPosition = evt.position;

        // Example: with the last position at y 100, moving to y 95 while dragging up only flips
        // the direction and records 95. A later move to y 84 is 11 units away, meeting the
        // threshold, so it swipes down. The distance is two-dimensional, so sideways movement
        // counts too.
        if (m_IsTouching)
        {
            if (IsTouchInsideCollider(touchPosition))
            {
                if (m_DraggingUp)
                {
                    if (touchPosition.y < m_LastTouchPosition.y)
                    {
                        m_DraggingUp = false;
                        m_LastTouchPosition = touchPosition;
                    }
                    else if (Vector2.Distance(touchPosition, m_LastTouchPosition) >= MOVEMENT_THRESHOLD)
                    {
                        m_LastTouchPosition = touchPosition;
                        m_Dragging = true;

                        OnSwipeUp();
                    }
                }
                else
                {
                    if (touchPosition.y > m_LastTouchPosition.y)
                    {
                        m_DraggingUp = true;
                        m_LastTouchPosition = touchPosition;
                    }
                    else if (Vector2.Distance(touchPosition, m_LastTouchPosition) >= MOVEMENT_THRESHOLD)
                    {
                        m_LastTouchPosition = touchPosition;
                        m_Dragging = true;

                        OnSwipeDown();
                    }
                }
            }
            else
            {
                // Leaving the collider stops tracking, which also cancels a pending tap in
                // OnTouchEnded.
                m_IsTouching = false;
            }
        }
        else
        {
            // Re-entering the collider resumes tracking from the new position, keeping the last
            // drag direction.
            if (IsTouchInsideCollider(touchPosition))
            {
                m_IsTouching = true;
                m_LastTouchPosition = touchPosition;
            }
        }
    }

    public void OnTouchEnded(TouchEvent evt)
    {
        // A tap fires only if the touch is still tracked and no swipe happened during it.
        if (m_IsTouching && !m_Dragging)
        {
            OnTapped();
        }

        m_IsTouching = false;
        m_Dragging = false;
    }
    #endregion
}
