using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class TutorialTests
    {
        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";
        /// <summary>
        /// One attack: D held 2 frames, then 20 frames before the next input.
        /// </summary>
        const string attack = "key D down\nwait 2\nkey D up\nwait 20\n";
        const string text = "show GUITutorial/TutorialText\n";
        /// <summary>
        /// s repeated n times; an n of 0 gives an empty script.
        /// </summary>
        static string times(int n, string s) => string.Concat(Enumerable.Repeat(s, n));

        // A new player's tutorial, step by step with the button guard (the default guardType), to the exit and the village;
        // nothing is saved until the exit, which sets the Tutorial flag.
        [Fact]
        public void tutorialStepsLeadToTheVillageAndSetTheFlag()
        {
            var save = Harness.newSave();
            Harness.run(firstLaunch, save);
            var session = new Host.Session(save);
            session.run("wait 5\nclick GUITitle/StartButton\nwait 10\nclick GUIOpening/Skip\nwait 130\n");
            // The save's bytes as the tutorial begins, compared byte for byte once the steps are
            // done.
            var saved = File.ReadAllBytes(Path.Combine(save, "System.json"));                // as the tutorial starts
            var screen = session.run("wait 500\n" + text +
                "key RightArrow down\nwait 65\nkey RightArrow up\nkey LeftArrow down\nwait 65\nkey LeftArrow up\n" + text +  // walk 300
                "wait 500\n" + text + times(6, "key UpArrow down\nwait 4\nkey UpArrow up\n" + attack) +                 // the slime, A/B
                "wait 300\nkey LeftShift down\nwait 20\n" + text + "wait 580\nkey LeftShift up\nwait 300\n" + text +     // guard x3, MP hint
                "wait 300\n" + text + "key E down\nwait 2\nkey E up\nwait 650\n" + text + "wait 250\n" + text +          // potion, pick up
                "click Canvas/HUD/PauseButton\nwait 5\n" + text + "click Canvas/Inventory/ScrollViewContent/ItemSlot(Clone)#3\nwait 5\n" + text +
                "click Canvas/Inventory/Equipment1\nwait 5\n" + text + "click Canvas/Inventory/ScrollViewContent/ItemSlot(Clone)#3\nwait 5\n" + text +
                "click Canvas/Inventory/Equipment2\nwait 5\n" + text + "click Canvas/Inventory/ExitButton\nwait 610\n" + text +
                times(16, attack) + "key UpArrow down\nwait 61\nkey UpArrow up\nwait 50\n");                            // the slimes, the exit
            // Each hint must show in some dump of the tutorial text; their order is not checked.
            foreach (var step in new[] { "（あと300）", "AボタンとBボタンで攻撃して", "ガードボタンで", "（あと3回）", "MPは時間がたつと回復します",
                         "ポーションボタンで", "弓と防具を拾いましょう", "ポーズボタンで", "拾った弓を選びましょう", "武器の欄を押して",
                         "次に防具を選びましょう", "防具の欄を押して", "ゲームに戻りましょう", "出口から外へ出ましょう" })
                Assert.Contains(step, screen);
            Assert.DoesNotContain("Exception", screen);
            Assert.Equal(saved, File.ReadAllBytes(Path.Combine(save, "System.json")));   // tutorial mode saves nothing
            // The last walk reaches the exit; these frames let the scene change to Base.
            session.run("wait 200\n");                                                    // at the exit
            Assert.Equal("Base", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // A fresh session, so the flag is read from the save on disk, not from the running
            // state.
            new Host.Session(save).run("wait 5\n");                                       // the next launch reads the flag
            Assert.True(app.SystemManager.Instance.scenario.isScenario(app.Scenario.ScenarioFlag.Tutorial));
        }
    }
}
