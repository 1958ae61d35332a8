// Stand-in for DOTween (DG.Tweening): the settings/control extensions and the shortcut extensions
// (ShortcutExtensions, DOTweenModuleSprite, DOTweenModuleUI) that src/ calls.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.insert(s.duration, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.insert(s.duration, new CallbackTween(callback)); return s; }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.complete();
            t.killed = true;
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t == null) return;
            t.restart(changeDelayTo);
            if (!includeDelay) t.elapsed = t.delay;
        }
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> vec(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, end, duration, Vector3.Lerp);

        /// <summary>
        /// snapping is ignored here and in the other move shortcuts; in DOTween, true rounds the
        /// tweened values to whole numbers.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => vec(target, () => target.position, v => { var p = target.position; p.x = v.x; target.position = p; }, new Vector3(endValue, 0, 0), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => vec(target, () => target.position, v => { var p = target.position; p.y = v.y; target.position = p; }, new Vector3(0, endValue, 0), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => vec(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => vec(target, () => target.localPosition, v => { var p = target.localPosition; p.x = v.x; target.localPosition = p; }, new Vector3(endValue, 0, 0), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => vec(target, () => target.localPosition, v => { var p = target.localPosition; p.y = v.y; target.localPosition = p; }, new Vector3(0, endValue, 0), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => vec(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
            => vec(target, () => target.localScale, v => { var s = target.localScale; s.y = v.y; target.localScale = s; }, new Vector3(0, endValue, 0), duration);

        // Moves straight to endValue while hopping numJumps times jumpPower high (negative: downwards).
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration,
                (s, e, f) => Vector3.Lerp(s, e, f) + new Vector3(0, jumpPower * Mathf.Abs(Mathf.Sin(f * numJumps * Mathf.PI)), 0)).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => new TweenerCore<float, float, FloatOptions>(target, () => target.volume, v => target.volume = v, endValue, duration, Mathf.Lerp);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, Color.Lerp);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, Color.Lerp);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Text target, Color endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, Color.Lerp);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Text target, float endValue, float duration)
            => new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => { var k = target.color; k.a = c.a; target.color = k; },
                new Color(0, 0, 0, endValue), duration, Color.Lerp);
    }
}
