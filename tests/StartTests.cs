// The start and the title screen, each job run from the program's start as a user would.
using System.IO;
using System.Linq;
using app;
using app.manager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test hands a command script (wait, click, show, text, select, with show printing the
    /// named object's tree as text) to Harness.run or a Host.Session, run against one save folder.
    /// Later Harness.run calls on the same folder are read as later launches, so anything carried
    /// between them has to come from the files written there.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void startsOnAnEmptySaveAndShows()
        {
            var save = Harness.newSave();
            // A bare show dumps the whole screen. The lowercase "exception" and "unknown path"
            // checks run against that full dump.
            var screen = Harness.run("wait 5\nshow\n", save);
            Assert.False(string.IsNullOrWhiteSpace(screen));
            Assert.DoesNotContain("unknown path", screen);
            Assert.DoesNotContain("exception", screen);
            // Host.Scenes.type finds the type, and only then does its name have to appear in the
            // dump. When the type is not found, its check is skipped instead of failing.
            if (Host.Scenes.type("GUITitle") != null) Assert.Contains("GUITitle", screen);
            if (Host.Scenes.type("SystemManager") != null) Assert.Contains("SystemManager", screen);   // its [RuntimeInitializeOnLoadMethod] ran
        }

        // The first launch on an empty save folder, up to the title buttons.
        static string firstLaunch(string name) =>
            "wait 2\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 2\n" +
            $"text GUITitle/Registration {name}\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 2\n";

        /// <summary>
        /// Returns the folder after the first-launch script has run on it, so the calling test
        /// starts from a registered player whose first saves are already written.
        /// </summary>
        static string launched(string name = "Tarou")
        {
            var save = Harness.newSave();
            Harness.run(firstLaunch(name), save);
            return save;
        }

        [Fact]
        public void firstLaunchRegistersTheNameAndWritesTheFirstSave()
        {
            var save = Harness.newSave();
            // The first Submit goes with an empty name. "Tarou12345" is ten characters, and
            // keeping its first eight gives "Tarou123", the name the confirmation and PlayerPrefs
            // must show.
            var screen = Harness.run(
                "wait 2\nclick GUITitle/NewGameButton\nwait 21\nshow GUITitle/PrivacyPolicy\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 2\n" +
                "click GUITitle/Submit\nwait 21\nshow GUITitle\n" +                                 // an empty name is refused
                "text GUITitle/Registration Tarou12345\nclick GUITitle/Submit\nwait 21\nshow GUITitle/NameConfirm\n" +
                "click GUITitle/NameConfirm/ButtonYes\nwait 2\nshow GUITitle\n", save);
            // Splitting on "GUITitle\n" puts the dump after the empty-name submit in shows[1] and
            // the dump after the confirmation in shows[2]. The indexed checks below depend on that
            // order.
            var shows = screen.Split("GUITitle\n");
            Assert.Contains("プライバシーポリシーに同意してゲームを始めますか？", screen);
            // The two-space indent marks a direct child of GUITitle, so its absence means the
            // empty name opened no confirmation box.
            Assert.DoesNotContain("  NameConfirm", shows[1]);
            Assert.Contains("名前は「Tarou123」でよろしいですか？", screen);                     // 8 characters at most
            Assert.Contains("StartButton\n    Text \"スタート\"", shows[2]);
            Assert.DoesNotContain("exception", screen);
            Assert.True(File.Exists(Path.Combine(save, "System.json")));
            Assert.True(File.Exists(Path.Combine(save, "Config.json")));
            // Besides the two files, the registered name is kept in PlayerPrefs under
            // LeaderboardManager.UserData.NAME.
            Assert.Equal("Tarou123", PlayerPrefs.GetString(LeaderboardManager.UserData.NAME));
        }

        [Fact]
        public void nextLaunchLoadsTheSavesAndStartGoesToTheOpening()
        {
            var save = launched();
            var screen = Harness.run("wait 2\nclick GUITitle/StartButton\nwait 3\n", save);
            Assert.DoesNotContain("NewGameButton", screen);
            Assert.Equal(SystemManager.PlayMode.Opening, SystemManager.Instance.playMode);
            Assert.Equal("Opening", SceneManager.GetActiveScene().name);                          // hopped through Loading
        }

        [Fact]
        public void aSuspendedRunIsResumedOrDeleted()
        {
            var save = launched();
            // A Session keeps one running program across several run calls. That lets the test set
            // up SystemManager's state by code between scripts.
            var session = new Host.Session(save);
            session.run("wait 2\n");
            // A run in the Cave after the tutorial, suspended by the game's own code (GameManager alive, as in a dungeon).
            var system = SystemManager.Instance;
            system.scenario.addSenario(Scenario.ScenarioFlag.Tutorial);
            // Saving before suspending writes the Tutorial flag into System.json, which the two
            // later launches read.
            system.requestSave(true);
            var dungeon = new GameObject("GameManager").AddComponent<GameManager>();
            system.setupStage(new SystemManager.StageSetting(GameDef.StageName.Cave, 0, 1, Scenario.ScenarioFlag.MainScenario00_Cave, 1, GameDef.Difficulty.Normal, 1));
            Assert.True(system.saveSuspend(true));
            // DestroyImmediate removes the GameManager at once, so the suspend file the title
            // finds next is the only trace of the run.
            Object.DestroyImmediate(dungeon.gameObject);
            session.run("wait 2\n");
            var suspend = Path.Combine(save, "Suspend.json");
            Assert.True(File.Exists(suspend));

            // Both launches below share this path to the suspend question and differ only in the
            // button pressed: Yes must land in MainScene on the Cave, and No in Base with
            // Suspend.json gone.
            const string ask = "wait 2\nclick GUITitle/StartButton\nwait 21\nshow GUITitle/MBSuspend\n";
            var screen = Harness.run(ask + "click GUITitle/MBSuspend/ButtonYes\nwait 3\n", save);
            Assert.Contains("中断したゲームがあります", screen);
            Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
            Assert.Equal(GameDef.StageName.Cave, SystemManager.Instance.setting.stageName);

            Harness.run(ask + "click GUITitle/MBSuspend/ButtonNo\nwait 3\n", save);
            Assert.Equal("Base", SceneManager.GetActiveScene().name);
            Assert.False(File.Exists(suspend));
        }

        [Fact]
        public void theLanguageDropdownSwitchesTheTexts()
        {
            var save = launched();
            // Index 1 of the dropdown switches to English, and index 0 switches back to Japanese,
            // as the strings checked below show.
            var screen = Harness.run("wait 2\nselect GUITitle/LanguageObj/Language 1\nwait 2\nshow GUITitle\n" +
                                     "select GUITitle/LanguageObj/Language 0\nwait 2\nshow GUITitle\n", save);
            var shows = screen.Split("GUITitle\n");
            // shows[1] is the dump taken after selecting 1, and shows[2] the dump taken after
            // selecting 0.
            foreach (var en in new[] { "\"Start\"", "\"Settings\"", "\"Notice(NEW)\"", "\"Restore from cloud\"", "\"English\"" })
                Assert.Contains(en, shows[1]);
            foreach (var ja in new[] { "\"スタート\"", "\"設定\"", "\"お知らせ(NEW)\"", "\"クラウドから復元\"", "\"日本語\"" })
                Assert.Contains(ja, shows[2]);
        }

        [Fact]
        public void theNoticeLosesItsNewMarkOnceReadAndAfterARestart()
        {
            var save = launched();
            var screen = Harness.run("wait 2\nclick GUITitle/NoticeButton\nwait 21\nshow GUITitle/MBNotice\n" +
                                     "click GUITitle/MBNotice/ButtonOK\nwait 2\nshow GUITitle/NoticeButton\n", save);
            Assert.Contains("いつも遊んでいただきありがとうございます。", screen);
            // EndsWith pins the last dump, the NoticeButton after OK, to the label without
            // "(NEW)".
            Assert.EndsWith("NoticeButton\n  Text \"お知らせ\"\n", screen);
            // A further launch prints the same label, so the read mark outlasts the run.
            Assert.Equal("NoticeButton\n  Text \"お知らせ\"\n", Harness.run("wait 2\nshow GUITitle/NoticeButton\n", save));
        }

        // The title offers the cloud restore but no ranking (its list would read NCMB "History" rows that nothing sends).
        [Fact]
        public void theCloudSaveRestoreAndNoRanking()
        {
            // Device A: the player's data (more coins), in the Google Play cloud with 10 minutes played.
            var a = Harness.newSave();
            // A Session is used here so coins can be added by code after registration and saved
            // before the run ends.
            var session = new Host.Session(a);
            session.run(firstLaunch("Tarou"));
            SystemManager.Instance.userData.addCoin(1234);
            SystemManager.Instance.requestSave(true);
            session.run("wait 2\n");
            var b = launched("Hanako");
            var cloud = Directory.CreateDirectory(Path.Combine(b, "SavedGames")).FullName;
            // Take(64 * 1024) limits System.bin to at most the first 65536 bytes of A's
            // System.json.
            File.WriteAllBytes(Path.Combine(cloud, "System.bin"), File.ReadAllBytes(Path.Combine(a, "System.json")).Take(64 * 1024).ToArray());
            // Two lines: the played time as ticks (10 minutes = 600 s × 10,000,000 =
            // 6,000,000,000) and a description.
            File.WriteAllLines(Path.Combine(cloud, "System.meta"), new[] { System.TimeSpan.FromMinutes(10).Ticks.ToString(), "Saved game" });

            var screen = Harness.run("wait 2\nshow GUITitle\nclick GUITitle/CloudSaveButton\nwait 21\nclick GUITitle/CloudSave/ButtonYes\nwait 21\nshow GUITitle/CloudSave\n" +
                                     "click GUITitle/CloudSave/ButtonOK\nwait 3\nshow GUITitle\n", b);
            Assert.DoesNotContain("RankingButton", screen);
            Assert.Contains("クラウドからデータを読み込みました", screen);
            Assert.Contains("ButtonOK\n    Text \"OK\"", screen);
            Assert.EndsWith("CloudSaveButton\n    Text \"クラウドから復元\"\n", screen);              // back on a fresh title
            // After the restore, device B's coins are A's: its starting 300 plus the 1234 added,
            // 1534.
            Assert.Equal(300 + 1234, SystemManager.Instance.userData.coins);
        }

        [Fact]
        public void aDamagedSystemSaveIsRestoredFromItsCopy()
        {
            var save = launched();
            var system = Path.Combine(save, "System.json");
            var bytes = File.ReadAllBytes(system);
            // XOR with 0xFF flips all eight bits of byte 10, which damages System.json without
            // changing its length.
            bytes[10] ^= 0xFF;
            File.WriteAllBytes(system, bytes);
            var screen = Harness.run("wait 2\nshow GUITitle\n", save);
            Assert.Contains("StartButton", screen);
            // After a launch, System.json must match System.json.tmp byte for byte, so the damaged
            // file was replaced by that copy.
            Assert.Equal(File.ReadAllBytes(system + ".tmp"), File.ReadAllBytes(system));
        }

        [Fact]
        public void aSaveThatCannotBeWrittenShowsTheFatalError()
        {
            var save = launched();
            var temp = Path.Combine(save, "System.json.tmp");
            File.Delete(temp);
            // A directory at the .tmp path means no file can be written under that name.
            Directory.CreateDirectory(temp);                                                   // the storage refuses the save
            // The script waits 21 frames for the fatal handler to appear, dumps it and presses OK.
            // The dump must then contain both the write-failure message and ForceCrash.
            var screen = Harness.run("wait 21\nshow FatalErrorHandler\nclick FatalErrorHandler/MessageBox/ButtonOK\n", save);
            Assert.Contains("ゲームデータへの書き込みに失敗しました。", screen);
            Assert.Contains("ForceCrash", screen);
        }

        [Fact]
        public void aSaveThatCannotBeReadStopsAtTheTitle()
        {
            var save = launched();
            var system = Path.Combine(save, "System.json");
            File.Delete(system);
            // With a directory where System.json should be, the title shows the broken-save box.
            // Neither Start nor New Game is offered, so play cannot begin on this folder.
            Directory.CreateDirectory(system);                                                 // neither read nor restored
            var screen = Harness.run("wait 2\nshow GUITitle\n", save);
            Assert.Contains("MBSaveDataBroken \"セーブデータを読み込めないため、ゲームを開始できません。\"", screen);
            Assert.DoesNotContain("StartButton", screen);
            Assert.DoesNotContain("NewGameButton", screen);
        }
    }
}
