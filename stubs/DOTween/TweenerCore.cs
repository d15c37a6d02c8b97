// Stand-in for the DOTween plug-in (DG.Tweening.Core): a tweener of a float, Vector3 or Color through a getter and setter.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal sealed class TweenerCore<T> : Tweener
    {
        // Set by DOTween's static constructor for float, Vector3 and Color.
        internal static Func<T, T, float, T> s_Lerp;
        internal static Func<T, T, T> s_Add;
        internal static Func<T, T, float> s_Distance;

        private readonly Func<T> m_Getter;
        private readonly Action<T> m_Setter;
        private T m_Start;
        private T m_End;

        /// <summary>Applied to (start, end) once the start is known: the Fast rotation's shortest way.</summary>
        internal Func<T, T, T> m_FixEnd;

        internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, object target)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_End = endValue;
            m_Duration = duration;
            m_Target = target;
        }

        internal override void
        Startup()
        {
            m_Start = m_Getter();
            if (m_Relative) m_End = s_Add(m_Start, m_End);
            if (m_FixEnd != null) m_End = m_FixEnd(m_Start, m_End);
            if (m_SpeedBased && m_Parent == null)
            {
                float distance = s_Distance(m_Start, m_End);
                m_Duration = m_Duration > 0f ? distance / m_Duration : 0f;
            }
        }

        internal override void
        Apply(float x, int loop, bool newLoop)
        {
            m_Setter(s_Lerp(m_Start, m_End, x + loop));
        }
    }
}
