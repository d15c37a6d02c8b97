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

        public static Vector2
        insideUnitCircle
        {
            get { Vector2 v; do { v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f); return v; }
        }

        public static Vector3
        insideUnitSphere
        {
            get { Vector3 v; do { v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); } while (v.sqrMagnitude > 1f); return v; }
        }

        public static Vector3
        onUnitSphere
        {
            get { Vector3 v; do { v = insideUnitSphere; } while (v.sqrMagnitude < 1e-4f); return v.normalized; }
        }
    }
}
