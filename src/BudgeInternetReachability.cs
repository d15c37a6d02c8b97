// Stands in for the network (in src because it derives from the game's SingletonComponent).
using UnityEngine;

/// <summary>
/// Whether the device is online, and callbacks when that changes. There is no network probe here:
/// the services the game talks to (store, more apps) are in-process stand-ins, so the device
/// counts as online until told otherwise.
/// </summary>
public class BudgeInternetReachability : SingletonComponent<BudgeInternetReachability>
{
    public delegate void OnReacheabiltyChanged(bool isReachable);

    [SerializeField]
    protected bool m_IsInternetReachable = true;

    private OnReacheabiltyChanged m_Callbacks;

    /// <summary>
    /// Setting a new value is the device reporting a change; the callbacks hear it.
    /// </summary>
    public bool IsInternetReachable
    {
        get { return m_IsInternetReachable; }
        set
        {
            if (m_IsInternetReachable != value)
            {
                m_IsInternetReachable = value;
                if (m_Callbacks != null)
                {
                    m_Callbacks(value);
                }
            }
        }
    }

    /// <summary>
    /// A callback is held once however often it is registered.
    /// </summary>
    public void
    RegisterCallback(OnReacheabiltyChanged callback)
    {
        m_Callbacks -= callback;
        m_Callbacks += callback;
    }

    public void
    UnRegisterCallback(OnReacheabiltyChanged callback)
    {
        m_Callbacks -= callback;
    }
}
