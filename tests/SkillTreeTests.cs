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
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Right", 131) +
                $"click {tree}/Skill13\nclick {tree}/PurchaseButton\nwait 21\nshow {tree}/MessageBox\nclick {tree}/MessageBox/ButtonYes\nwait 2\n" +
                $"show {tree}/Skill13\n", save);

            Assert.Contains("PriceText \"300\"", screen);
            Assert.Contains("Price \"600\"", screen);                      // the next level
            Assert.Equal(0, SystemManager.Instance.userData.coins);
            Assert.Equal(storage + 10, SystemManager.Instance.skillData.storage);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.True(SystemManager.Instance.userData.hasSkill(13));
            Assert.Equal(storage + 10, SystemManager.Instance.skillData.storage);
        }
    }
}
