// Stand-in for GooglePlayGames.BasicApi.SavedGame (Google Play Games plugin): each saved game is a pair of
// files in persistentDataPath/SavedGames: NAME.bin (the data) and NAME.meta (played time in ticks, description).
// Callbacks answer on the next frame's update (not inside the call), as on a device.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }
    public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }

    /// <summary>
    /// Only four metadata members are imitated; the plugin's metadata also carries items such as
    /// the last-modified time.
    /// </summary>
    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public TimeSpan? UpdatedPlayedTime { get; private set; }
        public string UpdatedDescription { get; private set; }

        public class Builder
        {
            TimeSpan? playedTime;
            string description;
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { playedTime = newPlayedTime; return this; }
            public Builder WithUpdatedDescription(string description) { this.description = description; return this; }
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { UpdatedPlayedTime = playedTime, UpdatedDescription = description };
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    class FolderSavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public string Description { get; set; } = "";
            public TimeSpan TotalTimePlayed { get; set; }
        }

        static void later(Action answer)
        {
            Action once = null;
            once = () => { Engine.onUpdate -= once; answer(); };
            Engine.onUpdate += once;
        }

        static string pathOf(string filename, string extension) => Path.Combine(Application.persistentDataPath, "SavedGames", filename + extension);

        /// <summary>
        /// source and resolutionStrategy are ignored, because a single local copy never conflicts;
        /// the plugin uses them to choose between cloud and local versions.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (string.IsNullOrEmpty(filename)) { later(() => callback(SavedGameRequestStatus.BadInputError, null)); return; }
            var meta = new Metadata { IsOpen = true, Filename = filename };
            try
            {
                var path = pathOf(filename, ".meta");
                if (File.Exists(path))
                {
                    var lines = File.ReadAllLines(path);
                    meta.TotalTimePlayed = TimeSpan.FromTicks(long.Parse(lines[0]));
                    if (lines.Length > 1) meta.Description = lines[1];
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
            {
                later(() => callback(SavedGameRequestStatus.InternalError, null));
                return;
            }
            later(() => callback(SavedGameRequestStatus.Success, meta));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (metadata == null || !metadata.IsOpen) { later(() => completedCallback(SavedGameRequestStatus.BadInputError, null)); return; }
            try
            {
                var path = pathOf(metadata.Filename, ".bin");
                var data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                later(() => completedCallback(SavedGameRequestStatus.Success, data));
            }
            catch (IOException) { later(() => completedCallback(SavedGameRequestStatus.InternalError, null)); }
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null) { later(() => callback(SavedGameRequestStatus.BadInputError, null)); return; }
            // Newlines in the description become spaces so the .meta file keeps it on one line;
            // the plugin stores the description unchanged.
            var meta = new Metadata
            {
                Filename = metadata.Filename,
                TotalTimePlayed = updateForMetadata.UpdatedPlayedTime ?? metadata.TotalTimePlayed,
                Description = (updateForMetadata.UpdatedDescription ?? metadata.Description).Replace('\n', ' '),
            };
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pathOf(meta.Filename, "")));
                File.WriteAllBytes(pathOf(meta.Filename, ".bin"), updatedBinaryData);
                File.WriteAllLines(pathOf(meta.Filename, ".meta"), new[] { meta.TotalTimePlayed.Ticks.ToString(), meta.Description });
            }
            catch (IOException) { later(() => callback(SavedGameRequestStatus.InternalError, null)); return; }
            later(() => callback(SavedGameRequestStatus.Success, meta));
        }
    }
}
