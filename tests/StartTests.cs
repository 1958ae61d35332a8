using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void startsOnAnEmptySaveAndShows()
        {
            var save = Harness.newSave();
            var screen = Harness.run("wait 5\nshow\n", save);
            Assert.False(string.IsNullOrWhiteSpace(screen));
            Assert.DoesNotContain("unknown path", screen);
            Assert.DoesNotContain("exception", screen);
            if (Host.Scenes.type("GUITitle") != null) Assert.Contains("GUITitle", screen);
            if (Host.Scenes.type("SystemManager") != null) Assert.Contains("SystemManager", screen);   // its [RuntimeInitializeOnLoadMethod] ran
        }
    }
}
