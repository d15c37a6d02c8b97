using UnityEngine;

/// <summary>
/// Runs and pauses the AR session. The AR plug-ins here always track (a floor plane at y = 0), so
/// AR counts as supported; pausing turns the AR camera off.
/// </summary>
public class BravoVik : SingletonComponent<BravoVik>
{
    [SerializeField]
    protected bool m_IsSupported = true;

    public bool IsSupported
    {
        get { return m_IsSupported; }
    }

    public void
    Pause()
    {
        SingletonComponent<BudgeARCore>.Instance.Camera.enabled = false;
    }

    public void
    Resume()
    {
        SingletonComponent<BudgeARCore>.Instance.Camera.enabled = true;
    }
}
