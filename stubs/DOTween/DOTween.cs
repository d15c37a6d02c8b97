// Stand-in for the DOTween plug-in (DG.Tweening): creates tweens and runs them each frame from the engine loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();

        static DOTween()
        {
            TweenerCore<float>.s_Lerp = (a, b, t) => a + (b - a) * t;
            TweenerCore<float>.s_Add = (a, b) => a + b;
            TweenerCore<float>.s_Distance = (a, b) => Math.Abs(b - a);
            TweenerCore<Vector3>.s_Lerp = (a, b, t) => a + (b - a) * t;
            TweenerCore<Vector3>.s_Add = (a, b) => a + b;
            TweenerCore<Vector3>.s_Distance = (a, b) => (b - a).magnitude;
            TweenerCore<Color>.s_Lerp = (a, b, t) => a + (b - a) * t;
            TweenerCore<Color>.s_Add = (a, b) => a + b;
            TweenerCore<Color>.s_Distance = (a, b) => (float)Math.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a));
            EngineLoop.TweenUpdate += Update;
            EngineLoop.Resetting += Drop;
        }

        internal static void
        Add(Tween t)
        {
            s_Tweens.Add(t);
        }

        /// <summary>Advances every playing top-level tween; tweens made during this pass start next frame.</summary>
        private static void
        Update(float deltaTime)
        {
            int count = s_Tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween t = s_Tweens[i];
                if (t.m_Active && t.m_Playing && t.m_Parent == null)
                {
                    try
                    {
                        t.Tick(deltaTime);
                    }
                    catch (Exception e)
                    {
                        // As the plug-in's safe mode: a tween whose target or callback fails is dropped.
                        Debug.LogException(e);
                        t.m_Active = false;
                    }
                }
            }
            s_Tweens.RemoveAll(t => !t.m_Active || t.m_Parent != null);
        }

        /// <summary>The engine loop was reset: the old scene's tweens go with it.</summary>
        private static void
        Drop()
        {
            s_Tweens.ForEach(t => t.m_Active = false);
            s_Tweens.Clear();
        }

        /// <summary>Top-level tweens whose target, or which themselves, are the given object.</summary>
        internal static List<Tween>
        Find(object targetOrTween)
        {
            return s_Tweens.FindAll(t => t.m_Active && t.m_Parent == null && (t == targetOrTween || t.m_Target == targetOrTween));
        }

        public static Sequence
        Sequence()
        {
            return new Sequence();
        }

        public static Tweener
        To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, null);
        }

        public static Tweener
        To(Action<float> setter, float startValue, float endValue, float duration)
        {
            return new TweenerCore<float>(() => startValue, setter, endValue, duration, null);
        }

        /// <summary>Kills the tweens of a target (or the given tween); returns how many.</summary>
        public static int
        Kill(object targetOrId, bool complete = false)
        {
            List<Tween> found = Find(targetOrId);
            foreach (Tween t in found)
            {
                t.Kill(complete);
            }
            return found.Count;
        }
    }
}
