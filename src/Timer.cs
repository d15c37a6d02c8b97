using System;
using UnityEngine;

/// <summary>
/// Countdown ticked by its owner's Update. When the time is up it stops, then calls m_OnDone
/// (which may start it again). With IsHandlingPauseManager it does not count while the
/// PauseManager is paused; Pause/Resume hold it by hand.
/// </summary>
public class Timer
{
    public delegate void OnDone();

    public OnDone m_OnDone;

    /// <summary>
    /// Called on every counting Update, before the end is checked.
    /// </summary>
    public Action m_OnUpdate;

    protected float m_StartTime;
    protected float m_ElapsedTime;
    protected bool m_IsStarted;
    protected bool m_IsPaused;

    public bool IsHandlingPauseManager { get; set; }

    public bool IsStarted { get { return m_IsStarted; } }

    public bool IsPaused { get { return m_IsPaused; } }

    /// <summary>
    /// The duration of the current (or last) run.
    /// </summary>
    public float StartTime { get { return m_StartTime; } }

    /// <summary>
    /// Part of the duration elapsed, from 0 to 1.
    /// </summary>
    public float Ratio
    {
        get { return m_StartTime > 0f ? Mathf.Clamp01(m_ElapsedTime / m_StartTime) : 1f; }
    }

    public Timer() : this(0f)
    {
    }

    public Timer(float aStartTime)
    {
        m_StartTime = aStartTime;
    }

    /// <summary>
    /// Starts from zero with the duration given at construction or by the last Start.
    /// </summary>
    public void
    Start()
    {
        m_ElapsedTime = 0f;
        m_IsPaused = false;
        m_IsStarted = true;
    }

    public void
    Start(float aStartTime)
    {
        m_StartTime = aStartTime;
        Start();
    }

    public void
    Restart()
    {
        Start();
    }

    public void
    Stop()
    {
        m_IsStarted = false;
        m_IsPaused = false;
    }

    /// <summary>
    /// Stops and clears the elapsed time.
    /// </summary>
    public void
    Reset()
    {
        Stop();
        m_ElapsedTime = 0f;
    }

    public void
    Pause()
    {
        m_IsPaused = true;
    }

    public void
    Resume()
    {
        m_IsPaused = false;
    }

    public void
    Update()
    {
        if (!m_IsStarted || m_IsPaused)
        {
            return;
        }
        if (IsHandlingPauseManager && !PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
        {
            return;
        }

        m_ElapsedTime += Time.deltaTime;
        if (m_OnUpdate != null)
        {
            m_OnUpdate();
        }

        if (m_IsStarted && m_ElapsedTime >= m_StartTime)
        {
            m_IsStarted = false;
            if (m_OnDone != null)
            {
                m_OnDone();
            }
        }
    }
}
