using System.Collections;
using UnityEngine;

namespace TelraTia.Extensions
{
    public static class CoroutineExtensions
    {
        /// <summary>
        /// Starts aRoutine on aOwner and returns the handle StopCoroutine takes. With
        /// aIsHandlingPauseManager the routine holds while the PauseManager is paused.
        /// </summary>
        public static StoppableCoroutine
        StartStoppableCoroutine(this MonoBehaviour aOwner, IEnumerator aRoutine, bool aIsHandlingPauseManager = false)
        {
            StoppableCoroutine coroutine = new StoppableCoroutine(aRoutine, aIsHandlingPauseManager);
            aOwner.StartCoroutine(coroutine);
            return coroutine;
        }
    }
}
