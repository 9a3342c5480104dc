// Stand-in for DOTween (DG.Tweening): a small tween engine on the engine stand-in's frame time.
// Each shortcut tweens its value from the value it finds when it starts to the end value; sequences
// place appended, joined and inserted tweens, intervals and callbacks on one timeline; delays, loops
// (Restart and Yoyo, -1 for ever), relative ends, OnComplete, Kill and Duration behave as the callers use them.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Shortcut methods and To build a Tweener whose capture closure reads the start value on first
    /// play and sets apply, then add it to the active list. On each engine tick, Update adds the
    /// frame time, subtracts the delay, starts the tween and calls Goto, then kills and completes
    /// the tween once its full duration has passed. A sequence takes its tweens out of the active
    /// list and drives them itself through Goto at their offsets. DOTween runs its updates from a
    /// component on a hidden GameObject; here the engine tick drives them instead.
    /// </summary>
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    /// <summary>
    /// These enums hold only part of DOTween's values; RotateMode, for one, lacks DOTween's
    /// LocalAxisAdd.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InQuint, OutQuint, InBack, InOutCirc }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, killed, started, nested;
        internal TweenCallback onComplete;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal abstract void Startup();

        /// <summary>Places the tween at time t from its start (loops included).</summary>
        internal abstract void Goto(float t);

        internal void Complete()
        {
            if (onComplete != null) Engine.Safe(() => onComplete());
        }

        protected float LoopPosition(float t, out bool backwards)
        {
            backwards = false;
            if (duration <= 0) return 1;
            int loop = (int)(t / duration);
            float within = t - loop * duration;
            if (loops >= 0 && loop >= loops)
            {
                loop = loops - 1;
                within = duration;
            }
            backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            float f = within / duration;
            return backwards ? 1 - f : f;
        }
    }

    public class Tweener : Tween
    {
        internal Func<object> target;
        internal Action<Tweener> capture;
        internal Action<float> apply;

        internal override void Startup()
        {
            started = true;
            capture(this);
        }

        internal override void Goto(float t)
        {
            // A destroyed target always kills the tween here, whatever Init was given; in DOTween
            // this check belongs to safe mode, which can be switched off.
            var o = target?.Invoke() as UnityEngine.Object;
            if (target != null && o == null)
            {
                killed = true;
                return;
            }
            float f = LoopPosition(Math.Min(t, FullDuration), out _);
            apply(Eases.Evaluate(ease, f));
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        internal readonly List<Item> items = new List<Item>();
        internal float lastInsert;
        int loopIndex;
        float position = -1;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float at, Tween t)
        {
            t.nested = true;
            DOTween.active.Remove(t);
            items.Add(new Item { at = at + t.delay, tween = t });
            duration = Math.Max(duration, at + t.delay + (float.IsInfinity(t.FullDuration) ? 0 : t.FullDuration));
            lastInsert = at;
        }

        internal void AddCallback(TweenCallback callback)
        {
            lastInsert = duration;
            items.Add(new Item { at = duration, callback = callback });
        }

        internal override void Startup() => started = true;

        /// <summary>
        /// A sequence's own ease is never applied in this stub, since positions pass to its items
        /// unchanged; DOTween eases the whole sequence timeline.
        /// </summary>
        internal override void Goto(float t)
        {
            int loop = duration > 0 ? (int)(t / duration) : 0;
            float pos = t - loop * duration;
            if (loops >= 0 && loop >= loops)
            {
                loop = loops - 1;
                pos = duration;
            }
            while (loopIndex < loop && !killed)
            {
                Play(loopIndex, duration);
                loopIndex++;
                Rewind();
            }
            if (!killed) Play(loopIndex, pos);
        }

        void Rewind()
        {
            position = -1;
            foreach (var item in items) item.done = false;
            if (loopType == LoopType.Restart)
                for (int i = items.Count - 1; i >= 0; i--)
                    if (items[i].tween != null && items[i].tween.started) items[i].tween.Goto(0);
        }

        void Play(int loop, float pos)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                float back = duration - pos;
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    Tween t = items[i].tween;
                    if (t != null && t.started) t.Goto(Math.Clamp(back - items[i].at, 0, t.FullDuration));
                }
                position = pos;
                return;
            }
            foreach (var item in items.ToList())
            {
                if (killed) return;
                if (item.done || pos < item.at) continue;
                if (item.callback != null)
                {
                    item.done = true;
                    Engine.Safe(() => item.callback());
                    continue;
                }
                Tween t = item.tween;
                if (!t.started) t.Startup();
                float local = pos - item.at;
                t.Goto(local);
                if (t.killed)
                {
                    // safe mode: a nested tween whose target was destroyed kills its whole sequence
                    killed = true;
                    return;
                }
                if (local >= t.FullDuration)
                {
                    item.done = true;
                    t.Complete();
                }
            }
            position = pos;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            Engine.tick += Update;
            Engine.resetHooks += () =>
            {
                active.Clear();
                Engine.tick += Update;
            };
        }

        /// <summary>
        /// Empty in this stub, so the recycling, safe-mode and log settings passed in are ignored;
        /// DOTween's Init applies them.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            active.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Shortcuts.Make(null, () => getter(), v => setter(v), endValue, duration, Vector3.Lerp, (a, b) => a + b);

        internal static void Register(Tween t) => active.Add(t);

        static void Update(float dt)
        {
            foreach (var t in active.ToList())
            {
                if (t.killed || t.nested)
                {
                    active.Remove(t);
                    continue;
                }
                t.elapsed += dt;
                float time = t.elapsed - t.delay;
                if (time < 0) continue;
                if (!t.started) t.Startup();
                float full = t.FullDuration;
                t.Goto(Math.Min(time, full));
                if (t.killed)
                {
                    active.Remove(t);
                    continue;
                }
                if (time >= full)
                {
                    t.killed = true;
                    active.Remove(t);
                    t.Complete();
                }
            }
        }
    }

    static class Eases
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (-2 * t + 2) * (-2 * t + 2) / 2;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - t, 5);
                case Ease.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1 - (float)Math.Sqrt(1 - 4 * t * t)) / 2
                        : ((float)Math.Sqrt(1 - (-2 * t + 2) * (-2 * t + 2)) + 1) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class Shortcuts
    {
        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var tw = new Tweener { duration = duration, target = target == null ? null : (Func<object>)(() => target) };
            tw.capture = self =>
            {
                T start = get();
                T to = self.relative ? add(start, end) : end;
                self.apply = f => set(lerp(start, to, f));
            };
            DOTween.Register(tw);
            return tw;
        }

        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration) =>
            Make(target, get, set, end, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);

        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            Make(target, get, set, end, duration, Vector3.Lerp, (a, b) => a + b);

        static Tweener Paint(object target, Func<Color> get, Action<Color> set, Color end, float duration) =>
            Make(target, get, set, end, duration, Color.Lerp, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));

        static Tweener Fade(object target, Func<Color> get, Action<Color> set, float end, float duration) =>
            Float(target, () => get().a, a => { Color c = get(); c.a = a; set(c); }, end, duration);

        // RectTransform
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);

        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts; in DOTween, true
        /// rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);

        // Graphic (Image, Text, ProceduralImage, TextMeshPro and TextMeshProUGUI)
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Paint(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        // Transform
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.z, z => target.localPosition = new Vector3(target.localPosition.x, target.localPosition.y, z), endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            Float(target, () => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Float(target, () => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

        /// <summary>Fast takes the short way to the end angles, FastBeyond360 turns through the whole difference,
        /// WorldAxisAdd adds the angles to the starting rotation.</summary>
        static Tweener Rotate(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
        {
            var tw = new Tweener { duration = duration, target = () => target };
            tw.capture = self =>
            {
                Quaternion q0 = get();
                Vector3 e0 = q0.eulerAngles;
                Vector3 to = self.relative ? e0 + end : end;
                if (mode == RotateMode.Fast)
                    to = e0 + new Vector3(Short(to.x - e0.x), Short(to.y - e0.y), Short(to.z - e0.z));
                self.apply = f => set(mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(end * f) * q0 : Quaternion.Euler(Vector3.Lerp(e0, to, f)));
            };
            DOTween.Register(tw);
            return tw;
        }

        static float Short(float d)
        {
            d %= 360;
            if (d > 180) d -= 360;
            if (d < -180) d += 360;
            return d;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, LoopType.Restart);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(s.lastInsert, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.lastInsert = s.duration;
            s.duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to the end and runs OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed) return;
            if (complete && !float.IsInfinity(t.FullDuration))
            {
                if (!t.started) t.Startup();
                t.Goto(t.FullDuration);
                t.killed = true;
                t.Complete();
            }
            t.killed = true;
            DOTween.active.Remove(t);
        }

        public static float Duration(this Tween t, bool includeLoops = true) => includeLoops ? t.FullDuration : t.duration;
    }
}
