// Stand-in for DOTween (DG.Tweening): tweens that really interpolate on the frame loop, driven by a
// hidden "[DOTween]" object, with eases, delays, OnComplete, auto-kill and the shortcut extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T value);
    public delegate void TweenCallback();

    /// <summary>
    /// Only these two eases exist in this stub, while DOTween offers many more; OutQuad is the
    /// default in both.
    /// </summary>
    public enum Ease { OutQuad, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, playing = true, started, complete, killed;
        internal int skipFrame = Time.frameCount;
        internal TweenCallback onComplete;

        internal abstract void CaptureStart();
        internal abstract void Apply(float eased, bool atEnd);

        internal void Step(float deltaTime)
        {
            if (!playing || complete || Time.frameCount == skipFrame) return;
            elapsed += deltaTime;
            if (elapsed < delay) return;
            if (!started)
            {
                started = true;
                if (!Try(CaptureStart)) return;
            }
            var run = elapsed - delay;
            if (run < duration - 1e-4f)
            {
                Try(() => Apply(Eases.Evaluate(ease, run / duration), false));
                return;
            }
            Try(() => Apply(1, true));
            Complete();
        }

        internal void Complete()
        {
            complete = true;
            playing = false;
            if (onComplete != null) Try(() => onComplete());
            if (autoKill && complete) killed = true;
        }

        internal void Rewind()
        {
            elapsed = 0;
            complete = false;
            skipFrame = Time.frameCount; // like a new tween, it first moves on the next frame
        }

        internal static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetEnd(object newEndValue, bool snapStartValue);

        public Tweener ChangeEndValue(object newEndValue, bool snapStartValue)
        {
            if (killed) return this;
            SetEnd(newEndValue, snapStartValue);
            Rewind();
            return this;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (!t.killed && !t.complete)
            {
                t.playing = true;
                DOTween.EnsureRunner();
            }
            return t;
        }


        /// <summary>
        /// This Kill never completes the tween first, whereas DOTween's Kill takes a complete
        /// argument that can jump the tween to its end.
        /// </summary>
        public static void Kill(this Tween t) => t.killed = true;

    }

    public static class DOTween
    {
        static readonly List<Tween> Tweens = new List<Tween>();
        static DOTweenRunner _runner;

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Create(null, getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t, MidpointRounding.AwayFromZero));

        public static int Kill(object target)
        {
            var matching = Tweens.Where(t => !t.killed && t.target != null && ReferenceEquals(t.target, target)).ToList();
            foreach (var tween in matching) tween.Kill();
            return matching.Count;
        }

        internal static Tweener Create<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var tween = new ValueTweener<T>(getter, setter, endValue, lerp) { target = target, duration = Math.Max(0, duration) };
            Tweens.Add(tween);
            EnsureRunner();
            return tween;
        }

        internal static void EnsureRunner()
        {
            if (_runner != null) return;
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<DOTweenRunner>();
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in Tweens.ToList())
            {
                if (!tween.killed && tween.target is UnityEngine.Object o && o == null) tween.killed = true;
                if (!tween.killed) tween.Step(deltaTime);
            }
            Tweens.RemoveAll(t => t.killed);
        }
    }

    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Create(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            DOTween.Create(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);

        // Reveals the string character by character, ending with the whole string.
        public static Tweener DOText(this Text target, string endValue, float duration) =>
            DOTween.Create(target, () => target.text, v => target.text = v, endValue ?? "", duration,
                (a, b, t) => b.Substring(0, Mathf.Clamp(Mathf.RoundToInt(b.Length * t), 0, b.Length)));

        public static int DOKill(this Component target) =>
            DOTween.Kill(target) + (target is Transform ? 0 : DOTween.Kill(target.transform));
    }

    // Punch/shake effects set up in the editor: visual only, so a restart does nothing here.
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DORestart(bool fromHere = false) { }
    }

    internal static class Eases
    {
        const float C1 = 1.70158f, C3 = C1 + 1;

        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.OutBack) return 1 + C3 * (t - 1) * (t - 1) * (t - 1) + C1 * (t - 1) * (t - 1);
            return t * (2 - t); // OutQuad
        }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        T _start, _end;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, Func<T, T, float, T> lerp) =>
            (_getter, _setter, _end, _lerp) = (getter, setter, end, lerp);

        internal override void CaptureStart() => _start = _getter();
        internal override void Apply(float eased, bool atEnd) => _setter(atEnd ? _end : _lerp(_start, _end, eased));

        internal override void SetEnd(object newEndValue, bool snapStartValue)
        {
            _end = newEndValue is T value ? value : (T)Convert.ChangeType(newEndValue, typeof(T));
            if (!snapStartValue) return;
            _start = _getter();
            started = true;
        }
    }
}
