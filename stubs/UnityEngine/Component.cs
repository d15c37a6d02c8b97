// Stands in for the Unity engine: Component (a part of a GameObject) and Behaviour (a component that can be enabled).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Component()
        {
            m_GameObject = GameObject.s_Constructing;
        }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        /// <summary>
        /// Any string is compared as given, so a tag that is not defined just gives false here,
        /// whereas Unity reports an error for a tag missing from the project's tag list.
        /// </summary>
        public bool
        CompareTag(string tag)
        {
            return m_GameObject.tag == tag;
        }

        public T
        GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component
        GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T
        GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[]
        GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T
        GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public T[]
        GetComponentsInParent<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>Turning a MonoBehaviour on or off on an active object calls its OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    if (this is MonoBehaviour mb)
                    {
                        EngineLoop.EnabledChanged(mb);
                    }
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }
}
