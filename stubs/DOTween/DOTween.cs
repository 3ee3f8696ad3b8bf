// Stands for DOTween (DG.Tweening). Here: tweens and sequences advance on FrameLoop.Updating by the
// scaled Time.deltaTime, take their start values when they start (after SetDelay), set the end value
// when they end, then call OnComplete and OnKill. A tween whose target was destroyed is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal float duration, delay, waited, position;
        internal Ease ease = Ease.OutQuad;
        internal bool speedBased, started, complete, killed, playing = true;
        internal TweenCallback onComplete, onKill;
        internal UnityEngine.Object target;
        internal bool nested;

        /// <summary>Takes the start values; returns the length of the way, for speed-based tweens.</summary>
        internal abstract float Start();
        internal abstract void Goto(float time);

        internal void Begin()
        {
            started = true;
            float distance = Start();
            if (speedBased) duration = duration > 0 ? distance / duration : 0;
        }

        internal float Eased(float t)
        {
            t = duration > 0 ? Math.Min(1, Math.Max(0, t / duration)) : 1;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        internal void Complete()
        {
            if (complete) return;
            complete = true;
            onComplete?.Invoke();
        }

        internal void KillNow()
        {
            if (killed) return;
            killed = true;
            onKill?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        readonly Func<(Action<float> apply, float distance)> setup;
        Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<(Action<float>, float)> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            Tweens.Add(this);
        }

        internal override float Start()
        {
            var (a, distance) = setup();
            apply = a;
            return distance;
        }

        internal override void Goto(float time) => apply(Eased(time));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        readonly HashSet<int> done = new HashSet<int>();
        float lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
            Tweens.Add(this);
        }

        internal Sequence Insert(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null) tween.nested = true;
            items.Add((at, tween, callback));
            duration = Math.Max(duration, at + (tween?.duration ?? 0));
            return this;
        }

        internal Sequence Append(Tween t)
        {
            lastStart = duration;
            return Insert(duration, t, null);
        }

        internal Sequence Join(Tween t) => Insert(lastStart, t, null);
        internal Sequence Interval(float seconds) => Insert(duration + seconds, null, null);
        internal Sequence Callback(TweenCallback c) => Insert(duration, null, c);

        internal override float Start() => duration;

        internal override void Goto(float time)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var (at, tween, callback) = items[i];
                if (time < at || done.Contains(i)) continue;
                if (tween != null)
                {
                    if (!tween.started) tween.Begin();
                    tween.Goto(time - at);
                    if (time - at < tween.duration) continue;
                    tween.Complete();
                }
                else callback?.Invoke();
                done.Add(i);
            }
        }
    }

    /// <summary>The running tweens, pumped on FrameLoop.Updating and dropped on FrameLoop.Resetting.</summary>
    internal static class Tweens
    {
        static readonly List<Tween> running = new List<Tween>();

        static Tweens()
        {
            FrameLoop.Updating += Update;
            FrameLoop.Resetting += running.Clear;
        }

        internal static void Add(Tween t) => running.Add(t);

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in running.ToArray())
            {
                if (t.killed || t.nested)
                {
                    running.Remove(t);
                    continue;
                }
                if (!t.playing) continue;
                if (!ReferenceEquals(t.target, null) && t.target == null)
                {
                    Kill(t, false);
                    continue;
                }
                float step = dt;
                if (t.waited < t.delay)
                {
                    t.waited += dt;
                    if (t.waited < t.delay) continue;
                    step = t.waited - t.delay;
                }
                if (!t.started) t.Begin();
                t.position += step;
                t.Goto(t.position);
                if (t.position >= t.duration)
                {
                    t.Complete();
                    Kill(t, false);
                }
            }
        }

        /// <summary>
        /// This matches by target reference only and never completes. The real DOTween.Kill also
        /// matches tween ids, and with complete set to true it completes the tweens first.
        /// DOTween.Kill here drops that argument.
        /// </summary>
        internal static int KillTarget(object target)
        {
            var found = running.Where(t => ReferenceEquals(t.target, target)).ToArray();
            foreach (var t in found) Kill(t, false);
            return found.Length;
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (t.killed) return;
            if (complete)
            {
                if (!t.started) t.Begin();
                t.Goto(t.duration);
                t.Complete();
            }
            running.Remove(t);
            t.KillNow();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the running tweens of that target; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) => Tweens.KillTarget(targetOrId);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            new Tweener(null, duration, () => (p => setter(startValue + (endValue - startValue) * p), Math.Abs(endValue - startValue)));
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }

        public static void Kill(this Tween t, bool complete = false) => Tweens.Kill(t, complete);

        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);

        sealed class TweenWait : YieldInstruction
        {
            readonly Tween tween;
            public TweenWait(Tween tween) => this.tween = tween;
            internal override Func<bool> Begin() => () => !tween.killed && !tween.complete;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.Interval(interval);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Callback(callback);

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>The duration given is then a speed: units (or degrees) per second.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            t.speedBased = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            new Tweener(t, duration, () =>
            {
                var from = get();
                var to = end(from);
                return (p => set(Vector3.LerpUnclamped(from, to, p)), (to - from).magnitude);
            });

        /// <summary>
        /// snapping is ignored here, while DOTween rounds the values to whole numbers. The same
        /// holds for DOMoveX and DOVerticalNormalizedPos.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, duration, () => target.position, v => target.position = v, _ => endValue);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(target, duration, () => target.position, v => target.position = v, from => new Vector3(endValue, from.y, from.z));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            Vector(target, duration, () => target.localScale, v => target.localScale = v, _ => Vector3.one * endValue);

        /// <summary>
        /// mode is ignored, so the rotation always takes the shortest way. In DOTween,
        /// FastBeyond360 and the axis-add modes can turn further or add to the current rotation.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            new Tweener(target, duration, () =>
            {
                var from = target.rotation;
                var to = Quaternion.Euler(endValue);
                float dot = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w, sign = dot < 0 ? -1 : 1;
                float angle = (float)(2 * Math.Acos(Math.Min(1, Math.Abs(dot))) * Mathf.Rad2Deg);
                return (p =>
                {
                    var q = new Quaternion(from.x + (sign * to.x - from.x) * p, from.y + (sign * to.y - from.y) * p,
                        from.z + (sign * to.z - from.z) * p, from.w + (sign * to.w - from.w) * p);
                    float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                    target.rotation = p >= 1 ? to : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
                }, angle);
            });

        /// <summary>Shakes away from the start and comes back to it; vibrato is the number of swings.</summary>
        static Tweener Punch(Transform t, float duration, int vibrato, Func<Vector3> get, Action<Vector3> set, Vector3 punch) =>
            new Tweener(t, duration, () =>
            {
                var from = get();
                float swings = Math.Max(1, vibrato);
                return (p => set(from + punch * ((1 - p) * (float)Math.Sin(p * Math.PI * swings))), punch.magnitude);
            }) { ease = Ease.Linear };

        /// <summary>
        /// elasticity and snapping are ignored here, for this and DOPunchScale. In DOTween,
        /// elasticity sets how far the punch swings back past the start.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            Punch(target, duration, vibrato, () => target.localPosition, v => target.localPosition = v, punch);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Punch(target, duration, vibrato, () => target.localScale, v => target.localScale = v, punch);
    }

    /// <summary>The module methods of DOTween for UI and audio.</summary>
    public static class DOTweenModuleUI
    {
        internal static Tweener Float(UnityEngine.Object target, float duration, Func<float> get, Action<float> set, float end) =>
            new Tweener(target, duration, () =>
            {
                float from = get();
                return (p => set(from + (end - from) * p), Math.Abs(end - from));
            });

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Float(target, duration, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Float(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) =>
            Float(target, duration, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue);
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTweenModuleUI.Float(target, duration, () => target.volume, v => target.volume = v, endValue);
    }
}
