using System.Linq;
using app;
using app.manager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EnemyTests
    {
        // From the program's start to floor 1 of dungeon `row` (MasterTable.settings, its Normal): a new player with that
        // dungeon opened, the village, its stage select (Stage<row>, the first element). The seed replaces the world seed
        // that the stage select drew, and seeds the enemies' free choices, before MainScene is built.
        internal static Host.Session startDungeon(int row, int seed = 12345)
        {
            // The scenario flag of the dungeon's Normal setting, which the new player gets unless
            // the row is 0.
            var flag = MasterTable.settings[row, 0].activeSenario;
            // Row 0 is passed null, so it adds no scenario; every other row adds its flag before
            // the save is written.
            var save = Village.newPlayer(row == 0 ? null : sm => sm.scenario.addSenario(flag));
            var s = new Host.Session(save);
            s.run(Village.enter + Village.walkAndSubmit("Down", 44) + $"click BaseManager/StageSelect/Stage{row}\nwait 1\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)");
            // Set after the clicks and before the next wait. The stage select has already drawn
            // its world seed, and MainScene is built during the wait, so the floor comes from
            // `seed`.
            Singleton<SystemManager>.Instance.gameSeed = seed;
            AppRandom.freeRandom = new System.Random(seed);
            s.run("wait 5");
            // This checks that the clicks reached the intended dungeon before any test relies on
            // its floor.
            Assert.Equal(MasterTable.settings[row, 0].stageName, Singleton<SystemManager>.Instance.setting.stageName);
            return s;
        }

        // The player walks into the room of `e` (where the floor generator put it), on its row about `distance` from it;
        // the rest of the room is already beaten.
        static void enterRoomOf(Host.Session s, Enemy e, float distance)
        {
            var room = GameManager.Instance.stagegenerator.getRoom(e.position);
            foreach (var other in Object.FindObjectsOfType<Enemy>().Where(o => o != e && GameManager.Instance.stagegenerator.getRoom(o.position) == room))
                Object.Destroy(other.gameObject);
            // Unity destroys objects at the end of the frame, so this frame passes before the
            // player is placed.
            s.run("wait 1");
            // A row offset weighs ten times a distance error. A cell on the enemy's row that is 30
            // off `distance` scores 30, and beats a cell 4 rows off at the exact distance, which
            // scores 40.
            GameManager.player.warp(room.safeArea.OrderBy(p => System.Math.Abs(p.y - e.position.y) * 10 + System.Math.Abs((p - e.position).magnitude - distance)).First());
        }

        // One frame at a time until `done` or `frames` ran out; returns the enemy states seen (Enemy.State ids).
        static int[] runUntil(Host.Session s, Enemy e, System.Func<bool> done, int frames = 600)
        {
            var seen = new System.Collections.Generic.List<int>();
            // `done` is checked before each frame, so if it already holds, no frame runs and the
            // result is empty.
            for (int i = 0; i < frames && !done(); i++)
            {
                s.run("wait 1");
                // A destroyed enemy compares equal to null in Unity, so recording stops once it
                // dies. Each state is kept once, in the order of its first appearance.
                if (e != null && !seen.Contains(e.getCurrentStateID())) seen.Add(e.getCurrentStateID());
            }
            return seen.ToArray();
        }

        static bool carries(Enemy e)
        {
            var drops = new System.Collections.Generic.List<DropData>();
            GameManager.table.generateTreasureEnemy(drops, e.level, e.randomSeed, GameManager.Instance.dropLevel, e.Resource.UniqueDrop, false,
                InventoryManager.inventory.orbDropRate);
            // Any entry the table fills in for this enemy's level and seed counts as carrying.
            return drops.Count > 0;
        }

        // The player strikes (D) from the left of `e`, then 12 frames pass (`eachFrame` runs after each).
        internal static void strike(Host.Session s, Enemy e, System.Action eachFrame = null)
        {
            // Placed 20 units to its left, then a one-frame tap of RightArrow turns the player
            // towards the enemy before D.
            GameManager.player.warp(e.position - new Vector3(20, 0, 0));
            s.run("key RightArrow down\nwait 1\nkey RightArrow up\nkey D down\nwait 1\nkey D up");
            for (int f = 0; f < 12; f++) { s.run("wait 1"); eachFrame?.Invoke(); }
        }

        [Fact]
        public void aSlimeFindsChasesAndHitsThePlayerThenTakesBlowsDiesAndDrops()
        {
            var s = startDungeon(0);
            var player = GameManager.player;
            // A slime that carries something (the item seed changes every new game, so the test asks the table what each carries).
            var slime = Object.FindObjectsOfType<EnemySlime>().First(e => !e.hasKey && carries(e));
            enterRoomOf(s, slime, 100);
            int hp = player.hp;
            var seen = runUntil(s, slime, () => player.hp < hp);
            Assert.True(player.hp < hp);   // its tackle hurt the player
            // Each entry is the first index of that state, or -1 if it never showed.
            var order = new[] { Enemy.State.Run, Enemy.State.AttackWait, Enemy.State.Attack }.Select(x => System.Array.IndexOf(seen, (int)x)).ToArray();
            // Run must be present and each later state must first appear after the one before, so
            // all three are present.
            Assert.True(order[0] >= 0 && order[0] < order[1] && order[1] < order[2], string.Join(",", seen));   // found it, chased, wound up, attacked

            // Only drop items that appear after this snapshot count as the slime's drop.
            var before = Object.FindObjectsOfType<DropItem>().ToHashSet();
            int kills = GameManager.inventory.killCount;
            var at = slime.position; int ehp = slime.hp;
            strike(s, slime);
            Assert.True(slime.hp < ehp);
            // Compared at 0 decimal places, so a shift under about half a unit can read as equal.
            Assert.NotEqual(at.x, slime.position.x, 0);   // knocked back
            bool dropped = false;
            var logged = new System.Collections.Generic.HashSet<string>();
            // The loop stops once the slime is destroyed, because Unity's null check holds for it
            // then.
            for (int i = 0; i < 10 && slime != null; i++)
                strike(s, slime, () => { dropped |= Object.FindObjectsOfType<DropItem>().Any(d => !before.Contains(d)); logged.UnionWith(Harness.battleLog()); });
            Assert.True(slime == null);   // died and went
            Assert.Equal(kills + 1, GameManager.inventory.killCount);
            Assert.True(dropped);   // what it carried (coins, a potion...) lay on the floor
            Assert.Contains(logged, l => l.EndsWith("Exp"));   // the battle log: the experience it gave
        }
    
        // Ruin: a golem beside the player punches (AttackBStart .. AttackBEnd), then waits its attack interval before the next.
        [Fact]
        public void aGolemWaitsItsIntervalAfterAPunch()
        {
            var s = startDungeon(3);
            var golem = Object.FindObjectsOfType<EnemyGolem>().First(e => !e.hasKey);
            enterRoomOf(s, golem, 40);
            GameManager.parameter.maxHP = GameManager.parameter.hp = 9999;   // a test's shortcut: the player outlasts the punches
            var states = new System.Collections.Generic.List<int>();
            // All 600 frames are recorded without a stop condition. The golem has to stay alive
            // for its state to be read.
            for (int i = 0; i < 600; i++) { s.run("wait 1"); states.Add(golem.getCurrentStateID()); }
            // These literal ids have to match the golem's state ids.
            const int attackStart = 2, attackBStart = 5, attackBEnd = 7;
            // This is the first frame after the golem's first AttackBEnd run. If AttackBEnd never
            // shows, IndexOf gives -1 and FindIndex throws.
            int waiting = states.FindIndex(states.IndexOf(attackBEnd), x => x != attackBEnd);
            Assert.True(waiting > 0, string.Join(",", states));
            int next = states.FindIndex(waiting, x => x == attackStart || x == attackBStart);
            // With AttackTiming 60, the next attack may start no sooner than 59 frames after
            // `waiting`. If no attack follows, `next` is -1 and the assertion fails.
            Assert.True(next - waiting >= golem.param.AttackTiming - 1, string.Join(",", states));
        }

        [Fact]
        public void theKeyHolderLeavesTheExitKeyWhenItDies()
        {
            var s = startDungeon(0);
            // Single requires exactly one key holder on the floor.
            var holder = Object.FindObjectsOfType<Enemy>().Single(e => e.hasKey);
            Assert.False(GameManager.Instance.hasExitKey);
            var logged = new System.Collections.Generic.HashSet<string>();
            // `strike` warps the player beside the holder, so the holder can be anywhere on the
            // floor.
            for (int i = 0; i < 10 && holder != null; i++) strike(s, holder, () => logged.UnionWith(Harness.battleLog()));
            Assert.True(holder == null);
            Assert.True(GameManager.Instance.hasExitKey);
            Assert.Contains("鍵を手に入れた", logged);
        }

        // Swamp: a ghost keeps its distance and shoots (Bullets[0], a homing shot); the shot, not the ghost, hurts the player.
        [Fact]
        public void aGhostsShotFliesToThePlayerAndHurtsIt()
        {
            var s = startDungeon(2);
            var player = GameManager.player;
            var ghost = Object.FindObjectsOfType<EnemyGhost>().First(e => !e.hasKey);
            enterRoomOf(s, ghost, 100);
            int hp = player.hp;
            app.bullet.Bullet shot = null;
            // The assignment inside the predicate keeps the shot that was found for the checks
            // below.
            runUntil(s, ghost, () => (shot = Object.FindObjectsOfType<app.bullet.BulletHoming>().FirstOrDefault(b => b.owner == ghost)) != null);
            Assert.NotNull(shot);
            // The shot has appeared, but the player is still unhurt.
            Assert.Equal(hp, player.hp);
            runUntil(s, ghost, () => player.hp < hp, 240);
            Assert.True(player.hp < hp);
            Assert.True(shot == null);   // spent on the hit
        }

        // Forest: a spike trap (MapChipResource.Traps, set in the floor's ground: TrapType Normal_NoCollision) rises every few
        // seconds and hurts whoever walks onto it; the player's blows don't break it.
        [Fact]
        public void aSpikeTrapHurtsThePlayerWalkingOnItAndCannotBeBroken()
        {
            var s = startDungeon(1);
            var player = GameManager.player;
            var trap = Object.FindObjectsOfType<TrapSpike>().First();
            var map = GameManager.Instance.stagegenerator.getAster(trap.position);
            var (arrow, step) = new[] { ("Right", Vector3.right), ("Left", Vector3.left), ("Up", Vector3.up), ("Down", Vector3.down) }
                .First(d => map.isSafe(trap.position - d.Item2 * 32));   // from the floor's cell beside it
            var room = GameManager.Instance.stagegenerator.getRoom(trap.position);
            // `!isTrap` keeps the spike itself.
            foreach (var e in Object.FindObjectsOfType<Enemy>().Where(e => !e.isTrap && GameManager.Instance.stagegenerator.getRoom(e.position) == room))
                Object.Destroy(e.gameObject);   // the room's enemies beaten
            player.warp(trap.position - step * 32);
            s.run($"key {arrow}Arrow down\nwait 14\nkey {arrow}Arrow up");
            Assert.True((player.position - trap.position).magnitude < 8);   // it stands on the spike
            int hp = player.hp;
            runUntil(s, trap, () => player.hp < hp, 240);
            Assert.True(player.hp < hp);
            strike(s, trap);
            // Unity's null check would also hold for a destroyed trap, so both conditions are
            // tested.
            Assert.True(trap != null && !trap.isDead);
        }

        // Forest: a barrel (StageProfileResource.AdditionalObjects) struck by the player swells, blows up and hurts the enemies near it.
        [Fact]
        public void aBarrelStruckByThePlayerBlowsUpItsNeighbours()
        {
            var s = startDungeon(1);
            var barrel = Object.FindObjectsOfType<app.bullet.BulletTaruBomb>().First();
            var enemy = Object.FindObjectsOfType<EnemyFrog>().First(e => !e.hasKey);
            enemy.warp(barrel.position + new Vector3(0, 36, 0));   // out of the player's reach, inside the blast
            int hp = enemy.hp;
            GameManager.player.warp(barrel.position - new Vector3(20, 0, 0));
            s.run("key RightArrow down\nwait 1\nkey RightArrow up\nkey D down\nwait 1\nkey D up");
            // The wait ends early once the barrel is gone, the frog is gone, or the frog is hurt.
            runUntil(s, enemy, () => barrel == null || enemy == null || enemy.hp < hp, 120);
            // A frog destroyed by the blast also passes.
            Assert.True(enemy == null || enemy.hp < hp);
        }
    }
}
