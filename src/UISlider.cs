using UnityEngine;

/// <summary>
/// A slider's position, 0 to 1; observers are told when it changes.
/// </summary>
public class UISlider : Subject
{
    [SerializeField]
    protected float m_Ratio;

    public float Ratio
    {
        get { return m_Ratio; }
        set
        {
            m_Ratio = Mathf.Clamp01(value);
            NotifyObservers(m_Ratio);
        }
    }
}
