using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Offline source of the lists that online mode gets from the game server (item mall, day / pay
/// day / VIP login gifts) and of the offline-only tables (keycodes, achievement quests). The tables
/// are plain text files under Resources, read once through Resources.Load (TextAsset).
/// Every table: one row a line, fields separated by '|', surrounding blanks ignored; empty lines
/// and lines starting with '#' are skipped.
///   Offline/LoginGift.txt        list|day|resourceType|itemOrCharInfoId|quality|qty
///       list = day, payDay, vip1, vip2, vip3; day = 1..7; resourceType = cash, fame, goldcoin,
///       exp, item, char, supporter (the id only for item/char/supporter, else 0).
///   Offline/Keycode.txt          keycode|maxUseCount|resourceType|itemOrCharInfoId|quality|qty
///       one row per reward of the code (same keycode on several rows = several rewards);
///       keycodes are compared upper case.
///   Offline/AchievementQuest.txt id|questType|param|target|resourceType|itemOrCharInfoId|quality|qty
///       questType as the game reports it (LEVEL_CHAR_GE, FINISH_STAGE, ...), see
///       OfflineManager.updateAchievementQuest for param/target.
///   Offline/DrawPrize.txt        weight|resourceType|itemOrCharInfoId|quality|qty
///       the daily prize draw (GUIDrawPrizeStageHandler): one row per prize, drawn with a chance
///       of weight / (sum of the weights).
/// </summary>
public class OfflineResourceLoader
{
	public delegate void LoadItemmallResultDelegate(bool result, GameItemmallData data);
	public delegate void GetDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData data);
	public delegate void GetPayDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData data);
	public delegate void GetVipLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData data);

	public const string LOGIN_GIFT_PATH = "Offline/LoginGift";
	public const string KEYCODE_PATH = "Offline/Keycode";
	public const string ACHIEVEMENT_QUEST_PATH = "Offline/AchievementQuest";
	public const string DRAW_PRIZE_PATH = "Offline/DrawPrize";

	public const string LIST_DAY = "day";
	public const string LIST_PAY_DAY = "payDay";
	public const string LIST_VIP1 = "vip1";
	public const string LIST_VIP2 = "vip2";
	public const string LIST_VIP3 = "vip3";

	/// <summary>
	/// One reward: a resource (cash, fame, goldcoin, exp) or an item / char / supporter.
	/// </summary>
	public class RewardRow
	{
		public string _resourceType;
		public int _itemOrCharInfoId;
		public int _quality;
		public int _qty;
	}

	public class LoginGiftRow : RewardRow
	{
		public string _list;
		public int _day;
	}

	public class KeycodeRow : RewardRow
	{
		public string _keycode;
		public int _maxUseCount;
	}

	public class AchievementQuestRow : RewardRow
	{
		public int _id;
		public string _questType;
		public int _param;
		public int _target;
	}

	public class DrawPrizeRow : RewardRow
	{
		public int _weight;
	}

	private List<LoginGiftRow> _loginGiftRows;
	private List<KeycodeRow> _keycodeRows;
	private List<AchievementQuestRow> _achievementQuestRows;
	private List<DrawPrizeRow> _drawPrizeRows;

	#region lists (mirror of the server's list commands)

	/// <summary>
	/// The item-mall product list: the store products GameConfig names (VIP1-3, the goldcoin packs,
	/// revive). They are sold only through the store.
	/// </summary>
	public void loadItemmall(OfflineResourceLoader.LoadItemmallResultDelegate callback)
	{
		GameItemmallData data = new GameItemmallData();
		data._dataList = new List<GameItemmallData.Data>();
		foreach (string productIdentifier in new string[] { GameConfig.VIP1_IDENTIFIER, GameConfig.VIP2_IDENTIFIER, GameConfig.VIP3_IDENTIFIER,
			GameConfig.GOLDCOIN20_IDENTIFIER, GameConfig.GOLDCOIN150_IDENTIFIER, GameConfig.GOLDCOIN300_IDENTIFIER, GameConfig.REVIVE_IDENTIFIER })
		{
			GameItemmallData.Data product = new GameItemmallData.Data();
			product._productIdentifier = productIdentifier;
			data._dataList.Add(product);
		}
		if (callback != null)
		{
			callback(true, data);
		}
	}

	public void getDayLoginGiftList(OfflineResourceLoader.GetDayLoginGiftListResultDelegate callback)
	{
		GameDayLoginGiftListData data;
		bool result = makeGiftListData(LIST_DAY, out data);
		if (callback != null)
		{
			callback(result, data);
		}
	}

	public void getPayDayLoginGiftList(OfflineResourceLoader.GetPayDayLoginGiftListResultDelegate callback)
	{
		GameDayLoginGiftListData data;
		bool result = makeGiftListData(LIST_PAY_DAY, out data);
		if (callback != null)
		{
			callback(result, data);
		}
	}

	public void getVip1LoginGiftList(OfflineResourceLoader.GetVipLoginGiftListResultDelegate callback)
	{
		GameDayLoginGiftListData data;
		bool result = makeGiftListData(LIST_VIP1, out data);
		if (callback != null)
		{
			callback(result, data);
		}
	}

	public void getVip2LoginGiftList(OfflineResourceLoader.GetVipLoginGiftListResultDelegate callback)
	{
		GameDayLoginGiftListData data;
		bool result = makeGiftListData(LIST_VIP2, out data);
		if (callback != null)
		{
			callback(result, data);
		}
	}

	public void getVip3LoginGiftList(OfflineResourceLoader.GetVipLoginGiftListResultDelegate callback)
	{
		GameDayLoginGiftListData data;
		bool result = makeGiftListData(LIST_VIP3, out data);
		if (callback != null)
		{
			callback(result, data);
		}
	}

	private bool makeGiftListData(string list, out GameDayLoginGiftListData data)
	{
		data = new GameDayLoginGiftListData();
		data._dataList = new List<GameDayLoginGiftListData.Data>();
		List<LoginGiftRow> rows = getLoginGiftRows(list);
		if (rows == null)
		{
			return false;
		}
		foreach (LoginGiftRow row in rows)
		{
			GameDayLoginGiftListData.Data d = new GameDayLoginGiftListData.Data();
			d._day = row._day;
			d._resourceType = row._resourceType;
			d._itemOrCharInfoId = row._itemOrCharInfoId;
			d._quality = row._quality;
			d._qty = row._qty;
			data._dataList.Add(d);
		}
		return true;
	}

	#endregion

	#region tables

	/// <summary>
	/// The gift rows of one list ordered by day; null when the table cannot be read.
	/// </summary>
	public List<LoginGiftRow> getLoginGiftRows(string list)
	{
		if (_loginGiftRows == null)
		{
			List<string[]> table = readTable(LOGIN_GIFT_PATH, 6);
			if (table == null)
			{
				return null;
			}
			_loginGiftRows = new List<LoginGiftRow>();
			foreach (string[] f in table)
			{
				LoginGiftRow row = new LoginGiftRow();
				row._list = f[0];
				if (!int.TryParse(f[1], out row._day) || !readReward(f, 2, row))
				{
					Debug.LogWarning("OfflineResourceLoader: bad row in " + LOGIN_GIFT_PATH + ": " + string.Join("|", f));
					continue;
				}
				_loginGiftRows.Add(row);
			}
		}
		List<LoginGiftRow> result = _loginGiftRows.FindAll(r => string.Equals(r._list, list, StringComparison.OrdinalIgnoreCase));
		result.Sort((a, b) => a._day.CompareTo(b._day));
		return result;
	}

	/// <summary>
	/// The reward rows of a keycode (upper case); empty when the code is unknown.
	/// </summary>
	public List<KeycodeRow> getKeycodeRows(string keycode)
	{
		if (_keycodeRows == null)
		{
			_keycodeRows = new List<KeycodeRow>();
			List<string[]> table = readTable(KEYCODE_PATH, 6);
			if (table != null)
			{
				foreach (string[] f in table)
				{
					KeycodeRow row = new KeycodeRow();
					row._keycode = f[0].ToUpperInvariant();
					if (row._keycode.Length == 0 || !int.TryParse(f[1], out row._maxUseCount) || !readReward(f, 2, row))
					{
						Debug.LogWarning("OfflineResourceLoader: bad row in " + KEYCODE_PATH + ": " + string.Join("|", f));
						continue;
					}
					_keycodeRows.Add(row);
				}
			}
		}
		string code = keycode == null ? string.Empty : keycode.Trim().ToUpperInvariant();
		return _keycodeRows.FindAll(r => r._keycode == code);
	}

	/// <summary>
	/// Every achievement quest (ordered by id); empty when the table cannot be read.
	/// </summary>
	public List<AchievementQuestRow> getAchievementQuestRows()
	{
		if (_achievementQuestRows == null)
		{
			_achievementQuestRows = new List<AchievementQuestRow>();
			List<string[]> table = readTable(ACHIEVEMENT_QUEST_PATH, 8);
			if (table != null)
			{
				foreach (string[] f in table)
				{
					AchievementQuestRow row = new AchievementQuestRow();
					row._questType = f[1];
					if (!int.TryParse(f[0], out row._id) || !int.TryParse(f[2], out row._param)
					    || !int.TryParse(f[3], out row._target) || !readReward(f, 4, row))
					{
						Debug.LogWarning("OfflineResourceLoader: bad row in " + ACHIEVEMENT_QUEST_PATH + ": " + string.Join("|", f));
						continue;
					}
					_achievementQuestRows.Add(row);
				}
				_achievementQuestRows.Sort((a, b) => a._id.CompareTo(b._id));
			}
		}
		return _achievementQuestRows;
	}

	/// <summary>
	/// The prizes of the daily draw in table order (rows with a weight above 0); empty when the
	/// table cannot be read.
	/// </summary>
	public List<DrawPrizeRow> getDrawPrizeRows()
	{
		if (_drawPrizeRows == null)
		{
			_drawPrizeRows = new List<DrawPrizeRow>();
			List<string[]> table = readTable(DRAW_PRIZE_PATH, 5);
			if (table != null)
			{
				foreach (string[] f in table)
				{
					DrawPrizeRow row = new DrawPrizeRow();
					if (!int.TryParse(f[0], out row._weight) || row._weight <= 0 || !readReward(f, 1, row))
					{
						Debug.LogWarning("OfflineResourceLoader: bad row in " + DRAW_PRIZE_PATH + ": " + string.Join("|", f));
						continue;
					}
					_drawPrizeRows.Add(row);
				}
			}
		}
		return _drawPrizeRows;
	}

	private static bool readReward(string[] f, int start, RewardRow row)
	{
		row._resourceType = f[start];
		return row._resourceType.Length > 0
			&& int.TryParse(f[start + 1], out row._itemOrCharInfoId)
			&& int.TryParse(f[start + 2], out row._quality)
			&& int.TryParse(f[start + 3], out row._qty);
	}

	/// <summary>
	/// Rows of a '|' table with at least fieldCount fields; null when the resource is missing.
	/// </summary>
	private static List<string[]> readTable(string path, int fieldCount)
	{
		TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError("OfflineResourceLoader: table not found: " + path);
			return null;
		}
		List<string[]> rows = new List<string[]>();
		string[] lines = textAsset.text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		foreach (string rawLine in lines)
		{
			string line = rawLine.Trim().TrimStart('\uFEFF');
			if (line.Length == 0 || line[0] == '#')
			{
				continue;
			}
			string[] fields = line.Split('|');
			if (fields.Length < fieldCount)
			{
				Debug.LogWarning("OfflineResourceLoader: short row in " + path + ": " + line);
				continue;
			}
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i] = fields[i].Trim();
			}
			rows.Add(fields);
		}
		return rows;
	}

	#endregion
}
