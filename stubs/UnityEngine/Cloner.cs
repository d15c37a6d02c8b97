// Stands in for the Unity engine's object serialization: Instantiate's copy of a GameObject tree and serialized defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies what Unity serializes: every field of the engine's own components, and of script classes the
    /// public and [SerializeField] fields (other fields keep their initial values, as after Unity's Instantiate).
    /// References into the copied tree point at the copies; other references are kept.
    /// </summary>
    internal static class Cloner
    {
        static Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object
        Instantiate(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Create(original.GetType(), null);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            t.Link(parent);
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null || worldSpace)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                CopyFields(p.Key, p.Value, map);
            }
            if (root.activeInHierarchy)
            {
                EngineLoop.Activate(root);
            }
            return (Object)map[original];
        }

        static GameObject
        CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.transform.CopyLocal(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component k = (Component)Create(c.GetType(), go);
                k.m_GameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)k).m_Enabled = b.m_Enabled;
                }
                go.m_Components.Add(k);
                map[c] = k;
                pairs.Add(new KeyValuePair<Component, Component>(c, k));
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CloneTree(child.gameObject, map, pairs).transform.Link(go.transform);
            }
            return go;
        }

        /// <summary>A new object of the type: by its parameterless constructor if it has one (a component sees owner as its object).</summary>
        internal static object
        Create(Type type, GameObject owner)
        {
            GameObject saved = GameObject.s_Constructing;
            GameObject.s_Constructing = owner;
            try
            {
                return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
            }
            finally
            {
                GameObject.s_Constructing = saved;
            }
        }

        /// <summary>The fields copied for a type: all of the engine's own (not the core object's), serialized ones of scripts.</summary>
        static FieldInfo[]
        Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                    || t == typeof(ScriptableObject))
                {
                    break;
                }
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engine || IsSerialized(f)))
                    {
                        list.Add(f);
                    }
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        static bool
        IsSerialized(FieldInfo f)
        {
            Type t = f.FieldType;
            if (!(f.IsPublic && !f.IsInitOnly) && !f.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            if (t.IsArray)
            {
                t = t.GetElementType();
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                t = t.GetGenericArguments()[0];
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t != typeof(object) && (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericTypeDefinition
                    && (!typeof(IEnumerable).IsAssignableFrom(t) || !(t.Namespace ?? "").StartsWith("System")))
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        static void
        CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map));
            }
        }

        static object
        Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return v;
            }
            if (map.TryGetValue(v, out object done) || v is Object)
            {
                return done ?? v;
            }
            Type t = v.GetType();
            if (v is Array a)
            {
                // Array.Clone is shallow, so the copy of a multidimensional array shares its
                // elements with the original. Unity does not serialize multidimensional arrays, so
                // after its Instantiate a script field of that kind holds its initial value
                // instead of a copy.
                if (a.Rank != 1)
                {
                    return a.Clone();
                }
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(Copy(a.GetValue(i), map), i);
                }
                return na;
            }
            if (v is IList || v is IDictionary)
            {
                if (t.GetConstructor(Type.EmptyTypes) == null)
                {
                    return v;
                }
                object n = Activator.CreateInstance(t);
                map[v] = n;
                // A script's own collection class (a serializable dictionary) keeps its serialized fields too.
                CopyFields(v, n, map);
                if (v is IList list)
                {
                    foreach (object item in list)
                    {
                        ((IList)n).Add(Copy(item, map));
                    }
                }
                else
                {
                    foreach (DictionaryEntry e in (IDictionary)v)
                    {
                        ((IDictionary)n)[Copy(e.Key, map)] = Copy(e.Value, map);
                    }
                }
                return n;
            }
            if (t.Assembly == typeof(Object).Assembly ? t.IsValueType : !t.IsDefined(typeof(SerializableAttribute), false))
            {
                return v;
            }
            object copy = t.IsValueType ? v : Create(t, null);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        /// <summary>As Unity's serializer does for a new script: null serialized strings, lists, arrays and [Serializable] objects made empty.</summary>
        internal static void
        FillSerializedDefaults(object target, Type type, int depth)
        {
            if (depth > 7 || type.Assembly == typeof(Object).Assembly)
            {
                return;
            }
            foreach (FieldInfo f in Fields(type))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t))
                {
                    continue;
                }
                object v = t == typeof(string) ? ""
                    : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t)
                    : null;
                if (v != null)
                {
                    if (!(v is IEnumerable))
                    {
                        FillSerializedDefaults(v, t, depth + 1);
                    }
                    f.SetValue(target, v);
                }
            }
        }
    }
}
