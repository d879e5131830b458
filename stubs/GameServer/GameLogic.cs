// Stand-in for the game-logic server that GameConnection asks (see README): every answer is the PHP-serialized
// envelope {result, statusCode ("0" ok), serverMsgFlag, data}; statusCode "-1" means the session (token) is unknown.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace GameServer
{
	public partial class Server
	{
		private static Dictionary<string, object> envelope(bool result, string statusCode, object data)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["result"] = result;
			answer["statusCode"] = statusCode;
			answer["serverMsgFlag"] = 0;
			answer["data"] = data;
			return answer;
		}

		private static Dictionary<string, object> ok(Dictionary<string, object> data)
		{
			return envelope(true, "0", data ?? new Dictionary<string, object>());
		}

		private Dictionary<string, object> gameRequest(NameValueCollection form)
		{
			string cmd = form["cmd"];
			if (cmd == "init")
			{
				string code = data.gameStatus ?? "0";
				return envelope(code == "0", code, null);
			}
			Session session;
			if (!_sessions.TryGetValue(form["token"] ?? string.Empty, out session))
			{
				return envelope(false, "-1", null);
			}
			Player player;
			if (!session.account.players.TryGetValue(session.bypassId, out player))
			{
				return envelope(false, "-1", null);
			}
			Dictionary<string, object> answer = playerRequest(cmd, session, player, form);
			// what waits for the player (versus messages) rides on every answer
			answer["serverMsgFlag"] = messageFlags(player);
			return answer;
		}

		private Dictionary<string, object> playerRequest(string cmd, Session session, Player player, NameValueCollection form)
		{
			switch (cmd)
			{
			case "login":
				return ok(loginData(player));
			case "processMessageFlag":
				return ok(messageData(player, form));
			case "setTutorFlag":
				int lesson = intField(form, "tutorLesson");
				while (player.tutorFlags.Count <= lesson)
				{
					player.tutorFlags.Add(0);
				}
				player.tutorFlags[lesson] = 1;
				return ok(null);
			default:
				return actionRequest(cmd, session, player, form) ?? envelope(false, "UNKNOWN_CMD", null);
			}
		}

		private Dictionary<string, object> loginData(Player player)
		{
			Dictionary<string, object> info = new Dictionary<string, object>();
			info["id"] = player.id;
			info["nickname"] = player.nickname;
			info["kingdomNameId"] = player.kingdomNameId;
			info["fame"] = player.fame;
			info["rank"] = player.rank;
			info["kingLevel"] = player.kingLevel;
			info["exp"] = player.exp;
			info["cash"] = player.cash;
			info["goldCoin"] = player.goldCoin;
			info["battleEnergy"] = player.battleEnergy;
			info["versusEnergy"] = player.versusEnergy;
			info["charGetCount"] = player.chars.Count;
			int maxLevel = 0;
			foreach (PlayerChar c in player.chars)
			{
				maxLevel = Math.Max(maxLevel, c.level);
			}
			info["maxCharLevel"] = maxLevel;
			int wins = 0;
			foreach (PlayerStageProgress p in player.stageProgress)
			{
				wins += p.winCount;
			}
			info["battleWinCount"] = wins;
			info["totalKoCount"] = 0;
			info["maxChainCount"] = 0;
			info["maxDamage"] = 0;
			for (int i = 0; i < 3; i++)
			{
				info["battleCharUID" + (i + 1)] = i < player.chars.Count ? player.chars[i].id : 0L;
				info["versusCharUID" + (i + 1)] = i < player.chars.Count ? player.chars[i].id : 0L;
				info["battleItemID" + (i + 1)] = player.battleItemIds[i];
			}
			info["battleSupportCharUID1"] = player.supporters.Count > 0 ? player.supporters[0].id : 0L;
			info["versusSupportCharUID1"] = player.supporters.Count > 0 ? player.supporters[0].id : 0L;
			info["vipLevel"] = player.vipLevel;
			rollDayLoginPeriod(player);
			info["dayLoginStartDate"] = player.dayLoginStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			info["vipLoginStartDate"] = player.vipLoginStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			info["gotDayLoginGiftCount"] = player.gotDayLoginGiftCount;
			info["canGotDayLoginGiftFlag"] = canGotDayLoginGift(player);
			// no purchase is ever made here: the pay-day gifts are never claimable
			info["gotPayDayLoginGiftCount"] = 0;
			info["canGotPayDayLoginGiftFlag"] = 0;
			for (int tier = 1; tier <= 3; tier++)
			{
				info["gotVip" + tier + "LoginGiftCount"] = player.gotVipLoginGiftCount[tier - 1];
				info["canGotVip" + tier + "LoginGiftFlag"] = canGotVipLoginGift(player, tier);
			}
			info["allyPoint"] = player.allyPoint;
			// backings by others since the last login, told once
			info["lastBackingAllyCount"] = player.lastBackingAllyCount;
			info["lastBackingNonAllyCount"] = player.lastBackingNonAllyCount;
			info["lastBackingAllyPoint"] = player.lastBackingAllyPoint;
			player.lastBackingAllyCount = player.lastBackingNonAllyCount = player.lastBackingAllyPoint = 0;
			info["tutorFlags"] = new List<int>(player.tutorFlags);

			List<object> items = new List<object>();
			foreach (PlayerItem item in player.items)
			{
				Dictionary<string, object> row = new Dictionary<string, object>();
				row["id"] = item.id;
				row["itemInfoId"] = item.itemInfoId;
				row["itemQty"] = item.itemQty;
				row["quality"] = item.quality;
				row["minLevel"] = item.minLevel;
				row["rare"] = item.rare;
				items.Add(row);
			}
			List<object> chars = new List<object>();
			foreach (PlayerChar c in player.chars)
			{
				chars.Add(charRow(c, true));
			}
			List<object> supporters = new List<object>();
			foreach (PlayerChar c in player.supporters)
			{
				supporters.Add(charRow(c, false));
			}
			List<object> progress = new List<object>();
			foreach (PlayerStageProgress p in player.stageProgress)
			{
				Dictionary<string, object> row = new Dictionary<string, object>();
				row["stageInfoId"] = p.stageInfoId;
				row["playCount"] = p.playCount;
				row["winCount"] = p.winCount;
				row["bestClearTime"] = p.bestClearTime;
				row["bestKoCount"] = p.bestKoCount;
				row["bestChainCount"] = p.bestChainCount;
				progress.Add(row);
			}

			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["playerInfo"] = info;
			answer["playerItem"] = items;
			answer["playerChar"] = chars;
			answer["playerCharSupport"] = supporters;
			answer["playerStageProgress"] = progress;
			answer["systemMessage"] = new List<string>(data.systemMessages);
			return answer;
		}

		private static Dictionary<string, object> charRow(PlayerChar c, bool isChar)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			row["id"] = c.id;
			row["charInfoId"] = c.charInfoId;
			row["kingdomNameId"] = c.kingdomNameId;
			row["quality"] = c.quality;
			if (isChar)
			{
				row["level"] = c.level;
				row["exp"] = c.exp;
				// nothing on this server adds attributes to a character yet
				row["charPrimaryAttrib"] = zeros("str", "vit", "dex", "lead");
				row["unitAttrib"] = zeros("hpMax", "mpMax", "spMax", "phyAtk", "phyDef", "critical", "atkSpeed", "moveSpeed", "orderSpeed");
			}
			row["equipItemUIDs"] = new List<long>(isChar ? c.equipItemUIDs : new long[] { c.equipItemUIDs[0], c.equipItemUIDs[1] });
			return row;
		}

		private static Dictionary<string, object> zeros(params string[] keys)
		{
			Dictionary<string, object> map = new Dictionary<string, object>();
			foreach (string key in keys)
			{
				map[key] = 0;
			}
			return map;
		}

		// Every versus message of the player (the screen shows the last list it got); from now on they count as sent.
		private Dictionary<string, object> messageData(Player player, NameValueCollection form)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			if (player.versusMessages.Count > 0)
			{
				answer["versusMessage"] = new List<string>(player.versusMessages);
			}
			player.versusMessagesSent = player.versusMessages.Count;
			return answer;
		}
	}
}
