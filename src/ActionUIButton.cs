using UnityEngine;

/// <summary>
/// A UIButton whose icon is a sprite of its own.
/// </summary>
public class ActionUIButton : UIButton
{
    public void
    SwitchIconSprite(string spriteName)
    {
        BudgeSprite icon = m_IconObject != null ? m_IconObject.GetComponent<BudgeSprite>() : null;
        if (!string.IsNullOrEmpty(spriteName) && icon != null)
        {
            icon.SwitchSprite(spriteName);
        }
    }
}
