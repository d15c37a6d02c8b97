// Stand-in for the DOTween plug-in (DG.Tweening): the DO... shortcuts on engine objects the game calls.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        #region Helpers
        private static Tweener
        Float(object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, target);
        }

        private static Tweener
        Vector(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector3>(getter, v => setter(snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v), endValue, duration, target);
        }

        private static Tweener
        Axis(Transform target, Func<Vector3> getter, Action<Vector3> setter, int axis, float endValue, float duration)
        {
            return Float(target, () => getter()[axis], x => { Vector3 v = getter(); v[axis] = x; setter(v); }, endValue, duration);
        }

        /// <summary>
        /// A run from 0 to 1 whose setter is built when the tween starts (start values captured then).
        /// </summary>
        private static Tweener
        Run(Transform target, float duration, Func<Action<float>> begin)
        {
            Action<float> apply = null;
            return Float(target, () => { apply = begin(); return 0f; }, x => apply(x), 1f, duration);
        }

        /// <summary>Start value plus offset(x); at x = 1 the start value exactly.</summary>
        private static Tweener
        Oscillate(Transform target, Func<Vector3> getter, Action<Vector3> setter, float duration, Func<float, Vector3> offset)
        {
            return Run(target, duration, () =>
            {
                Vector3 start = getter();
                return x => setter(x >= 1f ? start : start + offset(x));
            });
        }

        /// <summary>Half-swings in the whole run: vibrato per second, at least one.</summary>
        private static int
        Swings(int vibrato, float duration)
        {
            return Math.Max(1, (int)Math.Round(vibrato * duration));
        }

        private static Tweener
        Punch(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            int n = Swings(vibrato, duration);
            return Oscillate(target, getter, setter, duration, x =>
            {
                // Each half-swing is smaller than the last; the swings back are scaled by elasticity.
                float s = (float)Math.Sin(Math.PI * n * x);
                return punch * ((s < 0f ? s * elasticity : s) * (1f - (float)Math.Floor(n * x) / n));
            });
        }

        /// <summary>Deterministic: each axis swings at its own rate (randomness is not used).</summary>
        private static Tweener
        Shake(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 strength, float duration, int vibrato, bool fadeOut)
        {
            int n = Swings(vibrato, duration);
            return Oscillate(target, getter, setter, duration, x =>
            {
                Vector3 s = new Vector3(
                    strength.x * (float)Math.Sin(Math.PI * n * x),
                    strength.y * (float)Math.Sin(Math.PI * (n + 1) * x),
                    strength.z * (float)Math.Sin(Math.PI * (n + 2) * x));
                return fadeOut ? s * (1f - x) : s;
            });
        }

        private static Tweener
        Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Quaternion start = Quaternion.identity;
            bool add = mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd;
            TweenerCore<Vector3> t = new TweenerCore<Vector3>(() =>
            {
                start = local ? target.localRotation : target.rotation;
                return add ? Vector3.zero : start.eulerAngles;
            }, v =>
            {
                Quaternion r = mode == RotateMode.LocalAxisAdd ? start * Quaternion.Euler(v)
                    : mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(v) * start : Quaternion.Euler(v);
                if (local) target.localRotation = r;
                else target.rotation = r;
            }, endValue, duration, target);
            if (mode == RotateMode.Fast)
            {
                t.m_FixEnd = (s, e) => s + new Vector3(Mathf.DeltaAngle(s.x, e.x), Mathf.DeltaAngle(s.y, e.y), Mathf.DeltaAngle(s.z, e.z));
            }
            return t;
        }

        /// <summary>The path starts at the target's position and goes through the waypoints at even speed.</summary>
        private static Tweener
        Path(Transform target, Vector3[] waypoints, float duration, PathType pathType, bool local)
        {
            Tweener t = null;
            t = Run(target, duration, () =>
            {
                Vector3[] p = new Vector3[waypoints.Length + 1];
                p[0] = local ? target.localPosition : target.position;
                waypoints.CopyTo(p, 1);
                float[] lengths = new float[p.Length];
                for (int i = 1; i < p.Length; i++)
                {
                    lengths[i] = lengths[i - 1] + (p[i] - p[i - 1]).magnitude;
                }
                return x =>
                {
                    Vector3 position = PathPoint(p, lengths, pathType, x);
                    if (local) target.localPosition = position;
                    else target.position = position;
                    if (t.m_LookAhead > 0f)
                    {
                        float a = Math.Min(x, 1f - t.m_LookAhead);
                        Vector3 direction = PathPoint(p, lengths, pathType, a + t.m_LookAhead) - PathPoint(p, lengths, pathType, a);
                        if (direction.sqrMagnitude <= 0f) return;
                        if (local) target.localRotation = Quaternion.LookRotation(direction);
                        else target.rotation = Quaternion.LookRotation(direction);
                    }
                };
            });
            return t;
        }

        private static Vector3
        PathPoint(Vector3[] p, float[] lengths, PathType pathType, float x)
        {
            if (p.Length < 2) return p[0];
            float length = Mathf.Clamp01(x) * lengths[p.Length - 1];
            int i = 1;
            while (i < p.Length - 1 && lengths[i] < length) i++;
            float segment = lengths[i] - lengths[i - 1];
            float u = segment > 0f ? (length - lengths[i - 1]) / segment : 1f;
            Vector3 a = p[Math.Max(i - 2, 0)], b = p[i - 1], c = p[i], d = p[Math.Min(i + 1, p.Length - 1)];
            if (pathType == PathType.Linear) return b + (c - b) * u;
            // Catmull-Rom through b and c.
            return 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - d) * (u * u) + (3f * b - a - 3f * c + d) * (u * u * u));
        }
        #endregion

        #region Transform
        public static Tweener
        DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static Tweener
        DOMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, v => target.position = v, 0, endValue, duration);
        }

        public static Tweener
        DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration);
        }

        public static Tweener
        DOMoveZ(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, v => target.position = v, 2, endValue, duration);
        }

        public static Tweener
        DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener
        DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);
        }

        public static Tweener
        DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration);
        }

        public static Tweener
        DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 2, endValue, duration);
        }

        public static Tweener
        DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener
        DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, Vector3.one * endValue, duration);
        }

        public static Tweener
        DOScaleX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);
        }

        public static Tweener
        DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener
        DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        /// <summary>Goes to the end value in numJumps hops of height jumpPower.</summary>
        public static Tweener
        DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // This stub returns a plain Tweener that moves in a straight line from start to end,
            // adds an arc of height jumpPower for each hop, and ignores snapping. DOTween's
            // DOLocalJump instead returns a Sequence, and it rounds positions when snapping is
            // true.
            int n = Math.Max(numJumps, 1);
            return Run(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return x =>
                {
                    float f = x * n - (float)Math.Floor(x * n);
                    target.localPosition = start + (endValue - start) * x + Vector3.up * (jumpPower * 4f * f * (1f - f));
                };
            });
        }

        public static Tweener
        DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            // pathMode and resolution are ignored in this stub. DOTween uses resolution to split
            // CatmullRom paths into segments, and uses pathMode for the path's orientation.
            return Path(target, path, duration, pathType, false);
        }

        public static Tweener
        DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            return Path(target, path, duration, pathType, true);
        }

        public static Tweener
        DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener
        DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener
        DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // randomness is ignored in this stub. The shake has no random direction, so identical
            // calls give identical motion.
            return DOShakePosition(target, duration, Vector3.one * strength, vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener
        DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // This stub ignores snapping and randomness. In DOTween, snapping rounds the shaken
            // position to whole values, and randomness varies the shake direction.
            return Shake(target, () => target.localPosition, v => target.localPosition = v, strength, duration, vibrato, fadeOut);
        }

        public static Tweener
        DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            // randomness is ignored here as well, so the rotation shake is deterministic, unlike
            // DOTween's randomized shake.
            return Shake(target, () => target.localEulerAngles, v => target.localEulerAngles = v, strength, duration, vibrato, fadeOut);
        }

        public static Tweener
        DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target, () => target.localScale, v => target.localScale = v, Vector3.one * strength, duration, vibrato, fadeOut);
        }

        /// <summary>Completes every tween whose target this is; returns how many.</summary>
        public static int
        DOComplete(this Component target, bool withCallbacks = false)
        {
            // withCallbacks is ignored in this stub. DOTween uses it to decide whether a
            // Sequence's internal callbacks fire when the Sequence is completed.
            var found = DOTween.Find(target);
            foreach (Tween t in found)
            {
                t.Complete();
            }
            // The returned count includes every tween found for the target, even ones that
            // Complete skipped because they were inactive or looped endlessly. DOTween returns
            // only the number of tweens it actually completed.
            return found.Count;
        }
        #endregion

        #region Other engine objects
        public static Tweener
        DOFade(this Material target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener
        DOFade(this Material target, float endValue, string property, float duration)
        {
            return Float(target, () => target.GetColor(property).a, a => { Color c = target.GetColor(property); c.a = a; target.SetColor(property, c); }, endValue, duration);
        }

        public static Tweener
        DOColor(this Material target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener
        DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Float(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);
        }

        public static Tweener
        DOColor(this Light target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener
        DOIntensity(this Light target, float endValue, float duration)
        {
            return Float(target, () => target.intensity, x => target.intensity = x, endValue, duration);
        }

        public static Tweener
        DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.fieldOfView, x => target.fieldOfView = x, endValue, duration);
        }

        public static Tweener
        DOTime(this TrailRenderer target, float endValue, float duration)
        {
            return Float(target, () => target.time, x => target.time = x, endValue, duration);
        }
        #endregion
    }
}
