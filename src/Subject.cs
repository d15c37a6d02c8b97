using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that keeps a list of observers and hands each notification to all of them.
/// </summary>
public class Subject : MonoBehaviour, ISubject
{
    protected List<IObserver> m_ObserverList = new List<IObserver>();

    /// <summary>
    /// An observer already in the list is not added twice.
    /// </summary>
    public virtual void
    RegisterObserver(IObserver aObserver)
    {
        if (aObserver != null && !m_ObserverList.Contains(aObserver))
        {
            m_ObserverList.Add(aObserver);
        }
    }

    public virtual void
    UnregisterObserver(IObserver aObserver)
    {
        m_ObserverList.Remove(aObserver);
    }

    /// <summary>
    /// Goes over a copy of the list, so observers may register or unregister while notified;
    /// destroyed observers are skipped.
    /// </summary>
    public virtual void
    NotifyObservers(object args = null)
    {
        foreach (IObserver observer in m_ObserverList.ToArray())
        {
            Object unityObject = observer as Object;
            if (observer == null || (!ReferenceEquals(unityObject, null) && unityObject == null))
            {
                continue;
            }
            observer.OnNotify(this, args);
        }
    }

    protected virtual void
    OnDestroy()
    {
        m_ObserverList.Clear();
    }
}
