/*
 * Eases interpolation along a half cosine: easeSin clamps t to 0..1 and maps it onto 0..1, and
 * lerpSin hands that value to Vector3.Lerp.
 */
using UnityEngine;

namespace app
{
    /// <summary>補間などの数学関数（名前空間 app の中では System.Math に代わる）</summary>
    public static class Math
    {
        public const float PI = Mathf.PI;

        /// <summary>0..1 を正弦で緩やかにつなぐ</summary>
        public static float easeSin(float t) => 0.5f - 0.5f * Mathf.Cos(Mathf.Clamp(t, 0f, 1f) * PI);

        /// <summary>
        /// At t = 0.25 the eased value is 0.5 - 0.5·cos(π/4) ≈ 0.146, so motion starts slowly, and
        /// t = 0.5 stays at the midpoint.
        /// </summary>
        public static Vector3 lerpSin(Vector3 a, Vector3 b, float t) => Vector3.Lerp(a, b, easeSin(t));
    }
}
