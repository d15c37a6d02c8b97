using System.Collections.Generic;

/// <summary>
/// Keeps one of its toggle buttons on: the one that fires (by its m_UIButtonID, which is also its
/// index in the list). Observers get the id of the button turned on.
/// </summary>
public class ToggleButtonGroup : SubjectObserver
{
    public List<UIToggleButton> m_ToggleBtnList = new List<UIToggleButton>();

    protected override void
    Start()
    {
        base.Start();
        foreach (UIToggleButton button in m_ToggleBtnList)
        {
            button.RegisterObserver(this);
        }
    }

    public override void
    OnNotify(ISubject aSubject, object aArgs)
    {
        UIToggleButton button = aSubject as UIToggleButton;
        if (button != null && aArgs is ButtonComponent.ButtonState && (ButtonComponent.ButtonState)aArgs == ButtonComponent.ButtonState.ButtonFire)
        {
            SetActiveButton(button.m_UIButtonID);
            NotifyObservers(button.m_UIButtonID);
        }
    }

    public virtual void
    SetActiveButton(int btnId)
    {
        foreach (UIToggleButton button in m_ToggleBtnList)
        {
            button.SetButtonOn(button.m_UIButtonID == btnId);
        }
    }
}
