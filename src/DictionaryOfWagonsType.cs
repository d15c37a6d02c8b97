/// <summary>
/// The wagon-type table that DictionaryOfWagonsConfigs names in its messages; it holds nothing.
/// </summary>
public class DictionaryOfWagonsType
{
}
