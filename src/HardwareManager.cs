using UnityEngine;

/// <summary>
/// Screen facts.
/// </summary>
public class HardwareManager : Singleton<HardwareManager>
{
    /// <summary>
    /// Long side over short side (4:3 gives 1.33, 16:9 gives 1.78).
    /// </summary>
    public float ScreenRatio
    {
        get { return (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height)); }
    }
}
