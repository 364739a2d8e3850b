// Stands in for DOTween (DG.Tweening): tweens and sequences that a hidden manager object advances
// every frame, on scaled or unscaled time, with the settings, eases and callbacks the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InQuad, OutQuad, InQuart, InCirc }

    public enum LoopType { Restart, Yoyo }

    public enum UpdateType { Normal }

    public enum RotateMode { Fast }

    public enum AxisConstraint { None = 0, Y = 4 }

    public enum LogBehaviour { ErrorsOnly }

    /// <summary>Starts playing on the first frame after it is made; a nested tween is driven by its sequence.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, loopIdx = -1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, playing = true, started, complete, nested, unscaled, autoKill = true, relative;
        internal TweenCallback onUpdate, onComplete;

        internal Tween()
        {
            DOTween.Add(this);
        }

        /// <summary>Length inside a sequence: delay plus every loop (an endless loop counts once).</summary>
        internal float Full => delay + duration * Math.Max(loops, 1);

        internal abstract void Startup();

        internal abstract void Apply(float loopPos, int loop);

        /// <summary>Puts the tween at pos seconds after its start (delay included).</summary>
        internal void Goto(float pos)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                DoKill();
                return;
            }
            if (!started && pos < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            pos = Math.Max(0f, pos - delay);
            bool done = loops >= 0 && pos >= duration * loops;
            int idx = done ? Math.Max(loops - 1, 0) : duration > 0 ? (int)(pos / duration) : 0;
            float lp = done ? duration : Math.Min(pos - idx * duration, duration);
            if (loopType == LoopType.Yoyo && idx % 2 == 1)
            {
                lp = duration - lp;
            }
            Apply(lp, idx);
            if (!active)
            {
                return;
            }
            DOTween.Call(onUpdate);
            if (done && !complete)
            {
                complete = true;
                DOTween.Call(onComplete);
                if (autoKill)
                {
                    DoKill();
                }
            }
            complete = done;
        }

        internal void DoComplete()
        {
            if (!nested && loops >= 0)
            {
                elapsed = Full;
                Goto(elapsed);
            }
        }

        internal void DoKill()
        {
            if (active && !nested)
            {
                active = false;
                DOTween.live.Remove(this);
            }
        }
    }

    /// <summary>Moves one value from its start (read when the tween starts) to its end along the ease.</summary>
    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;

        internal Tweener()
        {
        }

        internal override void Startup() => startup();

        internal override void Apply(float loopPos, int loop) => apply(duration > 0 ? DOTween.Eval(ease, loopPos / duration) : 1f);
    }

    /// <summary>Nested tweens, intervals and callbacks on one timeline; it can be added to only until it starts.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback call)> items = new List<(float, Tween, TweenCallback)>();
        float last, prev = -1;
        bool locked;

        internal Sequence()
        {
        }

        Sequence Add(float at, Tween t, TweenCallback call, float length)
        {
            if (locked || t != null && (t.nested || !t.active))
            {
                return this;
            }
            if (t != null)
            {
                t.nested = true;
                DOTween.live.Remove(t);
                length = t.Full;
            }
            if (t != null || call != null)
            {
                items.Add((at, t, call));
            }
            last = at;
            duration = Math.Max(duration, at + length);
            return this;
        }

        public Sequence Append(Tween t) => Add(duration, t, null, 0);

        public Sequence Join(Tween t) => Add(last, t, null, 0);

        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null, 0);

        public Sequence AppendInterval(float interval) => Add(duration, null, null, interval);

        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback, 0);

        internal override void Startup() => locked = true;

        internal override void Apply(float loopPos, int loop)
        {
            if (loop != loopIdx && loopIdx >= 0)
            {
                Render(loopType == LoopType.Yoyo && loopIdx % 2 == 1 ? 0 : duration);
                if (loopType == LoopType.Restart)
                {
                    prev = -1;
                }
            }
            loopIdx = loop;
            Render(loopPos);
        }

        // Callbacks fire when the playhead passes them forward; nested tweens follow the playhead.
        void Render(float p)
        {
            for (int i = 0; i < items.Count && active; i++)
            {
                var (at, t, call) = items[i];
                if (call != null)
                {
                    if (prev < at && at <= p)
                    {
                        DOTween.Call(call);
                    }
                }
                else if (p >= at || t.started)
                {
                    t.Goto(Math.Clamp(p - at, 0f, t.Full));
                }
            }
            prev = p;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> live = new List<Tween>();
        static DOTweenComponent manager;
        static readonly System.Random rng = new System.Random();

        internal static void Add(Tween t)
        {
            if (manager == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                manager = go.AddComponent<DOTweenComponent>();
            }
            live.Add(t);
        }

        internal static void Call(TweenCallback call)
        {
            try
            {
                call?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween callback error: " + e);
            }
        }

        internal static float Eval(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InQuart: return t * t * t * t;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                default: return t * (2f - t);
            }
        }

        /// <summary>
        /// Every argument is ignored and nothing is set up in this stub: the manager object is made
        /// by the first tween instead, whereas DOTween's Init applies the recycling, safe mode and
        /// log settings it is given.
        /// </summary>
        public static void Init(bool recycleAllByDefault = false, bool useSafeMode = true, LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly)
        {
        }

        public static Sequence Sequence() => new Sequence();

        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var t = new Tweener { target = target, duration = duration };
            T from = default, to = end;
            t.startup = () =>
            {
                from = getter();
                to = t.relative ? add(from, end) : end;
            };
            t.apply = k => setter(lerp(from, to, k));
            return t;
        }

        internal static Tweener F(object target, DOGetter<float> g, DOSetter<float> s, float end, float d) =>
            Make(target, g, s, end, d, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        internal static Tweener V3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d) =>
            Make(target, g, s, end, d, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        internal static Tweener V4(object target, DOGetter<Vector4> g, DOSetter<Vector4> s, Vector4 end, float d) =>
            Make(target, g, s, end, d, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        internal static Tweener C(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float d) =>
            Make(target, g, s, end, d, (a, b, k) => a + (b - a) * k, (a, b) => a + b);

        internal static Tweener Q(object target, DOGetter<Quaternion> g, DOSetter<Quaternion> s, Vector3 endEuler, float d) =>
            Make(target, g, s, Quaternion.Euler(endEuler), d, (a, b, k) => Quaternion.Slerp(a, b, k), (a, b) => a * b);

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) => F(null, getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) => V3(null, getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) => C(null, getter, setter, endValue, duration);

        /// <summary>A tween of a value no getter reads: it runs from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) => F(null, () => startValue, setter, endValue, duration);

        /// <summary>
        /// randomness is ignored in this stub, so each offset may point any way, unlike DOTween,
        /// which uses it to set how random the shake's directions are.
        /// </summary>
        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool ignoreZAxis = true) =>
            Shake(null, getter, setter, duration, new Vector3(strength, strength, strength), vibrato, ignoreZAxis);

        /// <summary>Passes through vibrato random offsets a second, fading out, and ends where it began.</summary>
        internal static Tweener Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, bool ignoreZAxis)
        {
            var t = new Tweener { target = target, duration = duration, ease = Ease.Linear };
            Vector3 from = default;
            var points = new Vector3[Math.Max(2, (int)(vibrato * duration)) + 1];
            t.startup = () =>
            {
                from = getter();
                for (int i = 1; i < points.Length - 1; i++)
                {
                    float fade = 1f - (float)i / (points.Length - 1);
                    points[i] = new Vector3(strength.x * R(), strength.y * R(), ignoreZAxis ? 0f : strength.z * R()) * fade;
                }
            };
            t.apply = k =>
            {
                float x = k * (points.Length - 1);
                int i = Math.Min((int)x, points.Length - 2);
                setter(from + points[i] + (points[i + 1] - points[i]) * (x - i));
            };
            return t;
        }

        static float R() => (float)(rng.NextDouble() * 2 - 1);

        /// <summary>Kills the running tweens of that target (not those nested in sequences); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Only targets are matched in this stub, whereas DOTween's Kill also finds tweens by
            // an id.
            int n = 0;
            foreach (var t in live.ToArray())
            {
                if (t.active && t.target == targetOrId)
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }
    }

    /// <summary>The hidden manager: its Update advances every live tween.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            foreach (var t in DOTween.live.ToArray())
            {
                if (!t.active || !t.playing || t.nested)
                {
                    continue;
                }
                t.elapsed += t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    t.Goto(t.elapsed);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: tween killed after an error: " + e);
                    t.DoKill();
                }
            }
        }

        void OnDestroy()
        {
            DOTween.live.Clear();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween => t.SetUpdate(isIndependentUpdate);

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>Controls; each does nothing on a null or killed tween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.active)
            {
                if (complete)
                {
                    t.DoComplete();
                }
                t.DoKill();
            }
        }

        public static void Complete(this Tween t)
        {
            if (t != null && t.active)
            {
                t.DoComplete();
            }
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.playing = true;
            }
            return t;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static float Duration(this Tween t, bool includeLoops = true) =>
            !includeLoops ? t.duration : t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
    }
}
