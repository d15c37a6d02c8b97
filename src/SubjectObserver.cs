/// <summary>
/// Component that is both a subject and an observer; the base of most gameplay components.
/// </summary>
public class SubjectObserver : Subject, IObserver
{
    protected virtual void
    Start()
    {
    }

    public virtual void
    OnNotify(ISubject aSubject, object aArgs)
    {
    }
}
