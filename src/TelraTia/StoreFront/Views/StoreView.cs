namespace TelraTia.StoreFront.Views
{
    /// <summary>
    /// A store screen. It leaves through the flow's close action.
    /// </summary>
    public class StoreView : View
    {
        public const string FLOW_CLOSE_KEY = "CLOSE";
    }
}
