/*
 * Turns touches on the builder camera into camera commands. One finger's moves become a direction
 * and a speed factor, which Update passes to m_OnDragged each frame. After release, the speed
 * decays to zero while the last direction keeps being sent. A second finger landing close to
 * another recorded finger switches to pinch zoom on the current builder mode's camera instead.
 * Initialize creates and registers the touch component. ActivateTouch and DeactivateTouch register
 * or unregister it and reset the touch count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// This is the touch listener for the builder camera in UI3d
public class BuilderCameraTouchHandler : MonoBehaviour, ITouchable
{
    // Introduces a settling of the dragging speed for the case of to slow touchmoves (avoids steady move)
    private const float TOUCH_DIRECTION_THRESHOLD = 0.5f;

    // Base speed for the scrolling at max touchmove (max drag would be 1, whole size)
    private const float BASE_SPEED_PER_FULL_SCREEN = 100.0f;

    // Introduces a deceleration that decreases the speed after scrolling is finished.
    private const float DECELERATION_SPEED = 15.0f;

    /// <summary>
    /// Measured in viewport units, where 1 is the full screen width or height. Fingers farther
    /// apart than this do not start a pinch.
    /// </summary>
    private const float MAXIMUM_DISTANCE_BETWEEN_FINGERS = 0.5f;

    /// <summary>
    /// Receives the direction and the speed factor. Update calls it without a null check while
    /// touched or decelerating, so it must be assigned before touches arrive.
    /// </summary>
    public System.Action<Vector2, Vector2> m_OnDragged;

    private TouchableComponent m_TouchableComponent;
    /// <summary>
    /// Raised on each began and lowered on each ended. Initialize, ActivateTouch and
    /// DeactivateTouch set it back to zero.
    /// </summary>
    private int m_TouchCount = 0;
    /// <summary>
    /// Set on any began and cleared on any ended, so lifting one of two fingers ends dragging.
    /// </summary>
    private bool m_Touched = false;

    private Vector2 m_DragDirection = Vector2.zero;
    private Vector2 m_DragSpeedFactor = Vector2.zero;
    private Vector2 m_PrevDragDirection = Vector2.zero;

    /// <summary>
    /// Latest event per fingerId, kept only for fingers that began while camera input was allowed.
    /// </summary>
    private Dictionary<int, TouchEvent> m_Fingers = new Dictionary<int, TouchEvent>();
    private bool m_IsInPinchZoom = false;

    #region MONOBEHAVIOUR

    void Update()
    {
        // send values to camera

        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused == true)
        {
            // While paused, nothing is sent and deceleration is frozen too.
            return;
        }

        // With no listener, frames with more than one touch return here before any callback.
        if (m_OnDragged == null && m_TouchCount > 1)
        {
            return;
        }

        if (m_Touched)
        {
            // A zero direction, from a move below the threshold or no move this frame, is sent
            // with zero speed so the camera stops.
            if (m_DragDirection.magnitude > 0f)
            {
                m_OnDragged(m_DragDirection, m_DragSpeedFactor);
            }
            else
            {
                m_DragDirection = Vector2.zero;
                m_OnDragged(m_DragDirection, Vector2.zero);
            }

            // The direction is kept for the deceleration branch and then cleared, so a frame with
            // no OnTouchMoved sends zero.
            m_PrevDragDirection = m_DragDirection;
            m_DragDirection = Vector2.zero;
        }
        else if ((m_DragSpeedFactor.x > 0) || (m_DragSpeedFactor.y > 0))
        {
            // Each component drops by 15 per second and is clamped at 0. A speed of (10,2) at a
            // deltaTime of 0.1 becomes (8.5,0.5), then (7,0).
            m_DragSpeedFactor -= Vector2.one * DECELERATION_SPEED * Time.deltaTime;

            if (m_DragSpeedFactor.x <= 0)
            {
                m_DragSpeedFactor.x = 0;
            }

            if (m_DragSpeedFactor.y <= 0)
            {
                m_DragSpeedFactor.y = 0;
            }

            // Once both components reach zero the directions are cleared, and the last callback
            // below carries zeros.
            if (m_DragSpeedFactor.magnitude <= 0f)
            {
                m_DragSpeedFactor = Vector2.zero;
                m_DragDirection = Vector2.zero;
                m_PrevDragDirection = Vector2.zero;
            }
            m_OnDragged(m_PrevDragDirection, m_DragSpeedFactor);
        }
    }

    void OnDestroy()
    {
        DeactivateTouch();
        m_OnDragged = null;

        if (m_Fingers != null)
        {
            m_Fingers.Clear();
            m_Fingers = null;
        }
    }

    #endregion

    #region ITOUCHABLE

    public bool OnTouchBegan(TouchEvent evt)
    {
        // Counted even when camera input is blocked below.
        m_TouchCount++;
        m_Touched = true;

        //Clear any information that could be stuck from previous touch
        m_DragDirection = Vector2.zero;
        m_PrevDragDirection = Vector2.zero;

        BuilderMode currentBuilderMode = ToolProvider.GetCurrentBuilderMode();
        // True when there is no FTUX controller or its FtuxActivated flag is false.
        bool isFtuxActivatedAndUpdated = ToolProvider.GetBuilderModeFtuxController() == null
                                        || !ToolProvider.GetBuilderModeFtuxController().FtuxActivated;

        // When blocked, the finger is not recorded and no pinch can start, but the touch is still
        // claimed.
        if (!currentBuilderMode.BuilderCamera.HighlightCamera.isActiveAndEnabled
            && isFtuxActivatedAndUpdated
            && currentBuilderMode.TouchedGridObject.Count <= 0)  // no entity is dragged
        {
            if (!m_Fingers.ContainsKey(evt.fingerId))
            {
                m_Fingers.Add(evt.fingerId, evt);
            }
            else
            {
                m_Fingers[evt.fingerId] = evt;
            }

            // A later finger is compared with every other recorded finger for a pinch.
            if (evt.fingerId > 0)
            {
                List<int> keys = m_Fingers.Keys.ToList();

                for (int i = 0; i < keys.Count; i++)
                {
                    if (keys[i] == evt.fingerId) continue;

                    int currentFingerId = keys[i];
                    if (m_Fingers.ContainsKey(evt.fingerId) && m_Fingers.ContainsKey(currentFingerId))
                    {
                        // Viewport coordinates make the threshold independent of resolution. On a
                        // 1920-wide screen, fingers at x 400 and 1200 on the same y are 0.417
                        // apart, which starts a pinch.
                        Vector3 firstFinger = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.ScreenToViewportPoint(new Vector3(m_Fingers[evt.fingerId].position.x, m_Fingers[evt.fingerId].position.y));
                        Vector3 secondFinger = ToolProvider.GetCurrentBuilderMode().BuilderCamera.Camera.ScreenToViewportPoint(new Vector3(m_Fingers[currentFingerId].position.x, m_Fingers[currentFingerId].position.y));
                        float distance = Vector2.Distance(firstFinger, secondFinger);

                        BuilderCamera builderCamera = ToolProvider.GetCurrentBuilderMode().BuilderCamera;

                        if (distance <= MAXIMUM_DISTANCE_BETWEEN_FINGERS)
                        {
                            m_IsInPinchZoom = true;
                            builderCamera.InitPinchZoom(m_Fingers[currentFingerId], m_Fingers[evt.fingerId]);
                            // The first close enough partner starts the pinch and the search
                            // stops.
                            return true;
                        }
                    }
                }
            }
        }

        // Always true, since it was set at the start.
        return m_Touched;
    }

    public void OnTouchMoved(TouchEvent evt)
    {
        if (!m_Touched)
        {
            return;
        }

        if (m_Fingers.ContainsKey(evt.fingerId))
        {
            m_Fingers[evt.fingerId] = evt;
        }

        if (m_IsInPinchZoom)
        {
            // Dragging a grid object stops the pinch, but m_IsInPinchZoom stays set until a finger
            // ends.
            if (ToolProvider.GetCurrentBuilderMode().DraggedGridObjectsCount <= 0)
            {
                ToolProvider.GetCurrentBuilderMode().BuilderCamera.OnPinchUpdate(evt);
            }
            else
            {
                ToolProvider.GetCurrentBuilderMode().BuilderCamera.StopPinchZoom();
            }
        }
        else
        {
            // roughly convert the touch details into within boundarie camera movement
            if (evt.deltaPosition.magnitude > TOUCH_DIRECTION_THRESHOLD)
            {
                // The threshold is in pixels of movement per event. The delta is sent negated.
                m_DragDirection = -evt.deltaPosition;
            }
            else
            {
                m_DragDirection = Vector2.zero;
            }

            m_DragSpeedFactor = new Vector2();

            // The fraction of the screen moved, times 100. A 96-pixel x move on a 1920-wide screen
            // gives 5. It is computed even when the direction was zeroed.
            m_DragSpeedFactor.x = Mathf.Abs(evt.deltaPosition.x / Screen.width);
            m_DragSpeedFactor.y = Mathf.Abs(evt.deltaPosition.y / Screen.height);

            m_DragSpeedFactor *= BASE_SPEED_PER_FULL_SCREEN;
        }
    }

    public void OnTouchEnded(TouchEvent evt)
    {
        m_TouchCount--;

        if (m_Fingers.ContainsKey(evt.fingerId))
        {
            m_Fingers.Remove(evt.fingerId);
        }

        if (m_IsInPinchZoom)
        {
            ToolProvider.GetCurrentBuilderMode().BuilderCamera.StopPinchZoom();
            m_IsInPinchZoom = false;
        }

        // Update now moves to deceleration with the last speed factor.
        m_Touched = false;
    }

    #endregion

    public void Initialize()
    {
        if (m_TouchableComponent == null)
        {
            // Created once. Multiple-touch handling is enabled so that second-finger events reach
            // the pinch logic.
            m_TouchableComponent = new TouchableComponent(this, true);
            m_TouchableComponent.getTouchHandler().m_HandleMultipleTouch = true;
        }

        m_TouchCount = 0;
        ActivateTouch();
    }

    public void ActivateTouch()
    {
        if (m_TouchableComponent != null)
        {
            // Before Initialize there is no component, so only the count is reset.
            m_TouchableComponent.RegisterTouchComponent();
        }

        m_TouchCount = 0;
    }

    public void DeactivateTouch()
    {
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
        }

        m_TouchCount = 0;
    }
}
