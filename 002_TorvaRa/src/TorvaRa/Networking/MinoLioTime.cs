using System;
using UnityEngine;

namespace TorvaRa.Networking
{
    /// <summary>
    /// This class provides some helpful functions to get the server time statically (and therefore more accurately) on the client.
    /// </summary>
    public static class MinoLioTime
    {
        /// <summary>
        /// Unix epoch in UTC. Every timestamp in this class is in milliseconds since this moment.
        /// </summary>
        private static DateTime epochZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Loaded lazily from PlayerPrefs by OffsetFromServerMilliseconds.
        /// </summary>
        private static long offsetFromServerMilliseconds = 0;
        private static bool needsCacheLoad = true;
        private static bool refreshedSinceStartOrResume = false;

        private const string OFFSET_PREFS_KEY = "MinoLio_Time_Delta_MS";
        private const string LAST_SYNC_PREFS_KEY = "MinoLio_Time_LastSync";
        private const string MOST_FUTURE_PREFS_KEY = "MinoLio_Time_MostFutureTime";

        /// <summary>
        /// 86,400,000 ms is 24 hours.
        /// </summary>
        private static long trustworthyWindowMs = 86400000;
        private static bool timeCheatDetection = true;

        public static bool TimeCheatDetection { get { return timeCheatDetection; } set { timeCheatDetection = value; } }

        /// <summary>
        /// Returns true if the time stuff is more accurate once calced by difference from server response.
        /// False means server offset is unknown and CC clock is being used.
        /// </summary>
        public static bool RefreshedSinceStartOrResume { get { return refreshedSinceStartOrResume; } }

        /// <summary>
        /// Stored as a string because PlayerPrefs has no long type. A missing or unparseable value
        /// reads as 0, which makes any current time fall outside the trust window.
        /// </summary>
        private static long LastSyncTimestamp
        {
            get
            {
                long lastSync = 0;
                string lastSyncRefreshTime = PlayerPrefs.GetString(LAST_SYNC_PREFS_KEY, "0");
                Int64.TryParse(lastSyncRefreshTime, out lastSync);
                return lastSync;
            }

            set
            {
                PlayerPrefs.SetString(LAST_SYNC_PREFS_KEY, value.ToString());
            }
        }

        /// <summary>
        /// Offset in milliseconds from a stable UTC clock.
        /// </summary>
        public static long OffsetFromServerMilliseconds
        {
            get
            {
                if (needsCacheLoad)
                {
                    needsCacheLoad = false;
                    string deltaResult = PlayerPrefs.GetString(OFFSET_PREFS_KEY, "0");
                    if (!Int64.TryParse(deltaResult, out offsetFromServerMilliseconds))
                    {
                        Debug.LogError("Failed to load cached server offset, resetting to 0.");
                        offsetFromServerMilliseconds = 0;
                    }
                }
                return offsetFromServerMilliseconds;
            }
            private set 
            {
                // PlayerPrefs is written only when the value changes. The save is left to Unity's
                // normal flush. A value set here is never replaced by the older cached one.
                needsCacheLoad = false;
                if (offsetFromServerMilliseconds != value)
                {
                    offsetFromServerMilliseconds = value;
                    PlayerPrefs.SetString(OFFSET_PREFS_KEY, value.ToString());
                }
            }
        }

        /// <summary>
        /// Falls back to the current time when no record exists. A record that fails to parse reads
        /// as DateTime.MinValue.
        /// </summary>
        private static DateTime MostFutureClientTime
        {
            get
            {
                DateTime result = DateTime.UtcNow;
                string lastLocalRecordStr = PlayerPrefs.GetString(MOST_FUTURE_PREFS_KEY, string.Empty);
                if (!string.IsNullOrEmpty(lastLocalRecordStr))
                {
                    DateTime.TryParse(lastLocalRecordStr, out result);
                }
                return result;
            }
            set
            {
                // Written in the current culture's format and read back with DateTime.TryParse. A
                // change of culture between the write and the read can break the round trip.
                PlayerPrefs.SetString(MOST_FUTURE_PREFS_KEY, value.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Returns the server UTC time as a timestamp (milliseconds since 1/1/1970).
        /// </summary>
        public static long GetServerUTCNowTimestamp()
        {
            return GetLocalUTCNowTimestamp() + OffsetFromServerMilliseconds;
        }

        /// <summary>
        /// Returns the server UTC time as DateTime object.
        /// </summary>
        public static DateTime GetServerUTCNow()
        {
            return ConvertToDateTime(GetServerUTCNowTimestamp(), DateTimeKind.Utc);
        }

        /// <summary>
        /// Return the local UTC time as DateTime object. Offset from server UTC will not be included.
        /// </summary>
        public static DateTime GetLocalUTCNow()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the Local UTC time as a timestamp (milliseconds since 1/1/1970).
        /// </summary>
        public static long GetLocalUTCNowTimestamp()
        {
            return (long)(DateTime.UtcNow.Subtract(epochZero).TotalMilliseconds);
        }

        public static DateTime SyncedLocalTime { get { return GetServerUTCNow().ToLocalTime(); } }

        /// <summary>
        /// Converts a epoch timestamp (milliseconds since 1/1/1970) to a DateTime object.
        /// </summary>
        public static DateTime ConvertToDateTime(long timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            DateTime day = epochZero.AddMilliseconds(timestamp);
            return new DateTime(day.Year, day.Month, day.Day, day.Hour, day.Minute, day.Second, day.Millisecond, kind);
        }

        /// <summary>
        /// Converts a datetime object to a epoch timestamp (milliseconds since 1/1/1970).
        /// </summary>
        public static long ConvertToEpoch(DateTime dateTime)
        {
            return (long)dateTime.Subtract(epochZero).TotalMilliseconds;
        }

        /// <summary>
        /// IsServerTimeTrustworthy is a client side check to see if server time matches that in the cached sync times.
        /// Running this client side is useful because it allows us to do an additional check before making a network request,
        /// but since it's happening client side it can ultimately be circumvented.  Should be treated as just one more
        /// layer of security.
        /// </summary>
        public static bool IsServerTimeTrustworthy()
        {
            return IsServerTimeTrustworthy(GetServerUTCNow());
        }

        public static bool IsServerTimeTrustworthy(DateTime future)
        {
            // If time cheat detection is disabled, just return true
            if (!TimeCheatDetection)
            {
                return true;
            }

            // Trustworthy while the server time is at most trustworthyWindowMs past the last sync.
            // Times earlier than the last sync always pass.
            return ConvertToEpoch(future) - LastSyncTimestamp <= trustworthyWindowMs;
        }

        /// <summary>
        /// Determines when server time is no longer trustworthy.  For example, if it has been 10 days since the last
        /// refresh and the trustworthy window is set at 24 hours then server time will no longer be trustworthy.
        /// Defaults to 24 hours.  Configurable.
        /// </summary>
        /// <param name="milliseconds">The amount of milliseconds for the trustworthy window.</param>
        public static void SetTrustworthyWindow(long milliseconds)
        {
            trustworthyWindowMs = milliseconds;
        }

        /// <summary>
        /// Determines when server time is no longer trustworthy.  For example, if it has been 10 days since the last
        /// refresh and the trustworthy window is set at 24 hours then server time will no longer be trustworthy.
        /// Defaults to 24 hours.  Configurable.
        /// </summary>
        /// <param name="timespan">The timespan for the trustworthy window.</param>
        public static void SetTrustWorthyWindow(System.TimeSpan timespan)
        {
            trustworthyWindowMs = (long)timespan.TotalMilliseconds;
        }

        /// <summary>
        /// Returns true if the user has re-set the device time back to something in the past. Regardless of the "Time Cheat Detection" boolean,
        /// this function will always return do the calculation, because we don't know this value on the server and it doesn't really presume
        /// anything other than the user having moved the client clock back in time.
        /// </summary>
        public static bool CheckClientTimeTravel()
        {
            // Read the previous record before overwriting it. The record is always updated, even
            // when detection is off, so the baseline stays current.
            DateTime mostFuture = MostFutureClientTime;
            MostFutureClientTime = DateTime.UtcNow;
            return (TimeCheatDetection && DateTime.UtcNow < mostFuture);
        }

        #region Internal

        /// <summary>
        /// Flags time has been refreshed since start or resume.
        /// </summary>
        internal static void OnApplicationPaused(bool paused)
        {
            // Both pausing and resuming clear the flag, so server time counts as unsynced until
            // the next reply that carries a timestamp.
            refreshedSinceStartOrResume = false;

            // "Freeze" our time-based counters at the user's most-future time *as currently known* in case hack attempts
            // sneak in between when we go to pause and the last time we checked the clock for counter updates.
            if (paused)
            {
                MostFutureClientTime = Max(MostFutureClientTime, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Flags that the refresh has been completed and we can now handle the UI properly again.
        /// </summary>
        internal static void RefreshComplete()
        {
            refreshedSinceStartOrResume = true;
        }

        /// <summary>
        /// Offset the CC clock with the milliseconds that the CC server was ahead or behind the CC client.
        /// </summary>
        internal static void SetOffsetFromRequest(long clientSendTime, MKResponseData response)
        {
            long timeToComplete = GetLocalUTCNowTimestamp() - clientSendTime;
            // Assumes the network delay is the same in both directions. For example, sent at 1000,
            // reply received at 1200 and server stamp 5100 gives an offset of 5100 - 1000 - 100 =
            // 4000.
            OffsetFromServerMilliseconds = response.serverTimestamp - clientSendTime - (timeToComplete / 2);
            // Records the sync in server time, which uses the offset just set, so
            // IsServerTimeTrustworthy compares like with like.
            LastSyncTimestamp = GetServerUTCNowTimestamp();
            RefreshComplete();
        }

        internal static DateTime Min(DateTime a, DateTime b)
        {
            return (a < b) ? a : b;
        }

        internal static DateTime Max(DateTime a, DateTime b)
        {
            return (a > b) ? a : b;
        }
        #endregion Internal

        #region Helpers
        /// <summary>
        /// Returns the date-time with the time portions of the date zeroed out. Useful for comparing dates without having to worry about time.
        /// </summary>
        public static DateTime StartOfDay(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, time.Kind);
        }

        #endregion
    }
}
