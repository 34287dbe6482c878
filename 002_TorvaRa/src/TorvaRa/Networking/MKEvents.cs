/*
 * Fetches the active server events and keeps the latest result in the static ServerEvents, which
 * the lookup helpers search by name or id. Both public GetActiveEvents overloads feed a private
 * one that posts to the "events" endpoint, optionally with a look-ahead window in hours. The
 * lookups see only what the last completed fetch stored, so they return nothing until a fetch has
 * finished. The extension methods measure an event's elapsed and remaining time against synced
 * local time or server UTC, chosen per event by its isLocalTime flag.
 */
using UnityEngine;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using TorvaRa.Networking.Events;

namespace TorvaRa.Networking
{
    public static class MKEvents
    {
        public delegate void EventsDelegate(List<MKEvent> events);

        public static List<MKEvent> ServerEvents { get; private set; }

        public static void GetActiveEvents(EventsDelegate onComplete)
        {
            GetActiveEvents(new MKRequestActiveEvents(), onComplete);
        }

        public static void GetActiveEvents(int lookAheadHours, EventsDelegate onComplete)
        {
            GetActiveEvents(new MKRequestActiveEvents() { lookAheadHours = lookAheadHours }, onComplete);
        }

        /// <summary>
        /// Both public overloads end here, so they share the same caching and callback behaviour.
        /// </summary>
        private static void GetActiveEvents(MKRequestActiveEvents request, EventsDelegate onComplete)
        {
            MinoLio.SendPostRequest("events", null, request, (response) =>
            {
                // Reset before the result is checked, so a failed fetch leaves an empty list
                // instead of events from an earlier call.
                ServerEvents = new List<MKEvent>();
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Events != LoggingMode.None)
                    {
                        Debug.LogError("[MKEvents] Error obtaining active event data: " + response.error);
                    }
                }
                else
                {
                    ServerEvents = JsonConvert.DeserializeObject<List<MKEvent>>(response.json, MinoLio.jsonSettings);
                }

                // Call handler
                onComplete(ServerEvents);
            });
        }

        /// <summary>
        /// Returns the first match in server order; names are compared case-sensitively.
        /// </summary>
        public static MKEvent TryGetFirstEvent(string name)
        {
            if (ServerEvents != null)
            {
                foreach (var evt in ServerEvents)
                {
                    if (evt.name == name)
                    {
                        return evt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing has been fetched or no event matches.
        /// </summary>
        public static List<MKEvent> TryGetEvents(string name)
        {
            var evts = new List<MKEvent>();
            if (ServerEvents != null)
            {
                foreach (var evt in ServerEvents)
                {
                    if (evt.name == name)
                    {
                        evts.Add(evt);
                    }
                }
            }
            return evts;
        }

        public static MKEvent TryGetEvent(int eventId)
        {
            if (ServerEvents != null)
            {
                foreach (var evt in ServerEvents)
                {
                    if (evt.id == eventId)
                    {
                        return evt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The clock matches how the event's start is stored. The result is negative before the
        /// event starts.
        /// </summary>
        public static TimeSpan GetTimeSinceStart(this MKEvent evt)
        {
            if (evt.isLocalTime)
            {
                return MinoLioTime.SyncedLocalTime - evt.start;
            }
            else
            {
                return MinoLioTime.GetServerUTCNow() - evt.start;
            }
        }
        
        public static TimeSpan GetTimeRemaining(this MKEvent evt)
        {
            if (evt == null)
            {
                // A null event reports zero time remaining; once an event ends, the value turns
                // negative.
                return default(TimeSpan);
            }
            else if (evt.isLocalTime)
            {
                return evt.end - MinoLioTime.SyncedLocalTime;
            }
            else
            {
                return evt.end - MinoLioTime.GetServerUTCNow();
            }
        }
    }
}
