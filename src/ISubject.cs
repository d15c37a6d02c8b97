/*
 * Subject side of the observer pair; NotifyObservers passes null when no args are given.
 */
using System;

public interface ISubject
{
    void RegisterObserver(IObserver aObserver);
    void UnregisterObserver(IObserver aObserver);
    void NotifyObservers(object args = null);
}
