// Stands in for the Unity engine: scene loading modes, UnityEvent and the Android Java bridge (none of which does
// anything here), and immediate-mode GUI buttons pressed by touches.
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

    /// <summary>Immediate-mode GUI (EngineLoop calls OnGUI once a frame after LateUpdate): draws nothing; a button
    /// answers true when a touch ends inside its rectangle.</summary>
    public static class GUI
    {
        /// <summary>position in GUI coordinates: pixels from the screen's top left corner.</summary>
        public static bool
        Button(Rect position, string text)
        {
            foreach (Touch touch in Input.touches)
            {
                float x = touch.position.x, y = Screen.height - touch.position.y;
                if (touch.phase == TouchPhase.Ended && x >= position.x && x < position.x + position.width
                    && y >= position.y && y < position.y + position.height)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
