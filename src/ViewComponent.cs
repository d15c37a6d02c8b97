using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of a View that follows its life cycle: the View it sits under calls these.
/// </summary>
public class ViewComponent : MonoBehaviour
{
    public virtual void
    OnViewLoaded(Dictionary<string, object> parameters)
    {
    }

    public virtual void
    GainFocus(Dictionary<string, object> parameters)
    {
    }

    public virtual void
    OnViewClosed()
    {
    }
}
