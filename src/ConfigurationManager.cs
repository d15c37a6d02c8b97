// Stands in for the remote configuration service (in src because it derives from the game's Singleton).
/// <summary>
/// Remote configuration values. The remote service can't be reached here, so each value is the
/// default its caller passes.
/// </summary>
public class ConfigurationManager : Singleton<ConfigurationManager>
{
    public bool
    GetBoolValue(string aKey, bool aDefaultValue)
    {
        return aDefaultValue;
    }

    public int
    GetIntValue(string aKey, int aDefaultValue)
    {
        return aDefaultValue;
    }

    public float
    GetFloatValue(string aKey, float aDefaultValue)
    {
        return aDefaultValue;
    }

    public string
    GetStringValue(string aKey, string aDefaultValue)
    {
        return aDefaultValue;
    }
}
