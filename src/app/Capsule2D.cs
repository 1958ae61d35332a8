/*
 * Represents a serializable 2D capsule as the segment p0–p1 widened by radius, and tests it
 * against circles. When p0 equals p1 it works as a circle, which intersectSphere relies on by
 * passing only s.p0 and s.radius.
 */
using System;
using UnityEngine;

namespace app
{
    /// <summary>
    /// 2D のカプセル（線分 p0-p1 と半径）。p0 == p1 なら円。
    /// </summary>
    [Serializable]
    public struct Capsule2D
    {
        public Vector2 p0;
        public Vector2 p1;
        public float radius;

        public bool isSphere => p0 == p1;

        /// <summary>原点まわりに rad 回す</summary>
        public void rotate(float rad)
        {
            // Rotates both end points about the origin, not about the capsule's centre.
            float c = Mathf.Cos(rad), s = Mathf.Sin(rad);
            p0 = new Vector2(p0.x * c - p0.y * s, p0.x * s + p0.y * c);
            p1 = new Vector2(p1.x * c - p1.y * s, p1.x * s + p1.y * c);
        }

        /// <summary>中心 point・半径 r の円と重なるか</summary>
        public bool intersect(Vector3 point, float r)
        {
            // The z of the point is dropped.
            Vector2 p = point;
            var d = p1 - p0;
            var len = d.sqrMagnitude;
            // t is the projection of the point onto the segment, clamped to it. Example: p0 (0,0),
            // p1 (10,0) and radius 1 against a circle at (5,3) with r 2 give t 0.5 and nearest
            // point (5,0); the squared distance 9 is at most 3 squared, so they overlap.
            var t = len > 0f ? Mathf.Clamp(Vector2.Dot(p - p0, d) / len, 0f, 1f) : 0f;
            var rr = radius + r;
            return (p - (p0 + d * t)).sqrMagnitude <= rr * rr;
        }

        /// <summary>円 s（s.p0 と s.radius）と重なるか</summary>
        public bool intersectSphere(Capsule2D s) => intersect(s.p0, s.radius);
    }
}
