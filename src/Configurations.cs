/// <summary>
/// Reaches the settings configurations by the short name Configurations.UserPreferences.
/// </summary>
public static class Configurations
{
    public class UserPreferences : TelraTia.Settings.Configurations.UserPreferences
    {
    }
}
