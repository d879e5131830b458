// Stand-in for the game-logic server's lobby and battle commands (see README and GameLogic.cs): start a stage
// (with a backing player), the ally backing list, the seven-day login gifts, keycode lists, gem sockets and
// level-ups. Each answer is computed from the player's state kept here and the request; a wrong request is
// answered result false with a status code: the gift claims use the codes the gift screen knows ("-6": the
// day's gift was already claimed or cannot be claimed by this player), other refusals name their reason
// (NOT_ENOUGH_CASH, UNKNOWN_STAGE, ...), which the screens show as their general failure.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GameServer
{
	public partial class Server
	{
		public const int LOGIN_GIFT_DAYS = 7;
		public const int MAX_SOCKETS = 3;
		public const int ALLY_LIST_SIZE = 10;
		/// <summary>Ally points a backing earns: from an ally, from another player.</summary>
		public const int ALLY_POINT = 10, NON_ALLY_POINT = 5;
		/// <summary>Inventory.serverMsgFlag bit: versus messages not yet sent.</summary>
		public const int VERSUS_MESSAGE = 1;

		private long _nextStageRecordId = 1;
		private List<Player> _helpers;

		/// <summary>Sets the cash of the account's player in its zone (the server console's "cash" line); false when there is none.</summary>
		public bool SetCash(string username, int cash)
		{
			lock (_lock)
			{
				Account account;
				Player player;
				if (!_accounts.TryGetValue(username ?? string.Empty, out account) || !account.players.TryGetValue(account.bypassId, out player))
				{
					return false;
				}
				player.cash = cash;
				return true;
			}
		}

		/// <summary>Answers the lobby and battle commands; null for a command this file does not know.</summary>
		private Dictionary<string, object> actionRequest(string cmd, Session session, Player player, NameValueCollection form)
		{
			switch (cmd)
			{
			case "startStage": return startStage(session, player, form);
			case "loadAllyBackingList": return ok(allyList(session, player));
			case "getDayLoginGiftList": return ok(giftList("day"));
			case "getPayDayLoginGiftList": return ok(giftList("payDay"));
			case "getVipLoginGiftList": return ok(giftList("vip" + Math.Min(Math.Max(player.vipLevel, 1), 3)));
			case "getDayLoginGift": return getDayLoginGift(player, form);
			// no purchase is ever made on this server: nobody has bought the pay-day gifts
			case "getPayDayLoginGift": return envelope(false, "-6", null);
			case "getVipLoginGift": return getVipLoginGift(player, form);
			case "loadKeycodeProductList":
			case "loadKeycodeList":
				// no keycode is redeemed online (the keycode screen redeems offline only)
				return ok(listData(new List<object>()));
			case "xiangQian": return xiangQian(player, form);
			case "qiangFaUpLevel": return qiangFaUpLevel(player, form);
			default: return null;
			}
		}

		/// <summary>Inventory.serverMsgFlag of the player: what is waiting for it.</summary>
		private static int messageFlags(Player player)
		{
			return player.versusMessages.Count > player.versusMessagesSent ? VERSUS_MESSAGE : 0;
		}

		private static Dictionary<string, object> listData(List<object> list)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["list"] = list;
			return answer;
		}

		/// <summary>The player's resources after an action (the client copies them).</summary>
		private static Dictionary<string, object> resources(Player player)
		{
			Dictionary<string, object> map = new Dictionary<string, object>();
			map["cash"] = player.cash;
			map["goldCoin"] = player.goldCoin;
			map["fame"] = player.fame;
			map["exp"] = player.exp;
			map["kingLevel"] = player.kingLevel;
			map["rank"] = player.rank;
			map["battleEnergy"] = player.battleEnergy;
			map["versusEnergy"] = player.versusEnergy;
			map["allyPoint"] = player.allyPoint;
			return map;
		}

		/// <summary>A refusal for a price the player cannot pay: it tells the player's actual resources.</summary>
		private static Dictionary<string, object> cannotPay(Player player, string statusCode)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["player"] = resources(player);
			return envelope(false, statusCode, data);
		}

		/// <summary>Takes a price the client sent; null when it is paid, else the refusal.</summary>
		private static Dictionary<string, object> pay(Player player, int cash, int goldCoin)
		{
			if (cash < 0 || goldCoin < 0) return envelope(false, "WRONG_COST", null);
			if (player.cash < cash) return cannotPay(player, "NOT_ENOUGH_CASH");
			if (player.goldCoin < goldCoin) return cannotPay(player, "NOT_ENOUGH_GOLDCOIN");
			player.cash -= cash;
			player.goldCoin -= goldCoin;
			return null;
		}

		// ------------------------------------------------------------------ stages and backing

		private Dictionary<string, object> startStage(Session session, Player player, NameValueCollection form)
		{
			int stageId = intField(form, "stageInfoId");
			ServerData.Stage stage = data.stages.Find(s => s.id == stageId);
			if (stage == null) return envelope(false, "UNKNOWN_STAGE", null);
			string backingPlayerId = string.IsNullOrEmpty(form["backingPlayerId"]) ? "0" : form["backingPlayerId"];
			Player backer = null;
			if (backingPlayerId != "0")
			{
				backer = allyCandidates(session, player).Find(p => p.id.ToString() == backingPlayerId);
				if (backer == null) return envelope(false, "UNKNOWN_BACKER", null);
			}
			if (player.battleEnergy < stage.battleEnergy || player.versusEnergy < stage.versusEnergy) return cannotPay(player, "NOT_ENOUGH_ENERGY");
			Dictionary<string, object> refusal = pay(player, stage.cash, stage.goldCoin);
			if (refusal != null) return refusal;
			player.battleEnergy -= stage.battleEnergy;
			player.versusEnergy -= stage.versusEnergy;

			if (backer != null)
			{
				// nobody is anyone's ally on this server: every backing earns the non-ally points, on both sides
				player.allyPoint += NON_ALLY_POINT;
				backer.allyPoint += NON_ALLY_POINT;
				backer.lastBackingNonAllyCount++;
				backer.lastBackingAllyPoint += NON_ALLY_POINT;
			}
			StageRecord record = new StageRecord();
			record.id = _nextStageRecordId++;
			record.stageInfoId = stageId;
			record.backingPlayerId = backingPlayerId;
			player.stageRecords[record.id] = record;

			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["stageInfoId"] = stageId;
			answer["stageRecordId"] = record.id;
			answer["player"] = resources(player);
			return ok(answer);
		}

		/// <summary>The players who can back this one: the other players of its zone, then the zone's helpers.</summary>
		private List<Player> allyCandidates(Session session, Player player)
		{
			List<Player> list = new List<Player>();
			foreach (Account account in _accounts.Values)
			{
				Player other;
				if (account.players.TryGetValue(session.bypassId, out other) && other != player && other.chars.Count > 0)
				{
					list.Add(other);
				}
			}
			foreach (KeyValuePair<int, Player> helper in helpers())
			{
				if (helper.Key == session.bypassId)
				{
					list.Add(helper.Value);
				}
			}
			if (list.Count > ALLY_LIST_SIZE)
			{
				list.RemoveRange(ALLY_LIST_SIZE, list.Count - ALLY_LIST_SIZE);
			}
			return list;
		}

		/// <summary>The helpers of the data file as players (made once), with their zones.</summary>
		private List<KeyValuePair<int, Player>> helpers()
		{
			List<KeyValuePair<int, Player>> list = new List<KeyValuePair<int, Player>>();
			if (_helpers == null)
			{
				_helpers = new List<Player>();
				foreach (ServerData.Helper helper in data.helpers)
				{
					Player player = new Player();
					player.id = _nextId++;
					player.nickname = helper.nickname;
					player.rank = helper.rank;
					player.kingLevel = helper.kingLevel;
					foreach (ServerData.StartChar start in helper.chars)
					{
						player.chars.Add(newChar(start));
					}
					_helpers.Add(player);
				}
			}
			for (int i = 0; i < _helpers.Count && i < data.helpers.Count; i++)
			{
				list.Add(new KeyValuePair<int, Player>(data.helpers[i].bypassId, _helpers[i]));
			}
			return list;
		}

		/// <summary>Per backer "id" -> its player info, "id_char" -> its characters (the leader first).</summary>
		private Dictionary<string, object> allyList(Session session, Player player)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			foreach (Player other in allyCandidates(session, player))
			{
				Dictionary<string, object> info = new Dictionary<string, object>();
				info["id"] = other.id;
				info["nickname"] = other.nickname;
				info["rank"] = other.rank;
				info["kingLevel"] = other.kingLevel;
				info["fame"] = other.fame;
				info["kingdomNameId"] = other.kingdomNameId;
				answer[other.id.ToString()] = info;
				List<object> chars = new List<object>();
				foreach (PlayerChar c in other.chars)
				{
					chars.Add(charRow(c, true));
				}
				answer[other.id + "_char"] = chars;
			}
			return answer;
		}

		// ------------------------------------------------------------------ login gifts

		private Dictionary<string, object> giftList(string list)
		{
			List<object> rows = new List<object>();
			List<ServerData.Gift> gifts;
			if (data.loginGifts.TryGetValue(list, out gifts))
			{
				foreach (ServerData.Gift gift in gifts)
				{
					rows.Add(giftRow(gift));
				}
			}
			return listData(rows);
		}

		private static Dictionary<string, object> giftRow(ServerData.Gift gift)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			row["day"] = gift.day;
			row["resourceType"] = gift.resourceType;
			row["itemOrCharInfoId"] = gift.itemOrCharInfoId;
			row["quality"] = gift.quality;
			row["qty"] = gift.qty;
			return row;
		}

		/// <summary>
		/// Starts a new seven-day period when the current one is over, or when every day gift of it is taken
		/// and the last one before today.
		/// </summary>
		internal static void rollDayLoginPeriod(Player player)
		{
			DateTime today = DateTime.Today;
			bool allTaken = player.gotDayLoginGiftCount >= LOGIN_GIFT_DAYS && player.lastDayLoginGift.Date < today;
			if (player.dayLoginStart > today || today >= player.dayLoginStart.AddDays(LOGIN_GIFT_DAYS) || allTaken)
			{
				player.dayLoginStart = today;
				player.gotDayLoginGiftCount = 0;
			}
			bool allVipTaken = true;
			for (int tier = 1; tier <= 3; tier++)
			{
				allVipTaken &= player.vipLevel < tier || player.gotVipLoginGiftCount[tier - 1] >= LOGIN_GIFT_DAYS && player.lastVipLoginGift[tier - 1].Date < today;
			}
			if (player.vipLoginStart > today || today >= player.vipLoginStart.AddDays(LOGIN_GIFT_DAYS) || player.vipLevel > 0 && allVipTaken)
			{
				player.vipLoginStart = today;
				player.gotVipLoginGiftCount = new int[3];
			}
		}

		internal static int canGotDayLoginGift(Player player)
		{
			return player.gotDayLoginGiftCount < LOGIN_GIFT_DAYS && player.lastDayLoginGift.Date < DateTime.Today ? 1 : 0;
		}

		internal static int canGotVipLoginGift(Player player, int tier)
		{
			return player.vipLevel >= tier && player.gotVipLoginGiftCount[tier - 1] < LOGIN_GIFT_DAYS
				&& player.lastVipLoginGift[tier - 1].Date < DateTime.Today ? 1 : 0;
		}

		private Dictionary<string, object> getDayLoginGift(Player player, NameValueCollection form)
		{
			rollDayLoginPeriod(player);
			int day = intField(form, "day");
			// a day already taken, or the next one while today's gift is taken
			if (day <= player.gotDayLoginGiftCount || canGotDayLoginGift(player) == 0) return envelope(false, "-6", null);
			if (day != player.gotDayLoginGiftCount + 1) return envelope(false, "WRONG_DAY", null);
			ServerData.Gift gift = findGift("day", day);
			if (gift == null) return envelope(false, "WRONG_DAY", null);

			player.gotDayLoginGiftCount = day;
			player.lastDayLoginGift = DateTime.Now;
			return ok(giftAnswer(player, gift, day, 0));
		}

		/// <summary>A VIP day gift: of the lowest tier the player's VIP level reaches whose next day is the one asked for.</summary>
		private Dictionary<string, object> getVipLoginGift(Player player, NameValueCollection form)
		{
			rollDayLoginPeriod(player);
			int day = intField(form, "day");
			for (int tier = 1; tier <= Math.Min(player.vipLevel, 3); tier++)
			{
				if (day != player.gotVipLoginGiftCount[tier - 1] + 1 || canGotVipLoginGift(player, tier) == 0)
				{
					continue;
				}
				ServerData.Gift gift = findGift("vip" + tier, day);
				if (gift == null) return envelope(false, "WRONG_DAY", null);
				player.gotVipLoginGiftCount[tier - 1] = day;
				player.lastVipLoginGift[tier - 1] = DateTime.Now;
				return ok(giftAnswer(player, gift, day, tier));
			}
			return envelope(false, "-6", null);
		}

		private ServerData.Gift findGift(string list, int day)
		{
			List<ServerData.Gift> gifts;
			return data.loginGifts.TryGetValue(list, out gifts) ? gifts.Find(g => g.day == day) : null;
		}

		/// <summary>Gives the gift to the player; the answer: the day, the VIP tier, the reward row granted (with the new rows' ids) and the resources.</summary>
		private Dictionary<string, object> giftAnswer(Player player, ServerData.Gift gift, int day, int vipLevel)
		{
			Dictionary<string, object> row = giftRow(gift);
			row["uids"] = grant(player, gift.resourceType, gift.itemOrCharInfoId, gift.quality, gift.qty);
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["day"] = day;
			if (vipLevel > 0)
			{
				answer["vipLevel"] = vipLevel;
			}
			answer["list"] = new List<object> { row };
			answer["player"] = resources(player);
			return answer;
		}

		/// <summary>Adds a reward to the player; the ids of the rows it made (an item joins the player's row of the same item).</summary>
		private List<long> grant(Player player, string resourceType, int infoId, int quality, int qty)
		{
			List<long> made = new List<long>();
			switch (resourceType)
			{
			case "cash": player.cash += qty; break;
			case "fame": player.fame += qty; break;
			case "goldcoin": player.goldCoin += qty; break;
			case "exp": player.exp += qty; break;
			case "item":
				addItem(player, infoId, quality, qty, made);
				break;
			case "char":
			case "supporter":
				for (int i = 0; i < Math.Max(1, qty); i++)
				{
					ServerData.StartChar start = new ServerData.StartChar();
					start.charInfoId = infoId;
					start.quality = quality;
					PlayerChar c = newChar(start);
					(resourceType == "char" ? player.chars : player.supporters).Add(c);
					made.Add(c.id);
				}
				break;
			}
			return made;
		}

		private void addItem(Player player, int itemInfoId, int quality, int qty, List<long> made)
		{
			PlayerItem item = player.items.Find(i => i.itemInfoId == itemInfoId);
			if (item != null)
			{
				item.itemQty += qty;
				return;
			}
			item = new PlayerItem();
			item.id = _nextId++;
			item.itemInfoId = itemInfoId;
			item.itemQty = qty;
			item.quality = quality;
			player.items.Add(item);
			if (made != null)
			{
				made.Add(item.id);
			}
		}

		// ------------------------------------------------------------------ forge: level-up and gem sockets

		private Dictionary<string, object> qiangFaUpLevel(Player player, NameValueCollection form)
		{
			int type = intField(form, "type");
			string uniqueId = form["uniqueId"] ?? string.Empty;
			PlayerItem item = null;
			PlayerChar c = null;
			if (type == 1) item = player.items.Find(i => i.id.ToString() == uniqueId);
			else if (type == 2) c = player.chars.Find(ch => ch.id.ToString() == uniqueId);
			if (item == null && c == null) return envelope(false, "UNKNOWN_UNIT", null);
			Dictionary<string, object> refusal = pay(player, intField(form, "reqMoney"), intField(form, "reqGoldcoin"));
			if (refusal != null) return refusal;

			int newLevel;
			if (item != null) newLevel = ++item.modLevel;
			else newLevel = ++c.level;
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["expAdded"] = 0;
			answer["newLevel"] = newLevel;
			answer["player"] = resources(player);
			return ok(answer);
		}

		/// <summary>mode 0 opens the next socket, 1 embeds a gem of the player's in an empty socket, 2 takes the gem out (back to the player).</summary>
		private Dictionary<string, object> xiangQian(Player player, NameValueCollection form)
		{
			int mode = intField(form, "mode");
			int slot = intField(form, "slotIndex");
			PlayerItem item = player.items.Find(i => i.id.ToString() == (form["itemUID"] ?? string.Empty));
			if (item == null) return envelope(false, "UNKNOWN_ITEM", null);
			PlayerItem gem = null;
			switch (mode)
			{
			case 0:
				if (slot != item.slotItemIds.Count || slot >= MAX_SOCKETS) return envelope(false, "WRONG_SLOT", null);
				break;
			case 1:
				if (slot < 0 || slot >= item.slotItemIds.Count || item.slotItemIds[slot] != 0) return envelope(false, "WRONG_SLOT", null);
				gem = player.items.Find(i => i.id.ToString() == (form["embedItemUID"] ?? string.Empty));
				if (gem == null || gem == item || gem.itemQty <= 0) return envelope(false, "UNKNOWN_ITEM", null);
				break;
			case 2:
				if (slot < 0 || slot >= item.slotItemIds.Count || item.slotItemIds[slot] == 0) return envelope(false, "WRONG_SLOT", null);
				break;
			default:
				return envelope(false, "WRONG_MODE", null);
			}
			Dictionary<string, object> refusal = pay(player, intField(form, "reqMoney"), intField(form, "reqGoldcoin"));
			if (refusal != null) return refusal;

			if (mode == 0)
			{
				item.slotItemIds.Add(0);
			}
			if (mode == 1)
			{
				item.slotItemIds[slot] = gem.itemInfoId;
				if (--gem.itemQty <= 0)
				{
					player.items.Remove(gem);
				}
			}
			List<long> made = new List<long>();
			if (mode == 2)
			{
				addItem(player, item.slotItemIds[slot], 0, 1, made);
				item.slotItemIds[slot] = 0;
			}
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["uids"] = made;
			answer["mode"] = mode;
			answer["xqResult"] = 1;
			answer["slotItemIds"] = new List<int>(item.slotItemIds);
			answer["player"] = resources(player);
			return ok(answer);
		}
	}
}
