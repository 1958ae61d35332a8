/*
 * Builds one room of a tile-based stage into two Unity tilemaps: baseMap for floor, walls and
 * traps, and characterMap at twice its resolution for trees, ornaments and water items. generate
 * sizes a cell grid from the room type and seeds one random walker per connector exit. The walkers
 * carve floor until their paths have joined or a pass cap is hit. The carved grid is then painted
 * with floor, damage floor, trees, ornaments and corridors, traps and enemies are optionally
 * added, and walls are chosen last around every painted tile. generateUniqueRoom instead takes a
 * layout already painted in the tilemaps and only adds corridors, colliders, safe cells and walls.
 * Grid index (i, j) maps to tile (i - widthH, j - heightH), and the safe-cell list collected along
 * the way backs the spawn-position queries used after generation.
 */
using app.manager;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine;

namespace app
{
    /// <summary>
    /// Instance state is filled by generate or generateUniqueRoom and then read by the
    /// spawn-position queries; walls, noGrounds and noGroundsConnected are created with the
    /// instance and are only appended to in this class.
    /// </summary>
    public class RoomGenerator
    {
        public const int Delay = 0;

        /// <summary>
        /// Scratch tile position shared by generateUniqueRoom, setWall and setWallCave; each writer
        /// sets x and y before reading, so nothing carries over between calls, and z stays 0.
        /// </summary>
        private Vector3Int tmpPos;

        /// <summary>
        /// Grid size in cells, set by setupRoomSize from the room type and roomSize; generation
        /// overwrites any value set from outside.
        /// </summary>
        public int width { get; set; }
        public int height { get; set; }
        /// <summary>
        /// chipInfo supplies every tile, trap, tree and light colour, stageProfile the per-floor
        /// enemy and trap data; these and both tilemaps are read without null checks, so they must
        /// be assigned before generation.
        /// </summary>
        public MapChipResource chipInfo { get; set; }
        public StageProfileResource stageProfile { get; set; }
        public Tilemap baseMap { get; set; }
        /// <summary>
        /// Addressed at twice the base resolution: base tile (x, y) covers character cells (2x, 2y)
        /// through (2x+1, 2y+1).
        /// </summary>
        public Tilemap characterMap { get; set; }

        /// <summary>
        /// One floor cell of the grid. Cells carved by a walker remember it as (index, id) =
        /// (sub-room, exit side), which is how generateGrounds notices two walkers' paths meeting.
        /// </summary>
        private class Ground
        {
            /// <summary>
            /// Grid index, not a tile coordinate; it is only filled for cells added to safeAreas,
            /// and block2WorldX/Y convert it to world space.
            /// </summary>
            public Vector2Int position;

            public int index { get; private set; }
            public int id { get; private set; }
            /// <summary>
            /// Set when an item, trap or tree claims the cell, so generateRandomSafePos,
            /// getSafeAreas, fillRandom and fillGroundTraps pass over it.
            /// </summary>
            public bool isOccupied { get; set; }

            /// <summary>
            /// True when the cell was carved by the same walker; updateWork then treats the step as
            /// blocked without merging any bits.
            /// </summary>
            public bool equals(int _index, int _id)
            {
                return index == _index && id == _id;
            }

            public void setIndex(int _index, int _id)
            {
                index = _index;
                id = _id;
            }
        }

        /// <summary>
        /// A grid cell left without floor by fillGround, together with the sides on which floor
        /// lies next to it.
        /// </summary>
        private class NoGround
        {
            [System.Flags]
            public enum GroundConnect
            {
                None = 0,
                Left = 1 << 0,
                Right = 1 << 1,
                Up = 1 << 2,
                Down = 1 << 3,
                All = Left | Right | Up | Down
            };

            public GroundConnect connect;
            public int x { get; set; }
            public int y { get; set; }

            /// <summary>
            /// Isolated means floor on all four sides; isGroundConnect means floor on at least one
            /// side.
            /// </summary>
            public bool isIsolated { get { return connect == GroundConnect.All; } }
            public bool isGroundConnect { get { return connect != GroundConnect.None; } }
        }

        /// <summary>
        /// Filled by fillGround in its column-by-column scan order: noGrounds gets empty cells with
        /// no floor neighbour, noGroundsConnected those touching floor, which fillGroundTraps
        /// consumes from the front.
        /// </summary>
        private LinkedList<NoGround> noGrounds { get; set; } = new LinkedList<NoGround>();
        private LinkedList<NoGround> noGroundsConnected { get; set; } = new LinkedList<NoGround>();


        /// <summary>
        /// A wall piece chosen by setWall or setWallCave but not yet painted; painting is deferred
        /// so the neighbour checks of later wall cells still see only floor, corridor, trap and
        /// tree tiles.
        /// </summary>
        private class Wall
        {
            public Vector3Int pos;
            public TileBase tile;
        }

        /// <summary>
        /// Cells where things may be spawned; recreated at the start of generate and
        /// generateUniqueRoom and appended to by updateWork or by the unique-room scan.
        /// </summary>
        private List<Ground> safeAreas { get; set; }
        private List<Wall> walls { get; set; } = new List<Wall>();
        /// <summary>
        /// Candidate list reused by generateOrnamentPosition and cleared at the start of each call.
        /// </summary>
        private List<Vector3Int> safeTiles { get; set; } = new List<Vector3Int>();

        //wid  / 2 した地点を基準にする
        private int widthH { get; set; }
        private int heightH { get; set; }
        /// <summary>
        /// Floor grid indexed [0..width-1, 0..height-1]; non-null means floor, trap, tree or damage
        /// floor, null means a cell left for the wall pass unless another step paints a tile there.
        /// </summary>
        private Ground[,] grounds { get; set; }

        /// <summary>
        /// One bit per side of a cell; in getTile a set bit means a painted tile lies on that side,
        /// and the exact combination picks the edge or corner piece.
        /// </summary>
        [System.Flags]
        public enum Exit
        {
            None = 0,

            Up = 1 << 0,
            Down = 1 << 1,
            Left = 1 << 2,
            Right = 1 << 3,
            /// <summary>
            /// Set only by setWallCave, when the cell directly below is empty but the one two below
            /// is painted.
            /// </summary>
            Down2 = 1 << 4,
            All = Up | Down | Left | Right,
        }

        /// <summary>
        /// Side of a sub-room; the second index of exits and confBit and the low part of an exit's
        /// bit position.
        /// </summary>
        public enum ExitID
        {
            Up = 0,
            Down = 1,
            Left = 2,
            Right = 3
        }

        /// <summary>
        /// OR of the bits of every exit that was set up; a walker counts as joined to all others
        /// when its confBit equals this.
        /// </summary>
        private int connectBit { get; set; }
        /// <summary>
        /// Grid origin of each of the up to four sub-rooms, indexed like connector: 0 at the
        /// origin, 1 to the right, 2 above, 3 upper-right.
        /// </summary>
        private Vector2Int[] connectOffset { get; set; }
        /// <summary>
        /// Per-floor data cached by generate; null when the profile has no floors, which turns off
        /// traps and enemies.
        /// </summary>
        private StageProfileResource.FloorData floorData { get; set; }

        /// <summary>
        /// Puts the seed cell of each exit of sub-room index on that sub-room's border and
        /// registers its bit; Item2 is the position along the side. With roomSize 10 and index 1
        /// (offset (14, 0)), an Up exit at Item2 3 starts at (17, 9) and a Right exit at Item2 5 at
        /// (23, 5).
        /// </summary>
        private void setupConnect(List<(ExitID, int, int)>[] connector, int index)
        {
            Vector2Int offset = connectOffset[index];
            foreach (var p in connector[index])
            {
                int id = (int)p.Item1;
                switch (id)
                {
                    case (int)ExitID.Up:
                        exits[index, id] = new Vector2Int(p.Item2 + offset.x, roomSize - 1 + offset.y);
                        break;
                    case (int)ExitID.Down:
                        exits[index, id] = new Vector2Int(p.Item2 + offset.x, offset.y);
                        break;
                    case (int)ExitID.Left:
                        exits[index, id] = new Vector2Int(offset.x, p.Item2 + offset.y);
                        break;
                    case (int)ExitID.Right:
                        exits[index, id] = new Vector2Int(roomSize - 1 + offset.x, p.Item2 + offset.y);
                        break;
                }

                // The seed cell is owned by its walker so the walker can tell its own path from
                // others; it gets no position and is not a safe area.
                Ground work = new Ground();
                work.setIndex(index, id);
                var exit = exits[index, id];
                grounds[exit.x, exit.y] = work;
                // Each exit has its own bit at id + index * 4, so 16 bits cover four sides of four
                // sub-rooms; index 2, Left (2) gives 1 << 10. A walker starts out holding only its
                // own bit.
                var bit = 1 << (id + (index * 4));
                confBit[index, id] |= bit;
                connectBit |= bit;
            }
        }

        /// <summary>
        /// Current head of each exit's walker in grid cells, indexed [sub-room, side];
        /// generateGrounds moves it while carving.
        /// </summary>
        public Vector2Int[,] exits = new Vector2Int[4, 4];
        /// <summary>
        /// Bits of all exits a walker has joined so far; updateWork merges bits in when the walker
        /// runs into another walker's cell.
        /// </summary>
        public int[,] confBit = new int[4, 4];

        private int roomSize { get; set; }

        /// <summary>
        /// Builds a procedural room. connector lists, per sub-room, its exits as (side, position
        /// along side, second position or -1); links needs one entry per exit in that same order,
        /// because createConnect takes them one after another. The first room (isFirst) gets no
        /// traps and no enemies.
        /// </summary>
        public void generate(List<(ExitID, int, int)>[] connector, int _roomSize, MapchipController.RoomType m, AStarController _astar, List<StageGenerator.Room.Link> links, bool isFirst, int floorEnemyNum)
        {
            // Read first because fillEnemies and setupTrap use the cached value.
            floorData = getFloorProfile();
            roomType = m;
            roomSize = _roomSize;
            astar = _astar;
            // Must come before setupConnector: it sets width, height and their halves and
            // allocates grounds, which setupConnect writes into.
            setupRoomSize(roomType);

            safeAreas = new List<Ground>(width * height);

            setupConnector(connector);

            //0を開始点に作成します
            generateGrounds(connector, width * height);

            // Paints floor, decorations and corridors; traps come after because both trap kinds
            // read the cells and tiles painted here.
            fill(connector, links);

            var profile = floorData;
            // Traps need a floor profile that enables them and at least one trap prefab.
            if (!isFirst && profile != null && profile.GenerateTrap && chipInfo.Traps != null && chipInfo.Traps.Length > 0)
            {
                // Both ground-trap types take the same path and differ only in the collider set in
                // fillGroundTraps; any other type puts traps into the walls.
                if (chipInfo.TrapType == MapChipResource.ChipTrapType.Normal)
                    fillGroundTraps();
                else if (chipInfo.TrapType == MapChipResource.ChipTrapType.Normal_NoCollision)
                    fillGroundTraps();
                else
                    fillWallTraps(connector);
            }

            if (!isFirst)
            {
                fillEnemies(floorEnemyNum);
            }


            // Walls are chosen last so every floor, corridor, trap and tree tile already painted
            // shapes the wall edges.
            generateBounds();
        }

        /// <summary>
        /// Sets the sub-room origins and seeds walkers only for the parts the room type has: Small
        /// uses 0, Horizontal 0 and 1, Vertical 0 and 2, Large all four.
        /// </summary>
        private void setupConnector(List<(ExitID, int, int)>[] connector)
        {
            initializeConnectOffset();

            //左下地点
            setupConnect(connector, 0);


            if (roomType == MapchipController.RoomType.Horizontal || roomType == MapchipController.RoomType.Large)
            {
                setupConnect(connector, 1);
            }

            if (roomType == MapchipController.RoomType.Vertical || roomType == MapchipController.RoomType.Large)
            {
                setupConnect(connector, 2);
            }

            if (roomType == MapchipController.RoomType.Large)
            {
                setupConnect(connector, 3);
            }
        }

        /// <summary>
        /// Prepares a room whose floor and obstacles are already in the tilemaps: no carving,
        /// decoration, traps or enemies. It paints corridors and link positions, makes floor tiles
        /// solid where a colliding character tile stands on them, keeps the rest as safe cells and
        /// adds walls.
        /// </summary>
        public void generateUniqueRoom(int size, MapchipController.RoomType type, List<(ExitID, int, int)>[] connector, List<StageGenerator.Room.Link> links, AStarController astar)
        {
            this.astar = astar;
            this.roomSize = size;
            setupRoomSize(type);

            // createConnect reads connectOffset, so the offsets are needed here even though no
            // walkers run.
            initializeConnectOffset();

            //ブロック生成
            createConnect(connector, links);

            safeAreas = new List<Ground>(width * height);

            // Uses the A* controller's character map rather than the characterMap property; when
            // it is null, every walkable tile becomes a safe cell.
            Vector3Int bp = Vector3Int.zero;
            var cm = astar.CharacterMap;

            // Scans one cell beyond the grid on each side so the corridor mouths just outside it
            // are included; recorded positions can therefore be -1 or width/height.
            for (int i = -1; i < width + 1; ++i)
            {
                for (int j = -1; j < height + 1; ++j)
                {
                    tmpPos.x = i - widthH;
                    tmpPos.y = j - heightH;
                    CustomTile tile = baseMap.GetTile<CustomTile>(tmpPos);

                    // Only tiles without a collider count as walkable; missing or already solid
                    // tiles are skipped.
                    if (tile == null || tile.colliderType != Tile.ColliderType.None)
                        continue;

                    // The base tile covers the 2x2 character cells from (2x, 2y); the four checks
                    // below visit (0,0), (1,0), (0,1), (1,1), and any solid one makes the whole
                    // base tile solid.
                    bp.x = tmpPos.x * 2;
                    bp.y = tmpPos.y * 2;

                    if (cm != null)
                    {
                        CustomTile ct = cm.GetTile<CustomTile>(bp);
                        if(ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            baseMap.SetColliderType(tmpPos, Tile.ColliderType.Sprite);
                            continue;
                        }

                        bp.x += 1;
                        ct = cm.GetTile<CustomTile>(bp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            baseMap.SetColliderType(tmpPos, Tile.ColliderType.Sprite);
                            continue;
                        }

                        bp.x -= 1;
                        bp.y += 1;
                        ct = cm.GetTile<CustomTile>(bp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            baseMap.SetColliderType(tmpPos, Tile.ColliderType.Sprite);
                            continue;
                        }

                        bp.x += 1;
                        ct = cm.GetTile<CustomTile>(bp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            baseMap.SetColliderType(tmpPos, Tile.ColliderType.Sprite);
                            continue;
                        }
                    }

                    // Unlike cells from updateWork these have no owner; position holds the scan
                    // index, which block2WorldX/Y convert with the same halves.
                    Ground work = new Ground();
                    work.position.x = i;
                    work.position.y = j;
                    safeAreas.Add(work);
                }
            }

            generateBounds();
        }

        /// <summary>
        /// Makes base tiles solid wherever a colliding character tile overlaps them, over the whole
        /// area of the given A* controller, with the same 2x2 check as generateUniqueRoom but
        /// without collecting safe cells. It uses no instance state.
        /// </summary>
        public static void generateUpperCollider(AStarController astar)
        {
            Tilemap bm = astar.BaseMap;
            Tilemap cm = astar.CharacterMap;

            Vector3Int p = Vector3Int.zero;
            // Both bounds are inclusive, so the scan covers width + 1 by height + 1 tiles from
            // (xMin, yMin).
            for(int i = astar.xMin; i <= astar.xMin + astar.width; ++i)
            {
                for(int j = astar.yMin; j <= astar.yMin + astar.height; ++j)
                {
                    p.x = i;
                    p.y = j;

                    CustomTile tile = bm.GetTile<CustomTile>(p);
                    if (tile == null || tile.colliderType != Tile.ColliderType.None)
                        continue;

                    // The conversion to character coordinates comes from astar; the checks below
                    // then visit cp, cp + (1,0), cp + (0,1) and cp + (1,1).
                    Vector3Int cp = astar.base2character(p);

                    if (cm != null)
                    {
                        CustomTile ct = cm.GetTile<CustomTile>(cp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            bm.SetColliderType(p, Tile.ColliderType.Sprite);
                            continue;
                        }

                        cp.x += 1;
                        ct = cm.GetTile<CustomTile>(cp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            bm.SetColliderType(p, Tile.ColliderType.Sprite);
                            continue;
                        }

                        cp.x -= 1;
                        cp.y += 1;
                        ct = cm.GetTile<CustomTile>(cp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            bm.SetColliderType(p, Tile.ColliderType.Sprite);
                            continue;
                        }

                        cp.x += 1;
                        ct = cm.GetTile<CustomTile>(cp);
                        if (ct != null && ct.colliderType != Tile.ColliderType.None)
                        {
                            bm.SetColliderType(p, Tile.ColliderType.Sprite);
                            continue;
                        }
                    }
                }
            }
        }


        public AStarController astar { get; private set; }
        private MapchipController.RoomType roomType { get; set; }

        /// <summary>
        /// Multi-part rooms double the size plus a two-cell margin per part: with roomSize 10,
        /// Horizontal is 24 by 10, and sub-room 1 starting at x 14 ends at x 23, the last column,
        /// leaving columns 10 to 13 between the parts for the walkers to carve.
        /// </summary>
        private void setupRoomSize(MapchipController.RoomType type)
        {
            switch (type)
            {
                case MapchipController.RoomType.Small:
                    width = roomSize;
                    height = roomSize;
                    break;
                case MapchipController.RoomType.Horizontal:
                    width = (roomSize + 2) * 2;
                    height = roomSize;
                    break;
                case MapchipController.RoomType.Vertical:
                    width = roomSize;
                    height = (roomSize + 2) * 2;
                    break;
                case MapchipController.RoomType.Large:
                    width = (roomSize + 2) * 2;
                    height = (roomSize + 2) * 2;
                    break;
            }

            // Integer halves; for roomSize 10 Horizontal, widthH 12 maps grid column 0 to tile x
            // -12.
            widthH = width / 2;
            heightH = height / 2;
            // A fresh grid on each call, so no floor survives from an earlier room.
            grounds = new Ground[width, height];
        }

        /// <summary>
        /// Chooses a wall piece for every unpainted cell in a band two cells wide around the grid,
        /// then paints them all and adds a light for each lighting piece.
        /// </summary>
        private void generateBounds()
        {
            //まずは壁と草タイルの決定
            for (int i = -2; i < width + 2; ++i)
            {
                for (int j = -2; j < height + 2; ++j)
                {
                    // chipInfo.WallType picks either the normal shapes with second-row pieces or
                    // the cave shapes.
                    if (chipInfo.WallType == MapChipResource.ChipWallType.Normal)
                        setWall(i, j);
                    else
                        setWallCave(i, j);
                }
            }

            // 座標によるソートをしていないのでforアロケーション
            foreach (var wall in walls)
            {
                // wall.pos is a tile coordinate; adding the halves turns it back into the grid
                // index that block2WorldX/Y expect.
                if (((CustomTile)wall.tile).Lighting)
                {
                    Vector3 tmpPos = new Vector3(block2WorldX(wall.pos.x + widthH), block2WorldY(wall.pos.y + heightH), 0);
                    var light = Singleton<GameManager>.Instance.createLight(tmpPos);
                    light.GetComponent<SpriteRenderer>().color = chipInfo.LightColor;
                }

                // Painted in list order, so a later entry for the same position replaces an
                // earlier one; setWall relies on this for its second-row pieces.
                baseMap.SetTile(wall.pos, wall.tile);
            }
        }

        /// <summary>
        /// Carves floor by random walks. Each exit's walker steps to a random free neighbour; when
        /// none is free, findEmpty moves it one cell anyway, possibly over existing floor. Stepping
        /// onto another walker's cell merges that walker's bits into its own.
        /// </summary>
        private void generateGrounds(List<(ExitID, int, int)>[] connector, int maxCount)
        {
            int count = 0;
            // Minimum number of passes: a 10 by 10 room gives 100 * 2 / 3 = 66.
            maxCount = maxCount * 2 / 3;
            bool isAllConnected = true;

            do
            {
                // The loop ends only after a pass in which no walker carved a new cell, every
                // walker holds all bits, and at least maxCount passes have run; otherwise it stops
                // at 1000 passes.
                isAllConnected = true;
                ++count;

                for (int i = 0; i < 4; ++i)
                {
                    // Sub-rooms without connector entries have no walker to move.
                    if (connector[i] == null)
                        continue;

                    foreach (var p in connector[i])
                    {
                        int index = (int)p.Item1;
                        var exit = exits[i, index];
                        // Directions are tried in order from a random start and wrap around, so
                        // way 2 tries left, right, up, down.
                        int way = AppRandom.range(AppRandom.stageRandom, 0, 4);
                        bool isWorkDuplicate = true;

                        for (int j = 0; j < 4; ++j)
                        {
                            Vector2Int pos = exit;
                            switch ((way + j) % 4)
                            {
                                case 0: //上
                                    // continue here goes on to the next direction of the for loop,
                                    // so steps that would leave the grid are never taken.
                                    if (exit.y + 1 >= height)
                                        continue;
                                    pos.y += 1;
                                    break;
                                case 1: // 下
                                    if (exit.y - 1 < 0)
                                        continue;
                                    pos.y -= 1;
                                    break;
                                case 2: // 左
                                    if (exit.x - 1 < 0)
                                        continue;
                                    pos.x -= 1;
                                    break;
                                case 3: // 右
                                    if (exit.x + 1 >= width)
                                        continue;
                                    pos.x += 1;
                                    break;
                            }

                            // updateWork returns true only when it carved an empty cell, and only
                            // then does the walker move.
                            bool result = updateWork(pos, i, index);
                            if (result)
                            {
                                exits[i, index] = pos;
                                isWorkDuplicate = false;
                                isAllConnected = false;
                                break;
                            }
                        }

                        // Every neighbour was outside the grid or already floor, so the walker is
                        // pushed one cell in a random direction to get free.
                        if (isWorkDuplicate)
                            findEmpty(i, index);


                        // Even a walker that is already joined to all others keeps the loop going
                        // until maxCount passes have run.
                        if (confBit[i, index] != connectBit || count < maxCount)
                        {
                            isAllConnected = false;
                        }
                    }
                }
            } while (count < 1000 && !isAllConnected);
        }

        /// <summary>
        /// Picks any safe cell at random without reading or setting isOccupied, so several enemies
        /// can land on one cell.
        /// </summary>
        private Vector3 getRandomSafePos()
        {
            var safe = safeAreas.random(AppRandom.stageRandom);

            return new Vector3(block2WorldX(safe.position.x), block2WorldY(safe.position.y), 0);
        }

        /// <summary>
        /// Converts a grid index to world space: centre it by the half size, scale it with the
        /// block() extension, then shift by the A* controller's position plus a fixed 16.
        /// </summary>
        private float block2WorldX(int x)
        {
            return (x - widthH).block() + this.astar.transform.position.x + 16;
        }

        private float block2WorldY(int y)
        {
            return (y - heightH).block() + this.astar.transform.position.y + 16;
        }

        // アイテム召喚のため 誰も占有してない座標を返す
        public bool generateRandomSafePos(ref Vector3 v)
        {
            // Starts at a random index and walks the list circularly so each cell is checked once;
            // with 5 cells and x 3 the order is 3, 4, 0, 1, 2. The first free cell is written to v
            // and claimed; false, with v unchanged, means no cell was free.
            int count = safeAreas.Count;
            int x = AppRandom.range(AppRandom.stageRandom, 0, count);
            for (int i = 0; i < count; ++i)
            {
                int idx = (i + x) % count;
                var safe = safeAreas[idx];

                if (!safe.isOccupied)
                {
                    v.x = block2WorldX(safe.position.x);
                    v.y = block2WorldY(safe.position.y);
                    v.z = 0;
                    safe.isOccupied = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// World positions of all unoccupied safe cells; unlike generateRandomSafePos it claims
        /// none of them.
        /// </summary>
        public List<Vector3> getSafeAreas()
        {
            List<Vector3> ret = new List<Vector3>(safeAreas.Count);
            Vector3 v = Vector3.zero;
            foreach (var safe in safeAreas)
            {
                if (!safe.isOccupied)
                {
                    v.x = block2WorldX(safe.position.x);
                    v.y = block2WorldY(safe.position.y);
                    ret.Add(v);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the entry for the current floor clamped to the array: floor 1 uses entry 0, and
        /// with 5 entries floor 9 uses entry 4. Null when there is no floor data.
        /// </summary>
        private StageProfileResource.FloorData getFloorProfile()
        {
            var data = stageProfile.Floors;
            if (data == null)
                return null;
            if (data.Length == 0)
                return null;

            int index = GameManager.floor - 1;
            index = IntExtensions.clamp(index, 0, data.Length - 1);

            return data[index];
        }

        /// <summary>
        /// Spawns enemies picked by weight on random safe cells and, with a 10% chance, one extra
        /// object from the stage profile.
        /// </summary>
        private void fillEnemies(int enemyNum)
        {
            var profile = floorData;
            if (profile == null)
                return;

            var enemies = profile.Enemies;
            int maxWeight = 0;

            // Total weight; each draw below lands in one enemy's share of it.
            foreach (var e in enemies)
                maxWeight += e.Weight;

            int num = enemyNum;

            // Horizontal and Vertical rooms have two parts and get twice the base count, Large
            // rooms four times; Small keeps enemyNum.
            switch (roomType)
            {
                case MapchipController.RoomType.Horizontal:
                case MapchipController.RoomType.Vertical:
                    num *= 2;
                    break;
                case MapchipController.RoomType.Large:
                    num *= 4;
                    break;
            }

            for (int i = 0; i < num; ++i)
            {
                // Walks the running weight sum until rnd fits: with weights 3 and 1, rnd 2 stops
                // at the first enemy (sum 3) and rnd 4 at the second (sum 4). If nothing matches,
                // that spawn is skipped.
                int rnd = AppRandom.range(AppRandom.stageRandom, 0, maxWeight);

                int tmp = 0;
                GameObject work = null;
                foreach (var e in enemies)
                {
                    tmp += e.Weight;
                    if (rnd <= tmp)
                    {
                        work = e.Enemy;
                        break;
                    }
                }

                if (work == null)
                    continue;

                var d = GameObject.Instantiate(work, getRandomSafePos(), Quaternion.identity,
                 Singleton<GameManager>.Instance.stage.transform);

                setupEnemy(d);
            }

            // Separate from the enemy count: at most one additional object per room.
            if (stageProfile.AdditionalObjects != null && stageProfile.AdditionalObjects.Count > 0 && AppRandom.check(AppRandom.stageRandom, 0.1f))
            {
                GameObject.Instantiate(stageProfile.AdditionalObjects[AppRandom.range(AppRandom.stageRandom, 0, stageProfile.AdditionalObjects.Count)],
                         getRandomSafePos(), Quaternion.identity,
                         Singleton<GameManager>.Instance.stage.transform);
            }
        }

        /// <summary>
        /// Spawns chipInfo.Traps[0] at a tile coordinate and sets its level and facing.
        /// </summary>
        private void setupTrap(int x, int y, float direction)
        {
            Vector3 pos = Vector3.zero;
            // x and y are already tile coordinates, so unlike block2WorldX the half size is not
            // subtracted again.
            pos.x = x.block() + astar.transform.position.x + 16;
            pos.y = y.block() + astar.transform.position.y + 16;

            var trap = GameObject.Instantiate(chipInfo.Traps[0], pos, Quaternion.identity, Singleton<GameManager>.Instance.stage.transform).GetComponent<Enemy>();
            var profile = floorData;
            if (profile != null)
            {
                // Maniac mode adds 55 levels; without floor data an error is logged and level 1 is
                // used.
                if (SystemManager.Instance.isManiacMode)
                    trap.level = profile.EnemyLevel + 55;
                else
                    trap.level = profile.EnemyLevel;
            }
            else
            {
                Debug.LogError("レベル設定が見つかりません");
                trap.level = 1;
            }

            trap.moveDirection = direction;
        }

        /// <summary>
        /// Returns the sides on which the grid has floor next to (x, y); neighbours outside the
        /// grid count as no floor.
        /// </summary>
        private NoGround.GroundConnect isConnectedFromGround(int x, int y)
        {
            NoGround.GroundConnect c = NoGround.GroundConnect.None;
            if (x > 0) // 左
            {
                if (grounds[x - 1, y] != null)
                    c |= NoGround.GroundConnect.Left;
            }
            if (y > 0)
            {
                if (grounds[x, y - 1] != null)
                    c |= NoGround.GroundConnect.Down;
            }
            if (x < grounds.GetLength(0) - 1)
            {
                if (grounds[x + 1, y] != null)
                    c |= NoGround.GroundConnect.Right;
            }
            if (y < grounds.GetLength(1) - 1)
            {
                if (grounds[x, y + 1] != null)
                    c |= NoGround.GroundConnect.Up;
            }

            return c;
        }

        /// <summary>
        /// Turns up to three empty cells that touch floor into trap cells, taking them from the
        /// front of noGroundsConnected, so the cells chosen are the first ones in fillGround's
        /// column-by-column scan rather than random ones.
        /// </summary>
        private void fillGroundTraps()
        {
            if (chipInfo.Traps == null || chipInfo.Traps.Length == 0)
            {
                Debug.Log("トラップデータが存在しません");
                return;
            }

            //とりあえず3個適当選択
            for (int i = 0; i < 3; ++i)
            {
                // Stops quietly when fewer than three candidates remain.
                if (noGroundsConnected.Count == 0)
                    return;

                var node = noGroundsConnected.First;

                int x = node.Value.x;
                int y = node.Value.y;

                // A candidate that has meanwhile become an occupied cell, such as a tree cell from
                // fillTrees, ends the whole placement, not just this try.
                if (grounds[x, y] != null && grounds[x, y].isOccupied)
                //既にほかの召喚にて使用されていた場合は使わない
                {
                    noGroundsConnected.RemoveFirst();
                    return;
                }

                var p = Vector3Int.zero;
                p.x = x - widthH;
                p.y = y - heightH;

                // The trap cell gets a floor tile so setWall later finds it painted and leaves it
                // alone; the collider depends on the trap type.
                baseMap.SetTile(p, chipInfo.Ground.CC);
                if (chipInfo.TrapType == MapChipResource.ChipTrapType.Normal_NoCollision)
                    baseMap.SetColliderType(p, Tile.ColliderType.None);
                else
                    baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                // Recorded as occupied floor so ornaments and items avoid it; it is not added to
                // safeAreas.
                grounds[x, y] = new Ground();
                grounds[x, y].isOccupied = true;

                setupTrap(p.x, p.y, 0);
                noGroundsConnected.RemoveFirst();
            }
        }

        /// <summary>
        /// Places a short row of wall traps on one outer side of the room that has no exit;
        /// trapType decides whether anything is placed and how many traps the row gets.
        /// </summary>
        private void fillWallTraps(List<(ExitID, int, int)>[] connector)
        {
            // Values of 4 or more place nothing; below, a second trap is added when trapType is at
            // least 1 and a third when it is at least 2.
            int trapType = AppRandom.range(AppRandom.stageRandom, 1, 10);
            if (trapType >= 4)
                return;

            // Candidate sides as bits in the confBit layout: bit id + index * 4 for side id of
            // sub-room index. Each mask keeps only the sides on the room's outer border, and
            // getWallBit then removes the sides with exits.
            int bit = 0;

            switch (roomType)
            {
                case MapchipController.RoomType.Small:
                    // Small: bits 0 to 3, all four sides of sub-room 0.
                    bit |= 0b_1111;
                    bit = getWallBit(connector, 0, bit);
                    break;
                case MapchipController.RoomType.Horizontal:
                    // Horizontal: bits 0, 1, 2 (Up, Down, Left of part 0) and 4, 5, 7 (Up, Down,
                    // Right of part 1); the inner sides 3 and 6 are left out.
                    bit |= 0b00000000_10110111;
                    bit = getWallBit(connector, 0, bit);
                    bit = getWallBit(connector, 1, bit);
                    break;
                case MapchipController.RoomType.Vertical:
                    // Vertical: bits 1, 2, 3 (Down, Left, Right of part 0) and 8, 10, 11 (Up,
                    // Left, Right of part 2).
                    bit |= 0b_00001101_00001110;
                    bit = getWallBit(connector, 0, bit);
                    bit = getWallBit(connector, 2, bit);
                    break;
                case MapchipController.RoomType.Large:
                    // Large: only the two outer sides of each part, bits 1, 2, 5, 7, 8, 10, 12 and
                    // 15.
                    bit |= 0b10010101_10100110;
                    bit = getWallBit(connector, 0, bit);
                    bit = getWallBit(connector, 1, bit);
                    bit = getWallBit(connector, 2, bit);
                    bit = getWallBit(connector, 3, bit);
                    break;
            }


            // The random start bit depends on the numeric value of roomType; the scan then tries
            // all 16 bits from there and uses the first available side.
            var div = (int)roomType;
            var rnd = AppRandom.range(AppRandom.stageRandom, 0, div * 4);

            for (int d = 0; d < 16; ++d)
            {
                int i = (d + rnd) % 16;
                int x = 1 << i;
                if ((bit & x) == 0)
                    continue;


                int dx = 0;
                int dy = 0;

                // q is the sub-room and m the side, matching the bit layout; q selects the
                // sub-room's origin from widthH and heightH.
                int q = i / 4;
                int m = i % 4;

                switch (q)
                {
                    case 0:
                        dx = 0;
                        dy = 0;
                        break;
                    case 1:
                        dx = widthH;
                        dy = 0;
                        break;
                    case 2:
                        dx = 0;
                        dy = heightH;
                        break;
                    case 3:
                        dx = widthH;
                        dy = heightH;
                        break;
                }

                // Set when the scan below finds a painted tile; if it finds none within its
                // length, no trap is placed at all.
                bool isEmpty = false;

                var p = Vector3Int.zero;
                switch (m)
                {
                    case 0:
                        // Up side: starts roomSize + 1 rows above the sub-room origin at a random
                        // column and moves down until it meets a painted tile, then steps back
                        // one, so the trap sits on the empty cell just above the first painted
                        // tile. Walls are not painted yet, so only floor, corridor, trap and tree
                        // tiles stop the scan.
                        dx += AppRandom.range(AppRandom.stageRandom, 2, roomSize - 2);
                        dy = dy + roomSize + 1;

                        p.x = dx - widthH;
                        p.y = dy - heightH;
                        for (int j = 0; j < heightH; ++j)
                        {
                            if (baseMap.GetTile(p) != null)
                            {
                                p.y += 1;
                                isEmpty = true;
                                break;
                            }

                            p.y -= 1;
                        }

                        if (!isEmpty)
                            return;

                        // Painting the cell keeps setWall from putting a wall piece over the trap;
                        // the direction is the negated half-pi value for this side.
                        baseMap.SetTile(p, chipInfo.Ground.CC);
                        baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                        setupTrap(p.x, p.y, -(FloatExtensions.pi(0.5f)));

                        // The neighbouring traps at x + 1 and then x - 1 are placed without a scan
                        // of their own and share the found row.
                        if (trapType >= 1)
                        {
                            p.x += 1;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, -(FloatExtensions.pi(0.5f)));
                        }

                        if (trapType >= 2)
                        {
                            p.x -= 2;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, -(FloatExtensions.pi(0.5f)));
                        }
                        break;
                    case 1:
                        // Down side: mirror of the Up case, starting one row below the sub-room
                        // and scanning upward.
                        dx += AppRandom.range(AppRandom.stageRandom, 2, roomSize - 2);
                        dy = dy - 1;

                        p.x = dx - widthH;
                        p.y = dy - heightH;
                        for (int j = 0; j < heightH; ++j)
                        {
                            if (baseMap.GetTile(p) != null)
                            {
                                p.y -= 1;
                                isEmpty = true;
                                break;
                            }

                            p.y += 1;
                        }

                        if (!isEmpty)
                            return;

                        baseMap.SetTile(p, chipInfo.Ground.CC);
                        baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                        setupTrap(p.x, p.y, (FloatExtensions.pi(0.5f)));

                        if (trapType >= 1)
                        {
                            p.x += 1;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, (FloatExtensions.pi(0.5f)));
                        }

                        if (trapType >= 2)
                        {
                            p.x -= 2;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, (FloatExtensions.pi(0.5f)));
                        }
                        break;
                    case 2:
                        // Left side: starts one column left of the sub-room at a random row and
                        // scans right; extra traps go above and below.
                        dx = dx - 1;
                        dy += AppRandom.range(AppRandom.stageRandom, 2, roomSize - 2);

                        p.x = dx - widthH;
                        p.y = dy - heightH;
                        for (int j = 0; j < widthH; ++j)
                        {
                            if (baseMap.GetTile(p) != null)
                            {
                                p.x -= 1;
                                isEmpty = true;
                                break;
                            }

                            p.x += 1;
                        }

                        if (!isEmpty)
                            return;

                        baseMap.SetTile(p, chipInfo.Ground.CC);
                        baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                        setupTrap(p.x, p.y, 0);

                        if (trapType >= 1)
                        {
                            p.y += 1;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, 0);
                        }

                        if (trapType >= 2)
                        {
                            p.y -= 2;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, 0);
                        }
                        break;
                    case 3:
                        // Right side: starts roomSize + 1 columns right of the sub-room origin and
                        // scans left.
                        dx = dx + roomSize + 1;
                        dy += AppRandom.range(AppRandom.stageRandom, 2, roomSize - 2);

                        p.x = dx - widthH;
                        p.y = dy - heightH;
                        for (int j = 0; j < widthH; ++j)
                        {
                            if (baseMap.GetTile(p) != null)
                            {
                                p.x += 1;
                                isEmpty = true;
                                break;
                            }

                            p.x -= 1;
                        }

                        if (!isEmpty)
                            return;

                        baseMap.SetTile(p, chipInfo.Ground.CC);
                        baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                        setupTrap(p.x, p.y, (FloatExtensions.pi(1)));

                        if (trapType >= 1)
                        {
                            p.y += 1;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, (FloatExtensions.pi(1)));
                        }

                        if (trapType >= 2)
                        {
                            p.y -= 2;
                            baseMap.SetTile(p, chipInfo.Ground.CC);
                            baseMap.SetColliderType(p, Tile.ColliderType.Sprite);
                            setupTrap(p.x, p.y, (FloatExtensions.pi(1)));
                        }
                        break;
                }
                // Only the first available side gets traps; if no bit is set, the loop ends
                // without placing any.
                return;
            }
        }

        /// <summary>
        /// Clears the bit of every exit listed for sub-room index, so a side with a doorway never
        /// gets wall traps.
        /// </summary>
        private int getWallBit(List<(ExitID, int, int)>[] connector, int index, int wallBit)
        {
            for (int j = 0; j < connector[index].Count; ++j)
            {
                var work = connector[index][j];
                int id = (int)work.Item1;
                wallBit &= ~(1 << (id + (index * 4)));
            }

            return wallBit;
        }

        /// <summary>
        /// Only called from fillEnemies after its null check on floorData, so profile is set here;
        /// an object without an Enemy component is logged and left as spawned.
        /// </summary>
        private void setupEnemy(GameObject e)
        {
            var enemy = e.GetComponent<Enemy>();
            var profile = floorData;
            if (enemy == null)
            {
                Debug.LogWarning("Enemy setup failed. " + e.name);
                return;
            }

            if (SystemManager.Instance.isManiacMode)
                enemy.level = profile.EnemyLevel + 55;
            else
                enemy.level = profile.EnemyLevel;

            // Each enemy gets its own seed, drawn from the item random stream rather than the
            // stage stream.
            enemy.randomSeed = AppRandom.itemRandom.Next();
        }

        /// <summary>
        /// Usually the plain floor tile; with a 10% chance a random variant from CCRnd when there
        /// are any.
        /// </summary>
        private TileBase getGroundTile()
        {
            if (chipInfo.Ground.CCRnd != null && chipInfo.Ground.CCRnd.Count > 0 && AppRandom.check(AppRandom.stageRandom, 0.1f))
                return chipInfo.Ground.CCRnd[AppRandom.range(AppRandom.stageRandom, 0, chipInfo.Ground.CCRnd.Count)];

            return chipInfo.Ground.CC;
        }


        /// <summary>
        /// Paints a floor tile on every carved cell and sorts every other cell into
        /// noGroundsConnected or noGrounds by whether it touches floor.
        /// </summary>
        private void fillGround()
        {
            Vector3Int p = Vector3Int.zero;
            int l = width;
            int m = height;

            for (int i = 0; i < l; ++i)
            {
                for (int j = 0; j < m; ++j)
                {
                    p.x = i - widthH;
                    p.y = j - heightH;
                    if (grounds[i, j] != null)
                    {
                        if (baseMap.GetTile(p) != null)
                        {
                            // Logs when a carved cell already has a tile; the tile is replaced
                            // either way.
                            Debug.Log("Error");
                        }

                        baseMap.SetTile(p, getGroundTile());
                    }
                    else
                    {
                        // connect records which sides touch floor; None sends the cell to
                        // noGrounds.
                        var connect = isConnectedFromGround(i, j);

                        NoGround gen = new NoGround();
                        gen.connect = connect;
                        gen.x = i;
                        gen.y = j;

                        if (connect != NoGround.GroundConnect.None)
                            noGroundsConnected.AddLast(gen);
                        else
                            noGrounds.AddLast(gen);
                    }
                }
            }
        }

        /// <summary>
        /// Turns up to ten random empty interior cells into damage floor, picking each cell's edge
        /// piece from the sides that border cells outside the damage set.
        /// </summary>
        private void fillDamageFloor()
        {
            bool[,] empties = new bool[width, height];
            List<Vector3Int> work = new List<Vector3Int>(10);

            //床の間引きを決める
            for (int i = 0; i < 10; ++i)
            {
                // The same cell can be drawn twice; it is then listed twice and the second
                // painting wins.
                int x = AppRandom.range(AppRandom.stageRandom, 1, width - 1);
                int y = AppRandom.range(AppRandom.stageRandom, 1, height - 1);

                if (grounds[x, y] == null)
                {
                    Vector3Int p = Vector3Int.zero;
                    p.x = x;
                    p.y = y;

                    work.Add(p);
                    empties[x, y] = true;
                }
            }


            for (int i = 0; i < work.Count; ++i)
            {
                var pos = work[i];

                // Here a set side bit means the neighbour is not damage floor, so a lone damage
                // cell gets Exit.All and the NO piece.
                Exit flag = Exit.None;
                //左
                bool isLeft = pos.x - 1 >= 0;
                //右
                bool isRight = pos.x + 1 < empties.GetLength(0);
                //上
                bool isUp = pos.y + 1 < empties.GetLength(1);
                //下
                bool isDown = pos.y - 1 >= 0;

                if (isLeft && empties[pos.x - 1, pos.y] == false)
                    flag |= Exit.Left;
                if (isDown && empties[pos.x, pos.y - 1] == false)
                    flag |= Exit.Down;
                if (isRight && empties[pos.x + 1, pos.y] == false)
                    flag |= Exit.Right;
                if (isUp && empties[pos.x, pos.y + 1] == false)
                    flag |= Exit.Up;

                // Counts as floor for later steps such as walls, trees and ornaments, but it is
                // not a safe cell, so nothing spawns on it through safeAreas.
                grounds[pos.x, pos.y] = new Ground();

                pos.x -= widthH;
                pos.y -= heightH;

                baseMap.SetTile(pos, getTile(chipInfo.DamageFloor, chipInfo.ObstacleRnd, flag));
            }
        }

        /// <summary>
        /// Decorates the carved grid in a fixed order: floor tiles and the non-floor lists, damage
        /// floor, at most one water item, trees, ornaments and finally corridors.
        /// </summary>
        private void fill(List<(ExitID, int, int)>[] connector, List<StageGenerator.Room.Link> links)
        {
            Vector3Int pos = Vector3Int.zero;
            fillGround();

            if (chipInfo.DamageFloor.CC != null)
            {
                fillDamageFloor();
            }

            if (chipInfo.SingleItemWater != null)
            {
                for (int i = 0; i < 10; ++i)
                {
                    int x = AppRandom.range(AppRandom.stageRandom, 1, width - 1);
                    int y = AppRandom.range(AppRandom.stageRandom, 1, height - 1);

                    var p = grounds[x, y];
                    // The cell and its left, right, up, upper-left and upper-right neighbours must
                    // all be non-floor; the first draw that fits places the item and ends the
                    // tries.
                    if (grounds[x + 1, y] == null && grounds[x - 1, y] == null && grounds[x, y + 1] == null && grounds[x + 1, y + 1] == null && grounds[x - 1, y + 1] == null && p == null)
                    {
                        pos.x = x - widthH;
                        pos.y = y - heightH;
                        // pos * 2 is the lower-left character cell of the tile.
                        characterMap.SetTile(pos * 2, chipInfo.SingleItemWater);
                        break;
                    }
                }
            }

            // Trees go before ornaments, so fillRandom sees tree cells as taken and
            // generateOrnamentPosition sees the tree character tiles.
            fillTrees(true);
            fillGrasses();

            // Corridors are painted before generateBounds, so the wall pass treats them as painted
            // tiles and leaves openings for them.
            createConnect(connector, links);
        }

        /// <summary>
        /// Five random cells each seed a small ornament patch: water ornaments on non-floor cells,
        /// ground ornaments on floor. An empty ornament array ends all remaining tries.
        /// </summary>
        private void fillGrasses()
        {
            for (int i = 0; i < 5; ++i)
            {
                int rndX = AppRandom.range(AppRandom.stageRandom, 0, width);
                int rndY = AppRandom.range(AppRandom.stageRandom, 0, height);

                if (grounds[rndX, rndY] == null)
                {
                    if (chipInfo.WaterObstacle.Ornament == null || chipInfo.WaterObstacle.Ornament.Length == 0)
                        break;
                    fillRandom(rndX, rndY, true, 0, null, chipInfo.WaterObstacle.Ornament[AppRandom.range(AppRandom.stageRandom, 0, chipInfo.WaterObstacle.Ornament.Length)]);
                }
                else
                {
                    if (chipInfo.Ground.Ornament == null || chipInfo.Ground.Ornament.Length == 0)
                        break;
                    fillRandom(rndX, rndY, false, 0, null, chipInfo.Ground.Ornament[AppRandom.range(AppRandom.stageRandom, 0, chipInfo.Ground.Ornament.Length)]);
                }
            }
        }

        /// <summary>
        /// Up to ten tries to put a tree on a random empty interior cell. A land tree is placed
        /// when the neighbour check passes; otherwise, or when the draw below skips it, the cell
        /// gets the first water tree on the character map only. An empty tree array ends all tries.
        /// </summary>
        private void fillTrees(bool groundOnly = true)
        {
            Vector3Int pos = Vector3Int.zero;
            Vector3Int p1 = Vector3Int.zero;
            Vector3Int p2 = Vector3Int.zero;
            bool isSmall = chipInfo.IsSmallTree;
            for (int i = 0; i < 10; ++i)
            {
                int x = AppRandom.range(AppRandom.stageRandom, 1, width - 1);
                int y = AppRandom.range(AppRandom.stageRandom, 1, height - 1);

                // Trees go only on cells that are not floor.
                if (grounds[x, y] == null)
                {
                    pos.x = x - widthH;
                    pos.y = y - heightH;

                    p2 = pos;
                    p1 = pos;
                    p2.x -= 1;
                    p1.x += 1;

                    // With groundOnly false only one try in four attempts a land tree; fill passes
                    // true, so every try does.
                    if (groundOnly || AppRandom.range(AppRandom.stageRandom, 0, 4) == 0)
                    {
                        // The character cells one tile to the left and right must be empty, unless
                        // chipInfo.IsSmallTree skips that check.
                        if ((characterMap.GetTile(p2 * 2) == null && characterMap.GetTile(p1 * 2) == null) || isSmall)
                        {
                            if (chipInfo.Trees == null || chipInfo.Trees.Length == 0)
                                break;

                            var tmp = (CustomTile)chipInfo.Trees[AppRandom.range(AppRandom.stageRandom, 0, chipInfo.Trees.Length)];

                            characterMap.SetTile(pos * 2, tmp);
                            if (tmp.Lighting)
                            {
                                var lightPos = new Vector3(block2WorldX(x), block2WorldY(y) + chipInfo.LightingOffset, 0);
                                var light = Singleton<GameManager>.Instance.createLight(lightPos);
                                light.GetComponent<SpriteRenderer>().color = chipInfo.LightColor;
                            }

                            // Wall-attribute trees get chipInfo.WallTile beneath them when it is
                            // set, otherwise a floor tile; either way the base tile is made solid.
                            if (tmp.Attribute == CustomTile.TileAttribute.Wall && chipInfo.WallTile != null)
                                baseMap.SetTile(pos, chipInfo.WallTile);
                            else
                                baseMap.SetTile(pos, chipInfo.Ground.CC);

                            // The cell becomes occupied floor so later steps treat it as taken; it
                            // is not a safe cell.
                            grounds[x, y] = new Ground();
                            grounds[x, y].isOccupied = true;
                            baseMap.SetColliderType(pos, Tile.ColliderType.Sprite);
                            continue;
                        }
                    }

                    // Water trees leave grounds and baseMap untouched, so the cell still gets a
                    // piece from the wall pass.
                    if (chipInfo.TreesWater == null || chipInfo.TreesWater.Length == 0)
                        break;


                    if (((CustomTile)chipInfo.TreesWater[0]).Lighting)
                    {
                        // The light of a lighting water tree sits higher than the tree cell, with
                        // its scale animation off and a fixed 1.2 scale.
                        var lightPos = new Vector3(block2WorldX(x), block2WorldY(y) + 48, 0);
                        var light = Singleton<GameManager>.Instance.createLight(lightPos);
                        light.GetComponent<SpriteRenderer>().color = chipInfo.LightColor;

                        light.GetComponent<ScaleAnimation>().enabled = false;
                        light.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                    }


                    characterMap.SetTile(pos * 2, chipInfo.TreesWater[0]);
                }
            }
        }

        /// <summary>
        /// Each later part starts roomSize + 4 cells after the first: (14, 0), (0, 14) and (14, 14)
        /// for roomSize 10.
        /// </summary>
        private void initializeConnectOffset()
        {
            connectOffset = new Vector2Int[]
            {
                Vector2Int.zero,
                new Vector2Int(roomSize + 4, 0),
                new Vector2Int(0, roomSize + 4),
                new Vector2Int(roomSize + 4, roomSize + 4),
            };
        }

        /// <summary>
        /// For every exit paints a corridor two tiles wide and two long outside the grid, joins a
        /// second opening on the same side when Item3 is not -1, and writes the outer corridor tile
        /// and the tile beyond it into the next entry of links. Positions here are tile
        /// coordinates.
        /// </summary>
        private void createConnect(List<(ExitID, int, int)>[] connector, List<StageGenerator.Room.Link> links)
        {
            Vector3Int p = Vector3Int.zero;
            int linkIndex = 0;

            for (int i = 0; i < connector.Length; ++i)
            {
                var c = connector[i];
                if (c == null)
                    continue;


                Vector2Int offset = connectOffset[i];
                foreach (var t in c)
                {
                    var conId = t.Item1;
                    switch (conId)
                    {
                        case ExitID.Up:
                            //通路の拡張
                            for (int j = 0; j < 2; ++j)
                            {
                                // Up corridors use the sub-room's x offset but fixed rows heightH
                                // and heightH + 1 at the top of the whole grid; p.x += 1 makes
                                // them two tiles wide.
                                p.x = t.Item2 - widthH + offset.x;
                                p.y = j + heightH;
                                baseMap.SetTile(p, chipInfo.Ground.CC);

                                p.x += 1;
                                baseMap.SetTile(p, chipInfo.Ground.CC);
                            }

                            // Item3 is a second opening on the same side: the outer row is painted
                            // from the smaller to the larger position plus one, joining both
                            // two-wide mouths, and the link is then placed at Item3.
                            if (t.Item3 != -1)
                            {
                                int min = (t.Item3 > t.Item2) ? t.Item2 : t.Item3;
                                int max = (t.Item3 > t.Item2) ? t.Item3 : t.Item2;

                                // The same outer row as the second row of the mouth painted above.
                                p.y = (heightH + 2) - 1;

                                //このまま伸ばす もう一個の窪みに突き当たるまで
                                for (int j = min; j <= max + 1; ++j)
                                {
                                    p.x = j - widthH + offset.x;
                                    baseMap.SetTile(p, chipInfo.Ground.CC);
                                }

                                p.x = t.Item3 - widthH + offset.x;
                            }

                            //次のリンクのあなに置き換える
                            var u = links[linkIndex++];
                            // exitPosition is the outer corridor tile and lnkPosition the tile
                            // beyond it; without Item3, p.x is still the right column of the
                            // mouth.
                            u.exitPosition.x = p.x;
                            u.exitPosition.y = p.y;
                            u.lnkPosition.x = p.x;
                            u.lnkPosition.y = p.y + 1;

                            break;
                        // Down corridors take the two rows directly below the grid, -heightH - 1
                        // and -heightH - 2.
                        case ExitID.Down:
                            //通路の拡張
                            for (int j = 0; j < 2; ++j)
                            {
                                p.x = t.Item2 - widthH + offset.x;
                                p.y = -(j + 1) - heightH;
                                baseMap.SetTile(p, chipInfo.Ground.CC);

                                p.x += 1;
                                baseMap.SetTile(p, chipInfo.Ground.CC);
                            }

                            if (t.Item3 != -1)
                            {
                                int min = (t.Item3 > t.Item2) ? t.Item2 : t.Item3;
                                int max = (t.Item3 > t.Item2) ? t.Item3 : t.Item2;

                                p.y = (-2) - heightH;
                                //このまま伸ばす もう一個の窪みに突き当たるまで
                                for (int j = min; j <= max + 1; ++j)
                                {
                                    p.x = j - widthH + offset.x;
                                    baseMap.SetTile(p, chipInfo.Ground.CC);
                                }

                                p.x = t.Item3 - widthH + offset.x;
                            }

                            //次のリンクのあなに置き換える
                            var d = links[linkIndex++];


                            d.exitPosition.x = p.x;
                            d.exitPosition.y = p.y;
                            d.lnkPosition.x = p.x;
                            d.lnkPosition.y = p.y - 1;

                            break;
                        // Left corridors take the two columns directly left of the grid and use
                        // only the sub-room's y offset; p.y += 1 makes them two tiles tall.
                        case ExitID.Left:
                            //通路の拡張
                            for (int j = 0; j < 2; ++j)
                            {
                                p.x = -(j + 1) - widthH;
                                p.y = t.Item2 - heightH + offset.y;
                                baseMap.SetTile(p, chipInfo.Ground.CC);

                                p.y += 1;
                                baseMap.SetTile(p, chipInfo.Ground.CC);
                            }

                            if (t.Item3 != -1)
                            {
                                int min = (t.Item3 > t.Item2) ? t.Item2 : t.Item3;
                                int max = (t.Item3 > t.Item2) ? t.Item3 : t.Item2;


                                p.x = (-2) - widthH;
                                //このまま伸ばす もう一個の窪みに突き当たるまで
                                for (int j = min; j <= max + 1; ++j)
                                {
                                    p.y = j - heightH + offset.y;
                                    baseMap.SetTile(p, chipInfo.Ground.CC);
                                }

                                p.y = t.Item3 - heightH + offset.y;
                            }

                            //次のリンクのあなに置き換える
                            var l = links[linkIndex++];

                            l.exitPosition.x = p.x;
                            l.exitPosition.y = p.y;
                            l.lnkPosition.x = p.x - 1;
                            l.lnkPosition.y = p.y;

                            break;
                        // Right corridors take columns widthH and widthH + 1 at the right edge and
                        // use only the y offset.
                        case ExitID.Right:
                            //通路の拡張
                            for (int j = 0; j < 2; ++j)
                            {
                                p.x = (j) + widthH;
                                p.y = t.Item2 - heightH + offset.y;
                                baseMap.SetTile(p, chipInfo.Ground.CC);

                                p.y += 1;
                                baseMap.SetTile(p, chipInfo.Ground.CC);
                            }

                            if (t.Item3 != -1)
                            {
                                int min = (t.Item3 > t.Item2) ? t.Item2 : t.Item3;
                                int max = (t.Item3 > t.Item2) ? t.Item3 : t.Item2;

                                p.x = (widthH + 2) - 1;

                                //このまま伸ばす もう一個の窪みに突き当たるまで
                                for (int j = min; j <= max + 1; ++j)
                                {
                                    p.y = j - heightH + offset.y;
                                    baseMap.SetTile(p, chipInfo.Ground.CC);
                                }

                                p.y = t.Item3 - heightH + offset.y;
                            }

                            //次のリンクのあなに置き換える
                            var r = links[linkIndex++];

                            r.exitPosition.x = p.x;
                            r.exitPosition.y = p.y;
                            r.lnkPosition.x = p.x + 1;
                            r.lnkPosition.y = p.y;

                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Chooses the wall piece for an unpainted cell from which of its four neighbours hold a
        /// painted tile, and for some top pieces also queues a second piece one row below.
        /// </summary>
        private void setWall(int x, int y)
        {
            Exit flag = Exit.None;

            //存在していたら作らない
            tmpPos.x = x - widthH;
            tmpPos.y = y - heightH;

            // Cells already holding floor, corridor, trap or tree tiles are skipped; queued walls
            // are not in baseMap yet, so they never count as neighbours.
            if (baseMap.GetTile(tmpPos) != null)
                return;


            //左
            tmpPos.x = x - 1 - widthH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Left;
            //右
            tmpPos.x = x + 1 - widthH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Right;
            //下
            tmpPos.x = x - widthH;
            tmpPos.y = y - 1 - heightH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Down;
            //上
            tmpPos.y = y + 1 - heightH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Up;

            // Pieces come from the WaterObstacle set, with occasional variants from ObstacleRnd.
            var tile = getTile(chipInfo.WaterObstacle, chipInfo.ObstacleRnd, flag);
            Wall wall = new Wall();
            wall.pos.x = x - widthH;
            wall.pos.y = y - heightH;
            wall.tile = tile;
            walls.Add(wall);

            // For a top edge (CT) or the BO piece, CT2 is queued for the cell below.
            // generateBounds walks y upward inside each column, so that lower cell was handled
            // earlier and this later entry overwrites its piece when painted.
            if (tile == chipInfo.WaterObstacle.CT || tile == chipInfo.WaterObstacle.BO)
            {
                if (chipInfo.WaterObstacle.CT2 != null)
                {
                    Wall wall2 = new Wall();
                    wall2.pos.x = x - widthH;
                    wall2.pos.y = y - heightH - 1;

                    wall2.tile = chipInfo.WaterObstacle.CT2;

                    walls.Add(wall2);
                    return;
                }
            }

            if (tile == chipInfo.ObstacleRnd.CT)
            {
                if (chipInfo.ObstacleRnd.CT2 != null)
                {
                    Wall wall2 = new Wall();
                    wall2.pos.x = x - widthH;
                    wall2.pos.y = y - heightH - 1;

                    wall2.tile = chipInfo.ObstacleRnd.CT2;
                    walls.Add(wall2);
                    return;
                }
            }

            // Top-right corner: the lower piece is RT2R when it is set and a tile exists at the
            // lower-right, else RT2.
            if (tile == chipInfo.WaterObstacle.RT)
            {
                if (chipInfo.WaterObstacle.RT2 != null)
                {
                    Wall wall2 = new Wall();
                    wall2.pos.x = x - widthH;
                    wall2.pos.y = y - heightH - 1;

                    tmpPos.x = x - widthH + 1;
                    tmpPos.y = y - heightH - 1;
                    if (chipInfo.WaterObstacle.RT2R != null && baseMap.GetTile(tmpPos) != null)
                        wall2.tile = chipInfo.WaterObstacle.RT2R;
                    else
                        wall2.tile = chipInfo.WaterObstacle.RT2;

                    walls.Add(wall2);
                    return;
                }
            }

            // Top-left corner: the same choice on the lower-left with LT2L and LT2.
            if (tile == chipInfo.WaterObstacle.LT)
            {
                if (chipInfo.WaterObstacle.LT2 != null)
                {
                    Wall wall2 = new Wall();
                    wall2.pos.x = x - widthH;
                    wall2.pos.y = y - heightH - 1;

                    tmpPos.x = x - widthH - 1;
                    tmpPos.y = y - heightH - 1;
                    if (chipInfo.WaterObstacle.LT2L != null && baseMap.GetTile(tmpPos) != null)
                        wall2.tile = chipInfo.WaterObstacle.LT2L;
                    else
                        wall2.tile = chipInfo.WaterObstacle.LT2;
                    walls.Add(wall2);
                }
            }
        }

        /// <summary>
        /// Maps a side mask to a piece of the obstacle set. Each of the 16 combinations of the four
        /// side bits has its own branch and any mask with Down2 goes to the Down2 branch; the
        /// single Up, single Down, Down2 and empty cases take an obstacleRnd variant 10% of the
        /// time when one exists.
        /// </summary>
        private TileBase getTile(MapChipResource.Obstacle obstacle, MapChipResource.Obstacle obstacleRnd, Exit flag)
        {
            // Start value; for the masks built in this class one of the branches below always
            // replaces it.
            TileBase work = chipInfo.WaterObstacle.CC;

            if (flag == (Exit.Up | Exit.Left))
            {
                work = obstacle.LT;
            }
            else if (flag == (Exit.Up))
            {
                if (obstacleRnd.CT != null && AppRandom.check(AppRandom.stageRandom, 0.1f))
                    work = obstacleRnd.CT;
                else
                    work = obstacle.CT;
            }
            else if (flag == (Exit.Up | Exit.Right))
            {
                work = obstacle.RT;
            }
            else if (flag == (Exit.Left))
            {
                work = obstacle.LC;
            }
            else if (flag == (Exit.Right))
            {
                work = obstacle.RC;
            }
            else if (flag == (Exit.Down | Exit.Left))
            {
                work = obstacle.LB;
            }
            else if (flag == (Exit.Down))
            {
                if (obstacleRnd.CB != null && AppRandom.check(AppRandom.stageRandom, 0.1f))
                    work = obstacleRnd.CB;
                else
                    work = obstacle.CB;
            }
            else if (flag == (Exit.Down | Exit.Right))
            {
                work = obstacle.RB;
            }
            else if (flag == (Exit.Up | Exit.Left | Exit.Right))
            {
                work = obstacle.BO;
            }
            else if (flag == (Exit.Down | Exit.Left | Exit.Right))
            {
                work = obstacle.TO;
            }
            else if (flag == (Exit.Up | Exit.Down | Exit.Right))
            {
                work = obstacle.LO;
            }
            else if (flag == (Exit.Up | Exit.Down | Exit.Left))
            {
                work = obstacle.RO;
            }
            else if (flag == (Exit.Left | Exit.Right))
            {
                work = obstacle.TBO;
            }
            else if (flag == (Exit.Up | Exit.Down))
            {
                work = obstacle.LRO;
            }
            else if (flag == (Exit.All))
            {
                work = obstacle.NO;
            }
            else if ((flag & Exit.Down2) > 0) // 下地面タイル
            {
                // Down2 with no tile above gives CB2 or its variant; with a tile above it gives
                // CB3.
                if ((flag & Exit.Up) == 0)
                {
                    if (obstacleRnd.CB2 != null && AppRandom.check(AppRandom.stageRandom, 0.1f))
                        work = obstacleRnd.CB2;
                    else
                        work = obstacle.CB2;
                }
                else
                {
                    work = obstacle.CB3;
                }
            }
            else if (flag == Exit.None)
            {
                if (obstacleRnd.CC != null && AppRandom.check(AppRandom.stageRandom, 0.1f))
                    work = obstacleRnd.CC;
                else
                    work = obstacle.CC;
            }

            return work;
        }

        /// <summary>
        /// Cave variant of setWall: it also records a tile two below as Down2 and, when neither
        /// right nor below is painted, treats a painted tile one or two cells down on the right as
        /// Right, and the same on the left. It queues no second-row pieces.
        /// </summary>
        private void setWallCave(int x, int y)
        {
            Exit flag = Exit.None;

            //存在していたら作らない
            tmpPos.x = x - widthH;
            tmpPos.y = y - heightH;

            if (baseMap.GetTile(tmpPos) != null)
                return;


            //左
            tmpPos.x = x - 1 - widthH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Left;
            //右
            tmpPos.x = x + 1 - widthH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Right;
            //下
            tmpPos.x = x - widthH;
            tmpPos.y = y - 1 - heightH;
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Down;

            // Down2 is only checked when the cell directly below is empty.
            if ((flag & Exit.Down) == 0)
            {
                tmpPos.x = x - widthH;
                tmpPos.y = y - 2 - heightH;
                if (baseMap.GetTile(tmpPos) != null)
                    flag |= Exit.Down2;
            }

            //上
            tmpPos.y = y + 1 - heightH;
            // tmpPos.x is the cell's own column here, so this reads the cell directly above.
            if (baseMap.GetTile(tmpPos) != null)
                flag |= Exit.Up;

            //右に壁があるかどうか　＝なければしたを特殊化
            if ((flag & Exit.Right) == 0 && (flag & Exit.Down) == 0)
            {
                // Checks lower-right first, then two below on the right; either one sets Right.
                tmpPos.x = x + 1 - widthH;
                tmpPos.y = y - 1 - heightH;

                if (baseMap.GetTile(tmpPos) != null)
                {
                    flag |= Exit.Right;
                }
                else
                {
                    tmpPos.y = y - 2 - heightH;
                    if (baseMap.GetTile(tmpPos) != null)
                    {
                        flag |= Exit.Right;
                    }
                }
            }

            // Mirror check on the left, run after the right check, so both sides can be added.
            if ((flag & Exit.Left) == 0 && (flag & Exit.Down) == 0)
            {
                tmpPos.x = x - 1 - widthH;
                tmpPos.y = y - 1 - heightH;

                if (baseMap.GetTile(tmpPos) != null)
                {
                    flag |= Exit.Left;
                }
                else
                {
                    tmpPos.y = y - 2 - heightH;
                    if (baseMap.GetTile(tmpPos) != null)
                    {
                        flag |= Exit.Left;
                    }
                }
            }


            var tile = getTile(chipInfo.WaterObstacle, chipInfo.ObstacleRnd, flag);
            Wall wall = new Wall();
            wall.pos.x = x - widthH;
            wall.pos.y = y - heightH;
            wall.tile = tile;
            walls.Add(wall);
        }

        // ux,uy 配列位置 , 十字を作らない , 周囲4マスに重ならない
        private Vector3Int generateOrnamentPosition(int ux, int uy, int lx, int ly, bool isWall)
        {
            // Picks which of the four character cells of a base tile gets an ornament. lx, ly is
            // the lower-left character cell; the reads below check rows ly and ly + 1 from lx - 1
            // to lx + 2 for empty cells.
            safeTiles.Clear();

            Vector3Int tmpPos = new Vector3Int(lx, ly, 0);
            bool su = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx - 1;
            bool sm = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx + 1;
            bool sp = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx + 2;
            bool sp2 = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx;
            tmpPos.y = ly + 1;
            bool us = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx - 1;
            bool um = characterMap.GetTile(tmpPos) == null;
            tmpPos.x = lx + 1;
            bool up = characterMap.GetTile(tmpPos) == null;

            tmpPos.x = lx + 2;
            bool up2 = characterMap.GetTile(tmpPos) == null;

            // Lower-left is allowed when it and both its horizontal neighbours on row ly are
            // empty.
            if (sm && su && sp)
            {
                tmpPos.x = lx;
                tmpPos.y = ly;
                safeTiles.Add(tmpPos);
            }

            // The right and upper cells are only usable when the neighbouring grid cell that way
            // is the same kind as the patch: non-floor for water ornaments, floor for ground ones.
            bool isAlRight = ux + 1 < width;
            bool isAlUp = uy + 1 < height;
            bool isGrRight = false;
            bool isGrUp = false;
            bool isGrUpRight;

            if (isWall)
            {
                isGrRight = isAlRight && grounds[ux + 1, uy] == null;
                isGrUp = isAlUp && grounds[ux, uy + 1] == null;
                isGrUpRight = isAlRight && isAlUp && grounds[ux + 1, uy + 1] == null;
            }
            else
            {
                isGrRight = isAlRight && grounds[ux + 1, uy] != null;
                isGrUp = isAlUp && grounds[ux, uy + 1] != null;
                isGrUpRight = isAlRight && isAlUp && grounds[ux + 1, uy + 1] != null;
            }

            //右に置ける
            if (isGrRight && su && sp && sp2)
            {
                tmpPos.x = lx + 1;
                tmpPos.y = ly;
                safeTiles.Add(tmpPos);
            }
            //上に置ける
            if (isGrUp && um && us && up)
            {
                tmpPos.x = lx;
                tmpPos.y = ly + 1;
                safeTiles.Add(tmpPos);
            }
            //ミドルに置ける
            if (isGrRight && isGrUp &&
                us && up && up2)
            {
                tmpPos.x = lx + 1;
                tmpPos.y = ly + 1;
                safeTiles.Add(tmpPos);
            }

            // With no candidate the lower-left cell is returned anyway, so the caller always
            // places the tile.
            if (safeTiles.Count == 0)
            {
                tmpPos.x = lx;
                tmpPos.y = ly;
                return tmpPos;
            }

            return safeTiles.random(AppRandom.stageRandom);
        }

        // 砂未満装飾生成
        private void fillRandom(int rndX, int rndY, bool isWall, int depth, TileBase lowerTile, TileBase uppertile)
        {
            // Places uppertile near grid cell (rndX, rndY) and spreads to its four neighbours. A
            // call outside the grid, on the wrong kind of cell (isWall wants non-floor, otherwise
            // free floor) or failing the depth draw stops at once; lowerTile is only passed along.
            if (rndX >= width)
                return;
            if (rndX < 0)
                return;
            if (rndY >= height)
                return;
            if (rndY < 0)
                return;

            var g = grounds[rndX, rndY];
            // 壁拡張
            if (isWall)
            {
                // 壁でない場合はリジェクト
                if (g != null)
                    return;
            }
            // 草むら拡張
            else
            {
                // 地面生成の場合
                if (g == null)
                    return;
                // すでに
                if (g.isOccupied)
                    return;
            }

            // A call goes on only if range(0, depth + 1) returns depth, and never at depth 2, so a
            // patch covers at most the seed cell and its four neighbours.
            if (AppRandom.range(AppRandom.stageRandom, 0, depth + 1) != depth || depth == 2)
                return;

            ++depth;

            Vector3Int pos = Vector3Int.zero;
            pos.x = rndX - widthH;
            pos.y = rndY - heightH;

            // The tile is converted to character coordinates (times two) before a sub-cell is
            // chosen.
            pos = generateOrnamentPosition(rndX, rndY, pos.x * 2, pos.y * 2, isWall);
            characterMap.SetTile(pos, uppertile);

            // Only the seed cell, at depth 1 after the increment, can add a light.
            if (depth == 1 && ((CustomTile)uppertile).Lighting)
            {
                var lightPos = new Vector3(block2WorldX(rndX), block2WorldY(rndY), 0);
                var light = Singleton<GameManager>.Instance.createLight(lightPos);
                light.GetComponent<SpriteRenderer>().color = chipInfo.LightColor;
            }

            // Neighbours are visited from a random direction with wrap-around, so the spreading
            // order varies but all four are tried.
            int rnd = AppRandom.range(AppRandom.stageRandom, 0, 4);
            for (int i = 0; i < 4; ++i)
            {
                switch ((rnd + i) % 4)
                {
                    case 0:
                        fillRandom(rndX, rndY + 1, isWall, depth, lowerTile, uppertile);
                        break;
                    case 1:
                        fillRandom(rndX, rndY - 1, isWall, depth, lowerTile, uppertile);
                        break;
                    case 2:
                        fillRandom(rndX - 1, rndY, isWall, depth, lowerTile, uppertile);
                        break;
                    case 3:
                        fillRandom(rndX + 1, rndY, isWall, depth, lowerTile, uppertile);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a sphere of radius 8 at every safe cell; Gizmos only draw inside a gizmo drawing
        /// callback.
        /// </summary>
        public void debugDraw()
        {
            if (safeAreas != null)
            {
                foreach (var areas in safeAreas)
                {
                    Gizmos.DrawSphere(new Vector3(block2WorldX(areas.position.x), block2WorldY(areas.position.y), 0), 8);
                }
            }
        }

        /// <summary>
        /// Moves a stuck walker one cell in a random direction, even onto existing floor, and
        /// clamps it to the grid; at an edge the clamp can leave it in place.
        /// </summary>
        private void findEmpty(int index, int id)
        {
            int i = AppRandom.range(AppRandom.stageRandom, 0, 4);
            switch (i)
            {
                case 0: //上
                    exits[index, id].y += 1;
                    break;
                case 1: // 下
                    exits[index, id].y -= 1;
                    break;
                case 2: // 左
                    exits[index, id].x -= 1;
                    break;
                case 3: // 右
                    exits[index, id].x += 1;
                    break;
            }

            exits[index, id].x = Mathf.Clamp(exits[index, id].x, 0, width - 1);
            exits[index, id].y = Mathf.Clamp(exits[index, id].y, 0, height - 1);
        }

        /// <summary>
        /// Tries to carve next for walker (index, id): an empty cell becomes floor owned by it and
        /// a safe cell, its own cell blocks the step, and another walker's cell copies that
        /// walker's bits into this one's.
        /// </summary>
        private bool updateWork(Vector2Int next, int index, int id)
        {
            if (grounds[next.x, next.y] == null)
            {
                Ground work = new Ground();
                work.setIndex(index, id);
                grounds[next.x, next.y] = work;
                work.position.x = next.x;
                work.position.y = next.y;
                safeAreas.Add(work);
                return true;
            }
            else if (grounds[next.x, next.y].equals(index, id))
            {
                return false;
            }
            else
            {
                // Bits only flow to the walker that steps in: 0b0001 meeting 0b0100 becomes 0b0101
                // for this walker alone, and the other learns of it only when it steps into this
                // walker's cells.
                confBit[index, id] |= confBit[grounds[next.x, next.y].index, grounds[next.x, next.y].id];
                return false;
            }
        }
    }
}
