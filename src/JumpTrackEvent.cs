using UnityEngine;

/// <summary>
/// Track trigger that carries an inspector-set jump type, exposed read-only.
/// </summary>
public class JumpTrackEvent : TrackEvent
{
    [SerializeField] protected RampComponent.eJumpType m_JumpType;

    public RampComponent.eJumpType JumpType
    { 
        get { return m_JumpType; }
    }
}
