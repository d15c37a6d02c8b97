// Stands in for the Unity engine's player loop: steps frames and sends the life-cycle messages (the host and tests call it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<GameObject> s_Objects = new List<GameObject>();
        static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();
        static readonly Type[] k_NoArgs = Type.EmptyTypes;

        /// <summary>Ticked once a frame after the coroutines with the frame's deltaTime (DOTween's hook).</summary>
        public static event Action<float> TweenUpdate;

        /// <summary>One frame: Start for the new, Update, trigger messages (Physics, on where Update left things), coroutines,
        /// TweenUpdate, LateUpdate, OnGUI, end of frame, destroys.</summary>
        public static void
        Step()
        {
            Time.NextFrame();
            Input.NextFrame();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
            SendRunning("Update");
            Physics.SimulateTriggers();
            Coroutine.Tick(false);
            TweenUpdate?.Invoke(Time.deltaTime);
            SendRunning("LateUpdate");
            SendRunning("OnGUI");
            Coroutine.Tick(true);
            for (int i = 0; i < s_Destroys.Count; i++)
            {
                if (s_Destroys[i].Value <= Time.time)
                {
                    Object o = s_Destroys[i].Key;
                    s_Destroys.RemoveAt(i--);
                    DestroyNow(o);
                }
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Objects.RemoveAll(g => g.m_Destroyed);
        }

        public static void
        Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>Raised by Reset once the scene is gone, for what else a new session starts afresh.</summary>
        public static event Action Resetting;

        /// <summary>Destroys every object of the scene (OnDisable/OnDestroy sent) and resets time, input and registries.</summary>
        public static void
        Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Destroys.Clear();
            Coroutine.s_All.Clear();
            Physics.ResetTriggers();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            Screen.width = 2048;
            Screen.height = 1536;
            Application.isFocused = true;
            Application.absoluteURL = string.Empty;
            Resetting?.Invoke();
        }

        public static void
        SendApplicationPause(bool paused)
        {
            SendAll("OnApplicationPause", paused);
        }

        public static void
        SendApplicationFocus(bool focused)
        {
            Application.isFocused = focused;
            SendAll("OnApplicationFocus", focused);
        }

        public static void
        SendApplicationQuit()
        {
            SendAll("OnApplicationQuit", null);
        }

        static void
        SendAll(string message, bool? arg)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, message, arg);
                }
            }
        }

        static void
        SendRunning(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        /// <summary>The most-derived method of that name (any visibility) declared by the script's own classes (the game's or a
        /// plug-in's, not the engine's).</summary>
        internal static MethodInfo
        FindMethod(Type type, string name, Type[] args)
        {
            (Type, string, int) key = (type, name, args == null ? -1 : args.Length);
            if (s_Methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && !(t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine"); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name
                        && (args == null || m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args)));
            }
            return s_Methods[key] = found;
        }

        /// <summary>Calls the message if the object's class has it (arg of argType, else of its own type); an exception is
        /// logged, as Unity does.</summary>
        internal static void
        Send(Object target, string message, object arg = null, Type argType = null)
        {
            MethodInfo m = FindMethod(target.GetType(), message, arg == null ? k_NoArgs : new[] { argType ?? arg.GetType() });
            // As in Unity, a message may be declared without its parameter.
            if (m == null && arg != null)
            {
                m = FindMethod(target.GetType(), message, k_NoArgs);
                arg = null;
            }
            if (m == null)
            {
                return;
            }
            try
            {
                object r = m.Invoke(target, arg == null ? null : new object[] { arg });
                if (r is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>The script class's DefaultExecutionOrder, 0 when it has none.</summary>
        static int
        Order(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_Orders.TryGetValue(type, out int order))
            {
                order = s_Orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }
            return order;
        }

        /// <summary>Awake (once) then OnEnable for a script on an object that is active in the scene.</summary>
        internal static void
        Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                // Scripts get their messages in execution order, in the order they woke within one order.
                int index = s_Behaviours.Count;
                while (index > 0 && Order(s_Behaviours[index - 1]) > Order(mb))
                {
                    index--;
                }
                s_Behaviours.Insert(index, mb);
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        static void
        Disable(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void
        EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_Enabled)
            {
                Disable(mb);
            }
            else if (mb.m_Awoken && mb.gameObject.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        /// <summary>Sends the messages due when an object's activeInHierarchy may have changed from was.</summary>
        internal static void
        ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now && !was)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
        }

        internal static void
        Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Wake(mb);
                }
            }
            foreach (Transform t in go.transform.m_Children.ToArray())
            {
                if (t.gameObject.m_ActiveSelf && go.activeInHierarchy)
                {
                    Activate(t.gameObject);
                }
            }
        }

        static void
        Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform t in go.transform.m_Children.ToArray())
            {
                Deactivate(t.gameObject);
            }
        }

        internal static void
        QueueDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>Whether the component's object is not yet in Unity's physics step: a script on it not started yet,
        /// or a Destroy of it, its object or a parent due this frame.</summary>
        internal static bool
        Unready(Component c)
        {
            return c.gameObject.m_Components.Exists(o => o is MonoBehaviour mb && !mb.m_Started && mb.isActiveAndEnabled)
                || s_Destroys.Exists(d => d.Value <= Time.time && (d.Key == c || d.Key is GameObject go && c.transform.IsChildOf(go.transform)));
        }

        /// <summary>The object, then each child's hierarchy in order: those not destroyed yet.</summary>
        static void
        CollectHierarchy(GameObject go, List<GameObject> hierarchy)
        {
            hierarchy.Add(go);
            foreach (Transform t in go.transform.m_Children)
            {
                if (!t.gameObject.m_Destroyed)
                {
                    CollectHierarchy(t.gameObject, hierarchy);
                }
            }
        }

        /// <summary>Destroys now: OnDisable and OnDestroy for woken scripts, children too, then the object equals null.
        /// As in Unity, each script hears OnDestroy (the object's before its children's) while the whole hierarchy still
        /// lives: its other scripts and its children equal null only once every OnDestroy has run.</summary>
        internal static void
        DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                List<GameObject> hierarchy = new List<GameObject>();
                CollectHierarchy(go, hierarchy);
                foreach (GameObject o in hierarchy)
                {
                    foreach (Component c in o.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                        {
                            Send(mb, "OnDestroy");
                        }
                    }
                }
                for (int i = hierarchy.Count - 1; i >= 0; i--)
                {
                    foreach (Component c in hierarchy[i].m_Components.ToArray())
                    {
                        c.m_Destroyed = true;
                    }
                    hierarchy[i].transform.Link(null);
                    hierarchy[i].m_Destroyed = true;
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                    if (mb.m_Awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
                c.m_GameObject?.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else if (!(obj is Component))
            {
                obj.m_Destroyed = true;
            }
        }
    }
}
