// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence, TweenerCore, the option types and the
// per-frame driver. Tweens advance on UnityEngine.Engine.onUpdate by Time.deltaTime * DOTween.timeScale.
// DOTween.timeScale is 60 here: every duration in src/ is written in frames (e.g. DOFade(1f, 1.0f*60.0f),
// LevelUp's DOLocalMoveY(32f, 12f) mirrored by its own frame timer), so the project's DOTween settings ran
// tweens in 1/60 s units.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only four ease types exist in this stub, while DOTween's Ease has many more, such as InQuad
    /// or OutBack.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, OutQuad }

    public static class DOTween
    {
        public static float timeScale = 60f;
        public static Sequence Sequence() => new Sequence();

        static readonly List<Tween> active = new List<Tween>();

        static int lastFrame;

        // Engine.reset() (tests) sets the frame count back: the tweens of before are dropped.
        static void checkReset()
        {
            if (Time.frameCount < lastFrame) active.Clear();
            lastFrame = Time.frameCount;
        }

        internal static void add(Tween t)
        {
            checkReset();
            active.Add(t);
            Engine.onUpdate -= update;   // re-hooked on every add: Engine.reset() clears the events
            Engine.onUpdate += update;
        }

        static void update()
        {
            checkReset();
            float dt = Time.deltaTime * timeScale;
            foreach (var t in active.ToArray())
            {
                if (!t.killed && !t.nested && t.hasTarget && t.targetGone) t.killed = true;
                if (t.killed || t.nested) { active.Remove(t); continue; }
                if (!t.playing || t.done) continue;
                try { t.goTo(t.elapsed + dt); }
                catch (Exception e) { Engine.errors.Add(e); Debug.LogError(e.ToString()); }
            }
        }
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal float duration, delay, elapsed;
        internal int loops = 1, loopIndex;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, playing = true, started, done, killed, nested;

        internal Tween() { DOTween.add(this); }

        internal float fullDuration => duration * Math.Max(loops, 1);
        internal virtual bool hasTarget => true;
        internal abstract bool targetGone { get; }
        internal virtual void startup() { }
        internal abstract void render(float local);   // local time within one loop, 0..duration
        internal virtual void rewind() { if (started) render(0); }

        // Moves the tween to time t (delay included) and fires completion once.
        internal void goTo(float t)
        {
            elapsed = t;
            if (done || t < delay) return;
            float p = t - delay;
            if (!started) { started = true; startup(); }
            if (loops >= 0 && p >= duration * Math.Max(loops, 1))
            {
                render(duration);
                done = true;
                onComplete?.Invoke();
                if (autoKill && !nested) killed = true;
                return;
            }
            if (duration <= 0) { render(duration); return; }
            int loop = (int)(p / duration);
            // Each new loop jumps back to the start, as DOTween's LoopType.Restart does; this stub
            // has no Yoyo or Incremental loops.
            if (loop != loopIndex) { loopIndex = loop; render(duration); rewind(); }
            render(p - loop * duration);
        }

        internal void complete()
        {
            if (done || killed) return;
            if (!started) { started = true; startup(); }
            render(duration);
            done = true;
            onComplete?.Invoke();
        }

        internal void restart(float newDelay)
        {
            if (killed) return;
            if (newDelay >= 0) delay = newDelay;
            rewind();
            elapsed = 0; loopIndex = 0; done = false; playing = true;
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence() { ease = Ease.Linear; }

        internal void insert(float at, Tween t)
        {
            t.nested = true; t.playing = false; t.delay = 0;
            items.Add((at, t));
            duration = Math.Max(duration, at + t.fullDuration);
        }

        internal override bool hasTarget => items.Exists(i => i.tween.hasTarget);
        internal override bool targetGone => items.TrueForAll(i => !i.tween.hasTarget || i.tween.targetGone);

        internal override void render(float local)
        {
            foreach (var (at, t) in items)
                if (local >= at) t.goTo(Math.Min(local - at, t.fullDuration));
        }

        internal override void rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var t = items[i].tween;
                t.rewind();
                t.elapsed = 0; t.loopIndex = 0; t.done = false;
            }
        }
    }

    // An AppendCallback entry: a zero-length tween whose completion is the callback.
    sealed class CallbackTween : Tween
    {
        internal CallbackTween(TweenCallback cb) { onComplete = cb; }
        internal override bool hasTarget => false;
        internal override bool targetGone => false;
        internal override void render(float local) { }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions { }
    public struct VectorOptions { }
    public struct FloatOptions { }
}

namespace DG.Tweening.Core
{
    using DG.Tweening;

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly UnityEngine.Object target;
        readonly Func<T1> getter;
        readonly Action<T1> setter;
        readonly Func<T1, T2, float, T1> lerp;
        readonly T2 endValue;
        T1 startValue;

        internal TweenerCore(UnityEngine.Object target, Func<T1> getter, Action<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> lerp)
        {
            this.target = target; this.getter = getter; this.setter = setter;
            this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override bool targetGone => target == null;
        internal override void startup() { if (!targetGone) startValue = getter(); }

        internal override void render(float local)
        {
            if (targetGone) return;
            float x = duration <= 0 ? 1 : Mathf.Clamp01(local / duration);
            setter(lerp(startValue, endValue, Easing.evaluate(ease, x)));
        }
    }

    static class Easing
    {
        internal static float evaluate(Ease e, float x)
        {
            switch (e)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1 - (float)Math.Cos(x * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(x * Math.PI / 2);
                default: return 1 - (1 - x) * (1 - x);   // OutQuad, DOTween's default
            }
        }
    }
}
