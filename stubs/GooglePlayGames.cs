// Stand-in for the sign-in and cloud-save service (GooglePlayGames): no account or server is
// reached. Authenticate signs the local player in; achievements and scores are recorded per id and
// answered true while signed in, false otherwise; the platform screens only record that they were
// shown; saved games are slots kept in memory by name. Signed out, every call answers a failure.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        public static bool DebugLogEnabled;
        bool signedIn;
        readonly SavedGameClient savedGames;

        /// <summary>Host: achievement progress and the scores reported, by id.</summary>
        public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public readonly Dictionary<string, List<long>> Scores = new Dictionary<string, List<long>>();
        /// <summary>Host: the names of the platform screens shown.</summary>
        public readonly List<string> ScreensShown = new List<string>();

        PlayGamesPlatform() { savedGames = new SavedGameClient(this); }

        public static PlayGamesPlatform Instance { get { return instance; } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // The configuration is ignored and the platform is made without it, unlike the plugin,
            // which sets up its client from it.
            if (instance == null) instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null) instance = new PlayGamesPlatform();
            UnityEngine.Social.Active = instance;
            return instance;
        }

        public ISavedGameClient SavedGame { get { return savedGames; } }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            // The silent flag is ignored. Every call signs in and calls back true at once, unlike
            // the plugin, whose sign-in can fail and, when silent, shows no sign-in screen.
            signedIn = true;
            if (callback != null) callback(true);
        }

        public void SignOut() { signedIn = false; }
        public bool IsAuthenticated() { return signedIn; }

        public void IncrementAchievement(string id, int steps, Action<bool> callback)
        {
            if (signedIn) { double p; Achievements.TryGetValue(id, out p); Achievements[id] = p + steps; }
            if (callback != null) callback(signedIn);
        }

        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            if (signedIn) Achievements[id] = progress;
            if (callback != null) callback(signedIn);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (signedIn)
            {
                if (!Scores.ContainsKey(board)) Scores[board] = new List<long>();
                Scores[board].Add(score);
            }
            if (callback != null) callback(signedIn);
        }

        public void ShowAchievementsUI() { ScreensShown.Add("achievements"); }
        public void ShowLeaderboardUI() { ScreensShown.Add("leaderboard"); }

        class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
        }

        class SavedGameClient : ISavedGameClient
        {
            readonly PlayGamesPlatform platform;
            readonly Dictionary<string, byte[]> slots = new Dictionary<string, byte[]>();
            public SavedGameClient(PlayGamesPlatform platform) { this.platform = platform; }

            static SavedGameRequestStatus Status(PlayGamesPlatform p)
            {
                return p.signedIn ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
            }

            /// <summary>
            /// The source and resolution arguments are ignored. The stub keeps one copy per name,
            /// so there is never a conflict to resolve.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolution,
                                                            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                SavedGameRequestStatus status = Status(platform);
                if (status == SavedGameRequestStatus.Success && !slots.ContainsKey(filename)) slots[filename] = new byte[0];
                callback(status, status == SavedGameRequestStatus.Success ? new Metadata { Filename = filename } : null);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
            {
                SavedGameRequestStatus status = Status(platform);
                callback(status, status == SavedGameRequestStatus.Success ? (byte[])slots[metadata.Filename].Clone() : null);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data,
                                     Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                SavedGameRequestStatus status = Status(platform);
                if (status == SavedGameRequestStatus.Success) slots[metadata.Filename] = (byte[])data.Clone();
                callback(status, status == SavedGameRequestStatus.Success ? metadata : null);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }

    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success, AuthenticationError }
    public enum ConflictResolutionStrategy { UseUnmerged }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolution,
                                                 Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data,
                          Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            /// <summary>
            /// The description is dropped, unlike the plugin, which stores it with the saved game.
            /// </summary>
            public Builder WithUpdatedDescription(string value) { return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }
}
