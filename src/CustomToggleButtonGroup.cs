using System;
using System.Collections.Generic;

/// Used to override ToggleButtonGroup to prevent toggling until Blink FTUX
/// Only Researchers should be using the CustomButtonGroup class
public class CustomToggleButtonGroup : ToggleButtonGroup
{
    public const string BUTTON_FIRE_KEY = "ButtonFireKey";
    
    /// <summary>
    /// An empty list blocks every button, so the selection stays on the last pressed ID.
    /// </summary>
    public List<int> InteractableButtonIds { get { return m_InteractableButtonIds; } set { m_InteractableButtonIds = value; } }
    private List<int> m_InteractableButtonIds = new List<int>();
    
    private int m_PressedButtonId;

    public int PressedButtonId
    {
        get { return m_PressedButtonId; }
    }
    
    /// <summary>
    /// Only fire events from CustomUIToggleButton are handled; other states and subjects are
    /// ignored.
    /// </summary>
    public override void OnNotify(ISubject aSubject, object aArgs)
    {
        if (aSubject is CustomUIToggleButton &&
            (ButtonComponent.ButtonState) aArgs == ButtonComponent.ButtonState.ButtonFire)
        {
            CustomUIToggleButton toggleBtn = aSubject as CustomUIToggleButton;
            
            // Check if toggling isn't allowed.
            if (!m_InteractableButtonIds.Contains(toggleBtn.m_UIButtonID))
            {
                SetActiveButton(m_PressedButtonId);
                return;
            }

            // Only the active button is on, all others are off.
            SetActiveButton(toggleBtn.m_UIButtonID);

            // Observers are responsible for handling the fired button.
            NotifyObservers(new sNotification(BUTTON_FIRE_KEY, toggleBtn.m_UIButtonID));
        }
    }

    public override void SetActiveButton(int btnId)
    {
        // The ID is recorded before the base call so a rejected press can restore it later.
        m_PressedButtonId = btnId;
        
        base.SetActiveButton(btnId);
    }

    /// <summary>
    /// Displays highlight as black overlay on UI button icon
    /// </summary>
    public void ShowHighlight(int btnId, bool visible = true)
    {
        // Indexes the base list directly; btnId must be in range.
        m_ToggleBtnList[btnId].SetButtonOn(visible);
    }
}
