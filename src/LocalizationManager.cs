/// <summary>
/// Localized texts. No string table is shipped, so a text is its key, in English.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    public string Language { get { return "EN"; } }

    public string
    GetLocalizedString(string aKey)
    {
        return aKey;
    }
}
