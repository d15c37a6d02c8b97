// Stands in for the Unity engine: Mesh, MeshFilter and CombineInstance (geometry kept as arrays, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector2[] m_Uv2 = new Vector2[0];

        /// <summary>The filter this mesh was copied for when it read .mesh (Unity's instancing).</summary>
        internal MeshFilter m_Owner;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = source.m_Vertices;
            m_Triangles = source.m_Triangles;
            m_Uv = source.m_Uv;
            m_Uv2 = source.m_Uv2;
            bounds = source.bounds;
        }

        public Bounds bounds { get; set; }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = (Vector2[])value.Clone(); } }

        public void
        RecalculateBounds()
        {
            Bounds b = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Merges the meshes into this one, each moved by its matrix.</summary>
        public void
        CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null)
                {
                    continue;
                }
                int offset = vertices.Count;
                foreach (Vector3 v in c.mesh.m_Vertices) vertices.Add(c.transform.MultiplyPoint3x4(v));
                // subMeshIndex is ignored: all of each mesh's triangles are taken, whereas Unity
                // takes only the triangles of the submesh that index names.
                foreach (int t in c.mesh.m_Triangles) triangles.Add(t + offset);
                uv.AddRange(c.mesh.m_Uv);
                uv2.AddRange(c.mesh.m_Uv2);
            }
            m_Vertices = vertices.ToArray();
            m_Triangles = triangles.ToArray();
            m_Uv = uv.ToArray();
            m_Uv2 = uv2.ToArray();
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        /// <summary>Reading gives this filter its own copy of the shared mesh, once, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_SharedMesh != null && m_SharedMesh.m_Owner != this)
                {
                    m_SharedMesh = new Mesh(m_SharedMesh) { name = m_SharedMesh.name + " Instance", m_Owner = this };
                }
                return m_SharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
