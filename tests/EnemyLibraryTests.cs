// The enemy library (EnemyLibrary scene, GUIEnemyLibrary over StreamingAssets/EnemyLibrary.dat), from the village.
using app;
using Xunit;

namespace Tests
{
    public class EnemyLibraryTests
    {
        [Fact]
        public void showsTheMonstersOfTheOpenedDungeonsWhereTheyLiveAndWhatTheyDropAndGoesBack()
        {
            // Only the save's progress is set here; the library visit is a single run.
            var save = Village.newPlayer(sm =>
            {
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4);   // the cave's Hard is open
            });
            const string library = "GUIEnemyLibrary/Content";
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 87) + "wait 19\nclick BaseManager/EnemyLibraryWindow/ButtonYes\nwait 8\n" +
                $"show {library}\nclick {library}/ElementPrefab(Clone)/Selected\nwait 1\nshow GUIEnemyLibrary/StageInfo\nshow GUIEnemyLibrary/MaterialInfo\n" +
                "click GUIEnemyLibrary/BackButton\nwait 8\n", save);

            Assert.Contains("Name \"スライム\"", screen);
            // Exactly two names: the slime and the cave's boss.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(screen, "Name \"").Count);   // and the boss of the opened dungeon (the cave's)
            Assert.DoesNotContain("Name \"コウモリ\"", screen);              // lives in the Hard only, not open yet
            Assert.Contains("StageInfo \"洞窟[ノーマル]\\n\"", screen);
            Assert.Contains("MaterialInfo \"力の石[ノーマル]\\n\"", screen);
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        // Once every dungeon's Hard is open, each monster of the stage data and each boss stands in the library; a later one's dungeon.
        [Fact]
        public void everyMonsterAndBossOfTheOpenedDungeonsIsListed()
        {
            var save = Village.newPlayer(sm =>
            {
                // Every flag from Cave to Sanctuary is added with progress 4, so this relies on
                // those flags being consecutive in the enum.
                for (var f = Scenario.ScenarioFlag.MainScenario00_Cave; f <= Scenario.ScenarioFlag.MainScenario08_Sanctuary; f++)
                {
                    sm.scenario.addSenario(f);
                    sm.scenario.setProgress(f, 4);
                }
            });
            const string library = "GUIEnemyLibrary/Content";
            // A session is kept open so the elements can be read and clicked after the first
            // screen.
            var session = new Host.Session(save);
            var screen = session.run(Village.enter + Village.walkAndSubmit("Down", 87) + "wait 19\nclick BaseManager/EnemyLibraryWindow/ButtonYes\nwait 8\n" +
                $"show {library}\n");
            var elements = UnityEngine.Object.FindObjectsOfType<GUIEnemyLibraryElement>();
            // 45 + 8 = 53 entries.
            Assert.Equal(53, elements.Length);                                  // 45 monsters, 8 bosses
            Assert.All(elements, e => Assert.NotNull(e.EnemyImage.sprite));     // all opened
            foreach (var name in new[] { "ボムスライム", "ゾンビ", "ゴーレム", "魚人", "溶岩獣", "ナイト", "アイスゴースト", "エンジェル", "宝の番人" })
                Assert.Contains($"Name \"{name}\"", screen);
            // The path's #n counts from 1, while sibling indices count from 0.
            var fish = System.Array.Find(elements, e => e.Name.text == "魚人").transform.GetSiblingIndex() + 1;
            screen = session.run($"click {library}/ElementPrefab(Clone)#{fish}/Selected\nwait 1\nshow GUIEnemyLibrary/StageInfo\n");
            Assert.Contains("StageInfo \"海[ノーマル]\\n海[", screen);   // the Hard is open (the ruin's progress reached 2): its Hard stage too
        }
    }
}
