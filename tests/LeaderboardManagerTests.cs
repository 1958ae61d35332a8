// app.LeaderboardManager over the NCMB stand-in: user registration, the world's histories and its ranking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using app;
using NCMB;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LeaderboardManagerTests
    {
        /// <summary>
        /// Each test gets a reset engine and its own persistent-data folder, so PlayerPrefs and
        /// objects saved by other tests don't carry over.
        /// </summary>
        public LeaderboardManagerTests()
        {
            Engine.reset();
            Application.setPersistentDataPath(Path.Combine(Path.GetTempPath(), "leaderboard-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Saves one History row in which only the world, user, playtime and clear flag vary, which
        /// is enough to check world filtering, order and ranking.
        /// </summary>
        static void leave(int world, string user, float playtime, bool clear)
        {
            var obj = new NCMBObject("History");
            obj[History.WORLD_ID] = world;
            obj[History.REASON] = 1;
            obj[History.FLOOR] = 3;
            obj[History.POSITION_X] = 1.5f;
            obj[History.POSITION_Y] = -2f;
            obj[History.MESSAGE] = "here " + user;
            obj[History.USERNAME] = user;
            obj[History.PLAYTIME] = playtime;
            obj[History.CLEAR] = clear;
            obj.SaveAsync();
        }

        [Fact]
        public async Task registersAUserAndReadsTheWorldsHistoriesAndRanking()
        {
            string id = await LeaderboardManager.RegisterUser();
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, PlayerPrefs.GetString(LeaderboardManager.UserData.OBJECT_ID));

            leave(7, "a", 300f, true);
            leave(8, "b", 100f, true);
            leave(7, "c", 200f, true);
            // World 7 gets three rows and world 8 one; d has not cleared, so it appears among the
            // histories but not in the ranking.
            leave(7, "d", 50f, false);

            var list = new History[20];
            // The count is for world 7 only, so b's row in world 8 is left out.
            Assert.Equal(3, await LeaderboardManager.GetHistoryList(list, 7));
            Assert.Equal("d", list[0].userName);   // newest first
            Assert.Equal(3, list[0].floor);
            Assert.Equal(1.5f, list[0].positionX);

            var ranking = new List<History>();
            await LeaderboardManager.GetRanking(ranking, 7);
            // Only cleared runs of world 7 are ranked, shortest playtime first: c at 200 comes
            // before a at 300.
            Assert.Equal(new[] { "c", "a" }, ranking.ConvertAll(h => h.userName));

            // With no master seed saved, the call answers false and 0.
            Assert.Equal((false, 0), await LeaderboardManager.GetMasterSeed());
            LeaderboardManager.SendHistory(new HistoryMini { uniqID = id, floor = 2 });
            await LeaderboardManager.SendError(new Error { uniqID = id, log = "boom" });
            new NCMBQuery<NCMBObject>("Error").FindAsync((found, e) => Assert.Equal("boom", found[0][Error.LOG]));
        }
    }
}
