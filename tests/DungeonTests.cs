using System.IO;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class DungeonTests
    {
        readonly ITestOutputHelper log;
        public DungeonTests(ITestOutputHelper log) { this.log = log; }

        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";

        // The village's stage select (GUIStageSelectElement.onGameStarted) on the first dungeon: Cave, Normal.
        static void startCave()
        {
            var setting = app.MasterTable.settings[0, 0];
            app.Singleton<app.SystemManager>.Instance.setupStage(setting);
            app.Singleton<app.SystemManager>.Instance.startGame(setting.bossLevel);
        }

        [Fact]
        public void dev()
        {
            var err = new StringWriter(); System.Console.SetError(err);
            var save = Harness.newSave();
            var s = new Host.Session(save);
            var o = s.run(firstLaunch);
            startCave();
            o += s.run("wait 3\n");
            app.manager.GameManager.Instance.resetPlayerParameter();   // the village's GameManager (Mode Base) did it
            o += s.run("wait 10\n");
            var pl = app.manager.GameManager.player;
            o += "player at " + pl.transform.position + " hp " + pl.hp + " floor " + app.manager.GameManager.floor + "\n";
            o += s.run("key RightArrow down\nwait 30\nkey RightArrow up\n");
            o += "player at " + pl.transform.position + "\n";
            o += s.run("key UpArrow down\nwait 200\nkey UpArrow up\n");
            o += "player at " + pl.transform.position + "\n";
            o += s.run("show\n");
            File.WriteAllText("/tmp/dev.txt", o);
            File.WriteAllText("/tmp/dev.err", err.ToString());
        }
    }
}
