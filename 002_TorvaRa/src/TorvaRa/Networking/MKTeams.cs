using System;
using System.Collections.Generic;
using System.Globalization;
using TorvaRa.Networking.Teams;
using Newtonsoft.Json;
using UnityEngine;

namespace TorvaRa.Networking
{
    public static class MKTeams
    {
        /// <summary>
        /// Minimum-level value for a team that has no level requirement.
        /// </summary>
        public const int NO_MIN_LEVEL = 0;

        // called when a team is joined
        public delegate void TeamJoinResponseDelegate(TeamJoinResponse response);

        // called with teams that match a search
        public delegate void TeamListDelegate(List<MKTeam> teams);

        // callback for a team operation, receiving the resulting reason for failure
        public delegate void TeamActionResponse(string error);

        // called when user team has been retrieved
        public delegate void TeamDelegate(MKTeam team);

        // called when a donation request has been made or updated
        public delegate void DonationDelegate(bool success, MKDonationRequest request);

        // called when donated items are retrieved from the server
        public delegate void DonatedItemsDelegate(List<MKDonatedItem> items);

        #region queries
        private static MinoLio.RequestCompleteDelegate getTeamMemberships;
        private static MinoLio.RequestCompleteDelegate getMyTeamInfoDelegate;

        // Access to the current user's team info
        public static MKTeam UserTeam { get; private set; }
        
        
        // called when active or new donation requests are retrieved from the server
        public delegate void DonationListDelegate(List<MKDonationRequest> requests);

        /// <summary>
        /// Shape of an internal callback carrying an error text together with the donation request.
        /// </summary>
        private delegate void InternalDonatioNRequestCallback(string error, MKDonationRequest request);
        
        // Searches for teams that match the provided search string
        public static void SearchForTeams(string searchString, TeamListDelegate callback)
        {
            MKRequestFindTeams body = new MKRequestFindTeams();
            body.searchString = searchString;
            // Every team operation posts to the same "team" endpoint. The request body type is
            // what tells the operations apart.
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error searching for teams: {response.error}");
                    // Null signals failure. An empty search result comes back as a list, so
                    // callers can tell "no matches" apart from an error.
                    callback(null);
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<List<MKTeam>>(response.json));
                }
            }));
        }
        
        // Requests creation of a new team using the passed in values
        public static void CreateTeam(string name, string badge, int minLevel, bool open, TeamDelegate callback)
        {
            MKRequestCreateTeam body = new MKRequestCreateTeam
            {
                badge = badge,
                minLevel = minLevel,
                open = open,
                teamName = name
            };
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error creating team: {response.error}");
                    // Null means the team was not created. UserTeam is not updated here.
                    callback(null);
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<MKTeam>(response.json));
                }
            }));
        }
        
        // Join a team
        public static void JoinTeam(int teamId, TeamJoinResponseDelegate callback)
        {
            MKRequestJoinTeam body = new MKRequestJoinTeam();
            body.teamId = teamId;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error joining team: {response.error}");
                    // A failed request still produces a TeamJoinResponse, with the error copied
                    // into reason, so the callback never receives null from this path.
                    callback(new TeamJoinResponse { reason = response.error });
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<TeamJoinResponse>(response.json));
                }
            }));
        }
        
        // leave the user's current team
        public static void LeaveTeam(TeamActionResponse callback)
        {
            MinoLio.SendPostRequest("team", null, new MKRequestLeaveTeam(), new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error leaving team: {response.error}");
                    callback(response.error);
                }
                else if (response.json == "true")
                {
                    UserTeam = null;
                    // The callback takes a string in every outcome, and success also passes a
                    // non-null text. Callers cannot use null to mean success here.
                    callback("Left Team");
                }
                else
                {
                    callback("Unknown error");
                }
            }));
        }
        
        // Updates info about the user's current team
        public static void EditTeam(string name, string badge, int minLevel, bool open, TeamActionResponse callback)
        {
            MKRequestEditTeam body = new MKRequestEditTeam
            {
                teamName = name,
                badge = badge,
                minLevel = minLevel,
                open = open
            };
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError && MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                    Debug.LogError($"[MKTeams] Error editing team: {response.error}");
                // The callback is invoked whether or not the request failed, receiving
                // response.error either way.
                callback(response.error);
            }));
        }
        
        // Changes a team member's status
        public static void ChangeMemberStatus(string userId, MembershipStatus newStatus, TeamActionResponse callback)
        {
            MKRequestChangeMemberStatus body = new MKRequestChangeMemberStatus();
            body.userId = userId;
            body.status = newStatus;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError && MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                    Debug.LogError($"[MKTeams] Error updating member status: {response.error}");
                // Same as EditTeam: the callback always runs with response.error.
                callback(response.error);
            }));
        }
        #endregion

        #region Aggregate Team Values
        /// <summary>
        /// Retrieves the user's currect team info from the server. This will cause
        /// the UserTeam property to get updated.
        /// </summary>
        public static void GetMyTeam(TeamDelegate callback)
        {
            // Passes -1 instead of a real team id. This is the only path shown that sets UserTeam
            // from a fetch, and it sets UserTeam even when the fetch fails, which clears it to
            // null.
            GetTeamInfo(-1, new TeamDelegate(team =>
            {
                UserTeam = team;
                if (MinoLioLogSettings.Instance.Teams == LoggingMode.Verbose)
                    Debug.Log($"[MKTeams] Acquired users team: {(UserTeam == null ? "null" : UserTeam.name)}");

                // Callback is optional here, unlike most methods in this class, which invoke
                // theirs without a null check.
                if (callback != null)
                    callback(team);
            }));
        }

        /// <summary>
        /// Gets a specific team's info using the provided team id
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="callback"></param>
        public static void GetTeamInfo(int teamId, TeamDelegate callback)
        {
            MKRequestTeamInfo body = new MKRequestTeamInfo();
            body.teamId = teamId;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error getting team info: {response.error}");
                    callback(null);
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<MKTeam>(response.json));
                }
            }));
        }

        /// <summary>
        /// Gets a set of teams at random from the server
        /// </summary>
        /// <param name="count"></param>
        /// <param name="callback"></param>
        public static void GetRandomTeams(int count, TeamListDelegate callback)
        {
            MKRequestRandomTeams body = new MKRequestRandomTeams();
            body.count = count;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error getting random teams: {response.error}");
                    callback(null);
                }
                else
                {
                    callback(JsonConvert.DeserializeObject<List<MKTeam>>(response.json));
                }
            }));
        }

        #endregion

        #region Set Team Aggregate Values
        /// <summary>
        /// Stored through the string overload as the int's decimal text, tagged Int, so the server
        /// can tell it apart from plain strings. For example, 25 is sent as "25" with type Int.
        /// </summary>
        public static void SetTeamValue(string key, int value)
        {
            SetTeamValue(key, value.ToString(), UserData.ValueTypes.Int);
        }

        /// <summary>
        /// The float is sent as the text from float.ToString(CultureInfo.InvariantCulture), tagged
        /// Float, and goes through the same single-value path as the int overload.
        /// </summary>
        public static void SetTeamValue(string key, float value)
        {
            SetTeamValue(key, value.ToString(CultureInfo.InvariantCulture), UserData.ValueTypes.Float);
        }

        /// <summary>
        /// Helper for setting an aggregate over the users of the current team by key
        /// </summary>
        /// <param name="key">The lookup string (or label)</param>
        /// <param name="value">The value</param>
        public static void SetTeamValue(string key, string value, UserData.ValueTypes type = UserData.ValueTypes.String)
        {
            List<MKRequestSetTeamValues.Value> values = new List<MKRequestSetTeamValues.Value>();
            values.Add(new MKRequestSetTeamValues.Value { key = key, value = value, type = type });
            SetTeamValues(values);
        }
        
        /// <summary>
        /// Fire-and-forget. No callback exists, so failures only show up in the log, and only when
        /// Teams logging is not Off. UserTeam is not refreshed here, so totals read from it stay
        /// stale until GetMyTeam runs again.
        /// </summary>
        public static void SetTeamValues(List<MKRequestSetTeamValues.Value> values)
        {
            MKRequestSetTeamValues body = new MKRequestSetTeamValues();
            body.values = values;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError && MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                    Debug.LogError($"[MKTeams] Error setting team values: {response.error}");
            }));
        }
        
        /// <summary>
        /// Helper for clearing out team data
        /// </summary>
        /// <param name="specificKeys">A list of keys to clear. Will clear base user values on the UserData if null</param>
        public static void RemoveMyTeamValues(List<string> specificKeys = null)
        {
            // A null specificKeys is passed straight through in the body. It is not replaced with
            // an empty list, because null and empty can mean different things to the server.
            MKRequestClearTeamValues body = new MKRequestClearTeamValues();
            body.specificKeys = specificKeys;
            MinoLio.SendPostRequest("team", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError && MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                    Debug.LogError($"[MKTeams] Error setting team values: {response.error}");
            }));
        }

        /// <summary>
        /// Gets the current total for an integer value for a team
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetTeamTotalInt(string key)
        {
            // Each member's share is read from teamData under "{userId}_{key}". For example, user
            // 42 and key "gold" give "42_gold". A member with no entry adds 0, so the result is 0
            // when UserTeam is null or has no members.
            int total = 0;
            if (UserTeam != null)
            {
                foreach (MKTeamMember member in UserTeam.teamMembers)
                    total += UserTeam.teamData.GetInt(string.Format("{0}_{1}", member.user.userId, key), 0);
            }
            return total;
        }

        /// <summary>
        /// Gets the current total for a float value for a team
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static float GetTeamTotalFloat(string key)
        {
            // Same "{userId}_{key}" lookup as GetTeamTotalInt, with 0f for members that have no
            // entry.
            float total = 0f;
            if (UserTeam != null)
            {
                foreach (MKTeamMember member in UserTeam.teamMembers)
                    total += UserTeam.teamData.GetFloat(string.Format("{0}_{1}", member.user.userId, key), 0f);
            }
            return total;
        }

        /// <summary>
        /// Gets a dictionary of contributions from each member to the passed in key
        /// </summary>
        /// <returns></returns>
        public static Dictionary<MKTeamMember, int> GetTeamContributions(string key, int defaultValue)
        {
            // Returns null rather than an empty dictionary when there is no cached team. Callers
            // must handle null here, unlike the total getters, which return 0.
            if (UserTeam == null)
                return null;

            // Dictionary.Add throws if the same member key appears twice in teamMembers. A member
            // with no stored value gets defaultValue instead of being left out, so the dictionary
            // has exactly one entry per member.
            Dictionary<MKTeamMember, int> contributions = new Dictionary<MKTeamMember, int>();
            foreach (MKTeamMember member in UserTeam.teamMembers)
                contributions.Add(member, UserTeam.teamData.GetInt(string.Format("{0}_{1}", member.user.userId, key), defaultValue));
            return contributions;
        }

        /// <summary>
        /// Gets a dictionary of contributions from each member to the passed in key
        /// </summary>
        /// <returns></returns>
        public static Dictionary<MKTeamMember, float> GetTeamContributions(string key, float defaultValue)
        {
            if (UserTeam == null)
                return null;

            // Float version of the per-member lookup. Duplicate member keys throw the same way,
            // and missing values take defaultValue.
            Dictionary<MKTeamMember, float> contributions = new Dictionary<MKTeamMember, float>();
            foreach (MKTeamMember member in UserTeam.teamMembers)
                contributions.Add(member, UserTeam.teamData.GetFloat(string.Format("{0}_{1}", member.user.userId, key), defaultValue));
            return contributions;
        }
        
        /// <summary>
        /// Gets a dictionary of contributions from each member to the passed in key
        /// </summary>
        /// <returns></returns>
        public static Dictionary<MKTeamMember, string> GetTeamContributions(string key, string defaultValue)
        {
            if (UserTeam == null)
                return null;

            // String version. Values are read with GetString under the same "{userId}_{key}"
            // scheme.
            Dictionary<MKTeamMember, string> contributions = new Dictionary<MKTeamMember, string>();
            foreach (MKTeamMember member in UserTeam.teamMembers)
                contributions.Add(member, UserTeam.teamData.GetString(string.Format("{0}_{1}", member.user.userId, key), defaultValue));
            return contributions;
        }

        #endregion

        #region donations

        /// <summary>
        /// Gets donation requests for the user's current team
        /// </summary>
        /// <param name="onComplete"></param>
        public static void GetDonationRequests(DonationListDelegate onComplete)
        {
            // Donation operations share the separate "teamdonation" endpoint.
            MinoLio.SendPostRequest("teamdonation", null, new MKRequestActiveDonationRequests(), new MinoLio.RequestCompleteDelegate((response) =>
            {
                // Starts with an empty list, so an error or an empty body both reach onComplete as
                // an empty list.
                List<MKDonationRequest> requests = new List<MKDonationRequest>();
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error processing tream donation request: {response.error}");
                }
                else if (!string.IsNullOrEmpty(response.json))
                {
                    requests = JsonConvert.DeserializeObject<List<MKDonationRequest>>(response.json);
                }

                // onComplete is invoked without a null check, so a callback is required.
                onComplete(requests);
            }));
        }

        /// <summary>
        /// Requests a new donation on the user's current team
        /// </summary>
        /// <param name="data">donation key or tag</param>
        /// <param name="count"></param>
        /// <param name="expires"></param>
        /// <param name="onComplete"></param>
        public static void RequestTeamDonation(string data, int count, DateTime? expires, DonationDelegate onComplete)
        {
            // A null expires is passed through as-is in the request body.
            MKRequestNewDonationRequest body = new MKRequestNewDonationRequest
            {
                requestCount = count,
                requestData = data,
                expires = expires
            };
            MakeRequest(body, onComplete);
        }

        /// <summary>
        /// Makes a donation to a user's team
        /// </summary>
        /// <param name="donationId"></param>
        /// <param name="donationCount"></param>
        /// <param name="onComplete"></param>
        public static void DonateToTeammate(int donationId, int donationCount, DonationDelegate onComplete)
        {
            // Identifies the request being donated to by its id, along with how many items to
            // give.
            MKRequestMakeDonation body = new MKRequestMakeDonation
            {
                donationRequestId = donationId,
                donationCount = donationCount
            };
            MakeRequest(body, onComplete);
        }

        /// <summary>
        /// Sends a donation request body and reports the resulting donation request
        /// </summary>
        /// <param name="body"></param>
        /// <param name="onComplete"></param>
        private static void MakeRequest(MKRequestBody body, DonationDelegate onComplete)
        {
            MinoLio.SendPostRequest("teamdonation", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                // Request stays null on error or on an empty body. A successful call can therefore
                // report success = true with a null request.
                MKDonationRequest request = null;
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error processing tream donation request: {response.error}");
                }
                else if (!string.IsNullOrEmpty(response.json))
                {
                    request = JsonConvert.DeserializeObject<MKDonationRequest>(response.json);
                }

                // Success comes only from the transport error flag, not from whether a request
                // object was parsed.
                if (onComplete != null)
                    onComplete(!response.IsError, request);
            }));
        }

        /// <summary>
        /// Gets donated items from the server
        /// </summary>
        /// <param name="onComplete"></param>
        public static void GetDonatedItems(DonatedItemsDelegate onComplete)
        {
            MinoLio.SendPostRequest("teamdonation", null, new MKRequestDonatedItems(), new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error processing tream donation request: {response.error}");
                    // Null on error, which callers can distinguish from an empty list of items.
                    onComplete(null);
                }
                else
                {
                    onComplete(JsonConvert.DeserializeObject<List<MKDonatedItem>>(response.json));
                }
            }));
        }
        
        /// <summary>
        /// Clears donated items
        /// </summary>
        /// <param name="onComplete"></param>
        public static void CollectedDonatedItems(List<int> ids, SuccessFailDelegate onComplete)
        {
            MKRequestCollectDonations body = new MKRequestCollectDonations();
            body.ids = ids;
            // The ids are sent exactly as given. The callback is required and reports only whether
            // the request itself errored.
            MinoLio.SendPostRequest("teamdonation", null, body, new MinoLio.RequestCompleteDelegate((response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.Teams != LoggingMode.Off)
                        Debug.LogError($"[MKTeams] Error processing tream donation request: {response.error}");
                    onComplete(false);
                }
                else
                {
                    onComplete(true);
                }
            }));
        }
        #endregion
    }
}
