/// <summary>
/// Entry of the store's pack list; its id is the pack name.
/// </summary>
public class StoreFrontScrollDataItem : ScrollDataItem
{
}
