// Stands in for the Unity engine: Random, deterministic (System.Random from a fixed seed).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random(0);

        public static void InitState(int seed) { s_Random = new System.Random(seed); }

        /// <summary>A float in [0, 1].</summary>
        public static float value { get { return (float)s_Random.NextDouble(); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max); min when max is not above it.</summary>
        public static int Range(int min, int max) { return max > min ? s_Random.Next(min, max) : min; }
    }
}
