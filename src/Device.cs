/// <summary>
/// Device layout values.
/// </summary>
public class Device
{
    /// <summary>
    /// Tray layout: Horizontal is the tablet layout (its value equals eBuilderTrayLayoutMode.IPAD_MODE).
    /// </summary>
    public enum ETrayLayoutOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
