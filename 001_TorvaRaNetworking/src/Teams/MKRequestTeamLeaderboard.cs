/*
 * Team leaderboard request by board and team id, a team score submission tied to an event id, and
 * a reply made of rows.
 */
using System.Collections.Generic;

using TorvaRa.Networking;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestTeamLeaderboard : MKRequestBody
	{
		public int leaderboardId;
		public int teamId;
	}

	public class MKRequestSubmitTeamLeaderboardScore : MKRequestBody
	{
		public int leaderboardId;
		public long score;
		public int associatedEventId;
	}

	public class MKTeamLeaderboard
	{
		public List<Leaderboard.MKLeaderboardRow> rows;
	}
}
