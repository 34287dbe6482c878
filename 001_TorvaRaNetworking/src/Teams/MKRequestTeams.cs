/*
 * Request and reply shapes for team management. Requests cover creating, editing, joining,
 * leaving, searching, sampling and inspecting teams, changing a member's status, and setting or
 * clearing typed team values. Replies describe a team with its members and its team data
 * collection, as well as the outcome of a join attempt. Membership status values and error texts
 * are shared by both sides.
 */
using System;
using System.Collections.Generic;

using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Numbers follow declaration order, Pending 0 through Rejected 7, so inserting a member
	/// renumbers every one after it.
	/// </summary>
	public enum MembershipStatus
	{
		Pending,
		Inviting,
		Leader,
		CoLeader,
		Member,
		Kicked,
		Banned,
		Rejected,
	}

	public class MKRequestCreateTeam : MKRequestBody
	{
		public string teamName;
		public bool open;
		public string badge;
		public int minLevel;
	}

	public class MKRequestJoinTeam : MKRequestBody
	{
		public int teamId;
	}

	public class MKRequestLeaveTeam : MKRequestBody
	{
	}

	public class MKRequestFindTeams : MKRequestBody
	{
		public string searchString;
	}

	public class MKRequestTeamInfo : MKRequestBody
	{
		public int teamId;
	}

	public class MKRequestRandomTeams : MKRequestBody
	{
		public int count;
		public bool geoSpecific;
	}

	public class MKRequestChangeMemberStatus : MKRequestBody
	{
		public string userId;
		public MembershipStatus status;
	}

	public class MKRequestEditTeam : MKRequestBody
	{
		public string teamName;
		public bool open;
		public string badge;
		public int minLevel;
	}

	public class MKRequestSetTeamValues : MKRequestBody
	{
		public List<Value> values;

		/// <summary>
		/// type is a ValueTypes member, Int, Float or String, the same split MKUserDataCollection
		/// uses for its three dictionaries.
		/// </summary>
		public struct Value
		{
			public string key;
			public string value;
			public ValueTypes type;
		}

	}

	public class MKRequestClearTeamValues : MKRequestBody
	{
		public List<string> specificKeys;
	}

	/// <summary>
	/// status is nullable, so a reply can carry a reason with no membership state.
	/// </summary>
	public class TeamJoinResponse
	{
		public string reason;
		public MembershipStatus? status;
		public DateTime statusTime;
	}

	public class MKTeam
	{
		public int id;
		public string name;
		public string badge;
		public int maxMembers;
		public int memberCount;
		public bool open;
		public DateTime created;
		public List<MKTeamMember> teamMembers;
		public List<MKTeamMember> pendingTeamMembers;
		/// <summary>
		/// The same collection type is used for each member's userData below.
		/// </summary>
		public MKUserDataCollection teamData;
	}

	public class MKTeamMember
	{
		public Networking.UserIdentification.MKUser user;
		public MembershipStatus status;
		public DateTime? joined;
		public MKUserDataCollection userData;
	}

	public static class TeamErrors
	{
		public const string ALREADY_IN_TEAM = "You are already in a team.";
		public const string USER_IN_ANOTHER_TEAM = "This user has already joined another team.";
		public const string NOT_IN_TEAM = "You must be in a team to do that.";
		public const string TEAM_FULL = "Team already full.";
		public const string TEAM_NOT_FOUND = "Team not found.";
		public const string BAD_TEAM_NAME = "That team name is not allowed.";
		public const string NEED_A_LEADER = "Team must always have a leader.";
		public const string MEMBER_NOT_FOUND = "Team member not found.";
		public const string FAILED_TO_CREATE = "Failed to create team.";
		public const string TEAM_MANAGEMENT_FAILED = "One or more management actions failed.";
		public const string INSUFFICIENT_ROLE = "Your team role does not allow you to perform this action.";
		public const string REQUEST_COOLDOWN = "You cannot request to join this team at this time.";
	}
}
