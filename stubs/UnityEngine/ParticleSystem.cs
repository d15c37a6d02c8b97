// Stands in for the Unity engine: ParticleSystem, which keeps its settings and play state and simulates nothing.
// Its modules are structs that write through to the system, as in Unity.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        MeshRenderer = 13
    }

    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private Particle[] m_Particles = new Particle[0];
        private MinMaxGradient m_StartColor = Color.white;
        private MinMaxCurve m_StartDelay = 0f;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_RateOverTime = 10f;
        private Burst[] m_Bursts = new Burst[0];
        private bool m_ShapeEnabled = true;
        private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        private Mesh m_ShapeMesh;
        private MeshRenderer m_ShapeMeshRenderer;
        private float m_ShapeRadius = 1f;
        private Vector3 m_RotationMultiplier;

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Burst
        {
            public Burst(float time, short count) { this.time = time; this.count = count; }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public MinMaxCurve startDelay { get { return m_System.m_StartDelay; } set { m_System.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public void SetBursts(Burst[] bursts) { m_System.m_Bursts = (Burst[])bursts.Clone(); }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_ShapeEnabled; } set { m_System.m_ShapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return m_System.m_ShapeType; } set { m_System.m_ShapeType = value; } }
            public Mesh mesh { get { return m_System.m_ShapeMesh; } set { m_System.m_ShapeMesh = value; } }
            public MeshRenderer meshRenderer { get { return m_System.m_ShapeMeshRenderer; } set { m_System.m_ShapeMeshRenderer = value; } }
            public float radius { get { return m_System.m_ShapeRadius; } set { m_System.m_ShapeRadius = value; } }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly ParticleSystem m_System;
            internal RotationOverLifetimeModule(ParticleSystem system) { m_System = system; }
            public float xMultiplier { get { return m_System.m_RotationMultiplier.x; } set { m_System.m_RotationMultiplier.x = value; } }
            public float yMultiplier { get { return m_System.m_RotationMultiplier.y; } set { m_System.m_RotationMultiplier.y = value; } }
            public float zMultiplier { get { return m_System.m_RotationMultiplier.z; } set { m_System.m_RotationMultiplier.z = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(this); } }

        /// <summary>Unity's old name for emission.rateOverTime's constant.</summary>
        public float emissionRate { get { return m_RateOverTime.constant; } set { m_RateOverTime = value; } }

        /// <summary>
        /// Only a stored value here: nothing advances it while the system plays, unlike Unity, and
        /// only Stop sets it back to zero.
        /// </summary>
        public float time { get; set; }
        public bool isPlaying { get { return m_Playing; } }
        public int particleCount { get { return m_Particles.Length; } }

        public void
        Play(bool withChildren = true)
        {
            // Play only sets the flag: unlike Unity, no particles are emitted from rateOverTime or
            // bursts, so particleCount changes only through SetParticles, Clear or a clearing
            // Stop.
            m_Playing = true;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void
        Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            m_Playing = false;
            time = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                // With StopEmitting the particles are never aged or removed, unlike Unity, where
                // they die after their lifetime, so IsAlive stays true until Clear or a clearing
                // Stop.
                m_Particles = new Particle[0];
            }
            ForChildren(withChildren, p => p.Stop(false, stopBehavior));
        }

        public void
        Clear(bool withChildren = true)
        {
            m_Particles = new Particle[0];
            ForChildren(withChildren, p => p.Clear(false));
        }

        /// <summary>Alive while playing or while it still holds particles.</summary>
        public bool
        IsAlive(bool withChildren = true)
        {
            if (m_Playing || m_Particles.Length > 0)
            {
                return true;
            }
            bool alive = false;
            ForChildren(withChildren, p => alive |= p.IsAlive(false));
            return alive;
        }

        public int
        GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, m_Particles.Length);
            System.Array.Copy(m_Particles, particles, count);
            return count;
        }

        public void
        SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[System.Math.Min(size, particles.Length)];
            System.Array.Copy(particles, m_Particles, m_Particles.Length);
        }

        private void
        ForChildren(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child != this)
                {
                    action(child);
                }
            }
        }
    }
}
