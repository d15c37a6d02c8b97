// Stand-in for the Swrve marketing SDK: the scene component holding the SDK.
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    private static SwrveComponent s_Instance;

    public SwrveSDK SDK = new SwrveSDK();

    public static SwrveComponent Instance
    {
        get
        {
            if (s_Instance == null) s_Instance = new GameObject("SwrveComponent").AddComponent<SwrveComponent>();
            return s_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return s_Instance == null; }
    }

    protected void
    Awake()
    {
        if (s_Instance == null) s_Instance = this;
    }
}
