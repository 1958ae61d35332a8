using System.Linq;
using app;
using app.manager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EnemyTests
    {
        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";

        // From the program's start to floor 1 of dungeon `row` (MasterTable.settings, Normal). As in DungeonTests, the test
        // makes the village's stage select call and the village GameManager's resetPlayerParameter itself until Base is in.
        static Host.Session startDungeon(int row, int seed = 12345)
        {
            var s = new Host.Session(Harness.newSave());
            s.run(firstLaunch);
            var setting = MasterTable.settings[row, 0];
            Singleton<SystemManager>.Instance.setupStage(setting);
            Singleton<SystemManager>.Instance.startGame(setting.bossLevel);
            Singleton<SystemManager>.Instance.gameSeed = seed;
            s.run("wait 3");
            GameManager.Instance.resetPlayerParameter();
            s.run("wait 2");
            return s;
        }

        // The player walks into the room of `e` (where the floor generator put it), on its row about `distance` from it.
        static void enterRoomOf(Enemy e, float distance)
        {
            var room = GameManager.Instance.stagegenerator.getRoom(e.position);
            GameManager.player.warp(room.safeArea.OrderBy(p => System.Math.Abs(p.y - e.position.y) * 10 + System.Math.Abs((p - e.position).magnitude - distance)).First());
        }

        // One frame at a time until `done` or `frames` ran out; returns the enemy states seen (Enemy.State ids).
        static int[] runUntil(Host.Session s, Enemy e, System.Func<bool> done, int frames = 600)
        {
            var seen = new System.Collections.Generic.List<int>();
            for (int i = 0; i < frames && !done(); i++)
            {
                s.run("wait 1");
                if (e != null && !seen.Contains(e.getCurrentStateID())) seen.Add(e.getCurrentStateID());
            }
            return seen.ToArray();
        }

        // The player strikes (D) from the left of `e`.
        static void strike(Host.Session s, Enemy e)
        {
            GameManager.player.warp(e.position - new Vector3(20, 0, 0));
            s.run("key RightArrow down\nwait 1\nkey RightArrow up\nkey D down\nwait 1\nkey D up\nwait 12");
        }

        [Fact]
        public void aSlimeFindsChasesAndHitsThePlayerThenTakesBlowsDiesAndDrops()
        {
            var s = startDungeon(0);
            var player = GameManager.player;
            var slime = Object.FindObjectsOfType<EnemySlime>().First(e => !e.hasKey);
            enterRoomOf(slime, 100);
            int hp = player.hp;
            var seen = runUntil(s, slime, () => player.hp < hp);
            Assert.True(player.hp < hp, string.Join(",", seen) + " d " + (slime.position - player.position).magnitude + " " + slime.position + " " + player.position);   // its tackle hurt the player
            var order = new[] { Enemy.State.Run, Enemy.State.AttackWait, Enemy.State.Attack }.Select(x => System.Array.IndexOf(seen, (int)x)).ToArray();
            Assert.True(order[0] >= 0 && order[0] < order[1] && order[1] < order[2], string.Join(",", seen));   // found it, chased, wound up, attacked

            int drops = Object.FindObjectsOfType<DropItem>().Length, kills = GameManager.inventory.killCount;
            var at = slime.position; int ehp = slime.hp;
            strike(s, slime);
            Assert.True(slime.hp < ehp);
            Assert.NotEqual(at.x, slime.position.x, 0);   // knocked back
            for (int i = 0; i < 10 && slime != null; i++) strike(s, slime);
            s.run("wait 30");
            Assert.True(slime == null);   // died and went
            Assert.Equal(kills + 1, GameManager.inventory.killCount);
            Assert.True(Object.FindObjectsOfType<DropItem>().Length > drops);
            Assert.Contains("Exp", s.run("show"));   // the battle log: the experience it gave
        }
    }
}
