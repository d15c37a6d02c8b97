// Stands in for the Unity engine: Resources (data files from the build's Resources folder, blank placeholders for art),
// TextAsset, JsonUtility and AsyncOperation.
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

        /// <summary>A TextAsset if there is a data file, else a blank template GameObject.</summary>
        public static Object
        Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// The asset at path, the same object each time: a TextAsset from &lt;RootPath&gt;/&lt;path&gt;.json|.txt|.bytes, otherwise a
        /// blank placeholder of the type named after the path's last part (a prefab is an inactive template GameObject).
        /// </summary>
        public static Object
        Load(string path, Type type)
        {
            if (s_Loaded.TryGetValue((path, type), out Object asset) && asset != null)
            {
                return asset;
            }
            string file = Array.Find(Array.ConvertAll(k_TextExtensions, e => Path.Combine(RootPath, path + e)), File.Exists);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            else if (type == typeof(TextAsset) || type.IsAbstract && type != typeof(Object))
            {
                return null;
            }
            else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, true);
                asset = type == typeof(Object) || type == typeof(GameObject) ? go
                    : type == typeof(Transform) ? go.transform : (Object)go.AddComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
            }
            else
            {
                asset = (Object)Cloner.Create(type, null);
                asset.name = name;
            }
            return s_Loaded[(path, type)] = asset;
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
                return Read(doc.RootElement, type);
            }
        }

        static object
        Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            }
            if (t == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return Convert.ChangeType(e.GetDouble(), t);
            }
            Type item = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (item != null)
            {
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (JsonElement i in e.EnumerateArray())
                {
                    list.Add(Read(i, item));
                }
                if (!t.IsArray)
                {
                    return list;
                }
                Array a = Array.CreateInstance(item, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            object o = Activator.CreateInstance(t, true);
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
            {
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute))
                        && e.TryGetProperty(f.Name, out JsonElement v))
                    {
                        f.SetValue(o, Read(v, f.FieldType));
                    }
                }
            }
            return o;
        }
    }
}
