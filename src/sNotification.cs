/// <summary>
/// What a subject sends its observers: a key naming the event and its arguments.
/// </summary>
public class sNotification
{
    public string Key;
    public object[] args;

    public sNotification()
    {
    }

    public sNotification(string aKey, params object[] aArgs)
    {
        Key = aKey;
        args = aArgs;
    }
}
