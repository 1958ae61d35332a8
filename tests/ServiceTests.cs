// The service stand-ins: a purchase answers unpaid unless the test itself allows it; NCMB answers queries
// from its file; saved games, scores, ads and the rewarded-video plugin behave as the game expects.
using System;
using System.IO;
using CompleteProject;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using NCMB;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Engine.reset();
            Application.setPersistentDataPath(Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void purchaseAnswersUnpaidUnlessTheTestAllowsIt()
        {
            var purchaser = new GameObject("Purchaser").AddComponent<Purchaser>();
            bool? receipt = null;
            purchaser.onInitialiezed += r => receipt = r;
            Engine.step();
            Assert.True(purchaser.IsInitialized());
            Assert.False(receipt);
            Assert.False(string.IsNullOrEmpty(purchaser.GetProductInfo().metadata.localizedPriceString));

            (bool ok, PurchaseFailureReason why)? answer = null;
            purchaser.onPurchaseFinished = (ok, why) => answer = (ok, why);
            purchaser.BuyNonConsumable();
            Assert.Equal((false, PurchaseFailureReason.PaymentDeclined), answer);
            Assert.False(purchaser.GetProductInfo().hasReceipt);

            Purchaser.testPurchaseSucceeds = true;
            try
            {
                purchaser.BuyNonConsumable();
                Assert.True(answer.Value.ok);
                Assert.True(purchaser.GetProductInfo().hasReceipt);
            }
            finally { Purchaser.testPurchaseSucceeds = false; }
        }

        [Fact]
        public void ncmbAnswersQueriesFromItsFile()
        {
            for (int i = 0; i < 5; i++)
            {
                var obj = new NCMBObject("History");
                obj["worldID"] = i % 2;
                obj["playtime"] = 10.5f - i;
                obj["message"] = "m" + i;
                obj.SaveAsync(e => Assert.Null(e));
                Assert.False(string.IsNullOrEmpty(obj.ObjectId));
            }
            var query = new NCMBQuery<NCMBObject>("History");
            query.WhereEqualTo("worldID", 0);
            query.OrderByAscending("playtime");
            query.Limit = 2;
            query.FindAsync((list, e) =>
            {
                Assert.Null(e);
                Assert.Equal(new object[] { "m4", "m2" }, list.ConvertAll(o => o["message"]));
                Assert.Equal(0L, list[0]["worldID"]);
                Assert.Equal(6.5, list[0]["playtime"]);
            });
        }

        [Fact]
        public void savedGamesAreKeptInAFolder()
        {
            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(ok => Assert.True(ok));
            Assert.True(Social.Active.localUser.authenticated);

            var client = (Social.Active as PlayGamesPlatform).SavedGame;
            client.OpenWithAutomaticConflictResolution("System", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) =>
            {
                Assert.Equal(SavedGameRequestStatus.Success, status);
                Assert.Equal(TimeSpan.Zero, game.TotalTimePlayed);
                var update = new SavedGameMetadataUpdate.Builder().WithUpdatedPlayedTime(TimeSpan.FromMinutes(7)).WithUpdatedDescription("Saved").Build();
                client.CommitUpdate(game, update, new byte[] { 1, 2, 3 }, (s, g) => Assert.Equal(SavedGameRequestStatus.Success, s));
            });
            client.OpenWithAutomaticConflictResolution("System", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) =>
            {
                Assert.Equal(TimeSpan.FromMinutes(7), game.TotalTimePlayed);
                client.ReadBinaryData(game, (s, data) => Assert.Equal(new byte[] { 1, 2, 3 }, data));
            });

            Social.ReportScore(55, "LEADERBOARD_ID_NORMAL", ok => Assert.True(ok));
            Assert.Contains("LEADERBOARD_ID_NORMAL\t55", File.ReadAllText(UnityEngine.SocialPlatforms.Local.scoresFile));
            int shown = UnityEngine.SocialPlatforms.Local.leaderboardUIShown;
            Social.ShowLeaderboardUI();
            Assert.Equal(shown + 1, UnityEngine.SocialPlatforms.Local.leaderboardUIShown);
        }

        class Listener : IUnityAdsListener
        {
            public string log = "";
            public void OnUnityAdsReady(string placementId) { }
            public void OnUnityAdsDidError(string message) => log += "error ";
            public void OnUnityAdsDidStart(string placementId) => log += "start " + placementId + " ";
            public void OnUnityAdsDidFinish(string placementId, ShowResult showResult) => log += showResult + " ";
        }

        [Fact]
        public void anAdPlaysAtOnce()
        {
            var listener = new Listener();
            Advertisement.Initialize("game", false);
            Advertisement.AddListener(listener);
            Assert.True(Advertisement.IsReady("rewardedVideo"));
            Advertisement.Show("rewardedVideo");
            Advertisement.RemoveListener(listener);
            Assert.Equal("start rewardedVideo Finished ", listener.log);
        }

        class RewardReceiver : MonoBehaviour
        {
            public int rewards;
            public void BOSSVideoReward() => rewards++;
        }

        [Fact]
        public void theRewardedVideoPluginTellsItsReceiver()
        {
            var receiver = new GameObject("BossArea").AddComponent<RewardReceiver>();
            using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("_ShowRewardVideo", "BOSS");
            }
            Assert.Equal(0, receiver.rewards);
            Engine.step();
            Assert.Equal(1, receiver.rewards);
            Engine.step();
            Assert.Equal(1, receiver.rewards);

            Assert.ThrowsAny<Exception>(() => new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT"));
        }
    }
}
