// Stand-in for the DOTween plug-in (DG.Tweening): chained settings, callbacks and Sequence building.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T
        SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // This stub's setters never check their tween. A null tween makes them throw, and a
            // killed tween still takes the new value. DOTween instead returns a null tween
            // unchanged and leaves a killed one alone.
            t.m_Ease = ease;
            return t;
        }

        /// <summary>amplitude: the overshoot of a Back ease (period is for eases the game doesn't use).</summary>
        public static T
        SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.m_Overshoot = amplitude;
            return SetEase(t, ease);
        }

        /// <summary>-1 loops forever.</summary>
        public static T
        SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.m_Loops = loops == 0 ? 1 : loops;
            t.m_LoopType = loopType;
            return t;
        }

        public static T
        SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.m_Delay = delay;
            return t;
        }

        /// <summary>The end value is taken as an offset from the start value.</summary>
        public static T
        SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.m_Relative = isRelative;
            return t;
        }

        /// <summary>The duration is taken as units per second (ignored inside a Sequence).</summary>
        public static T
        SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.m_SpeedBased = isSpeedBased;
            return t;
        }

        /// <summary>Path tweens: the target faces the path point lookAhead (0-1 of the path) further on.</summary>
        public static Tweener
        SetLookAt(this Tweener t, float lookAhead)
        {
            t.m_LookAhead = lookAhead;
            return t;
        }

        public static T
        OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnStart = action;
            return t;
        }

        public static T
        OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnUpdate = action;
            return t;
        }

        public static T
        OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnStepComplete = action;
            return t;
        }

        public static T
        OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }

        public static T
        OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnKill = action;
            return t;
        }

        public static Sequence
        Append(this Sequence s, Tween t)
        {
            return s.Place(s.m_Duration, t);
        }

        public static Sequence
        Join(this Sequence s, Tween t)
        {
            return s.Place(s.m_LastStart, t);
        }

        public static Sequence
        Insert(this Sequence s, float atPosition, Tween t)
        {
            return s.Place(atPosition, t);
        }

        public static Sequence
        AppendInterval(this Sequence s, float interval)
        {
            s.m_Duration += interval;
            return s;
        }

        public static Sequence
        AppendCallback(this Sequence s, TweenCallback callback)
        {
            return InsertCallback(s, s.m_Duration, callback);
        }

        public static Sequence
        InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            return s.Place(atPosition, new TweenerCore<float>(() => 0f, x => { }, 0f, 0f, null) { m_OnComplete = callback });
        }
    }
}
