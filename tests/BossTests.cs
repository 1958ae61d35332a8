// The boss battles from the program's start (the village's stage select -> the boss stage), and the boss AI table
// (app.think) that the bosses' attack patterns rest on.
using System.Collections.Generic;
using System.Linq;
using System.IO;
using app;
using app.manager;
using Xunit;

namespace Tests
{
    public class BossTests
    {
        // A player whose dungeon `stage` (0 the cave, 1 the forest ...) is done (the progress its run gives), at the stage
        // select's boss of that dungeon (its second element), with the level its dungeons gave; the screen shows the boss's bar.
        static Host.Session atBossStage(int stage, Scenario.ScenarioFlag flag, out string save, out string screen)
        {
            save = Village.newPlayer(sm =>
            {
                sm.scenario.addSenario(flag);
                sm.scenario.setProgress(flag, 2);
                sm.userData.level = 10 + 5 * stage;
                if (flag == Scenario.ScenarioFlag.MainScenario08_Sanctuary) sm.scenario.addSenario(Scenario.ScenarioFlag.MainSenarioEnd);   // after the ending
            });
            var session = new Host.Session(save);
            screen = session.run(Village.enter + Village.walkAndSubmit("Down", 44) + $"click BaseManager/StageSelect/Stage{stage}\nwait 1\n" +
                "show BaseManager/StageSelect/Window/Content/Element(Clone)#2\nclick BaseManager/StageSelect/Window/Content/Element(Clone)#2\nwait 3\n" +
                "show Canvas/HUD/BossLifeBar\n");
            return session;
        }

        // The boss's states and the classes of the bullets out, seen over at most `frames` frames (sampled every 5),
        // until `enough` holds; an exception thrown meanwhile is seen too ("exception ...").
        static HashSet<string> watch(Host.Session session, Enemy boss, int frames, System.Func<HashSet<string>, bool> enough)
        {
            var names = boss.GetType().GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).First(t => t.IsEnum && t.Name.EndsWith("State"));
            var seen = new HashSet<string>();
            for (int i = 0; i < frames && !enough(seen); i += 5)
            {
                foreach (var line in session.run("wait 5\n").Split('\n')) if (line.StartsWith("exception")) seen.Add(line);
                seen.Add(System.Enum.GetName(names, boss.getCurrentStateID()));
                foreach (var b in UnityEngine.Object.FindObjectsOfType<app.bullet.Bullet>()) seen.Add(b.GetType().Name);
            }
            return seen;
        }

        // The player's strike: it stands left of the boss and attacks (the D key) facing right.
        const string strike = "key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\nwait 2\nkey D up\n";

        [Fact]
        public void theSecondCaveRunsLastExitLeadsToTheCaveBoss()
        {
            var save = Village.newPlayer(sm => sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 2));   // the first run and its boss done
            var session = new Host.Session(save);
            session.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage0\nwait 1\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)#3\nwait 5\n");   // the cave's second run (Cave1: one floor)
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            GameManager.Instance.hasExitKey = true;
            GameManager.player.warp(UnityEngine.Object.FindObjectsOfType<Exit>().Single().transform.position);
            session.run("wait 160\n");
            Assert.Equal("CaveBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);   // NextArea CaveBoss
            Assert.True(SystemManager.Instance.scenario.isProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 3));
        }

        [Fact]
        public void theCaveBossTakesBlowsWhereItStandsFallsTheGateOpensAndTheWinIsSaved()
        {
            var session = atBossStage(0, Scenario.ScenarioFlag.MainScenario00_Cave, out var save, out var screen);
            Assert.Contains("PlaceName \"ボス\"", screen);
            Assert.Contains("BossLifeBarText \"アタッカーキング Lv.5\"", screen);
            Assert.Equal("CaveBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyAttackerKing>();
            var player = GameManager.player;
            Assert.Equal(GameManager.GameMode.BossBattle, GameManager.Instance.Mode);
            Assert.True(player.hp > 0);

            // The boss acts by its table: it leaves its wait (a chase, a thrown rock or a ground attack).
            var seen = watch(session, boss, 120, _ => false);
            Assert.True(seen.Count >= 2, string.Join(",", seen));

            // Blows from full HP, from its left: each hits (its hit effect) and the boss stays where it stands (a boss's weight).
            var start = boss.position;
            int hp = boss.hp;
            var blows = "";
            for (int i = 0; i < 20; i++)
            {
                player.warp(boss.position + new UnityEngine.Vector3(-20, 0, 0));
                blows += session.run(strike + "wait 5\n");
            }
            Assert.True(boss.hp < hp);
            Assert.DoesNotContain("exception", blows);
            Assert.True(boss.position.x < start.x + 16, $"{start} -> {boss.position}");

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
            screen = session.run("wait 160\nshow Canvas/Result\n");
            Assert.Contains("Title \"ダンジョン踏破！\"", screen);

            // A next launch reads the win back: the forest is open, the achievement and the coins are kept.
            Harness.run("wait 5\n", save);
            Assert.True(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario01_Forest));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.CaveBoss));
            Assert.Equal(coins + 300, SystemManager.Instance.userData.coins);
        }

        [Fact]
        public void inABossBattleTheStickMovesThePlayerAFallContinuesOnceAndTheResultRetriesTheBoss()
        {
            var session = atBossStage(0, Scenario.ScenarioFlag.MainScenario00_Cave, out _, out _);
            var player = GameManager.player;
            var start = player.position;
            session.run("mouse 100 100\nstick 1 0\nwait 8\n");   // the on-screen stick held right
            Assert.True(player.position.x > start.x + 8, $"{start} -> {player.position}");
            session.run("stick 0 0\nmouse up\nwait 1\n");

            void fall()   // worn down to the last point, the boss at hand
            {
                GameManager.parameter.hp = 1;
                for (int i = 0; i < 40 && !GameManager.Instance.isGameOver; i++)
                {
                    UnityEngine.Object.FindObjectOfType<EnemyAttackerKing>().warp(player.position + new UnityEngine.Vector3(24, 0, 0));
                    session.run("wait 30\n");
                }
                Assert.True(GameManager.Instance.isGameOver);
            }
            fall();
            var screen = session.run("wait 21\nclick Canvas/MBContinuePanel/MBContinue/ButtonYes\nwait 2\n");
            Assert.DoesNotContain("exception", screen);
            Assert.False(GameManager.Instance.isGameOver);   // the video's end revived the player
            Assert.True(player.hp > 0);

            fall();   // the second time: the result, whose retry starts the boss battle again
            screen = session.run("wait 70\nshow Canvas/Result\nclick Canvas/Result/ButtonRetryStageBoss\nwait 5\n");
            Assert.Contains("ButtonRetryStageBoss", screen);
            Assert.Equal("CaveBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.False(GameManager.Instance.isGameOver);
            Assert.Equal(GameManager.player.maxHP, GameManager.player.hp);
        }

        [Fact]
        public void theForestBossSowsSeedsRaisesRootsDropsSpikesAndFallsToTheLastBlow()
        {
            var session = atBossStage(1, Scenario.ScenarioFlag.MainScenario01_Forest, out var save, out var screen);
            Assert.Equal("ForestBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("BossLifeBarText \"森の主 Lv.9\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyForestBoss>();
            // A seed comes out 2.25 blocks below the boss (BulletGeneratorRot's offset from its owner).
            app.bullet.Bullet seed = null;
            for (int i = 0; i < 3000 && seed == null; i++)
            {
                session.run("wait 1\n");
                seed = UnityEngine.Object.FindObjectsOfType<app.bullet.Bullet>().FirstOrDefault(b => b.name.StartsWith("ForestSeed"));
            }
            Assert.True((seed.position - (boss.position + new UnityEngine.Vector3(0f, -72f, 0f))).magnitude < 16f, $"{seed.position} {boss.position}");
            var seen = watch(session, boss, 3000, x => x.Contains("ForestBossRoot") && x.Contains("BulletStraight"));
            Assert.Contains("ForestBossRoot", seen);   // CreateRootEasy
            Assert.Contains("BulletStraight", seen);   // the seeds of SeedLR / SeedRL
            Assert.DoesNotContain(seen, x => x.StartsWith("exception"));

            // Below 70% HP (a test's shortcut) spikes fall, hit and burst (their sprite animation).
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 2);
            var hits = hitBy(session, "ForestSpike", 6000);
            Assert.Contains("ForestSpike(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));

            Assert.Contains("  Gate\n", lastBlow(session, boss));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.ForestBoss));
            Assert.True(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario02_Swamp));
        }

        // The player's last blow on the boss while it waits (a test's shortcuts: the boss is at 1 HP, and the shots out are
        // taken away, as a bubble on the way holds the player and its D then struggles free instead), its death and the
        // win: the screen then.
        static string lastBlow(Host.Session session, Enemy boss)
        {
            typeof(Character).GetProperty("hp").SetValue(boss, 1);
            for (int i = 0; i < 5 && !boss.isDead; i++)   // again if a bullet held the player or the blow fell in a guard
            {
                for (int j = 0; j < 120 && boss.getCurrentStateID() != 0; j++) session.run("wait 5\n");
                foreach (var b in UnityEngine.Object.FindObjectsOfType<app.bullet.Bullet>()) b.dispose();
                GameManager.player.warp(boss.transform.position + new UnityEngine.Vector3(-20, 0, 0));
                session.run(strike + "wait 20\n");
            }
            for (int j = 0; j < 200 && boss && !boss.isDeadEnd; j++) session.run("wait 5\n");   // its death (2-12 s)
            var screen = session.run("wait 5\nshow BossArea\n");
            return $"boss hp {boss?.hp} state {boss?.getCurrentStateID()}, player hp {GameManager.player.hp} held {GameManager.player.isTempStatus(Character.CharacterTempStatus.Detention)} nodmg {boss?.isTempStatus(Character.CharacterTempStatus.NoDamage)} pstate {GameManager.player.getCurrentStateID()}\n" + screen;
        }

        // The player stands on the first shot out whose name starts with `shot` (on the spot it falls to with `landing`; a
        // test's shortcut: the boss aims at random), until one hits it (at most `frames` frames) and 30 frames on, kept alive meanwhile (its HP refilled): what hit it,
        // and the exceptions thrown ("exception ...").
        static List<string> hitBy(Host.Session session, string shot, int frames, bool landing = false)
        {
            var player = GameManager.player;
            var hits = new List<string>();
            System.Action<CollisionContoller.DamageData, GameModel, int> hit = (_, by, __) => hits.Add(by.name);
            player.cachedCollisionController.onDamageHit += hit;
            for (int i = 0; i < frames && !hits.Any(h => h.StartsWith(shot)); i += 5)
            {
                if (UnityEngine.Object.FindObjectsOfType<app.bullet.Bullet>().FirstOrDefault(b => b.name.StartsWith(shot)) is app.bullet.Bullet b) player.warp(landing ? b.targetPos : b.position);
                if (player.hp < player.maxHP / 2) GameManager.parameter.hp = player.maxHP;
                hits.AddRange(session.run("wait 5\n").Split('\n').Where(l => l.StartsWith("exception")));
            }
            hits.AddRange(session.run("wait 30\n").Split('\n').Where(l => l.StartsWith("exception")));
            player.cachedCollisionController.onDamageHit -= hit;
            return hits;
        }

        [Fact]
        public void theSwampBossThrowsSwordsAndBoomerangsThatComeBackAndFalls()
        {
            var session = atBossStage(2, Scenario.ScenarioFlag.MainScenario02_Swamp, out _, out var screen);
            Assert.Contains("BossLifeBarText \"ゴーストキング Lv.14\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyGhostKing>();
            var seen = watch(session, boss, 1200, x => x.Contains("Bullet"));
            Assert.Contains("Bullet", seen);   // the swords of AttackA
            Assert.True(seen.Contains("AttackA_EasyPatternA") || seen.Contains("AttackA_EasyPatternB"), string.Join(",", seen));

            // Below 70% HP (a test's shortcut) its table holds AttackF: four boomerangs fly down, then come back up.
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 2);
            app.bullet.Bullet boomerang() => UnityEngine.Object.FindObjectsOfType<app.bullet.Bullet>().FirstOrDefault(b => b.name.StartsWith("GhostKingBoomerang"));
            seen = watch(session, boss, 6000, _ => boomerang() != null);
            var first = boomerang();
            Assert.True(first != null, string.Join(",", seen));
            float y0 = first.position.y, low = y0, y = y0;
            var flight = "";
            for (int i = 0; i < 60 && first.gameObject.activeSelf; i++)
            {
                flight += session.run("wait 5\n");
                y = first.position.y;
                low = System.Math.Min(low, y);
            }
            Assert.DoesNotContain("exception", flight);
            Assert.True(low < y0 - 64 && y > low + 64, $"{y0} {low} {y}");
            Assert.Contains("  Gate\n", lastBlow(session, boss));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.SwampBoss));
        }

        [Fact]
        public void theSeaBossRaisesItsTentaclesShootsStingersBubblesAndTornadoesAndFalls()
        {
            var session = atBossStage(4, Scenario.ScenarioFlag.MainScenario04_Sea, out _, out var screen);
            Assert.Contains("BossLifeBarText \"クラーケン Lv.24\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemySquid>();
            var seen = watch(session, boss, 1500, x => x.Contains("BulletStinger") && x.Contains("BulletBubble"));
            Assert.Contains("Appear", seen);
            Assert.Contains("BulletStinger", seen);
            Assert.Contains("BulletBubble", seen);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<EnemyTentacle>().Length);

            // Below 70% HP (a test's shortcut) it raises a tornado, which hits.
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 2);
            var hits = hitBy(session, "SquidTornade", 6000);
            Assert.Contains("SquidTornade(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));
            Assert.Contains("  Gate\n", lastBlow(session, boss));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.SeaBoss));
        }

        [Fact]
        public void theVolcanoBossBreathesFlamesDropsMeteorsAndRainsSmallOnesAndFalls()
        {
            var session = atBossStage(5, Scenario.ScenarioFlag.MainScenario05_Volcano, out _, out var screen);
            Assert.Contains("BossLifeBarText \"炎竜 Lv.29\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyDragon>();
            var seen = watch(session, boss, 2400, x => x.Contains("BulletFlameBall") && x.Contains("BulletMeteor"));
            Assert.Contains("BulletFlameBall", seen);   // AttackFlameL / AttackFlameR
            Assert.Contains("BulletMeteor", seen);      // the meteors
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<EnemyDragonHand>().Length);
            Assert.DoesNotContain(seen, x => x.StartsWith("exception"));
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 2);   // below 70% HP (a test's shortcut): rains of small meteors
            var hits = hitBy(session, "DragonMeteorSmall", 6000, landing: true);
            Assert.Contains("DragonMeteorSmall(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));
            Assert.Contains("  Gate\n", lastBlow(session, boss));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.VolcanoBoss));
        }

        [Fact]
        public void theCastleBossWakesWhenThePlayerComesUpFallsToBlowsOnHerShurikensAndEndsAsAHumanAndTheSanctuaryOpens()
        {
            var session = atBossStage(6, Scenario.ScenarioFlag.MainScenario06_Castle, out var save, out var screen);
            Assert.Contains("BossLifeBarText \"女王 Lv.34\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<app.enemy.EnemyQueen>();
            session.run("wait 60\n");
            Assert.Equal("Setup", watch(session, boss, 5, _ => false).First());   // asleep until the player comes up
            session.run("key UpArrow down\nwait 240\nkey UpArrow up\n");
            var seen = watch(session, boss, 1500, x => x.Count > 4);
            Assert.Contains("Idle", seen);
            Assert.True(seen.Overlaps(new[] { "ElectricA", "ElectricB", "ElectricC", "ElectricD", "ElectricE", "AttackHomingBulletA", "AttackHomingBulletB",
                "RotateA", "RotateB", "StraightA", "StraightB", "StraightC", "Barrier", "Beam", "Homing", "DelayExplosion" }), string.Join(",", seen));
            var shurikens = UnityEngine.Object.FindObjectsOfType<app.enemy.EnemyShuriken>();
            Assert.Equal(2, shurikens.Length);

            // Unhurt and beyond blows herself until she wakes (70% HP), she takes the blows on her shurikens.
            Assert.Equal(boss.maxHP, boss.hp);
            Assert.False(boss.isAwaken());
            for (int i = 0; i < 200 && !boss.isAwaken(); i++)
            {
                GameManager.player.warp(shurikens[i % 2].position + new UnityEngine.Vector3(-20, 0, 0));
                session.run(strike + "wait 10\n");
                if (GameManager.player.hp < GameManager.player.maxHP / 2) GameManager.parameter.hp = GameManager.player.maxHP;   // kept alive
            }
            Assert.True(boss.isAwaken());
            Assert.True(boss.hp <= boss.maxHP * 0.7f, $"{boss.hp}/{boss.maxHP}");

            // Below 40% HP (a test's shortcut) her delayed explosions come, and hit.
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 3);
            var hits = hitBy(session, "QueenExplosion", 6000);
            Assert.Contains("QueenExplosion(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));

            // The win ends the main story: its first clear opens the sanctuary at the stage select.
            screen = lastBlow(session, boss);
            Assert.Contains("  Gate\n", screen);   // after the queen's human form fades (EnemyQueenHuman)
            Assert.Contains("Message \"ボスを倒した！新しいエリアへの道が開かれた\"", screen);
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.CastleBoss));
            Assert.True(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainSenarioEnd));
            screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) + "show BaseManager/StageSelect\n", save);
            Assert.Contains("  Stage8\n", screen);
        }

        [Fact]
        public void theIceCaveBossSmashesTacklesThrowsIciclesAndFalls()
        {
            var session = atBossStage(7, Scenario.ScenarioFlag.MainScenario07_IceCave, out _, out var screen);
            Assert.Contains("BossLifeBarText \"アイスジャイアント Lv.24\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyIce>();
            var seen = watch(session, boss, 1500, x => x.Contains("BulletStraight") && x.Overlaps(new[] { "AttackB", "AttackC" }));
            Assert.Contains("BulletStraight", seen);   // the icicles of AttackA
            Assert.True(seen.Overlaps(new[] { "AttackB", "AttackC" }), string.Join(",", seen));
            // The ice cave is a side area (it opens with the ruin): its win opens no other, so no first-clear message.
            screen = lastBlow(session, boss);
            Assert.Contains("  Gate\n", screen);
            Assert.DoesNotContain("ボスを倒した", screen);
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.IceCaveBoss));
            Assert.False(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario08_Sanctuary));
        }

        [Fact]
        public void theOldGodFallsThenRisesInItsSecondFormShootsItsRingAndFallsAgain()
        {
            var session = atBossStage(8, Scenario.ScenarioFlag.MainScenario08_Sanctuary, out _, out var screen);
            Assert.Equal("SanctuaryBoss", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("BossLifeBarText \"古き神 Lv.54\"", screen);
            var first = UnityEngine.Object.FindObjectOfType<EnemyOldGodA>();
            static int attacks(HashSet<string> x) => x.Count(n => n.StartsWith("Attack") && !n.Contains("Start") && n != "AttackEnd");
            var seen = watch(session, first, 1500, x => attacks(x) >= 3);
            Assert.True(attacks(seen) >= 3, string.Join(",", seen));
            Assert.True(seen.Overlaps(new[] { "BulletOldGodHoming", "BulletBeam", "BulletSinCurve", "BulletOldGodCyclone" }), string.Join(",", seen));

            screen = lastBlow(session, first);
            Assert.DoesNotContain("  Gate\n", screen);                    // the second form wakes: the battle goes on
            var second = UnityEngine.Object.FindObjectOfType<EnemyOldGodB>();
            seen = watch(session, second, 1500, x => attacks(x) >= 1);
            Assert.Contains("Appear0", seen);
            Assert.True(attacks(seen) >= 1, string.Join(",", seen));
            var hits = hitBy(session, "OldGodBullet", 12000);   // the ring of shots of AttackC (a rare draw of its table)
            Assert.Contains("OldGodBullet(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));
            screen = lastBlow(session, second);
            Assert.Contains("  Gate\n", screen);
            Assert.DoesNotContain("ボスを倒した", screen);   // the last boss opens no new area
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.OldGod));
        }

        [Fact]
        public void theRuinBossAppearsThroughTheFilterAttacksRingsItselfWithShotsAndFalls()
        {
            var session = atBossStage(3, Scenario.ScenarioFlag.MainScenario03_Ruin, out _, out var screen);
            Assert.Contains("BossLifeBarText \"遺跡の魔眼 Lv.19\"", screen);
            var boss = UnityEngine.Object.FindObjectOfType<EnemyBall>();
            var seen = watch(session, boss, 1200, x => x.Count > 3);
            Assert.Contains("Appear", seen);
            Assert.True(seen.Overlaps(new[] { "Stomp", "BoundEasyA", "BoundEasyB", "BoundEasyC", "BoundEasyD", "CreateBulletStraight", "CreateBulletHoming", "CreateBulletCircle" }), string.Join(",", seen));

            // Below 70% HP (a test's shortcut) it rings itself with shots (CreateCircleNormal), which hit.
            typeof(Character).GetProperty("hp").SetValue(boss, boss.maxHP / 2);
            var hits = hitBy(session, "BallCircle", 6000);
            Assert.Contains("BallCircle(Clone)", hits);
            Assert.DoesNotContain(hits, x => x.StartsWith("exception"));
            Assert.Contains("  Gate\n", lastBlow(session, boss));
            Assert.True(SystemManager.Instance.achievement.checkFlag(Achievement.Flag.RuinBoss));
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
