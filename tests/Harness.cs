// Runs the game through the host's Session from a test, in a fresh save folder unless one is given.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Harness
    {
        // A new empty save folder under the temp directory.
        public static string newSave() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"))).FullName;

        // The battle log's lines now (GUIBattleLog). It shows three, and the lines of what is picked up (the item seed changes
        // every new game) may push a line out within a few frames, so the tests that look for a line read it every frame.
        public static System.Collections.Generic.IEnumerable<string> battleLog() =>
            System.Linq.Enumerable.Select(UnityEngine.Object.FindObjectOfType<app.GUIBattleLog>().GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text);

        // Starts the game (as a new launch) on `save` and runs the commands; returns what show printed and the errors.
        public static string run(string commands, string save = null) =>
            new Host.Session(save ?? newSave()).run(commands);
    }
}
