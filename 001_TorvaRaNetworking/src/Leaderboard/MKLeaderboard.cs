/*
 * Leaderboard shapes: one request type whose action field selects joining, checking membership,
 * fetching rows, listing active boards or submitting a score, plus row and board records and error
 * texts.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Leaderboard
{
	public enum LeaderboardRequestType
	{
		Join,
		JoinCheck,
		GetRows,
		GetActive,
		SubmitScore,
		/// <summary>
		/// Aliases reuse the values above, so ActiveLeaderboards and GetActive are the same number.
		/// </summary>
		ActiveLeaderboards = GetActive,
		JoinLeaderboard = Join,
		GetLeaderboard = GetRows,
		IsLeaderboardJoined = JoinCheck,
	}

	public class MKLeaderboard
	{
		public int id;
		public string name;
	}

	public class MKLeaderboardRow
	{
		public MKUser user;
		public long score;
	}

	public class MKRequestLeaderboard : MKRequestBody
	{
		public LeaderboardRequestType action;
		public int leaderboardId;
		public long score;
		public int associatedEventId;
	}

	public static class LeaderboardErrors
	{
		public const string NOT_FOUND = "Unable to locate leaderboard with that ID";
		public const string NOT_ACTIVE = "Leaderboard no longer active.";
		public const string TEAM_LEADERBOARD = "Leaderboard is marked as a team leaderboard submit scores using SubmitTeamLeaderboardScore instead.";
	}
}
