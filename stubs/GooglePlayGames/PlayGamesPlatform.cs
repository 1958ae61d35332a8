// Stand-in for GooglePlayGames.PlayGamesPlatform and GooglePlayGames.BasicApi (Google Play Games plugin):
// signs in as the local player (see UnityEngine.SocialPlatforms.Local) and keeps saved games in a folder.
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static PlayGamesPlatform instance;
        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();
        internal static void reset() { instance = null; configuration = default; }   // Engine.reset: a fresh process
        public static PlayGamesClientConfiguration configuration { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => PlayGamesPlatform.configuration = configuration;

        // Makes Play Games the platform behind UnityEngine.Social.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ISavedGameClient SavedGame { get; } = new FolderSavedGameClient();
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

    public struct PlayGamesClientConfiguration
    {
        public bool savedGamesEnabled { get; private set; }

        public class Builder
        {
            bool savedGames;
            public Builder EnableSavedGames() { savedGames = true; return this; }
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { savedGamesEnabled = savedGames };
        }
    }
}
