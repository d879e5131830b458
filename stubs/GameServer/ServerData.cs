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
	}
}
