/// <summary>
/// Timing shared with the main menu's builder-mode scroller, which the store's camera moves match.
/// </summary>
public static class BuilderModeView
{
    public const float SCROLLER_SPEED = 0.75f;
}
