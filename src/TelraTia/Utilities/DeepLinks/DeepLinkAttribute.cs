using System;

namespace TelraTia.Utilities.DeepLinks
{
    /// <summary>
    /// Marks a static method of an IDeepLinkHandler as the handler of a link such as
    /// "exampleapp://SELECT_MAIN_MENU_PACK"; one method per number of parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DeepLinkAttribute : Attribute
    {
        public DeepLinkAttribute(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }
}
