using System.Collections.Generic;

/// <summary>
/// Game pause (popups over the game): a single flag, not a count, so one Resume ends any number
/// of Pause calls. Registered IPausables (through PausableComponent) hear each change.
/// </summary>
public class PauseManager : SingletonComponent<PauseManager>
{
    protected bool m_IsPaused;
    protected List<IPausable> m_Pausables = new List<IPausable>();

    public bool IsPaused { get { return m_IsPaused; } }

    public void
    Pause()
    {
        if (m_IsPaused)
        {
            return;
        }
        m_IsPaused = true;
        foreach (IPausable pausable in m_Pausables.ToArray())
        {
            pausable.OnPause();
        }
    }

    public void
    Resume()
    {
        if (!m_IsPaused)
        {
            return;
        }
        m_IsPaused = false;
        foreach (IPausable pausable in m_Pausables.ToArray())
        {
            pausable.OnResume();
        }
    }

    public void
    Register(IPausable aPausable)
    {
        if (!m_Pausables.Contains(aPausable))
        {
            m_Pausables.Add(aPausable);
        }
    }

    public void
    Unregister(IPausable aPausable)
    {
        m_Pausables.Remove(aPausable);
    }
}
