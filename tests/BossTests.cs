// The boss battles from the program's start (the village's stage select -> the boss stage), and the boss AI table
// (app.think) that the bosses' attack patterns rest on.
using System.Collections.Generic;
using System.IO;
using app;
using app.manager;
using Xunit;

namespace Tests
{
    public class BossTests
    {
        // A player whose cave dungeon is done (the progress the run gives), at the stage select's cave boss.
        static Host.Session atBossStage(string boss, out string save, out string screen)
        {
            save = Village.newPlayer(sm => sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 2));
            var session = new Host.Session(save);
            screen = session.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage0\nwait 1\n" +
                $"show BaseManager/StageSelect/Window/Content/Element(Clone)#1\nclick BaseManager/StageSelect/Window/Content/Element(Clone)#{boss}\nwait 3\n");
            return session;
        }

        // The player's strike: it stands left of the boss and attacks (the D key) facing right.
        const string strike = "key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 2\nkey D up\n";

        [Fact]
        public void theCaveBossFallsTheGateOpensAndTheWinIsSaved()
        {
            var session = atBossStage("1", out var save, out var screen);
            Assert.Contains("PlaceName \"ボス\"", screen);
            Assert.Equal("CaveBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyAttackerKing>();
            var player = GameManager.player;
            Assert.Equal(GameManager.GameMode.BossBattle, GameManager.Instance.Mode);
            Assert.True(player.hp > 0);

            // The boss acts by its table: it leaves its wait (a chase, a thrown rock or a ground attack).
            var seen = new HashSet<int>();
            for (int i = 0; i < 12; i++) { session.run("wait 10\n"); seen.Add(boss.getCurrentStateID()); }
            Assert.True(seen.Count >= 2, string.Join(",", seen));

            // The last blow (a test's shortcut: the boss is at 1 HP), then its death (120 frames) and the win.
            typeof(Character).GetProperty("hp").SetValue(boss, 1);
            player.warp(boss.transform.position + new UnityEngine.Vector3(-20, 0, 0));
            int coins = SystemManager.Instance.userData.coins;
            screen = session.run(strike + "wait 150\nshow BossArea\nwait 21\nclick BossArea/BOSSVideoMessage/ButtonYes\nwait 2\n" +
                "click BossArea/Message/ButtonOK\nwait 1\n");
            Assert.Contains("Message \"ボスを倒した！新しいエリアへの道が開かれた\"", screen);
            Assert.Contains("Message \"動画を見てコイン300枚を受け取りますか？\"", screen);
            Assert.Contains("  Gate\n", screen);
            Assert.Equal(coins + 300, SystemManager.Instance.userData.coins);
            Assert.Contains("BOSS", UnityEngine.AndroidJavaObject.rewardVideosShown);
            Assert.False(GameManager.Instance.isPaused);

            // Through the gate: the result.
            player.warp(UnityEngine.GameObject.Find("BossArea").transform.Find("Gate").position);
            screen = session.run("wait 160\nshow GUIResult\n");
            Assert.Contains("Title \"クリア！\"", screen);

            // A next launch reads the win back: the forest is open, the achievement and the coins are kept.
            Harness.run("wait 5\n", save);
            Assert.True(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario01_Forest));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.CaveBoss));
            Assert.Equal(coins + 300, SystemManager.Instance.userData.coins);
        }
    }
}

namespace Tests
{
    // The boss AI table (app.think): which state a boss takes next. The owner only records the states it is set to.
    public class ThinkTests
    {
        public class Probe : Character
        {
            public readonly List<int> states = new List<int>();
            protected override CharacterParameterResource characterParameter => null;
            protected override app.gamemodel.action.State initalizeState(int stateID) { states.Add(stateID); return null; }
        }

        static (app.think.Manager, Probe) manager()
        {
            var probe = new UnityEngine.GameObject("probe").AddComponent<Probe>();
            return (new app.think.Manager(probe), probe);
        }

        [Fact]
        public void aTableOfAHigherLevelIsSkippedAndTheNextTableAnswers()
        {
            // As EnemyAttackerKing: level 0 while its HP is above half, level 1 below; each table takes its level.
            var (man, probe) = manager();
            var low = new app.think.Random().level(0).add(new app.think.State(1), 1f);
            low.next(new app.think.Random().level(1).add(new app.think.State(2), 1f));
            man.add(low);
            man.execute();
            man.level = 1;
            man.execute();
            Assert.Equal(new[] { 1, 2 }, probe.states);
        }

        [Fact]
        public void aSequenceRunsItsNextStepThenTheTableStartsOver()
        {
            var (man, probe) = manager();
            var first = new app.think.State(1);
            first.sequence(new app.think.State(2)).sequence(new app.think.State(3));
            man.add(first);
            for (int i = 0; i < 4; i++) man.execute();
            Assert.Equal(new[] { 1, 2, 3, 1 }, probe.states);
        }

        [Fact]
        public void aOnceStateWaitsForAnotherGroupAndADistanceRuleChoosesByTheTargetsDistance()
        {
            var (man, probe) = manager();
            var once = new app.think.State(1).once(2);
            once.next(new app.think.State(2).once(1).distance(d => d >= 64f)).next(new app.think.State(3));
            man.add(once);
            man.targetDistance = 100f;
            man.execute();   // once: 1
            man.execute();   // 1 again is refused; far: 2
            man.targetDistance = 10f;
            man.execute();   // another group ran since: 1
            man.execute();   // near: 3
            Assert.Equal(new[] { 1, 2, 1, 3 }, probe.states);
        }

        [Fact]
        public void aSelectTakesTheFirstStateWhoseConditionHolds()
        {
            var (man, probe) = manager();
            bool right = false;
            man.add(new app.think.Select().add(new app.think.State(1).conditional(() => right)).add(new app.think.State(2)));
            man.execute();
            right = true;
            man.execute();
            Assert.Equal(new[] { 2, 1 }, probe.states);
        }
    }
}
