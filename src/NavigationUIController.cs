/*
 * An observer whose Initialize, ActivateUI and DeactivateUI do nothing; notifications go straight
 * to SubjectObserver's handling.
 */
using UnityEngine;

public class NavigationUIController: SubjectObserver
{
    public void Initialize()
    {
        
    }

    public void ActivateUI()
    {
        
    }

    public void DeactivateUI()
    {
        
    }

    public override void OnNotify(ISubject subject, object args)
    {
        base.OnNotify(subject, args);
    }
    
}
