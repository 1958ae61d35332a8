// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): the local player signs in at
// once; reported scores are kept in a file under persistentDataPath; the leaderboard UI prints each board's scores,
// best first, to standard output (as the service's screen shows them); both UIs count that they were asked.
using System;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        internal static void reset() { Active = new Local(); Local.achievementsUIShown = Local.leaderboardUIShown = 0; }   // Engine.reset: a fresh process
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The platform of a machine without a game service: everything stays on this machine.
    public class Local : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        }

        // What the host and tests read: how often each UI was asked for, and the file of reported scores
        // (one "board<TAB>score" line per report).
        public static int achievementsUIShown, leaderboardUIShown;
        public static string scoresFile => Path.Combine(Application.persistentDataPath, "Social", "scores.txt");

        public ILocalUser localUser { get; } = new LocalUser();

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = true;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(scoresFile));
                File.AppendAllText(scoresFile, board + "\t" + score + "\n");
            }
            catch (IOException) { ok = false; }
            callback?.Invoke(ok);
        }

        public void ShowAchievementsUI() => achievementsUIShown++;
        public void ShowLeaderboardUI()
        {
            leaderboardUIShown++;
            var lines = File.Exists(scoresFile) ? File.ReadAllLines(scoresFile) : new string[0];
            foreach (var board in lines.Select(l => l.Split('\t')).Where(p => p.Length == 2).GroupBy(p => p[0]))
            {
                Console.WriteLine("Leaderboard " + board.Key);
                int rank = 0;
                foreach (var score in board.Select(p => long.Parse(p[1])).OrderByDescending(v => v))
                    Console.WriteLine("  " + ++rank + ". " + score);
            }
        }
    }
}
