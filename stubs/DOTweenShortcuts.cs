// Stand-in for the DOTween tweening plug-in (DG.Tweening): the shortcut extensions this project calls on engine components.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration) =>
            new Tweener(target, duration, () => { float s = get(); return k => set(s + (end - s) * k); });
        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            new Tweener(target, duration, () => { var s = get(); return k => set(Vector3.LerpUnclamped(s, end, k)); });
        static Tweener Tint(object target, Func<Color> get, Action<Color> set, Color end, float duration) =>
            new Tweener(target, duration, () => { var s = get(); return k => set(s + (end - s) * k); });
        // Adds an offset that depends on the progress to the start value; the offsets used here are zero at the end.
        static Tweener Vibrate(object target, Func<Vector3> get, Action<Vector3> set, float duration, Func<float, Vector3> offset) =>
            new Tweener(target, duration, () => { var s = get(); return k => set(s + offset(k)); });

        static Func<float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity) => k =>
        {
            float w = MathF.Sin(k * MathF.PI * vibrato) * (1 - Math.Min(k, 1));
            return punch * (w < 0 ? w * elasticity : w);
        };
        /// <summary>
        /// Unlike DOTween, which jumps to a new random offset at each of the vibrato shakes, this
        /// stub gives each axis one sine wave whose random phase is fixed when the tween is built.
        /// </summary>
        static Func<float, Vector3> Shake(Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            float r = randomness * Mathf.Deg2Rad, a = UnityEngine.Random.Range(-r, r), b = UnityEngine.Random.Range(-r, r) + 2.1f, c = UnityEngine.Random.Range(-r, r) + 4.2f;
            return k =>
            {
                if (k >= 1) return Vector3.zero;
                float w = k * vibrato * MathF.PI * 2, f = fadeOut ? 1 - k : 1;
                return new Vector3(strength.x * MathF.Sin(w + a), strength.y * MathF.Sin(w + b), strength.z * MathF.Sin(w + c)) * f;
            };
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            var hit = DOTween.tweens.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var t in hit) t.Kill(complete);
            return hit.Count;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);
        // Each axis turns the short way round.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                var s = target.localEulerAngles;
                var turn = new Vector3(Turn(s.x, endValue.x), Turn(s.y, endValue.y), Turn(s.z, endValue.z));
                return k => target.localEulerAngles = s + turn * k;
            });
        static float Turn(float from, float to) => ((to - from) % 360 + 540) % 360 - 180;
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Vibrate(target, () => target.localScale, v => target.localScale = v, duration, Punch(punch, vibrato, elasticity));
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Vibrate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, Punch(punch, vibrato, elasticity));
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Vibrate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, Shake(strength, vibrato, randomness, fadeOut));
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            target.DOShakeRotation(duration, Vector3.one * strength, vibrato, randomness, fadeOut);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Float(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            Vibrate(target, () => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(MathF.Round(v.x), MathF.Round(v.y)) : new Vector2(v.x, v.y),
                duration, Shake(new Vector3(strength, strength, 0), vibrato, randomness, fadeOut));

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Tint(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            Tint(target, () => target.color, c => target.color = c, endValue, duration);
        public static Tweener DOValue(this Slider target, float endValue, float duration) =>
            Float(target, () => target.value, v => target.value = v, endValue, duration);

        // Reveals endValue over the start text one visible character at a time; rich text tags are shown whole.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None) =>
            new Tweener(target, duration, () =>
            {
                // This stub ignores scrambleMode. In DOTween, any mode other than None fills the
                // part not yet revealed with random characters of that mode instead of the start
                // text.
                string start = target.text ?? "", end = endValue ?? "";
                var visible = new List<int>();
                for (int i = 0; i < end.Length; i++)
                {
                    int close = richTextEnabled && end[i] == '<' ? end.IndexOf('>', i) : -1;
                    if (close > 0) i = close; else visible.Add(i);
                }
                return k =>
                {
                    int n = Math.Clamp((int)MathF.Round(visible.Count * k), 0, visible.Count);
                    target.text = n == visible.Count ? end : end.Substring(0, n == 0 ? 0 : visible[n - 1] + 1) + (start.Length > n ? start.Substring(n) : "");
                };
            });
    }
}
