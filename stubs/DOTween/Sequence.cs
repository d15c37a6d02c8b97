// Stand-in for the DOTween plug-in (DG.Tweening): a timeline of nested tweens, intervals and callbacks.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> m_Children = new List<Tween>();
        private readonly List<float> m_Starts = new List<float>();
        internal float m_LastStart;

        internal Sequence()
        {
            m_Ease = Ease.Linear;
        }

        /// <summary>Places t at the given time; t is then driven by this sequence only.</summary>
        internal Sequence
        Place(float time, Tween t)
        {
            if (t == null || t.m_Parent != null) return this;
            t.m_Parent = this;
            t.m_Playing = true;
            m_Children.Add(t);
            m_Starts.Add(time);
            m_LastStart = time;
            if (time + t.Span > m_Duration) m_Duration = time + t.Span;
            return this;
        }

        internal override void
        Apply(float x, int loop, bool newLoop)
        {
            float time = x * m_Duration;
            // Later children are put back first, so earlier ones' values win when both drive a value.
            for (int i = m_Children.Count - 1; i >= 0; i--)
            {
                Tween t = m_Children[i];
                if (t.m_Active && (newLoop || time < m_Starts[i] && t.m_Full > 0f)) t.Rewind();
            }
            // Children not reached yet, or already done, are left alone.
            for (int i = 0; i < m_Children.Count; i++)
            {
                Tween t = m_Children[i];
                if (t.m_Active && time >= m_Starts[i] && !(t.m_Complete && time - m_Starts[i] >= t.Span)) t.SeekFull(time - m_Starts[i]);
            }
        }

        internal override void
        Kill()
        {
            if (!m_Active) return;
            base.Kill();
            foreach (Tween t in m_Children)
            {
                t.Kill();
            }
        }
    }
}
