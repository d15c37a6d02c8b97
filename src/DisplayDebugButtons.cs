/// <summary>
/// Switch for the developer debug buttons; off in the game.
/// </summary>
public static class DisplayDebugButtons
{
    public static bool DisplayDebugButton = false;
}
