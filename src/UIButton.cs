using UnityEngine;

/// <summary>
/// An interface button: its sprite shows the up or down sprite, its icon shrinks while pressed,
/// and each step of a press is also told through the *Response events.
/// </summary>
public class UIButton : ButtonComponent
{
    protected const float ICON_DOWN_SCALE = 0.9f;

    public int m_UIButtonID;
    public string m_ButtonUpSpriteName = string.Empty;
    public string m_ButtonDownSpriteName = string.Empty;
    /// <summary>
    /// Icon shrunk while pressed (none if null).
    /// </summary>
    public Transform m_IconObject;

    [SerializeField]
    protected BudgeSprite m_ButtonSprite;

    protected Vector3 m_IconUpScale = Vector3.one;

    public event UIButtonResponse ButtonDownResponse;
    public event UIButtonResponse ButtonUpResponse;
    public event UIButtonResponse ButtonFiredResponse;
    public event UIButtonResponse ButtonCancelResponse;

    protected override void
    Awake()
    {
        base.Awake();
        if (m_ButtonSprite == null)
        {
            m_ButtonSprite = GetComponent<BudgeSprite>();
        }
        if (m_IconObject != null)
        {
            m_IconUpScale = m_IconObject.localScale;
        }
    }

    public override bool
    OnButtonDown()
    {
        base.OnButtonDown();
        SwitchSprite(m_ButtonDownSpriteName);
        if (m_IconObject != null)
        {
            m_IconUpScale = m_IconObject.localScale;
            m_IconObject.localScale = m_IconUpScale * ICON_DOWN_SCALE;
        }
        if (ButtonDownResponse != null)
        {
            ButtonDownResponse();
        }
        return true;
    }

    public override void
    OnButtonUp()
    {
        base.OnButtonUp();
        RefreshVisualStartState();
        if (ButtonUpResponse != null)
        {
            ButtonUpResponse();
        }
    }

    public override void
    OnButtonFire()
    {
        base.OnButtonFire();
        if (ButtonFiredResponse != null)
        {
            ButtonFiredResponse();
        }
    }

    public override void
    CancelButton()
    {
        base.CancelButton();
        RefreshVisualStartState();
        if (ButtonCancelResponse != null)
        {
            ButtonCancelResponse();
        }
    }

    /// <summary>
    /// Back to the look of a button not pressed.
    /// </summary>
    public void
    RefreshVisualStartState()
    {
        SwitchSprite(m_ButtonUpSpriteName);
        if (m_IconObject != null)
        {
            m_IconObject.localScale = m_IconUpScale;
        }
    }

    /// <summary>
    /// Shows this sprite of the button's atlas (an empty name changes nothing).
    /// </summary>
    public void
    SwitchSprite(string spriteName)
    {
        if (!string.IsNullOrEmpty(spriteName) && m_ButtonSprite != null)
        {
            m_ButtonSprite.SwitchSprite(spriteName);
        }
    }
}
