// Stand-in for the Swrve marketing SDK (Swrve.Messaging): a listener told when an in-app message shows and goes.
namespace Swrve.Messaging
{
    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);

        void OnShowing(SwrveMessageFormat format);

        void OnDismiss(SwrveMessageFormat format);
    }
}
