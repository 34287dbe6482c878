// Stand-in for the game's server: connect, events, config, content codes, email registration, receipt validation, support tickets and asset bundles.
using System;
using System.Linq;
using System.Net.Mail;
using Newtonsoft.Json;
using TorvaRa.Networking;
using TorvaRa.Networking.AssetBundles;
using TorvaRa.Networking.ContentCodes;
using TorvaRa.Networking.EmailRegistration;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.IAPValidation;
using TorvaRa.Networking.Support;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		public const int MaxOpenTickets = 3;
		public const string ReceiptNotValid = "Receipt not valid.";

		void RegisterContent()
		{
			On<MKRequestBody>( "connect", ( caller, body ) => true );

			// Events running now or starting within the look-ahead; local-time events by the local clock. The game's server
			// runs a Kitty Adventures event every week: once the last has ended, the next starts, on a board of its own.
			On<MKRequestActiveEvents>( "events", ( caller, body ) =>
			{
				for ( var last = State.events.LastOrDefault( e => e.name == "KittyAdventure" ); last != null && last.end <= DateTime.UtcNow; )
				{
					var board = new LeaderboardRecord { id = State.NewId(), name = last.name, joined = { "whiskers" }, scores = { { "whiskers", 3 } } };
					State.leaderboards.Add( board );
					State.events.Add( last = new MKEvent { id = State.NewId(), name = last.name, start = last.end, end = last.end.AddDays( 7 ),
						leaderboardId = board.id, data = last.data } );
				}
				return State.events.Where( e =>
				{
					var now = e.isLocalTime ? DateTime.Now : DateTime.UtcNow;
					return e.end > now && e.start <= now.AddHours( Math.Max( 0, body.lookAheadHours ) );
				} ).ToList();
			} );

			// An up-to-date client gets the bare version back; any other the values as a JSON string.
			On<MKRequestConfig>( "config", ( caller, body ) =>
			{
				if ( State.config == null ) throw new ServerError( ConfigErrors.NOT_FOUND, 404 );
				if ( body.clientVersion == State.config.version ) return State.config.version;
				return new MKConfigResponse( State.config.version, JsonConvert.SerializeObject( State.config.values ) );
			} );

			On<MKRequestContentCode>( "contentcode", ( caller, body ) =>
			{
				Need( caller );
				if ( body.code == null || !State.contentCodes.TryGetValue( body.code.ToUpperInvariant(), out var code ) ) throw new ServerError( ContentCodeErrors.NOT_FOUND, 404 );
				if ( code.eligible != null && !code.eligible.Contains( caller ) ) throw new ServerError( ContentCodeErrors.INELIGIBLE );
				if ( code.redeemedBy.Contains( caller ) ) throw new ServerError( ContentCodeErrors.ALREADY_REDEEMED );
				if ( code.usesLeft == 0 ) throw new ServerError( ContentCodeErrors.LIMIT_REACHED );
				if ( code.usesLeft > 0 ) code.usesLeft--;
				code.redeemedBy.Add( caller );
				return new MKContentCode { json = code.json };
			} );

			// No mail is sent: the verification code stays in the state, where a test can read it.
			On<MKRequestRegisterEmail>( "emailregistration", ( caller, body ) =>
			{
				string email = CheckEmail( body.email );
				if ( !State.emails.TryGetValue( email, out var record ) ) State.emails[ email ] = record = new EmailRecord();
				record.firstName = body.firstName;
				record.lastName = body.lastName;
				record.status = Math.Max( record.status, (int) EmailStatus.Registered );
				if ( body.verify && record.status != (int) EmailStatus.Verified ) record.verificationCode = Random.Shared.Next( 100000, 1000000 ).ToString();
				return true;
			} );
			On<MKRequestEmailVerify>( "emailregistration", ( caller, body ) =>
			{
				if ( !State.emails.TryGetValue( CheckEmail( body.email ), out var record ) ) throw new ServerError( EmailErrors.EMAIL_NOT_REGISTERED, 404 );
				if ( record.verificationCode == null || record.verificationCode != body.verificationCode ) throw new ServerError( EmailErrors.INVALID_VERIFICATION );
				record.status = (int) EmailStatus.Verified;
				record.verificationCode = null;
				return true;
			} );
			On<MKRequestEmailStatus>( "emailregistration", ( caller, body ) =>
				State.emails.TryGetValue( CheckEmail( body.email ), out var record ) ? record.status : (int) EmailStatus.Unregistered );

			// A billing stand-in answers unpaid: every receipt is kept and refused.
			On<MKRequestIAPValidate>( "validation", ( caller, body ) =>
			{
				State.receipts.Add( body );
				throw new ServerError( ReceiptNotValid, 402 );
			} );

			On<MKRequestSupport>( "support", ( caller, body ) =>
			{
				Need( caller );
				CheckEmail( body.email );
				if ( string.IsNullOrEmpty( body.message ) || body.message.Length > MKRequestSupport.MAX_MESSAGE_LENGTH ) throw new ServerError( Errors.BAD_REQUEST_DATA );
				if ( State.tickets.Count( t => t.userId == caller && t.open ) >= MaxOpenTickets ) throw new ServerError( SupportErrors.TOO_MANY_TICKETS );
				State.tickets.Add( new SupportTicket { userId = caller, email = body.email, message = body.message, metaData = body.metaData, created = UtcNow() } );
				return true;
			} );

			On<MKRequestBundleManifest>( "assetbundle", ( caller, body ) =>
				State.bundleManifest ?? throw new ServerError( BundleErrors.NO_MANIFEST, 404 ) );
		}

		static string CheckEmail( string email )
		{
			try { return new MailAddress( email ).Address.ToLowerInvariant(); }
			catch ( Exception e ) when ( e is FormatException || e is ArgumentException ) { throw new ServerError( EmailErrors.INVALID_EMAIL ); }
		}

		/// <summary>
		/// GET .../v-{buildVersion}/{platform}/{bundle}: the bundle's bytes, for the manifest's build.
		/// </summary>
		byte[] GetBundleFile( string path )
		{
			var parts = path.Trim( '/' ).Split( '/' );
			if ( parts.Length >= 3 && State.bundleManifest != null && parts[ parts.Length - 3 ] == "v-" + State.bundleManifest.buildVersion
				&& State.bundleFiles.TryGetValue( Uri.UnescapeDataString( parts[ parts.Length - 1 ] ), out var base64 ) )
				return Convert.FromBase64String( base64 );
			throw new ServerError( "Not found.", 404 );
		}
	}
}
