// Stands in for the Unity engine: Transform, a real parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform(GameObject go)
        {
            m_GameObject = go;
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        /// <summary>A zero quaternion (new Quaternion()) is taken as no rotation, as Unity does.</summary>
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Dot(value, value) > 0f ? value : Quaternion.identity; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>World scale, ignoring the skew that rotated non-uniform parents would give (as Unity does).</summary>
        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Vector3
        TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3
        InverseTransformPoint(Vector3 p)
        {
            Vector3 v = (m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition;
            return Divide(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }

        public Vector3
        TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        /// <summary>The world axis-aligned box around a box given in this transform's local space.</summary>
        internal Bounds
        TransformBounds(Bounds local)
        {
            Bounds world = new Bounds(TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f);
                world.Encapsulate(TransformPoint(local.center + Vector3.Scale(corner, local.extents)));
            }
            return world;
        }

        static Vector3
        Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public void
        SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>Moves under p; keeps the world pose if worldPositionStays, else the local values.</summary>
        public void
        SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
            {
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            Link(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = p == null ? scale : Divide(scale, p.lossyScale);
            }
            EngineLoop.ActiveChanged(gameObject, was);
        }

        /// <summary>Sets the parent link alone (for clones and teardown): no pose or life-cycle change.</summary>
        internal void
        Link(Transform p)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
            }
        }

        public void
        Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void
        Rotate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(x, y, z), relativeTo);
        }

        public void
        Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }

        public void
        RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void
        LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void
        LookAt(Transform target, Vector3 worldUp)
        {
            LookAt(target.position, worldUp);
        }

        public void
        LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void
        LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        public Transform
        GetChild(int index)
        {
            // An index out of range throws the List's ArgumentOutOfRangeException here, unlike
            // Unity, which throws a UnityException saying the child is out of bounds.
            return m_Children[index];
        }

        /// <summary>A child by name, or a descendant by path "a/b".</summary>
        public Transform
        Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_Children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public bool
        IsChildOf(Transform p)
        {
            return this == p || (m_Parent != null && m_Parent.IsChildOf(p));
        }

        public IEnumerator
        GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }

        internal void
        CopyLocal(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }
    }
}
