// Stand-in for the game's server: "team" and "teamdonation", teams, their members and values, and donations between teammates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserData;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		static bool InTeam( MembershipStatus s ) { return s == MembershipStatus.Leader || s == MembershipStatus.CoLeader || s == MembershipStatus.Member; }
		static bool Manages( MembershipStatus s ) { return s == MembershipStatus.Leader || s == MembershipStatus.CoLeader; }

		void RegisterTeams()
		{
			On<MKRequestFindTeams>( "team", ( caller, body ) =>
				State.teams.Where( t => t.name.IndexOf( body.searchString ?? "", StringComparison.OrdinalIgnoreCase ) >= 0 ).Select( TeamView ).ToList() );
			On<MKRequestRandomTeams>( "team", ( caller, body ) =>
				State.teams.OrderBy( t => Random.Shared.Next() ).Take( Math.Max( 0, body.count ) ).Select( TeamView ).ToList() );
			On<MKRequestTeamInfo>( "team", ( caller, body ) =>
			{
				var team = body.teamId == -1 ? TeamOf( Need( caller ) ) : State.teams.FirstOrDefault( t => t.id == body.teamId ) ?? throw new ServerError( TeamErrors.TEAM_NOT_FOUND, 404 );
				return team == null ? null : TeamView( team );
			} );

			On<MKRequestCreateTeam>( "team", ( caller, body ) =>
			{
				if ( TeamOf( Need( caller ) ) != null ) throw new ServerError( TeamErrors.ALREADY_IN_TEAM );
				CheckName( body.teamName, null );
				var team = new TeamRecord { id = State.NewId(), created = UtcNow() };
				Apply( team, body.teamName, body.badge, body.minLevel, body.open );
				team.members.Add( new MemberRecord { userId = caller, status = MembershipStatus.Leader, joined = UtcNow() } );
				State.teams.Add( team );
				return TeamView( team );
			} );

			On<MKRequestEditTeam>( "team", ( caller, body ) =>
			{
				var team = ManagedTeam( caller );
				CheckName( body.teamName, team );
				Apply( team, body.teamName, body.badge, body.minLevel, body.open );
				return true;
			} );

			// An open team takes the caller in at once; a closed one holds the request as pending.
			On<MKRequestJoinTeam>( "team", ( caller, body ) =>
			{
				var team = State.teams.FirstOrDefault( t => t.id == body.teamId ) ?? throw new ServerError( TeamErrors.TEAM_NOT_FOUND, 404 );
				if ( TeamOf( Need( caller ) ) != null ) throw new ServerError( TeamErrors.ALREADY_IN_TEAM );
				if ( team.members.Count( m => InTeam( m.status ) ) >= team.maxMembers ) throw new ServerError( TeamErrors.TEAM_FULL );
				var member = team.members.FirstOrDefault( m => m.userId == caller );
				if ( member != null && ( member.status == MembershipStatus.Banned || member.status == MembershipStatus.Pending ) ) throw new ServerError( TeamErrors.REQUEST_COOLDOWN );
				if ( member == null ) team.members.Add( member = new MemberRecord { userId = caller } );
				member.status = team.open ? MembershipStatus.Member : MembershipStatus.Pending;
				member.joined = team.open ? UtcNow() : (DateTime?) null;
				return new TeamJoinResponse { status = member.status, statusTime = UtcNow() };
			} );

			// A leader can leave only as the last member; the team goes with them.
			On<MKRequestLeaveTeam>( "team", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				var member = team.members.First( m => m.userId == caller );
				if ( member.status == MembershipStatus.Leader && team.members.Count( m => InTeam( m.status ) ) > 1 ) throw new ServerError( TeamErrors.NEED_A_LEADER );
				Depart( team, member, false );
				if ( !team.members.Any( m => InTeam( m.status ) ) ) State.teams.Remove( team );
				return true;
			} );

			On<MKRequestChangeMemberStatus>( "team", ChangeMemberStatus );

			// Values are kept per member under "{userId}_{key}", the names the client sums.
			On<MKRequestSetTeamValues>( "team", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				foreach ( var value in body.values ?? new List<MKRequestSetTeamValues.Value>() )
				{
					string key = caller + "_" + value.key;
					try
					{
						if ( value.type == ValueTypes.Int ) team.teamData.SetInt( key, int.Parse( value.value, CultureInfo.CurrentCulture ) );
						else if ( value.type == ValueTypes.Float ) team.teamData.SetFloat( key, float.Parse( value.value, CultureInfo.InvariantCulture ) );
						else team.teamData.SetString( key, value.value );
					}
					catch ( Exception e ) when ( e is FormatException || e is ArgumentNullException || e is OverflowException )
					{
						throw new ServerError( Errors.BAD_REQUEST_DATA );
					}
				}
				return true;
			} );

			On<MKRequestClearTeamValues>( "team", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				ClearValues( team, caller, body.specificKeys );
				return true;
			} );

			RegisterDonations();
		}

		/// <summary>
		/// Leader or co-leader only; a leader hands over leadership by naming a new leader and
		/// becomes a co-leader. Kicked, banned and rejected members leave the team.
		/// </summary>
		object ChangeMemberStatus( string caller, MKRequestChangeMemberStatus body )
		{
			var team = ManagedTeam( caller );
			var self = team.members.First( m => m.userId == caller );
			var member = team.members.FirstOrDefault( m => m.userId == body.userId && ( InTeam( m.status ) || m.status == MembershipStatus.Pending ) )
				?? throw new ServerError( TeamErrors.MEMBER_NOT_FOUND );
			if ( member == self && self.status == MembershipStatus.Leader ) throw new ServerError( TeamErrors.NEED_A_LEADER );
			if ( member.status == MembershipStatus.Leader || ( body.status == MembershipStatus.Leader && self.status != MembershipStatus.Leader ) )
				throw new ServerError( TeamErrors.INSUFFICIENT_ROLE );
			if ( InTeam( body.status ) && !InTeam( member.status ) )
			{
				if ( TeamOf( member.userId ) != null ) throw new ServerError( TeamErrors.USER_IN_ANOTHER_TEAM );
				if ( team.members.Count( m => InTeam( m.status ) ) >= team.maxMembers ) throw new ServerError( TeamErrors.TEAM_FULL );
				member.joined = UtcNow();
			}

			if ( body.status == MembershipStatus.Leader ) self.status = MembershipStatus.CoLeader;
			if ( InTeam( body.status ) || body.status == MembershipStatus.Pending || body.status == MembershipStatus.Inviting ) member.status = body.status;
			else Depart( team, member, body.status == MembershipStatus.Banned );
			return true;
		}

		/// <summary>
		/// Only a ban is remembered (it refuses a new join); anyone else leaving is forgotten.
		/// </summary>
		void Depart( TeamRecord team, MemberRecord member, bool ban )
		{
			ClearValues( team, member.userId, null );
			if ( !ban ) team.members.Remove( member );
			else
			{
				member.status = MembershipStatus.Banned;
				member.joined = null;
			}
		}

		static void ClearValues( TeamRecord team, string userId, List<string> specificKeys )
		{
			Func<string, bool> match = specificKeys == null
				? k => k.StartsWith( userId + "_", StringComparison.Ordinal )
				: k => specificKeys.Any( s => k == userId + "_" + s );
			foreach ( var key in team.teamData.integers.Keys.Where( match ).ToList() ) team.teamData.integers.Remove( key );
			foreach ( var key in team.teamData.floats.Keys.Where( match ).ToList() ) team.teamData.floats.Remove( key );
			foreach ( var key in team.teamData.strings.Keys.Where( match ).ToList() ) team.teamData.strings.Remove( key );
		}

		void CheckName( string name, TeamRecord self )
		{
			if ( string.IsNullOrWhiteSpace( name ) || name.Length > 40 || State.teams.Any( t => t != self && string.Equals( t.name, name.Trim(), StringComparison.OrdinalIgnoreCase ) ) )
				throw new ServerError( TeamErrors.BAD_TEAM_NAME );
		}

		static void Apply( TeamRecord team, string name, string badge, int minLevel, bool open )
		{
			team.name = name.Trim();
			team.badge = badge;
			team.minLevel = minLevel;
			team.open = open;
		}

		TeamRecord TeamOf( string userId )
		{
			return State.teams.FirstOrDefault( t => t.members.Any( m => m.userId == userId && InTeam( m.status ) ) );
		}

		TeamRecord ManagedTeam( string caller )
		{
			var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
			if ( !Manages( team.members.First( m => m.userId == caller ).status ) ) throw new ServerError( TeamErrors.INSUFFICIENT_ROLE );
			return team;
		}

		MKTeam TeamView( TeamRecord team )
		{
			Func<MemberRecord, MKTeamMember> view = m => new MKTeamMember { user = UserOf( m.userId ), status = m.status, joined = m.joined, userData = new MKUserDataCollection() };
			var members = team.members.Where( m => InTeam( m.status ) ).Select( view ).ToList();
			return new MKTeam
			{
				id = team.id,
				name = team.name,
				badge = team.badge,
				maxMembers = team.maxMembers,
				memberCount = members.Count,
				open = team.open,
				created = team.created,
				teamMembers = members,
				pendingTeamMembers = team.members.Where( m => m.status == MembershipStatus.Pending ).Select( view ).ToList(),
				teamData = team.teamData,
			};
		}

		void RegisterDonations()
		{
			On<MKRequestActiveDonationRequests>( "teamdonation", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				return State.donationRequests.Where( r => r.teamId == team.id && Open( r ) ).Select( DonationView ).ToList();
			} );

			On<MKRequestNewDonationRequest>( "teamdonation", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				if ( body.requestCount <= 0 ) throw new ServerError( Errors.BAD_REQUEST_DATA );
				var request = new DonationRequestRecord
				{
					id = State.NewId(), teamId = team.id, requester = caller, created = UtcNow(),
					expires = body.expires?.ToUniversalTime(), requestedCount = body.requestCount, requestData = body.requestData,
				};
				State.donationRequests.Add( request );
				return DonationView( request );
			} );

			// A donation is capped at what the request still lacks and lands with the requester.
			On<MKRequestMakeDonation>( "teamdonation", ( caller, body ) =>
			{
				var team = TeamOf( Need( caller ) ) ?? throw new ServerError( TeamErrors.NOT_IN_TEAM );
				var request = State.donationRequests.FirstOrDefault( r => r.id == body.donationRequestId && r.teamId == team.id && Open( r ) );
				if ( request == null || request.requester == caller || body.donationCount <= 0 ) throw new ServerError( Errors.BAD_REQUEST_DATA );
				int count = Math.Min( body.donationCount, request.requestedCount - request.donatedCount );
				request.donatedCount += count;
				State.donatedItems.Add( new DonatedItemRecord
				{
					id = State.NewId(), recipient = request.requester, donor = caller, donationTime = UtcNow(),
					donationCount = count, donationData = request.requestData,
				} );
				return DonationView( request );
			} );

			On<MKRequestDonatedItems>( "teamdonation", ( caller, body ) =>
				State.donatedItems.Where( d => d.recipient == Need( caller ) ).Select( d => new MKDonatedItem
				{
					id = d.id, donor = UserOf( d.donor ), donationTime = d.donationTime, donationCount = d.donationCount, donationData = d.donationData,
				} ).ToList() );

			On<MKRequestCollectDonations>( "teamdonation", ( caller, body ) =>
			{
				Need( caller );
				State.donatedItems.RemoveAll( d => d.recipient == caller && body.ids != null && body.ids.Contains( d.id ) );
				return true;
			} );
		}

		static bool Open( DonationRequestRecord r )
		{
			return r.donatedCount < r.requestedCount && ( r.expires == null || r.expires > DateTime.UtcNow );
		}

		MKDonationRequest DonationView( DonationRequestRecord r )
		{
			return new MKDonationRequest
			{
				id = r.id, requestingUser = UserOf( r.requester ), created = r.created, expires = r.expires,
				requestedCount = r.requestedCount, donatedCount = r.donatedCount, requestdata = r.requestData,
			};
		}
	}
}
