// Stand-in for DOTween's Tween, Tweener and Sequence (DOTween is not available here): tweens advance by the frame time of the stand-in player loop, with the loops, easings and sequence callbacks the game's files use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Holds only five of DOTween's easings, while the library's enum has many more, such as the
    /// sine, cubic, back and bounce families, so evaluate never sees those.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InElastic,
    }

    /// <summary>
    /// Lacks DOTween's LoopType.Incremental, so loops here can only restart or go back and forth.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public abstract class Tween
    {
        internal float duration;
        internal float position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        internal bool killed;

        internal Tween(float duration)
        {
            this.duration = duration;
            DOTween.tweens.Add(this);
            DOTween.hook();
        }

        internal void advance(float deltaTime)
        {
            if (!started)
            {
                started = true;
                startup();
            }
            position += deltaTime;
            complete = loops != -1 && position >= duration * loops;
            if (complete)
            {
                position = duration * loops;
            }
            goTo(position);
            if (complete)
            {
                playing = false;
                if (autoKill)
                {
                    killed = true;
                }
            }
        }

        internal void rewind()
        {
            position = 0;
            complete = false;
            playing = false;
            if (started)
            {
                goTo(0);
            }
        }

        internal abstract void startup();

        internal abstract void goTo(float time);
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        readonly UnityEngine.Object target;
        Action<float> apply;

        internal Tweener(float duration, UnityEngine.Object target, Func<Action<float>> setup) : base(duration)
        {
            this.target = target;
            this.setup = setup;
        }

        internal override void startup()
        {
            apply = setup();
        }

        internal override void goTo(float time)
        {
            if (target is not null && target == null)
            {
                killed = true;
                return;
            }
            float fraction;
            if (duration <= 0)
            {
                fraction = 1;
            }
            else
            {
                int loop = Math.Min((int)(time / duration), loops == -1 ? int.MaxValue : loops - 1);
                fraction = time / duration - loop;
                if (loopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    fraction = 1 - fraction;
                }
            }
            apply(evaluate(ease, fraction));
        }

        static float evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InElastic:
                    if (t <= 0 || t >= 1)
                    {
                        return t <= 0 ? 0 : 1;
                    }
                    const float period = 0.3f;
                    return -(MathF.Pow(2, 10 * (t - 1)) * MathF.Sin((t - 1 - period / 4) * 2 * MathF.PI / period));
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }
    }

    /// <summary>
    /// DOTween's Sequence can also Append, Join and Insert tweens. This one holds only intervals
    /// and callbacks, which fire in time order as its position passes them.
    /// </summary>
    public class Sequence : Tween
    {
        readonly List<(float time, TweenCallback callback)> callbacks = new();
        int nextCallback;

        internal Sequence() : base(0)
        {
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            callbacks.Add((atPosition, callback));
            duration = Math.Max(duration, atPosition);
            return this;
        }

        internal override void startup()
        {
            var sorted = callbacks.OrderBy(c => c.time).ToList();
            callbacks.Clear();
            callbacks.AddRange(sorted);
        }

        internal override void goTo(float time)
        {
            if (time == 0)
            {
                nextCallback = 0;
            }
            while (nextCallback < callbacks.Count && callbacks[nextCallback].time <= time && !killed)
            {
                callbacks[nextCallback++].callback();
            }
        }
    }
}
