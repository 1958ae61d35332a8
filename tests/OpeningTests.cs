using System.IO;
using Xunit;

namespace Tests
{
    public class OpeningTests
    {
        /// <summary>
        /// The registration that later launches rely on. Once it has run, the title offers
        /// StartButton rather than NewGameButton.
        /// </summary>
        const string firstLaunch = "wait 5\nclick GUITitle/NewGameButton\nwait 21\nclick GUITitle/PrivacyPolicy/ButtonYes\nwait 5\n" +
            "text GUITitle/Registration Tarou\nclick GUITitle/Submit\nwait 21\nclick GUITitle/NameConfirm/ButtonYes\nwait 30\n";

        // A new player's Start: the opening text, Skip, then the tutorial scene.
        [Fact]
        public void startShowsTheOpeningAndSkipLeadsToTheTutorial()
        {
            var save = Harness.newSave();
            Harness.run(firstLaunch, save);
            var screen = Harness.run("wait 5\nclick GUITitle/StartButton\nwait 10\nshow GUIOpening\nclick GUIOpening/Skip\nwait 130\nshow\n", save);
            Assert.Contains("Message \"かつてこの地には", screen);
            Assert.Contains("SkipText \"スキップ\"", screen);
            Assert.Contains("GUITutorial", screen);
            Assert.DoesNotContain("Exception", screen);
        }

        // The village's ending handler loads the Ending: the story, then THE END, and the title button goes back to the title.
        [Fact]
        public void endingEndsWithTheEndAndReturnsToTheTitle()
        {
            var save = Harness.newSave();
            Harness.run(firstLaunch, save);
            // A Session keeps one program alive across runs, so gotoEnding acts on the same
            // SystemManager that the next run shows.
            var session = new Host.Session(save);
            session.run("wait 5\n");
            app.SystemManager.Instance.gotoEnding();   // what BaseManager.onGotoEnding does after its save
            var screen = session.run("wait 10\nshow GUIOpening\nclick GUIOpening/Skip\nwait 600\nshow GUIOpening\nclick GUIOpening/TitleButton\nwait 200\nshow\n");
            // THE END is first shown transparent and later opaque. The "\n" right after the quote
            // tells the two lines apart.
            Assert.Contains("TheEnd \"THE END\" (transparent)", screen);
            Assert.Contains("TheEnd \"THE END\"\n", screen);
            Assert.Contains("TitleButton", screen);
            Assert.Contains("StartButton", screen);
            Assert.DoesNotContain("Exception", screen);
        }
    }
}
