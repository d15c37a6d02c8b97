// Stands in for the Unity engine: MonoBehaviour (scripts with life-cycle messages and coroutines) and ScriptableObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_EnableCalled;

        /// <summary>Runs the routine to its first yield at once; refused (null) on an inactive object, as in Unity.</summary>
        public Coroutine
        StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Run(this, routine, false);
        }

        public Coroutine
        StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine
        StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine c = StartCoroutine((IEnumerator)r);
            if (c != null)
            {
                c.m_Name = methodName;
            }
            return c;
        }

        public void
        StopCoroutine(IEnumerator routine)
        {
            Coroutine.StopWhere(c => c.m_Owner == this && c.m_Routine == routine);
        }

        public void
        StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                routine.Stop();
            }
        }

        public void
        StopCoroutine(string methodName)
        {
            Coroutine.StopWhere(c => c.m_Owner == this && c.m_Name == methodName);
        }

        public void
        StopAllCoroutines()
        {
            Coroutine.StopWhere(c => c.m_Owner == this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T
        CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>A new instance with Unity's serialized defaults; Awake and OnEnable are sent.</summary>
        public static ScriptableObject
        CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillSerializedDefaults(so, type, 0);
            EngineLoop.Send(so, "Awake");
            EngineLoop.Send(so, "OnEnable");
            return so;
        }
    }
}
