using UnityEngine;

/// <summary>
/// Motion of a scroll list along its axis: finger drags, momentum after a release and scrolls to
/// a target at a given speed. Position is in world units; the controller centres item i when
/// Position equals that item's place in the list.
/// </summary>
public class ScrollBehaviour
{
    /// <summary>
    /// Share of the momentum lost per second.
    /// </summary>
    private const float DECELERATION = 4f;
    /// <summary>
    /// Momentum slower than this (units per second) stops the list.
    /// </summary>
    private const float MIN_VELOCITY = 20f;

    private ScrollItemController m_Controller;
    private float m_Position;
    private float m_Velocity;
    private float m_Target;
    private float m_TargetSpeed;
    private bool m_HasTarget;
    private float m_Displacement;

    public ScrollBehaviour(ScrollItemController controller)
    {
        m_Controller = controller;
    }

    /// <summary>
    /// When set, the list stands still while the PauseManager is paused.
    /// </summary>
    public bool IsHandlingPauseManager { get; set; }

    public bool IsScrolling { get { return m_HasTarget || m_Velocity != 0f; } }

    /// <summary>
    /// Distance moved during the last update.
    /// </summary>
    public float Displacement { get { return m_Displacement; } }

    public float Position { get { return m_Position; } set { m_Position = value; } }

    public void
    Update(float deltaTime)
    {
        if (IsHandlingPauseManager && !PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        float previous = m_Position;
        if (m_HasTarget)
        {
            float step = m_TargetSpeed * deltaTime;
            if (Mathf.Abs(m_Target - m_Position) <= step)
            {
                m_Position = m_Target;
                m_HasTarget = false;
            }
            else
            {
                m_Position += Mathf.Sign(m_Target - m_Position) * step;
            }
        }
        else if (m_Velocity != 0f)
        {
            m_Position += m_Velocity * deltaTime;
            m_Velocity -= m_Velocity * Mathf.Min(1f, DECELERATION * deltaTime);
            float clamped = m_Controller.ClampPosition(m_Position);
            if (clamped != m_Position || Mathf.Abs(m_Velocity) < MIN_VELOCITY)
            {
                m_Position = clamped;
                m_Velocity = 0f;
            }
        }
        m_Displacement = Mathf.Abs(m_Position - previous);
    }

    /// <summary>
    /// Moves the list with the finger.
    /// </summary>
    public void
    Drag(float distance)
    {
        Stop();
        m_Position = m_Controller.ClampPosition(m_Position + distance);
    }

    /// <summary>
    /// Lets the list run on at this velocity, slowing down until it stops.
    /// </summary>
    public void
    Fling(float velocity)
    {
        Stop();
        m_Velocity = Mathf.Abs(velocity) < MIN_VELOCITY ? 0f : velocity;
    }

    /// <summary>
    /// Scrolls to a position at speed units per second (at once without a speed); the list counts
    /// as scrolling until the next update even when it is already there.
    /// </summary>
    public void
    MoveTo(float position, float speed)
    {
        Stop();
        m_Target = position;
        m_TargetSpeed = speed > 0f ? speed : float.PositiveInfinity;
        m_HasTarget = true;
    }

    public void
    Stop()
    {
        m_HasTarget = false;
        m_Velocity = 0f;
    }

    /// <summary>
    /// Scrolls to the item shown by the container at containerIndex.
    /// </summary>
    public void
    ScrollTo(float velocity, int containerIndex, bool scrollToClosest = true, bool ignoreCurrentIndex = false)
    {
        m_Controller.ScrollTo(velocity, m_Controller.GetContainerDataIndex(containerIndex), scrollToClosest, ignoreCurrentIndex);
    }

    /// <summary>
    /// Shifts the list by a world distance, e.g. (0, 120, 0) brings up what was 120 below.
    /// </summary>
    public void
    MoveUpwards(Vector3 distance)
    {
        Stop();
        m_Position = m_Controller.ClampPosition(m_Position - Vector3.Dot(distance, m_Controller.Axis));
    }

    public void
    MoveDownwards(Vector3 distance)
    {
        MoveUpwards(distance);
    }
}
