// The config screen (GUIConfig in the title's Config panel), the pad layout (GUIButtonLayout) and the paid unlock.
using System;
using System.IO;
using System.Reflection;
using app;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Every command below names a control by its path under this panel, so a moved panel only
        /// needs this prefix changed.
        /// </summary>
        const string Panel = "GUITitle/Config/GUIConfig";

        // A save folder after the first launch (name Tarou), copied for each test: every run below is a next launch.
        static string launched;
        /// <summary>
        /// The first call runs the new-game flow once into `launched`, which then stays set for the
        /// process; each call copies those files into a fresh folder, so no test sees another's
        /// writes. Directory.GetFiles lists only the folder's top level, so subfolders are not
        /// copied.
        /// </summary>
        static string save()
        {
            if (launched == null)
            {
                launched = Harness.newSave();
                Harness.run("wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
                            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n", launched);
            }
            var dir = Harness.newSave();
            foreach (var f in Directory.GetFiles(launched)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return dir;
        }

        // Next launch, the title's Config button, then the commands.
        static string config(string commands, string save) => Harness.run("wait 5\nclick GUITitle/ConfigButton\nwait 2\n" + commands + "wait 2\n", save);

        /// <summary>
        /// Reads the mixer through the private field "Mixer" by reflection, so renaming that field
        /// breaks every volume check here. GetFloat answers false for a parameter the mixer does
        /// not expose, and the assert fails there instead of a zero being returned.
        /// </summary>
        static float mixer(string name)
        {
            var v = UnityEngine.Object.FindObjectOfType<VolumeSetting>();
            var m = (AudioMixer)typeof(VolumeSetting).GetField("Mixer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v);
            Assert.True(m.GetFloat(name, out var value));
            return value;
        }

        /// <summary>
        /// Read after a run, this is the configuration the most recent launch on that folder loaded
        /// or changed.
        /// </summary>
        static Configuration configuration => SystemManager.Instance.configuration;

        [Fact]
        public void volumeSlidersReachTheMixerAndAreKeptOverARestart()
        {
            var s = save();
            // Leaving through ExitConfig ends the run; the mixer values checked next are those
            // this first launch set.
            config($"select {Panel}/BGMVolume -0.5\nselect {Panel}/SEVolume 0.25\nclick GUITitle/Config/ExitConfig\n", s);
            Assert.Equal(-40f, mixer("BGMVolume"));
            Assert.Equal(2f, mixer("SEVolume"));

            // A second launch on the same folder: the slider values and the mixer level it shows
            // come back from the save, not from the first run.
            var screen = config($"show {Panel}\n", s);
            Assert.Contains("BGMVolume =-0.5", screen);
            Assert.Contains("SEVolume =0.25", screen);
            Assert.Equal(-40f, mixer("BGMVolume"));
        }

        [Fact]
        public void optionsChangeTheConfigurationAndResetRestoresTheDefaults()
        {
            var s = save();
            // Each flag control is clicked once, so it flips from its default; FPS60 starts on,
            // since a reset turns it back on, and this click turns it off.
            var screen = config($"select {Panel}/GuardType 0\nselect {Panel}/GuardArea 0.5\nselect {Panel}/AutoAim 1\n" +
                                $"click {Panel}/HidePad\nclick {Panel}/LiteMode\nclick {Panel}/CameraShakeOff\nclick {Panel}/AutoAttack\n" +
                                $"click {Panel}/FPS60\nwait 2\nshow {Panel}\nshow HeavyProcess\nclick GUITitle/Config/ExitConfig\n", s);
            Assert.Contains("GuardArea =0.5", screen);
            Assert.Contains("\"セミオート\"", screen);
            // With lite mode on, the HeavyProcess object is not shown, and its show prints this
            // placeholder instead.
            Assert.Contains("(nothing on the screen)", screen);   // lite mode hides the heavy process
            var c = configuration;
            Assert.Equal((0, 1, 0.5f), (c.guardType, c.autoAim, c.guradArea));
            foreach (var f in new[] { Configuration.Flag.HidePad, Configuration.Flag.LiteMode, Configuration.Flag.DisableCameraShake, Configuration.Flag.AutoAttack })
                Assert.True(c.isFlag(f), f.ToString());
            Assert.False(c.isFlag(Configuration.Flag.FPS60));
            // With FPS60 off the frame rate is 30; the hi-res test checks 60 while FPS60 stays on.
            Assert.Equal(30, Application.targetFrameRate);

            // A reset on the same folder: HeavyProcess reappears, lite mode is off and the guard
            // area loses 0.5.
            screen = config($"click {Panel}/ResetToDefault\nwait 2\nshow {Panel}\nshow HeavyProcess\nclick GUITitle/Config/ExitConfig\n", s);
            Assert.Contains("HeavyProcess", screen);
            Assert.Contains("LiteMode (off)", screen);
            Assert.DoesNotContain("GuardArea =0.5", screen);
            Assert.True(configuration.isFlag(Configuration.Flag.FPS60));
            Assert.False(configuration.isFlag(Configuration.Flag.HidePad));
        }

        // The hi-res toggle turns its own setting on and off; the 60 FPS setting and the frame rate stay.
        [Fact]
        public void hiResToggleTurnsOnAndOffAndLeavesTheFrameRate()
        {
            var s = save();
            // Two toggles on one folder: the first launch turns HiRes on and the second turns it
            // off, while FPS60 and the 60 FPS rate stay unchanged across both.
            config($"click {Panel}/HiRes\nclick GUITitle/Config/ExitConfig\n", s);
            Assert.True(configuration.isFlag(Configuration.Flag.HiRes));
            Assert.Contains("FPS60 (on)", config($"show {Panel}\n", s));
            config($"click {Panel}/HiRes\nclick GUITitle/Config/ExitConfig\n", s);
            Assert.False(configuration.isFlag(Configuration.Flag.HiRes));
            Assert.True(configuration.isFlag(Configuration.Flag.FPS60));
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Contains("HiRes (off)", config($"show {Panel}\n", s));
        }

        [Fact]
        public void padLayoutIsSavedAndAnnounced()
        {
            var s = save();
            var session = new Host.Session(s);
            // One session is kept open so the handler below can be attached before ExitButton. The
            // mouse is held at 1500,300 while Button0 is clicked and released after 12 frames,
            // which stores that spot as Button0's position.
            session.run($"wait 5\nclick GUITitle/ConfigButton\nselect {Panel}/GuardType 1\nclick {Panel}/ButtonLayout\nwait 2\n" +
                        $"mouse 1500 300\nclick {Panel}/Layout/Button0\nwait 12\nmouse up\nselect {Panel}/Layout/SizeSlider 0.7\n" +
                        $"click {Panel}/Layout/Button1\nclick {Panel}/Layout/ReverseButton\nclick {Panel}/Layout/SwapButton\n");
            int announced = 0;
            // Attached after the layout edits, this counts only what ExitButton raises; exactly
            // one announcement is expected.
            SystemManager.Instance.onPadLayoutChanged += () => announced++;
            var screen = session.run($"click {Panel}/Layout/ExitButton\nshow {Panel}/Layout\nclick GUITitle/Config/ExitConfig\n");
            Assert.Equal(1, announced);
            Assert.Contains("(nothing on the screen)", screen);

            // A fresh launch reloads the save, so the checks below read the layout from disk
            // rather than from the edited session.
            Harness.run("wait 5\n", s);
            var c = configuration;
            Assert.Equal(new Vector2(1500, 300), c.buttonPositions[0]);
            // Only Button0 was resized; Button1's size stays -1.
            Assert.Equal((0.7f, -1f), (c.buttonSize[0], c.buttonSize[1]));
            foreach (var f in new[] { Configuration.Flag.CustomPad, Configuration.Flag.ReverseGuard, Configuration.Flag.CustomGuard })
                Assert.True(c.isFlag(f), f.ToString());
            // The static getter answers the same stored position as the configuration's array.
            Assert.Equal(new Vector2(1500, 300), GUIButtonLayout.getButtonPosition(0));
        }

        [Fact]
        public void renameIsKeptInPlayerPrefs()
        {
            var s = save();
            config($"text {Panel}/Name Jiro\nclick GUITitle/Config/ExitConfig\n", s);
            // The save folder's PlayerPrefs.json is read directly, showing that the name is
            // written there.
            Assert.Contains("\"Jiro\"", File.ReadAllText(Path.Combine(s, "PlayerPrefs.json")));
            Assert.Contains("Name [Jiro]", config($"show {Panel}/Name\n", s));
        }

        [Fact]
        public void purchaseShowsThePriceAndAnswersUnpaid()
        {
            var s = save();
            var screen = config($"click {Panel}/Purchase\nwait 21\nshow {Panel}/PurchaseMessage\n" +
                                $"click {Panel}/PurchaseMessage/ButtonYes\nshow {Panel}/PurchaseMessage\nclick {Panel}/PurchaseMessage/ButtonOK\nshow {Panel}/Purchase\n", s);
            Assert.Contains("\"購入 ¥480\"", screen);
            Assert.Contains("\"支払いが承認されませんでした\"", screen);
            // After the refused payment the Purchase button does not show as disabled, and the
            // Purchased flag stays unset.
            Assert.DoesNotContain("(disabled)", screen);
            Assert.False(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.Purchased));
        }

        [Fact]
        public void achievementsLeaderboardAndManualReachTheServices()
        {
            var s = save();
            var screen = config($"click {Panel}/Achievement\nclick {Panel}/Ranking\nclick {Panel}/Manual\nwait 21\nshow {Panel}/ManualMessage\n" +
                                $"click {Panel}/ManualMessage/ButtonYes\n", s);
            Assert.Contains("\"マニュアルをブラウザで開きますか？\"", screen);
            Assert.Equal(1, UnityEngine.SocialPlatforms.Local.achievementsUIShown);
            Assert.Equal(1, UnityEngine.SocialPlatforms.Local.leaderboardUIShown);
            Assert.Equal(new[] { "http://manual.example/curseddungeons/manual/ja-jp/" }, Application.openedUrls);
        }
    }
}
