namespace TelraTia.Utilities.DeepLinks
{
    /// <summary>
    /// A class whose static methods marked [DeepLink(uri)] handle that link (see DeepLinkRouter.Open).
    /// </summary>
    public interface IDeepLinkHandler
    {
    }
}
