using UnityEngine;

public static class ColorExtensions
{
    /// <summary>
    /// The colour with its red, green and blue scaled down by the ratio (0 keeps it, 1 gives black); alpha is kept.
    /// </summary>
    public static Color
    Darken(this Color color, float ratio)
    {
        float factor = 1f - Mathf.Clamp01(ratio);
        return new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
    }
}
