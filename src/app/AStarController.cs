/*
 * Maps world positions onto the cells of a base tilemap so that an AStar grid, tile queries and
 * grass cutting on a finer character tilemap share one coordinate scheme. initialize caches the
 * tilemap bounds and this object's position, builds the AStar grid and copies each cell's collider
 * state into it; every conversion relies on those cached values. Base cells span 32 units and
 * character cells 16, both measured from the same left and bottom edge. Many methods write into
 * the shared intPosition field before reading tiles, so each call overwrites what the last one
 * left there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Profiling;
using UnityEngine.Tilemaps;

namespace app
{
    public class AStarController : MonoBehaviour
    {
        [SerializeField] private AStarResource Resource = default;
        public System.Action<bool> onDiscoverStateChanged;

        [SerializeField]
        public Tilemap BaseMap = default;
        [SerializeField] public Tilemap CharacterMap = default;

        [SerializeField] private bool DebugDraw = false;
        /// <summary>
        /// Reused buffer for the overload of find that returns world positions; it is cleared
        /// before every search.
        /// </summary>
        private List<Vector2Int> tmpPath { get; set; } = new List<Vector2Int>();

        /// <summary>
        /// Stays null until initialize runs with a BaseMap assigned.
        /// </summary>
        private AStar astar { get; set; }

        /// <summary>
        /// Base cells are 32 units square and character cells are half that, 16; the F variants
        /// hold the same sizes as floats for world arithmetic.
        /// </summary>
        private const int GridSize = 32;
        private const int GridSizeH = 16;
        private const float GridSizeF = 32f;
        private const float GridSizeHF = 16f;

        public Transform characterGrid { get; set; }
        public bool discovered { get; set; }
        public bool isUniqueMap { get; set; }

        public Vector2Int RoomPosition;
        /// <summary>
        /// Scratch cell coordinate shared by the conversion, lookup and search helpers;
        /// base2character returns it directly, as a struct copy.
        /// </summary>
        private Vector3Int intPosition;

        /// <summary>
        /// World x and y of the grid's left and bottom edge, set by initialize as 32 * xMin plus
        /// transposition; every toAStar and toCTile conversion subtracts them.
        /// </summary>
        private float leftBase { get; set; }
        private float bottomBase { get; set; }

        /// <summary>
        /// Lowest cell x and y of BaseMap.cellBounds; subtracting them turns tilemap cell
        /// coordinates into the zero-based indices the AStar grid uses.
        /// </summary>
        public int xMin { get; private set; }
        public int yMin { get; private set; }

        public int width { get; private set; }
        public int height { get; private set; }
        /// <summary>
        /// Position of this object captured once by initialize, so moving it afterwards does not
        /// shift the conversions.
        /// </summary>
        private Vector3 transposition { get; set; }

        private bool initialized { get; set; } = false;

        private void Start()
        {
            // Reparents the character tilemap under characterGrid; when isUniqueMap is false it is
            // also shifted by (8, 8), otherwise it keeps its position.
            if (CharacterMap != null && characterGrid != null) {
                CharacterMap.transform.SetParent(characterGrid);
                if (!isUniqueMap) {
                    CharacterMap.transform.position += new Vector3(8,8,0);
                }
            }

            initialize();
        }

        public void initialize()
        {
            if (initialized)
            {
                return;
            }

            // The flag is set before the BaseMap check, so a controller without a BaseMap never
            // retries and astar stays null.
            initialized = true;
            if (BaseMap == null)
            {
                return;
            }

            transposition = transform.position;

            // Example: cellBounds x from -3 to 7 with the object at x = 100 gives width 10, xMin
            // -3 and leftBase 32 * -3 + 100 = 4.
            var bounds = BaseMap.cellBounds;
            width = bounds.xMax - bounds.xMin;
            height = bounds.yMax - bounds.yMin;

            xMin = bounds.xMin;
            yMin = bounds.yMin;

            leftBase = GridSizeF * xMin + transposition.x;
            bottomBase = GridSizeF * yMin + transposition.y;

            astar = new AStar(width, height);
            // Must follow the AStar construction, because resetCollider writes into astar.
            resetCollider();
        }

        /// <summary>
        /// Walks every cell in the tilemap bounds and passes true to AStar.setStatus for cells
        /// whose collider type is anything but None, false otherwise. Call it again after changing
        /// tiles to bring the grid back in line; it needs astar, so initialize must already have
        /// run.
        /// </summary>
        public void resetCollider()
        {
            BoundsInt bounds = BaseMap.cellBounds;
            Vector3Int pos = Vector3Int.zero;
            for (var p = bounds.xMin; p < bounds.xMax; p++)
            {
                for (var q = bounds.yMin; q < bounds.yMax; q++)
                {
                    pos.x = p;
                    pos.y = q;
                    if (BaseMap.GetColliderType(pos) != Tile.ColliderType.None)
                    {
                        astar.setStatus(p - xMin, q - yMin, true);
                    }
                    else {
                        astar.setStatus(p - xMin, q - yMin, false);
                    }
                }
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// The cast truncates toward zero before the integer division, so with leftBase 4, x = 70
        /// gives 66 / 32 = 2, and a point up to 31 units left of the edge still maps to column 0.
        /// </summary>
        private int toAStarX(float x)
        {
            return (int)(x - leftBase) / GridSize;
        }

        private int toAStarY(float y)
        {
            return (int)(y - bottomBase) / GridSize;
        }


        public void getDest(Vector2Int dest, ref Vector3 result)
        {
            // Gives the world centre of grid cell dest; with xMin -3 and transposition.x 100,
            // dest.x 2 gives (2 - 3) * 32 + 16 + 100 = 84, which toAStarX maps back to 2.
            result.x = (dest.x + xMin) * GridSizeF + GridSizeHF + transposition.x;
            result.y = (dest.y + yMin) * GridSizeF + GridSizeHF + transposition.y;
            result.z = 0;
        }

        /// <summary>
        /// True only when position falls in grid cell dest, using the same truncating conversion as
        /// find.
        /// </summary>
        public bool isInner(Vector2Int dest, Vector3 position)
        {
            var x = toAStarX(position.x);
            var y = toAStarY(position.y);

            return (dest.x == x && dest.y == y);
        }

        /// <summary>
        /// Stores the base tilemap cell under position in intPosition, adding xMin and yMin back to
        /// the grid index.
        /// </summary>
        private void updateBaseTilePosition(Vector3 position)
        {
            intPosition.x = toAStarX(position.x) + xMin;
            intPosition.y = toAStarY(position.y) + yMin;
        }

        public Vector3Int getBaseTilePosition(Vector3 position)
        {
            return new Vector3Int(toAStarX(position.x) + xMin, toAStarY(position.y) + yMin, 0);
        }

        /// <summary>
        /// Builds a neighbour mask from the four cells around position, setting a bit when the cell
        /// has a tile and a non-None collider: above is 1, below 2, left 4 and right 8. Example:
        /// walls to the left and above give 5. It overwrites intPosition while probing.
        /// </summary>
        public int getDirectionBit(Vector3Int position)
        {
            intPosition = position;
            int ret = 0;
            intPosition.x -= 1;
            if (BaseMap.GetTile(intPosition) != null && BaseMap.GetColliderType(intPosition) != Tile.ColliderType.None)
            {
                ret |= (1 << 2);
            }
            // Each move is relative to the previous probe: two cells right to reach the right
            // neighbour, then back to the centre column and up, then two down.
            intPosition.x += 2;
            if (BaseMap.GetTile(intPosition) != null && BaseMap.GetColliderType(intPosition) != Tile.ColliderType.None)
            {
                ret |= (1 << 3);
            }
            intPosition.x -= 1;
            intPosition.y += 1;
            if (BaseMap.GetTile(intPosition) != null && BaseMap.GetColliderType(intPosition) != Tile.ColliderType.None)
            {
                ret |= 1;
            }
            intPosition.y -= 2;
            if (BaseMap.GetTile(intPosition) != null && BaseMap.GetColliderType(intPosition) != Tile.ColliderType.None)
            {
                ret |= (1 << 1);
            }

            return ret;
        }

        // タイル毎の32x32を2分割（16x16）した場合の、それを使った座標系
        private int toCTileX(float x)
        {
            // Same truncation as toAStarX, with 16-unit cells counted from the same left edge.
            return (int)(x - leftBase) / GridSizeH;
        }

        private int toCTileY(float y)
        {
            return (int)(y - bottomBase) / GridSizeH;
        }

        private void updateCharacterTilePosition(Vector3 position)
        {
            // Character cells are half the size, so the index is offset by twice xMin and yMin to
            // match CharacterMap coordinates.
            intPosition.x = toCTileX(position.x) + xMin * 2;
            intPosition.y = toCTileY(position.y) + yMin * 2;
        }

        //-- BaseTile座標からキャラクタータイル座標に変換（上の位置を左下に鑑賞して変換）
        public Vector3Int base2character(Vector3Int basePos)
        {
            // まずワールド座標に
            Vector3 worldPos = tileToWorld(basePos);
            // オフセット
            worldPos.x -= GridSizeHF;
            worldPos.y -= GridSizeHF;
            // キャラクタータイル座標を更新
            updateCharacterTilePosition(worldPos);
            // 保存しておいた座標を返す
            return intPosition;
        }

        /// <summary>
        /// Converts a base tilemap cell to world coordinates from leftBase and bottomBase, passing
        /// the local index through block and adding half a base cell; z is left at zero.
        /// </summary>
        public Vector3 tileToWorld(Vector2Int tilePos)
        {
            Vector3 result = Vector3.zero;
            result.x = (tilePos.x - xMin).block() + leftBase + GridSizeHF;
            result.y = (tilePos.y - yMin).block() + bottomBase + GridSizeHF;
            return result;
        }
        /// <summary>
        /// Same conversion for a Vector3Int cell; its z is ignored.
        /// </summary>
        public Vector3 tileToWorld(Vector3Int tilePos)
        {
            Vector3 result = Vector3.zero;
            result.x = (tilePos.x - xMin).block() + leftBase + GridSizeHF;
            result.y = (tilePos.y - yMin).block() + bottomBase + GridSizeHF;
            return result;
        }

        /// <summary>
        /// Gives the world centre of a character cell. Example: xMin -3, leftBase 4, cell x -4
        /// gives (-4 + 6) * 16 + 4 + 8 = 44, and updateCharacterTilePosition maps 44 back to -4.
        /// </summary>
        public Vector3 tileToWorldCharacter(Vector3Int tilePos)
        {
            Vector3 result = Vector3.zero;
            result.x = ((float)(tilePos.x - xMin * 2)) * GridSizeHF + leftBase + 8.0f;
            result.y = ((float)(tilePos.y - yMin * 2)) * GridSizeHF + bottomBase + 8.0f;
            return result;
        }

        public CustomTile.TileAttribute getAttribute(Vector3 position)
        {
            // バックグラウンドの方取ってこないと駄目
            updateBaseTilePosition(position);
            // Falls back to None when the cell is empty or holds a tile that is not a CustomTile.
            CustomTile tile = BaseMap.GetTile(intPosition) as CustomTile;
            if (tile != null)
            {
                return tile.Attribute;
            }

            return CustomTile.TileAttribute.None;
        }

        /// <summary>
        /// Reads the colliderType field of the tile asset under position instead of asking the
        /// tilemap, and reports None when the cell has no Tile.
        /// </summary>
        public Tile.ColliderType getColliderType(Vector3 position)
        {
            updateBaseTilePosition(position);
            Tile tile = BaseMap.GetTile(intPosition) as Tile;
            if (tile != null)
            {
                return tile.colliderType;
            }

            return Tile.ColliderType.None;
        }
        /// <summary>
        /// Identical to getColliderType except that a cell with no Tile reports Grid, so empty
        /// space counts as solid here.
        /// </summary>
        public Tile.ColliderType getColliderType2(Vector3 position)
        {
            updateBaseTilePosition(position);
            Tile tile = BaseMap.GetTile(intPosition) as Tile;
            if (tile != null)
            {
                return tile.colliderType;
            }

            return Tile.ColliderType.Grid;
        }

        /// <summary>
        /// Cuts reapable CharacterMap tiles touched by the capsule, spawns drops and grass pieces
        /// for each, and requests one sound for the whole cut. Returns false only when this object
        /// is inactive in the hierarchy; otherwise true, whether or not anything was cut.
        /// </summary>
        public bool reaping(Capsule2D capsule)
        {
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }
            // 鎌で刈る
            bool seFlag = false;
            int seID = -1;

            if (capsule.isSphere)
            {
                // 球刈り（circle刈り）
                updateCharacterTilePosition(capsule.p0);
                // Radius in character cells, truncated and at least 1: a radius of 30 gives
                // (int)(36 / 16) = 2, while a radius of 10 gives 0 and is raised to 1.
                int blockSize = Mathf.Max((int)((capsule.radius * 1.2f) / GridSizeHF), 1);
                int blockSizeSQ = blockSize.sq();

                seFlag = cutGrass(blockSize, blockSizeSQ, ref seID);
            }
            else {
                // カプセル刈り
                var center = (capsule.p0 + capsule.p1) * 0.5f;
                updateCharacterTilePosition(center);
                // Half-extents of the search box: the distance from p0 to the midpoint on each
                // axis plus 1.5 radii, converted to whole character cells; the loop then covers (2
                // * mx + 1) by (2 * my + 1) cells around the centre.
                var l = Mathf.Abs(capsule.p0.x - center.x) + capsule.radius * 1.5f;
                var d = Mathf.Abs(capsule.p0.y - center.y) + capsule.radius * 1.5f;
                var mx = (int)(l / GridSizeHF);
                var my = (int)(d / GridSizeHF);

                Vector3 cr_pos = Vector3.zero;
                Vector3Int pos = Vector3Int.zero;
                for (int x = intPosition.x - mx; x <= intPosition.x + mx; x++)
                {
                    for (int y = intPosition.y - my; y <= intPosition.y + my; y++)
                    {
                        pos.x = x;
                        pos.y = y;
                        cr_pos = tileToWorldCharacter(pos);
                        // Each candidate cell is tested at its centre with radius 8, half a
                        // character cell.
                        if (capsule.intersect(cr_pos, 8.0f))
                        {
                            cr_pos.x = x;
                            cr_pos.y = y;
                            if (CharacterMap != null)
                            {
                                CustomTile tile = CharacterMap.GetTile<CustomTile>(pos);
                                if (tile != null)
                                {
                                    if (tile.isReapable)
                                    {
                                        CharacterMap.SetTile(pos, null);
                                        Vector3 world = tileToWorldCharacter(pos);
                                        // In boss battles capsule cuts produce no drops and no
                                        // grass pieces, since generateTreasure also spawns the
                                        // grass; the circle path through cutGrass has no such
                                        // check.
                                        if (Singleton<app.manager.GameManager>.Instance.Mode != app.manager.GameManager.GameMode.BossBattle)
                                        {
                                            generateTreasure(tile, world);
                                        }
                                        // seID keeps the value from the last tile cut in scan
                                        // order.
                                        seID = tile.SEID;
                                        seFlag = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (seFlag)
            {
                // A last-cut tile with SEID 0 selects RequestSE(1, 4); any other value plays
                // GrassCut.
                if (seID == 0)
                {
                    Singleton<app.manager.SEManager>.Instance.RequestSE(1, 4);
                }
                else {
                    Singleton<app.manager.SEManager>.Instance.RequestSE(app.manager.SEManager.SEType.GrassCut);
                }
            }

            return true;
        }

        /// <summary>
        /// When AppRandom.check passes with 0.2, drops one of the six level-1 materials for
        /// Material tiles or a single bronze coin otherwise; setGrass runs for every cut tile
        /// regardless of the drop.
        /// </summary>
        private void generateTreasure(CustomTile tile, Vector3 pos)
        {
            if (AppRandom.check(AppRandom.freeRandom, 0.2f))
            {
                if (tile.Attribute == CustomTile.TileAttribute.Material)
                {
                    Inventory.Material[] types = {
                        Inventory.Material.Strength1,
                        Inventory.Material.Defence1,
                        Inventory.Material.Agility1,
                        Inventory.Material.Magic1,
                        Inventory.Material.Life1,
                        Inventory.Material.Energy1,
                    };

                    Singleton<app.manager.GameManager>.Instance.setMaterial(pos, types[AppRandom.range(AppRandom.freeRandom, 0, types.Length)], DropItem.PickupMode.None);
                }
                else {
                    Singleton<app.manager.GameManager>.Instance.createCoin(pos, Coin.CoinType.Bronze, 1, DropItem.PickupMode.None);
                }
            }
            Singleton<app.manager.GameManager>.Instance.setGrass(pos, tile.GrassIndex);
        }

        /// <summary>
        /// Scans the square of plus or minus size character cells around intPosition, which the
        /// caller must set first, keeps only offsets that pass the sizeSQ test, and clears each
        /// reapable CustomTile it finds. Returns true when anything was cut; seID ends with the
        /// last cut tile's SEID.
        /// </summary>
        private bool cutGrass(int size, int sizeSQ, ref int seID)
        {
            if (CharacterMap == null)
            {
                return false;
            }

            bool ret = false;
            Vector3Int pos = Vector3Int.zero;
            for (int x = intPosition.x - size; x <= intPosition.x + size; x++)
            {
                for (int y = intPosition.y - size; y <= intPosition.y + size; y++)
                {
                    if ((x - intPosition.x).sq() + (y - intPosition.y).sq() <= sizeSQ)
                    {
                        pos.x = x;
                        pos.y = y;
                        CustomTile tile = CharacterMap.GetTile<CustomTile>(pos);
                        if (tile != null)
                        {
                            if (tile.isReapable)
                            {
                                CharacterMap.SetTile(pos, null);
                                Vector3 world = tileToWorldCharacter(pos);
                                generateTreasure(tile, world);
                                ret = true;
                                seID = tile.SEID;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets the AStar status of the grid cell under position, with the same flag meaning as
        /// resetCollider.
        /// </summary>
        public void setPath(Vector3 position, bool isDisable)
        {
            var x = toAStarX(position.x);
            var y = toAStarY(position.y);

            astar.setStatus(x, y, isDisable);
        }

        /// <summary>
        /// Searches from the grid cell under position to the one under target; path receives grid
        /// indices, not world positions. Returns false without searching when initialize left astar
        /// null.
        /// </summary>
        public bool find(Vector3 position, Vector3 target, List<Vector2Int> path)
        {
            if (astar == null)
            {
                return false;
            }

            return astar.search(
                path,
                toAStarX(position.x),
                toAStarY(position.y),
                toAStarX(target.x),
                toAStarY(target.y)
            );
        }

        /// <summary>
        /// Runs the grid search into tmpPath and appends each cell's world centre from getDest;
        /// positions is not cleared first, so the caller must empty it.
        /// </summary>
        public bool find(Vector3 position, Vector3 target, List<Vector3> positions)
        {
            tmpPath.Clear();
            var result = find(position, target, tmpPath);
            Vector3 dest = Vector3.zero;
            foreach (var i in tmpPath)
            {
                getDest(i, ref dest);
                positions.Add(dest);
            }

            return result;
        }



        public class Link
        {
            public AStarController target { get; set; }
            public Vector2Int linkPosT { get; set; }
            public Vector3 worldPos { get; set; }
        }


        /// <summary>
        /// Searches to a room link's exit cell, given in tilemap cell coordinates and shifted by
        /// xMin and yMin into grid indices. On success the link cell itself is appended, so the
        /// path ends at lnkPosition. Unlike the overload with a target position, this one needs
        /// astar to exist.
        /// </summary>
        public bool find(Vector3 position, StageGenerator.Room.Link link, List<Vector2Int> path)
        {
            var result = astar.search(
                path,
                toAStarX(position.x),
                toAStarY(position.y),
                link.exitPosition.x - xMin,
                link.exitPosition.y - yMin
            );

            if (result)
            {
                path.Add(new Vector2Int(link.lnkPosition.x - xMin, link.lnkPosition.y - yMin));
            }

            return result;
        }

        /// <summary>
        /// Flags can be combined so findSafePos scans several directions in one call.
        /// </summary>
        [System.Flags]
        public enum Direction
        {
            None = 0,
            Right = (1 << 0),
            Left = (1 << 1),
            Up = (1 << 2),
            Down = (1 << 3),
        }

        //--- 回転などで位置補正したい場合用　positionから見て、方向(dir)に、セーフティなポジションが存在するかどうか
        public bool findSafePos(Vector3 pos, Direction dir, ref Vector3 result, int maxDistance = 5)
        {
            // Scans each requested direction from the base cell under pos, threading maxDepth
            // through the scans so result ends as the centre of the farthest open cell found in
            // any of them; equal distances in different directions are settled by a coin flip.
            // Returns false and leaves result untouched when no direction has even one open cell.
            updateBaseTilePosition(pos);
            Vector3Int basePos = intPosition;
            int maxDepth = 0;

            if ((dir & Direction.Right) != 0)
            {
                // Example: Right open for 3 cells, then Up open for 3: Right sets depth 3, and
                // Up's third cell ties, replacing result half the time.
                maxDepth = findSafePosInternal(basePos, maxDepth, maxDistance, ref result, x => x + 1, null);
            }
            if ((dir & Direction.Left) != 0)
            {
                maxDepth = findSafePosInternal(basePos, maxDepth, maxDistance, ref result, x => x - 1, null);
            }
            if ((dir & Direction.Up) != 0)
            {
                maxDepth = findSafePosInternal(basePos, maxDepth, maxDistance, ref result, null, y => y + 1);
            }
            if ((dir & Direction.Down) != 0)
            {
                maxDepth = findSafePosInternal(basePos, maxDepth, maxDistance, ref result, null, y => y - 1);
            }

            return (maxDepth > 0);
        }

        private Vector3 getCenter()
        {
            // Uses whatever cell intPosition holds, so it only gives a meaningful point inside
            // findSafePosInternal's loop.
            return BaseMap.GetBoundsLocal(intPosition).center + new Vector3(GridSizeHF, GridSizeHF, 0) + transposition;
        }

        private int findSafePosInternal(Vector3Int startPos, int maxDepth, int maxDistance, ref Vector3 result, System.Func<int, int> x, System.Func<int, int> y)
        {
            // Steps one cell at a time with the x or y function, stopping at the first cell with
            // no tile or with any collider, for at most maxDistance steps.
            intPosition = startPos;
            int currentDepth = 0;
            for (int i = 0; i < maxDistance; i++)
            {
                currentDepth++;
                if (x != null) intPosition.x = x.Invoke(intPosition.x);
                if (y != null) intPosition.y = y.Invoke(intPosition.y);

                if (BaseMap.GetTile(intPosition) == null)
                {
                    break;
                }

                if (BaseMap.GetColliderType(intPosition) != Tile.ColliderType.None)
                {
                    break;
                }

                if (currentDepth == maxDepth)
                {
                    // Random.Range with int arguments excludes the upper bound, so this is a 50%
                    // chance.
                    if (Random.Range(0, 2) == 1)
                    {
                        result = getCenter();
                    }
                }
                else if (currentDepth > maxDepth)
                {
                    // A deeper cell than any found so far always wins, so within one direction
                    // result advances to the farthest open cell.
                    maxDepth = currentDepth;
                    result = getCenter();
                }
            }

            return maxDepth;
        }

        //-- positionが、現在安全かどうか？？
        public bool isSafe(Vector3 position)
        {
            updateBaseTilePosition(position);
            // Returns true when the tilemap reports no collider for the base cell under position.
            return BaseMap.GetColliderType(intPosition) == Tile.ColliderType.None;
        }

        private void OnDrawGizmos()
        {
            // Editor overlay when DebugDraw is set: each CustomTile cell is tinted blue when it
            // has no collider, red for Grid and yellow for any other collider type, shifted by
            // half a base cell like getCenter.
            if (!DebugDraw)
            {
                return;
            }
            var map = BaseMap;
            TileBase[] tileArray = null;
            map.GetUsedTilesNonAlloc(tileArray);

            var bounds = map.cellBounds;

            for (var i = bounds.xMin; i < bounds.xMax; i++)
            {
                for (var j = bounds.yMin; j < bounds.yMax; j++)
                {
                    var cell = new Vector3Int(i, j, 0);
                    var tile = map.GetTile(cell) as CustomTile;
                    // Cells without a CustomTile are not drawn.
                    if (!tile)
                    {
                        continue;
                    }

                    var pos = map.GetBoundsLocal(cell);

                    Gizmos.color = Color.white;
                    if (map.GetColliderType(cell) == Tile.ColliderType.None)
                    {
                        Gizmos.color = new Color(0, 0, 1.0f, 0.3f);
                        Gizmos.DrawCube(pos.center + new Vector3Int(GridSizeH, GridSizeH, 0), pos.size);
                    }
                    else if (map.GetColliderType(cell) == Tile.ColliderType.Grid)
                    {
                        Gizmos.color = new Color(1.0f, 0, 0, 0.3f);
                        Gizmos.DrawCube(pos.center + new Vector3Int(GridSizeH, GridSizeH, 0), pos.size);
                    }
                    else {
                        Gizmos.color = new Color(1.0f, 1.0f, 0, 0.3f);
                        Gizmos.DrawCube(pos.center + new Vector3Int(GridSizeH, GridSizeH, 0), pos.size);
                    }

                }
            }
        }

    }
}
