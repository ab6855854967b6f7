// Stands in for DOTween (DG.Tweening), the tweening library: a small working replacement written from the
// game's calls. Tweens advance once per frame in the engine's frame loop (TweenManager.Update, scaled time).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The game only imports these two namespaces; a namespace needs a type to be importable from another assembly.
namespace DG.Tweening.Core { internal static class Placeholder { } }
namespace DG.Tweening.Plugins.Options { internal static class Placeholder { } }

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>The eases the game names; each value is 1 + 3 * family (Sine, Quad, Quart, Back) + kind (In, Out, InOut), as Easing reads it.</summary>
    public enum Ease { Linear, OutSine = 2, InOutSine, OutQuad = 5, InQuart = 7, OutQuart, InBack = 10, OutBack }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// A tween's clock: it waits its delay, starts (takes its start values) on the first tick after that,
    /// plays its loops and completes once at the very end. Created tweens play on their own from the next
    /// tick; a tween appended to a Sequence is played by it instead.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float delay, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, started, completed, killed;
        internal Sequence owner;
        internal TweenCallback onComplete;
        internal const float Slack = 1e-4f;   // frame times summed in float fall a hair short of a whole duration

        internal Tween(object target) { this.target = target; TweenManager.Add(this); }

        internal abstract float Duration { get; }
        internal abstract void Begin();
        internal abstract void Apply(int loop, float u);

        internal float Length => delay + (loops < 0 ? float.PositiveInfinity : Duration * loops);
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        /// <summary>Moves the tween to `pos` seconds after it was created (delay included) and applies it.</summary>
        internal void Goto(float pos)
        {
            position = pos;
            if (pos < delay - Slack) return;
            if (!started) { started = true; Begin(); }
            float d = Duration, p = Math.Max(0f, pos - delay);
            bool done = d <= 0 || (loops >= 0 && p >= d * loops - Slack);
            int loop = done ? Math.Max(loops, 1) - 1 : (int)(p / d);
            Apply(loop, done ? 1f : p / d - loop);
            if (done && !completed) { completed = true; onComplete?.Invoke(); }
        }

        internal void Rewind() { completed = false; if (started) Apply(0, 0f); }

        internal virtual void MarkKilled() { killed = true; }
    }

    /// <summary>A tween of one value from its start (taken when it starts) to an end value.</summary>
    public sealed class Tweener : Tween
    {
        readonly float duration;
        internal Action begin;
        internal Action<float> set;

        internal Tweener(object target, float duration) : base(target) { this.duration = duration; }

        internal override float Duration => duration;
        internal override void Begin() { if (!TargetGone) begin(); }

        internal override void Apply(int loop, float u)
        {
            if (TargetGone) return;
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            float x = Easing.Evaluate(ease, back ? 1f - u : u);
            set(x);
        }

        /// <summary>A tween whose value at eased progress x is lerp(start, end, x); relative: end = start + endValue.</summary>
        internal static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, T endValue,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var t = new Tweener(target, duration);
            T from = default, to = default;
            t.begin = () => { from = get(); to = t.relative ? add(from, endValue) : endValue; };
            t.set = x => set(lerp(from, to, x));
            return t;
        }
    }

    /// <summary>Tweens played one after another (Append), with pauses (AppendInterval). Runs on linear time.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        readonly List<float> starts = new List<float>();
        float end;
        int lastLoop;

        internal Sequence() : base(null) { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null || t.owner != null || t.killed) return this;
            TweenManager.Remove(t);
            t.owner = this;
            if (t.loops < 0) t.loops = 1;
            children.Add(t);
            starts.Add(end);
            end += t.Length;
            return this;
        }

        public Sequence AppendInterval(float interval) { end += interval; return this; }

        internal override float Duration => end;
        internal override void Begin() { lastLoop = 0; }

        internal override void Apply(int loop, float u)
        {
            if (loop != lastLoop)
            {
                // A new loop: finish the last one, then put every tween back at its start (Yoyo turns back instead).
                if (loopType != LoopType.Yoyo)
                {
                    Seek(end);
                    for (int i = children.Count - 1; i >= 0; i--) children[i].Rewind();
                }
                lastLoop = loop;
            }
            Seek(loopType == LoopType.Yoyo && loop % 2 == 1 ? (1f - u) * end : u * end);
        }

        void Seek(float time)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Tween c = children[i];
                if (c.started || time >= starts[i] - Slack) c.Goto(Math.Max(0f, Math.Min(time - starts[i], c.Length)));
            }
        }

        internal override void MarkKilled() { killed = true; foreach (Tween c in children) c.killed = true; }
    }

    public static class DOTween
    {
        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, endValue, Color.LerpUnclamped, (a, b) => a + b);

        public static Tweener To(Func<Rect> getter, Action<Rect> setter, Rect endValue, float duration) =>
            Tweener.Make(null, duration, getter, setter, endValue,
                (a, b, x) => new Rect(Mathf.LerpUnclamped(a.x, b.x, x), Mathf.LerpUnclamped(a.y, b.y, x),
                    Mathf.LerpUnclamped(a.width, b.width, x), Mathf.LerpUnclamped(a.height, b.height, x)),
                (a, b) => new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height));

        public static Sequence Sequence() => new Sequence();
    }

    /// <summary>Settings chained onto a tween, and its controls.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>End value = start value + the given one (a Sequence ignores it).</summary>
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        /// <summary>-1 loops forever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        /// <summary>Called once, when the last loop ends (not when the tween is killed).</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        /// <summary>Tweens play as soon as they are made; nothing to do.</summary>
        public static T Play<T>(this T t) where T : Tween => t;

        /// <summary>Stops the tween; `complete` first moves it to its end and completes it. A null tween is ignored.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed || t.owner != null) return;
            if (complete && t.loops >= 0) t.Goto(t.Length);
            t.MarkKilled();
        }

        /// <summary>For `yield return` in a coroutine: waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);

        sealed class TweenWait : CustomYieldInstruction
        {
            readonly Tween t;
            public TweenWait(Tween t) { this.t = t; }
            public override bool keepWaiting => t != null && !t.completed && !t.killed;
        }
    }

    /// <summary>The DO... shortcuts on the engine's components. Each tween's target is the component it is called on.</summary>
    public static class ShortcutExtensions
    {
        static Tweener Float(object target, float duration, Func<float> get, Action<float> set, float end) =>
            Tweener.Make(target, duration, get, set, end, Mathf.LerpUnclamped, (a, b) => a + b);

        static Tweener Vec3(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) =>
            Tweener.Make(target, duration, get, set, end, Vector3.LerpUnclamped, (a, b) => a + b);

        static Tweener Vec2(object target, float duration, Func<Vector2> get, Action<Vector2> set, Vector2 end) =>
            Tweener.Make(target, duration, get, set, end, Vector2.LerpUnclamped, (a, b) => a + b);

        static Tweener Col(object target, float duration, Func<Color> get, Action<Color> set, Color end) =>
            Tweener.Make(target, duration, get, set, end, Color.LerpUnclamped, (a, b) => a + b);

        // Transform

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vec3(t, duration, () => t.localScale, v => t.localScale = v, endValue);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            Vec3(t, duration, () => t.position, v => t.position = v, endValue);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration) =>
            Float(t, duration, () => t.position.x, x => { Vector3 p = t.position; p.x = x; t.position = p; }, endValue);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
            Float(t, duration, () => t.position.y, y => { Vector3 p = t.position; p.y = y; t.position = p; }, endValue);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            Vec3(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) =>
            Float(t, duration, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, endValue);

        /// <summary>Turns by the shortest way to the given angles; relative, by the full given amount (720 = two turns).</summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration)
        {
            var tw = new Tweener(t, duration);
            Vector3 from = default, to = default;
            tw.begin = () =>
            {
                from = t.localEulerAngles;
                to = tw.relative ? from + endValue
                    : from + new Vector3(DeltaAngle(from.x, endValue.x), DeltaAngle(from.y, endValue.y), DeltaAngle(from.z, endValue.z));
            };
            tw.set = x => t.localEulerAngles = Vector3.LerpUnclamped(from, to, x);
            return tw;
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d <= -180f) d += 360f;
            return d;
        }

        /// <summary>Moves to endValue in a straight line while hopping numJumps times jumpPower high.</summary>
        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            var move = new Tweener(t, duration) { ease = Ease.Linear };
            Vector3 from = default;
            move.begin = () => from = t.position;
            move.set = x =>
            {
                float f = x * Math.Max(numJumps, 1);
                f -= (float)Math.Floor(f);
                Vector3 p = Vector3.LerpUnclamped(from, endValue, x);
                p.y += jumpPower * 4f * f * (1f - f);
                t.position = p;
            };
            Sequence s = DOTween.Sequence();
            s.target = t;
            return s.Append(move);
        }

        /// <summary>Shakes localPosition; ends where it began. `randomness` is not used.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato, float randomness) =>
            Shake(t, duration, () => t.localPosition, v => t.localPosition = v, strength, vibrato, true);

        /// <summary>Shakes localEulerAngles on every axis; ends where it began. `randomness` is not used.</summary>
        public static Tweener DOShakeRotation(this Transform t, float duration, float strength, int vibrato, float randomness, bool fadeOut = true) =>
            Shake(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, new Vector3(strength, strength, strength), vibrato, fadeOut);

        /// <summary>
        /// Goes through about vibrato-per-second random offsets (each axis within +-strength, shrinking to nothing
        /// when fadeOut) around the start value and back to it. The offsets are the same on every run.
        /// </summary>
        static Tweener Shake(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 strength, int vibrato, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[n + 1];
            var rnd = new System.Random(n);
            Func<float> r = () => (float)(rnd.NextDouble() * 2 - 1);
            for (int i = 1; i < n; i++)
                offsets[i] = new Vector3(strength.x * r(), strength.y * r(), strength.z * r()) * (fadeOut ? 1f - (float)i / n : 1f);
            var tw = new Tweener(target, duration) { ease = Ease.Linear };
            Vector3 from = default;
            tw.begin = () => from = get();
            tw.set = x =>
            {
                float f = Mathf.Clamp01(x) * n;
                int i = Math.Min((int)f, n - 1);
                set(from + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], f - i));
            };
            return tw;
        }

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
            Vec2(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue);

        /// <summary>snapping rounds the value to whole units.</summary>
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, () => t.anchoredPosition.x,
                x => { Vector2 p = t.anchoredPosition; p.x = snapping ? (float)Math.Round(x) : x; t.anchoredPosition = p; }, endValue);

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
            Float(t, duration, () => t.anchoredPosition.y, y => { Vector2 p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, endValue);

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration) =>
            Vec2(t, duration, () => t.sizeDelta, v => t.sizeDelta = v, endValue);

        /// <summary>Shakes anchoredPosition; ends where it began. `randomness` is not used.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, float strength, int vibrato, float randomness) =>
            Shake(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, new Vector3(strength, strength, 0), vibrato, true);

        // Image, Text, SpriteRenderer

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Float(target, duration, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue);

        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            Col(target, duration, () => target.color, c => target.color = c, endValue);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Float(target, duration, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue);

        /// <summary>Types endValue out: the text shows its first characters, more as the tween goes on.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            var tw = new Tweener(target, duration) { begin = () => { } };
            string s = endValue ?? "";
            tw.set = x => target.text = s.Substring(0, Math.Max(0, Math.Min(s.Length, (int)(s.Length * x + 1e-4f))));
            return tw;
        }

        /// <summary>Kills every playing tween whose target is this component (not those of its other components).</summary>
        public static void DOKill(this Component target) => TweenManager.KillTarget(target);
    }

    static class Easing
    {
        const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Linear) return t;
            int family = ((int)ease - 1) / 3, kind = ((int)ease - 1) % 3;   // kind: 0 In, 1 Out, 2 InOut
            if (kind == 0) return In(family, t, Overshoot);
            if (kind == 1) return 1f - In(family, 1f - t, Overshoot);
            float s = Overshoot * 1.525f;
            return t < 0.5f ? In(family, 2f * t, s) / 2f : 1f - In(family, 2f - 2f * t, s) / 2f;
        }

        static float In(int family, float t, float s)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);   // Sine
                case 1: return t * t;                                    // Quad
                case 2: return t * t * t * t;                            // Quart
                default: return t * t * ((s + 1f) * t - s);              // Back
            }
        }
    }

    /// <summary>Plays every tween that is not inside a Sequence. The engine calls Update once a frame and Reset on a reset.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();

        internal static void Add(Tween t) => active.Add(t);
        internal static void Remove(Tween t) => active.Remove(t);

        /// <summary>Advances the tweens that existed before this call; a tween whose target was destroyed is dropped silently.</summary>
        internal static void Update(float deltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                if (t.TargetGone) { t.MarkKilled(); continue; }
                try { t.Goto(t.position + deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.MarkKilled(); }
                if (t.completed) t.MarkKilled();
            }
            active.RemoveAll(t => t.killed);
        }

        internal static void KillTarget(object target)
        {
            foreach (Tween t in active)
                if (ReferenceEquals(t.target, target)) t.MarkKilled();
        }

        internal static void Reset()
        {
            foreach (Tween t in active) t.MarkKilled();
            active.Clear();
        }
    }
}
