// Stands in for the Unity engine: colliders, rigid bodies as value holders, Physics ray casts that hit enabled
// BoxColliders on active objects by ray/box maths, and trigger messages from overlapping boxes (nothing is simulated).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal virtual bool
        Raycast(Ray ray, float inflate, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The world axis-aligned box around the oriented box.</summary>
        public override Bounds bounds { get { return transform.TransformBounds(new Bounds(center, size)); } }

        /// <summary>Whether the two boxes, as they lie turned in the world, overlap: no axis among their edges and
        /// the edges' cross products separates their corners.</summary>
        internal bool
        Overlaps(BoxCollider other)
        {
            Vector3[] a = Corners(), b = other.Corners();
            List<Vector3> axes = new List<Vector3> { a[1] - a[0], a[2] - a[0], a[4] - a[0], b[1] - b[0], b[2] - b[0], b[4] - b[0] };
            for (int i = 0; i < 9; i++)
            {
                axes.Add(Vector3.Cross(axes[i / 3], axes[3 + i % 3]));
            }
            return axes.TrueForAll(axis => a.Max(p => Vector3.Dot(p, axis)) >= b.Min(p => Vector3.Dot(p, axis))
                && b.Max(p => Vector3.Dot(p, axis)) >= a.Min(p => Vector3.Dot(p, axis)));
        }

        Vector3[]
        Corners()
        {
            return Enumerable.Range(0, 8).Select(i => transform.TransformPoint(center
                + Vector3.Scale(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, (i >> 2) - 0.5f), size))).ToArray();
        }

        /// <summary>Slab test in the box's local space (the box grown by inflate world units for sphere casts); a ray
        /// starting inside the box misses it, as in Unity.</summary>
        internal override bool
        Raycast(Ray ray, float inflate, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 scale = transform.lossyScale;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] * 0.5f + (scale[i] == 0f ? 0f : inflate / Math.Abs(scale[i]));
                float lo = center[i] - half, hi = center[i] + half;
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo || o[i] > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMax < Math.Max(tMin, 0f) || (tMin < 0f && inflate == 0f))
            {
                return false;
            }
            distance = Math.Max(tMin, 0f);
            return true;
        }
    }

    /// <summary>Stands in for a 2D collider: holds its enabled flag.</summary>
    public class Collider2D : Behaviour
    {
    }

    /// <summary>Holds a body's values; forces change the velocity at once; nothing moves it, so it is always asleep.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void
        AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force
                    : mode == ForceMode.Force ? force * Time.deltaTime / mass : force * Time.deltaTime;
            }
        }

        public void
        AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public bool
        IsSleeping()
        {
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool
        Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray, out RaycastHit hit, maxDistance, layerMask);
        }

        /// <summary>The nearest hit on an enabled BoxCollider of an active object in the layer mask.</summary>
        public static bool
        Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = Cast(ray, 0f, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool
        Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>A ray cast against the boxes grown by the radius.</summary>
        public static RaycastHit[]
        SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(new Ray(origin, direction), radius, maxDistance, layerMask);
        }

        static Dictionary<(int, int), (Collider, Collider)> s_Touching = new Dictionary<(int, int), (Collider, Collider)>();

        /// <summary>Once a frame (from EngineLoop): a pair of enabled colliders on active objects, one a trigger and at
        /// least one moved by a Rigidbody (not both by the same one), gets OnTriggerEnter when their boxes, as turned in
        /// the world, start to overlap and OnTriggerExit when they stop or one is gone. All layers collide: src sets no ignore rules.</summary>
        internal static void
        SimulateTriggers()
        {
            List<Collider> all = new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c.enabled && !EngineLoop.Unready(c));
            Rigidbody[] bodies = all.ConvertAll(c => c.attachedRigidbody).ToArray();
            Bounds[] bounds = all.ConvertAll(c => c.bounds).ToArray();
            Dictionary<(int, int), (Collider, Collider)> was = s_Touching;
            s_Touching = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    if ((all[i].isTrigger || all[j].isTrigger) && (bodies[i] != null || bodies[j] != null)
                        && bodies[i] != bodies[j] && bounds[i].Intersects(bounds[j])
                        && (!(all[i] is BoxCollider a) || !(all[j] is BoxCollider b) || a.Overlaps(b)))
                    {
                        s_Touching[(all[i].m_Id, all[j].m_Id)] = (all[i], all[j]);
                    }
                }
            }
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in was)
            {
                if (!s_Touching.ContainsKey(pair.Key))
                {
                    SendTrigger("OnTriggerExit", pair.Value.Item1, pair.Value.Item2);
                    SendTrigger("OnTriggerExit", pair.Value.Item2, pair.Value.Item1);
                }
            }
            foreach (KeyValuePair<(int, int), (Collider, Collider)> pair in s_Touching)
            {
                if (!was.ContainsKey(pair.Key))
                {
                    SendTrigger("OnTriggerEnter", pair.Value.Item1, pair.Value.Item2);
                    SendTrigger("OnTriggerEnter", pair.Value.Item2, pair.Value.Item1);
                }
            }
        }

        internal static void
        ResetTriggers()
        {
            s_Touching.Clear();
        }

        /// <summary>To the scripts on the collider's object and on its Rigidbody's object, as Unity does.</summary>
        static void
        SendTrigger(string message, Collider self, Collider other)
        {
            Rigidbody body = self.attachedRigidbody;
            GameObject[] targets = body == null || body.gameObject == self.gameObject ? new[] { self.gameObject } : new[] { self.gameObject, body.gameObject };
            foreach (GameObject go in targets)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                    {
                        EngineLoop.Send(mb, message, other, typeof(Collider));
                    }
                }
            }
        }

        static RaycastHit[]
        Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                    && c.Raycast(ray, radius, out float distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = c });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }
}
