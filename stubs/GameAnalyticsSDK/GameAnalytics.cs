// Stand-in for the GameAnalytics SDK's GameAnalytics class: no service is reached; events sent after
// Initialize are kept in order in Events (a readable list for the host) and logged with Debug.Log.
// Like the SDK, events sent before Initialize are dropped with a warning. The enums are the SDK's
// own, vendored in src/GameAnalyticsSDK.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary>An event as given: design events carry an optional value, progression ids read "Status:p01:p02".</summary>
        public sealed class TrackedEvent
        {
            public readonly string Category, EventId;
            public readonly float? Value;
            internal TrackedEvent(string category, string eventId, float? value)
            {
                Category = category;
                EventId = eventId;
                Value = value;
            }
            public override string ToString() => Category + " " + EventId + (Value.HasValue ? " = " + Value.Value : "");
        }

        static readonly List<TrackedEvent> s_Events = new List<TrackedEvent>();
        static bool s_Initialized;

        /// <summary>The events sent since the last engine reset, oldest first.</summary>
        public static IReadOnlyList<TrackedEvent> Events => s_Events;

        static GameAnalytics() => Engine.ResetHooks += () =>
        {
            s_Events.Clear();
            s_Initialized = false;
        };

        public static void Initialize()
        {
            s_Initialized = true;
            Debug.Log("GameAnalytics: initialized");
        }

        public static void NewDesignEvent(string eventName) => Add("design", eventName, null);
        public static void NewDesignEvent(string eventName, float eventValue) => Add("design", eventName, eventValue);

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02) =>
            Add("progression", progressionStatus + ":" + progression01 + ":" + progression02, null);

        static void Add(string category, string eventId, float? value)
        {
            if (!s_Initialized)
            {
                Debug.LogWarning("GameAnalytics: not initialized, " + category + " event " + eventId + " dropped");
                return;
            }
            var e = new TrackedEvent(category, eventId, value);
            s_Events.Add(e);
            Debug.Log("GameAnalytics: " + e);
        }
    }
}
