/// <summary>
/// A button that stays on (showing its down sprite) until turned off; its ToggleButtonGroup turns
/// it on when it fires and turns the others off.
/// </summary>
public class UIToggleButton : UIButton
{
    protected bool m_IsOn;

    public virtual void
    SetButtonOn(bool buttonOn)
    {
        m_IsOn = buttonOn;
        if (buttonOn)
        {
            SwitchSprite(m_ButtonDownSpriteName);
        }
        else
        {
            RefreshVisualStartState();
        }
    }

    public override void
    OnButtonUp()
    {
        base.OnButtonUp();
        if (m_IsOn)
        {
            SwitchSprite(m_ButtonDownSpriteName);
        }
    }
}
