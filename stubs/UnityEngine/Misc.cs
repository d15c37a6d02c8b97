// Stands in for the Unity engine: scene loading modes, UnityEvent, the Android Java bridge and immediate-mode GUI
// (none of which does anything here).
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}

namespace UnityEngine.Events
{
    /// <summary>Its listeners would come from the inspector, which isn't had: Invoke reaches no one.</summary>
    [Serializable]
    public abstract class UnityEvent<T0>
    {
        public void
        Invoke(T0 arg0)
        {
        }
    }
}

namespace UnityEngine
{
    /// <summary>The Android Java bridge: calls reach nothing.</summary>
    public class AndroidJavaClass
    {
        public AndroidJavaClass(string className)
        {
        }

        public void CallStatic(string methodName, params object[] args) { }
    }

    /// <summary>Immediate-mode GUI: OnGUI is never called, so no button is ever pressed.</summary>
    public static class GUI
    {
        public static bool
        Button(Rect position, string text)
        {
            return false;
        }
    }
}
