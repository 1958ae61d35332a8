/*
 * Vector helpers that mostly ignore z, measuring lengths and angles on the XY plane for 2D play.
 */
using UnityEngine;

namespace app
{
    /// <summary>ベクトルの拡張（XY 平面の長さ・角度）</summary>
    public static class Vector3Extensions
    {
        public static Vector3 subtract(this Vector3 a, Vector3 b) => a - b;
        public static float dot(this Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static float atan2(this Vector2 v) => Mathf.Atan2(v.y, v.x);
        public static float atan2(this Vector3 v) => Mathf.Atan2(v.y, v.x);
        /// <summary>
        /// Same angle as atan2, in radians in -π..π, measured from +X.
        /// </summary>
        public static float radZ(this Vector3 v) => Mathf.Atan2(v.y, v.x);
        /// <summary>
        /// The squared length lets code compare distances without a square root.
        /// </summary>
        public static float magnitudeXYSQ(this Vector3 v) => v.x * v.x + v.y * v.y;
        public static float magnitudeXY(this Vector3 v) => System.MathF.Sqrt(v.magnitudeXYSQ());
        public static float lengthXY(this Vector3 a) => a.magnitudeXY();
        public static float lengthXYSq(this Vector3 a, Vector3 b) => (a - b).magnitudeXYSQ();
        public static float lengthXY(this Vector3 a, Vector3 b) => (a - b).magnitudeXY();
        /// <summary>
        /// Horizontal distance only: (3,5) and (-1,0) give 4.
        /// </summary>
        public static float lengthX(this Vector3 a, Vector3 b) => Mathf.Abs(a.x - b.x);
        /// <summary>
        /// Unlike the XY helpers, this includes z.
        /// </summary>
        public static float lengthSq(this Vector3 a, Vector3 b)
        {
            var d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z;
        }

        /// <summary>Z 軸まわりに rad 回す</summary>
        public static Vector3 rotateZ(this Vector3 v, float rad)
        {
            // Standard 2D rotation with z kept: (1,0,z) rotated by π/2 gives about (0,1,z).
            float c = Mathf.Cos(rad), s = Mathf.Sin(rad);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }
}
