// Stand-in for UnityEngine's 2D physics and grid (Unity engine): Collider2D and its kinds, Rigidbody2D,
// ContactFilter2D, LayerMask, RaycastHit2D, Physics2D casts, Grid and GridLayout. No simulation: the casts
// are tested against the colliders that exist (boxes, circles, filled cells of a TilemapCollider2D's
// tilemap), axis-aligned, with the layer mask taken through GameObject.layer.
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Rigidbody2D : Component { }

    public abstract class Collider2D : Behaviour
    {
        internal static int version;   // changes when a collider comes or goes: Physics2D looks them up again
        void OnEnable() => version++;
        void OnDisable() => version++;
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        /// <summary>Sweeps a circle (radius r, 0 for a ray) from o along unit d for up to dist; keeps the nearest hit.</summary>
        internal abstract void cast(Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best);
        internal Vector2 worldCenter
        {
            get { var p = transform.localToWorldMatrix.MultiplyPoint(new Vector3(offset.x, offset.y, 0f)); return new Vector2(p.x, p.y); }
        }
        internal Vector2 worldScale
        {
            get
            {
                var m = transform.localToWorldMatrix;
                var a = m.MultiplyPoint(Vector3.zero); var b = m.MultiplyPoint(new Vector3(1f, 1f, 0f));
                return new Vector2(Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        internal override void cast(Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best)
        {
            var c = worldCenter; var s = worldScale;
            float hx = size.x * s.x / 2f, hy = size.y * s.y / 2f;
            Physics2D.castBox(this, c.x - hx, c.y - hy, c.x + hx, c.y + hy, o, d, dist, r, ref best);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override void cast(Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best)
        {
            var s = worldScale;
            Physics2D.castCircle(this, worldCenter, radius * Math.Max(s.x, s.y), o, d, dist, r, ref best);
        }
    }

    /// <summary>Merges the shapes of the colliders under it in Unity; here those colliders answer by themselves.</summary>
    public class CompositeCollider2D : Collider2D
    {
        internal override void cast(Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best) { }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => cast(origin, direction, distance, 0f, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => cast(origin, direction, distance, Math.Max(0f, radius), layerMask);

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static int cachedFrame = -1, cachedVersion = -1;

        /// <summary>The live colliders, looked up once a frame (or again when a collider was created).</summary>
        static List<Collider2D> all()
        {
            if (cachedFrame != Time.frameCount || cachedVersion != Collider2D.version)
            {
                colliders.Clear();
                colliders.AddRange(Object.FindObjectsOfType<Collider2D>());
                cachedFrame = Time.frameCount; cachedVersion = Collider2D.version;
            }
            return colliders;
        }

        static RaycastHit2D cast(Vector2 origin, Vector2 direction, float distance, float r, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            var len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            var d = len > 1e-6f ? new Vector2(direction.x / len, direction.y / len) : new Vector2(0f, 0f);
            if (distance < 0f) distance = 0f;
            foreach (var c in all())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.cast(origin, d, distance, r, ref best);
            }
            if (best.collider == null) return default;
            best.fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : best.distance / distance;
            return best;
        }

        static void keep(Collider2D c, float t, float px, float py, float nx, float ny, ref RaycastHit2D best)
        {
            if (t >= best.distance) return;
            best.collider = c; best.distance = t;
            best.point = new Vector2(px, py); best.normal = new Vector2(nx, ny);
        }

        /// <summary>Circle of radius r swept from o along unit d against the box [x0,x1]x[y0,y1].</summary>
        internal static void castBox(Collider2D c, float x0, float y0, float x1, float y1, Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best)
        {
            // starts touching: contact at once, pushing out from the nearest point
            float qx = Math.Clamp(o.x, x0, x1), qy = Math.Clamp(o.y, y0, y1);
            float ex = o.x - qx, ey = o.y - qy, e2 = ex * ex + ey * ey;
            if (e2 <= r * r)
            {
                float nx, ny;
                if (e2 > 1e-12f) { var e = (float)Math.Sqrt(e2); nx = ex / e; ny = ey / e; }
                else if (d.x != 0f || d.y != 0f) { nx = -d.x; ny = -d.y; }
                else { nx = 0f; ny = 1f; }
                keep(c, 0f, r > 0f ? qx : o.x, r > 0f ? qy : o.y, nx, ny, ref best);
                return;
            }
            // the box grown by r (slabs), then the rounded corners
            float tEnter = 0f, tExit = dist, fnx = 0f, fny = 0f;
            if (!slab(o.x, d.x, x0 - r, x1 + r, ref tEnter, ref tExit, ref fnx, ref fny, true)) return;
            if (!slab(o.y, d.y, y0 - r, y1 + r, ref tEnter, ref tExit, ref fnx, ref fny, false)) return;
            float px = o.x + d.x * tEnter, py = o.y + d.y * tEnter;
            bool outX = px < x0 || px > x1, outY = py < y0 || py > y1;
            if (r > 0f && outX && outY)
            {
                var corner = new Vector2(px < x0 ? x0 : x1, py < y0 ? y0 : y1);
                castCircle(c, corner, 0f, o, d, dist, r, ref best);
                return;
            }
            keep(c, tEnter, px - fnx * r, py - fny * r, fnx, fny, ref best);
        }

        static bool slab(float o, float d, float lo, float hi, ref float tEnter, ref float tExit, ref float nx, ref float ny, bool isX)
        {
            if (Math.Abs(d) < 1e-9f) return o >= lo && o <= hi;
            float t0 = (lo - o) / d, t1 = (hi - o) / d, n = -1f;
            if (t0 > t1) { (t0, t1) = (t1, t0); n = 1f; }
            if (t0 > tEnter) { tEnter = t0; if (isX) { nx = n; ny = 0f; } else { nx = 0f; ny = n; } }
            if (t1 < tExit) tExit = t1;
            return tEnter <= tExit;
        }

        /// <summary>Circle of radius r swept from o along unit d against the circle (center, radius).</summary>
        internal static void castCircle(Collider2D c, Vector2 center, float radius, Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best)
        {
            float R = radius + r, mx = o.x - center.x, my = o.y - center.y, m2 = mx * mx + my * my;
            float t;
            if (m2 <= R * R) t = 0f;
            else
            {
                float b = mx * d.x + my * d.y, disc = b * b - (m2 - R * R);
                if (b >= 0f || disc < 0f) return;
                t = -b - (float)Math.Sqrt(disc);
                if (t > dist) return;
            }
            float cx = o.x + d.x * t - center.x, cy = o.y + d.y * t - center.y, l = (float)Math.Sqrt(cx * cx + cy * cy);
            float nx = l > 1e-6f ? cx / l : -d.x, ny = l > 1e-6f ? cy / l : -d.y;
            keep(c, t, center.x + nx * radius, center.y + ny * radius, nx, ny, ref best);
        }
    }

    /// <summary>The layout of cells: cell (x, y) spans [x, x+1) * cellSize in local space.</summary>
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize
        {
            get
            {
                var g = this as Grid ?? GetComponentInParent<Grid>();
                return g != null ? g.m_CellSize : new Vector3(1f, 1f, 0f);
            }
        }
        /// <summary>As the game reads it: centred on the cell's origin corner, one cell large.</summary>
        public Bounds GetBoundsLocal(Vector3Int cellPosition)
        {
            var s = cellSize;
            return new Bounds(new Vector3(cellPosition.x * s.x, cellPosition.y * s.y, cellPosition.z * s.z), s);
        }
    }

    public class Grid : GridLayout
    {
        [SerializeField] internal Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        public new Vector3 cellSize { get => m_CellSize; set => m_CellSize = value; }
    }
}
