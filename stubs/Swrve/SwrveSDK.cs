// Stand-in for the Swrve marketing SDK: the SDK object; no message is ever shown.
public class SwrveSDK
{
    public bool
    IsMessageDisplaying()
    {
        return false;
    }
}
