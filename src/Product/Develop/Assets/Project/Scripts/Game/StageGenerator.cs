/*
 * Builds one dungeon floor as a grid of room cells, then answers position and navigation queries
 * about it. generateStage runs setup, addRooms, mergeRooms and setPrefab in that order. A random
 * walk from the centre cell fills the rooms grid and the route list. Adjacent small cells are
 * merged into horizontal, vertical or large rooms that point at an owner cell, and each owning
 * room gets a MapChip instance whose tiles come from a RoomGenerator or a unique map; the gate,
 * key holder, treasure boxes and special enemies are then placed. chipInfo and stageProfile must
 * be assigned first, and GameManager.floor is read as a 1-based floor number. Afterwards getRoom
 * turns world positions back into grid cells, and searchPath chains a room-level best-first search
 * over Room.links with per-room A* paths.
 */
using app.manager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using DG.Tweening;
using UniRx.Async;
using System.Linq;
using System;

namespace app
{
    public class StageGenerator : MonoBehaviour
    {
        [SerializeField]
        int MaxSize = 100;

        /// <summary>
        /// Read through stageProfile, so it needs stageProfile assigned first.
        /// </summary>
        public int maxFloor { get { return stageProfile.Floors.Length; } }
        /// <summary>
        /// Grid index of the start cell on both axes (MaxSize / 2, so 50 by default); also passed
        /// to Room.getCenter as the offset that makes room world positions relative to the start
        /// cell.
        /// </summary>
        public int center { get; set; }

        /// <summary>
        /// Initial capacity for each room's connect and links lists; the lists still grow past it.
        /// </summary>
        private const int MaxLink = 8;

        /// <summary>
        /// Grid of cells indexed [x, y]; setup replaces this initial array with one of MaxSize by
        /// MaxSize. Cells absorbed by a merge stay in the grid with owner set to the merged room's
        /// bottom-left cell.
        /// </summary>
        public Room[,] rooms { get; private set; } = new Room[100, 100];
        /// <summary>
        /// Owning rooms only (owner null), appended in route order by setPrefab; getRoom(int) and
        /// getRoomIndex use these indices.
        /// </summary>
        public List<Room> roomList { get; private set; } = new List<Room>();
        /// <summary>
        /// Grid positions in creation order, starting with the start cell; addRooms also reads it
        /// as a fallback queue when the walk gets stuck.
        /// </summary>
        public List<Vector2Int> route { get; private set; } = new List<Vector2Int>();
        /// <summary>
        /// Map icon entries added for the gate and every placed treasure box; key holders and
        /// enemies get none.
        /// </summary>
        public List<IconData> iconData { get; } = new List<IconData>();

        /// <summary>
        /// Player spawn point, written by generateRandomSafePos on the first generated default
        /// room, which is always the start room.
        /// </summary>
        [System.NonSerialized]
        public Vector3 playerPosition;

        RIPGenerator ripGenerator { get; set; } = new RIPGenerator();

        /// <summary>
        /// Instances made from chipInfo's additional prefabs in generateStage; they are parented
        /// under GameManager.temp or the game camera rather than under this object, so OnDestroy
        /// removes them explicitly.
        /// </summary>
        private List<GameObject> additionalObjects { get; set; } = new List<GameObject>();

        /// <summary>
        /// Enemies per room passed to RoomGenerator.generate; addRooms overwrites this default of 4
        /// on every floor.
        /// </summary>
        private int floorEnemyNum { get; set; } = 4;

        /// <summary>
        /// Only element 0 is used, from the fourth floor on (curFloor &gt;= 3), with a 15% chance
        /// per floor.
        /// </summary>
        [SerializeField]
        GameObject[] UniqueEnemies;

        /// <summary>
        /// Prefab instantiated once per owning room; it must carry an AStarController, which
        /// setPrefab reads right away.
        /// </summary>
        [SerializeField]
        GameObject MapChip;

        /// <summary>
        /// Stage is the parent of the room instances; StageUpper becomes every room's
        /// AStarController.characterGrid.
        /// </summary>
        [SerializeField]
        Transform Stage;
        [SerializeField]
        Transform StageUpper;

        /// <summary>
        /// ルームからワールド座標へのオフセット
        /// </summary>
        public float roomToWorldOffset { get; private set; }

        Room start { get; set; }
        Room goal { get; set; }
        Room currentRoom { get; set; }
        /// <summary>
        /// Bounding box of occupied cells, started at the start cell in setup and widened by
        /// createRoom; mergeRooms scans exactly this box.
        /// </summary>
        int minX { get; set; }
        int minY { get; set; }
        int maxX { get; set; }
        int maxY { get; set; }
        /// <summary>
        /// Set by setup; while false, getRoom serves only the custom map built from customAstar.
        /// </summary>
        bool initialized { get; set; }

        /// <summary>
        /// Generators of every default room except the first one (the start room), so gates, keys,
        /// treasure and extra enemies never spawn where the player starts; unique rooms are not
        /// added either.
        /// </summary>
        List<RoomGenerator> roomGenerators { get; set; } = new List<RoomGenerator>();

        public MapChipResource chipInfo { get; set; }
        public StageProfileResource stageProfile { private get; set; }
        /// <summary>
        /// Set by setupCustomMap; once set, getAster returns it for every position, even after a
        /// stage is generated.
        /// </summary>
        AStarController customAstar { get; set; }

        /// <summary>
        /// Prepares a hand-made map instead of a generated stage: the controller is initialized
        /// before its upper collider is generated and reset, and is then kept for getRoom and
        /// getAster.
        /// </summary>
        public void setupCustomMap(AStarController astar)
        {
            astar.initialize();
            customAstar = astar;
            RoomGenerator.generateUpperCollider(astar);
            astar.resetCollider();
        }

        /// <summary>
        /// Editor context-menu entry. The four layout steps must run in this order, since each
        /// reads the grid state the previous one leaves.
        /// </summary>
        [ContextMenu("Test")]
        public void generateStage()
        {
            setup();

            if (chipInfo.AdditionalObjects != null)
            {
                foreach (var a in chipInfo.AdditionalObjects)
                {
                    additionalObjects.Add(Instantiate(a, GameManager.temp));
                }
            }

            if (chipInfo.AdditionalObjectsCam != null)
            {
                foreach (var a in chipInfo.AdditionalObjectsCam)
                {
                    additionalObjects.Add(Instantiate(a, GameManager.gameCamera.transform));
                }
            }

            addRooms();

            mergeRooms();

            setPrefab();

            // Grass effects are initialized only after every room exists.
            Singleton<GameManager>.Instance.initializeGrasses(chipInfo.GrassEffects);
        }

        void setup()
        {
            // Marks the stage as generated so getRoom switches from the custom-map path to grid
            // lookups.
            initialized = true;
            center = MaxSize / 2;

            // Shifts world coordinates into non-negative grid space for getRoom, which divides by
            // 40 * 8 = 320 world units per cell; with the default center of 50 this is 16000 plus
            // Extentions.block(5).
            roomToWorldOffset = 40 * 8 * center + Extentions.block(5);
            start = new Room();
            start.position.x = center;
            start.position.y = center;
            start.isStart = true;
            // A fresh grid drops cells from any earlier generation; only the start cell is filled.
            rooms = new Room[MaxSize, MaxSize];
            rooms[center, center] = start;
            route.Clear();

            var r = start;
            // The bounding box starts as the single start cell.
            minX = maxX = start.position.x;
            minY = maxY = start.position.y;
            route.Add(r.position);
        }

        /// <summary>
        /// Grows the layout by a random walk: each pass tries to add one orthogonal neighbour of
        /// the current cell r, and the loop runs until roomCount cells beyond the start exist.
        /// </summary>
        void addRooms()
        {
            var r = start;
            var routeMin = 0;

            // GameManager.floor is 1-based, so floor 1 reads Floors[0].
            var floor = stageProfile.Floors[GameManager.floor - 1];
            int roomCount = floor.RoomCount;
            int maxEnemy;
            // With random floor size the enemy budget RoomCount * EnemyCount is spread over a room
            // count drawn from range(4, RoomCount + 1). For example RoomCount 8 and EnemyCount 3
            // give 24; a draw of 5 rooms gives 24 / 5 = 4 enemies per room, truncated by integer
            // division.
            if (floor.UseRandomFloorSize)
            {
                maxEnemy = roomCount * floor.EnemyCount;
                roomCount = AppRandom.range(AppRandom.stageRandom, 4, roomCount + 1); // Unity側は[min, max)だけど仕方ないよね。。
                floorEnemyNum = maxEnemy / roomCount;
            }
            else
            {
                floorEnemyNum = floor.EnemyCount;
            }
            
            for (int i = 0; i < roomCount; i++)
            {
                // 新しい部屋を作る場所を選択
                currentRoom = r;

                // 新しい部屋を作る
                var newRoom = createRoom(r);
                if (newRoom != null)
                {
                    // 2/3の確率でその部屋を作る場所にする
                    if (AppRandom.range(AppRandom.stageRandom, 0, 3) != 0)
                    {
                        r = newRoom;
                    }
                    // Every new cell joins route whether or not the walk moves there, so staying
                    // put lets the next pass branch off the same cell.
                    route.Add(newRoom.position);
                }
                else
                {
                    // All four neighbours of r are taken, so the pass is retried from the next
                    // route cell in creation order. routeMin only increases, so each route cell
                    // serves as a fallback at most once.
                    i--;
                    var pos = route[routeMin++];
                    r = rooms[pos.x, pos.y];
                    continue;
                }
            }
        }

        /// <summary>
        /// Turns the merged layout into scene objects and then populates it; needs mergeRooms to
        /// have set owner and roomType on every cell.
        /// </summary>
        void setPrefab()
        {
            RoomGenerator lastRoom = null;
            List<Room> uniqueList = new List<Room>();
            // The first pass collects single-cell rooms other than the start as candidates for
            // unique maps.
            foreach (var p in route)
            {
                var r = rooms[p.x, p.y];
                if (r != null)
                {
                    if (r.owner == null)
                    {
                        if (!r.isStart)
                        {
                            if (r.roomType == MapchipController.RoomType.Small)
                            {
                                uniqueList.Add(r);
                            }
                        }
                    }
                }
            }

            var floor = GameManager.floor;
            if (Singleton<GameManager>.Instance.uniqueMapList != null && Singleton<GameManager>.Instance.uniqueMapList.Count > 0)
            {
                if (uniqueList.Count > 0)
                {
                    // Entry for the current floor. certain is placed whenever a candidate room
                    // exists; candidate is placed only in a second, different room, because the
                    // room given certain is removed from the list first.
                    var (certain, candidate) = Singleton<GameManager>.Instance.uniqueMapList[GameManager.floor - 1];
                    if (certain != null)
                    {
                        var certainRoom = uniqueList.random(AppRandom.stageRandom);
                        certainRoom.unique = certain;
                        uniqueList.Remove(certainRoom);
                    }
                    if (candidate != null && uniqueList.Count > 0)
                    {
                        uniqueList.random(AppRandom.stageRandom).unique = candidate;
                    }
                }
                else
                {
                    Debug.LogWarning("置き換え可能な単一エリアが見つかりませんでした");
                }
            }
            
            // Second pass: each owning room, in route order, gets a MapChip instance; absorbed
            // cells are skipped here and handled through their owner.
            foreach (var p in route)
            {
                var r = rooms[p.x, p.y];
                if (r != null)
                {
                    if (r.owner == null)
                    {
                        var room = r;
                        roomList.Add(r);
                        var go = Instantiate(MapChip, r.getCenter(center), Quaternion.identity, Stage);
                        r.astar = go.GetComponent<AStarController>();
                        r.astar.RoomPosition = p;
                        var astar = r.astar;
                        astar.characterGrid = StageUpper;
                        // One connector list per sub-cell: slot 0 is the owner (bottom-left) cell,
                        // 1 the cell to its right, 2 the cell above, 3 the top-right cell; unused
                        // slots stay null.
                        var links = new List<(RoomGenerator.ExitID id, int u, int d)>[4];
                        r.links = new List<Room.Link>(MaxLink);
                        // t, lroom and room keep the owner's type and the owner itself, because r
                        // is reassigned to sub-cells below.
                        var t = r.roomType;
                        var lroom = r;
                        // Each cell offers exits only on its outer sides, so connections the walk
                        // made between two cells of the same merged room are dropped. For a
                        // Horizontal room the left cell keeps Up, Down and Left, and the right
                        // cell keeps Up, Down and Right.
                        if (r.roomType == MapchipController.RoomType.Small)
                        {
                            var l = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(l, r, RoomGenerator.Exit.All);
                            links[0] = l;
                        }
                        else if (r.roomType == MapchipController.RoomType.Horizontal)
                        {
                            var l = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(l, r, RoomGenerator.Exit.Up | RoomGenerator.Exit.Down | RoomGenerator.Exit.Left);
                            links[0] = l;

                            r = rooms[p.x + 1, p.y];
                            var h = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(h, r, RoomGenerator.Exit.Up | RoomGenerator.Exit.Down | RoomGenerator.Exit.Right);
                            links[1] = h;
                        }
                        else if (r.roomType == MapchipController.RoomType.Vertical)
                        {
                            var l = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(l, r, RoomGenerator.Exit.Down | RoomGenerator.Exit.Left | RoomGenerator.Exit.Right);
                            links[0] = l;

                            r = rooms[p.x, p.y + 1];
                            var h = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(h, r, RoomGenerator.Exit.Up | RoomGenerator.Exit.Left | RoomGenerator.Exit.Right);
                            links[2] = h;
                        }
                        else if (r.roomType == MapchipController.RoomType.Large)
                        {
                            var l = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(l, r, RoomGenerator.Exit.Down | RoomGenerator.Exit.Left);
                            links[0] = l;

                            r = rooms[p.x + 1, p.y];
                            var h0 = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(h0, r, RoomGenerator.Exit.Down | RoomGenerator.Exit.Right);
                            links[1] = h0;

                            r = rooms[p.x, p.y + 1];
                            var h1 = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(h1, r, RoomGenerator.Exit.Up | RoomGenerator.Exit.Left);
                            links[2] = h1;

                            r = rooms[p.x + 1, p.y + 1];
                            var h2 = new List<(RoomGenerator.ExitID id, int u, int d)>(4);
                            addConnector(h2, r, RoomGenerator.Exit.Up | RoomGenerator.Exit.Right);
                            links[3] = h2;
                        }

                        // 置き換える
                        if (r.unique != null)
                        {
                            // unique is only assigned to small rooms, for which r is still the
                            // owner. The unique prefab's Base and optional Upper tilemaps replace
                            // the generated ones, and the room is generated as a size-6 Small room
                            // around them.
                            astar.BaseMap = Instantiate(r.unique.Base, astar.transform);
                            astar.CharacterMap = r.unique.Upper ? Instantiate(r.unique.Upper, astar.transform) : null;
                            astar.isUniqueMap = true;
                            var gen = new RoomGenerator();
                            gen.baseMap = astar.BaseMap;
                            gen.chipInfo = chipInfo;
                            gen.stageProfile = stageProfile;
                            gen.generateUniqueRoom(6, MapchipController.RoomType.Small, links, lroom.links, astar);
                            room.safeArea = gen.getSafeAreas();

                            // A Treasure component on the unique base map gets its seed from
                            // itemRandom.
                            var treasure = astar.BaseMap.GetComponent<Treasure>();
                            if (treasure != null)
                            {
                                treasure.seed = AppRandom.itemRandom.Next();
                            }
                        }
                        else
                        {
                            r.category = Room.RoomCategory.Default;
                            // The first default room in route order is the start room, because
                            // route begins with it and it is never merged or made unique. It
                            // becomes lastRoom and the player's spawn room, and every later
                            // default room goes to roomGenerators.
                            var gen = createRoomInternal(links, t, astar, lroom.links, lastRoom == null);
                            if (lastRoom == null)
                            {
                                lastRoom = gen;
                            }
                            else
                            {
                                roomGenerators.Add(gen);
                            }

                            room.safeArea = gen.getSafeAreas();
                        }
                    }
                }
            }

            // Spawns run in a fixed order after all rooms exist: player position, gate (100
            // placement attempts instead of the default 10), key holder, treasure boxes, elite,
            // then unique enemy. Each step draws from stageRandom, so reordering them changes
            // every later placement.
            lastRoom.generateRandomSafePos(ref playerPosition);
            generateRandom(chipInfo.Exit, roomGenerators, IconData.Type.Gate, 100);

            var curFloor = GameManager.floor - 1;

            // キーを保有する敵
            generateKey(roomGenerators, getKeyHolder(curFloor));

            // Floor index 4 (the fifth floor) guarantees at least one rare box while count allows.
            var forceTreasure = curFloor == 4;

            // The rare chance grows 5% per floor index and the uncommon chance 8.5%, both plus the
            // inventory's orbDropRate. On floor index 2 with no orb bonus, these are 0.10 and
            // 0.17.
            var crtTBoxRate = curFloor * 0.05f;
            crtTBoxRate += InventoryManager.inventory.orbDropRate;
            var uncTBoxRate = curFloor * 0.085f;
            uncTBoxRate += InventoryManager.inventory.orbDropRate;

            // Box count comes from one NextDouble draw: 6 with probability 0.05, 5 with 0.10, 4
            // with 0.15, otherwise 3.
            var count = 3;
            var nCount = AppRandom.stageRandom.NextDouble();
            // 低確率
            if (nCount <= 0.05)
            {
                count = 6;
            }
            else if (nCount <= 0.15)
            {
                count = 5;
            }
            else if (nCount <= 0.30)
            {
                count = 4;
            }

            // Rare boxes are rolled until a check fails, then uncommon boxes the same way. Each
            // success uses up one of count, and whatever remains becomes common. For example,
            // count 4 with two rare successes and an immediate uncommon failure gives 2 rare and 2
            // common.
            while ((forceTreasure || AppRandom.check(crtTBoxRate)) && count > 0)
            {
                forceTreasure = false;
                count--;
                generateTreasureBox(roomGenerators, TreasureBox.TreasureType.Rare);
            }
            while (AppRandom.check(uncTBoxRate) && count > 0)
            {
                count--;
                generateTreasureBox(roomGenerators, TreasureBox.TreasureType.Uncommon);
            }

            for (int i = 0; i < count; i++)
            {
                generateTreasureBox(roomGenerators, TreasureBox.TreasureType.Common);
            }

            // Only the first elite entry of the floor is placed.
            var eliteList = stageProfile.Floors[GameManager.floor - 1].Elites;
            if (eliteList != null)
            {
                if (eliteList.Length > 0)
                {
                    generateElite(roomGenerators, eliteList[0].Enemy);
                }
            }

            if (UniqueEnemies != null && UniqueEnemies.Length > 0)
            {
                if (curFloor >= 3)
                {
                    if (AppRandom.check(0.15f))
                    {
                        generateRandomEnemy(roomGenerators, UniqueEnemies[0]);
                    }

                }
            }
        }

        /// <summary>
        /// Picks the enemy prefab that carries the floor key. It scans the floor's enemy list once,
        /// starting at a random index and wrapping, and returns the first prefab with an Enemy
        /// component that lacks the NoKey flag; null when none qualifies. With 5 entries and start
        /// index 3 the order is 3, 4, 0, 1, 2. floor here is 0-based.
        /// </summary>
        GameObject getKeyHolder(int floor)
        {
            var m = stageProfile.Floors[floor].Enemies;

            var startIndex = AppRandom.range(AppRandom.stageRandom, 0, m.Length);

            for (int i = 0; i < m.Length; i++)
            {
                var itemIndex = (i + startIndex) % m.Length;
                var g = m[itemIndex].Enemy;
                var e = g.GetComponent<Enemy>();
                if (e == null)
                {
                    continue;
                }

                var isNoKeyHolder = e.Resource.isFlag(EnemyParameterResource.Flag.NoKey);
                if (!isNoKeyHolder)
                {
                    return g;
                }
            }

            return null;
        }

        /// <summary>
        /// Places the key holder at a random safe spot in a non-start default room, two levels
        /// above the base level, with its own item seed; nothing is placed if getRandomPos fails.
        /// </summary>
        void generateKey(List<RoomGenerator> generators, GameObject em)
        {
            var pos = Vector3.zero;
            var ret = getRandomPos(generators, ref pos);
            if (ret != null)
            {
                var go = Instantiate(em, pos, Quaternion.identity, GameManager.temp);
                var e = go.GetComponent<Enemy>();
                if (e != null)
                {
                    e.hasKey = true;

                    e.level = Singleton<GameManager>.Instance.baseLevel + 2;

                    e.randomSeed = AppRandom.itemRandom.Next();
                }
            }
        }

        /// <summary>
        /// Same placement as generateKey, but sets isElite instead of hasKey; a missing prefab only
        /// logs a warning.
        /// </summary>
        void generateElite(List<RoomGenerator> generators, GameObject em)
        {
            if (em == null)
            {
                Debug.LogWarning("精鋭データが見つかりません");
                return;
            }

            var pos = Vector3.zero;
            var ret = getRandomPos(generators, ref pos);
            if (ret != null)
            {
                var go = Instantiate(em, pos, Quaternion.identity, GameManager.temp);
                var e = go.GetComponent<Enemy>();
                if (e != null)
                {
                    e.isElite = true;

                    e.level = Singleton<GameManager>.Instance.baseLevel + 2;

                    e.randomSeed = AppRandom.itemRandom.Next();
                }
            }
        }

        /// <summary>
        /// Places one enemy at the base level, with neither key nor elite flag.
        /// </summary>
        void generateRandomEnemy(List<RoomGenerator> generators, GameObject em)
        {
            var pos = Vector3.zero;
            var ret = getRandomPos(generators, ref pos);
            if (ret != null)
            {
                var go = Instantiate(em, pos, Quaternion.identity, GameManager.temp);
                var e = go.GetComponent<Enemy>();
                if (e != null)
                {
                    e.level = Singleton<GameManager>.Instance.baseLevel;

                    e.randomSeed = AppRandom.itemRandom.Next();
                }
            }
        }

        /// <summary>
        /// Places a TreasureBox prefab with up to maxCnt placement attempts, sets its rarity and
        /// item seed, and records a map icon whose type matches the rarity.
        /// </summary>
        void generateTreasureBox(List<RoomGenerator> generators, TreasureBox.TreasureType type, int maxCnt = 10)
        {
            var pos = Vector3.zero;

            var ret = getRandomPos(generators, ref pos, maxCnt);
            if (ret != null)
            {
                var go = Instantiate(Singleton<GameManager>.Instance.TreasureBoxPrefab, pos, Quaternion.identity, GameManager.temp);
                var t = go.GetComponent<TreasureBox>();
                if (t != null)
                {
                    t.setType(type);

                    t.randomSeed = AppRandom.itemRandom.Next();

                    switch (type)
                    {
                        case TreasureBox.TreasureType.Common:
                            iconData.Add(new IconData(go, ret.astar, IconData.Type.TBoxCommon));
                            break;
                        case TreasureBox.TreasureType.Uncommon:
                            iconData.Add(new IconData(go, ret.astar, IconData.Type.TBoxUncommon));
                            break;
                        case TreasureBox.TreasureType.Rare:
                            iconData.Add(new IconData(go, ret.astar, IconData.Type.TBoxRare));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates g at a random safe position and returns the room generator used, or null if
        /// placement failed; an icon is added unless type is None.
        /// </summary>
        RoomGenerator generateRandom(GameObject g, List<RoomGenerator> generators, IconData.Type type, int maxCnt = 10)
        {
            var pos = Vector3.zero;
            var ret = getRandomPos(generators, ref pos, maxCnt);
            if (ret != null)
            {
                var go = Instantiate(g, pos, Quaternion.identity, GameManager.temp);
                if (type != IconData.Type.None)
                {
                    var cmpt = new IconData(go, ret.astar, type);
                    iconData.Add(cmpt);
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Tries up to maxCnt times, picking a random generator each time (the same room may be
        /// picked again). It returns the first one whose generateRandomSafePos succeeds, with pos
        /// written by that call, and returns null after maxCnt failures.
        /// </summary>
        RoomGenerator getRandomPos(List<RoomGenerator> generators, ref Vector3 pos, int maxCnt = 10)
        {
            var rnd = AppRandom.stageRandom;
            int cnt = 0;
            while (cnt < maxCnt)
            {
                cnt++;
                var r = generators.random(rnd);
                if (r.generateRandomSafePos(ref pos))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts one cell's walk connections into door descriptors for RoomGenerator and into
        /// room-level links. Neighbours are always orthogonal, so exactly one comparison can match,
        /// and a connection whose side is not in dir is skipped. The walk recorded every connection
        /// on both cells, so each door is processed once from each side.
        /// </summary>
        void addConnector(List<(RoomGenerator.ExitID id, int u, int d)> l, Room room, RoomGenerator.Exit dir)
        {
            foreach (var a in room.connect)
            {
                var target = a.pos;

                if(target.x > room.position.x && ((dir & RoomGenerator.Exit.Right) != 0))
                {
                    setupConnect(l, a, RoomGenerator.ExitID.Right);
                    setupLink(room, a.room, RoomGenerator.ExitID.Right);
                }
                else if (target.x < room.position.x && ((dir & RoomGenerator.Exit.Left) != 0))
                {
                    setupConnect(l, a, RoomGenerator.ExitID.Left);
                    setupLink(room, a.room, RoomGenerator.ExitID.Left);
                }
                else if (target.y > room.position.y && ((dir & RoomGenerator.Exit.Up) != 0))
                {
                    setupConnect(l, a, RoomGenerator.ExitID.Up);
                    setupLink(room, a.room, RoomGenerator.ExitID.Up);
                }
                else if (target.y < room.position.y && ((dir & RoomGenerator.Exit.Down) != 0))
                {
                    setupConnect(l, a, RoomGenerator.ExitID.Down);
                    setupLink(room, a.room, RoomGenerator.ExitID.Down);
                }
            }
        }

        /// <summary>
        /// Adds a one-way link from r's room to target's room, replacing absorbed cells by their
        /// owners so the graph connects whole rooms; a large room touching a neighbour along two
        /// cells gets two links to it. exitID is the side of r's cell the door sits on.
        /// </summary>
        void setupLink(Room r, Room target, RoomGenerator.ExitID exitID)
        {
            var m = new Room.Link();

            if (r.owner != null)
            {
                r = r.owner;
            }

            if (target.owner != null)
            {
                target = target.owner;
            }

            m.room = target;
            m.exit = exitID;
            r.links.Add(m);
        }

        /// <summary>
        /// Adds (exit, info.lnkPos, info.target.lnkPos). When the neighbour processes the paired
        /// entry it gets the same two values in swapped order. The back entry is marked connected.
        /// </summary>
        void setupConnect(List<(RoomGenerator.ExitID id, int u, int d)> array, Room.ConnectInfo info, RoomGenerator.ExitID exit)
        {
            array.Add(new ValueTuple<RoomGenerator.ExitID, int, int>(exit, info.lnkPos, info.target.lnkPos));
            info.target.isConnected = true;
        }

        /// <summary>
        /// Indexes roomList; the List indexer throws for indices outside 0 to roomCount - 1.
        /// </summary>
        public Room getRoom(int index)
        {
            return roomList[index];
        }

        /// <summary>
        /// Lazily built single room covering the whole custom map, returned by getRoom before any
        /// stage is generated.
        /// </summary>
        public Room customRoom { get; private set; }

        /// <summary>
        /// Maps a world position to its room. Before generation only the custom map is available
        /// (or null without one). Afterwards the grid cell is found by integer division, and
        /// absorbed cells resolve to their owner.
        /// </summary>
        public Room getRoom(Vector3 position)
        {
            if (!initialized)
            {
                if (customAstar != null)
                {
                    if (customRoom == null)
                    {
                        customRoom = new Room();
                        customRoom.astar = customAstar;
                        customRoom.safeArea = new List<Vector3>();
                        var bounds = customAstar.BaseMap.cellBounds;
                        var pos = Vector3Int.zero;
                        // The loops include xMax and yMax; cells without a tile are skipped, and a
                        // cell counts as safe when its collider type is None.
                        for (int x = bounds.xMin; x <= bounds.xMax; x++)
                        {
                            pos.x = x;
                            for (int y = bounds.yMin; y <= bounds.yMax; y++)
                            {
                                pos.y = y;
                                if (customAstar.BaseMap.GetColliderType(pos) == Tile.ColliderType.None &&
                                    customAstar.BaseMap.GetTile(pos) != null)
                                {
                                    customRoom.safeArea.Add(customAstar.tileToWorld(pos));
                                }
                            }
                        }
                    }
                    return customRoom;
                }
                return null;
            }
            // The sum is cast to int before dividing by 320 world units per cell; for example, a
            // shifted x of 16500 gives 16500 / 320 = 51, column 51. The position must lie inside
            // the grid's world area for the index to be in range.
            var x_ = (int)(position.x + roomToWorldOffset) / (40 * 8);
            var y_ = (int)(position.y + roomToWorldOffset) / (40 * 8);

            var room = rooms[x_, y_];

            if (rooms[x_, y_] == null)
            {
                return null;
            }

            if (room.owner != null)
            {
                return room.owner;
            }
            return room;
        }

        public int roomCount
        {
            get
            {
                return roomList.Count;
            }
        }

        /// <summary>
        /// Linear search of roomList by reference; -1 when the position is outside every room.
        /// </summary>
        public int getRoomIndex(Vector3 position)
        {
            var cur = getRoom(position);
            if (cur == null)
            {
                return -1;
            }

            for (int i = 0; i < roomList.Count; i++)
            {
                if (cur == roomList[i])
                {
                    return i;
                }
            }

            return -1;
        }

        public AStarController getAster(Vector3 position)
        {
            // The custom map wins whenever one is set.
            if (customAstar != null)
            {
                return customAstar;
            }

            var r = getRoom(position);
            if (r == null)
            {
                return null;
            }
            return r.astar;
        }

        /// <summary>
        /// false outside the generated rooms or for a room without a controller; otherwise the
        /// room's AStarController decides.
        /// </summary>
        public bool isSafe(Vector3 position)
        {
            var r = getRoom(position);
            if (r == null)
            {
                return false;
            }
            if (r.astar == null)
            {
                return false;
            }

            return r.astar.isSafe(position);
        }

        public bool isSameRoom(Room r, Vector3 position)
        {
            // Compares by reference after getRoom resolves owners, so any cell of a merged room
            // matches it.
            return getRoom(position) == r;
        }

        /// <summary>
        /// Visits every cell of the bounding box column by column, left to right and bottom to top
        /// within a column, and offers each a random merge shape drawn from range(1, 4). Because
        /// merge only claims cells to the right and above, and claimed cells stop being Small,
        /// blocks never overlap.
        /// </summary>
        void mergeRooms()
        {
            var f = route.random(AppRandom.stageRandom);

            var room = rooms[f.x, f.y];

            var width = maxX - minX + 1;
            var height = maxY - minY + 1;

            var x = room.position.x;
            var y = room.position.y;
            for (int i = minX; i < maxX + 1; i++)
            {
                for (int j = minY; j < maxY + 1; j++)
                {
                    var t = (MapchipController.RoomType)AppRandom.range(AppRandom.stageRandom, 1, 4);
                    merge(i, j, t);
                    y++;
                    if (y > maxY)
                    {
                        x -= height;
                    }
                }
                x++;
                if (x > maxX)
                {
                    x -= width;
                }
            }
        }

        /// <summary>
        /// Turns cell (x, y) into the owner of a merged room of type t when the needed cells are
        /// all free Small cells: Horizontal needs the right cell, Vertical the top cell, Large
        /// both. Every type also requires the diagonal cell (x + 1, y + 1) to be mergeable, even
        /// though only Large claims it. For example, Vertical at (10, 20) checks (10, 20), (10, 21)
        /// and (11, 21), then marks (10, 21) as Top.
        /// </summary>
        void merge(int x, int y, MapchipController.RoomType t)
        {
            if (checkMerge(x, y))
            {
                if ((t == MapchipController.RoomType.Vertical) || checkMerge(x + 1, y))
                {
                    if ((t == MapchipController.RoomType.Horizontal) || checkMerge(x, y + 1))
                    {
                        if (checkMerge(x + 1, y + 1))
                        {
                            // Absorbed cells take type t too, so checkMerge rejects them later.
                            var room = rooms[x, y];
                            if (t != MapchipController.RoomType.Vertical)
                            {
                                rooms[x + 1, y].owner = room;
                                rooms[x + 1, y].mergeType = Room.MergeType.Right;
                                rooms[x + 1, y].roomType = t;
                            }
                            if (t != MapchipController.RoomType.Horizontal)
                            {
                                rooms[x, y + 1].owner = room;
                                rooms[x, y + 1].mergeType = Room.MergeType.Top;
                                rooms[x, y + 1].roomType = t;
                            }
                            if (t == MapchipController.RoomType.Large)
                            {
                                rooms[x + 1, y + 1].owner = room;
                                rooms[x + 1, y + 1].mergeType = Room.MergeType.RightTop;
                                rooms[x + 1, y + 1].roomType = t;
                            }

                            room.roomType = t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cell can join a merge only if it exists, is not the start cell and is still Small, so
        /// the start room always stays a single cell.
        /// </summary>
        bool checkMerge(int x, int y)
        {
            var r = rooms[x, y];
            if (r == null)
            {
                return false;
            }

            if (r.isStart)
            {
                return false;
            }
            return r.roomType == MapchipController.RoomType.Small;
        }

        /// <summary>
        /// Returns the first linked room other than targetRoom whose door side is among the dir
        /// flags. If none qualifies, a random link's room is returned, which may be targetRoom
        /// itself. Returns null when the links list is null or empty; links exist only on owning
        /// rooms after setPrefab.
        /// </summary>
        public Room getEscapeRoom(Room currentRoom, Room targetRoom, AStarController.Direction dir)
        {
            if (currentRoom == null)
            {
                return null;
            }
            if (currentRoom.links == null)
            {
                return null;
            }
            if (currentRoom.links.Count > 0)
            {
                foreach (var a in currentRoom.links)
                {
                    if (a.room != targetRoom)
                    {
                        switch (a.exit)
                        {
                            case RoomGenerator.ExitID.Up:
                                if ((dir & AStarController.Direction.Up) != 0)
                                {
                                    return a.room;
                                }
                                break;
                            case RoomGenerator.ExitID.Down:
                                if ((dir & AStarController.Direction.Down) != 0)
                                {
                                    return a.room;
                                }
                                break;
                            case RoomGenerator.ExitID.Left:
                                if ((dir & AStarController.Direction.Left) != 0)
                                {
                                    return a.room;
                                }
                                break;
                            case RoomGenerator.ExitID.Right:
                                if ((dir & AStarController.Direction.Right) != 0)
                                {
                                    return a.room;
                                }
                                break;
                        }
                    }
                }

                return currentRoom.links.random(AppRandom.stageRandom).room;
            }
            return null;
        }

        /// <summary>
        /// 指定された位置から指定された位置までの経由点を検索してリストに格納する
        /// </summary>
        public void searchPath(Vector3 pos, Vector3 targetPos, List<Vector3> posList)
        {
            // posList is emptied up front, so callers get an empty list when pos lies outside
            // every room.
            posList.Clear();

            var jumpPoint = getRoom(pos);
            if (jumpPoint == null)
            {
                return;
            }
            var targetPoint = getRoom(targetPos);

            // When both positions are in one room, a single A* query inside it is enough.
            if (jumpPoint == targetPoint)
            {
                jumpPoint.astar.find(pos, targetPos, posList);
                return;
            }

            // isClosed is stored per room, so every room is reopened before each search.
            foreach (var a in roomList)
            {
                a.isClosed = false;
            }

            searchRoom(jumpPoint, targetPoint);

            // Follows parent links back from endNode, then reverses them to get rooms in order
            // from start to target.
            nodes.Clear();
            var node = endNode;
            while (node != null)
            {
                nodes.Add(node);
                node = node.parent;
            }
            nodes.Reverse();

            // 素直に進むとき
            Vector3 prev = pos;
            // For every room but the last, A* runs from prev to the exit tile of the link into the
            // next room. prev then steps 32 world units through that door and is appended,
            // becoming the start point inside the next room. The last room runs A* to targetPos.
            for (var i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                var m = n.room.astar;
                if (i < nodes.Count - 1)
                {
                    var link = nodes[i + 1].link;
                    m.find(prev, n.room.astar.tileToWorld(link.exitPosition), posList);
                    if (posList.Count == 0)
                    {
                        Debug.LogError("PositionList count is 0.");
                    }
                    prev = posList.last();
                    switch (link.exit)
                    {
                        case RoomGenerator.ExitID.Right:
                            prev.x += 32;
                            break;
                        case RoomGenerator.ExitID.Left:
                            prev.x -= 32;
                            break;
                        case RoomGenerator.ExitID.Up:
                            prev.y += 32;
                            break;
                        case RoomGenerator.ExitID.Down:
                            prev.y -= 32;
                            break;
                    }
                    posList.Add(prev);
                }
                else
                {
                    m.find(prev, targetPos, posList);
                }
            }
        }

        Node startNode { get; set; }
        Node endNode { get; set; }

        /// <summary>
        /// Best-first search over room links. openList stays sorted by cost ascending, and each
        /// step adds the Chebyshev grid distance from the neighbour to the target; for example, a
        /// neighbour at (12, 20) with the target at (15, 22) adds max(3, 2) = 3. Rooms are closed
        /// only when expanded, so one room can be queued more than once. The search stops when the
        /// target first appears as a neighbour, setting endNode, or after 1000 expansions with an
        /// error log.
        /// </summary>
        void searchRoom(Room start, Room target)
        {
            startNode = new Node();
            startNode.room = start;
            openList.Clear();
            openList.AddLast(startNode);
            start.isClosed = true;

            int count = 0;
            while (true)
            {
                count++;
                if (count >= 1000)
                {
                    Debug.LogError("Navigation failed.");
                    return;
                }

                var current = openList.First.Value;
                current.room.isClosed = true;
                openList.RemoveFirst();

                foreach (var link in current.room.links)
                {
                    if (!link.room.isClosed)
                    {
                        if (link.room == target)
                        {
                            endNode = new Node();
                            endNode.parent = current;
                            endNode.room = target;
                            endNode.link = link;
                            return;
                        }

                        var nextNode = new Node();

                        var w = (target.position.x - link.room.position.x).abs();
                        var h = (target.position.y - link.room.position.y).abs();
                        nextNode.cost = current.cost + w.max(h);
                        nextNode.room = link.room;
                        nextNode.parent = current;
                        nextNode.link = link;
                        if (openList.Count == 0)
                        {
                            openList.AddLast(nextNode);
                        }
                        else
                        {
                            var node = openList.First;
                            while (node != null)
                            {
                                // Inserting before the first node whose cost is equal or higher
                                // puts new nodes ahead of older ones with the same cost.
                                if (node.Value.cost >= nextNode.cost)
                                {
                                    openList.AddBefore(node, nextNode);
                                    break;
                                }

                                node = node.Next;
                            }

                            if (node == null)
                            {
                                openList.AddLast(nextNode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search record: parent is the node for the room reached before, link is the link used to
        /// enter room, and cost is the accumulated estimate.
        /// </summary>
        private class Node
        {
            public Node parent { get; set; }
            public Room room { get; set; }
            public Room.Link link { get; set; }
            public int cost { get; set; }
        }

        /// <summary>
        /// Reused between searches and cleared before each path rebuild, as openList is in
        /// searchRoom.
        /// </summary>
        List<Node> nodes { get; set; } = new List<Node>();

        LinkedList<Node> openList { get; set; } = new LinkedList<Node>();

        /// <summary>
        /// Tries the four orthogonal neighbours of r in a rotating order that starts at a random
        /// direction (0 right, 1 up, 2 left, 3 down; for example, first 2 tries left, down, right,
        /// up) and returns the first new cell; null when all four are occupied.
        /// </summary>
        Room createRoom(Room r)
        {
            var first = AppRandom.range(AppRandom.stageRandom, 0, 4);

            for (int i = 0; i < 4; i++)
            {
                int index = (i + first) % 4;

                Room result = null;
                switch (index)
                {
                    case 0:
                        result = createRoom(r.position.x + 1, r.position.y, r);
                        break;
                    case 1:
                        result = createRoom(r.position.x, r.position.y + 1, r);
                        break;
                    case 2:
                        result = createRoom(r.position.x - 1, r.position.y, r);
                        break;
                    case 3:
                        result = createRoom(r.position.x, r.position.y - 1, r);
                        break;
                }

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a cell at (x, y) beside r, or returns null if the cell is taken. Each side gets
        /// a ConnectInfo describing the other, with its own lnkPos from range(2, 4), and the two
        /// entries point at each other through target.
        /// </summary>
        Room createRoom(int x, int y, Room r)
        {
            if (rooms[x, y] != null)
            {
                return null;
            }
            var nRoom = new Room();

            rooms[x, y] = nRoom;

            nRoom.position.x = x;
            nRoom.position.y = y;

            // Keeps the bounding box current for mergeRooms.
            minX = x.min(minX);
            minY = y.min(minY);

            maxX = x.max(maxX);
            maxY = y.max(maxY);

            var sInfo = new Room.ConnectInfo();
            sInfo.pos.x = x;
            sInfo.pos.y = y;
            sInfo.lnkPos = AppRandom.range(AppRandom.stageRandom, 2, 4);
            sInfo.room = nRoom;
            r.connect.Add(sInfo);

            var sInfo2 = new Room.ConnectInfo();
            sInfo2.pos.x = r.position.x;
            sInfo2.pos.y = r.position.y;
            sInfo2.lnkPos = AppRandom.range(AppRandom.stageRandom, 2, 4);
            sInfo2.room = r;
            nRoom.connect.Add(sInfo2);

            sInfo2.target = sInfo;
            sInfo.target = sInfo2;

            // Pet skill rolls happen once per walk-created cell, using itemRandom; the start cell,
            // made in setup, never gets pet drops. A successful roll stores a fresh seed for the
            // drop.
            var pet = Singleton<SystemManager>.Instance.pet;

            if (pet != null)
            {
                if (pet.hasSkill(MasterTable.PetSkills.FindMaterial))
                {
                    var rate = MasterTable.getPetDropRate(
                        pet.getSkillRank(MasterTable.PetSkills.FindMaterial),
                        pet.level
                    );
                    if (AppRandom.check(AppRandom.itemRandom, rate))
                    {
                        nRoom.petMaterialSeed = AppRandom.itemRandom.Next();
                    }
                }

                if (pet.hasSkill(MasterTable.PetSkills.FindCoin))
                {
                    var rate = MasterTable.getPetDropRate(
                        pet.getSkillRank(MasterTable.PetSkills.FindCoin),
                        pet.level
                    );
                    if (AppRandom.check(AppRandom.itemRandom, rate))
                    {
                        nRoom.petCoinSeed = AppRandom.itemRandom.Next();
                    }
                }

                if (pet.hasSkill(MasterTable.PetSkills.FindEquipment))
                {
                    var rate = MasterTable.getPetDropEquipmentRate(
                        pet.getSkillRank(MasterTable.PetSkills.FindEquipment),
                        pet.level
                    );
                    if (AppRandom.check(AppRandom.itemRandom, rate))
                    {
                        nRoom.petEquipmentSeed = AppRandom.itemRandom.Next();
                    }
                }
            }

            return nRoom;
        }

        /// <summary>
        /// Destroys the additional objects, skipping any that Unity already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var a in additionalObjects)
            {
                if (a != null)
                {
                    Destroy(a);
                }
            }
        }

        /// <summary>
        /// Builds and runs a RoomGenerator on the room's base and character tilemaps with size 6,
        /// the per-room enemy count and the connector lists; the generator is also kept in the room
        /// property.
        /// </summary>
        RoomGenerator createRoomInternal(List<(RoomGenerator.ExitID id, int u, int d)>[] connector, MapchipController.RoomType m, AStarController astar, List<Room.Link> links, bool isFirst)
        {
            if (astar == null)
            {
                Debug.Log("Astar is null.");
            }
            room = new RoomGenerator();
            room.baseMap = astar.BaseMap;
            room.characterMap = astar.CharacterMap;
            room.chipInfo = chipInfo;
            room.stageProfile = stageProfile;
            room.generate(connector, 6, m, astar, links, isFirst, floorEnemyNum);

            return room;
        }

        /// <summary>
        /// Editor test: generates one Horizontal room at the origin, with an Up door on the left
        /// cell and Down and Right doors on the right cell, without room links.
        /// </summary>
        [ContextMenu("部屋テスト")]
        public void roomTest()
        {
            var a = new List<(RoomGenerator.ExitID id, int u, int d)>();
            var b = new List<(RoomGenerator.ExitID id, int u, int d)>();
            a.Add(new ValueTuple<RoomGenerator.ExitID, int, int>(RoomGenerator.ExitID.Up, 2, 3));
            b.Add(new ValueTuple<RoomGenerator.ExitID, int, int>(RoomGenerator.ExitID.Down, 4, 7));
            b.Add(new ValueTuple<RoomGenerator.ExitID, int, int>(RoomGenerator.ExitID.Right, 3, 8));
            var c = new List<(RoomGenerator.ExitID id, int u, int d)>[4];
            c[0] = a;
            c[1] = b;

            var g = Instantiate(MapChip, Vector3.zero, Quaternion.identity, Stage).GetComponent<AStarController>();
            createRoomInternal(c, MapchipController.RoomType.Horizontal, g, null, false);
        }

        RoomGenerator room { get; set; }

        /// <summary>
        /// Wall tiles always block; Mixed tiles count as wall only for cave-type chips; positions
        /// with no controller are never walls.
        /// </summary>
        public bool isWall(Vector3 pos)
        {
            var astar = getAster(pos);
            if (astar == null)
            {
                return false;
            }
            var a = astar.getAttribute(pos);
            if (a == CustomTile.TileAttribute.Wall)
            {
                return true;
            }
            else if(a == CustomTile.TileAttribute.Mixed)
            {
                if (chipInfo.WallType == MapChipResource.ChipWallType.Cave)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Samples divcount points from start toward end and reports whether any is a wall; start
        /// itself is not sampled, and end is the last sample. With divcount 6 from (0, 0) to (60,
        /// 0), the samples are at x = 10, 20, ..., 60.
        /// </summary>
        public bool checkWall(Vector3 start, Vector3 end, int divcount = 6)
        {
            var interval = (end - start) / divcount;
            var pos = start;
            for (int i = 0; i < divcount; i++)
            {
                pos += interval;
                if (isWall(pos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same sampling as the overload above, but pos receives the first wall sample (or the
        /// final sample when none is a wall), and each sample is passed to DebugManager.drawSphere.
        /// </summary>
        public bool checkWall(Vector3 start, Vector3 end, ref Vector3 pos, int divcount = 6)
        {
            var interval = (end - start) / divcount;
            pos = start;
            for (int i = 0; i < divcount; i++)
            {
                pos += interval;
                Singleton<DebugManager>.Instance.drawSphere(pos, 8, 0, Color.red);
                if (isWall(pos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One grid cell of the layout. For a merged room the owner cell carries the room-level
        /// data (links, astar, safeArea), and absorbed cells refer to it through owner.
        /// </summary>
        public class Room
        {
            /// <summary>
            /// Grid index of the cell in rooms, not a world position.
            /// </summary>
            public Vector2Int position;

            /// <summary>
            /// 自身からリンク情報までのファインド
            /// </summary>
            public Link findLink(Room r)
            {
                foreach (var a in links)
                {
                    if (r == a.room)
                    {
                        return a;
                    }
                }
                return null;
            }

            /// <summary>
            /// Search flag used by searchRoom; searchPath resets it on every room in roomList.
            /// </summary>
            public bool isClosed { get; set; }

            /// <summary>
            /// Walk connections of this cell to orthogonal neighbours, one entry per neighbour,
            /// each entry describing that neighbour.
            /// </summary>
            public List<ConnectInfo> connect { get; set; } = new List<ConnectInfo>(MaxLink);

            /// <summary>
            /// pos and room describe the neighbour, lnkPos is a value drawn from range(2, 4), and
            /// target is the neighbour's entry describing this cell.
            /// </summary>
            public class ConnectInfo
            {
                public bool isConnected { get; set; }
                public Vector2Int pos;
                public int lnkPos;
                public ConnectInfo target { get; set; }
                public Room room { get; set; }
            }

            /// <summary>
            /// Room-level links, assigned only on owning rooms in setPrefab; null on absorbed cells
            /// and before generation.
            /// </summary>
            public List<Link> links { get; set; }

            public MapchipController.RoomType roomType { get; set; }

            public bool isStart { get; set; }

            public AStarController astar { get; set; }

            /// <summary>
            /// Largeの場合など、自身に含まれている所属
            /// </summary>
            public Room owner { get; set; }

            /// <summary>
            /// Largeなどのルーム接続情報
            /// </summary>
            public MergeType mergeType { get; set; }
            /// <summary>
            /// Center is the enum's default value and stays on owner cells; merge sets Right, Top
            /// or RightTop on absorbed cells.
            /// </summary>
            public enum MergeType
            {
                Center,
                Right,
                Top,
                RightTop,
            }

            /// <summary>
            /// Petのスキルによって発動したコインの発生有無
            /// </summary>
            public int petCoinSeed { get; set; }
            /// <summary>
            /// Like petCoinSeed, set in createRoom when the pet's material or equipment skill roll
            /// succeeds.
            /// </summary>
            public int petMaterialSeed { get; set; }

            public int petEquipmentSeed { get; set; }

            public RoomCategory category { get; set; }

            public enum RoomCategory
            {
                Default,
                Shop,
                Alter,
                Arena,
                Fountain,
            }

            /// <summary>
            /// Unique map assigned in setPrefab to at most two small rooms per floor.
            /// </summary>
            public StageProfileResource.UniqueMapWork unique { get; set; }

            /// <summary>
            /// Draws a gizmo outline of the cell: yellow for the start, red for Large, cyan for
            /// Vertical or Horizontal, green otherwise. It then draws blue lines from the centre of
            /// pos to each connected cell exactly one step away.
            /// </summary>
            public void draw(Vector2Int pos)
            {
                if (isStart)
                {
                    Gizmos.color = Color.yellow;
                }
                else
                {
                    if (roomType == MapchipController.RoomType.Large)
                    {
                        Gizmos.color = Color.red;
                    }
                    else if (roomType == MapchipController.RoomType.Vertical ||
                        roomType == MapchipController.RoomType.Horizontal)
                    {
                        Gizmos.color = Color.cyan;
                    }
                    else
                    {
                        Gizmos.color = Color.green;
                    }
                }

                float width = 1;
                float height = 1;

                width *= 32;
                height *= 32;

                var left = Extentions.block(position.x);
                var bottom = Extentions.block(position.y);

                var A = new Vector3(left, bottom, 0);
                var B = new Vector3(left + width, bottom, 0);
                var C = new Vector3(left, bottom + height, 0);
                var D = new Vector3(left + width, bottom + height, 0);

                Gizmos.DrawLine(A, B);
                Gizmos.DrawLine(A, C);
                Gizmos.DrawLine(B, D);
                Gizmos.DrawLine(C, D);

                Gizmos.color = Color.blue;

                //関連部屋との線
                foreach (var a in connect)
                {
                    var p = a.pos;
                    if ((p.x - pos.x).abs() + (p.y - pos.y).abs() == 1)
                    {
                        Gizmos.DrawLine(
                            new Vector3(Extentions.block(p.x + 0.5f), Extentions.block(p.y + 0.5f), 0),
                            new Vector3(Extentions.block(pos.x + 0.5f), Extentions.block(pos.y + 0.5f), 0)
                        );
                    }
                }
            }

            /// <summary>
            /// World centre of the room instance. Grid coordinates are taken relative to
            /// baseOffset, and merged shapes shift by half a cell toward their absorbed cells
            /// (Vertical up, Horizontal right, Large both). The result goes through
            /// Extentions.block and a factor of 4 * 2.5 = 10.
            /// </summary>
            public Vector3 getCenter(int baseOffset)
            {
                float x__ = 0;
                float y__ = 0;
                if (roomType != MapchipController.RoomType.Small)
                {
                    if (roomType == MapchipController.RoomType.Vertical)
                    {
                        y__ = 0.5f;
                    }
                    else if (roomType == MapchipController.RoomType.Horizontal)
                    {
                        x__ = 0.5f;
                    }
                    else
                    {
                        x__ = 0.5f;
                        y__ = 0.5f;
                    }
                }
                return new Vector3(Extentions.block(position.x - baseOffset + x__) * 4 * 2.5f, Extentions.block(position.y - baseOffset + y__) * 4 * 2.5f, 0);
            }

            /// <summary>
            /// Spawnable positions, from RoomGenerator.getSafeAreas or the custom map's
            /// collider-free tiles; set only on owning rooms.
            /// </summary>
            public List<Vector3> safeArea { get; set; }

            /// <summary>
            /// Edge of the room graph: room is the neighbouring owning room, and exit is the side
            /// of this room's cell the door is on. searchPath converts exitPosition with the room's
            /// tileToWorld.
            /// </summary>
            public class Link
            {
                public Room room { get; set; }
                public RoomGenerator.ExitID exit { get; set; }
                public Vector2Int exitPosition;
                public Vector2Int lnkPosition;
            }
        }
    }
}
