/// <summary>
/// Layout names by screen orientation: landscape is the tablet's tray layout.
/// </summary>
public static class ORIENTATION_MODE
{
    public const GameEnums.eBuilderTrayLayoutMode LANDSCAPE = GameEnums.eBuilderTrayLayoutMode.IPAD_MODE;
}
