// Stand-in for DOTween's static API and extension methods (DOTween is not available here): starts tweens on values, transforms and lights and advances them once a frame from UnityEngine.StandInPlayer.lateFrame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new();

        internal static void hook()
        {
            StandInPlayer.lateFrame -= update;
            StandInPlayer.lateFrame += update;
        }

        /// <summary>
        /// Tweens advance here on each StandInPlayer.lateFrame by Time.deltaTime, whereas DOTween
        /// by default advances its tweens during the Update phase.
        /// </summary>
        static void update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.playing && !tween.killed)
                {
                    tween.advance(Time.deltaTime);
                }
            }
            tweens.RemoveAll(t => t.killed);
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(duration, null, () => e => setter(startValue + (endValue - startValue) * e));
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, target, () =>
            {
                Vector3 start = target.position;
                return e => target.position = start + (endValue - start) * e;
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, target, () =>
            {
                Vector3 start = target.eulerAngles;
                Vector3 delta = new Vector3(shortestAngle(endValue.x - start.x), shortestAngle(endValue.y - start.y), shortestAngle(endValue.z - start.z));
                return e => target.eulerAngles = start + delta * e;
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, target, () =>
            {
                Vector3 start = target.localScale;
                return e => target.localScale = start + (endValue - start) * e;
            });
        }

        public static Tweener DOColor(this Light target, Color endValue, float duration)
        {
            return new Tweener(duration, target, () =>
            {
                Color start = target.color;
                return e => target.color = new Color(
                    start.r + (endValue.r - start.r) * e,
                    start.g + (endValue.g - start.g) * e,
                    start.b + (endValue.b - start.b) * e,
                    start.a + (endValue.a - start.a) * e);
            });
        }

        static float shortestAngle(float degrees)
        {
            degrees %= 360;
            return degrees > 180 ? degrees - 360 : degrees < -180 ? degrees + 360 : degrees;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = !t.killed && !t.complete;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            t.Play();
        }

        public static void Rewind(this Tween t)
        {
            if (!t.killed)
            {
                t.rewind();
            }
        }

        /// <summary>
        /// DOTween's Kill takes an optional complete flag that first jumps the tween to its end.
        /// This stub has no such flag and leaves the target where it is. The killed tween stays in
        /// the list until the next update drops it.
        /// </summary>
        public static void Kill(this Tween t)
        {
            t.killed = true;
            t.playing = false;
        }
    }
}
