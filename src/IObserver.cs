/*
 * Observer side of ISubject: receives the notifying subject and an untyped argument.
 */
using System;

public interface IObserver
{
    void OnNotify(ISubject aSubject, object aArgs);
}
