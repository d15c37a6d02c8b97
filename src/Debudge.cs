/*
 * Passes error and formatted messages straight to Unity's Debug log.
 */
using UnityEngine;

/// <summary>
/// Debug log helpers.
/// </summary>
public static class Debudge
{
    public static void
    LogError(string aMessage)
    {
        Debug.LogError(aMessage);
    }

    public static void
    LogFormat(string aFormat, params object[] aArgs)
    {
        // string.Format runs first, so a malformed format string throws instead of logging.
        Debug.Log(string.Format(aFormat, aArgs));
    }
}
