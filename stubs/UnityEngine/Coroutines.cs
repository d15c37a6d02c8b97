// Stands in for the Unity engine: coroutines and the yield instructions they wait on, run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that waits while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }

        public bool
        MoveNext()
        {
            return keepWaiting;
        }

        public void
        Reset()
        {
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { NextFrame, Seconds, EndOfFrame, Other }

        internal static List<Coroutine> s_All = new List<Coroutine>();

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;
        internal bool m_Done;
        bool m_Nested;
        Coroutine m_Parent, m_Child;
        Wait m_Wait;
        int m_YieldFrame;
        float m_WakeTime;

        internal static Coroutine
        Run(MonoBehaviour owner, IEnumerator routine, bool nested)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Nested = nested };
            s_All.Add(c);
            c.Advance();
            return c;
        }

        internal static void
        StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (!c.m_Done && match(c))
                {
                    c.Stop();
                }
            }
        }

        /// <summary>Resumes the coroutines whose wait is over in this phase (the coroutine phase or the end of the frame).</summary>
        internal static void
        Tick(bool endOfFrame)
        {
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done)
                {
                    continue;
                }
                bool later = Time.frameCount > c.m_YieldFrame;
                if (endOfFrame ? c.m_Wait == Wait.EndOfFrame
                    : (c.m_Wait == Wait.NextFrame && later) || (c.m_Wait == Wait.Seconds && later && Time.time >= c.m_WakeTime))
                {
                    c.Advance();
                }
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        internal void
        Stop()
        {
            m_Done = true;
            if (m_Child != null && m_Child.m_Nested)
            {
                m_Child.Stop();
            }
        }

        void
        Advance()
        {
            while (!m_Done)
            {
                if (m_Owner == null || !m_Owner.gameObject.activeInHierarchy)
                {
                    Stop();
                    return;
                }
                bool more;
                try
                {
                    more = m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (m_Done)
                {
                    return;
                }
                if (!more)
                {
                    m_Done = true;
                    if (m_Parent != null && m_Parent.m_Child == this)
                    {
                        m_Parent.m_Child = null;
                        m_Parent.Advance();
                    }
                    return;
                }
                object y = m_Routine.Current;
                m_YieldFrame = Time.frameCount;
                // Any yielded value not handled below, null included, resumes on the next frame,
                // so a WaitForFixedUpdate also waits one frame here, where in Unity it resumes
                // after the next physics step.
                m_Wait = Wait.NextFrame;
                Coroutine child = y as Coroutine;
                if (y is IEnumerator nested)
                {
                    child = Run(m_Owner, nested, true);
                }
                if (child != null)
                {
                    if (child.m_Done)
                    {
                        continue;
                    }
                    m_Wait = Wait.Other;
                    m_Child = child;
                    child.m_Parent = this;
                }
                else if (y is WaitForSeconds w)
                {
                    m_Wait = Wait.Seconds;
                    m_WakeTime = Time.time + w.m_Seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    m_Wait = Wait.EndOfFrame;
                }
                return;
            }
        }
    }
}
