// Stands in for the Unity engine: GameObject, a named node of the scene holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>The GameObject a component being constructed belongs to (read by Component's constructor).</summary>
        [ThreadStatic] internal static GameObject s_Constructing;

        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        /// <summary>True for a template (a Resources prefab): never active in the scene, not found by searches.</summary>
        internal bool m_IsAsset;
        Transform m_Transform;

        /// <summary>
        /// Both setters take any value: Unity reports an error for a layer outside 0 to 31 and
        /// throws when the tag is not defined in the project, while this stub stores either without
        /// a check.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_IsAsset && ActiveChain; } }

        /// <summary>Active itself and every parent active, whether in the scene or a template.</summary>
        internal bool ActiveChain
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.ActiveChain); }
        }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_IsAsset = isAsset;
            m_Transform = new Transform(this);
            m_Components.Add(m_Transform);
            if (!isAsset)
            {
                EngineLoop.s_Objects.Add(this);
            }
        }

        public T
        AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and those it requires); Awake/OnEnable run at once if the object is active.</summary>
        public Component
        AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = (Component)Cloner.Create(type, this);
            c.m_GameObject = this;
            Cloner.FillSerializedDefaults(c, type, 0);
            m_Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                EngineLoop.Wake(mb);
            }
            return c;
        }

        public T
        GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component
        GetComponent(Type type)
        {
            return m_Components.Find(c => type.IsInstanceOfType(c));
        }

        public T[]
        GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(found, false, false, true);
            return found.ToArray();
        }

        public T
        GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>Components on this object and all below it, depth first; inactive objects only if asked.</summary>
        public T[]
        GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, true, false, includeInactive);
            return found.ToArray();
        }

        public T
        GetComponentInParent<T>()
        {
            T[] all = GetComponentsInParent<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[]
        GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, false, true, includeInactive);
            return found.ToArray();
        }

        void
        Collect<T>(List<T> found, bool down, bool up, bool includeInactive)
        {
            if (includeInactive || ActiveChain)
            {
                foreach (Component c in m_Components)
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            if (down)
            {
                foreach (Transform child in m_Transform.m_Children)
                {
                    child.gameObject.Collect(found, true, false, includeInactive);
                }
            }
            if (up && m_Transform.parent != null)
            {
                m_Transform.parent.gameObject.Collect(found, false, true, includeInactive);
            }
        }

        /// <summary>Activates or deactivates; Awake/OnEnable or OnDisable follow through the hierarchy.</summary>
        public void
        SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.ActiveChanged(this, was);
        }

        /// <summary>An active object of the scene by name, or by path "a/b" from a root.</summary>
        public static GameObject
        Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject go in EngineLoop.s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy || go.name != parts[0])
                {
                    continue;
                }
                if (parts.Length == 1)
                {
                    return go;
                }
                Transform t = go.transform.parent == null ? go.transform.Find(parts[1]) : null;
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>A GameObject with a MeshFilter, MeshRenderer and BoxCollider.</summary>
        public static GameObject
        CreatePrimitive(PrimitiveType type)
        {
            // Every primitive gets a BoxCollider here, whatever its shape, while Unity gives a
            // sphere a SphereCollider, a capsule a CapsuleCollider and a plane or quad a
            // MeshCollider.
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
