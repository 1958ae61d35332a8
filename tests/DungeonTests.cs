using System.IO;
using System.Linq;
using app;
using app.manager;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Tests
{
    public class DungeonTests
    {
        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";

        // From the program's start to floor 1 of the first dungeon (Cave, Normal = stage settings row 0). Until the village
        // (Base) is in, the test makes the stage select's call (GUIStageSelectElement.onGameStarted) and the village
        // GameManager's resetPlayerParameter (Mode Base does it when the village starts) itself.
        static Host.Session startCave(string save, int seed = 0)
        {
            var s = new Host.Session(save);
            s.run(firstLaunch);
            var setting = MasterTable.settings[0, 0];
            Singleton<SystemManager>.Instance.setupStage(setting);
            Singleton<SystemManager>.Instance.startGame(setting.bossLevel);
            if (seed != 0) Singleton<SystemManager>.Instance.gameSeed = seed;
            s.run("wait 3");
            GameManager.Instance.resetPlayerParameter();
            s.run("wait 2");
            return s;
        }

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
            Assert.InRange(Object.FindObjectsOfType<TreasureBox>().Count(b => b.transform.parent == GameManager.temp && b.gameObject.activeInHierarchy), 3, 6);
            Assert.NotNull(GameManager.player);
        }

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
            Assert.Equal(a, floorPrint());
            startCave(Harness.newSave(), 777);
            Assert.NotEqual(a, floorPrint());
        }

        [Fact]
        public void thePlayerMovesWallsStopItAndAnAttackHurtsAnEnemy()
        {
            var s = startCave(Harness.newSave(), 12345);
            var player = GameManager.player;
            var start = player.transform.position;
            s.run("key RightArrow down\nwait 10\nkey RightArrow up\nwait 1");
            Assert.True(player.transform.position.x > start.x + 10);
            s.run("key UpArrow down\nwait 200");
            var stopped = player.transform.position;
            s.run("wait 20\nkey UpArrow up\nwait 1");
            Assert.Equal(stopped.y, player.transform.position.y, 1);   // the wall above holds it
            Assert.False(GameManager.Instance.stagegenerator.isWall(player.position));

            var enemy = Object.FindObjectsOfType<Enemy>().First();
            enemy.warp(player.position + new Vector3(20, 0, 0));
            var hp = enemy.hp;
            s.run("key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 1\nkey D up\nwait 10");
            Assert.True(enemy.hp < hp);
        }

        [Fact]
        public void theExitWithTheKeyLeadsToTheNextFloorAndSavesTheRun()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            var exit = Object.FindObjectsOfType<Exit>().Single();
            GameManager.player.warp(exit.transform.position);
            s.run("wait 200");
            Assert.Equal(1, GameManager.floor);   // no key: the gate does nothing
            File.Delete(Path.Combine(save, "Suspend.json"));   // written at the floor's start; the next autosave is 15 min away
            GameManager.Instance.hasExitKey = true;   // the key holder's key, picked up (ExitKey.onPickup)
            s.run("wait 160");
            Assert.Equal(2, GameManager.floor);
            Assert.True(File.Exists(Path.Combine(save, "Suspend.json")));
            Assert.NotNull(GameManager.player);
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
            var floor2 = floorPrint();

            var screen = Harness.run("wait 5\nclick GUITitle/StartButton\nwait 21\nshow GUITitle/MBSuspend\nclick GUITitle/MBSuspend/ButtonYes\nwait 5", save);
            Assert.Contains("MBSuspend", screen);
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(2, GameManager.floor);
            Assert.Equal(floor2.Split('|')[0], floorPrint().Split('|')[0]);   // the same world seed: the same floor
            Assert.True(GameManager.player.hp > 0);
        }

        [Fact]
        public void dyingOffersTheContinueThenTheResultRetriesTheDungeon()
        {
            var save = Harness.newSave();
            var s = startCave(save, 12345);
            GameManager.parameter.hp = 1;   // worn down to the last point
            foreach (var e in Object.FindObjectsOfType<Enemy>()) e.warp(GameManager.player.position + new Vector3(16, 0, 0));
            for (int i = 0; i < 20 && !GameManager.Instance.isGameOver; i++) s.run("wait 30");
            var screen = s.run("wait 21\nshow Canvas\nclick Canvas/MBContinuePanel/MBContinue/ButtonYes\nwait 2");
            Assert.Contains("力尽きた…復活しますか？", screen);
            Assert.Contains("広告を見て復活", screen);   // unpaid: the rewarded video
            Assert.Equal(new[] { "PlayerRelive" }, AndroidJavaObject.rewardVideosShown);
            Assert.False(File.Exists(Path.Combine(save, "Suspend.json")));   // a game over is not resumed

            screen = s.run("click Canvas/MBContinuePanel/MBContinue/ButtonNo\nwait 70\nshow Canvas");
            Assert.Contains("ゲームオーバー", screen);
            Assert.Contains("もう一度挑戦", screen);
            Assert.DoesNotContain("HUD", screen);
            s.run("click Canvas/Result/ButtonRetry\nwait 5");
            Assert.Equal(1, GameManager.floor);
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
            var boxes = Object.FindObjectsOfType<TreasureBox>().Where(b => b.gameObject.activeInHierarchy).ToList();
            var screen = "";
            foreach (var box in boxes)
            {
                box.warp(GameManager.player.position + new Vector3(20, 0, 0));
                s.run("key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 1\nkey D up\nwait 150");
                screen += s.run("show Canvas/HUD/BattleLog");
            }
            Assert.All(boxes, b => Assert.False(b));   // opened, emptied and gone
            Assert.True(Singleton<SystemManager>.Instance.userData.coins > coins);
            Assert.True(inventory.items.Count > items);
            Assert.Contains("コイン", screen);
            Assert.Contains("Text \"" + inventory.items.Count + "/10", s.run("show Canvas/HUD/Bag"));

            while (!inventory.isFull) inventory.addItem(new WeaponData());
            var sword = new WeaponData { category = WeaponData.Category.Sword };
            GameManager.Instance.createDropItem(sword, GameManager.player.position);
            screen = s.run("wait 60\nshow Canvas/HUD/CommonMessage");
            Assert.DoesNotContain(sword, inventory.items);
            Assert.Contains(Object.FindObjectsOfType<DropWeapon>(), d => d.itemData == sword);   // left on the floor
            Assert.Contains("CommonMessage \"持ち物がいっぱい 剣(★)攻撃力 10", screen);
        }
    }
}
