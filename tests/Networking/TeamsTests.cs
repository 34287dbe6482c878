/*
 * Builds a two-person team: a leader signs in and creates it, then a second user signs in, finds
 * it and joins. The tests then drive team values, roles, edits, leaving and donation requests
 * through the client, switching the signed-in user to act for each side. Await turns each
 * callback-style call into a return value. Each user's team value is stored on the server under
 * that user's id joined to the value name, and the client adds these up.
 */
using System;
using System.Collections.Generic;
using TorvaRa.Networking;
using TorvaRa.Networking.Teams;
using Xunit;

namespace Tests.Networking;

public class TeamsTests : NetworkingTest
{
	public TeamsTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// done is tracked apart from result, so a call that answers null still counts as finished.
	/// </summary>
	static T Await<T>(Action<Action<T>> call) where T : class
	{
		T result = null;
		bool done = false;
		call(r => { result = r; done = true; });
		Assert.True(Run(() => done));
		return result;
	}

	/// <summary>
	/// A leader's open team, joined by a second user, who is signed in on return.
	/// </summary>
	(string leader, string member, MKTeam team) TeamOfTwo(string prefix)
	{
		string leader = NewUser("leader"), member = NewUser("member");
		// Eight hex characters from a GUID keep the name unique on the shared server.
		string name = prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
		SignIn(leader);
		var team = Await<MKTeam>(cb => MKTeams.CreateTeam(name, "paw", MKTeams.NO_MIN_LEVEL, true, t => cb(t)));
		// The creator is the team's only member, with the leader status.
		Assert.Equal(MembershipStatus.Leader, Assert.Single(team.teamMembers).status);

		SignIn(member);
		// The search gets the name in lower case and still finds the team.
		Assert.Contains(Await<List<MKTeam>>(cb => MKTeams.SearchForTeams(name.ToLower(), t => cb(t))), t => t.id == team.id);
		var joined = Await<TeamJoinResponse>(cb => MKTeams.JoinTeam(team.id, r => cb(r)));
		// A null reason means the join was accepted.
		Assert.Null(joined.reason);
		Assert.Equal(MembershipStatus.Member, joined.status);
		return (leader, member, team);
	}

	[Fact]
	public void CreateJoinShareValuesManageAndLeave()
	{
		var (leader, member, team) = TeamOfTwo("Cat Crew");
		// Set while signed in as the member, so the server stores it under the member's id plus
		// "_fish".
		MKTeams.SetTeamValue("fish", 7);
		Assert.True(Run(() => Peek(s => s.teams.Find(t => t.id == team.id).teamData.integers.ContainsKey(member + "_fish"))));
		SignIn(leader);
		MKTeams.SetTeamValue("fish", 3);
		Assert.True(Run(() => Peek(s => s.teams.Find(t => t.id == team.id).teamData.integers.ContainsKey(leader + "_fish"))));
		Await<MKTeam>(cb => MKTeams.GetMyTeam(t => cb(t)));
		// Once GetMyTeam has refreshed the team, the total is 7 from the member + 3 from the
		// leader = 10, from two contributions.
		Assert.Equal(10, MKTeams.GetTeamTotalInt("fish"));
		Assert.Equal(2, MKTeams.GetTeamContributions("fish", 0).Count);

		// A null error means the change went through and the member is now a co-leader.
		Assert.Null(Await<string>(cb => MKTeams.ChangeMemberStatus(member, MembershipStatus.CoLeader, e => cb(e))));
		Assert.Null(Await<string>(cb => MKTeams.EditTeam(team.name + " II", "star", 5, false, e => cb(e))));
		var info = Await<MKTeam>(cb => MKTeams.GetTeamInfo(team.id, t => cb(t)));
		Assert.Equal(team.name + " II", info.name);
		Assert.Contains(info.teamMembers, m => m.user.userId == member && m.status == MembershipStatus.CoLeader);
		Assert.NotEmpty(Await<List<MKTeam>>(cb => MKTeams.GetRandomTeams(3, t => cb(t))));

		SignIn(member);
		// A co-leader is refused when trying to kick the leader.
		Assert.Equal(TeamErrors.INSUFFICIENT_ROLE, Await<string>(cb => MKTeams.ChangeMemberStatus(leader, MembershipStatus.Kicked, e => cb(e))));
		// Leaving answers "Left Team", and the client then clears UserTeam.
		Assert.Equal("Left Team", Await<string>(cb => MKTeams.LeaveTeam(e => cb(e))));
		Assert.Null(MKTeams.UserTeam);
		Assert.Null(Await<MKTeam>(cb => MKTeams.GetMyTeam(t => cb(t))));
	}

	[Fact]
	public void RequestDonateReceiveAndCollect()
	{
		var (leader, member, team) = TeamOfTwo("Yarn Club");
		bool? ok = null;
		MKDonationRequest request = null;
		// The member asks for 3 of "yarn".
		MKTeams.RequestTeamDonation("yarn", 3, null, (s, r) => { ok = s; request = r; });
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.Equal(3, request.requestedCount);

		SignIn(leader);
		Assert.Contains(Await<List<MKDonationRequest>>(cb => MKTeams.GetDonationRequests(r => cb(r))), r => r.id == request.id);
		ok = null;
		MKTeams.DonateToTeammate(request.id, 5, (s, r) => { ok = s; request = r; });
		Assert.True(Run(() => ok != null) && ok.Value);
		// Donating 5 to a request for 3 records only 3.
		Assert.Equal(3, request.donatedCount);
		// A request that has been filled no longer shows in the list.
		Assert.Empty(Await<List<MKDonationRequest>>(cb => MKTeams.GetDonationRequests(r => cb(r))));

		SignIn(member);
		var item = Assert.Single(Await<List<MKDonatedItem>>(cb => MKTeams.GetDonatedItems(i => cb(i))));
		// The member receives one item from the leader, with the count and data of the request.
		Assert.Equal(("leader", 3, "yarn"), (item.donor.name, item.donationCount, item.donationData));
		ok = null;
		MKTeams.CollectedDonatedItems(new List<int> { item.id }, s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		// Once collected, the item is gone from the next list.
		Assert.Empty(Await<List<MKDonatedItem>>(cb => MKTeams.GetDonatedItems(i => cb(i))));
	}
}
