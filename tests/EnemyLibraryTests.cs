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
            var save = Village.newPlayer(sm =>
            {
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4);   // the cave's Hard is open
            });
            const string library = "GUIEnemyLibrary/Content";
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 87) + "wait 19\nclick BaseManager/EnemyLibraryWindow/ButtonYes\nwait 8\n" +
                $"show {library}\nclick {library}/ElementPrefab(Clone)/Selected\nwait 1\nshow GUIEnemyLibrary/StageInfo\nshow GUIEnemyLibrary/MaterialInfo\n" +
                "click GUIEnemyLibrary/BackButton\nwait 8\n", save);

            Assert.Contains("Name \"スライム\"", screen);
            Assert.Contains("Name \"洞窟の主\"", screen);                    // the boss of an opened dungeon
            Assert.DoesNotContain("Name \"コウモリ\"", screen);              // lives in the Hard only, not open yet
            Assert.Contains("StageInfo \"洞窟[ノーマル]\\n\"", screen);
            Assert.Contains("MaterialInfo \"力の石[ノーマル]\\n\"", screen);
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
