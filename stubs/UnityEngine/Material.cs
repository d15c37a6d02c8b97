// Stands in for the Unity engine: Material and Shader, which keep their property values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        /// <summary>Every shader name is known: the same Shader object for the same name.</summary>
        public static Shader
        Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private int m_RenderQueue = -1;

        /// <summary>The renderer this material was copied for when it read .material (Unity's instancing).</summary>
        internal Renderer m_Owner;

        /// <summary>For a placeholder asset (Resources.Load with no file).</summary>
        private Material() : this((Shader)null) { }

        public Material(Shader shader)
        {
            this.shader = shader ?? Shader.Find("Standard");
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            m_Values = new Dictionary<string, object>(source.m_Values);
        }

        public Shader shader { get; set; }

        /// <summary>Unity's value when not set: the shader's queue, taken as geometry (2000).</summary>
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset
        {
            get { return Get("_MainTex_ST_Offset", Vector2.zero); }
            set { m_Values["_MainTex_ST_Offset"] = value; }
        }

        /// <summary>A colour not set reads white, as most shaders' colours default to.</summary>
        public Color GetColor(string name) { return Get(name, Color.white); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { m_Values[name] = value; }

        private T
        Get<T>(string name, T fallback)
        {
            object value;
            return m_Values.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }
    }
}
