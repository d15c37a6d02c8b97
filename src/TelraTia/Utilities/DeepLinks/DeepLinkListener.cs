using UnityEngine;

namespace TelraTia.Utilities.DeepLinks
{
    /// <summary>
    /// Hears each link the app is opened with while it runs and routes it to its handler.
    /// </summary>
    public class DeepLinkListener : MonoBehaviour
    {
        protected void
        Awake()
        {
            Application.deepLinkActivated += OnDeepLinkActivated;
        }

        protected void
        OnDestroy()
        {
            Application.deepLinkActivated -= OnDeepLinkActivated;
        }

        protected void
        OnDeepLinkActivated(string url)
        {
            DeepLinkRouter.Open(url);
        }
    }
}
