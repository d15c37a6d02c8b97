/*
 * Draws an underline under a TextMesh with a two-point LineRenderer, set up in Start and redrawn
 * when the text string changes. The check stops while the game is paused and catches up
 * afterwards.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(TextMesh))]
public class UnderlineText : MonoBehaviour
{
    #region Variables
    public Color m_LineColor;
    public float m_SpaceBetweenLineAndText;
    public float m_LineWidth;

    TextMesh m_Text;
    string m_CurrentText;
    LineRenderer m_LineRenderer;
    #endregion

    #region Core
    void Start()
    {
        m_Text = GetComponent<TextMesh>();
        m_LineRenderer = GetComponent<LineRenderer>();
        m_LineRenderer.material = new Material(Shader.Find("TelraTia/Unlit Transparent"));
        m_CurrentText = m_Text.text;
        SetLine();
    }

    void Update()
    {
        if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        if (m_CurrentText != m_Text.text)
        {
            m_CurrentText = m_Text.text;
            SetLine();
        }
    }
    #endregion

    #region Interface
    void SetLine()
    {
        m_LineRenderer.positionCount = 2;
        m_LineRenderer.material.color = m_LineColor;
        m_LineRenderer.startWidth = m_LineWidth;
        m_LineRenderer.endWidth = m_LineWidth;
        m_LineRenderer.useWorldSpace = false;

        Vector3 minBounds = m_Text.GetComponent<Renderer>().bounds.min;
        minBounds.y -= m_SpaceBetweenLineAndText;

        Vector3 maxBounds = m_Text.GetComponent<Renderer>().bounds.max;
        // Both ends sit the gap below the bottom edge: bounds with y from 0 to 2 and a gap of 0.1
        // give min.y = -0.1 and max.y = 2 - (2 + 0.1) = -0.1.
        maxBounds.y -= m_Text.GetComponent<Renderer>().bounds.size.y + m_SpaceBetweenLineAndText;

        // Converted to the text's local space because the line is drawn in local coordinates.
        m_LineRenderer.SetPosition(0, m_Text.transform.InverseTransformPoint(minBounds));
        m_LineRenderer.SetPosition(1, m_Text.transform.InverseTransformPoint(maxBounds));
    }
    #endregion
}
