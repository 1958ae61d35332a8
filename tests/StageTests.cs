// The dungeons' stages (Resources/Stages/<Dungeon>/<Dungeon><variation>.json and its _<Difficulty> profile) from the program's
// start: every step that the stage select offers starts a floor, the wall traps stand in their room's wall, the castle's
// delayed bomb and the volcano gate's mid-boss.
using System.Linq;
using app;
using app.manager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StageTests
    {
        /// <summary>
        /// Column 0 of each of the 9 rows holds the scenario flag that opens that dungeon.
        /// </summary>
        static readonly Scenario.ScenarioFlag[] dungeons = Enumerable.Range(0, 9).Select(r => MasterTable.settings[r, 0].activeSenario).ToArray();

        // A save with every dungeon and difficulty opened; the forest's other side ("ダンジョン(裏)", the Normal tab's third
        // element) is played to its exit, which leads to the forest's boss. Then each dungeon step of MasterTable.settings (the
        // stage select's rows, every second element is a boss) is started as its element's click starts it
        // (GUIStageSelectElement.onGameStarted), and its first floor is looked at.
        [Fact]
        public void everyDungeonStepOfTheStageSelectStartsAFloorOfItsOwnData()
        {
            var save = Village.newPlayer(sm =>
            {
                // Each flag, plus MainSenarioEnd, is added with progress 10, which opens every
                // dungeon and difficulty.
                foreach (var f in dungeons.Append(Scenario.ScenarioFlag.MainSenarioEnd)) { sm.scenario.addSenario(f); sm.scenario.setProgress(f, 10); }
                // The floor text below reads "Lv.50" at this level.
                sm.userData.level = 50;
            });
            var s = new Host.Session(save);
            const string select = "BaseManager/StageSelect";
            // "#3" picks the Normal tab's third element.
            var screen = s.run(Village.enter + Village.walkAndSubmit("Down", 44) + $"click {select}/Stage1\nwait 1\nclick {select}/Window/Normal\nwait 1\n" +
                $"show {select}/Window/Content/Element(Clone)#3\nclick {select}/Window/Content/Element(Clone)#3");
            SystemManager.Instance.gameSeed = 12345;   // the world seed that the click drew, fixed before MainScene is built
            // The free random is fixed as well. With both seeds set, the same floor and its single
            // Exit are generated on every run.
            AppRandom.freeRandom = new System.Random(12345);
            screen += s.run("wait 5\nshow Canvas/HUD/FloorInformation");
            Assert.Contains("PlaceName \"ダンジョン(裏)\"", screen);
            Assert.Contains("FloorInformation \"Lv.50 1F\"", screen);
            Assert.DoesNotContain("Exception", screen);
            var setting = SystemManager.Instance.setting;
            Assert.Equal((GameDef.StageName.Forest, 1), (setting.stageName, setting.stageVariation));
            GameManager.Instance.hasExitKey = true;   // the floor's key holder beaten, and the exit's room
            var exit = Object.FindObjectsOfType<Exit>().Single().transform.position;
            // The exit's room is emptied first, so no enemy hurts the player during the 160-frame
            // wait.
            clearRoom(s, exit);
            GameManager.player.warp(exit);
            Assert.DoesNotContain("Exception", s.run("wait 160"));
            Assert.Equal("ForestBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            for (int row = 0; row < dungeons.Length; row++)
            {
                // Only even columns are visited. The odd ones are the bosses, which are not
                // dungeon steps.
                for (int i = 0; i < MasterTable.settings.GetLength(1); i += 2)
                {
                    setting = MasterTable.settings[row, i];
                    var step = setting.stageName + " " + setting.stageVariation + " " + setting.difficulty;
                    // These are the same two calls the element's click makes: setupStage, then
                    // startGame with the step's boss level.
                    SystemManager.Instance.setupStage(setting);
                    SystemManager.Instance.startGame(setting.bossLevel);
                    screen = s.run("wait 3");
                    // The step's name is the failure message, so a failing row says which stage,
                    // variation and difficulty broke.
                    Assert.True(!screen.Contains("Exception") && !screen.Contains("failed"), step + "\n" + screen);
                    Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                    Assert.Equal(1, GameManager.floor);
                    Assert.Single(Object.FindObjectsOfType<Exit>());
                    Assert.NotNull(GameManager.player);
                    Assert.Contains(Object.FindObjectsOfType<Enemy>(), e => !e.isTrap);
                    // the other side is one floor to the boss, the rest are five floors to the dungeon's end (as the cave's)
                    var chip = GameManager.Instance.chipInfo;
                    // Variation 1 is one floor to the next StageName. For example, Forest 1 leads
                    // to the ForestBoss scene seen above. Every other variation has 5 floors and
                    // "End".
                    Assert.Equal(setting.stageVariation == 1 ? 1 : 5, GameManager.Instance.maxFloor);
                    Assert.Equal(setting.stageVariation == 1 ? (setting.stageName + 1).ToString() : "End", chip.NextArea.ToString());
                    // The floor's level may exceed the recommended level by 0 to 2.
                    Assert.InRange(GameManager.Instance.baseLevel, setting.recommendedLevel, setting.recommendedLevel + 2);   // the step's level
                }
            }
        }

        // The other enemies of the room around `position` are gone (beaten), the traps stay.
        static void clearRoom(Host.Session s, Vector3 position, Enemy keep = null)
        {
            // `keep` spares one enemy of the room. Traps are never removed.
            var room = GameManager.Instance.stagegenerator.getRoom(position);
            foreach (var e in Object.FindObjectsOfType<Enemy>().Where(e => e != keep && !e.isTrap && GameManager.Instance.stagegenerator.getRoom(e.position) == room))
                Object.Destroy(e.gameObject);
            // Object.Destroy takes effect at the frame's end, so one frame passes before the room
            // is used.
            s.run("wait 1");
        }

        // Ruin: an arrow trap (MapChipResource.TrapType Wall) is a solid cell of its room's wall, facing in, and its arrow flies
        // across the room's floor to the player.
        [Fact]
        public void aRuinArrowTrapShootsFromItsRoomsWallIntoTheRoom()
        {
            var s = EnemyTests.startDungeon(3);
            var gen = GameManager.Instance.stagegenerator;
            foreach (var t in Object.FindObjectsOfType<TrapArrow>())   // each trap: a solid cell of the wall, the room's floor before it
            {
                // moveDirection is in radians and 32 is one cell. For example, direction 0 gives
                // (32, 0, 0).
                var a = new Vector3(Mathf.Cos(t.moveDirection), Mathf.Sin(t.moveDirection), 0) * 32;   // a cell ahead
                var map = gen.getAster(t.position);
                // The trap's own cell is not walkable, the cell behind it is wall, and the cells
                // one and three ahead are floor.
                Assert.False(map.isSafe(t.position));
                Assert.True(gen.isWall(t.position - a));
                Assert.True(map.isSafe(t.position + a) && map.isSafe(t.position + a * 3));
            }
            var trap = Object.FindObjectsOfType<TrapArrow>().First();
            var ahead = new Vector3(Mathf.Cos(trap.moveDirection), Mathf.Sin(trap.moveDirection), 0) * 32;

            clearRoom(s, trap.position + ahead);
            var player = GameManager.player;
            // The player stands three cells in front of the trap, in the arrow's line.
            player.warp(trap.position + ahead * 3);
            int hp = player.hp;
            bool shot = false;
            // The loop stops as soon as HP drops, and after at most 200 frames.
            for (int f = 0; f < 200 && player.hp == hp; f++)
            {
                var screen = s.run("wait 1");
                Assert.DoesNotContain("Exception", screen);
                // Kept across frames, since the arrow may be gone by the frame in which HP drops.
                shot |= Object.FindObjectsOfType<app.bullet.BulletStraight>().Any(b => b.owner == trap);
            }
            Assert.True(shot);
            Assert.True(player.hp < hp);
        }

        // Castle: the AttackerSubR leaves a bomb (BulletDelayExplosion) that blows up a second later and hurts who stands there.
        [Fact]
        public void anAttackerSubRsDelayedBombExplodesAndHurtsThePlayer()
        {
            var s = EnemyTests.startDungeon(6);
            var sub = Object.FindObjectsOfType<EnemyAttackerSubR>().First();
            clearRoom(s, sub.position, sub);
            var player = GameManager.player;
            GameManager.parameter.maxHP = GameManager.parameter.hp = 9999;   // a test's shortcut: a Lv1 player outlasts the Lv30 castle's blows
            var room = GameManager.Instance.stagegenerator.getRoom(sub.position);
            // The safe cell whose distance to the sub is closest to 40.
            player.warp(room.safeArea.OrderBy(p => System.Math.Abs((p - sub.position).magnitude - 40)).First());
            app.bullet.BulletDelayExplosion bomb = null;
            for (int f = 0; f < 600 && bomb == null; f++)
            {
                s.run("wait 1");
                // Only a bomb that is active in the hierarchy counts.
                bomb = Object.FindObjectsOfType<app.bullet.BulletDelayExplosion>().FirstOrDefault(b => b.owner == sub && b.gameObject.activeInHierarchy);
            }
            Assert.NotNull(bomb);
            // The sub is moved 2000 up.
            sub.warp(player.position + new Vector3(0, 2000, 0));   // out of the way: only the bomb may hurt
            player.warp(bomb.position);
            int hp = player.hp;
            // The 70 frames cover the bomb's delay before it blows up.
            var screen = s.run("wait 70");
            Assert.DoesNotContain("Exception", screen);
            Assert.True(player.hp < hp);
        }

        // Volcano: the gate ("警告 強敵", StageProfile.AdditionalObjects) held to use calls its Ogre, at the floor's level and strong;
        // beaten, it counts as a strong enemy and leaves a treasure box.
        [Fact]
        public void theVolcanoGatesOgreComesAtTheFloorsLevelAsAMidBoss()
        {
            var s = EnemyTests.startDungeon(5, 3);   // world seed 3: a second Ogre on the gate's floor
            var gate = Object.FindObjectsOfType<EnemyGate>().First();
            clearRoom(s, gate.position);
            // The Ogres already on the floor, so the called one is the one missing from this list.
            var ogres = Object.FindObjectsOfType<EnemyOgre>().ToList();
            var player = GameManager.player;
            // The player stands 24 below the gate.
            player.warp(gate.position + new Vector3(0, -24, 0));
            var screen = s.run("wait 20\nshow Canvas/HUD/ItemTextFrame");
            Assert.Contains("警告 強敵", screen);
            s.run("wait 160");
            var ogre = Object.FindObjectsOfType<EnemyOgre>().Single(e => !ogres.Contains(e));
            // A destroyed Unity object compares as false, so this shows the gate is gone once
            // used.
            Assert.False(gate);
            Assert.Equal(GameManager.Instance.baseLevel, ogre.level);
            // The comparison is with a floor Ogre that holds no key.
            Assert.Equal(ogres.First(e => !e.hasKey).maxHP, ogre.maxHP);   // as strong as the floor's own
            Assert.True(ogre.isStrong);

            GameManager.parameter.maxHP = GameManager.parameter.hp = 9999;   // a test's shortcut: the player outlasts it, the ogre is at its last point
            // hp is set through reflection on Character, which leaves one strike to finish the
            // ogre.
            typeof(Character).GetProperty("hp").SetValue(ogre, 1);
            var kills = GameManager.inventory.sEnemykillCount;
            var boxes = Object.FindObjectsOfType<TreasureBox>().ToList();
            // At most 10 strikes; the loop stops when the ogre is dead.
            for (int i = 0; i < 10 && !ogre.isDead; i++) EnemyTests.strike(s, ogre);
            screen = s.run("wait 150");
            Assert.DoesNotContain("Exception", screen);
            Assert.Equal(kills + 1, GameManager.inventory.sEnemykillCount);
            Assert.Contains(Object.FindObjectsOfType<TreasureBox>(), b => !boxes.Contains(b));   // its box (EnemyOgre.finishDie)
        }
    }
}
