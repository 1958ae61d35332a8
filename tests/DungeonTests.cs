// A dungeon run (MainScene) from the program's start: title -> village -> stage select -> Cave. One test a job (floor,
// player, interactables, boxes and drops, HUD/map/inventory, next floor, dying/continue/result, clear, resume), and the
// rules they rest on (same seed -> same floor, level up, MP for arts). Seeds are chosen for what a floor holds.
using System.IO;
using System.Linq;
using app;
using app.manager;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts its own session through startCave, which can take a fixed world seed. Tests
    /// that look for a fountain, a shrine, a shop, grass or a heal tree rely on the floor that
    /// their seed builds.
    /// </summary>
    public class DungeonTests
    {
        // From the program's start to floor 1 of the first dungeon (Cave, Normal): the first launch, the title's Submit to the
        // village, the stage select (Stage0, its first element). A seed given replaces the world seed that the stage
        // select's startGame drew, before MainScene is built.
        static Host.Session startCave(string save, int seed = 0, System.Action<SystemManager> progress = null)
        {
            // Village.newPlayer runs the optional progress callback on the SystemManager and
            // returns the save path that the session will use.
            save = Village.newPlayer(progress, save);
            var s = new Host.Session(save);
            // Walking Down for 44 and submitting reaches the stage select. The session then clicks
            // Stage0 and its first list element, which starts the game.
            s.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage0\nwait 1\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)");
            // The seed is set after the element's click and before the wait that builds MainScene.
            // A seed of 0 keeps the drawn seed, so 0 itself cannot be forced.
            if (seed != 0) Singleton<SystemManager>.Instance.gameSeed = seed;
            // Some later tests assume that floor 1 is fully built once this wait ends.
            s.run("wait 5");
            return s;
        }

        /// <summary>
        /// Rooms are found as AStarController objects whose names start with MapChip. Each one's
        /// BaseMap is the tilemap that holds its wall and ground tiles.
        /// </summary>
        static Tilemap[] baseMaps() => Object.FindObjectsOfType<AStarController>().Where(a => a.name.StartsWith("MapChip"))
            .Select(a => a.BaseMap).ToArray();

        [Fact]
        public void aFloorHasRoomsWallsTheExitTheKeyHolderAndTreasureBoxes()
        {
            var save = Harness.newSave();
            startCave(save);
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(1, GameManager.floor);
            var maps = baseMaps();
            Assert.InRange(maps.Length, 3, 7);   // Cave floor 1: the start and RoomCount 6 more (merged ones count once)
            // Every cell inside each map's cellBounds is read as a CustomTile. Cells with no tile
            // come back null and are dropped.
            var tiles = maps.SelectMany(m => Enumerable.Range(m.cellBounds.xMin, m.cellBounds.size.x)
                .SelectMany(x => Enumerable.Range(m.cellBounds.yMin, m.cellBounds.size.y).Select(y => m.GetTile<CustomTile>(new Vector3Int(x, y, 0)))))
                .Where(t => t != null).ToList();
            Assert.Contains(tiles, t => t.Attribute == CustomTile.TileAttribute.Wall);
            Assert.Contains(tiles, t => t.Attribute == CustomTile.TileAttribute.Ground);
            Assert.All(maps, m => Assert.Equal(10, m.gameObject.layer));
            Assert.Single(Object.FindObjectsOfType<Exit>());
            var enemies = Object.FindObjectsOfType<Enemy>();
            Assert.Single(enemies, e => e.hasKey);
            Assert.True(enemies.Length > 1);
            Assert.All(enemies, e => Assert.IsType<EnemySlime>(e));   // the floor's weights: only slimes on Cave floor 1
            // Only treasure boxes under GameManager.temp that are active in the hierarchy are
            // counted. floorPrint uses the same filter.
            Assert.InRange(Object.FindObjectsOfType<TreasureBox>().Count(b => b.transform.parent == GameManager.temp && b.gameObject.activeInHierarchy), 3, 6);
            Assert.NotNull(GameManager.player);
        }

        /// <summary>
        /// Builds a fingerprint of the floor: each room's position and size, then enemy, box and
        /// exit positions, each sorted so that the FindObjectsOfType order does not matter. The
        /// player's position comes last, after a '|', so callers can compare the layout without it.
        /// </summary>
        static string floorPrint()
        {
            var rooms = baseMaps().Select(m => m.transform.parent.position.ToString() + ":" + m.cellBounds.size).OrderBy(x => x);
            var things = Object.FindObjectsOfType<Enemy>().Select(e => "E" + e.transform.position)
                .Concat(Object.FindObjectsOfType<TreasureBox>().Where(b => b.transform.parent == GameManager.temp && b.gameObject.activeInHierarchy).Select(b => "T" + b.transform.position))
                .Concat(Object.FindObjectsOfType<Exit>().Select(e => "X" + e.transform.position)).OrderBy(x => x);
            return string.Join(";", rooms.Concat(things)) + "|P" + GameManager.player.transform.position;
        }

        [Fact]
        public void theSameSeedGivesTheSameFloor()
        {
            startCave(Harness.newSave(), 12345);
            var a = floorPrint();
            startCave(Harness.newSave(), 12345);
            // The same seed 12345 in a fresh save must rebuild the identical floor, and seed 777
            // must give a different one.
            Assert.Equal(a, floorPrint());
            startCave(Harness.newSave(), 777);
            Assert.NotEqual(a, floorPrint());
        }

        [Fact]
        public void thePlayerMovesWallsStopItAndAnAttackLocksOnAndHurtsAnEnemy()
        {
            var s = startCave(Harness.newSave(), 777);
            var player = GameManager.player;
            var start = player.transform.position;
            // Holding RightArrow for 10 waits has to move the player more than 10 units on x.
            s.run("key RightArrow down\nwait 10\nkey RightArrow up\nwait 1");
            Assert.True(player.transform.position.x > start.x + 10);
            // UpArrow is held for 200 waits so the player reaches the wall above. The next 20
            // waits then show that it no longer moves.
            s.run("key UpArrow down\nwait 200");
            var stopped = player.transform.position;
            s.run("wait 20\nkey UpArrow up\nwait 1");
            // The last argument is a precision of 1 decimal place, so small jitter against the
            // wall still passes.
            Assert.Equal(stopped.y, player.transform.position.y, 1);   // the wall above holds it
            Assert.False(GameManager.Instance.stagegenerator.isWall(player.position));

            var enemy = Object.FindObjectsOfType<Enemy>().First();
            s.run("key RightArrow down\nwait 2\nkey RightArrow up\nwait 1");   // facing right
            // The enemy is placed 24 units below the player while the player faces right. The
            // attack must still turn to -π/2 (down) and hit it.
            enemy.warp(player.position + new Vector3(0, -24, 0));   // below
            var hp = enemy.hp;
            s.run("key D down\nwait 1\nkey D up\nwait 10");
            Assert.Equal(-Mathf.PI / 2, player.moveDirection, 2);   // auto aim (on by default) turned the swing to it
            Assert.True(enemy.hp < hp);
        }

        [Fact]
        public void theExitWithTheKeyLeadsToTheNextFloorAndSavesTheRun()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            var exit = Object.FindObjectsOfType<Exit>().Single();
            GameManager.player.warp(exit.transform.position);
            // The player stands on the exit for 200 waits without the key, and the floor must stay
            // 1.
            s.run("wait 200");
            Assert.Equal(1, GameManager.floor);   // no key: the gate does nothing
            // The file is deleted first, so its existence at 298 proves that moving to floor 2
            // wrote a new one.
            File.Delete(Path.Combine(save, "Suspend.json"));   // written at the floor's start; the next autosave is 15 min away
            GameManager.Instance.hasExitKey = true;   // the key holder's key, picked up (ExitKey.onPickup)
            s.run("wait 160");
            Assert.Equal(2, GameManager.floor);
            Assert.True(File.Exists(Path.Combine(save, "Suspend.json")));
            Assert.NotNull(GameManager.player);
            // Floor 2 must have built a new Exit object and not kept floor 1's.
            Assert.NotEqual(exit, Object.FindObjectsOfType<Exit>().Single());
        }

        [Fact]
        public void aSuspendedRunResumesFromTheTitle()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Tutorial);   // the tutorial was played
            GameManager.Instance.hasExitKey = true;
            GameManager.player.warp(Object.FindObjectsOfType<Exit>().Single().transform.position);
            s.run("wait 160");   // floor 2: the game and Suspend.json saved
            Assert.Equal(2, GameManager.floor);
            // The layout of floor 2 is recorded before the run is left. The next launch below
            // replaces this session.
            var floor2 = floorPrint();

            // A new launch on the same save: the Start button brings up the MBSuspend prompt, and
            // choosing yes resumes in MainScene.
            var screen = Harness.run("wait 5\nclick GUITitle/StartButton\nwait 21\nshow GUITitle/MBSuspend\nclick GUITitle/MBSuspend/ButtonYes\nwait 5", save);
            Assert.Contains("MBSuspend", screen);
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(2, GameManager.floor);
            // Only the part before '|' is compared. The player's position after a resume is not
            // required to match.
            Assert.Equal(floor2.Split('|')[0], floorPrint().Split('|')[0]);   // the same world seed: the same floor
            Assert.True(GameManager.player.hp > 0);
        }

        [Fact]
        public void dyingContinuesOnceThroughTheVideoThenTheResultRetriesTheDungeon()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            // Sets HP to 1 and puts every enemy 16 units to the player's right. It then waits in
            // steps of 30, at most 20 times, until isGameOver turns true.
            void die()
            {
                GameManager.parameter.hp = 1;   // worn down to the last point
                foreach (var e in Object.FindObjectsOfType<Enemy>()) e.warp(GameManager.player.position + new Vector3(16, 0, 0));
                for (int i = 0; i < 20 && !GameManager.Instance.isGameOver; i++) s.run("wait 30");
            }
            die();
            var screen = s.run("wait 21\nshow Canvas");
            Assert.Contains("力尽きた…復活しますか？", screen);
            Assert.Contains("広告を見て復活", screen);   // unpaid: the rewarded video
            // Reaching the continue prompt has already removed Suspend.json.
            Assert.False(File.Exists(Path.Combine(save, "Suspend.json")));   // a game over is not resumed
            s.run("click Canvas/MBContinuePanel/MBContinue/ButtonYes\nwait 2");
            // The rewarded video must be requested once, under the PlayerRelive name.
            Assert.Equal(new[] { "PlayerRelive" }, AndroidJavaObject.rewardVideosShown);
            Assert.False(GameManager.Instance.isGameOver);                   // the video's end revived the player
            Assert.True(GameManager.player.hp > 0);

            die();                                                           // the second time: no continue
            // After the second death, the 70 waits go past any prompt straight to the result
            // screen, which has replaced the HUD.
            screen = s.run("wait 70\nshow Canvas");
            Assert.Contains("ゲームオーバー", screen);
            Assert.Contains("もう一度挑戦", screen);
            Assert.DoesNotContain("HUD", screen);
            s.run("click Canvas/Result/ButtonRetry\nwait 5");
            Assert.Equal(1, GameManager.floor);
            // Retry restarts at floor 1 with HP full.
            Assert.Equal(GameManager.player.maxHP, GameManager.player.hp);
            Assert.False(GameManager.Instance.isGameOver);
        }

        [Fact]
        public void treasureBoxesDropCoinsAndItemsAndAFullBagRefusesAWeapon()
        {
            var s = startCave(Harness.newSave(), 12345);
            var inventory = InventoryManager.inventory;
            var coins = Singleton<SystemManager>.Instance.userData.coins;
            var items = inventory.items.Count;
            // Unlike the count at 238, this list takes every active box, not only those under
            // GameManager.temp.
            var boxes = Object.FindObjectsOfType<TreasureBox>().Where(b => b.gameObject.activeInHierarchy).ToList();
            // The equipment and accessories that the boxes hold (their seeds come from the run's item seed, new every game).
            int held = boxes.Sum(b =>
            {
                // Each box's drops are generated again from its own random seed, with the same
                // table call and arguments the game uses. This predicts how many of its drops are
                // items before any box is opened.
                var drops = new System.Collections.Generic.List<DropData>();
                GameManager.table.generateTreasure(drops, GameManager.Instance.baseLevel, b.type, b.randomSeed, GameManager.Instance.dropLevel, inventory.orbDropRate);
                return drops.Count(d => d is DropItemData);
            });
            var logged = new System.Collections.Generic.HashSet<string>();
            foreach (var box in boxes)
            {
                // Each box is put 20 units to the right. The player turns right and attacks.
                box.warp(GameManager.player.position + new Vector3(20, 0, 0));
                s.run("key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 1\nkey D up");
                // The battle log is collected after every single wait over 150 waits, so no line
                // is missed, whenever it appears.
                for (int f = 0; f < 150; f++) { s.run("wait 1"); logged.UnionWith(Harness.battleLog()); }
            }
            // Assert.False on a Unity object passes once the object has been destroyed.
            Assert.All(boxes, b => Assert.False(b));   // opened, emptied and gone
            Assert.True(Singleton<SystemManager>.Instance.userData.coins > coins);
            // Picked-up items are capped at the bag's maxCount. For example, 3 items plus 9 held
            // gives 10, not 12, with a maxCount of 10.
            Assert.Equal(System.Math.Min(items + held, inventory.maxCount), inventory.items.Count);
            Assert.Contains(logged, l => l.Contains("コイン"));
            Assert.Contains("Text \"" + inventory.items.Count + "/10", s.run("show Canvas/HUD/Bag"));

            while (!inventory.isFull) inventory.addItem(new WeaponData());
            var sword = new WeaponData { category = WeaponData.Category.Sword };
            GameManager.Instance.createDropItem(sword, GameManager.player.position);
            var screen = s.run("wait 60\nshow Canvas/HUD/CommonMessage");
            // The sword must stay out of the bag, remain as a DropWeapon on the floor, and raise
            // the bag-full message.
            Assert.DoesNotContain(sword, inventory.items);
            Assert.Contains(Object.FindObjectsOfType<DropWeapon>(), d => d.itemData == sword);   // left on the floor
            Assert.Contains("CommonMessage \"持ち物がいっぱい 剣(★)攻撃力 10", screen);
        }

        [Fact]
        public void thePlayerUsesTheStickGuardsDrinksAPotionAndKillsTheKeyHolderForExpAndTheKey()
        {
            var s = startCave(Harness.newSave(), 777);
            var player = GameManager.player;
            var start = player.position;
            // A mouse press at (100, 100) followed by stick (1, 1) drives the on-screen stick
            // toward π/4 (up-right).
            s.run("mouse 100 100\nstick 1 1\nwait 8");   // the on-screen stick held up-right (the wall above lets it slide right)
            Assert.Equal(Mathf.PI / 4, player.moveDirection, 3);
            Assert.True(player.position.x > start.x + 8);
            s.run("stick 0 0\nmouse up\nwait 1");

            // Holding LeftShift puts the player in the Guard state, and releasing it leaves that
            // state.
            s.run("key LeftShift down\nwait 3");
            Assert.True(player.isState(Player.State.Guard));
            s.run("key LeftShift up\nwait 3");

            GameManager.parameter.hp = 3;   // hurt
            // E drinks the one potion, so HP rises above 3 and the HUD shows 0/1.
            var screen = s.run("key E down\nwait 1\nkey E up\nwait 30\nshow Canvas/HUD");
            Assert.True(player.hp > 3);
            Assert.Contains("Portion \"0/1\"", screen);

            var holder = Object.FindObjectsOfType<Enemy>().Single(e => e.hasKey);
            var exp = Singleton<SystemManager>.Instance.exp;
            var logged = new System.Collections.Generic.HashSet<string>();
            // Each round puts the key holder 20 units to the right and swings once, for at most 30
            // rounds. The loop stops as soon as the holder is destroyed.
            for (int i = 0; i < 30 && holder; i++)
            {
                holder.warp(player.position + new Vector3(20, 0, 0));
                s.run("key RightArrow down\nwait 1\nkey RightArrow up\nkey D down\nwait 1\nkey D up");
                for (int f = 0; f < 25; f++) { s.run("wait 1"); logged.UnionWith(Harness.battleLog()); }
            }
            screen = s.run("wait 30\nshow Canvas/HUD");
            Assert.False(holder);
            Assert.True(Singleton<SystemManager>.Instance.exp > exp);
            Assert.True(GameManager.Instance.hasExitKey);
            Assert.Contains("  ExitKey\n", screen);
            Assert.Contains(logged, l => l.EndsWith("Exp"));   // the battle log
        }

        [Fact]
        public void enoughExpRaisesTheLevelAndTheMaxHp()
        {
            var s = startCave(Harness.newSave());
            var player = GameManager.player;
            var maxHP = player.maxHP;
            // getExp(1) is the amount that level 1 needs, so adding exactly that much has to reach
            // level 2.
            player.addExp(GameManager.table.getExp(1));
            var screen = s.run("wait 2\nshow Canvas/HUD/FloorInformation");
            Assert.Equal(2, Singleton<SystemManager>.Instance.level);
            Assert.True(player.maxHP > maxHP);
            Assert.Contains("\"Lv.2 1F\"", screen);
        }

        [Fact]
        public void theHudShowsTheStatusTheMapOpensAndPauseOpensTheInventory()
        {
            var s = startCave(Harness.newSave(), 12345);
            var screen = s.run("show Canvas/HUD");
            // The HUD values of a new player on Cave floor 1, with the seed fixed at 12345.
            foreach (var t in new[] { "FloorInformation \"Lv.1 1F\"", "HP \"15/15\"", "Portion \"1/1\"", "Text \"300\"", "Text \"3/10\"", "MP0" })
                Assert.Contains(t, screen);
            Assert.DoesNotContain("ExitKey", screen);   // no key yet
            Assert.DoesNotContain("BulletTimeGaugeFrame", screen);   // before the Ruin: no bullet time

            // Q opens the map in place of the HUD and pauses the game. A second Q closes the map
            // and unpauses.
            screen = s.run("key Q down\nwait 1\nkey Q up\nwait 2\nshow Canvas");
            Assert.Contains("  Map\n", screen);
            Assert.Contains("RoomPrefab(Clone)", screen);
            Assert.Contains("PlayerIcon", screen);
            Assert.DoesNotContain("  HUD\n", screen);
            Assert.True(GameManager.Instance.isPaused);
            screen = s.run("key Q down\nwait 1\nkey Q up\nwait 2\nshow Canvas");
            Assert.Contains("  HUD\n", screen);
            Assert.False(GameManager.Instance.isPaused);

            // The pause button opens the inventory and keeps the game paused until ExitButton is
            // clicked.
            screen = s.run("click Canvas/HUD/PauseButton\nwait 3\nshow Canvas/Inventory");
            Assert.Contains("ItemSlot(Clone)", screen);   // the bag's items
            Assert.Contains("WepTextA \"10\"", screen);
            Assert.True(GameManager.Instance.isPaused);
            s.run("click Canvas/Inventory/ExitButton\nwait 3");
            Assert.False(GameManager.Instance.isPaused);
        }

        [Fact]
        public void theLastFloorsExitClearsTheDungeonAndTheResultGoesBackToTheVillage()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            // Each floor gets its key flag set and the player placed on that floor's single exit.
            // The 160 waits let the next floor build before the loop goes on.
            for (int floor = 1; floor <= 5; floor++)   // Cave Normal: 5 floors, then NextArea End
            {
                GameManager.Instance.hasExitKey = true;   // each floor's key holder beaten
                GameManager.player.warp(Object.FindObjectsOfType<Exit>().Single().transform.position);
                s.run("wait 160");
            }
            // The 70 waits let the clear lead to the result screen.
            var screen = s.run("wait 70\nshow Canvas");
            Assert.True(GameManager.Instance.isCleared);
            Assert.Contains("Title \"ダンジョン踏破！\"", screen);
            Assert.Contains("村へ戻る", screen);
            // Clearing the dungeon moves MainScenario00_Cave to progress 1, and the cleared run
            // leaves no Suspend.json.
            Assert.True(Singleton<SystemManager>.Instance.scenario.isProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 1));   // the cave's boss opens
            Assert.False(File.Exists(Path.Combine(save, "Suspend.json")));
            s.run("click Canvas/Result/VillageButton\nwait 5");
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void aLearntArtCostsMp()
        {
            // The progress callback learns the SwordArts skill and applies it before the run. The
            // starting weapon A is a sword, as 500 checks.
            var s = startCave(Harness.newSave(), 12345, sm =>
            {
                sm.userData.setSkill(System.Array.FindIndex(MasterTable.skillList, k => k.type == MasterTable.SkillType.SwordArts));
                sm.applySkill();
            });
            var player = GameManager.player;
            Assert.Equal(WeaponData.Category.Sword, InventoryManager.inventory.weapons[0].category);
            var mp = player.mp;
            s.run("key W down\nwait 1\nkey W up");
            // One press of W must cost exactly one Player.MPBlock and enter an arts state, with a
            // state ID at or above ArtsStart.
            Assert.Equal(mp - Player.MPBlock, player.mp);
            Assert.True(player.getCurrentStateID() >= (int)Player.State.ArtsStart);
            // The 90 waits let the art finish before the second try.
            s.run("wait 90");
            // With MP below one block, W must not start an art or spend MP.
            player.mp = 10;   // less than an art's block
            s.run("key W down\nwait 1\nkey W up");
            Assert.True(player.getCurrentStateID() < (int)Player.State.ArtsStart);
            Assert.True(player.mp >= 10);
        }

        [Fact]
        public void aFountainRefillsThePotionHeldToUse()
        {
            var s = startCave(Harness.newSave(), 4);   // world seed 4: Cave's floor 1 has a fountain (StageProfile.AdditionalObjects)
            var player = GameManager.player;
            GameManager.parameter.hp = 3;
            // The potion is drunk first so that the fountain has one to refill.
            s.run("key E down\nwait 1\nkey E up\nwait 5");   // the potion drunk
            Assert.Equal(0, player.portionNum);
            var fountain = Object.FindObjectsOfType<Fountain>().First();
            // The player stands 24 units below the fountain. The prompt appears, and the further
            // 80 waits act as the hold that fills the potion.
            player.warp(fountain.transform.position + new Vector3(0, -24, 0));
            var screen = s.run("wait 30\nshow Canvas/HUD/ItemTextFrame");
            Assert.Contains("長押しで泉の水を汲む", screen);
            screen = s.run("wait 80\nshow Canvas/HUD");
            Assert.Equal(1, player.portionNum);
            Assert.Contains("Portion \"1/1\"", screen);
        }

        [Fact]
        public void aTreasureShrineTakesItsPriceInCoins()
        {
            // The progress callback gives 1000 coins, so the coins spent are 1000 minus what is
            // left.
            var s = startCave(Harness.newSave(), 1, sm => sm.userData.setCoin(1000));   // world seed 1: a shrine on floor 1
            var shrine = Object.FindObjectsOfType<Treasure>().First();
            // Worked example: with a baseLevel of 1, the price is 500 + 200 = 700. The amount
            // spent must then be 700, 350 or 1050.
            var price = 500 + GameManager.Instance.baseLevel * 200;
            GameManager.player.warp(shrine.position + new Vector3(0, -24, 0));
            var screen = s.run("wait 20\nshow Canvas/HUD/ItemTextFrame");
            Assert.Contains("長押しでコインを捧げる", screen);
            s.run("wait 130");
            Assert.Contains(1000 - Singleton<SystemManager>.Instance.userData.coins, new[] { price, price / 2, price * 3 / 2 });   // by the item's rarity
            // After the offering, the shrine must be inactive or disposed.
            Assert.False(shrine.isActive && !shrine.isDisposed);
        }

        [Fact]
        public void theDungeonShopHeldToUseSellsForCoins()
        {
            var s = startCave(Harness.newSave(), 3, sm => sm.userData.setCoin(5000));   // world seed 3: a shop on floor 1
            var shop = Object.FindObjectsOfType<Shop>().First();
            GameManager.player.warp(shop.transform.position + new Vector3(0, -24, 0));
            // Standing 24 units below the shop for 100 waits opens its store window and pauses the
            // game.
            var screen = s.run("wait 100\nshow Canvas/Shop/StoreWindow");
            Assert.True(GameManager.Instance.isPaused);
            Assert.Contains("Item(Clone)", screen);
            var items = InventoryManager.inventory.items.Count;
            // Buys the store's first item through the confirm dialog. Coins must drop from 5000
            // and the bag must grow by one.
            s.run("click Canvas/Shop/StoreWindow/Store/Item(Clone)\nclick Canvas/Shop/ExecuteButton\nwait 21\nclick Canvas/Shop/BuyWindow/ButtonYes\nwait 2");
            Assert.True(Singleton<SystemManager>.Instance.userData.coins < 5000);
            Assert.Equal(items + 1, InventoryManager.inventory.items.Count);
            screen = s.run("click Canvas/Shop/ExitButton\nwait 2\nshow Canvas");
            Assert.False(GameManager.Instance.isPaused);
            Assert.Contains("  HUD\n", screen);
        }

        [Fact]
        public void eachWeaponCategoryHitsAWeaponSkillWorksOnHitAndGuardingJustInTimeIsAJustGuard()
        {
            var s = startCave(Harness.newSave(), 777);
            var player = GameManager.player;
            var inventory = InventoryManager.inventory;
            // The weapon is added to the bag before it goes into slot A, so it is also an item in
            // the bag.
            void equip(WeaponData w) { inventory.addItem(w); inventory.weapons[0] = w; }   // as the inventory's equip slot does
            s.run("key RightArrow down\nwait 2\nkey RightArrow up\nwait 1");   // facing right
            // For each of the ten categories, a level 1 Common weapon is equipped and an enemy is
            // put 30 units to the right. The test then waits 40 after one swing.
            foreach (var c in new[] { WeaponData.Category.Sword, WeaponData.Category.Spear, WeaponData.Category.Dagger,
                WeaponData.Category.Whip, WeaponData.Category.Bow, WeaponData.Category.Hammer, WeaponData.Category.FireRune,
                WeaponData.Category.ThunderRune, WeaponData.Category.IceRune, WeaponData.Category.Boomerang })
            {
                equip(GameManager.table.createWeapon(c, 1, ItemData.Rarity.Common));
                var enemy = Object.FindObjectsOfType<Enemy>().First();
                enemy.warp(player.position + new Vector3(30, 0, 0));
                var hp = enemy.hp;
                s.run("key D down\nwait 1\nkey D up\nwait 40");
                // An enemy destroyed by the hit counts as a hit as well.
                Assert.True(!enemy || enemy.hp < hp, c.ToString());   // the arrow, the runes' shots and the boomerang too (Player.json Bullets)
            }

            var absorb = GameManager.table.createWeapon(WeaponData.Category.Sword, 1, ItemData.Rarity.Common);
            // A sword with only the Absorb skill. The swing at HP 5 must restore some HP.
            absorb.skills = WeaponData.Skills.Absorb;
            equip(absorb);
            GameManager.parameter.hp = 5;
            var target = Object.FindObjectsOfType<Enemy>().First();
            target.warp(player.position + new Vector3(30, 0, 0));
            s.run("key D down\nwait 1\nkey D up\nwait 5");
            Assert.True(player.hp > 5);   // the hit gave back life

            var justGuard = false;
            // A slime is placed 16 units away and guard is held, checking each single wait for up
            // to 10 waits. This repeats for up to 40 tries until the timing gives a JustGuard.
            for (int i = 0; i < 40 && !justGuard; i++)   // guard pressed just before the slime's touch
            {
                Object.FindObjectsOfType<Enemy>().First().warp(player.position + new Vector3(16, 0, 0));
                s.run("key LeftShift down");
                for (int k = 0; k < 10 && !justGuard; k++) { s.run("wait 1"); justGuard = player.isState(Player.State.JustGuard); }
                s.run("key LeftShift up\nwait 12");
            }
            Assert.True(justGuard);
        }

        [Fact]
        public void theInventoryFromPauseEquipsSwapsSortsInspectsLocksAndDiscards()
        {
            var s = startCave(Harness.newSave(), 12345);
            var inventory = InventoryManager.inventory;
            // A level 3 Rare spear, whose attack the slot shows as 20. As the fourth item it is
            // ItemSlot(Clone)#4.
            var spear = GameManager.table.createWeapon(WeaponData.Category.Spear, 3, ItemData.Rarity.Rare);
            inventory.addItem(spear);   // picked up: the bag holds the sword, the bow, the armour and the spear
            const string bag = "Canvas/Inventory/", slot = bag + "ScrollViewContent/ItemSlot(Clone)#";
            string attacks(string screen) => string.Join(",", screen.Split('\n').Where(l => l.Contains("WepTextA")).Select(l => l.Trim()));
            // Clicking a bag slot and then Equipment0 puts that item into weapon A.
            var screen = s.run("click Canvas/HUD/PauseButton\nwait 3\nclick " + slot + "4\nwait 1\nclick " + bag + "Equipment0\nwait 1\nshow " + bag + "Equipment0");
            Assert.Same(spear, inventory.weapons[0]);   // the spear into weapon A
            Assert.Contains("WepTextA \"20\"", screen);
            // Clicking Equipment0 and then Equipment1 swaps weapons A and B.
            s.run("click " + bag + "Equipment0\nwait 1\nclick " + bag + "Equipment1\nwait 1");
            Assert.Same(spear, inventory.weapons[1]);   // A and B swapped
            Assert.Equal(WeaponData.Category.Bow, inventory.weapons[0].category);

            // The attack texts in bag order before the sort are 10, 9, 5, 20. After SortPower they
            // become 10, 20, 9, 5.
            Assert.Equal("WepTextA \"10\",WepTextA \"9\",WepTextA \"5\",WepTextA \"20\"", attacks(s.run("show " + bag + "ScrollViewContent")));
            screen = s.run("click " + bag + "SortPower\nwait 1\nshow " + bag + "ScrollViewContent");
            Assert.Equal("WepTextA \"10\",WepTextA \"20\",WepTextA \"9\",WepTextA \"5\"", attacks(screen));   // ItemData.power, strongest first

            // Slot #1 after the sort is the sword, with attack 10 and enhancement 0 of 5.
            screen = s.run("click " + slot + "1\nwait 1\nshow " + bag + "ItemInfoWindow");   // the sword
            foreach (var t in new[] { "TextLeft \"剣\"", "TextLeft \"攻撃力\"", "TextRight \"10\"", "TextLeft \"強化\"", "TextRight \"(0/5)\"" })
                Assert.Contains(t, screen);
            var sword = inventory.items[0];
            // Once the item is locked, the trash button cannot be clicked, so the sword stays in
            // the bag.
            screen = s.run("click " + bag + "LockButton\nwait 1\nclick " + bag + "TrushBoxButton\nwait 1");
            Assert.True(sword.isLocked);
            Assert.Contains("TrushBoxButton: not clickable", screen);   // a locked item stays
            Assert.Contains(sword, inventory.items);

            var armour = inventory.armor;
            // After the sort the armour is in slot #4. Discarding it removes it from the bag and
            // from the armour slot, which leaves 3 items.
            screen = s.run("click " + slot + "4\nwait 1\nshow " + bag + "ItemInfoWindow");   // the armour, last after the sort
            foreach (var t in new[] { "TextLeft \"鎧\"", "TextLeft \"防御力\"", "TextLeft \"魔力\"", "TextLeft \"移動速度\"" })
                Assert.Contains(t, screen);
            s.run("click " + bag + "TrushBoxButton\nwait 1");
            Assert.DoesNotContain(armour, inventory.items);
            Assert.Null(inventory.armor);   // discarding it took it off
            Assert.Equal(3, inventory.count);
        }

        [Fact]
        public void anEnemysAttackCutsTheGrassAndAHitHealTreeDropsHeals()
        {
            var s = startCave(Harness.newSave(), 2);   // world seed 2: grass (Cave's Ground.Ornament) and a heal tree on floor 1
            var player = GameManager.player;
            // Takes the first room whose CharacterMap holds at least one reapable tile, and the
            // first such tile in it.
            var room = Object.FindObjectsOfType<AStarController>().First(a => a.CharacterMap != null && grass(a) > 0);
            var tuft = room.CharacterMap.cellBounds.allPositionsWithin.First(p => room.CharacterMap.GetTile<CustomTile>(p)?.isReapable == true);
            var before = grass(room);
            // The player stands 16 units right of the tuft, so the slime's attacks aimed at the
            // player land on the grass.
            player.warp(room.tileToWorldCharacter(tuft) + new Vector3(16, 0, 0));
            var slime = Object.FindObjectsOfType<Enemy>().First();
            // The slime is put back on the tuft every 30 waits, for at most 20 tries, until some
            // tuft is gone.
            for (int i = 0; i < 20 && grass(room) == before; i++) { slime.warp(room.tileToWorldCharacter(tuft)); s.run("wait 30"); }
            Assert.True(grass(room) < before);   // the slime's swing reaped the tufts around it (AStarController.reaping)

            var tree = Object.FindObjectsOfType<HealTree>().Single();
            GameManager.parameter.hp = 3;
            // The player is placed 20 units left of the tree, faces right and swings once. The
            // tree must fall, and the dropped heals must raise HP above 3.
            player.warp(tree.position + new Vector3(-20, 0, 0));
            s.run("key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 1\nkey D up\nwait 60");
            Assert.False(tree);           // felled by one hit
            Assert.True(player.hp > 3);   // its heals picked up
        }

        /// <summary>
        /// Counts the reapable tiles across the room's CharacterMap bounds. Empty cells give null
        /// and do not count.
        /// </summary>
        static int grass(AStarController room) =>
            room.CharacterMap.cellBounds.allPositionsWithin.Count(p => room.CharacterMap.GetTile<CustomTile>(p)?.isReapable == true);

        [Fact]
        public void onceTheRuinIsClearedJustGuardsFillTheGaugeAndBulletTimeSlowsTheEnemies()
        {
            // With the Ruin scenario flag set through the progress callback, the HUD shows the
            // bullet-time gauge from the start.
            var s = startCave(Harness.newSave(), 777, sm => sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin));
            var player = GameManager.player;
            Assert.Contains("BulletTimeGaugeFrame", s.run("show Canvas/HUD"));
            // Each round places a slime 16 units away and holds guard until JustGuard or 10 waits
            // pass. The loop runs for at most 100 rounds until bullet time starts.
            for (int i = 0; i < 100 && !player.isBulletTime; i++)   // just guards (30 each) against a slime
            {
                Object.FindObjectsOfType<Enemy>().First().warp(player.position + new Vector3(16, 0, 0));
                s.run("key LeftShift down");
                for (int k = 0; k < 10 && !player.isState(Player.State.JustGuard); k++) s.run("wait 1");
                s.run("key LeftShift up\nwait 12");
            }
            Assert.True(player.isBulletTime);
            Assert.Equal(0.2f, DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK), 3);   // the enemies at a fifth of the speed
            // Right after bullet time starts, the gauge image is more than half full. Over the
            // next 200 waits it runs out and bullet time ends.
            Assert.True(Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(g => g.name == "BulletTimeGauge").fillAmount > 0.5f);
            s.run("wait 200");   // the gauge runs down
            Assert.False(player.isBulletTime);
        }
    }
}
