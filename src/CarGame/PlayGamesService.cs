/*
 * Wraps Google Play Games for sign-in, achievements, leaderboards and a single cloud save slot.
 * Load and Save are asynchronous chains. Each opens the snapshot named by SaveFileName, then
 * either reads it into DataSystem.Parse or commits DataSystem.ToBytes. Every chain ends by raising
 * LoadCompleted, SaveCompleted or Failed. Initialize must run first, because the other calls use
 * PlayGamesPlatform.Instance or cast Social.Active to PlayGamesPlatform, which Activate installs.
 */
using UnityEngine;
using GooglePlayGames;

namespace CarGame {

  public class PlayGamesService {

    /// <summary>
    /// Load and Save both use this name, so they read and write the same snapshot.
    /// </summary>
    public const string SaveFileName = "driftshow1";

    /// <summary>
    /// Failed is raised by a failed open, read or commit in either chain. A handler cannot tell
    /// which step failed.
    /// </summary>
    public static event System.Action LoadCompleted;
    public static event System.Action SaveCompleted;
    public static event System.Action Failed;

    /// <summary>
    /// Each delegate is created on first use and reused on later calls.
    /// </summary>
    private static System.Action<bool> signInCallback = null;
    private static System.Action<bool> silentSignInCallback = null;
    private static System.Action<bool> incrementCallback = null;
    private static System.Action<bool> progressCallback = null;
    private static System.Action<bool> scoreCallback = null;

    public static void Initialize() {

      // An empty builder gives the default client configuration.
      GooglePlayGames.BasicApi.PlayGamesClientConfiguration configuration = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
      GooglePlayGames.PlayGamesPlatform.InitializeInstance(configuration);

      GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
      GooglePlayGames.PlayGamesPlatform.Activate();

    }
    public static void SignIn() {
      if (signInCallback == null) {
        signInCallback = OnSignIn;
      }
      // The false argument asks for interactive sign-in. SignInSilently passes true instead.
      GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(signInCallback, false);
    }
    public static void SignInSilently() {
      if (silentSignInCallback == null) {
        silentSignInCallback = OnSilentSignIn;
      }
      GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(silentSignInCallback, true);
    }
    public static void SignOut() { GooglePlayGames.PlayGamesPlatform.Instance.SignOut(); }
    public static bool IsSignedIn() { return GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated(); }

    /// <summary>
    /// The null check skips raising when nobody has subscribed.
    /// </summary>
    private static void RaiseLoadCompleted() { if (LoadCompleted != null) { LoadCompleted(); } }
    private static void RaiseSaveCompleted() { if (SaveCompleted != null) { SaveCompleted(); } }
    private static void RaiseFailed() { if (Failed != null) { Failed(); } }

    /***************業績***********************************/
    public static void IncrementAchievement(string id, int steps) {
      // Incremental steps go through PlayGamesPlatform directly, not the Social API. The cast
      // throws if Social.Active is some other platform.
      if (incrementCallback == null) {
        incrementCallback = OnAchievementIncremented;
      }
      ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).IncrementAchievement(id, steps, incrementCallback);
    }
    public static void ReportProgress(string id, float progress) {
      if (progressCallback == null) {
        progressCallback = OnProgressReported;
      }
      // Progress is in percent, as UnlockAchievement shows by passing 100.
      UnityEngine.Social.ReportProgress(id, progress, progressCallback);
    }
    public static void UnlockAchievement(string id, System.Action<bool> callback) {
      // The caller's callback is passed straight through and is not cached.
      UnityEngine.Social.ReportProgress(id, 100.0f, callback);
    }

    /*******************リーデーボード*******************/
    public static void ReportScore(string leaderboardId, long score) {
      if (scoreCallback == null) {
        scoreCallback = OnScoreReported;
      }
      // Social.ReportScore takes the score before the leaderboard id.
      UnityEngine.Social.ReportScore(score, leaderboardId, scoreCallback);
    }
    public static void ShowLeaderboard() {
      UnityEngine.Social.ShowLeaderboardUI();
    }
    public static void ShowAchievements() {
      UnityEngine.Social.ShowAchievementsUI();
    }

    /***************セーブデータ*******************************/
    public static void Load() {
      GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveClient = ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SavedGame;
      // Reads from the network only. Conflicts are resolved automatically with the UseUnmerged
      // strategy.
      saveClient.OpenWithAutomaticConflictResolution(SaveFileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseUnmerged, OnLoadOpened);
    }
    private static void OnLoadOpened(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata meta) {
      if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success) {
        GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveClient = ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SavedGame;
        // The read uses the metadata of the snapshot that was just opened.
        saveClient.ReadBinaryData(meta, OnDataRead);
      }
      else {
        RaiseFailed();
      }
    }
    private static void OnDataRead(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, byte[] data) {
      if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success) {
        // Parse fills DataSystem before LoadCompleted fires, so handlers can read Money and
        // ItemCount. Settings stays unchanged until something calls DataSystem.Apply.
        DataSystem.Parse(data);
        RaiseLoadCompleted();
      }
      else {
        RaiseFailed();
      }
    }
    public static void Save() {
      GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveClient = ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SavedGame;
      // Opens the snapshot with the same source and strategy that Load uses.
      saveClient.OpenWithAutomaticConflictResolution(SaveFileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseUnmerged, OnSaveOpened);
    }
    private static void OnSaveOpened(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata meta) {
      if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success) {
        // The payload is built when the open succeeds, so it holds Settings as of that moment, not
        // as of the Save call.
        CommitSave(meta, DataSystem.ToBytes());
      }
      else {
        RaiseFailed();
      }
    }
    private static void CommitSave(GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata meta, byte[] data) {
      GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveClient = ((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SavedGame;
      GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
      // The snapshot description carries the current time.
      builder = builder.WithUpdatedDescription("Saved game at " + System.DateTime.Now.ToString("u"));
      GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder.Build();
      // Writes the bytes and the new description to the opened snapshot and reports to
      // OnSaveCommitted.
      saveClient.CommitUpdate(meta, updatedMetadata, data, OnSaveCommitted);
    }
    private static void OnSaveCommitted(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata meta) {
      if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success) {
        RaiseSaveCompleted();
      }
      else {
        RaiseFailed();
      }
    }
    /// <summary>
    /// The sign-in result is not used here. Callers can check IsSignedIn.
    /// </summary>
    private static void OnSignIn(bool success) {

    }

    private static void OnSilentSignIn(bool success) {

    }

    private static void OnAchievementIncremented(bool success) {

    }

    private static void OnProgressReported(bool success) {

    }

    private static void OnScoreReported(bool success) {

    }

  }

}
