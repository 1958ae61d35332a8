// The village (Base scene) from the program's start: the title's Submit goes to the village, the player walks to a
// spot and submits there; the stage select.
using System.IO;
using app;
using Xunit;

namespace Tests
{
    // The ways in: a first launch (name given), the title's Submit to the village, walking, submitting at a spot.
    public static class Village
    {
        public const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 3\n";

        // A next launch: the title, then its Submit (the pad's A) goes to the village.
        public const string enter = "wait 3\nkey Submit down\nwait 2\nkey Submit up\nwait 3\n";

        // Walks with an arrow key (Up/Down/Left/Right) for `frames` frames (2.2 units a frame), then submits at the spot there.
        public static string walkAndSubmit(string arrow, int frames) =>
            $"key {arrow}Arrow down\nwait {frames}\nkey {arrow}Arrow up\nkey Submit down\nkey Submit up\nwait 2\n";

        // Runs `commands` as a launch on `save`, then lets a save that the game writes on a worker thread (requestSave()
        // without isImmediate) land and be swapped in by SystemManager.LateUpdate, as the next frames on a device would.
        public static string play(string commands, string save)
        {
            var session = new Host.Session(save);
            var screen = session.run(commands);
            // Gives the worker thread time to write; the frames after it let LateUpdate swap the
            // save in. Without them, the next launch could read the older save.
            System.Threading.Thread.Sleep(100);
            session.run("wait 2");
            return screen;
        }

        // A new player's save folder (the first launch done), with `progress` made by the game's code and saved by it.
        public static string newPlayer(System.Action<SystemManager> progress = null, string save = null)
        {
            // A fresh folder unless one is given, so tests never share a save.
            save ??= Harness.newSave();
            var session = new Host.Session(save);
            session.run(firstLaunch);
            // Runs only once the session has started, since progress works on
            // SystemManager.Instance.
            if (progress != null) saveWith(session, progress);
            return save;
        }

        // A launch on `save` (on the title) that changes the player's data by the game's code and saves it by the game's save.
        public static void change(string save, System.Action<SystemManager> progress)
        {
            var session = new Host.Session(save);
            // The title's frames run first, so progress changes the data this launch read from the
            // save.
            session.run("wait 3");
            saveWith(session, progress);
        }

        static void saveWith(Host.Session session, System.Action<SystemManager> progress)
        {
            progress(SystemManager.Instance);
            // Immediate, unlike the worker-thread save that play waits for, so no sleep is needed
            // before the next launch.
            SystemManager.Instance.requestSave(true);
            session.run("wait 2");
        }
    }

    public class VillageTests
    {
        [Fact]
        public void theStageSelectShowsTheDungeonsOfTheProgressAndAStageAsksForItsRun()
        {
            var save = Village.newPlayer(sm =>
            {
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4);   // the cave's Normal and Hard
                sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 2);   // Hard opens
            });
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) + "show BaseManager/StageSelect\n" +
                "click BaseManager/StageSelect/Stage0\nwait 1\nshow BaseManager/StageSelect/Window\n" +
                "click BaseManager/StageSelect/Window/Normal\nwait 1\nshow BaseManager/StageSelect/Window/Content\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)\nwait 3\n", save);

            // In the dump two leading spaces mark a direct child of StageSelect, so these match
            // the stage rows only.
            Assert.Contains("  Stage3\n", screen);             // the ruin's row, the forest's not yet
            Assert.DoesNotContain("  Stage1\n", screen);
            Assert.Contains("DungeonName \"洞窟\"", screen);
            Assert.Contains("Hard (disabled)", screen);          // the highest tab opens first
            Assert.Contains("Depth \"推奨Lv26\"", screen);       // the cave's Hard dungeon
            Assert.Contains("Depth \"推奨Lv1\"", screen);        // the Normal tab: dungeon, boss (Lv5), other side
            Assert.DoesNotContain("unknown path", screen);
            // Clicking the element stores the run's settings: the cave, the Normal tab clicked
            // above, a Game run in MainScene.
            Assert.Equal(GameDef.StageName.Cave, SystemManager.Instance.setting.stageName);
            Assert.Equal(GameDef.Difficulty.Normal, SystemManager.Instance.setting.difficulty);
            Assert.Equal(SystemManager.PlayMode.Game, SystemManager.Instance.playMode);
            Assert.Equal("MainScene", SystemManager.Instance.nextSceneName);
        }
    
        [Fact]
        public void aBossStageAsksForItsBossSceneAndTheArenaAsksBeforeItStarts()
        {
            var save = Village.newPlayer(sm =>
            {
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 1);   // the cave's boss
                sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);      // the arena with it
            });
            const string select = "BaseManager/StageSelect";
            Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) +
                $"click {select}/Stage0\nwait 1\nclick {select}/Window/Content/Element(Clone)#2\nwait 2\n", save);
            Assert.Equal("CaveBoss", SystemManager.Instance.nextSceneName);
            // The boss's level, the Lv5 the Normal tab lists for it.
            Assert.Equal(5, SystemManager.Instance.bossLevel);

            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) +
                $"click {select}/Stage9\nwait 1\nclick {select}/Window/Content/Element(Clone)\nwait 21\nshow {select}/Window/MBArena\n" +
                $"click {select}/Window/MBArena/ButtonYes\nwait 2\n", save);
            Assert.Contains("アリーナに挑戦しますか？", screen);
            // The dump writes a text's line break as backslash and n, so the pattern holds a
            // doubled backslash.
            Assert.Contains("★10F\\nコイン[1000] 古代のコイン[5]", screen);
            Assert.Equal("Arena", SystemManager.Instance.nextSceneName);
            Assert.Equal(SystemManager.PlayMode.Arena, SystemManager.Instance.playMode);
            Assert.Equal(GameDef.Difficulty.Normal, SystemManager.Instance.setting.difficulty);
        }
    
        // The list of a dungeon opened after another's keeps its order (the pool's elements come back as they stood): dungeon, boss, other side.
        [Fact]
        public void aDungeonsListOpenedAfterAnothersKeepsItsOrder()
        {
            var save = Village.newPlayer(sm =>
            {
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4);   // the cave: five elements
                sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);
                sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 2);   // the ruin: three
            });
            const string select = "BaseManager/StageSelect";
            // The cave's list (five elements) is opened and closed first, so the ruin's list is
            // built from the pooled elements. Submit opens the stage select again.
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) + $"click {select}/Stage0\nwait 1\nclick {select}/ExitButton\nwait 1\n" +
                "key Submit down\nkey Submit up\nwait 2\n" + $"click {select}/Stage3\nwait 1\nshow {select}/Window/Content\nshow {select}/Window/Content/Element(Clone)#2\n" +
                $"click {select}/Window/Content/Element(Clone)#2\nwait 2\n", save);
            // Cut at the last "Element(Clone)\n" so the separate dump of element #2 does not count
            // its place name twice.
            var places = System.Text.RegularExpressions.Regex.Matches(screen.Substring(0, screen.LastIndexOf("Element(Clone)\n")), "PlaceName \"(.*?)\"");
            // Exactly the ruin's three in order; a leftover or reordered element from the cave's
            // five would break this.
            Assert.Equal("ダンジョン,ボス,ダンジョン(裏)", string.Join(",", System.Linq.Enumerable.Select(places, m => m.Groups[1].Value)));
            Assert.Equal("RuinBoss", SystemManager.Instance.nextSceneName);   // the second element: the ruin's boss
        }

        [Fact]
        public void thePauseButtonOpensTheInventoryAndItsExitGoesBackToTheVillage()
        {
            var save = Village.newPlayer();
            var screen = Harness.run(Village.enter + "click BaseManager/PauseButton\nwait 1\nshow BaseManager/Inventory\n" +
                "click BaseManager/Inventory/ExitButton\nwait 1\nshow BaseManager\n", save);

            Assert.Contains("StatusText \"Lv.1\\nHP15/15 MP50/50\"", screen);
            Assert.Contains("Equipment2\n", screen);                       // the worn armour among the equipment
            // A new player's bag holds three items.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(screen, "ItemSlot\\(Clone\\)").Count);   // the bag
            // Only the dump taken after the exit button, so the inventory shown earlier does not
            // count.
            var after = screen.Substring(screen.LastIndexOf("BaseManager\n"));
            Assert.DoesNotContain("Inventory", after);
            Assert.Contains("PauseButton", after);
        }

        // The village's inventory is the dungeon's: a bag item shows its information and goes on in an equipment slot; it locks.
        [Fact]
        public void theVillageInventoryInspectsEquipsAndLocks()
        {
            var save = Village.newPlayer();
            const string bag = "BaseManager/Inventory/";
            var screen = Harness.run(Village.enter + "click BaseManager/PauseButton\nwait 1\nclick " + bag + "ScrollViewContent/ItemSlot(Clone)#2\nwait 1\n" +
                "show " + bag + "ItemInfoWindow\nclick " + bag + "Equipment0\nwait 1\nclick " + bag + "ScrollViewContent/ItemSlot(Clone)#3\nwait 1\n" +
                "click " + bag + "LockButton\nwait 1\nclick " + bag + "ExitButton\nwait 1\n", save);
            Assert.DoesNotContain("exception", screen);
            Assert.Contains("TextLeft \"弓\"", screen);                     // the bow's information
            Assert.Equal(WeaponData.Category.Bow, InventoryManager.inventory.weapons[0].category);   // into weapon A
            Assert.True(InventoryManager.inventory.armor.isLocked);
        }

        // The on-screen stick (held while the screen is touched) walks the player in the village to the farm's spot, and in the farm to the farmer.
        [Fact]
        public void theStickWalksInTheVillageAndTheFarm()
        {
            var save = Village.newPlayer();
            // A touch at 100,100 comes before the stick, since the stick only moves while the
            // screen is touched. It is released before Submit.
            string stick(string xy, int frames) => $"mouse 100 100\nstick {xy}\nwait {frames}\nstick 0 0\nmouse up\nkey Submit down\nkey Submit up\n";
            // The first leg has no release or Submit and turns straight into the second, whose
            // Submit at the farm's spot enters the Farm. The third leg reaches the farmer.
            var screen = Harness.run(Village.enter + "wait 30\nmouse 100 100\nstick -1 0\nwait 44\n" + stick("0 -1", 44) + "wait 40\n" +
                stick("-1 0", 30) + "wait 21\nshow FarmController/Farmer\n", save);
            Assert.Equal("Farm", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("ButtonYes\n    Text \"ペットを探す\"", screen);   // the farmer asks
        }

        // The trainer (left of the start) asks whether to replay the tutorial; Yes starts it.
        [Fact]
        public void theTrainerReplaysTheTutorial()
        {
            var save = Village.newPlayer();
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Left", 131) + "wait 19\nshow BaseManager/TrainerMBox\n" +
                "click BaseManager/TrainerMBox/ButtonYes\nwait 10\n", save);
            Assert.Contains("Message \"チュートリアルをもう一度受けますか？\"", screen);
            Assert.Equal("Tutorial", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(SystemManager.PlayMode.Tutorial, SystemManager.Instance.playMode);
        }

        // The ending's spot (right, then down): Yes plays the ending, and from then on the stage select holds the Sanctuary.
        [Fact]
        public void theEndingPlaysAndOpensTheSanctuary()
        {
            var save = Village.newPlayer();
            // The walk right has no Submit; only the spot reached after walking down is submitted
            // at.
            var screen = Harness.run(Village.enter + "key RightArrow down\nwait 44\nkey RightArrow up\n" + Village.walkAndSubmit("Down", 44) +
                "wait 19\nshow BaseManager/EndingMBox\nclick BaseManager/EndingMBox/ButtonYes\nwait 10\nshow GUIOpening/Message\n", save);
            Assert.Contains("Message \"エンディングを見ますか？\"", screen);
            Assert.Contains("Message \"魔物は去り", screen);                    // the ending's story
            Assert.Equal("Ending", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            // A later launch, so the Sanctuary must come from the saved progress.
            screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage8\nwait 1\n" +
                "show BaseManager/StageSelect/Window/DungeonName\n", save);
            Assert.Contains("DungeonName \"聖域\"", screen);
        }

        // Old coins and fine ore are two materials: the village inventory lists each with its own count.
        [Fact]
        public void oldCoinsAndFineOreAreCountedApart()
        {
            var save = Village.newPlayer(sm =>
            {
                // Added through the game's inventory so the game's save writes them.
                app.manager.GameManager.inventory.addMaterial(Inventory.Material.OldCoin, 18);    // an arena's rewards
                app.manager.GameManager.inventory.addMaterial(Inventory.Material.Material2, 4);   // the mine's fine ore
            });
            var screen = Harness.run(Village.enter + "click BaseManager/PauseButton\nwait 1\nshow BaseManager/Inventory/MaterialContent\n", save);
            Assert.Contains("Information \"古代のコイン 18\"", screen);
            Assert.Contains("Information \"良質な鉱石 4\"", screen);
            // oldCoin reads the same count as the OldCoin material.
            Assert.Equal(18, InventoryManager.inventory.oldCoin);
        }

        [Fact]
        public void theWorldMapAskedForByARunsResultOpensOnArrivalWithCloudsOverUnreachedLandsAndLeavesToTheVillage()
        {
            var save = Village.newPlayer();
            var session = new Host.Session(save);
            session.run("wait 3\n");
            // Set after the title has loaded and before Submit enters the village; arriving clears
            // it again.
            SystemManager.Instance.showWorldMap = true;                      // as the result screen's world map button does
            var screen = session.run("key Submit down\nwait 2\nkey Submit up\nwait 3\nshow BaseManager/StageSelect\n" +
                "click BaseManager/StageSelect/ExitButton\nwait 1\nshow BaseManager/StageSelect\nshow BaseManager/Village\n");

            // A new player has reached none of the ruin, volcano or castle, so a cloud for each
            // comes before Stage0.
            Assert.Contains("StageSelect\n  CloudRuin\n  CloudVolcano\n  CloudCastle\n  Stage0\n", screen);
            Assert.False(SystemManager.Instance.showWorldMap);
            Assert.Contains("(nothing on the screen)", screen);               // the map closed
            Assert.Contains("Village\n", screen);                            // the village shows again
        }

        // The time gate once the sand boss's maniac way is open (BossArea adds ManiacOpened): its No button takes the maniac way.
        [Fact]
        public void theOpenedManiacWayStartsAManiacSecondRun()
        {
            var save = Village.newPlayer(sm => sm.scenario.addSenario(Scenario.ScenarioFlag.ManiacOpened));
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 131) + "wait 19\nshow BaseManager/TimeGate\n" +
                "click BaseManager/TimeGate/ButtonNo\nwait 21\nclick BaseManager/TimeGateConfirm/ButtonYes\nwait 10\n", save);
            Assert.Contains("TimeGateText \"マニアックの道が開かれています\"", screen);
            Assert.Contains("ButtonNo\n    Text \"マニアック\"", screen);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.True(SystemManager.Instance.isManiacMode);
            // The time gate's reset clears the story, yet this flag stays.
            Assert.True(SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.ManiacOpened));   // kept by the reset
        }
    }
}
