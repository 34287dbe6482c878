// Stand-in for the game's server: everything it keeps, saved as one JSON file when a state file is given.
using System;
using System.Collections.Generic;
using TorvaRa.Networking;
using TorvaRa.Networking.AssetBundles;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.IAPValidation;
using TorvaRa.Networking.Support;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserData;

namespace MinoLioServer
{
	public class ServerState
	{
		public int nextId = 2;
		/// <summary>userId → profile; another player, on the Kitty Adventures board, from the start.</summary>
		public Dictionary<string, UserRecord> users = new Dictionary<string, UserRecord> { { "whiskers", new UserRecord { name = "Whiskers" } } };
		/// <summary>"type:id" of a linked identifier → userId.</summary>
		public Dictionary<string, string> identifiers = new Dictionary<string, string>();
		public Dictionary<string, UserDataRecord> userData = new Dictionary<string, UserDataRecord>();
		public List<FileRecord> files = new List<FileRecord>();
		public List<GiftRecord> gifts = new List<GiftRecord>();
		public List<LeaderboardRecord> leaderboards = new List<LeaderboardRecord>
		{
			new LeaderboardRecord { id = 1, name = "KittyAdventure", joined = { "whiskers" }, scores = { { "whiskers", 3 } } },
		};
		public List<TeamRecord> teams = new List<TeamRecord>();
		public List<DonationRequestRecord> donationRequests = new List<DonationRequestRecord>();
		public List<DonatedItemRecord> donatedItems = new List<DonatedItemRecord>();
		/// <summary>From the start, a Kitty Adventures event on leaderboard 1 that runs a week from the state's making.</summary>
		public List<MKEvent> events = new List<MKEvent>
		{
			new MKEvent { id = 1, name = "KittyAdventure", start = MinoLioStandInServer.UtcNow().AddHours( -1 ), end = MinoLioStandInServer.UtcNow().AddDays( 7 ),
				leaderboardId = 1, data = new Dictionary<string, object> { { "AdventureItem", "Socks" } } },
		};
		public ConfigRecord config = new ConfigRecord { version = 1, values = { { "trustworthyWindowMs", "86400000" } } };
		/// <summary>Upper-case code → content.</summary>
		public Dictionary<string, ContentCodeRecord> contentCodes = new Dictionary<string, ContentCodeRecord>();
		public Dictionary<string, EmailRecord> emails = new Dictionary<string, EmailRecord>();
		/// <summary>Every receipt posted for validation; none is ever answered valid.</summary>
		public List<MKRequestIAPValidate> receipts = new List<MKRequestIAPValidate>();
		public List<SupportTicket> tickets = new List<SupportTicket>();
		public MKBundleManifest bundleManifest;
		/// <summary>Bundle name → its bytes as base64, served at .../v-{buildVersion}/{platform}/{bundle}.</summary>
		public Dictionary<string, string> bundleFiles = new Dictionary<string, string>();

		public int NewId() { return nextId++; }
	}

	public class UserRecord { public string name; }

	public class UserDataRecord
	{
		public int version;
		public MKUserDataCollection data = new MKUserDataCollection();
	}

	public class FileRecord
	{
		public string owner;
		public string name;
		public string base64Data;
		public int size;
		public DateTime uploadDate;
		public bool isPrivate;
	}

	public class GiftRecord
	{
		public int id;
		public string category;
		public string sender;
		public string recipient;
		public DateTime sendTime;
		public string json;
	}

	public class LeaderboardRecord
	{
		public int id;
		public string name;
		public bool active = true;
		public bool isTeam;
		public List<string> joined = new List<string>();
		/// <summary>userId (or team id for a team leaderboard) → score.</summary>
		public Dictionary<string, long> scores = new Dictionary<string, long>();
	}

	public class TeamRecord
	{
		public int id;
		public string name;
		public string badge;
		public bool open;
		public int minLevel;
		public int maxMembers = 50;
		public DateTime created;
		public List<MemberRecord> members = new List<MemberRecord>();
		public MKUserDataCollection teamData = new MKUserDataCollection();
	}

	public class MemberRecord
	{
		public string userId;
		public MembershipStatus status;
		public DateTime? joined;
	}

	public class DonationRequestRecord
	{
		public int id;
		public int teamId;
		public string requester;
		public DateTime created;
		public DateTime? expires;
		public int requestedCount;
		public int donatedCount;
		public string requestData;
	}

	public class DonatedItemRecord
	{
		public int id;
		public string recipient;
		public string donor;
		public DateTime donationTime;
		public int donationCount;
		public string donationData;
	}

	public class ConfigRecord
	{
		public int version;
		public Dictionary<string, string> values = new Dictionary<string, string>();
	}

	public class ContentCodeRecord
	{
		public string json;
		/// <summary>Redemptions left; negative means no limit.</summary>
		public int usesLeft = -1;
		/// <summary>null lets every user redeem.</summary>
		public List<string> eligible;
		public List<string> redeemedBy = new List<string>();
	}

	public class EmailRecord
	{
		public string firstName;
		public string lastName;
		public int status;
		public string verificationCode;
	}

	public class SupportTicket
	{
		public string userId;
		public string email;
		public string message;
		public MetaData metaData;
		public DateTime created;
		public bool open = true;
	}
}
