using System.IO;
using System.Linq;
using Xunit;
using app;

namespace Tests
{
    // The arena (Arena scene): waves of enemies, then the result's reward, score and high score.
    public class ArenaTests
    {
        const string attack = "key D down\nwait 1\nkey D up\nwait 20\n";

        // Normal's arena: a 3-count, wave 1 (a slime), a 3-count, wave 2 (two slimes), the clear; the slimes come to the player.
        static readonly string fight = string.Concat(Enumerable.Repeat(attack, 5)) + "wait 200\n" +
            string.Concat(Enumerable.Repeat(attack, 14)) + "wait 260\n";
        static readonly string waves = "wait 220\n" + fight;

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

        static string player(bool veryHard = false) => Village.newPlayer(sm =>
        {
            sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);
            if (veryHard) sm.scenario.addSenario(Scenario.ScenarioFlag.MainSenarioEnd);
        });

        [Fact]
        public void clearedArenaPaysScoresAndKeepsTheHighScore()
        {
            var save = player();
            var s = arena(save);
            var screen = s.run("wait 30\nshow ArenaActivator/CountDown\nwait 60\nshow ArenaActivator/CountDown\n");
            Assert.Contains("CountDown \"3\"", screen);
            Assert.Contains("CountDown \"2\"", screen);
            screen = s.run("wait 130\n" + fight + "show Canvas/Result\nclick Canvas/Result/ButtonRegister\nwait 2\nshow Canvas/Result/MBLeaderboard/Message\n");
            Assert.Contains("ArenaFloor \"2F\"", screen);
            Assert.Contains("Coin \"+200(500)\"", screen);                       // arenaReward[Normal, 2 waves]
            var score = System.Text.RegularExpressions.Regex.Match(screen, @"スコア\[(\d+)\] NEW!").Groups[1].Value;
            Assert.Contains("◆討伐数×10[+30]", screen);                           // 3 kills
            Assert.Contains("記録を登録しました！", screen);
            Assert.Contains(score, File.ReadAllText(UnityEngine.SocialPlatforms.Local.scoresFile));

            // Retry, slower: a lower score leaves the high score.
            screen = s.run("click Canvas/Result/ButtonRetry\nwait 300\n" + waves + "show Canvas/Result/TextHighScore\nclick Canvas/Result/VillageButton\nwait 30\n");
            Assert.DoesNotContain("NEW!", screen);
            Assert.Contains($"ハイスコア[{score}]", screen);
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            new Host.Session(save).run("wait 5\n");                                  // the next launch reads them back
            var sm = Singleton<SystemManager>.Instance;
            Assert.Equal(700, sm.userData.coins);
            Assert.Equal(int.Parse(score), sm.userData.arenaHighScore);
            Assert.True(sm.achievement.checkFlag(Achievement.Flag.ArenaNormal));
        }

        // Very Hard's first slime (level 60) beats a new player: the continue box, give up, the result without a reward
        // nor the time bonus.
        [Fact]
        public void lostArenaScoresWithoutTimeOrReward()
        {
            var screen = arena(player(true)).run("wait 600\nclick Canvas/MBContinuePanel/MBContinue/ButtonNo\nwait 30\nshow Canvas/Result\n");
            Assert.Contains("Title \"ゲームオーバー\"", screen);
            Assert.Contains("ArenaFloor \"0F\"", screen);
            Assert.DoesNotContain("Coin ", screen);
            Assert.Contains("TextHighScore \"今回の記録\\n◆討伐数×10[+0]\\n◆難易度補正[×1]\\n\\nスコア[0]\\nハイスコア[0]\"", screen);
            Assert.Equal(300, Singleton<SystemManager>.Instance.userData.coins);
        }
    }
}
