/// <summary>
/// Base of the item list controllers. They observe their item containers and tell their own
/// observers how the list moves (eNotifyState) and what its touch controller does.
/// </summary>
public class BaseItemController : SubjectObserver
{
    /// <summary>
    /// Scroll states sent to observers: a scroll started, the item nearest the centre changed, a
    /// scroll came to rest, and the list came to rest exactly on an item.
    /// </summary>
    public enum eNotifyState
    {
        SCROLL_STARTED,
        ITEM_SELECTED,
        SCROLL_FINISHED,
        ITEM_SNAPPED
    }
}
