// The skill tree (GUISkillTree, the variety store from BaseManager), from the program's start: buy a skill, applySkill; saved.
using app;
using Xunit;

namespace Tests
{
    public class SkillTreeTests
    {
        [Fact]
        public void buysTheStorageSkillWhichWidensTheChestAndKeepsItInTheSave()
        {
            var save = Village.newPlayer();
            const string tree = "BaseManager/VarietyStore";
            int storage = SystemManager.Instance.skillData.storage;
            // The variety store lies further Right than the shop: 131 steps against 44.
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Right", 131) +
                $"click {tree}/Skill13\nclick {tree}/PurchaseButton\nwait 21\nshow {tree}/MessageBox\nclick {tree}/Skill26\nclick {tree}/MessageBox/ButtonYes\nwait 2\n" +
                $"show {tree}/Skill13\n", save);

            Assert.Contains("PriceText \"300\"", screen);
            Assert.Contains("Skill26: not clickable", screen);              // while the box asks, the other skills wait
            Assert.Contains("Price \"600\"", screen);                      // the next level
            // Skill13's first level costs 300, all of a new player's coins.
            Assert.Equal(0, SystemManager.Instance.userData.coins);
            // One level of the storage skill widens the chest by 10.
            Assert.Equal(storage + 10, SystemManager.Instance.skillData.storage);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.True(SystemManager.Instance.userData.hasSkill(13));
            Assert.Equal(storage + 10, SystemManager.Instance.skillData.storage);
        }

        // Every group of MasterTable.skillList stands in the tree with its name; the sword's arts, once learnt, answer W in a run.
        [Fact]
        public void everySkillIsNamedAndALearntArtIsUsedWithW()
        {
            // 800 coins on top of the 300, enough for Skill26's first level.
            var save = Village.newPlayer(sm => sm.userData.addCoin(800));
            const string tree = "BaseManager/VarietyStore";
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Right", 131) + $"show {tree}\nclick {tree}/Skill53\nwait 1\nshow {tree}/ItemName\n" +
                $"click {tree}/Skill26\nwait 1\nshow {tree}/ItemName\nclick {tree}/PurchaseButton\nwait 21\nclick {tree}/MessageBox/ButtonYes\nwait 2\n", save);
            // Each skill node shows as its own line indented by two spaces.
            Assert.Equal(18, System.Text.RegularExpressions.Regex.Matches(screen, "\n  Skill\\d+\n").Count);   // Luck ... BoomerangArts
            Assert.Contains("ItemName \"ブーメランのアーツ\"", screen);
            Assert.Contains("ItemName \"剣のアーツ\"", screen);
            Assert.True(SystemManager.Instance.userData.hasSkill(26));        // SwordArts, its first level

            var s = new Host.Session(save);                                     // the cave, with the sword as weapon A
            // Stage0 with its first element is the cave.
            s.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage0\nwait 1\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)\nwait 60\n");
            var player = app.manager.GameManager.player;
            var mp = player.mp;
            var arts = false;
            s.run("key W down");
            // The art may take some frames to begin. Up to 5 one-frame waits are made, stopping at
            // the first one that sees SwordArts0.
            for (int i = 0; i < 5 && !arts; i++) { s.run("wait 1"); arts = player.isState(Player.State.SwordArts0); }
            s.run("key W up\nwait 1");
            Assert.True(arts);
            // Using the art costs MP.
            Assert.True(player.mp < mp);
        }
    }
}
