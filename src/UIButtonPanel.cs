using UnityEngine;

/// <summary>
/// UIPanel that holds the UIButton for animatable buttons.
/// No animation logic should be required here. The buttons
/// can take care of that stuff.
/// </summary>
public class UIButtonPanel : UIPanel 
{
    [UnityEngine.SerializeField]
    protected UIButton m_UIButton;

    [SerializeField]
    protected UIToggleButton m_UIToggleButton;

    /// <summary>
    /// UIButton.
    /// </summary>
    public UIButton UIButton
    {
        get
        {
            return m_UIButton;
        }
    }

    /// <summary>
    /// UIToggleButton.
    /// </summary>
    public UIToggleButton UIToggleButton
    {
        get
        {
            return m_UIToggleButton;
        }
    }

    /// <summary>
    /// Enables whichever button is assigned; either reference may be left empty.
    /// </summary>
    public override void Show(bool playSFX = true, bool canPause = true)
    {
        base.Show(playSFX, canPause);
        if (m_UIButton != null)
        {
            m_UIButton.SetEnabled(true);
        }

        if (m_UIToggleButton != null)
        {
            m_UIToggleButton.SetActive(true);
        }
    }

    /// <summary>
    /// Besides disabling the button, CancelButton is called so no press stays in progress while the
    /// panel is hidden.
    /// </summary>
    public override void Hide(float duration, bool playSFX = true, bool canPause = true)
    {
        base.Hide(duration, playSFX, canPause);
        if (m_UIButton != null)
        {
            m_UIButton.SetEnabled(false);
            m_UIButton.CancelButton();
        }

        if (m_UIToggleButton != null)
        {
            m_UIToggleButton.SetActive(false);
        }
    }
}
