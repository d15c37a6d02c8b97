// Stands in for the Unity engine: Input, the touch screen and the keys; the host or a test queues touches and key
// presses for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>The keys the game reads (Android's back button comes as Escape).</summary>
    public enum KeyCode
    {
        Escape = 27
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static List<Touch> s_Queued = new List<Touch>();
        static Touch[] s_Touches = new Touch[0];
        static Dictionary<int, Vector2> s_LastPositions = new Dictionary<int, Vector2>();
        static List<KeyCode> s_QueuedKeys = new List<KeyCode>();
        static List<KeyCode> s_KeysDown = new List<KeyCode>();

        /// <summary>A touch seen by touches/touchCount during the next EngineLoop.Step only.</summary>
        public static void
        QueueTouch(int fingerId, Vector2 screenPosition, TouchPhase phase)
        {
            Vector2 last;
            Vector2 delta = phase != TouchPhase.Began && s_LastPositions.TryGetValue(fingerId, out last) ? screenPosition - last : Vector2.zero;
            s_LastPositions[fingerId] = screenPosition;
            s_Queued.Add(new Touch { fingerId = fingerId, position = screenPosition, deltaPosition = delta, phase = phase, tapCount = 1 });
        }

        /// <summary>A key pressed during the next EngineLoop.Step only.</summary>
        public static void
        QueueKey(KeyCode key)
        {
            s_QueuedKeys.Add(key);
        }

        public static bool
        GetKeyDown(KeyCode key)
        {
            return s_KeysDown.Contains(key);
        }

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static int touchCount { get { return s_Touches.Length; } }

        /// <summary>Where the first touch of the latest frame that had one was (the mouse follows touch 0).</summary>
        public static Vector3 mousePosition { get; private set; }

        public static bool
        GetMouseButton(int button)
        {
            return button == 0 && s_Touches.Length > 0 && s_Touches[0].phase != TouchPhase.Ended && s_Touches[0].phase != TouchPhase.Canceled;
        }

        internal static void
        NextFrame()
        {
            s_Touches = s_Queued.ToArray();
            s_Queued.Clear();
            s_KeysDown = new List<KeyCode>(s_QueuedKeys);
            s_QueuedKeys.Clear();
            if (s_Touches.Length > 0)
            {
                mousePosition = s_Touches[0].position;
            }
        }

        internal static void
        Reset()
        {
            s_Queued.Clear();
            s_Touches = new Touch[0];
            s_LastPositions.Clear();
            s_QueuedKeys.Clear();
            s_KeysDown.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
