/*
 * Inspector settings for a touch handler: priority, touch swallowing, enabled state and
 * multi-touch handling.
 */
using UnityEngine;

[System.Serializable]
public class TouchHandlerParameters
{
    public bool m_SwallowsTouches;
    public TouchHandler.Priority m_Priority;

    public bool m_IsEnabled = true;
    public bool m_HandleMultipleTouch = true;

    [Tooltip("Functionality only available when HandleMultipleTouch is TRUE.")]
    public bool m_CancelPreviousTouches = true;
}
