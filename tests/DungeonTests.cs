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
            var en = UnityEngine.Object.FindObjectOfType<app.EnemySlime>();
            en.warp(pl.transform.position + new UnityEngine.Vector3(20, 0, 0));
            o += "enemy hp " + en.hp + "\n";
            o += s.run("key RightArrow down\nwait 2\nkey RightArrow up\nkey D down\n");
            var pc = pl.GetComponent<app.CollisionContoller>(); var ec = en.GetComponent<app.CollisionContoller>();
            o += "pc timer " + pc.timerWorks.Count + " ec dmg " + ec.damages.Count + " ppos " + pl.transform.position + " epos " + en.transform.position + " pcog " + pl.cog + " ecog " + en.cog + " ctrls " + app.CollisionSystem.Instance.controllers.Count + " ecat " + en.category + " pcat " + pl.category + " dir " + pl.moveDirection + "\n";
            o += "state " + pl.getCurrentStateID() + " trig " + app.Singleton<app.AppInput>.Instance.isAttackBTrigger + " mp " + pl.mp + "\n";
            o += s.run("key D up\nwait 30\n");
            o += "enemy hp " + en.hp + " player hp " + pl.hp + "\n";
            var exit = UnityEngine.Object.FindObjectOfType<app.Exit>();
            app.manager.GameManager.Instance.hasExitKey = true;
            pl.warp(exit.transform.position);
            o += s.run("wait 200\n");
            o += "floor " + app.manager.GameManager.floor + " suspend " + File.Exists(Path.Combine(save, "Suspend.json")) + "\n";
            o += s.run("show\n");
            File.WriteAllText("/tmp/dev.txt", o);
            File.WriteAllText("/tmp/dev.err", err.ToString());
        }
    }
}
