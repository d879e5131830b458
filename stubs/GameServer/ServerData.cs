// Stand-in for the game server's database (see README): the data file ServerData.json (server list,
// system messages, game status, a new player's start) and the accounts and players kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
	public class ServerData
	{
		public class Bypass
		{
			public int id;
			public string name;
			public int status;
		}

		public class StartItem
		{
			public int itemInfoId;
			public int qty = 1;
			public int quality;
		}

		public class StartChar
		{
			public int charInfoId;
			public int kingdomNameId;
			public int quality;
			public int level = 1;
		}

		public class NewPlayer
		{
			public int kingLevel = 1;
			public int cash;
			public int goldCoin;
			public int battleEnergy;
			public int versusEnergy;
			public List<StartItem> items = new List<StartItem>();
			public List<StartChar> chars = new List<StartChar>();
			public List<StartChar> supporters = new List<StartChar>();
			/// <summary>Stages open from the start (a progress row each).</summary>
			public List<int> stages = new List<int>();
			/// <summary>Tutorial lessons done from the start, by Inventory.TutorLesson number (1 = done).</summary>
			public List<int> tutorFlags = new List<int>();
		}

		/// <summary>The server ("bypass") list the account server sends; a zone's status picks its text on the list screen.</summary>
		public List<Bypass> bypass = new List<Bypass>();

		/// <summary>The zone a registered account's player is made in; 0: the account picks a zone at its first login and names its player there.</summary>
		public int startBypassId;

		/// <summary>The init command's status code: "0" open, "-99" maintenance, "-2" new version, "-3", "-4" banned.</summary>
		public string gameStatus = "0";

		public List<string> systemMessages = new List<string>();
		public NewPlayer newPlayer = new NewPlayer();

		/// <summary>A stage's price (the game's StageInfoRes values).</summary>
		public class Stage
		{
			public int id;
			public int cash;
			public int goldCoin;
			public int battleEnergy;
			public int versusEnergy;
		}

		/// <summary>One day's login gift: resourceType cash, fame, goldcoin, exp (id 0) or item, char, supporter (info id, quality).</summary>
		public class Gift
		{
			public int day;
			public string resourceType;
			public int itemOrCharInfoId;
			public int quality;
			public int qty;
		}

		/// <summary>A player of another account who can back a stage (the ally list): its zone, name, rank and characters (the first leads).</summary>
		public class Helper
		{
			public int bypassId;
			public string nickname;
			public int rank;
			public int kingLevel = 1;
			public List<StartChar> chars = new List<StartChar>();
		}

		/// <summary>The stages startStage accepts.</summary>
		public List<Stage> stages = new List<Stage>();

		/// <summary>The seven-day gift lists: "day", "payDay", "vip1", "vip2", "vip3".</summary>
		public Dictionary<string, List<Gift>> loginGifts = new Dictionary<string, List<Gift>>();

		public List<Helper> helpers = new List<Helper>();

		public static string DefaultFile
		{
			get { return Path.Combine(AppContext.BaseDirectory, "ServerData.json"); }
		}

		public static ServerData Load(string path)
		{
			JsonSerializerOptions options = new JsonSerializerOptions();
			options.IncludeFields = true;
			options.ReadCommentHandling = JsonCommentHandling.Skip;
			return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path), options);
		}

		public Bypass findBypass(int id)
		{
			return bypass.Find(b => b.id == id);
		}
	}

	public class Account
	{
		public string username;
		public string password;
		public string nickname;
		public string email;
		/// <summary>The zone the account last logged in to (0: none chosen yet).</summary>
		public int bypassId;
		public Dictionary<int, Player> players = new Dictionary<int, Player>();
	}

	public class Session
	{
		public string token;
		public Account account;
		public int bypassId;
	}

	public class PlayerItem
	{
		public long id;
		public int itemInfoId;
		public int itemQty;
		public int quality;
		public int minLevel;
		public int rare;
		public int modLevel;
		/// <summary>The item's gem sockets: the embedded gem's item info id, 0 for an empty socket.</summary>
		public List<int> slotItemIds = new List<int>();
	}

	public class PlayerChar
	{
		public long id;
		public int charInfoId;
		public int kingdomNameId;
		public int quality;
		public int level = 1;
		public int exp;
		public long[] equipItemUIDs = new long[5];
	}

	public class PlayerStageProgress
	{
		public int stageInfoId;
		public int playCount;
		public int winCount;
		public int bestClearTime;
		public int bestKoCount;
		public int bestChainCount;
	}

	/// <summary>One account's player in one zone.</summary>
	public class Player
	{
		public long id;
		public string nickname;
		public int kingdomNameId;
		public int fame;
		public int rank;
		public int kingLevel = 1;
		public int exp;
		public int cash;
		public int goldCoin;
		public int battleEnergy;
		public int versusEnergy;
		public int vipLevel;
		public DateTime created = DateTime.Today;
		public List<PlayerItem> items = new List<PlayerItem>();
		public List<PlayerChar> chars = new List<PlayerChar>();
		public List<PlayerChar> supporters = new List<PlayerChar>();
		public List<PlayerStageProgress> stageProgress = new List<PlayerStageProgress>();
		public List<int> battleItemIds = new List<int> { 0, 0, 0 };
		public List<int> tutorFlags = new List<int>();
		public int gotDayLoginGiftCount;
		public DateTime lastDayLoginGift = DateTime.MinValue;
		public List<string> versusMessages = new List<string>();

		/// <summary>The first day of the current seven-day gift period (day and pay-day gifts; the VIP gifts have their own).</summary>
		public DateTime dayLoginStart = DateTime.Today;
		public DateTime vipLoginStart = DateTime.Today;
		/// <summary>Day gifts of the VIP tiers 1..3 claimed in the period (index tier - 1) and the date of the last claim.</summary>
		public int[] gotVipLoginGiftCount = new int[3];
		public DateTime[] lastVipLoginGift = { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue };
		/// <summary>How many versus messages the player has been sent (the rest make the VERSUS_MESSAGE flag).</summary>
		public int versusMessagesSent;
		public int allyPoint;
		/// <summary>Backings by others since the player's last login: by allies, by others, the ally points they earned.</summary>
		public int lastBackingAllyCount;
		public int lastBackingNonAllyCount;
		public int lastBackingAllyPoint;
		/// <summary>The stages started, by stage record id: the stage and the backing player ("0" none).</summary>
		public Dictionary<long, StageRecord> stageRecords = new Dictionary<long, StageRecord>();
	}

	public class StageRecord
	{
		public long id;
		public int stageInfoId;
		public string backingPlayerId;
	}
}
