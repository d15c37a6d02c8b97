// Stands in for the Unity engine: Resources (data files from the build's Resources folder, placeholders for prefabs,
// scenes and art), TextAsset, JsonUtility and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text { get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); } }
    }

    /// <summary>
    /// Unity calls OnAfterDeserialize once an object's serialized data is read. A component that implements it restores
    /// its own parts from its data, so a placeholder prefab holding it is not given parts.
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class Resources
    {
        static readonly string[] k_TextExtensions = { ".json", ".txt", ".bytes" };
        static Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        /// <summary>Where Load looks for data files: the build output's Resources folder unless set.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T
        Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>The asset of the type its data file names ("type"), a TextAsset for other data, else a placeholder prefab.</summary>
        public static Object
        Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// The asset at path, the same object each time. A TextAsset is the text of &lt;RootPath&gt;/&lt;path&gt;.json|.txt|.bytes.
        /// Any other asset is made of the type asked (or, asked untyped, the type the data file names): a prefab or scene is an
        /// inactive template holding the component, its parts made by <see cref="Placeholder"/> from the data file's values;
        /// a script asset (ScriptableObject) gets the data's values; art is blank.
        /// </summary>
        public static Object
        Load(string path, Type type)
        {
            if (s_Loaded.TryGetValue((path, type), out Object asset) && asset != null)
            {
                return asset;
            }
            string file = Array.Find(Array.ConvertAll(k_TextExtensions, e => Find(path + e)), f => f != null);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            JsonElement? data = null;
            if (file != null && type != typeof(TextAsset) && file.EndsWith(".json"))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    data = doc.RootElement.Clone();
                }
            }
            Type named = data.HasValue && data.Value.ValueKind == JsonValueKind.Object && data.Value.TryGetProperty("type", out JsonElement t)
                ? Placeholder.FindType(t.GetString()) : null;
            if (file != null && (type == typeof(TextAsset) || type == typeof(Object) && named == null))
            {
                asset = new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            else if (type == typeof(TextAsset) || type.IsAbstract && type != typeof(Object))
            {
                return null;
            }
            else if (type == typeof(Object) && named != null && !typeof(Component).IsAssignableFrom(named) && named != typeof(GameObject))
            {
                asset = Placeholder.Asset(name, named, data);
            }
            else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                bool untyped = type == typeof(Object) || type == typeof(GameObject);
                Component main = Placeholder.Prefab(name, untyped || named != null && type.IsAssignableFrom(named) ? named : type, data);
                asset = untyped ? main.gameObject : main;
            }
            else
            {
                asset = Placeholder.Asset(name, type, data);
            }
            return s_Loaded[(path, type)] = asset;
        }

        /// <summary>The file at the path under RootPath, its folders and name matched without regard to case, as Unity does.</summary>
        static string
        Find(string path)
        {
            string found = RootPath;
            foreach (string part in path.Split('/'))
            {
                string next = Path.Combine(found, part);
                if (!Directory.Exists(next) && !File.Exists(next))
                {
                    next = Directory.Exists(found) ? Array.Find(Directory.GetFileSystemEntries(found), e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                }
                if (next == null)
                {
                    return null;
                }
                found = next;
            }
            return File.Exists(found) ? found : null;
        }

        public static AsyncOperation
        UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void
        Reset()
        {
            s_Loaded.Clear();
        }
    }

    /// <summary>
    /// Builds what a prefab, scene or asset file would hold. A prefab is an inactive template GameObject holding the asked
    /// component (and the data's "components"); each empty serialized part that a script component binds (an object, a
    /// transform, a component, a material, a list of parts) is the one its object or the first object above it holds,
    /// else a child named after the field holding one, itself given its parts, a few levels deep (a part whose name says
    /// it is a prefab sits under an inactive "Prefabs" child, as a template the script instantiates). The data file gives
    /// what no such rule knows: a field's value by its name (a number, text, enum name, [x, y, z] vector, a resource path
    /// for an asset, "#child/path" for a part elsewhere in the prefab, an object for a part with its own values, an array
    /// for a list, a count for a list of plain parts), and an object's "position", "rotation" (Euler), "scale", "layer"
    /// (number or name), "tag", "active", "collider" or "trigger" (a box collider's size), "mesh" (its blank mesh's size), "type" (the component, or a subclass of the
    /// field's type), "components" and "children" (objects no field names, by name, each with its "type").
    /// </summary>
    internal static class Placeholder
    {
        const int k_Depth = 6;
        const int k_ListParts = 3;
        static readonly string[] k_ObjectKeys = { "type", "components", "position", "rotation", "scale", "layer", "tag", "active", "collider", "trigger", "mesh", "children" };

        /// <summary>Part references ("#path") resolved once the prefab is built.</summary>
        [ThreadStatic] static List<Action> s_Links;
        [ThreadStatic] static Transform s_Root;

        internal static Type
        FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name) ?? assembly.GetType("UnityEngine." + name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        internal static Component
        Prefab(string name, Type type, JsonElement? data)
        {
            List<Action> links = s_Links;
            Transform root = s_Root;
            s_Links = new List<Action>();
            GameObject go = new GameObject(name, true);
            s_Root = go.transform;
            try
            {
                Component main = type == null || type == typeof(GameObject) || type == typeof(Transform) ? go.transform : go.AddComponent(type);
                Build(go, data, k_Depth);
                s_Links.ForEach(link => link());
                return main;
            }
            finally
            {
                s_Links = links;
                s_Root = root;
            }
        }

        /// <summary>An asset that is not a prefab: a script asset gets the data's values before it wakes.</summary>
        internal static Object
        Asset(string name, Type type, JsonElement? data)
        {
            Object asset = (Object)Cloner.Create(type, null);
            asset.name = name;
            if (asset is ScriptableObject)
            {
                Cloner.FillSerializedDefaults(asset, type, 0);
                if (data.HasValue)
                {
                    ReadFields(asset, data.Value, null, 0);
                }
                EngineLoop.Send(asset, "Awake");
                EngineLoop.Send(asset, "OnEnable");
            }
            return asset;
        }

        /// <summary>The object's own values, its components, then its scripts' parts.</summary>
        static void
        Build(GameObject go, JsonElement? data, int depth)
        {
            if (data.HasValue && data.Value.ValueKind == JsonValueKind.Object)
            {
                JsonElement d = data.Value;
                if (d.TryGetProperty("components", out JsonElement components))
                {
                    foreach (JsonElement c in components.EnumerateArray())
                    {
                        go.AddComponent(FindType(c.GetString()));
                    }
                }
                Transform t = go.transform;
                t.localPosition = d.TryGetProperty("position", out JsonElement p) ? (Vector3)Read(p, typeof(Vector3), null, null, 0) : t.localPosition;
                t.localEulerAngles = d.TryGetProperty("rotation", out JsonElement r) ? (Vector3)Read(r, typeof(Vector3), null, null, 0) : t.localEulerAngles;
                t.localScale = d.TryGetProperty("scale", out JsonElement s) ? (Vector3)Read(s, typeof(Vector3), null, null, 0) : t.localScale;
                if (d.TryGetProperty("layer", out JsonElement layer))
                {
                    go.layer = layer.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(layer.GetString()) : layer.GetInt32();
                }
                go.tag = d.TryGetProperty("tag", out JsonElement tag) ? tag.GetString() : go.tag;
                go.m_ActiveSelf = d.TryGetProperty("active", out JsonElement active) ? active.GetBoolean() : go.m_ActiveSelf;
                foreach (string key in new[] { "collider", "trigger" })
                {
                    if (d.TryGetProperty(key, out JsonElement size))
                    {
                        BoxCollider box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
                        box.size = (Vector3)Read(size, typeof(Vector3), null, null, 0);
                        box.isTrigger = key == "trigger";
                    }
                }
                if (d.TryGetProperty("children", out JsonElement children))
                {
                    foreach (JsonProperty child in children.EnumerateObject())
                    {
                        GameObject part = Child(go.transform, child.Name);
                        if (child.Value.TryGetProperty("type", out JsonElement type))
                        {
                            part.AddComponent(FindType(type.GetString()));
                        }
                        Build(part, child.Value, depth - 1);
                    }
                }
            }
            MeshRenderer renderer = go.GetComponent<MeshRenderer>();
            if (renderer != null && go.GetComponent<MeshFilter>() == null)
            {
                // Blank art: an empty mesh (of the data's "mesh" size) drawn with a plain material.
                Vector3 size = data.HasValue && data.Value.TryGetProperty("mesh", out JsonElement mesh) ? (Vector3)Read(mesh, typeof(Vector3), null, null, 0) : Vector3.zero;
                go.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
                renderer.sharedMaterial = new Material((Shader)null);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (IsScript(c.GetType()))
                {
                    Fill(c, data, depth);
                }
            }
        }

        static bool
        IsScript(Type type)
        {
            return type.Assembly != typeof(Object).Assembly;
        }

        /// <summary>A script's serialized fields: the data's values, else a part for each empty one (unless it restores its own).</summary>
        static void
        Fill(Component owner, JsonElement? data, int depth)
        {
            bool parts = !(owner is ISerializationCallbackReceiver);
            for (Type type = owner.GetType(); IsScript(type); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(owner);
                    if (data.HasValue && data.Value.ValueKind == JsonValueKind.Object && Array.IndexOf(k_ObjectKeys, field.Name) < 0
                        && data.Value.TryGetProperty(field.Name, out JsonElement v))
                    {
                        field.SetValue(owner, Read(v, fieldType, owner, field.Name, depth, value, x => field.SetValue(owner, x)));
                    }
                    else if (!parts || value is Object o && o != null)
                    {
                        continue;
                    }
                    else if (fieldType == typeof(Material))
                    {
                        field.SetValue(owner, new Material((Shader)null));
                    }
                    else if (!field.IsPublic && value is IList list && list.Count == 0 && fieldType.IsGenericType)
                    {
                        for (int i = 0; i < k_ListParts && Part(owner, fieldType.GetGenericArguments()[0], field.Name + i, null, depth) is object part; i++)
                        {
                            list.Add(part);
                        }
                    }
                    else
                    {
                        field.SetValue(owner, Part(owner, fieldType, field.Name, null, depth) ?? value);
                    }
                }
            }
        }

        /// <summary>
        /// The owner's part of the type: with no data of its own, the one its object or the first above it holds; else
        /// (depth left) a new child named after the field holding one, given its values and parts.
        /// </summary>
        static object
        Part(Component owner, Type type, string name, JsonElement? data, int depth)
        {
            if (data.HasValue && data.Value.TryGetProperty("type", out JsonElement named))
            {
                type = FindType(named.GetString());
            }
            type = type == typeof(Renderer) ? typeof(MeshRenderer) : type == typeof(Collider) ? typeof(BoxCollider) : type;
            if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                return null;
            }
            for (Transform parent = owner.transform; !data.HasValue && parent != null && type != typeof(Transform) && type != typeof(GameObject); parent = parent.parent)
            {
                Component found = parent.GetComponent(type);
                if (found != null && found != owner)
                {
                    return found;
                }
            }
            if (depth <= 0 && !data.HasValue)
            {
                return null;
            }
            Transform holder = owner.transform;
            if (name.Contains("Prefab"))
            {
                holder = holder.Find("Prefabs") ?? Child(holder, "Prefabs").transform;
                holder.gameObject.m_ActiveSelf = false;
            }
            GameObject child = Child(holder, name);
            Component part = type == typeof(GameObject) ? null : type == typeof(Transform) ? child.transform : child.AddComponent(type);
            Build(child, data, depth - 1);
            return type == typeof(GameObject) ? child : (object)part;
        }

        static GameObject
        Child(Transform parent, string name)
        {
            GameObject child = new GameObject(name, true);
            child.transform.SetParent(parent, false);
            return child;
        }

        /// <summary>
        /// A value of the type from the data; owner and name place a part (depth left), current is the field's value, link
        /// sets it to a part referenced by path once the prefab is built.
        /// </summary>
        internal static object
        Read(JsonElement v, Type t, Component owner, string name, int depth, object current = null, Action<object> link = null)
        {
            if (v.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (typeof(Object).IsAssignableFrom(t) && owner != null && v.ValueKind == JsonValueKind.Object)
            {
                return Part(owner, t, name, v, depth);
            }
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String)
            {
                string path = v.GetString();
                if (!path.StartsWith("#"))
                {
                    return Resources.Load(path, t);
                }
                Transform root = s_Root;
                s_Links.Add(() =>
                {
                    Transform found = path == "#" ? root : root.Find(path.Substring(1));
                    link(t == typeof(GameObject) ? found.gameObject : t == typeof(Transform) ? found : (object)found.GetComponent(t));
                });
                return null;
            }
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            }
            if (t == typeof(bool))
            {
                return v.GetBoolean();
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return Convert.ChangeType(v.GetDouble(), t);
            }
            if (t == typeof(LayerMask))
            {
                return (LayerMask)v.GetInt32();
            }
            Type item = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (item != null)
            {
                int count = v.ValueKind == JsonValueKind.Number ? v.GetInt32() : v.GetArrayLength();
                IList list = t.IsArray ? Array.CreateInstance(item, count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < count; i++)
                {
                    int index = i;
                    object part = v.ValueKind == JsonValueKind.Number ? Part(owner, item, name + i, null, depth)
                        : Read(v[i], item, owner, name + i, depth, null, x => list[index] = x);
                    if (t.IsArray)
                    {
                        list[i] = part;
                    }
                    else
                    {
                        list.Add(part);
                    }
                }
                return list;
            }
            object o = t.IsValueType || current == null ? Activator.CreateInstance(t, true) : current;
            if (v.ValueKind == JsonValueKind.Array)
            {
                // An engine value ([x, y, z], [r, g, b, a]): its fields in order.
                FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                int i = 0;
                foreach (JsonElement e in v.EnumerateArray())
                {
                    fields[i++].SetValue(o, Convert.ChangeType(e.GetDouble(), fields[i - 1].FieldType));
                }
                return o;
            }
            ReadFields(o, v, owner, depth);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }

        /// <summary>The public and [SerializeField] fields the data names, of a plain object or a script asset.</summary>
        static void
        ReadFields(object o, JsonElement v, Component owner, int depth)
        {
            for (Type b = o.GetType(); b != null && b != typeof(object) && b != typeof(Object); b = b.BaseType)
            {
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute))
                        && v.TryGetProperty(f.Name, out JsonElement e))
                    {
                        f.SetValue(o, Read(e, f.FieldType, owner, f.Name, depth, f.GetValue(o), x => f.SetValue(o, x)));
                    }
                }
            }
        }
    }

    /// <summary>Reads JSON into public and [SerializeField] fields, as Unity's JsonUtility does.</summary>
    public static class JsonUtility
    {
        public static T
        FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object
        FromJson(string json, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return Placeholder.Read(doc.RootElement, type, null, null, 0);
            }
        }
    }
}
