// Stand-in for the DOTween plug-in (DG.Tweening): controlling a running tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        /// <summary>Stops the tween for good; with complete, it first jumps to its end (not for endless loops).</summary>
        public static void
        Kill(this Tween t, bool complete = false)
        {
            if (complete) Complete(t);
            t.Kill();
        }

        public static void
        Complete(this Tween t)
        {
            if (t.m_Active && t.m_Loops > 0) t.GoTo(float.PositiveInfinity);
        }

        public static T
        Pause<T>(this T t) where T : Tween
        {
            t.m_Playing = false;
            return t;
        }

        public static T
        Play<T>(this T t) where T : Tween
        {
            t.m_Playing = true;
            return t;
        }

        public static bool
        IsPlaying(this Tween t)
        {
            return t.m_Active && t.m_Playing && !t.m_Complete;
        }
    }
}
