// Stand-in for the DOTween tweening plug-in (DG.Tweening): tweens, sequences, eases and the settings this project calls;
// the shortcut extensions are in DOTweenShortcuts.cs. Tweens advance once per frame on UnityEngine.StandInLoop.Tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// Only these eight eases exist here, while the plug-in also offers Linear and In, Out and
    /// InOut forms of other curves; OutQuad is the default in both.
    /// </summary>
    public enum Ease { OutQuad, OutSine, InOutSine, InCubic, OutCubic, InOutCubic, OutExpo, OutBack }
    /// <summary>
    /// Only None exists here; the plug-in also has modes such as All, Uppercase and Numerals.
    /// </summary>
    public enum ScrambleMode { None }

    public abstract class Tween
    {
        internal object target; internal GameObject link; internal bool linked, unscaled, autoKill = true, playing = true, started, completed, active = true, nested;
        internal float delay, duration, position; internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onComplete, onKill;
        internal Tween() => DOTween.tweens.Add(this);
        // Safe mode: a tween whose link or target object was destroyed is dropped.
        internal bool Dead => linked && !link || target is UnityEngine.Object o && !o;
        internal abstract void Render(float time);

        // p is the time since the tween was started, delay included.
        internal void MoveTo(float p)
        {
            position = p;
            if (p < delay) return;
            if (!started) { started = true; DOTween.Call(onStart); }
            float t = Math.Min(p - delay, duration);
            Render(t);
            if (t < duration) { completed = false; return; }
            if (completed) return;
            completed = true; DOTween.Call(onComplete);
            if (autoKill && !nested) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!active || nested) return;
            if (complete) MoveTo(delay + duration);
            if (!active) return;
            active = false; DOTween.tweens.Remove(this); DOTween.Call(onKill);
        }

        public void Goto(float to, bool andPlay = false)
        {
            if (!active) return;
            MoveTo(delay + Math.Max(0, to)); playing = andPlay;
        }

        /// <summary>
        /// Returns an enumerator here, where the plug-in returns a YieldInstruction; a coroutine
        /// can yield either one.
        /// </summary>
        public IEnumerator WaitForCompletion() { while (active && !completed) yield return null; }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<Action<float>> setup; Action<float> apply;
        // setup runs when the tween starts: it reads the start value and returns the setter for an eased 0..1 progress.
        internal Tweener(object target, float duration, Func<Action<float>> setup) { this.target = target; this.duration = duration; this.setup = setup; }

        internal override void Render(float t)
        {
            if (target is UnityEngine.Object o && !o) return;
            apply ??= setup();
            apply(DOTween.Evaluate(ease, duration > 0 ? t / duration : 1));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback call)> items = new();
        float lastAt, last = -1;

        Sequence Add(float at, Tween tween, TweenCallback call)
        {
            if (tween != null) { tween.nested = true; DOTween.tweens.Remove(tween); lastAt = at; }
            duration = Math.Max(duration, at + (tween == null ? 0 : tween.delay + tween.duration));
            items.Add((at, tween, call)); return this;
        }
        public Sequence Append(Tween t) => Add(duration, t, null);
        public Sequence Join(Tween t) => Add(lastAt, t, null);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback) => Add(atPosition, null, callback);

        // Parts are visited in start order so a part that follows another on the same value reads that part's end value.
        internal override void Render(float t)
        {
            float prev = last, lo = Math.Min(prev, t), hi = Math.Max(prev, t); last = t;
            foreach (var (at, tween, call) in items.OrderBy(i => i.at).ToList())
            {
                if (!active) return;
                if (tween == null) { if (prev < at && at <= t) DOTween.Call(call); continue; }
                float span = tween.delay + tween.duration;
                if (hi >= at && lo <= at + span) tween.MoveTo(Math.Clamp(t - at, 0, span));
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new();
        static DOTween() => StandInLoop.Tick += Update;

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            ShortcutExtensions.Float(null, getter, setter, endValue, duration);

        static void Update()
        {
            foreach (var t in tweens.ToArray())
                if (!t.active) continue;
                else if (t.Dead) t.Kill();
                else if (t.playing && !t.completed)
                    try { t.MoveTo(t.position + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)); }
                    catch (Exception e) { Debug.LogException(e); t.Kill(); }
        }

        // A failing callback is logged and the tween goes on, as in the plug-in's safe mode.
        internal static void Call(TweenCallback callback)
        {
            try { callback?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            float u = 1 - t;
            return ease switch
            {
                Ease.OutSine => MathF.Sin(t * MathF.PI / 2),
                Ease.InOutSine => (1 - MathF.Cos(t * MathF.PI)) / 2,
                Ease.InCubic => t * t * t,
                Ease.OutCubic => 1 - u * u * u,
                Ease.InOutCubic => t < .5f ? 4 * t * t * t : 1 - 4 * u * u * u,
                Ease.OutExpo => t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t),
                Ease.OutBack => 1 + (s + 1) * -u * u * u + s * u * u,
                _ => 1 - u * u,
            };
        }
    }

    public static class TweenSettingsExtensions
    {
        static T Set<T>(T t, Action<T> change) where T : Tween { change(t); return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => Set(t, x => x.ease = ease);
        public static T SetDelay<T>(this T t, float delay) where T : Tween => Set(t, x => x.delay = delay);
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => Set(t, x => x.unscaled = isIndependentUpdate);
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween => Set(t, x => { x.link = gameObject; x.linked = true; });
        public static T SetTarget<T>(this T t, object target) where T : Tween => Set(t, x => x.target = target);
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween => Set(t, x => x.autoKill = autoKillOnCompletion);
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onStart = action);
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onComplete = action);
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onKill = action);
        public static T Pause<T>(this T t) where T : Tween => Set(t, x => x.playing = false);
    }
}
