// Stand-in for the game's server: "leaderboard" and "teamleaderboard", the boards, who joined them and their scores.
using System;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserIdentification;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		void RegisterLeaderboards()
		{
			On<MKRequestLeaderboard>( "leaderboard", Leaderboard );

			// A team board's score is the sum of what its teams' members submitted.
			On<MKRequestSubmitTeamLeaderboardScore>( "teamleaderboard", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				var board = Board( body.leaderboardId );
				if ( !board.isTeam ) throw new ServerError( LeaderboardErrors.NOT_FOUND );
				string key = team.id.ToString();
				board.scores[ key ] = ( board.scores.TryGetValue( key, out var score ) ? score : 0 ) + body.score;
				return true;
			} );

			// Rows name the team in the user slot: there is no team row type. The asking team must exist.
			On<MKRequestTeamLeaderboard>( "teamleaderboard", ( caller, body ) =>
				( State.teams.Any( t => t.id == body.teamId ) ? Board( body.leaderboardId, false ) : throw new ServerError( TeamErrors.TEAM_NOT_FOUND, 404 ) )
				.scores.Select( s => new MKLeaderboardRow
				{
					user = new MKUser( s.Key, State.teams.FirstOrDefault( t => t.id.ToString() == s.Key )?.name ),
					score = s.Value,
				} ).ToList() );
		}

		/// <summary>
		/// The client's names map onto 001's numbers: ActiveLeaderboards = GetActive,
		/// JoinLeaderboard = Join, IsLeaderboardJoined = JoinCheck, GetLeaderboard = GetRows.
		/// </summary>
		object Leaderboard( string caller, MKRequestLeaderboard body )
		{
			if ( body.action == LeaderboardRequestType.GetActive )
				return State.leaderboards.Where( b => b.active ).Select( b => new MKLeaderboard { id = b.id, name = b.name ?? "" } ).ToList();

			var board = Board( body.leaderboardId, body.action == LeaderboardRequestType.Join || body.action == LeaderboardRequestType.SubmitScore );
			switch ( body.action )
			{
				case LeaderboardRequestType.GetRows:
					return board.joined.Select( u => new MKLeaderboardRow { user = UserOf( u ), score = board.scores.TryGetValue( u, out var s ) ? s : 0 } ).ToList();

				case LeaderboardRequestType.JoinCheck:
					return board.joined.Contains( Need( caller ) );

				case LeaderboardRequestType.Join:
					if ( !board.joined.Contains( Need( caller ) ) ) board.joined.Add( caller );
					return true;

				case LeaderboardRequestType.SubmitScore:
					if ( board.isTeam ) throw new ServerError( LeaderboardErrors.TEAM_LEADERBOARD );
					if ( !board.joined.Contains( Need( caller ) ) ) return false;
					board.scores[ caller ] = Math.Max( body.score, board.scores.TryGetValue( caller, out var best ) ? best : long.MinValue );
					return true;
			}
			throw new ServerError( Errors.BAD_REQUEST_DATA );
		}

		/// <summary>
		/// Boards that ended can still be read, but no longer joined or scored.
		/// </summary>
		LeaderboardRecord Board( int id, bool mustBeActive = true )
		{
			var board = State.leaderboards.FirstOrDefault( b => b.id == id ) ?? throw new ServerError( LeaderboardErrors.NOT_FOUND, 404 );
			if ( mustBeActive && !board.active ) throw new ServerError( LeaderboardErrors.NOT_ACTIVE );
			return board;
		}
	}
}
