// Stand-in for the Steamworks.NET plug-in and the SteamManager script its package ships. No Steam client
// runs here: nothing is initialized unless a test sets SteamManager.Initialized; then the signed-in user,
// stats and leaderboards live in memory and call results complete on the next frame (or RunCallbacks).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SteamManager
{
    /// <summary>
    /// In this stub this is a settable field that tests switch on. The package's SteamManager
    /// exposes a read-only Initialized property that becomes true only after SteamAPI.Init
    /// succeeds.
    /// </summary>
    public static bool Initialized;
}

namespace Steamworks
{
    public struct CSteamID { public ulong m_SteamID; public CSteamID(ulong id) => m_SteamID = id; }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; }
    public struct SteamLeaderboard_t { public ulong m_SteamLeaderboard; }
    public struct SteamLeaderboardEntries_t { public ulong m_SteamLeaderboardEntries; }
    public struct LeaderboardEntry_t { public CSteamID m_steamIDUser; public int m_nGlobalRank, m_nScore; }
    public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
    public struct LeaderboardScoreUploaded_t { public byte m_bSuccess; public int m_nScore; }
    public struct LeaderboardScoresDownloaded_t { public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal, k_ELeaderboardDataRequestGlobalAroundUser, k_ELeaderboardDataRequestFriends }
    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone, k_ELeaderboardSortMethodAscending, k_ELeaderboardSortMethodDescending }
    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNone, k_ELeaderboardDisplayTypeNumeric }
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone, k_ELeaderboardUploadScoreMethodKeepBest, k_ELeaderboardUploadScoreMethodForceUpdate }

    public static class SteamAPI
    {
        static ulong lastCall;
        static readonly Dictionary<ulong, object> results = new();
        internal static readonly List<ICallResult> listeners = new();
        static SteamAPI() => StandInLoop.Tick += RunCallbacks;
        public static bool IsSteamRunning() => SteamManager.Initialized;

        // Queues a finished call's result; an invalid handle (0) is returned when not initialized.
        internal static SteamAPICall_t Queue(object result)
        {
            if (!SteamManager.Initialized) return default;
            results[++lastCall] = result;
            return new SteamAPICall_t { m_SteamAPICall = lastCall };
        }

        // Hands each queued result to the call result waiting on its handle; results nobody waits for are dropped.
        public static void RunCallbacks()
        {
            var ready = new Dictionary<ulong, object>(results);
            results.Clear();
            foreach (var listener in listeners.ToArray())
                if (ready.TryGetValue(listener.Handle, out object result)) listener.Complete(result);
        }
    }

    interface ICallResult { ulong Handle { get; } void Complete(object result); }

    public sealed class CallResult<T> : ICallResult, IDisposable
    {
        public delegate void Handler(T result, bool ioFailure);
        Handler handler;
        ulong handle;
        ulong ICallResult.Handle => handle;
        public static CallResult<T> Create(Handler func = null)
        {
            var callResult = new CallResult<T> { handler = func };
            SteamAPI.listeners.Add(callResult);
            return callResult;
        }
        public void Set(SteamAPICall_t call, Handler func = null)
        {
            if (func != null) handler = func;
            handle = call.m_SteamAPICall;
        }
        public void Cancel() => handle = 0;
        public void Dispose() { Cancel(); SteamAPI.listeners.Remove(this); }
        void ICallResult.Complete(object result) { handle = 0; handler?.Invoke((T)result, false); }
    }

    public static class SteamUser
    {
        public static ulong SignedIn = 76561197960265729;
        public static CSteamID GetSteamID() => new CSteamID(SteamManager.Initialized ? SignedIn : 0);
        public static bool BLoggedOn() => SteamManager.Initialized;
    }

    public static class SteamFriends
    {
        public static readonly Dictionary<ulong, string> Names = new();
        public static readonly HashSet<ulong> Friends = new();
        public static string GetFriendPersonaName(CSteamID id) => Names.TryGetValue(id.m_SteamID, out string name) ? name : "[unknown]";
    }

    public static class SteamApps
    {
        public static string Language = "english";
        public static string GetCurrentGameLanguage() => Language;
    }

    public static class SteamUserStats
    {
        sealed class Board { public string name; public ELeaderboardSortMethod sort; public readonly List<LeaderboardEntry_t> entries = new(); }
        static readonly Dictionary<string, int> stats = new();
        static readonly List<Board> boards = new();
        static readonly List<LeaderboardEntry_t[]> downloads = new();

        public static bool GetStat(string name, out int value)
        {
            value = 0;
            return SteamManager.Initialized && stats.TryGetValue(name, out value);
        }
        /// <summary>
        /// This stub stores a stat under any name, whereas Steam returns false for a name that the
        /// app's stats do not define.
        /// </summary>
        public static bool SetStat(string name, int value)
        {
            if (SteamManager.Initialized) stats[name] = value;
            return SteamManager.Initialized;
        }
        /// <summary>
        /// In this stub this only reports whether Steam counts as initialized. Steam uploads the
        /// stats and later posts a UserStatsStored_t callback, which never comes here.
        /// </summary>
        public static bool StoreStats() => SteamManager.Initialized;

        public static SteamAPICall_t FindOrCreateLeaderboard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
        {
            int index = boards.FindIndex(b => b.name == name);
            if (index < 0 && SteamManager.Initialized) { boards.Add(new Board { name = name, sort = sort }); index = boards.Count - 1; }
            return SteamAPI.Queue(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)index + 1 }, m_bLeaderboardFound = 1 });
        }

        static Board Get(SteamLeaderboard_t board) => board.m_SteamLeaderboard - 1 < (ulong)boards.Count ? boards[(int)board.m_SteamLeaderboard - 1] : null;

        // Scores are kept sorted best first, one per user.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t handle, ELeaderboardUploadScoreMethod method, int score, int[] details, int detailCount)
        {
            // This stub ignores details and detailCount, so downloaded entries carry no details,
            // unlike Steam, which stores them with the score.
            Board board = Get(handle);
            if (board == null) return SteamAPI.Queue(new LeaderboardScoreUploaded_t { m_nScore = score });
            ulong user = SteamUser.GetSteamID().m_SteamID;
            int old = board.entries.FindIndex(e => e.m_steamIDUser.m_SteamID == user);
            int sign = board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? -1 : 1;
            if (old >= 0 && method == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest && sign * board.entries[old].m_nScore >= sign * score)
                return SteamAPI.Queue(new LeaderboardScoreUploaded_t { m_bSuccess = 1, m_nScore = score });
            if (old >= 0) board.entries.RemoveAt(old);
            int at = board.entries.FindIndex(e => sign * e.m_nScore < sign * score);
            board.entries.Insert(at < 0 ? board.entries.Count : at, new LeaderboardEntry_t { m_steamIDUser = new CSteamID(user), m_nScore = score });
            return SteamAPI.Queue(new LeaderboardScoreUploaded_t { m_bSuccess = 1, m_nScore = score });
        }

        // Global reads ranks start..end; around-user reads the user's rank + start..end; friends reads friends and the user.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t handle, ELeaderboardDataRequest request, int start, int end)
        {
            Board board = Get(handle);
            if (board == null) return default;
            ulong user = SteamUser.GetSteamID().m_SteamID;
            var ranked = board.entries.Select((e, i) => { e.m_nGlobalRank = i + 1; return e; }).ToList();
            if (request == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
                ranked = ranked.FindAll(e => e.m_steamIDUser.m_SteamID == user || SteamFriends.Friends.Contains(e.m_steamIDUser.m_SteamID));
            else
            {
                if (request == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
                {
                    int own = ranked.FindIndex(e => e.m_steamIDUser.m_SteamID == user) + 1;
                    if (own == 0) ranked.Clear();
                    start += own; end += own;
                }
                ranked = ranked.FindAll(e => e.m_nGlobalRank >= start && e.m_nGlobalRank <= end);
            }
            downloads.Add(ranked.ToArray());
            return SteamAPI.Queue(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = (ulong)downloads.Count },
                m_cEntryCount = ranked.Count
            });
        }

        /// <summary>
        /// This stub ignores details and detailsMax and leaves the array untouched, whereas Steam
        /// copies the entry's stored details into it.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t handle, int index, out LeaderboardEntry_t entry, int[] details, int detailsMax)
        {
            entry = default;
            ulong download = handle.m_SteamLeaderboardEntries - 1;
            if (download >= (ulong)downloads.Count || index < 0 || index >= downloads[(int)download].Length) return false;
            entry = downloads[(int)download][index];
            return true;
        }
    }
}
