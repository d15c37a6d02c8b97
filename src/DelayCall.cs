using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Calls an action later, from coroutines run by one DelayCall object made on first use.
/// </summary>
public class DelayCall : MonoBehaviour
{
    private static DelayCall s_Runner;

    private static DelayCall Runner
    {
        get
        {
            if (s_Runner == null)
            {
                s_Runner = new GameObject("DelayCall").AddComponent<DelayCall>();
            }
            return s_Runner;
        }
    }

    /// <summary>
    /// Calls aAction during the next frame.
    /// </summary>
    public static void
    ByOneFrame(Action aAction)
    {
        Runner.StartCoroutine(CallAfter(null, aAction));
    }

    public static void
    BySeconds(float aSeconds, Action aAction)
    {
        Runner.StartCoroutine(CallAfter(new WaitForSeconds(aSeconds), aAction));
    }

    private static IEnumerator
    CallAfter(object aWait, Action aAction)
    {
        yield return aWait;
        aAction();
    }
}
