// Stand-in for Steamworks.NET, run in process with no Steam client: SteamAPI.Init succeeds,
// RunCallbacks delivers the callbacks queued since the last call to the handlers registered with
// Callback<T>.Create, and SteamUserStats keeps achievements in memory (the "server" copy that
// StoreStats writes and the copy RequestCurrentStats loads). The app id is a setting: the number in
// steam_appid.txt in the working directory, as Steam reads it outside the client, else DefaultAppId.
// The stand-in app defines an achievement for every API name asked about unless the host names the
// app's achievements with SteamUserStats.DefineAchievements; the others fail as on Steam. An
// achievement's display name is its API name; it has no description or icon. The overlay draws
// nothing: SteamFriends.ActivateGameOverlay (the player opening it) only posts GameOverlayActivated_t.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public struct AppId_t
    {
        internal readonly uint m_AppId;
        public AppId_t(uint value) => m_AppId = value;
    }

    public struct CGameID
    {
        readonly ulong m_GameID;
        public CGameID(AppId_t appId) => m_GameID = appId.m_AppId;
        public static explicit operator ulong(CGameID id) => id.m_GameID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nMaxProgress;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public sealed class Callback<T> where T : struct
    {
        Callback() { }

        /// <summary>Registers a handler that SteamAPI.RunCallbacks calls for each T delivered.</summary>
        public static Callback<T> Create(Action<T> func)
        {
            SteamAPI.Register(typeof(T), payload => func((T)payload));
            return new Callback<T>();
        }
    }

    public static class SteamAPI
    {
        const uint DefaultAppId = 100;
        static readonly List<(Type type, Action<object> handler)> s_Handlers = new List<(Type, Action<object>)>();
        static readonly Queue<Action> s_Queue = new Queue<Action>();

        internal static bool Initialized { get; private set; }
        internal static uint AppId { get; private set; }

        static SteamAPI() => Engine.ResetHooks += Reset;

        static void Reset()
        {
            Initialized = false;
            AppId = 0;
            s_Handlers.Clear();
            s_Queue.Clear();
            SteamUserStats.Reset();
        }

        public static bool Init()
        {
            const string file = "steam_appid.txt";
            AppId = File.Exists(file) && uint.TryParse(File.ReadAllText(file).Trim(), out var id) ? id : DefaultAppId;
            Initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            Initialized = false;
            s_Queue.Clear();
            SteamUserStats.Unload();
        }

        /// <summary>Delivers the callbacks queued before this call; ones queued by handlers wait for the next.</summary>
        public static void RunCallbacks()
        {
            for (int n = s_Queue.Count; n > 0 && Initialized; n--) s_Queue.Dequeue()();
        }

        internal static void Register(Type type, Action<object> handler) => s_Handlers.Add((type, handler));

        internal static void Post(Action delivery) => s_Queue.Enqueue(delivery);

        internal static void Dispatch<T>(T payload) where T : struct
        {
            foreach (var (type, handler) in s_Handlers.ToArray())
            {
                if (type != typeof(T)) continue;
                try { handler(payload); }
                catch (Exception e) { Engine.Fail(e); }
            }
        }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlay(string dialog) =>
            SteamAPI.Post(() => SteamAPI.Dispatch(new GameOverlayActivated_t { m_bActive = 1 }));
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(SteamAPI.AppId);
    }

    public static class SteamUserStats
    {
        // Achievements stored on the service, and the user's copy loaded by RequestCurrentStats (null until then).
        static readonly HashSet<string> s_Stored = new HashSet<string>();
        static HashSet<string> s_Loaded;
        static HashSet<string> s_Defined;

        internal static void Reset()
        {
            s_Stored.Clear();
            s_Loaded = null;
            s_Defined = null;
        }

        /// <summary>Host: the achievements the app defines on the service (until the engine resets); no others exist.</summary>
        public static void DefineAchievements(params string[] apiNames) => s_Defined = new HashSet<string>(apiNames);

        static bool Exists(string name) => s_Loaded != null && !string.IsNullOrEmpty(name) && (s_Defined == null || s_Defined.Contains(name));

        internal static void Unload() => s_Loaded = null;

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.Initialized) return false;
            SteamAPI.Post(() =>
            {
                s_Loaded = new HashSet<string>(s_Stored);
                SteamAPI.Dispatch(new UserStatsReceived_t { m_nGameID = SteamAPI.AppId, m_eResult = EResult.k_EResultOK });
            });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Exists(pchName) && s_Loaded.Contains(pchName);
            return Exists(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            if (!Exists(pchName)) return false;
            s_Loaded.Add(pchName);
            return true;
        }

        /// <summary>Writes the set achievements to the service now; the Stored callbacks follow on RunCallbacks.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.Initialized || s_Loaded == null) return false;
            var added = new List<string>();
            foreach (var name in s_Loaded)
                if (s_Stored.Add(name)) added.Add(name);
            ulong game = SteamAPI.AppId;
            SteamAPI.Post(() =>
            {
                SteamAPI.Dispatch(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
                foreach (var name in added)
                    SteamAPI.Dispatch(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = name, m_nMaxProgress = 0 });
            });
            return true;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey) =>
            Exists(pchName) && pchKey == "name" ? pchName : "";

        /// <summary>The achievement's icon image handle: 0, no image, as the stand-in app has no icons.</summary>
        public static int GetAchievementIcon(string pchName) => 0;
    }
}
