using UnityEngine;

/// <summary>
/// A text shown by this object's TextMesh.
/// </summary>
public class BoundedText : MonoBehaviour
{
    [SerializeField]
    protected TextMesh m_TextMesh;
    [SerializeField]
    protected string m_Text = string.Empty;

    public string CurrentText { get { return m_Text; } }

    public virtual void
    UpdateText(string text)
    {
        m_Text = text ?? string.Empty;
        ForceRefresh();
    }

    /// <summary>
    /// Shows the current text again.
    /// </summary>
    public void
    ForceRefresh()
    {
        if (m_TextMesh == null)
        {
            m_TextMesh = GetComponent<TextMesh>();
        }
        if (m_TextMesh != null)
        {
            m_TextMesh.text = m_Text;
        }
    }
}
