/*
 * Static time helpers for the game. They format a remaining span as two localized units and check
 * an hour-based cooldown against the local clock. They also fetch server time, read a date from
 * remote config while turning its sentinel defaults into null, and pick a delay from a list by the
 * gap until a target time.
 */
using TorvaRa.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class Date
    {
        /// <summary>
        /// Shows only the two largest units. For example, 1 day 5 hours 30 minutes gives the day
        /// count and the hour count, with minutes dropped. Under an hour, minutes and seconds are
        /// shown.
        /// </summary>
        public static string TimeFormat(System.TimeSpan timeRemaining)
        {
            string mainTime = string.Empty;
            string seconceTime = string.Empty;

            if (timeRemaining.Days > 0)
            {
                mainTime = timeRemaining.Days + Translation.Get("Time/Day/Abbr.");
                seconceTime = timeRemaining.Hours + Translation.Get("Time/Hour/Abbr.");
            }
            else if (timeRemaining.Hours > 0)
            {
                mainTime = timeRemaining.Hours + Translation.Get("Time/Hour/Abbr.");
                seconceTime = timeRemaining.Minutes + Translation.Get("Time/Minute/Abbr.");
            }
            else
            {
                mainTime = timeRemaining.Minutes + Translation.Get("Time/Minute/Abbr.");
                seconceTime = timeRemaining.Seconds + Translation.Get("Time/Second/Abbr.");
            }

            return string.Format("{0} {1}", mainTime, seconceTime);
        }

        /// <summary>
        /// An unset date (MinValue) or a zero duration counts as expired. Otherwise the elapsed
        /// local time is compared in hours: a date 3 hours ago with a duration of 2 gives true.
        /// </summary>
        public static bool HasCooldownExpired(DateTime compareDate, int duration)
        {
            if (compareDate == DateTime.MinValue || duration == 0)
            {
                return true;
            }

            return (DateTime.Now - compareDate).TotalHours >= duration;
        }


        /// <summary>
        /// A non-empty string is returned unchanged. A null or empty string gives string.Empty and
        /// is logged only when asked.
        /// </summary>
        public static string ValidateDateTime(string dateTime, bool debugLogForNullOrEmpty = false)
        {
            if (string.IsNullOrEmpty(dateTime))
            {
                if (debugLogForNullOrEmpty)
                {
                    Debug.Log(string.Format("'{0}' is not in the proper format.", dateTime));
                }
                return string.Empty;
            }
            try
            {
                return dateTime;
            }
            catch (System.FormatException)
            {
                Debug.Log(string.Format("'{0}' is not in the proper format.", dateTime));
                return string.Empty;
            }
        }

        public static System.DateTime GetServerTime()
        {
            return  MinoLioTime.GetServerUTCNow();
        }

        /// <summary>
        /// The default marks a missing key: MaxValue always maps to null, and MinValue maps to null
        /// when defaultMin is set. If the callback has not run by the time GetConfig returns, the
        /// value is still null and null is returned.
        /// </summary>
        public static System.DateTime? ServerDateTime(string key, bool defaultMin = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            System.DateTime? serverDateTime = null;
            MKConfig.GetConfig(delegate (MKConfig.ConfigData configData)
            {
                if (defaultMin)
                {
                    serverDateTime = configData.TryGetValue<System.DateTime>(key, System.DateTime.MinValue);
                }
                else
                {
                    serverDateTime = configData.TryGetValue<System.DateTime>(key, System.DateTime.MaxValue);
                }
            });

            if (!serverDateTime.HasValue || (serverDateTime.HasValue && serverDateTime.Value == DateTime.MaxValue) || defaultMin && (serverDateTime.HasValue && serverDateTime.Value == DateTime.MinValue))
            {
                return null;
            }
            return serverDateTime;
        }

        /// <summary>
        /// Returns the first entry that is strictly smaller than the gap, so list order decides the
        /// result. For example, a 5h gap with [6h, 3h, 1h] gives 3h. A null list, a past target or
        /// no smaller entry gives a zero TimeSpan.
        /// </summary>
        public static TimeSpan SelectDelayBasedOnDateTime( DateTime dateTimeToCheckFor, DateTime currentTime, List<TimeSpan> delayList)
        {
            if (delayList == null)
            {
                return new TimeSpan();
            }

            TimeSpan dateTimeDifference = dateTimeToCheckFor - currentTime;

            for (int index = 0; index < delayList.Count; index++)
            {
                if (dateTimeDifference > delayList[index])
                {
                    return delayList[index];
                }
            }

            return new TimeSpan();
        }
    }
}
