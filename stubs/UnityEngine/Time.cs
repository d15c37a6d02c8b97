// Stands in for the Unity engine: Time, with a fixed 1/30 s frame scaled by timeScale (EngineLoop advances it).
namespace UnityEngine
{
    public static class Time
    {
        const float k_Frame = 1f / 30f;
        static double s_Time, s_Unscaled;
        static float s_TimeScale = 1f, s_DeltaTime = k_Frame;

        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return k_Frame; } }
        public static float time { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static int frameCount { get; private set; }

        internal static void
        NextFrame()
        {
            frameCount++;
            s_DeltaTime = k_Frame * s_TimeScale;
            s_Time += s_DeltaTime;
            s_Unscaled += k_Frame;
        }

        internal static void
        Reset()
        {
            s_Time = s_Unscaled = 0;
            s_TimeScale = 1f;
            s_DeltaTime = k_Frame;
            frameCount = 0;
        }
    }
}
