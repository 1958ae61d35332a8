// The time gate (BaseManager.onTimeGate): the second run starts over from the title, with the run's mode saved.
using app;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The time gate's Yes path for a player without ManiacOpened: the No button must not show, and
    /// the reset must keep no maniac mode.
    /// </summary>
    public class TimeGateTests
    {
        [Fact]
        public void theTimeGateStartsTheSecondRunFromTheTitle()
        {
            // Cave progress set beforehand so the last assert can show the reset cleared it.
            var save = Village.newPlayer(sm => sm.scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4));
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Down", 131) + "wait 19\nshow BaseManager/TimeGate\n" +
                "click BaseManager/TimeGate/ButtonYes\nwait 21\nclick BaseManager/TimeGateConfirm/ButtonYes\nwait 10\nshow GUITitle/StartButton\n", save);

            Assert.DoesNotContain("ButtonNo", screen);                       // the maniac way opens later
            Assert.Contains("StartButton\n", screen);                        // back at the title

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.True(SystemManager.Instance.isSecondRun);
            Assert.False(SystemManager.Instance.isManiacMode);
            Assert.False(SystemManager.Instance.scenario.isProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 4));   // the story starts over
        }
    }
}
