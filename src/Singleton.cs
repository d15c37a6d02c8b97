/// <summary>
/// Plain (non-component) singleton: the instance is created on first use of Instance, then
/// Initialize runs once.
/// </summary>
public class Singleton<T> where T : Singleton<T>, new()
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                // Set before Initialize, so an Initialize that reaches Instance gets this one.
                s_Instance = new T();
                s_Instance.Initialize();
            }
            return s_Instance;
        }
    }

    public static bool IsInstanceNull { get { return s_Instance == null; } }

    protected virtual void
    Initialize()
    {
    }
}
