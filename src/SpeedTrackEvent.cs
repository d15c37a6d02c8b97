/*
 * Track trigger that exposes an inspector-set target speed factor (default 1) and smoothing time
 * (default 0.3) read-only.
 */
using UnityEngine;

public class SpeedTrackEvent : TrackEvent
{
    [SerializeField] protected float m_TargetSpeedFactor = 1f;
    [SerializeField] protected float m_SmoothTime = 0.3f;

    public float TargetSpeedFactor
    {
        get { return m_TargetSpeedFactor; }
    }

    public float SmoothTime
    {
        get { return m_SmoothTime; }
    }
}
