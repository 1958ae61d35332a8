/*
 * Wraps Mathf and MathF maths as float extension methods, plus angle helpers and easing curves.
 * Angles are radians. ciculerRad wraps into [0, 2π), normalizeRad builds on it to give (-π, π],
 * and angleDiff, angleTowards and rangeRad work on those normalized values. easing maps a 0..1
 * value to a curve, and easingLerp uses it twice, once per half, to give a mirrored in-out curve.
 */
using System;
using UnityEngine;

namespace app
{
    /// <summary>
    /// float の拡張（角度はラジアン。normalizeRad は (-π, π]、ciculerRad は [0, 2π)）
    /// </summary>
    public static class FloatExtensions
    {
        public static float abs(this float v) => Mathf.Abs(v);
        public static float sq(this float v) => v * v;
        public static float sqrt(this float v) => MathF.Sqrt(v);
        public static float max(this float v, float m) => Mathf.Max(v, m);
        public static float min(this float v, float m) => Mathf.Min(v, m);
        public static float clamp(this float v) => Mathf.Clamp(v, 0f, 1f);
        public static float clamp(this float v, float min, float max) => Mathf.Clamp(v, min, max);
        /// <summary>
        /// MathF.Round rounds halves to the even number, so 2.5f gives 2 and 3.5f gives 4.
        /// </summary>
        public static int round(this float v) => (int)MathF.Round(v);
        /// <summary>符号（-1, 0, 1）</summary>
        public static float normalize(this float v) => v > 0f ? 1f : (v < 0f ? -1f : 0f);

        public static float sin(this float v) => Mathf.Sin(v);
        public static float cos(this float v) => Mathf.Cos(v);
        public static float pi() => Mathf.PI;
        public static float pi(this float v) => v * Mathf.PI;
        public static float pi(this int v) => v * Mathf.PI;
        /// <summary>ラジアン → 度</summary>
        public static float deg(this float v) => v * (180f / Mathf.PI);
        /// <summary>度 → ラジアン</summary>
        public static float rad(this float v) => v * Mathf.Deg2Rad;
        /// <summary>
        /// radian and deg2rad give the same result as rad.
        /// </summary>
        public static float radian(this float v) => v * Mathf.Deg2Rad;
        public static float deg2rad(this float v) => v * Mathf.Deg2Rad;
        /// <summary>
        /// A plain static method, not an extension; it returns the angle of the vector's x and y in
        /// (-π, π].
        /// </summary>
        public static float atan2(Vector3 v) => Mathf.Atan2(v.y, v.x);

        /// <summary>(-π, π] に収める</summary>
        public static float normalizeRad(this float v)
        {
            // Example: 3π/2 wraps to itself and, being above π, becomes -π/2.
            v = ciculerRad(v);
            return v > Mathf.PI ? v - 2f * Mathf.PI : v;
        }

        /// <summary>[0, 2π) に収める</summary>
        public static float ciculerRad(this float v)
        {
            // The % operator keeps the sign of v, so -π/2 stays -π/2 here and then becomes 3π/2.
            v %= 2f * Mathf.PI;
            return v < 0f ? v + 2f * Mathf.PI : v;
        }

        /// <summary>v から target への最短の回転角 (-π, π]</summary>
        public static float angleDiff(this float v, float target) => (target - v).normalizeRad();

        /// <summary>v を target へ最大 maxDelta だけ回す</summary>
        public static float angleTowards(this float v, float target, float maxDelta)
        {
            var d = v.angleDiff(target);
            // Example: from 0 toward π/2 with maxDelta 0.1 the result is 0.1; once within maxDelta
            // it snaps to the normalized target.
            return d.abs() <= maxDelta ? target.normalizeRad() : (v + d.normalize() * maxDelta).normalizeRad();
        }

        /// <summary>角度 v が [min, max] の範囲にあるか（v は (-π, π] に直して比べる）</summary>
        public static bool rangeRad(this float v, float min, float max)
        {
            // min and max are compared as given, so they must also be in (-π, π] with min ≤ max.
            v = v.normalizeRad();
            return min <= v && v <= max;
        }

        /// <summary>0..1 の値に緩急をつける</summary>
        public static float easing(this float v, EasingLerps.EasingInOutType type)
        {
            // Only the input is clamped to 0..1; BackIn can still return less than 0.
            var t = v.clamp();
            switch (type)
            {
                case EasingLerps.EasingInOutType.Linear:
                case EasingLerps.EasingInOutType.EasingNone: return t;
                case EasingLerps.EasingInOutType.One: return 1f;
                case EasingLerps.EasingInOutType.EaseIn: return t * t;
                case EasingLerps.EasingInOutType.Cubic: return t * t * t;
                case EasingLerps.EasingInOutType.Quart: return t * t * t * t;
                case EasingLerps.EasingInOutType.Quint: return t * t * t * t * t;
                case EasingLerps.EasingInOutType.Sextic: return t * t * t * t * t * t;
                case EasingLerps.EasingInOutType.Sine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                // Dips below zero before rising; at t = 0.5 it gives about -0.088.
                case EasingLerps.EasingInOutType.BackIn: return t * t * (2.70158f * t - 1.70158f);
                // Any type not listed uses a quadratic ease-in-out: 2t² up to t = 0.5, then
                // mirrored.
                default: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            }
        }

        /// <summary>補間率に緩急をつける（両端で緩やか）</summary>
        public static float easingLerp(this float v, EasingLerps.EasingInOutType type)
        {
            var t = v.clamp();
            // Each half uses the curve over double speed at half height; with EaseIn, t = 0.25
            // gives 0.125 and t = 0.75 gives 0.875.
            return t < 0.5f ? (t * 2f).easing(type) * 0.5f : 1f - ((1f - t) * 2f).easing(type) * 0.5f;
        }
    }
}
