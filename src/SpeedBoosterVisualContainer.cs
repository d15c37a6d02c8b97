using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a speed booster's loaded visuals: the arrow that turns to the passing train and the
/// parts that spin when it is boosted.
/// </summary>
public class SpeedBoosterVisualContainer : MonoBehaviour
{
    [SerializeField]
    protected DirectedVisuals m_DirectedVisualElement;

    [SerializeField]
    protected List<RotatingVisualElement> m_RotatingVisualElements = new List<RotatingVisualElement>();

    public DirectedVisuals DirectedVisualElement
    {
        get { return m_DirectedVisualElement; }
    }

    public List<RotatingVisualElement> RotatingVisualElements
    {
        get { return m_RotatingVisualElements; }
    }
}
