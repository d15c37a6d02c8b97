/*
 * Turns a two-finger pinch into zoom steps for a UIARZoomScroller. A touch handler at Interface6
 * priority, swallowing touches and handling multiple touches, captures the first finger on touch
 * begin. While that finger is held and the collider is enabled, Update reports a screen touch to
 * ARUIController each frame and tries to pick up a second finger from a FingerController created
 * next to this object. With both fingers present, the frame-to-frame change in their distance,
 * scaled by PINCH_DIST_MULTIPLIER, is sent to the scroller. Init must be called first, and it
 * leaves the collider disabled until Activate.
 */
using UnityEngine;

public class ARZoomPinchController : MonoBehaviour, ITouchable
{
    /// <summary>
    /// For example, fingers that move 100 units further apart between frames produce a zoom step of
    /// 100 * 0.001 = 0.1.
    /// </summary>
    protected const float PINCH_DIST_MULTIPLIER = 0.001f;

    //SERIALIZABLE
    [SerializeField]
    protected UIARZoomScroller m_UIARZoomScroller;

    [SerializeField]
    protected Collider m_Collider;

    //StateVar
    protected ARUIController m_ARUIController;
    protected TouchableComponent m_TouchComponent;

    /// <summary>
    /// A value of -1 means no previous distance is recorded, so the next pinch frame only stores a
    /// baseline.
    /// </summary>
    protected float m_LastFramePinchDistance = -1f;
    protected float m_CurrentFramePinchDistance;
    protected float m_PinchDistMultiplier = PINCH_DIST_MULTIPLIER;
    protected FingerComponent m_FirstFinger;
    protected FingerComponent m_SecondFinger;

    private FingerController m_FingerController;

    // native Untiy methods
    protected void OnDestroy()
    {
		UnregisterTouchComponent();
	}

    protected void Update()
    {
        //Skip if game is being paused, no update has to be done is it
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        // The collider's enabled flag serves as the on/off switch set by Activate and Deactivate.
        if (m_Collider.enabled)
        {
            if (m_FirstFinger != null)
            {
                m_ARUIController.OnScreenTouch();
                // The second finger is acquired lazily, so it may arrive frames after the first
                // one.
                CheckForSecondFinger();

                if (m_SecondFinger != null)
                {
                    OnPinch();
                }
            }
        }
	}

    public void Init(ARUIController arUIController)
    {
        m_ARUIController = arUIController;
        RegisterTouchComponent();

        CreateFingerController();

        // The controller starts inactive, and touches still register but Update does nothing until
        // Activate.
        Deactivate();
    }

    public void Activate()
    {
        m_Collider.enabled = true;
    }

    public void Deactivate()
    {
        m_Collider.enabled = false;
    }

    // h=======================================
    // Touch impl
    // h=======================================
	protected void RegisterTouchComponent()
	{
		m_TouchComponent = new TouchableComponent(this, true);
		// Swallowing keeps these touches from reaching lower-priority handlers.
		m_TouchComponent.getTouchHandler().m_swallowsTouches = true;
		m_TouchComponent.getTouchHandler().m_HandleMultipleTouch = true;
		m_TouchComponent.getTouchHandler().priority = TouchHandler.Priority.Interface6;
	
		// Register the touchable component
		m_TouchComponent.RegisterTouchComponent();
	}

	protected void UnregisterTouchComponent()
	{
		if (m_TouchComponent != null)
			m_TouchComponent.UnregisterTouchComponent();
    }

    //SubJob
    protected void OnPinch()
    {
        m_CurrentFramePinchDistance = Vector3.Distance(m_FirstFinger.Position, m_SecondFinger.Position);

        // Skipping the sentinel case avoids a zoom jump of roughly the full finger distance on the
        // first pinch frame.
        if (m_LastFramePinchDistance != -1f)
        {
            float pinchDistFromLastFrame = m_CurrentFramePinchDistance - m_LastFramePinchDistance;

            m_UIARZoomScroller.OnPinchZoom(pinchDistFromLastFrame * m_PinchDistMultiplier);
        }
        m_LastFramePinchDistance = m_CurrentFramePinchDistance;
    }

    private void CreateFingerController()
    {
        if (m_FingerController == null)
        {
            GameObject newGameObject = new GameObject("FingerController");
            // The finger controller becomes a sibling of this object under the same parent.
            newGameObject.transform.parent = transform.parent;
            m_FingerController = newGameObject.AddComponent<FingerController>();
        }
    }

    private void CheckForSecondFinger()
    {
        if (m_FirstFinger != null)
        {
            if (m_FingerController != null)
            {
                if (m_FingerController.FingerIsAvailable)
                {
                    m_SecondFinger = m_FingerController.GetAvailableFinger();

                    if (m_SecondFinger != null)
                    {
                        // When the second finger lifts, OnFingerEnded returns it to the pool and
                        // resets the baseline.
                        m_SecondFinger.SetOnFingerEnded(OnFingerEnded);
                        m_SecondFinger.InitPosition();
                    }
                }
            }
        }
    }

    private void OnFingerEnded()
    {
        m_FingerController.SetFingerAvailable(m_SecondFinger);
        m_SecondFinger = null;
        // Resetting the baseline means a resumed pinch starts from a fresh distance instead of
        // jumping.
        m_LastFramePinchDistance = -1f;
    }

    private void Reset()
    {
        m_LastFramePinchDistance = -1f;

        if (m_SecondFinger != null)
        {
            m_FingerController.SetFingerAvailable(m_SecondFinger);
            m_SecondFinger = null;
        }

        m_FirstFinger = null;
    }

    //INTERFACE
    #region ITouchable

    // Touch event methods
	public virtual bool OnTouchBegan(TouchEvent evt)
	{
        if (m_FirstFinger == null)
        {
            // Fingers are refreshed before the lookup so that evt.fingerId can be matched.
            m_FingerController.UpdateFingers();
            m_FirstFinger = m_FingerController.GetFinger(evt.fingerId);

            if (m_FirstFinger != null)
            {
                m_FirstFinger.InitPosition();
                CheckForSecondFinger();
            }
        } else
        {
            // Later touches are refused here because the second finger is obtained through
            // FingerController instead.
            return false;
        }

        return true;
	}

    public virtual void OnTouchMoved(TouchEvent evt)
    {
    }

    public virtual void OnTouchEnded(TouchEvent evt)
	{
        // Any touch end clears both fingers and the baseline, even if only one finger lifted.
        Reset();
    }


    #endregion
}
