// Stands in for the Unity engine: scene loading modes, UnityEvent, the Android Java bridge and immediate-mode GUI
// (none of which does anything here).
using System;
using System.Collections.Generic;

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
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }

        public void
        Invoke()
        {
            foreach (UnityAction a in m_Listeners.ToArray())
            {
                a();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
        public void RemoveAllListeners() { m_Listeners.Clear(); }

        public void
        Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in m_Listeners.ToArray())
            {
                a(arg0);
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>The Android Java bridge: calls reach nothing.</summary>
    public class AndroidJavaClass : IDisposable
    {
        public AndroidJavaClass(string className)
        {
        }

        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void Dispose() { }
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
