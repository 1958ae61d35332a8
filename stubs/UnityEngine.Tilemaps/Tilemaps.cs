// Stand-in for UnityEngine.Tilemaps (Unity engine): tiles held in a dictionary per cell, with a collider
// type per cell; a TilemapCollider2D makes the cells whose collider type is not None solid for Physics2D.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public enum ColliderType { None, Sprite, Grid }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] ColliderType m_ColliderType = ColliderType.Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public ColliderType colliderType { get => m_ColliderType; set => m_ColliderType = value; }
    }

    public class Tilemap : GridLayout
    {
        Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();
        Dictionary<Vector3Int, Tile.ColliderType> m_Colliders = new Dictionary<Vector3Int, Tile.ColliderType>();
        int owner;   // a clone (new instance id) copies the cells instead of sharing them
        void own()
        {
            if (owner == GetInstanceID()) return;
            m_Tiles = new Dictionary<Vector3Int, TileBase>(m_Tiles); m_Colliders = new Dictionary<Vector3Int, Tile.ColliderType>(m_Colliders);
            owner = GetInstanceID();
        }
        Dictionary<Vector3Int, TileBase> tiles { get { own(); return m_Tiles; } }
        Dictionary<Vector3Int, Tile.ColliderType> colliders { get { own(); return m_Colliders; } }
        // cell bounds: grow with SetTile as Unity's do (min inclusive, max exclusive); empty at first
        internal int xMin, yMin, zMin, xMax, yMax, zMax;

        public BoundsInt cellBounds => new BoundsInt(new Vector3Int(xMin, yMin, zMin), new Vector3Int(xMax - xMin, yMax - yMin, zMax - zMin));

        /// <summary>Places (or, with null, removes) a tile; the cell takes the tile's collider type.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { tiles.Remove(position); colliders.Remove(position); return; }
            tiles[position] = tile;
            colliders[position] = tile is Tile t ? t.colliderType : Tile.ColliderType.None;
            if (xMax <= xMin) { xMin = position.x; yMin = position.y; zMin = position.z; xMax = xMin + 1; yMax = yMin + 1; zMax = zMin + 1; return; }
            xMin = Math.Min(xMin, position.x); yMin = Math.Min(yMin, position.y); zMin = Math.Min(zMin, position.z);
            xMax = Math.Max(xMax, position.x + 1); yMax = Math.Max(yMax, position.y + 1); zMax = Math.Max(zMax, position.z + 1);
        }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) ? t : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);

        public Tile.ColliderType GetColliderType(Vector3Int position) => colliders.TryGetValue(position, out var c) ? c : Tile.ColliderType.None;
        /// <summary>Only a cell that holds a tile keeps a collider type.</summary>
        public void SetColliderType(Vector3Int position, Tile.ColliderType colliderType)
        {
            if (tiles.ContainsKey(position)) colliders[position] = colliderType;
        }

        /// <summary>The distinct tiles in use, written into usedTiles as far as it goes; returns their number.</summary>
        public int GetUsedTilesNonAlloc(TileBase[] usedTiles)
        {
            var used = new HashSet<TileBase>(tiles.Values);
            if (usedTiles == null) return 0;
            int n = 0;
            foreach (var t in used) { if (n >= usedTiles.Length) break; usedTiles[n++] = t; }
            return n;
        }

        /// <summary>Solid cells within [x0,x1]x[y0,y1] in world space, each as a world box.</summary>
        internal void solidCells(float x0, float y0, float x1, float y1, Action<float, float, float, float> box)
        {
            if (colliders.Count == 0) return;
            var m = transform.localToWorldMatrix;
            var s = cellSize;
            var a = m.MultiplyPoint(Vector3.zero);
            var b = m.MultiplyPoint(new Vector3(s.x, s.y, 0f));
            float ux = b.x - a.x, uy = b.y - a.y;
            if (Math.Abs(ux) < 1e-9f || Math.Abs(uy) < 1e-9f) return;
            int cx0 = clampCell((Math.Min(x0, x1) - a.x) / ux, (Math.Max(x0, x1) - a.x) / ux, xMin, xMax, out var cx1);
            int cy0 = clampCell((Math.Min(y0, y1) - a.y) / uy, (Math.Max(y0, y1) - a.y) / uy, yMin, yMax, out var cy1);
            for (int x = cx0; x <= cx1; x++)
                for (int y = cy0; y <= cy1; y++)
                {
                    if (!colliders.TryGetValue(new Vector3Int(x, y, 0), out var c) || c == Tile.ColliderType.None) continue;
                    float bx0 = a.x + x * ux, by0 = a.y + y * uy, bx1 = bx0 + ux, by1 = by0 + uy;
                    box(Math.Min(bx0, bx1), Math.Min(by0, by1), Math.Max(bx0, bx1), Math.Max(by0, by1));
                }
        }

        static int clampCell(float f0, float f1, int min, int maxExclusive, out int hi)
        {
            var lo = (int)Math.Max(min, Math.Floor(Math.Min(f0, f1)));
            hi = (int)Math.Min(maxExclusive - 1, Math.Floor(Math.Max(f0, f1)));
            return lo;
        }
    }

    public class TilemapCollider2D : Collider2D
    {
        internal override void cast(Vector2 o, Vector2 d, float dist, float r, ref RaycastHit2D best)
        {
            var map = GetComponent<Tilemap>();
            if (map == null) return;
            var reach = float.IsInfinity(dist) ? 1e7f : dist;
            float ex = o.x + d.x * reach, ey = o.y + d.y * reach;
            var hit = best;
            map.solidCells(Math.Min(o.x, ex) - r, Math.Min(o.y, ey) - r, Math.Max(o.x, ex) + r, Math.Max(o.y, ey) + r,
                (x0, y0, x1, y1) => Physics2D.castBox(this, x0, y0, x1, y1, o, d, dist, r, ref hit));
            best = hit;
        }
    }
}
