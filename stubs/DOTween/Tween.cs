// Stand-in for the DOTween plug-in (DG.Tweening): a tween's timeline (delay, loops, ease, callbacks).
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Time runs from 0 (after the delay) to Duration * Loops; each loop's position is eased and handed
    /// to Apply. A tween inside a Sequence is driven by the Sequence only.
    /// </summary>
    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal float m_Delay;
        internal float m_Full;
        internal float m_Elapsed;
        internal int m_Loops = 1;
        internal int m_Loop;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal float m_Overshoot = 1.70158f;
        internal bool m_Relative;
        internal bool m_SpeedBased;
        internal bool m_Active = true;
        internal bool m_Playing = true;
        internal bool m_Started;
        internal bool m_Complete;
        internal Sequence m_Parent;
        internal TweenCallback m_OnStart;
        internal TweenCallback m_OnUpdate;
        internal TweenCallback m_OnComplete;
        internal TweenCallback m_OnKill;
        internal TweenCallback m_OnStepComplete;

        protected Tween()
        {
            DOTween.Add(this);
        }

        /// <summary>Delay plus every loop: how long this tween runs inside a Sequence.</summary>
        internal float Span
        {
            get { return m_Delay + m_Duration * Math.Max(m_Loops, 1); }
        }

        /// <summary>Captures the start values (tweeners) when the tween first runs.</summary>
        internal virtual void
        Startup()
        {
        }

        /// <summary>Sets the value for eased position x of a loop (0 start, 1 end); loop counts Incremental loops.</summary>
        internal abstract void
        Apply(float x, int loop, bool newLoop);

        internal void
        Tick(float dt)
        {
            if (m_Target is UnityEngine.Object o && o == null)
            {
                m_Active = false;
                return;
            }
            m_Full += dt;
            SeekFull(m_Full);
        }

        internal void
        SeekFull(float time)
        {
            m_Full = time;
            if (time >= m_Delay)
            {
                GoTo(time - m_Delay);
            }
        }

        /// <summary>Moves to the given time after the delay, firing the callbacks it passes.</summary>
        internal void
        GoTo(float time)
        {
            bool first = !m_Started;
            if (first)
            {
                m_Started = true;
                Startup();
                Call(m_OnStart);
            }
            int loops = m_Loops < 0 && m_Duration <= 0f ? 1 : m_Loops;
            float total = loops < 0 ? float.PositiveInfinity : m_Duration * loops;
            // Within a hair of the end counts as the end, so summed frame times don't need an extra frame.
            time = total - time < 1e-4f ? total : Math.Max(0f, time);
            bool complete = time >= total;
            int loop = complete ? Math.Max(loops - 1, 0) : (m_Duration > 0f ? (int)(time / m_Duration) : 0);
            float pos = m_Duration > 0f ? (time - loop * m_Duration) / m_Duration : 1f;
            if (!complete && pos >= 1f)
            {
                loop++;
                pos = 0f;
            }
            int passed = (complete ? loops : loop) - m_Loop - (m_Complete ? 1 : 0);
            bool changed = first || time != m_Elapsed;
            bool newLoop = loop != m_Loop;
            bool yoyo = m_LoopType == LoopType.Yoyo;
            if (loop > m_Loop)
            {
                // The loop being left is played to its end first (a Sequence's last callbacks).
                Apply(Evaluate(yoyo && (m_Loop & 1) == 1 ? 0f : 1f), m_LoopType == LoopType.Incremental ? m_Loop : 0, false);
            }
            m_Elapsed = time;
            m_Loop = loop;
            bool wasComplete = m_Complete;
            m_Complete = complete;
            if (yoyo && (loop & 1) == 1)
            {
                pos = 1f - pos;
            }
            Apply(Evaluate(pos), m_LoopType == LoopType.Incremental ? loop : 0, newLoop);
            if (changed) Call(m_OnUpdate);
            if (!m_Active) return;
            for (int i = 0; i < passed && m_OnStepComplete != null; i++)
            {
                Call(m_OnStepComplete);
            }
            if (complete && !wasComplete)
            {
                Call(m_OnComplete);
                if (m_Parent == null) Kill();
            }
        }

        /// <summary>Back to the start values, ready to run again (a Sequence's new loop).</summary>
        internal void
        Rewind()
        {
            m_Full = m_Elapsed = 0f;
            m_Loop = 0;
            m_Complete = false;
            if (m_Started) Apply(0f, 0, true);
        }

        internal virtual void
        Kill()
        {
            if (!m_Active) return;
            m_Active = false;
            Call(m_OnKill);
        }

        /// <summary>As the plug-in's safe mode: an error inside a callback is logged as a warning and the tween goes on.</summary>
        private static void
        Call(TweenCallback callback)
        {
            try
            {
                if (callback != null) callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("An error inside a tween callback was taken care of (" + e.TargetSite + "): " + e.Message);
            }
        }

        /// <summary>The eased position for linear position t in [0, 1].</summary>
        internal float
        Evaluate(float t)
        {
            switch (m_Ease)
            {
                case Ease.InOutSine: return (1f - (float)Math.Cos(Math.PI * t)) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.InQuart: return t * t * t * t;
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : 1f - (float)Math.Pow(2, 10 - 20 * t) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f : (1f + (float)Math.Sqrt(1 - 4 * (1 - t) * (1 - t))) / 2f;
                case Ease.OutBack: return 1f + (m_Overshoot + 1f) * (t - 1) * (t - 1) * (t - 1) + m_Overshoot * (t - 1) * (t - 1);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }
}
