using Xunit;
using app;

namespace Tests
{
    // The pet farm (Farm scene), reached from the village's Farm spot.
    public class FarmTests
    {
        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";

        // The village. The title's Start goes there once the tutorial is done (issue 8's Opening and Tutorial);
        // until a test can play those, it calls what Start calls then (SystemManager.startGame).
        static Host.Session village(string save, bool first = true)
        {
            var s = new Host.Session(save);
            s.run(first ? firstLaunch : "wait 5\n");
            Singleton<SystemManager>.Instance.startGame();
            return s;
        }

        // From the village's start: walk to the Farm spot, enter, walk to the farmer and talk.
        const string toFarmer = "wait 30\nkey LeftArrow down\nwait 44\nkey LeftArrow up\nkey DownArrow down\nwait 44\nkey DownArrow up\n" +
            "click GUIInteractableManager/GUIInteractable(Clone)/Button\nwait 40\nkey LeftArrow down\nwait 30\nkey LeftArrow up\n" +
            "click GUIInteractableManager/GUIInteractable(Clone)/Button\nwait 21\n";

        // The farmer's "Find a pet": the first search finds a slime; named Pochi, adopted (Yes: taken along or No).
        static string adopt(bool take) => toFarmer + "click FarmController/Farmer/ButtonYes\nwait 25\nshow FarmController/Shop\n" +
            "text FarmController/Shop/Field Pochi\nclick FarmController/Shop/Purchase\nwait 21\n" +
            $"click FarmController/Shop/JoinMessageBox/{(take ? "ButtonYes" : "ButtonNo")}\nwait 2\nshow FarmController/Shop/FarmCapacityText\n";

        const string petList = "click FarmController/Shop/ExitButton\nwait 21\nclick FarmController/Farmer/ButtonNo\nwait 2\n";
        const string element = "FarmController/PetList/Content/GUIPetSelectElement(Clone)";

        [Fact]
        public void adoptedPetIsNamedTakenAndKept()
        {
            var save = Harness.newSave();
            var screen = village(save).run(adopt(true));
            Assert.Contains("Input \"スライム\"", screen);
            Assert.Contains("FarmCapacityText \"1/2\"", screen);

            screen = village(save, false).run(toFarmer + "click FarmController/Farmer/ButtonNo\nwait 2\nshow FarmController/PetList\nshow GameManager/TempParent\n");
            Assert.Contains("Name \"Pochi\"", screen);
            Assert.Contains("TakeText \"預ける\"", screen);   // taken along: the button leaves it
            Assert.Contains("EnemySlime(Clone)", screen);    // it walks in the farm
            Assert.Equal("Pochi", Singleton<SystemManager>.Instance.pet.name);
        }
    }
}
