using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Single-player back end: does offline what the game server does online, one call for each
/// online command, answering through the same result handlers (the delegate shapes equal the
/// GameConnectionEvent ones). It works on Inventory.mainInstance and saves through
/// Inventory.saveGame; the lists and tables come from OfflineResourceLoader.
/// Status codes given to the result handlers: "0" success, "-5" nothing to claim now (not the
/// next day, already claimed today, VIP level too low), "-6" not enough goldcoin, "-1" the gift
/// is not in the list / no inventory; keycodes (the server's codes, as the keycode screen reads
/// them): "WRONG_KEYCODE" nothing typed, "-32" no such code, "-33" the code's uses are spent.
/// </summary>
public class OfflineManager
{
	public delegate void GetDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData data);
	public delegate void GetPayDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData data);
	public delegate void UseKeycodeResultDelegate(bool result, string statusCode, GameKeycodeProductData data);

	/// <summary>
	/// A login-gift period lasts seven days (the gift screen shows start .. start + 6).
	/// </summary>
	public const int LOGIN_GIFT_DAYS = 7;

	public const string STATUS_OK = "0";
	public const string STATUS_FAIL = "-1";
	public const string STATUS_CANNOT_CLAIM = "-5";
	public const string STATUS_NOT_ENOUGH_GOLDCOIN = "-6";
	public const string STATUS_WRONG_KEYCODE = "WRONG_KEYCODE";
	public const string STATUS_KEYCODE_NOT_EXIST = "-32";
	public const string STATUS_KEYCODE_USED = "-33";

	// AchievementOwnCharSupporter._type values (as ItemCharSupporterInfo.getType: 1 char, 2 supporter).
	public const int OWN_TYPE_CHAR = 1;
	public const int OWN_TYPE_SUPPORTER = 2;

	private static OfflineManager _instance;

	private OfflineResourceLoader _resourceLoader = new OfflineResourceLoader();

	public static OfflineManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new OfflineManager();
			}
			return _instance;
		}
	}

	public OfflineResourceLoader ResourceLoader
	{
		get { return _resourceLoader; }
	}

	#region items, chars, supporters

	/// <summary>
	/// Adds qty of an item ("item"), characters ("char") or supporters ("supporter") of the given
	/// info id and quality to the inventory; "cash", "goldcoin", "fame", "exp" add that resource.
	/// Bag limits are not applied (like the server's grants). The caller saves.
	/// </summary>
	public void addItemCharSupporter(string type, int infoId, int quality, int qty)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || qty <= 0)
		{
			return;
		}
		switch (type)
		{
		case "item":
		{
			InvItemInfo itemInfo = inventory.invItemInfoRes != null ? inventory.invItemInfoRes.getItemInfo(infoId) : null;
			if (itemInfo == null)
			{
				Debug.LogWarning("OfflineManager.addItemCharSupporter: no item " + infoId);
				return;
			}
			inventory.addInvItemQty(itemInfo, qty, quality, true);
			break;
		}
		case "char":
		{
			CharInfo charInfo = inventory.charInfoRes != null ? inventory.charInfoRes.getCharInfo(infoId) : null;
			if (charInfo == null)
			{
				Debug.LogWarning("OfflineManager.addItemCharSupporter: no char " + infoId);
				return;
			}
			for (int i = 0; i < qty; i++)
			{
				inventory.addCharAttrib(charInfo, quality, -1, true);
				inventory.charGetCount++;
			}
			break;
		}
		case "supporter":
		{
			SupporterInfo supporterInfo = inventory.supporterInfoRes != null ? inventory.supporterInfoRes.getSupporterInfo(infoId) : null;
			if (supporterInfo == null)
			{
				Debug.LogWarning("OfflineManager.addItemCharSupporter: no supporter " + infoId);
				return;
			}
			for (int i = 0; i < qty; i++)
			{
				inventory.addSupporterAttrib(supporterInfo, quality, true);
			}
			break;
		}
		case "cash":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, qty);
			break;
		case "goldcoin":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, qty);
			break;
		case "fame":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, qty);
			break;
		case "exp":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, qty);
			break;
		default:
			Debug.LogWarning("OfflineManager.addItemCharSupporter: unknown type " + type);
			break;
		}
	}

	#endregion

	#region keycode

	/// <summary>
	/// Redeems a keycode from the offline keycode table: an empty code fails with
	/// "WRONG_KEYCODE", a code not in the table with "-32", a code used up to its count with "-33";
	/// otherwise its rewards are added,
	/// the use is recorded (Inventory.keycodeUsedArray / keycodeUsedCountArray), the game saved and
	/// the rewards reported.
	/// </summary>
	public void useKeycode(string keycode, OfflineManager.UseKeycodeResultDelegate callback)
	{
		GameKeycodeProductData data = new GameKeycodeProductData();
		data._dataList = new List<GameKeycodeProductData.Data>();

		Inventory inventory = Inventory.mainInstance;
		List<OfflineResourceLoader.KeycodeRow> rows = _resourceLoader.getKeycodeRows(keycode);
		if (inventory == null || keycode == null || keycode.Trim().Length == 0)
		{
			if (callback != null) callback(false, STATUS_WRONG_KEYCODE, data);
			return;
		}
		if (rows.Count == 0)
		{
			if (callback != null) callback(false, STATUS_KEYCODE_NOT_EXIST, data);
			return;
		}

		string code = rows[0]._keycode;
		int maxUseCount = rows[0]._maxUseCount;
		if (inventory.keycodeUsedArray == null) inventory.keycodeUsedArray = new List<string>();
		if (inventory.keycodeUsedCountArray == null) inventory.keycodeUsedCountArray = new List<int>();
		while (inventory.keycodeUsedCountArray.Count < inventory.keycodeUsedArray.Count)
		{
			inventory.keycodeUsedCountArray.Add(1);
		}
		int index = inventory.keycodeUsedArray.IndexOf(code);
		int usedCount = index >= 0 ? inventory.keycodeUsedCountArray[index] : 0;
		if (usedCount >= maxUseCount)
		{
			if (callback != null) callback(false, STATUS_KEYCODE_USED, data);
			return;
		}

		foreach (OfflineResourceLoader.KeycodeRow row in rows)
		{
			addItemCharSupporter(row._resourceType, row._itemOrCharInfoId, row._quality, row._qty);
			GameKeycodeProductData.Data d = new GameKeycodeProductData.Data();
			d._resourceType = row._resourceType;
			d._itemOrCharInfoId = row._itemOrCharInfoId;
			d._qty = row._qty;
			data._dataList.Add(d);
		}
		if (index >= 0)
		{
			inventory.keycodeUsedCountArray[index] = usedCount + 1;
		}
		else
		{
			inventory.keycodeUsedArray.Add(code);
			inventory.keycodeUsedCountArray.Add(1);
		}
		inventory.saveGame();
		if (callback != null) callback(true, STATUS_OK, data);
	}

	#endregion

	#region achievements

	/// <summary>
	/// Reports progress for every quest of that type in the achievement table.
	/// mode 0: value is a level or amount reached; the quest's counter keeps the highest value,
	/// done when counter >= target.
	/// mode 1: value belongs to one event (a char of some quality gained, a stage finished, a
	/// survival wave reached); when it matches the quest's param (a "_GE" type: value >= param,
	/// other types: value == param, param 0 matches any) the counter goes up by one; done when
	/// counter >= target.
	/// </summary>
	public void updateAchievementQuest(string questType, int value, int mode)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || inventory.achievementQuestArray == null)
		{
			return;
		}
		bool ge = questType != null && questType.EndsWith("_GE");
		foreach (OfflineResourceLoader.AchievementQuestRow row in _resourceLoader.getAchievementQuestRows())
		{
			if (row._questType != questType)
			{
				continue;
			}
			AchievementQuest quest = inventory.getAchievementQuest(row._id);
			if (mode == 0)
			{
				if (value > quest._counter)
				{
					quest._counter = value;
				}
			}
			else
			{
				bool match = ge ? value >= row._param : (row._param == 0 || value == row._param);
				if (match && quest._counter < row._target)
				{
					quest._counter++;
				}
			}
		}
		checkAchievementQuestFlag();
	}

	/// <summary>
	/// Counts owned characters ("CHAR") or supporters ("SUPPORTER") per info id.
	/// </summary>
	public void updateAchievementOwnCharSupporter(string type, int charInfoId, int qty)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || inventory.achievementOwnCharSupporterArray == null)
		{
			return;
		}
		int ownType;
		if (type == "CHAR")
		{
			ownType = OWN_TYPE_CHAR;
		}
		else if (type == "SUPPORTER")
		{
			ownType = OWN_TYPE_SUPPORTER;
		}
		else
		{
			Debug.LogWarning("OfflineManager.updateAchievementOwnCharSupporter: unknown type " + type);
			return;
		}
		AchievementOwnCharSupporter own = inventory.getAchievementOwnCharSupporter(ownType, charInfoId);
		own._counter += qty;
	}

	/// <summary>
	/// Sets Inventory's NEW_ACHIEVEMENT message flag while a finished quest's reward is not taken,
	/// clears it otherwise (the menu's "canGotTips" blinks on it).
	/// </summary>
	public void checkAchievementQuestFlag()
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || inventory.achievementQuestArray == null)
		{
			return;
		}
		bool rewardWaiting = false;
		foreach (OfflineResourceLoader.AchievementQuestRow row in _resourceLoader.getAchievementQuestRows())
		{
			AchievementQuest quest = findAchievementQuest(inventory, row._id);
			if (quest != null && quest._gotReward == 0 && quest._counter >= row._target)
			{
				rewardWaiting = true;
				break;
			}
		}
		if (rewardWaiting)
		{
			inventory.serverMsgFlag |= (uint)Inventory.MessageFlag.NEW_ACHIEVEMENT;
		}
		else
		{
			inventory.serverMsgFlag &= ~(uint)Inventory.MessageFlag.NEW_ACHIEVEMENT;
		}
	}

	/// <summary>
	/// Gives a finished quest's reward once (the quest screen's claim): "-1" the quest is not in
	/// the table or there is no inventory, "-5" the quest is not finished or its reward is already
	/// taken; otherwise the reward is added, _gotReward set, the NEW_ACHIEVEMENT flag updated and
	/// the game saved.
	/// </summary>
	public string getAchievementQuestReward(int questId)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || inventory.achievementQuestArray == null)
		{
			return STATUS_FAIL;
		}
		OfflineResourceLoader.AchievementQuestRow row = _resourceLoader.getAchievementQuestRows().Find(r => r._id == questId);
		if (row == null)
		{
			return STATUS_FAIL;
		}
		AchievementQuest quest = findAchievementQuest(inventory, questId);
		if (quest == null || quest._gotReward != 0 || quest._counter < row._target)
		{
			return STATUS_CANNOT_CLAIM;
		}
		addItemCharSupporter(row._resourceType, row._itemOrCharInfoId, row._quality, row._qty);
		quest._gotReward = 1;
		checkAchievementQuestFlag();
		inventory.saveGame();
		return STATUS_OK;
	}

	private static AchievementQuest findAchievementQuest(Inventory inventory, int id)
	{
		foreach (AchievementQuest quest in inventory.achievementQuestArray)
		{
			if (quest._id == id)
			{
				return quest;
			}
		}
		return null;
	}

	#endregion

	#region daily prize draw

	/// <summary>
	/// Draws allowed a day (Inventory.dayDrawPrizeCount).
	/// </summary>
	public const int DAY_DRAW_PRIZE_MAX = 1;

	/// <summary>
	/// The daily prize draw: after Inventory's daily reset (generateEnergy clears
	/// dayDrawPrizeCount once the day of lastDrawPrizeTime is over), "-5" when today's draw is
	/// taken, "-1" without inventory or prize table; otherwise one prize of the table is picked by
	/// weight and added, the draw counted and dated, the game saved.
	/// </summary>
	public string drawPrize(out OfflineResourceLoader.DrawPrizeRow prize)
	{
		prize = null;
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null)
		{
			return STATUS_FAIL;
		}
		inventory.generateEnergy();
		if (inventory.dayDrawPrizeCount >= DAY_DRAW_PRIZE_MAX)
		{
			return STATUS_CANNOT_CLAIM;
		}
		List<OfflineResourceLoader.DrawPrizeRow> rows = _resourceLoader.getDrawPrizeRows();
		int totalWeight = 0;
		foreach (OfflineResourceLoader.DrawPrizeRow row in rows)
		{
			totalWeight += row._weight;
		}
		if (totalWeight <= 0)
		{
			return STATUS_FAIL;
		}
		int pick = UnityEngine.Random.Range(0, totalWeight);
		foreach (OfflineResourceLoader.DrawPrizeRow row in rows)
		{
			if (pick < row._weight)
			{
				prize = row;
				break;
			}
			pick -= row._weight;
		}
		addItemCharSupporter(prize._resourceType, prize._itemOrCharInfoId, prize._quality, prize._qty);
		inventory.dayDrawPrizeCount++;
		inventory.lastDrawPrizeTime = DateTime.Now;
		inventory.saveGame();
		return STATUS_OK;
	}

	#endregion

	#region login gifts

	/// <summary>
	/// Starts a new seven-day period for the day and pay-day login gifts when the current one is
	/// over (or every gift of it is taken and the last was taken before today), then sets the
	/// claimable flags: one gift a day, the next one in order.
	/// </summary>
	public void resetDayLoginStartDate()
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null)
		{
			return;
		}
		DateTime today = DateTime.Today;
		DateTime start = parseDate(inventory.dayLoginStartDate, today);
		bool allTaken = inventory.gotDayLoginGiftCount >= LOGIN_GIFT_DAYS && inventory.lastGotDayLoginGiftDate.Date < today
			&& (inventory.gotPayDayLoginGiftCount >= LOGIN_GIFT_DAYS || inventory.lastGotPayDayLoginGiftDate.Date < today);
		bool changed = false;
		if (start > today || today >= start.AddDays(LOGIN_GIFT_DAYS) || allTaken || string.IsNullOrEmpty(inventory.dayLoginStartDate))
		{
			inventory.dayLoginStartDate = today.ToShortDateString();
			inventory.gotDayLoginGiftCount = 0;
			inventory.gotPayDayLoginGiftCount = 0;
			changed = true;
		}
		updateDayLoginFlags(inventory);
		if (changed)
		{
			inventory.saveGame();
		}
	}

	/// <summary>
	/// The same for the three VIP login gifts (vipLoginStartDate); a VIP gift is claimable only
	/// while the VIP level reaches its tier.
	/// </summary>
	public void resetVipLoginStartDate()
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null)
		{
			return;
		}
		DateTime today = DateTime.Today;
		DateTime start = parseDate(inventory.vipLoginStartDate, today);
		bool allTaken = inventory.gotVip1LoginGiftCount >= LOGIN_GIFT_DAYS
			&& inventory.lastGotVip1LoginGiftDate.Date < today
			&& (inventory.vipLevel < 2 || inventory.gotVip2LoginGiftCount >= LOGIN_GIFT_DAYS)
			&& (inventory.vipLevel < 3 || inventory.gotVip3LoginGiftCount >= LOGIN_GIFT_DAYS);
		bool changed = false;
		if (start > today || today >= start.AddDays(LOGIN_GIFT_DAYS) || allTaken || string.IsNullOrEmpty(inventory.vipLoginStartDate))
		{
			inventory.vipLoginStartDate = today.ToShortDateString();
			inventory.gotVip1LoginGiftCount = 0;
			inventory.gotVip2LoginGiftCount = 0;
			inventory.gotVip3LoginGiftCount = 0;
			changed = true;
		}
		updateVipLoginFlags(inventory);
		if (changed)
		{
			inventory.saveGame();
		}
	}

	public void getDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetDayLoginGiftResultDelegate callback)
	{
		Inventory inventory = Inventory.mainInstance;
		string status = claimGift(inventory, day, list, inventory != null ? inventory.gotDayLoginGiftCount : 0,
		                          inventory != null ? inventory.canGotDayLoginGiftFlag : 0, 0);
		if (status == STATUS_OK)
		{
			inventory.gotDayLoginGiftCount = day;
			inventory.lastGotDayLoginGiftDate = DateTime.Today;
			updateDayLoginFlags(inventory);
			inventory.saveGame();
		}
		answer(callback, status, day);
	}

	/// <summary>
	/// The pay-day gift costs GUIGiftStateHandler.PAY_GOLDCOIN goldcoin, taken when it is claimed.
	/// </summary>
	public void getPayDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetPayDayLoginGiftResultDelegate callback)
	{
		Inventory inventory = Inventory.mainInstance;
		string status;
		if (inventory != null && inventory.goldcoin < GUIGiftStateHandler.PAY_GOLDCOIN)
		{
			status = STATUS_NOT_ENOUGH_GOLDCOIN;
		}
		else
		{
			status = claimGift(inventory, day, list, inventory != null ? inventory.gotPayDayLoginGiftCount : 0,
			                   inventory != null ? inventory.canGotPayDayLoginGiftFlag : 0, GUIGiftStateHandler.PAY_GOLDCOIN);
		}
		if (status == STATUS_OK)
		{
			inventory.gotPayDayLoginGiftCount = day;
			inventory.lastGotPayDayLoginGiftDate = DateTime.Today;
			updateDayLoginFlags(inventory);
			inventory.saveGame();
		}
		GameDayLoginGiftData data = status == STATUS_OK ? makeGiftData(day) : null;
		if (callback != null)
		{
			callback(status == STATUS_OK, status, data);
		}
	}

	public void getVip1LoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetDayLoginGiftResultDelegate callback)
	{
		getVipLoginGift(1, day, list, callback);
	}

	public void getVip2LoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetDayLoginGiftResultDelegate callback)
	{
		getVipLoginGift(2, day, list, callback);
	}

	public void getVip3LoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetDayLoginGiftResultDelegate callback)
	{
		getVipLoginGift(3, day, list, callback);
	}

	private void getVipLoginGift(int vipTier, int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, OfflineManager.GetDayLoginGiftResultDelegate callback)
	{
		Inventory inventory = Inventory.mainInstance;
		string status;
		if (inventory == null)
		{
			status = STATUS_FAIL;
		}
		else if (inventory.vipLevel < vipTier)
		{
			status = STATUS_CANNOT_CLAIM;
		}
		else
		{
			int gotCount = vipTier == 1 ? inventory.gotVip1LoginGiftCount : vipTier == 2 ? inventory.gotVip2LoginGiftCount : inventory.gotVip3LoginGiftCount;
			int flag = vipTier == 1 ? inventory.canGotVip1LoginGiftFlag : vipTier == 2 ? inventory.canGotVip2LoginGiftFlag : inventory.canGotVip3LoginGiftFlag;
			status = claimGift(inventory, day, list, gotCount, flag, 0);
		}
		if (status == STATUS_OK)
		{
			switch (vipTier)
			{
			case 1:
				inventory.gotVip1LoginGiftCount = day;
				inventory.lastGotVip1LoginGiftDate = DateTime.Today;
				break;
			case 2:
				inventory.gotVip2LoginGiftCount = day;
				inventory.lastGotVip2LoginGiftDate = DateTime.Today;
				break;
			default:
				inventory.gotVip3LoginGiftCount = day;
				inventory.lastGotVip3LoginGiftDate = DateTime.Today;
				break;
			}
			updateVipLoginFlags(inventory);
			inventory.saveGame();
		}
		answer(callback, status, day);
	}

	/// <summary>
	/// Checks that day is the next gift and claimable now, then takes the cost and gives the gift.
	/// </summary>
	private string claimGift(Inventory inventory, int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list,
	                         int gotCount, int canGotFlag, int goldcoinCost)
	{
		if (inventory == null)
		{
			return STATUS_FAIL;
		}
		if (day != gotCount + 1 || canGotFlag <= 0 || day > LOGIN_GIFT_DAYS)
		{
			return STATUS_CANNOT_CLAIM;
		}
		GUIGiftStateHandler.ListItemCharSupporterResourceInfo info = findGift(list, day);
		if (info == null)
		{
			return STATUS_FAIL;
		}
		if (goldcoinCost > 0)
		{
			inventory.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, goldcoinCost);
		}
		giveGift(inventory, info);
		return STATUS_OK;
	}

	private static GUIGiftStateHandler.ListItemCharSupporterResourceInfo findGift(List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> list, int day)
	{
		if (list == null)
		{
			return null;
		}
		foreach (GUIGiftStateHandler.ListItemCharSupporterResourceInfo info in list)
		{
			if (info != null && info._day == day)
			{
				return info;
			}
		}
		return null;
	}

	private void giveGift(Inventory inventory, GUIGiftStateHandler.ListItemCharSupporterResourceInfo info)
	{
		if (info._cash > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, info._cash);
		if (info._fame > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, info._fame);
		if (info._goldcoin > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, info._goldcoin);
		if (info._exp > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, info._exp);

		ItemCharSupporterInfo gift = info._itemCharSupporterInfo;
		if (gift == null)
		{
			return;
		}
		int qty = Mathf.Max(1, info._qty);
		if (gift._isItem && gift.ItemData != null)
		{
			addItemCharSupporter("item", gift.ItemData.itemInfo.itemId, gift.ItemData.quality, qty);
		}
		else if (gift._isChar && gift.CharAttrib != null)
		{
			addItemCharSupporter("char", gift.CharAttrib.charInfo.charInfoId, gift.CharAttrib.quality, qty);
		}
		else if (gift._isSupporter && gift.SupporterAttrib != null)
		{
			addItemCharSupporter("supporter", gift.SupporterAttrib.supporterInfo.charInfoId, gift.SupporterAttrib.quality, qty);
		}
	}

	private static void updateDayLoginFlags(Inventory inventory)
	{
		DateTime today = DateTime.Today;
		inventory.canGotDayLoginGiftFlag =
			(inventory.gotDayLoginGiftCount < LOGIN_GIFT_DAYS && inventory.lastGotDayLoginGiftDate.Date < today) ? 1 : 0;
		inventory.canGotPayDayLoginGiftFlag =
			(inventory.gotPayDayLoginGiftCount < LOGIN_GIFT_DAYS && inventory.lastGotPayDayLoginGiftDate.Date < today) ? 1 : 0;
	}

	private static void updateVipLoginFlags(Inventory inventory)
	{
		DateTime today = DateTime.Today;
		inventory.canGotVip1LoginGiftFlag = (inventory.vipLevel >= 1
			&& inventory.gotVip1LoginGiftCount < LOGIN_GIFT_DAYS && inventory.lastGotVip1LoginGiftDate.Date < today) ? 1 : 0;
		inventory.canGotVip2LoginGiftFlag = (inventory.vipLevel >= 2
			&& inventory.gotVip2LoginGiftCount < LOGIN_GIFT_DAYS && inventory.lastGotVip2LoginGiftDate.Date < today) ? 1 : 0;
		inventory.canGotVip3LoginGiftFlag = (inventory.vipLevel >= 3
			&& inventory.gotVip3LoginGiftCount < LOGIN_GIFT_DAYS && inventory.lastGotVip3LoginGiftDate.Date < today) ? 1 : 0;
	}

	private static DateTime parseDate(string text, DateTime fallback)
	{
		DateTime date;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, out date))
		{
			return date.Date;
		}
		return fallback;
	}

	private static GameDayLoginGiftData makeGiftData(int day)
	{
		GameDayLoginGiftData data = new GameDayLoginGiftData();
		data._data = new GameDayLoginGiftData.Data();
		data._data._day = day;
		return data;
	}

	private static void answer(OfflineManager.GetDayLoginGiftResultDelegate callback, string status, int day)
	{
		if (callback != null)
		{
			callback(status == STATUS_OK, status, status == STATUS_OK ? makeGiftData(day) : null);
		}
	}

	#endregion
}
