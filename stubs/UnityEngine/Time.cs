// Stands in for the Unity engine: Time, with a fixed 1/30 s frame (EngineLoop advances it).
namespace UnityEngine
{
    public static class Time
    {
        const float k_Frame = 1f / 30f;
        static double s_Time;

        public static float deltaTime { get { return k_Frame; } }
        public static float unscaledDeltaTime { get { return k_Frame; } }
        public static float time { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Time; } }
        public static int frameCount { get; private set; }

        internal static void
        NextFrame()
        {
            frameCount++;
            s_Time += k_Frame;
        }

        internal static void
        Reset()
        {
            s_Time = 0;
            frameCount = 0;
        }
    }
}
