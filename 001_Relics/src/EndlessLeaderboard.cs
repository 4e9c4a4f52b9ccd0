/*
 * Queues the best endless-mode wave reached in an eligible run, saves it per Steam account in
 * PlayerPrefs, uploads it to a Steam leaderboard and serves paged reads of that board. Static
 * calls from gameplay and UI only set shared state on a lazily created persistent instance. Its
 * Update loop then drives the asynchronous find, upload and download calls, with timeouts, a find
 * backoff and an upload throttle. Results come back through Steam call results and reach the
 * single waiting reader through a stored callback.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class EndlessLeaderboard : MonoBehaviour
{
    /// <summary>
    /// One entry as shown to the UI; self marks the signed-in account's own entry.
    /// </summary>
    public struct Row
    {
        public int rank;
        public int waves;
        public string name;
        public bool self;
    }
    public const string BoardName = "endless_waves_v1";
    static EndlessLeaderboard instance;
    /// <summary>
    /// Whether the current run may submit scores; BeginRun sets it, and MarkDebugRun, a debug run
    /// or a test-resumed checkpoint run clears it.
    /// </summary>
    static bool eligible;
    /// <summary>
    /// A zero handle means the board is not yet found for the current account, so Update looks it
    /// up before any upload or download.
    /// </summary>
    SteamLeaderboard_t board;
    CallResult<LeaderboardFindResult_t> find;
    CallResult<LeaderboardScoreUploaded_t> upload;
    CallResult<LeaderboardScoresDownloaded_t> download;
    /// <summary>
    /// Callback of the one outstanding read; while it is non-null, Update downloads entries.
    /// </summary>
    Action<List<Row>, string> receive;
    ELeaderboardDataRequest scope;
    /// <summary>
    /// pending is the best wave recorded but not yet confirmed, and submitted is the highest score
    /// Steam confirmed; an upload is due while pending &gt; submitted.
    /// </summary>
    int page, pending, submitted;
    ulong account;
    bool finding, uploading, loading;
    float findDeadline, uploadDeadline, downloadDeadline, retryAt, uploadAt;
    /// <summary>
    /// Includes the Steam ID, so each account on the machine keeps its own queued wave.
    /// </summary>
    string PendingKey => BoardName + ".pending." + account;
    public static event Action ScoreUploaded;
    static EndlessLeaderboard Service
    {
        get
        {
            if (!instance)
            {
                var owner = new GameObject("Endless Steam leaderboard");
                DontDestroyOnLoad(owner);
                instance = owner.AddComponent<EndlessLeaderboard>();
            }
            return instance;
        }
    }
    public static void Initialize() => _ = Service;
    public static void MarkDebugRun() => eligible = false;
    public static void BeginRun()
    {
        GameManager manager = GameManager.instance;
        eligible = manager && manager.currentPlanetDataSO && manager.currentPlanetDataSO.endlessLevel && !EndlessLeaderboardRules.DebugRun();
    }
    /// <summary>
    /// Keeps a wave only if it beats the queued one: with pending 7, wave 5 is ignored and wave 9
    /// replaces it. The wave is saved at once, so it survives a restart before upload.
    /// </summary>
    public static void RecordCompletedWave(int wave)
    {
        if (EndlessLeaderboardRules.DebugRun() || EndlessCheckpoint.TestResumedRun) eligible = false;
        GameManager manager = GameManager.instance;
        if (!eligible || !manager || manager.thisGamePlayingState != GameManager.GamePlayingState.Playing || !manager.currentPlanetDataSO ||
            !manager.currentPlanetDataSO.endlessLevel || wave < 1) return;
        EndlessLeaderboard service = Service;
        if (!service.CheckAccount() || wave <= service.pending) return;
        service.pending = wave;
        PlayerPrefs.SetInt(service.PendingKey, wave);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Returns false when Steam is not ready or reports no user. When the user changes, it cancels
    /// the in-flight calls and fails any waiting read with "account". It then loads that account's
    /// queued wave and resets the board handle, submitted and timers, so the whole cycle restarts.
    /// </summary>
    bool CheckAccount()
    {
        if (!SteamManager.Initialized) return false;
        ulong id = SteamUser.GetSteamID().m_SteamID;
        if (id == 0) return false;
        if (account != id)
        {
            find?.Cancel();
            upload?.Cancel();
            download?.Cancel();
            finding = uploading = loading = false;
            receive?.Invoke(null, "account");
            receive = null;
            account = id;
            pending = Math.Max(0, PlayerPrefs.GetInt(PendingKey));
            submitted = 0;
            board = default;
            retryAt = uploadAt = 0;
        }
        return true;
    }
    void Awake()
    {
        find = CallResult<LeaderboardFindResult_t>.Create(OnFound);
        upload = CallResult<LeaderboardScoreUploaded_t>.Create(OnUploaded);
        download = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloaded);
    }
    void Update()
    {
        if (eligible && (EndlessLeaderboardRules.DebugRun() || EndlessCheckpoint.TestResumedRun)) eligible = false;
        if (!CheckAccount()) return;
        float now = Time.realtimeSinceStartup;
        // A find with no answer after 20 seconds is cancelled, new requests wait 30 seconds, and
        // the waiting read fails with "timeout".
        if (finding && now > findDeadline)
        {
            find.Cancel();
            finding = false;
            retryAt = now + 30;
            FailRead("timeout");
        }
        // Only clears the flag: pending stays above submitted, so a later upload retries.
        if (uploading && now > uploadDeadline)
        {
            upload.Cancel();
            uploading = false;
        }
        if (loading && now > downloadDeadline)
        {
            download.Cancel();
            loading = false;
            FailRead("timeout");
        }
        if (!SteamUser.BLoggedOn() || now < retryAt) return;
        if (board.m_SteamLeaderboard == 0)
        {
            // The board is looked up only when there is a score to send or a read waiting.
            if (!finding && (pending > submitted || receive != null))
            {
                finding = true;
                findDeadline = now + 20;
                find.Set(SteamUserStats.FindOrCreateLeaderboard(
                    BoardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
                    ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric));
            }
            return;
        }
        // uploadAt spaces upload starts at least 65 seconds apart, retries included. KeepBest has
        // Steam keep the higher of the stored and sent score.
        if (!uploading && pending > submitted && now >= uploadAt)
        {
            uploading = true;
            uploadDeadline = now + 20;
            uploadAt = now + 65;
            upload.Set(SteamUserStats.UploadLeaderboardScore(
                board, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, pending, null, 0));
        }
        if (receive != null && !loading)
        {
            loading = true;
            downloadDeadline = now + 20;
            // Global reads fetch ranks page*10+1 to page*10+10, e.g. page 2 gives 21 to 30. Other
            // scopes request -4 to 5 around the user, and OnDownloaded pages the friends results
            // itself.
            int start = scope == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal ? page * 10 + 1 : -4;
            int end = scope == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal ? start + 9 : 5;
            download.Set(SteamUserStats.DownloadLeaderboardEntries(board, scope, start, end));
        }
    }
    /// <summary>
    /// Replaces any earlier read: the in-flight download is cancelled and the old callback is
    /// dropped without being called. Offline or without an account, it answers "offline" at once.
    /// Otherwise Update downloads on its next frame, with retryAt cleared so a find backoff does
    /// not delay it.
    /// </summary>
    public static void Read(ELeaderboardDataRequest request, int requestedPage, Action<List<Row>, string> callback)
    {
        EndlessLeaderboard service = Service;
        if (!service.CheckAccount() || !SteamUser.BLoggedOn())
        {
            callback(null, "offline");
            return;
        }
        service.download.Cancel();
        service.loading = false;
        service.scope = request;
        service.page = Math.Max(0, requestedPage);
        service.receive = callback;
        service.retryAt = 0;
    }
    /// <summary>
    /// On failure, waits 30 seconds before another find and fails the waiting read. On success,
    /// stores the handle that uploads and downloads need.
    /// </summary>
    void OnFound(LeaderboardFindResult_t result, bool failed)
    {
        finding = false;
        if (failed || result.m_bLeaderboardFound == 0)
        {
            retryAt = Time.realtimeSinceStartup + 30;
            FailRead("failed");
            return;
        }
        board = result.m_hSteamLeaderboard;
    }
    /// <summary>
    /// On success, raises submitted to the confirmed score and deletes the saved key once it covers
    /// pending. A higher wave recorded during the upload keeps pending above submitted, so it is
    /// sent next. On failure nothing changes, and the throttle paces the retry.
    /// </summary>
    void OnUploaded(LeaderboardScoreUploaded_t result, bool failed)
    {
        uploading = false;
        if (!failed && result.m_bSuccess != 0)
        {
            submitted = Math.Max(submitted, result.m_nScore);
            if (submitted >= pending)
            {
                PlayerPrefs.DeleteKey(PendingKey);
                PlayerPrefs.Save();
            }
            ScoreUploaded?.Invoke();
            return;
        }
        Debug.LogWarning("Endless leaderboard upload failed; queued for retry.");
    }
    /// <summary>
    /// Builds at most 10 rows and skips entries that fail to read. For friends requests the first
    /// page*10 entries are also skipped, so page 1 keeps entries 10 to 19.
    /// </summary>
    void OnDownloaded(LeaderboardScoresDownloaded_t result, bool failed)
    {
        loading = false;
        if (failed)
        {
            FailRead("failed");
            return;
        }
        List<Row> rows = new List<Row>();
        int first = scope == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends ? page * 10 : 0;
        for (int i = 0; i < result.m_cEntryCount; i++)
        {
            if (!SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out LeaderboardEntry_t entry, null, 0) ||
                i < first || rows.Count == 10) continue;
            rows.Add(new Row {
                rank = entry.m_nGlobalRank, waves = entry.m_nScore,
                name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser),
                self = entry.m_steamIDUser.m_SteamID == account
            });
        }
        // Clearing receive before the call lets the callback start a new Read without it being
        // wiped.
        var callback = receive;
        receive = null;
        callback?.Invoke(rows, null);
    }
    void FailRead(string error)
    {
        var callback = receive;
        receive = null;
        callback?.Invoke(null, error);
    }
    /// <summary>
    /// Clearing instance lets Service create a fresh object on its next access.
    /// </summary>
    void OnDestroy()
    {
        find?.Dispose();
        upload?.Dispose();
        download?.Dispose();
        if (instance == this) instance = null;
    }
}
