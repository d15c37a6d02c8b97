using UnityEngine;

/// <summary>
/// Component singleton: the component registers itself in Awake and runs Initialize. Instance
/// makes a GameObject holding one when none is registered; IsInstanceNull asks without making one.
/// </summary>
public class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T>
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                // Awake registers the new component.
                new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// True while no live instance is registered (a destroyed one counts as none).
    /// </summary>
    public static bool IsInstanceNull { get { return s_Instance == null; } }

    protected virtual void
    Awake()
    {
        s_Instance = (T)this;
        Initialize();
    }

    protected virtual void
    Initialize()
    {
    }

    protected virtual void
    OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }
}
