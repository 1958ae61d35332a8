using System.IO;
using System.Linq;
using Xunit;
using app;
using app.manager;
using UnityEngine;

namespace Tests
{
    // The arena (Arena scene): waves of enemies, then the result's reward, score, high score and ranking.
    public class ArenaTests
    {
        // The player strikes each enemy out in turn (a warp beside it, facing it, the D key) until `done` or `frames` pass.
        static void fight(Host.Session s, System.Func<bool> done, int frames)
        {
            // Each pass waits 1 + 1 + 10 = 12 frames, so `f` counts frames: 8000 frames allow
            // about 666 passes.
            for (int f = 0; f < frames && !done(); f += 12)
            {
                // Inactive and dead enemies are left out so the player never warps onto one that
                // can no longer be struck; the nearest one is taken first.
                var enemy = Object.FindObjectsOfType<Enemy>().Where(e => e.gameObject.activeInHierarchy && e.hp > 0)
                    .OrderBy(e => (e.position - GameManager.player.position).sqrMagnitude).FirstOrDefault();
                // Standing 20 to its left, the RightArrow tap faces the enemy before D strikes.
                // With no enemy alive the keys still play, which lets time pass until the next
                // wave.
                if (enemy != null) GameManager.player.warp(enemy.position + new Vector3(-20, 0, 0));
                s.run("key RightArrow down\nwait 1\nkey RightArrow up\nkey D down\nwait 1\nkey D up\nwait 10\n");
            }
        }

        // A player at 1 HP meets the next enemy: the continue box, give up.
        const string giveUp = "wait 600\nclick Canvas/MBContinuePanel/MBContinue/ButtonNo\nwait 30\n";

        // From the village: the stage select's arena row (open with the Ruin's scenario; Very Hard with the main story's
        // end), its first element (the highest tab opens first), Yes.
        static Host.Session arena(string save)
        {
            var s = new Host.Session(save);
            const string select = "BaseManager/StageSelect";
            s.run(Village.enter + Village.walkAndSubmit("Down", 44) + $"click {select}/Stage9\nwait 1\n" +
                $"click {select}/Window/Content/Element(Clone)\nwait 21\nclick {select}/Window/MBArena/ButtonYes\nwait 2\n");
            return s;
        }

        // A player after the Ruin's story (level 20, as its dungeons gave).
        static string player(bool veryHard = false) => Village.newPlayer(sm =>
        {
            sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);
            sm.userData.level = 20;
            if (veryHard) sm.scenario.addSenario(Scenario.ScenarioFlag.MainSenarioEnd);
        });

        // Normal's arena: a 3-count before each of the 10 waves (the dungeons' enemies, 20 in all), the clear on 10F.
        [Fact]
        public void clearedArenaPaysScoresAndKeepsTheHighScore()
        {
            var save = player();
            var s = arena(save);
            // The two shows are 60 frames apart, so they catch two successive counts of the same
            // countdown.
            var screen = s.run("wait 30\nshow ArenaActivator/CountDown\nwait 60\nshow ArenaActivator/CountDown\n");
            Assert.Contains("CountDown \"3\"", screen);
            Assert.Contains("CountDown \"2\"", screen);
            fight(s, () => GameManager.Instance.isCleared, 8000);
            // The 200 frames let the result appear; the leaderboard message is read only after
            // registering.
            screen = s.run("wait 200\nshow Canvas/Result\nclick Canvas/Result/ButtonRegister\nwait 2\nshow Canvas/Result/MBLeaderboard/Message\n");
            Assert.Contains("ArenaFloor \"10F\"", screen);
            Assert.Contains("Coin \"+1000(1300)\"", screen);                      // arenaReward[Normal, 10F]
            Assert.Contains("OldCoin \"+5(5)\"", screen);
            // The score is read from the screen, not fixed in the test, and is checked against the
            // scores file, the high score and the save below.
            var score = System.Text.RegularExpressions.Regex.Match(screen, @"スコア\[(\d+)\] NEW!").Groups[1].Value;
            Assert.Contains("◆討伐数×10[+200]", screen);                          // 20 kills
            Assert.Contains("記録を登録しました！", screen);
            Assert.Contains(score, File.ReadAllText(UnityEngine.SocialPlatforms.Local.scoresFile));

            // Retry, lost on wave 1: a lower score leaves the high score.
            s.run("click Canvas/Result/ButtonRetry\nwait 30\n");
            // At 1 HP the first enemy's touch brings the continue box that `giveUp` declines.
            GameManager.parameter.hp = 1;
            screen = s.run(giveUp + "show Canvas/Result/TextHighScore\nclick Canvas/Result/VillageButton\nwait 30\n");
            Assert.DoesNotContain("NEW!", screen);
            Assert.Contains($"ハイスコア[{score}]", screen);
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // A new session on the same save stands for a relaunch: 1300 is the 300 a new player
            // holds plus the 1000 reward.
            new Host.Session(save).run("wait 5\n");                                  // the next launch reads them back
            var sm = Singleton<SystemManager>.Instance;
            Assert.Equal(1300, sm.userData.coins);
            Assert.Equal(5, InventoryManager.inventory.oldCoin);
            Assert.Equal(int.Parse(score), sm.userData.arenaHighScore);
            Assert.True(sm.achievement.checkFlag(Achievement.Flag.ArenaNormal));
        }

        // The result's ranking button shows the board (the Social stand-in prints it): the scores registered, best first.
        [Fact]
        public void theRankingShowsTheRegisteredScoresBestFirst()
        {
            var s = arena(player());
            GameManager.parameter.hp = 1;
            // The first registered score is 0; the retry gives a second run to register a higher
            // one.
            s.run(giveUp + "click Canvas/Result/ButtonRegister\nwait 2\nclick Canvas/Result/ButtonRetry\nwait 30\n");   // score 0
            fight(s, () => GameManager.Instance.arenaWave == 1, 1000);           // the first wave's slime
            GameManager.parameter.hp = 1;
            s.run(giveUp + "click Canvas/Result/ButtonRegister\nwait 2\n");       // score 30 (a kill)
            // The board goes to standard output, so it is captured; `finally` restores the writer
            // even when the click throws.
            var stdout = System.Console.Out;
            var board = new StringWriter();
            System.Console.SetOut(board);
            try { s.run("click Canvas/Result/ButtonLeaderboard\nwait 2\n"); }
            finally { System.Console.SetOut(stdout); }
            // Carriage returns are dropped so the comparison holds whatever the platform's line
            // ending.
            Assert.Equal("Leaderboard LEADERBOARD_ID_NORMAL\n  1. 30\n  2. 0\n", board.ToString().Replace("\r", ""));
        }

        // Very Hard's first slime (level 60) beats the player: the continue box, give up, the result without a reward
        // nor the time bonus.
        [Fact]
        public void lostArenaScoresWithoutTimeOrReward()
        {
            var screen = arena(player(true)).run("wait 600\nclick Canvas/MBContinuePanel/MBContinue/ButtonNo\nwait 30\nshow Canvas/Result\n");
            Assert.Contains("Title \"ゲームオーバー\"", screen);
            Assert.Contains("ArenaFloor \"0F\"", screen);
            // A lost run pays nothing, so no Coin line is shown and the coins stay at a new
            // player's 300.
            Assert.DoesNotContain("Coin ", screen);
            Assert.Contains("TextHighScore \"今回の記録\\n◆討伐数×10[+0]\\n◆難易度補正[×1]\\n\\nスコア[0]\\nハイスコア[0]\"", screen);
            Assert.Equal(300, Singleton<SystemManager>.Instance.userData.coins);
        }
    }
}
