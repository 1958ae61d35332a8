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

        // Starts the game (as a new launch) on `save` and runs the commands; returns what show printed and the errors.
        public static string run(string commands, string save = null) =>
            new Host.Session(save ?? newSave()).run(commands);
    }
}
