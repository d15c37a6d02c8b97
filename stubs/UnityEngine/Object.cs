// Stands in for the Unity engine: UnityEngine.Object, the base of every engine object (a destroyed one equals null).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool
        Equals(object o)
        {
            return (o == null || o is Object) && this == (Object)o;
        }

        public override int
        GetHashCode()
        {
            return m_Id;
        }

        public override string
        ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool
        IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static T
        Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, false, Vector3.zero, Quaternion.identity);
        }

        public static T
        Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static T
        Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T
        Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, true, position, rotation);
        }

        public static T
        Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, true, position, rotation);
        }

        /// <summary>Destroys the object at the end of the frame (or once t seconds have passed).</summary>
        public static void
        Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
            {
                EngineLoop.QueueDestroy(obj, t);
            }
        }

        public static void
        DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!IsNull(obj))
            {
                // allowDestroyingAssets is never read in this stub; Unity refuses to destroy an
                // asset unless it is true.
                EngineLoop.DestroyNow(obj);
            }
        }

        public static T
        FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object
        FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[]
        FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        /// <summary>Objects of the type on active GameObjects of the scene, in creation order.</summary>
        public static Object[]
        FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
