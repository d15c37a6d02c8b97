using UnityEngine;

/// <summary>
/// A button pressed by touch: a touch starting on it presses it (OnButtonDown), one leaving it
/// cancels the press, one ending on it releases (OnButtonUp) and fires it (OnButtonFire). Each
/// change of State is sent to its observers. It is touched on its collider.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class ButtonComponent : Subject, ITouchable
{
    public enum ButtonState
    {
        ButtonUp,
        ButtonDown,
        ButtonFire,
        ButtonCancel
    }

    [SerializeField]
    protected TouchHandler.Priority m_Priority = TouchHandler.Priority.Interface1;

    protected ButtonState m_State = ButtonState.ButtonUp;
    protected TouchableComponent m_TouchableComponent;

    public ButtonState State { get { return m_State; } }

    public TouchHandler TouchHandler { get { return m_TouchableComponent.getTouchHandler(); } }

    protected virtual void
    Awake()
    {
        m_TouchableComponent = new TouchableComponent(this);
        m_TouchableComponent.getTouchHandler().m_swallowsTouches = true;
        m_TouchableComponent.RegisterTouchComponent(m_Priority);
    }

    protected override void
    OnDestroy()
    {
        base.OnDestroy();
        if (m_TouchableComponent != null)
        {
            m_TouchableComponent.UnregisterTouchComponent();
        }
    }

    /// <summary>
    /// Whether touches reach the button.
    /// </summary>
    public void
    SetEnabled(bool isEnabled)
    {
        TouchHandler.m_IsEnabled = isEnabled;
    }

    public void
    SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Presses the button; false if it does not take the touch.
    /// </summary>
    public virtual bool
    OnButtonDown()
    {
        SetState(ButtonState.ButtonDown);
        return true;
    }

    public virtual void
    OnButtonUp()
    {
        SetState(ButtonState.ButtonUp);
    }

    public virtual void
    OnButtonFire()
    {
        SetState(ButtonState.ButtonFire);
    }

    /// <summary>
    /// Drops a press without firing.
    /// </summary>
    public virtual void
    CancelButton()
    {
        SetState(ButtonState.ButtonCancel);
    }

    protected void
    SetState(ButtonState state)
    {
        m_State = state;
        NotifyObservers(state);
    }

    public bool
    OnTouchBegan(TouchEvent evt)
    {
        return OnButtonDown();
    }

    public void
    OnTouchMoved(TouchEvent evt)
    {
        if (m_State == ButtonState.ButtonDown && !TouchHandler.IsUnderFinger(evt.position))
        {
            CancelButton();
        }
    }

    public void
    OnTouchEnded(TouchEvent evt)
    {
        if (m_State == ButtonState.ButtonDown)
        {
            OnButtonUp();
            if (evt.phase == TouchPhase.Ended)
            {
                OnButtonFire();
            }
        }
    }
}
