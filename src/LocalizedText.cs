using UnityEngine;

/// <summary>
/// A text shown in the player's language: the string of its localization key.
/// </summary>
public class LocalizedText : BoundedText
{
    [SerializeField]
    protected string m_LocalizationKey = string.Empty;

    protected void
    Start()
    {
        RefreshText();
    }

    /// <summary>
    /// Looks the key up again (after a change of language).
    /// </summary>
    public void
    RefreshText()
    {
        if (!string.IsNullOrEmpty(m_LocalizationKey))
        {
            UpdateText(LocalizationManager.Instance.GetLocalizedString(m_LocalizationKey));
        }
    }
}
