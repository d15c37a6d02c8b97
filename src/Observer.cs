using UnityEngine;

/// <summary>
/// Component base for classes that only observe subjects.
/// </summary>
public class Observer : MonoBehaviour, IObserver
{
    protected virtual void
    Start()
    {
    }

    public virtual void
    OnNotify(ISubject aSubject, object aArgs)
    {
    }

    protected virtual void
    OnDestroy()
    {
    }
}
