/*
 * Turns touches into screen callbacks for touch-down, drag, click and release, each given a screen
 * position or delta. Initialize builds a fresh touch component at interface priority that swallows
 * touches, and ActivateTouch and DeactivateTouch register or unregister it. A press becomes a drag
 * once its summed movement exceeds the threshold ratio of screen width. Releasing below that
 * threshold fires click and then release, while releasing after a drag fires release alone.
 */
using UnityEngine;

/// <summary>
/// This class will send callback events when touching the screen
/// </summary>
public class UITouchHandler : MonoBehaviour, ITouchable
{
	public delegate void ScreenClickedDelegate(Vector2 clickedPosition);
	public delegate void ScreenDraggedDelegate(Vector2 deltaPosition);
	public delegate void ScreenReleaseDelegate(Vector2 TouchPosition);
	public delegate void ScreenTouchDownDelegate(Vector2 TouchPosition);

	public ScreenClickedDelegate		m_ScreenClickeDelegate;
	public ScreenDraggedDelegate		m_ScreenDraggedDelegate;
	public ScreenTouchDownDelegate		m_ScreenTouchDownDelegate;
	public ScreenReleaseDelegate		m_ScreenReleaseDelegate;

	[Header("Parameters")]
	[SerializeField]
	private float						m_DragThresholdAsScreenWidthRatio = 0.05f;

	private TouchableComponent			m_TouchableComponent;

	private bool						m_IsTouching;
	private float						m_DraggedDistance;

	private void OnDestroy()
	{
		DeactivateTouch();
		m_ScreenClickeDelegate = null;
		m_ScreenDraggedDelegate = null;
		m_ScreenTouchDownDelegate = null;
		m_ScreenReleaseDelegate = null;
	}

	public void Initialize(bool activateImmediately = false)
	{
		// Unregisters any earlier component first, so each handler keeps at most one component
		// registered.
		if (m_TouchableComponent != null)
		{
			m_TouchableComponent.UnregisterTouchComponent();
			m_TouchableComponent = null;
		}
		m_TouchableComponent = new TouchableComponent(this);
		m_TouchableComponent.getTouchHandler().priority = TouchHandler.Priority.Interface6;
		m_TouchableComponent.getTouchHandler().m_swallowsTouches = true;

		if (activateImmediately)
		{
			ActivateTouch();
		}
	}

	public void ActivateTouch()
	{
		if (m_TouchableComponent != null)
		{
			m_TouchableComponent.RegisterTouchComponent();
			ResetParameters();
		}
	}

	public void DeactivateTouch()
	{
		if (m_TouchableComponent != null)
		{
			m_TouchableComponent.UnregisterTouchComponent();
			ResetParameters();
		}
	}

	public bool OnTouchBegan(TouchEvent evt)
	{
		ResetParameters();
		m_IsTouching = true;
		if (m_ScreenTouchDownDelegate != null)
		{
			m_ScreenTouchDownDelegate(evt.position);
		}

		return true;
	}

	public void OnTouchMoved(TouchEvent evt)
	{
		if (m_IsTouching)
		{
			// Sums path length, not displacement, so a finger moving back and forth still becomes
			// a drag. With the 0.05 default on a 1080-pixel-wide screen, dragging starts past 54
			// pixels.
			m_DraggedDistance += evt.deltaPosition.magnitude;
			if (IsDragging(m_DraggedDistance) && m_ScreenDraggedDelegate != null)
			{
				m_ScreenDraggedDelegate(evt.deltaPosition);
			}
		}
	}

	public void OnTouchEnded(TouchEvent evt)
	{
		if (m_IsTouching)
		{
			if (!IsDragging(m_DraggedDistance))
			{
				if (m_ScreenClickeDelegate != null)
				{
					m_ScreenClickeDelegate(evt.position);
				}
				// After a drag nothing is reset here, so m_IsTouching stays true until the next
				// touch begins or activation changes.
				ResetParameters();
			}

			if (m_ScreenReleaseDelegate != null)
			{
				m_ScreenReleaseDelegate(evt.position);
			}
		}
	}

	private void ResetParameters()
	{
		m_IsTouching = false;
		m_DraggedDistance = 0;
	}

	private bool IsDragging(float currentDragDistance)
	{
		return (currentDragDistance / Screen.width > m_DragThresholdAsScreenWidthRatio);
	}
}
