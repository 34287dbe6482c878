/*
 * Creates leaderboards directly in the server state, then drives the client's leaderboard calls:
 * finding a board by name, joining, submitting player scores and adding up team scores on a team
 * board. Call and Rows wrap the callback API, stepping frames until an answer arrives. A submit
 * before joining fails, and rows come back with the highest score first.
 */
using System.Collections.Generic;
using MinoLioServer;
using TorvaRa.Networking;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.Teams;
using Xunit;

namespace Tests.Networking;

public class LeaderboardTests : NetworkingTest
{
	public LeaderboardTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// Adds the board under the server's lock and returns the id that NewId gave it, read out
	/// through the closure.
	/// </summary>
	int NewBoard(string name, bool isTeam)
	{
		int id = 0;
		Server.Edit(s =>
		{
			id = s.NewId();
			s.leaderboards.Add(new LeaderboardRecord { id = id, name = name, isTeam = isTeam });
		});
		return id;
	}

	/// <summary>
	/// Returns the success flag from a SuccessFailDelegate call, failing the test if no answer
	/// comes in time.
	/// </summary>
	static bool Call(System.Action<SuccessFailDelegate> call)
	{
		bool? result = null;
		call(s => result = s);
		Assert.True(Run(() => result != null));
		return result.Value;
	}

	static List<MKLeaderboardRow> Rows(System.Action<MKLeaderboards.LeaderboardRowsDelegate> call)
	{
		List<MKLeaderboardRow> rows = null;
		call(r => rows = r);
		Assert.True(Run(() => rows != null));
		return rows;
	}

	[Fact]
	public void FindJoinSubmitAndReadRows()
	{
		// A fresh GUID in the name keeps the search from matching boards left on the shared server
		// by other tests.
		string name = "Weekly " + System.Guid.NewGuid();
		int board = NewBoard(name, false);
		string me = NewUser("me"), rival = NewUser("rival");
		SignIn(me);
		MKLeaderboard found = null;
		// The name is searched in upper case and the board is still found.
		MKLeaderboards.FindLeaderboard(name.ToUpper(), lb => found = lb);
		Assert.True(Run(() => found != null));
		Assert.Equal(board, found.id);

		Assert.False(Call(cb => MKLeaderboards.CheckIfJoined(board, cb)));
		// A score submitted before joining is refused.
		Assert.False(Call(cb => MKLeaderboards.SubmitLeaderboardScore(board, 5, -1, cb)));
		Assert.True(Call(cb => MKLeaderboards.JoinLeaderboard(board, cb)));
		Assert.True(Call(cb => MKLeaderboards.CheckIfJoined(board, cb)));
		Assert.True(Call(cb => MKLeaderboards.SubmitLeaderboardScore(board, 120, -1, cb)));

		SignIn(rival);
		Assert.True(Call(cb => MKLeaderboards.JoinLeaderboard(board, cb)));
		Assert.True(Call(cb => MKLeaderboards.SubmitLeaderboardScore(board, 300, -1, cb)));

		var rows = Rows(cb => MKLeaderboards.GetLeaderboard(board, cb));
		// Rows come highest score first: rival's 300 before me's 120.
		Assert.Equal(new[] { "rival", "me" }, rows.ConvertAll(r => r.user.name));
		Assert.Equal(new[] { 300L, 120L }, rows.ConvertAll(r => r.score));
	}

	[Fact]
	public void TeamScoresAddUpOnTheTeamBoard()
	{
		int board = NewBoard("Team cup", true);
		SignIn(NewUser());
		// A team score from a user who has no team is refused.
		Assert.False(Call(cb => MKLeaderboards.SubmitTeamLeaderboardScore(board, 10, -1, cb)));
		MKTeam team = null;
		string teamName = "Cup " + System.Guid.NewGuid().ToString("N").Substring(0, 8);
		MKTeams.CreateTeam(teamName, "paw", MKTeams.NO_MIN_LEVEL, true, t => team = t);
		Assert.True(Run(() => team != null));

		// A team board takes no player scores.
		Assert.False(Call(cb => MKLeaderboards.SubmitLeaderboardScore(board, 10, -1, cb)));
		Assert.True(Call(cb => MKLeaderboards.SubmitTeamLeaderboardScore(board, 30, -1, cb)));
		// Team submissions add up: 30 + 20 gives the team 50.
		Assert.True(Call(cb => MKLeaderboards.SubmitTeamLeaderboardScore(board, 20, -1, cb)));

		// Another team ahead: the rows come highest first, for the team that asks.
		Server.Edit(s => s.leaderboards.Find(b => b.id == board).scores["-5"] = 80);
		var rows = Rows(cb => MKLeaderboards.GetTeamLeaderboard(board, team.id, cb));
		Assert.Equal(new[] { 80L, 50L }, rows.ConvertAll(r => r.score));
		Assert.Equal(teamName, rows[1].user.name);
		bool answered = false;
		// Asking as team -5 still calls back, but with null rows.
		MKLeaderboards.GetTeamLeaderboard(board, -5, r => { rows = r; answered = true; });
		Assert.True(Run(() => answered));
		Assert.Null(rows);
	}
}
