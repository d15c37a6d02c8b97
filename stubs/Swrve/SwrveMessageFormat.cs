// Stand-in for the Swrve marketing SDK (Swrve.Messaging): the layout of an in-app message.
namespace Swrve.Messaging
{
    public class SwrveMessageFormat
    {
    }
}
