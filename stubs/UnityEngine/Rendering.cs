// Stands in for the Unity engine: renderers, which hold their materials and settings and draw nothing.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Renderer : Component
    {
        private Material[] m_SharedMaterials = { new Material((Shader)null) { name = "Default-Material" } };
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { m_SharedMaterials = new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        /// <summary>Reading gives this renderer its own copy of the shared material, once, as in Unity.</summary>
        public Material material
        {
            get { return materials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] m = (Material[])m_SharedMaterials.Clone();
                for (int i = 0; i < m.Length; i++)
                {
                    if (m[i] != null && m[i].m_Owner != this)
                    {
                        m[i] = new Material(m[i]) { name = m[i].name + " (Instance)", m_Owner = this };
                    }
                }
                m_SharedMaterials = m;
                return (Material[])m.Clone();
            }
            set { sharedMaterials = value; }
        }

        /// <summary>World bounds of the mesh in the MeshFilter beside it; empty at the position without one.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter == null || filter.sharedMesh == null ? new Bounds(transform.position, Vector3.zero)
                    : transform.TransformBounds(filter.sharedMesh.bounds);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        /// <summary>Removes the trail's points; nothing is drawn, so nothing to do.</summary>
        public void
        Clear()
        {
        }
    }
}
