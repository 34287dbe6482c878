/*
 * Wraps the leaderboard and team-leaderboard endpoints: listing active boards, finding one by
 * name, joining, checking membership, submitting scores and reading rows. Most calls post an
 * MKRequestLeaderboard to the "leaderboard" endpoint, and its action field selects the operation.
 * Team calls use their own request types on "teamleaderboard". Yes/no operations count a response
 * body of "true", in any letter case, as success, and anything else, including errors, as failure.
 * Row queries return rows sorted by descending score, or null on error. Nothing is cached, so each
 * call makes a fresh request.
 */
using UnityEngine;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using TorvaRa.Networking.Leaderboard;

namespace TorvaRa.Networking
{
    public static class MKLeaderboards
    {
        public delegate void LeaderboardListDelegate(List<MKLeaderboard> leaderboards);

        public delegate void LeaderboardDelegate(MKLeaderboard leaderboard);

        public delegate void LeaderboardRowsDelegate(List<MKLeaderboardRow> leaderboardRows);

        public static void GetActiveLeaderboards(LeaderboardListDelegate onComplete)
        {
            var serverType = "leaderboard";
            var rb = new MKRequestLeaderboard();
            rb.action = LeaderboardRequestType.ActiveLeaderboards;
            MinoLio.SendPostRequest(serverType, null, rb, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error obtaining active leaderboards: " + response.error);
                    }
                    // Errors yield null rather than an empty list, so callers can tell a failure
                    // apart from a server that has no active boards.
                    onComplete(null);
                }
                else
                {
                    List<MKLeaderboard> leaderboards = JsonConvert.DeserializeObject<List<MKLeaderboard>>(response.json, MinoLio.jsonSettings);
                    // The null is logged but still passed on, so the callback also receives null
                    // when deserialization yields nothing.
                    if (leaderboards == null && MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error parsing leaderboards data: " + response.json);
                    }
                    onComplete(leaderboards);
                }
            });
        }

        public static void FindLeaderboard(string name, LeaderboardDelegate onComplete)
        {
            // Fetches the whole active list on every call and searches it on the client.
            GetActiveLeaderboards((leaderboards) =>
            {
                MKLeaderboard leaderboard = null;
                if (leaderboards != null)
                {
                    foreach (MKLeaderboard lb in leaderboards)
                    {
                        // Case-insensitive ordinal match where the first hit wins; for example,
                        // "Weekly" finds a board named "WEEKLY".
                        if (lb.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            leaderboard = lb;
                            break;
                        }
                    }
                }

                // Null when the fetch failed or no name matched.
                onComplete(leaderboard);
            });
        }

        public static void JoinLeaderboard(int leaderboardId, SuccessFailDelegate onComplete)
        {
            var serverType = "leaderboard";
            var rb = new MKRequestLeaderboard();
            rb.action = LeaderboardRequestType.JoinLeaderboard;
            rb.leaderboardId = leaderboardId;
            MinoLio.SendPostRequest(serverType, null, rb, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error joining leaderboard: " + response.error);
                    }
                    onComplete(false);
                }
                else
                {
                    // The body is lowercased and compared to the literal true, so "True" and
                    // "TRUE" count as joined but "1" or a JSON object does not.
                    onComplete(response.json.ToLower() == "true");
                }
            });
        }

        public static void GetLeaderboard(int leaderboardId, LeaderboardRowsDelegate onComplete)
        {
            var serverType = "leaderboard";
            var rb = new MKRequestLeaderboard();
            rb.action = LeaderboardRequestType.GetLeaderboard;
            rb.leaderboardId = leaderboardId;
            MinoLio.SendPostRequest(serverType, null, rb, (response) =>
            {
                // Starts as null, so both the error path and the parse-failure path hand null to
                // the callback.
                List<MKLeaderboardRow> leaderboardRows = null;
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error obtaining leaderboard data: " + response.error);
                    }
                }
                else
                {
                    leaderboardRows = JsonConvert.DeserializeObject<List<MKLeaderboardRow>>(response.json, MinoLio.jsonSettings);
                    if (leaderboardRows == null)
                    {
                        if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                        {
                            Debug.LogError("[MKLeaderboards] Error parsing leaderboard data: " + response.json);
                        }
                    }
                    else
                    {
                        // Sorted on the client with the highest score first; for example, scores
                        // 40, 90, 65 come back as 90, 65, 40. List.Sort is unstable, so rows with
                        // equal scores may swap places.
                        leaderboardRows.Sort(delegate (MKLeaderboardRow a, MKLeaderboardRow b)
                        {
                            return b.score.CompareTo(a.score);
                        });
                    }
                }

                // Unlike GetActiveLeaderboards, JoinLeaderboard and CheckIfJoined, this method
                // tolerates a null onComplete.
                if (onComplete != null) onComplete(leaderboardRows);
            });
        }

        public static void CheckIfJoined(int leaderboardId, SuccessFailDelegate onComplete)
        {
            var serverType = "leaderboard";
            var rb = new MKRequestLeaderboard();
            rb.action = LeaderboardRequestType.IsLeaderboardJoined;
            rb.leaderboardId = leaderboardId;
            MinoLio.SendPostRequest(serverType, null, rb, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error checking leaderboard: " + response.error);
                    }
                    onComplete(false);
                }
                else
                {
                    // Uses the same "true" test as JoinLeaderboard; an error also reports false,
                    // so a failed check cannot be told apart from not being joined.
                    onComplete(response.json.ToLower() == "true");
                }
            });
        }

        /// <summary>
        /// associatedEventId defaults to -1 and is sent as given; the callback is optional and
        /// skipped when null.
        /// </summary>
        public static void SubmitLeaderboardScore(int leaderboardId, long score, int associatedEventId = -1, SuccessFailDelegate onComplete = null)
        {
            MKRequestLeaderboard rb = new MKRequestLeaderboard();
            rb.action = LeaderboardRequestType.SubmitScore;
            rb.leaderboardId = leaderboardId;
            rb.score = score;
            rb.associatedEventId = associatedEventId;

            MinoLio.SendPostRequest("leaderboard", null, rb, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error submitting leaderboard score: " + response.error);
                    }
                    if (onComplete != null) onComplete(false);
                }
                else
                {
                    // Success requires the body "true", not just a request without errors.
                    if (onComplete != null) onComplete(response.json.ToLower() == "true");
                }
            });
        }

        /// <summary>
        /// Follows the same flow as SubmitLeaderboardScore, but sends a team request type to the
        /// team endpoint.
        /// </summary>
        public static void SubmitTeamLeaderboardScore(int leaderboardId, long score, int associatedEventId = -1, SuccessFailDelegate onComplete = null)
        {
            var request = new Teams.MKRequestSubmitTeamLeaderboardScore();
            request.leaderboardId = leaderboardId;
            request.score = score;
            request.associatedEventId = associatedEventId;
            MinoLio.SendPostRequest("teamleaderboard", null, request, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error submitting team leaderboard score: " + response.error);
                    }
                    if (onComplete != null) onComplete(false);
                }
                else
                {
                    if (onComplete != null) onComplete(response.json.ToLower() == "true");
                }
            });
        }

        /// <summary>
        /// Rows are requested for one team within one board, keyed by both leaderboardId and
        /// teamId.
        /// </summary>
        public static void GetTeamLeaderboard(int leaderboardId, int teamId, LeaderboardRowsDelegate onComplete)
        {
            var serverType = "teamleaderboard";
            var rb = new Teams.MKRequestTeamLeaderboard();
            rb.leaderboardId = leaderboardId;
            rb.teamId = teamId;
            MinoLio.SendPostRequest(serverType, null, rb, (response) =>
            {
                List<MKLeaderboardRow> leaderboardRows = null;
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                    {
                        Debug.LogError("[MKLeaderboards] Error obtaining team leaderboard data: " + response.error);
                    }
                }
                else
                {
                    leaderboardRows = JsonConvert.DeserializeObject<List<MKLeaderboardRow>>(response.json, MinoLio.jsonSettings);
                    if (leaderboardRows == null)
                    {
                        if (MinoLioLogSettings.Instance.Leaderboards != LoggingMode.None)
                        {
                            Debug.LogError("[MKLeaderboards] Error parsing team leaderboard data: " + response.json);
                        }
                    }
                    else
                    {
                        // Team rows are sorted with the highest score first, as in GetLeaderboard.
                        leaderboardRows.Sort(delegate (MKLeaderboardRow a, MKLeaderboardRow b)
                        {
                            return b.score.CompareTo(a.score);
                        });
                    }
                }

                if (onComplete != null) onComplete(leaderboardRows);
            });
        }
    }
}
