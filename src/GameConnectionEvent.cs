/*
 * Runs game-server commands through a single queue and writes their answers into
 * Inventory.mainInstance. Awake queues the status check first and subscribes to GameConnection's
 * login event. Update sends the queue head whenever nothing is running, paused or held.
 * GameConnection.finish calls onCmdDone for every command that ends, and cmdDone then advances or
 * holds the queue, raises resultStateEvent and hands finished answers to applyAnswer, which picks
 * a handler by command type. Login answers go a separate way: gameLoginResult receives them from
 * GameConnection.gameLoginEvent and fills the whole inventory from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's online facade: queues game-server commands and runs them one at a time through
/// GameConnection, applies their answers to Inventory.mainInstance (the GUI handlers only redraw), and
/// reports results through its events. It exists only in online mode (Instance is null offline).
///
/// Queue: the head runs when the connection is idle; STATE_FINISHED drops it, STATE_BUSY retries it after
/// a short pause, STATE_NETWORK_ERROR and STATE_LOGIN_REQUIRE hold the queue until the GUI answers the
/// popup with reconnect() (retry) or relogin() (drop everything and sign in again).
///
/// Besides the fields GameConnection decodes, answers may carry (all optional):
///   data.player {cash, goldCoin, fame, exp, kingLevel, rank, battleEnergy, versusEnergy, allyPoint}: the player's
///     resources after the action, or on a refusal the actual ones (login: in data.playerInfo, with vipLevel, vipLevelAvailableTime
///     (unix seconds), dayLoginStartDate, vipLoginStartDate (yyyy-MM-dd), gotDayLoginGiftCount,
///     gotPayDayLoginGiftCount, gotVip1/2/3LoginGiftCount, canGotDayLoginGiftFlag, canGotPayDayLoginGiftFlag,
///     canGotVip1/2/3LoginGiftFlag, dayPlaySurvivalCount, allyPoint, lastBackingAllyCount, lastBackingNonAllyCount,
///     lastBackingAllyPoint, tutorFlags (list of 0/1));
///   startStage: data.stageInfoId, data.stageRecordId;
///   gift claims: data.day, data.vipLevel (VIP claims, 1..3), data.list (the reward rows granted, as in the gift lists,
///     each with uids: the server's ids of the item/char/supporter rows it made);
///   qiangFaUpLevel: data.expAdded, data.newLevel;
///   xiangQian: data.mode, data.xqResult (1 = success), data.slotItemIds (the item's sockets as item info ids, 0 = empty),
///     data.uids (the server's id of a row a removed gem made);
///   processMessageFlag: data.versusMessage (list of text lines).
/// </summary>
public class GameConnectionEvent : MonoBehaviour
{
	public delegate void OnResultStateDelegate(GameConnection.ResultState state);
	public delegate void OnCheckGameStatusDelegate(bool result, string statusCode);
	public delegate void OnStartStageDelegate(bool result, int stageInfoId, long stageRecordId);
	public delegate void OnGetDayLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData data);
	public delegate void OnGetPayDayLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData data);
	public delegate void OnGetVipLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData data);
	public delegate void OnQiangFaUpLevelDelegate(bool result, int expAdded, int newLevel);
	public delegate void OnQiangFaXiangQianDelegate(bool result, int mode, int xqResult);
	public delegate void OnProcessMessageFlagDelegate(bool result, Dictionary<string, GameConnectionData> dataList);
	public delegate void OnBuyItemmallDelegate();

	/// <summary>
	/// These are instance events, so listeners reach them through Instance, which is created only
	/// in online mode. All of them fire from cmdDone, applyAnswer or gameLoginResult, which means
	/// they fire either inside GameConnection.send (when it refuses a request at once) or in
	/// GameConnection's Update when a request ends.
	/// </summary>
	public event OnResultStateDelegate resultStateEvent;
	public event OnCheckGameStatusDelegate checkGameStatusEvent;
	public event OnStartStageDelegate startStageEvent;
	public event OnGetDayLoginGiftDelegate getDayLoginGiftEvent;
	public event OnGetPayDayLoginGiftDelegate getPayDayLoginGiftEvent;
	public event OnGetVipLoginGiftDelegate getVipLoginGiftEvent;
	public event OnQiangFaUpLevelDelegate qiangFaUpLevelEvent;
	public event OnQiangFaXiangQianDelegate qiangFaXiangQianEvent;
	public event OnProcessMessageFlagDelegate processMessageFlagEvent;

	/// <summary>Seconds before a command answered STATE_BUSY is sent again.</summary>
	public float _busyRetryInterval = 1.0f;

	private static GameConnectionEvent _instance;

	/// <summary>
	/// The head of the list is the command that is running, waiting out a busy pause, or held after
	/// an error. It leaves the list only on STATE_FINISHED or through relogin().
	/// </summary>
	private List<GameConnectionCmd> _cmdList = new List<GameConnectionCmd>();
	/// <summary>
	/// While a request is in flight this is the same object as _cmdList[0]. cmdDone sets it back to
	/// null, which is what lets Update send the next command.
	/// </summary>
	private GameConnectionCmd _runningCmd;
	private bool _holdQueue;
	/// <summary>
	/// Update starts nothing before this Time.time. For example, a STATE_BUSY answer at 10.2 s with
	/// the default 1.0 s interval makes the next try come at 11.2 s.
	/// </summary>
	private float _nextRunTime;

	/// <summary>The facade, created on first use in online mode; null offline.</summary>
	public static GameConnectionEvent Instance
	{
		get
		{
			// A new object is made only when GameConfig.OnlineMode is true; otherwise whatever
			// _instance holds is returned.
			if (_instance == null && GameConfig.OnlineMode)
			{
				GameObject go = new GameObject("GameConnectionEvent");
				// The object must survive scene loads, because startStageResult and
				// gameLoginResult load new levels while the queue and the event subscribers must
				// stay in place.
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<GameConnectionEvent>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		// AddComponent runs Awake before the getter assigns _instance, so this line is where the
		// instance is first recorded.
		if (_instance == null)
		{
			_instance = this;
		}
		// The game status (maintenance, new version, ...) is checked once, first.
		GameConnectionInitCmd initCmd = new GameConnectionInitCmd();
		initCmd._gameIdentifier = GameConfig.GameIdentifier;
		initCmd._gameVersionCode = GameConfig.VersionCode;
		// Since it is added before anyone can call excuteCmd, the status check becomes the head
		// and runs first.
		_cmdList.Add(initCmd);
		// The login answer does not reach this class through applyAnswer. GameConnection.finish
		// raises gameLoginEvent through dispatch before it calls onCmdDone, so the inventory is
		// filled before cmdDone drops the login command from the queue.
		GameConnection.gameLoginEvent += gameLoginResult;
	}

	void OnDestroy()
	{
		// The event is static, so without this line it would keep calling a destroyed component.
		GameConnection.gameLoginEvent -= gameLoginResult;
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void excuteCmd(GameConnectionCmd cmd)
	{
		if (cmd != null)
		{
			// Duplicates are not checked. The same object added twice is queued twice, and because
			// cmdDone removes only the first match, it runs twice.
			_cmdList.Add(cmd);
		}
	}

	/// <summary>True while a command is queued or in flight (the GUI freezes and shows the wait overlay); false while the queue waits for the player to answer an error.</summary>
	public bool isExcutingCmd()
	{
		// For example, after a network error with two commands still queued this returns false, so
		// the GUI shows the error popup instead of the wait overlay.
		return !_holdQueue && (_runningCmd != null || _cmdList.Count > 0);
	}

	/// <summary>Drops every queued command and the account session: the player signs in again.</summary>
	public void relogin()
	{
		// The status check is dropped too if it is still queued. cmdDone has already cleared
		// _runningCmd before the queue is held, so nothing is left in flight here.
		_cmdList.Clear();
		_holdQueue = false;
		// With no token, GameConnection.send refuses every command that needs login with
		// STATE_LOGIN_REQUIRE until a new token is set.
		LoginDialog.instance().token = null;
	}

	/// <summary>Sends the held command again.</summary>
	public void reconnect()
	{
		// The held command is still _cmdList[0], so the next Update sends it again. Setting
		// _nextRunTime to zero removes any busy pause that is still pending.
		_holdQueue = false;
		_nextRunTime = 0f;
	}

	void Update()
	{
		// Nothing starts while the queue is held, while a command is in flight, when the queue is
		// empty, or during a busy pause.
		if (_holdQueue || _runningCmd != null || _cmdList.Count == 0 || Time.time < _nextRunTime)
		{
			return;
		}
		// The connection can be busy with a request sent outside the queue, for example
		// gameLogin() or a direct cmd.excute(). Waiting here avoids a needless STATE_BUSY answer.
		if (GameConnection.instance().isBusy())
		{
			return;
		}
		// _runningCmd must be set before excute(). send can call finish at once (busy, login
		// required, no server), and cmdDone only recognises the command as queued if it already
		// equals _runningCmd; otherwise the queue would never move on.
		_runningCmd = _cmdList[0];
		_runningCmd.excute();
	}

	/// <summary>Called by GameConnection when any command ends.</summary>
	public static void onCmdDone(GameConnectionCmd cmd, GameConnection.ResultState state, GameConnection.Answer answer)
	{
		// Without a facade, commands report only through GameConnection's own events.
		if (_instance != null)
		{
			_instance.cmdDone(cmd, state, answer);
		}
	}

	private void cmdDone(GameConnectionCmd cmd, GameConnection.ResultState state, GameConnection.Answer answer)
	{
		// Commands sent directly end here too. They leave the queue alone but still raise
		// resultStateEvent and get their answer applied.
		bool queued = cmd == _runningCmd;
		if (queued)
		{
			_runningCmd = null;
			switch (state)
			{
			case GameConnection.ResultState.STATE_FINISHED:
				// Remove drops the first match, which is the head.
				_cmdList.Remove(cmd);
				break;
			case GameConnection.ResultState.STATE_BUSY:
				// The head stays queued. With _runningCmd null again, Update resends it once the
				// pause has passed.
				_nextRunTime = Time.time + _busyRetryInterval;
				break;
			default:
				// This covers STATE_NETWORK_ERROR and STATE_LOGIN_REQUIRE. The queue waits for
				// reconnect() or relogin().
				_holdQueue = true;
				break;
			}
		}

		// This matches GameConnection.finish: a finished status check is not announced as a result
		// state, because its outcome arrives through checkGameStatusEvent.
		if (state != GameConnection.ResultState.STATE_FINISHED || !(cmd is GameConnectionInitCmd))
		{
			if (resultStateEvent != null)
			{
				resultStateEvent(state);
			}
		}
		if (state == GameConnection.ResultState.STATE_FINISHED)
		{
			// GameConnection reports STATE_FINISHED only with a parsed answer, so applyAnswer
			// always receives a non-null answer.
			applyAnswer(cmd, answer);
		}
	}

	// ------------------------------------------------------------------ answers

	private void applyAnswer(GameConnectionCmd cmd, GameConnection.Answer answer)
	{
		bool result = answer._result;
		object data = answer._data;
		Inventory inventory = Inventory.mainInstance;

		// A refusal may tell the player's actual resources (spent elsewhere); a success applies them below.
		if (!result)
		{
			// A refusal that carries no player map changes nothing, because applyPlayerResources
			// ignores null.
			applyPlayerResources(GameConnection.field(data, "player"));
		}

		if (cmd is GameConnectionInitCmd)
		{
			if (checkGameStatusEvent != null)
			{
				// A status code of "0" means the game may continue; the listener decides what to
				// do with any other code.
				checkGameStatusEvent(result, answer._statusCode);
			}
		}
		else if (cmd is GameStartStageCmd)
		{
			startStageResult((GameStartStageCmd)cmd, answer);
		}
		else if (cmd is GameGetDayLoginGiftCmd || cmd is GameGetPayDayLoginGiftCmd || cmd is GameGetVipLoginGiftCmd)
		{
			loginGiftResult(cmd, answer);
		}
		else if (cmd is GameQiangFaUpLevelCmd)
		{
			GameQiangFaUpLevelCmd upLevelCmd = (GameQiangFaUpLevelCmd)cmd;
			// Missing keys come out as 0, because toLong(null) returns 0.
			int expAdded = (int)GameConnection.toLong(GameConnection.field(data, "expAdded"));
			int newLevel = (int)GameConnection.toLong(GameConnection.field(data, "newLevel"));
			if (result && inventory != null)
			{
				applyPlayerResources(GameConnection.field(data, "player"));
				// A _type of 1 levels an inventory item found by _uniqueId; any other value levels
				// a character.
				if (upLevelCmd._type == 1)
				{
					InvItemData itemData = inventory.getItemData(upLevelCmd._uniqueId);
					// A newLevel of 0 (missing or not numeric) leaves the level as it was.
					if (itemData != null && newLevel > 0)
					{
						itemData.modLevel = newLevel;
					}
				}
				else
				{
					CharAttrib charAttrib = inventory.getCharAttrib(upLevelCmd._uniqueId);
					if (charAttrib != null && newLevel > 0)
					{
						charAttrib.level = newLevel;
					}
				}
			}
			if (qiangFaUpLevelEvent != null)
			{
				qiangFaUpLevelEvent(result, expAdded, newLevel);
			}
		}
		else if (cmd is GameXiangQianCmd)
		{
			GameXiangQianCmd xqCmd = (GameXiangQianCmd)cmd;
			// A missing xqResult reads as 0. applyXiangQian then moves no gem but still takes the
			// sockets from slotItemIds.
			int xqResult = (int)GameConnection.toLong(GameConnection.field(data, "xqResult"));
			if (result && inventory != null)
			{
				applyXiangQian(xqCmd, xqResult, data);
			}
			if (qiangFaXiangQianEvent != null)
			{
				qiangFaXiangQianEvent(result, xqCmd._mode, xqResult);
			}
		}
		else if (cmd is GameProcessMessageFlagCmd)
		{
			// The data list is built even for a refusal. Sections other than versusMessage and
			// systemMessage become empty GameConnectionData entries.
			Dictionary<string, GameConnectionData> dataList = GameConnection.toDataList(data);
			if (result && inventory != null)
			{
				inventory.ClearMessageFlagXiaoXi();
			}
			if (processMessageFlagEvent != null)
			{
				processMessageFlagEvent(result, dataList);
			}
		}
		else if (cmd is GameSetTutorFlagCmd)
		{
			// Already set locally; nothing waits for the answer.
		}
	}

	private void startStageResult(GameStartStageCmd cmd, GameConnection.Answer answer)
	{
		object data = answer._data;
		// When the answer has no stageInfoId, the command's own id is used. A missing
		// stageRecordId becomes 0.
		int stageInfoId = GameConnection.field(data, "stageInfoId") != null ? (int)GameConnection.toLong(GameConnection.field(data, "stageInfoId")) : cmd._stageInfoId;
		long stageRecordId = GameConnection.toLong(GameConnection.field(data, "stageRecordId"));
		Inventory inventory = Inventory.mainInstance;
		StageInfo stageInfo = null;
		if (answer._result && inventory != null && inventory.stageInfoRes != null)
		{
			stageInfo = inventory.stageInfoRes.getStage(stageInfoId);
			if (stageInfo != null)
			{
				object player = GameConnection.field(data, "player");
				// If the server sent resource totals, they are applied. Otherwise the stage cost
				// is paid locally, so the cost is never taken twice.
				if (player != null)
				{
					applyPlayerResources(player);
				}
				else
				{
					inventory.payStageRequirement(stageInfo);
				}
				inventory.battleStageInfo = stageInfo;
				// When the battle ends, the game returns to the camp scene.
				inventory.battleEndLevelName = "Rfo_chi_camp";
				inventory.battleStageRecordId = stageRecordId;
				inventory.battleStageStartWave = 0;
			}
		}

		if (startStageEvent != null)
		{
			// The event fires before any level load. On a refusal or an unknown stage, stageInfo
			// stays null and no scene is loaded.
			startStageEvent(answer._result, stageInfoId, stageRecordId);
		}

		if (stageInfo != null)
		{
			if (GameConfig.EnableLoadingScene == false)
			{
				// The battle wave scene is loaded additively on top of the stage level.
				Application.LoadLevel(stageInfo.levelName);
				Application.LoadLevelAdditive(stageInfo.battleWaveName);
			}
			else
			{
				GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
			}
		}
	}

	private void loginGiftResult(GameConnectionCmd cmd, GameConnection.Answer answer)
	{
		object data = answer._data;
		GameDayLoginGiftData giftData = new GameDayLoginGiftData();
		// Day 0 means the answer did not say. In that case each branch below falls back to the
		// command's _day.
		int day = GameConnection.field(data, "day") != null ? (int)GameConnection.toLong(GameConnection.field(data, "day")) : 0;
		Inventory inventory = Inventory.mainInstance;

		if (answer._result && inventory != null)
		{
			DateTime now = DateTime.Now;
			if (cmd is GameGetDayLoginGiftCmd)
			{
				if (day == 0) day = ((GameGetDayLoginGiftCmd)cmd)._day;
				inventory.gotDayLoginGiftCount = day;
				inventory.canGotDayLoginGiftFlag = 0;
				inventory.lastGotDayLoginGiftDate = now;
			}
			else if (cmd is GameGetPayDayLoginGiftCmd)
			{
				if (day == 0) day = ((GameGetPayDayLoginGiftCmd)cmd)._day;
				inventory.gotPayDayLoginGiftCount = day;
				inventory.canGotPayDayLoginGiftFlag = 0;
				inventory.lastGotPayDayLoginGiftDate = now;
			}
			else
			{
				if (day == 0) day = ((GameGetVipLoginGiftCmd)cmd)._day;
				int vipLevel = (int)GameConnection.toLong(GameConnection.field(data, "vipLevel"));
				// Any VIP level other than 2 or 3, including a missing one (0), is booked as VIP
				// 1.
				if (vipLevel == 3)
				{
					inventory.gotVip3LoginGiftCount = day;
					inventory.canGotVip3LoginGiftFlag = 0;
					inventory.lastGotVip3LoginGiftDate = now;
				}
				else if (vipLevel == 2)
				{
					inventory.gotVip2LoginGiftCount = day;
					inventory.canGotVip2LoginGiftFlag = 0;
					inventory.lastGotVip2LoginGiftDate = now;
				}
				else
				{
					inventory.gotVip1LoginGiftCount = day;
					inventory.canGotVip1LoginGiftFlag = 0;
					inventory.lastGotVip1LoginGiftDate = now;
				}
			}
			// The typed rows and the raw rows are matched by index to pair each reward with its
			// uids. The raw rows are found only when "list" decoded as an ArrayList; a map with
			// numeric keys gives null here, and the rewards then get no server ids.
			GameDayLoginGiftListData granted = GameConnection.toData<GameDayLoginGiftListData>(listOf(data, "list"));
			IList rows = GameConnection.field(data, "list") as IList;
			for (int i = 0; i < granted._dataList.Count; i++)
			{
				GameDayLoginGiftListData.Data reward = granted._dataList[i];
				object uids = rows != null && i < rows.Count ? GameConnection.field(rows[i], "uids") : null;
				addReward(reward._resourceType, reward._itemOrCharInfoId, reward._quality, reward._qty,
					uids != null ? GameConnection.toData<SlotIds>(wrap("ids", uids)).ids : new long[0]);
			}
			// Resources are applied after the rewards, so the server's totals replace what
			// addReward added. For example, local cash 100 plus a reward of 50 gives 150, then the
			// server's player.cash overwrites that value.
			applyPlayerResources(GameConnection.field(data, "player"));
		}
		// The day is reported on a refusal as well: the answer's value, or 0 if it sent none.
		giftData._data._day = day;

		if (cmd is GameGetDayLoginGiftCmd)
		{
			if (getDayLoginGiftEvent != null) getDayLoginGiftEvent(answer._result, answer._statusCode, giftData);
		}
		else if (cmd is GameGetPayDayLoginGiftCmd)
		{
			if (getPayDayLoginGiftEvent != null) getPayDayLoginGiftEvent(answer._result, answer._statusCode, giftData);
		}
		else
		{
			if (getVipLoginGiftEvent != null) getVipLoginGiftEvent(answer._result, answer._statusCode, giftData);
		}
	}

	/// <summary>
	/// The list is wrapped as {dataList: list} so that toData fills _dataList. A missing key gives
	/// an empty list.
	/// </summary>
	private static object listOf(object data, string key)
	{
		Hashtable section = new Hashtable();
		object value = GameConnection.field(data, key);
		section["dataList"] = value != null ? value : new ArrayList();
		return section;
	}

	/// <summary>
	/// Adds one reward row ("cash", "fame", "goldcoin", "exp", "item", "char", "supporter") to the inventory;
	/// the rows it makes take the server's ids (uids, in order) so that later commands name them as the server does.
	/// </summary>
	private static void addReward(string resourceType, int infoId, int quality, int qty, long[] uids)
	{
		Inventory inventory = Inventory.mainInstance;
		// Matching is exact and case-sensitive, so the reward type "goldcoin" differs from the
		// player-map key "goldCoin".
		switch (resourceType)
		{
		case "cash":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, qty);
			break;
		case "fame":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, qty);
			break;
		case "goldcoin":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, qty);
			break;
		case "exp":
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, qty);
			break;
		case "item":
		{
			InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(infoId);
			if (itemInfo != null)
			{
				// Only rows appended after this count receive ids, in uid order. For example, 10
				// rows before, 12 after and uids [7,8,9] give rows 10 and 11 the ids 7 and 8. If
				// the quantity merges into an existing row, the count does not change and no id is
				// written.
				int before = inventory.invItemDataArray.Count;
				inventory.addInvItemQty(itemInfo, qty, quality, true);
				for (int i = before, j = 0; i < inventory.invItemDataArray.Count && j < uids.Length; i++, j++)
				{
					inventory.invItemDataArray[i].itemUniqueId = uids[j] + "";
				}
			}
			break;
		}
		case "char":
		{
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(infoId);
			// A qty of 0 or less still adds one character. Each character is added separately at
			// level 1 and takes uids[i] while uids last.
			for (int i = 0; charInfo != null && i < Math.Max(1, qty); i++)
			{
				CharAttrib charAttrib = inventory.addCharAttrib(charInfo, quality, 1, true);
				if (charAttrib != null && i < uids.Length)
				{
					charAttrib.charUniqueId = uids[i] + "";
				}
			}
			break;
		}
		case "supporter":
		{
			SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(infoId);
			for (int i = 0; supporterInfo != null && i < Math.Max(1, qty); i++)
			{
				SupporterAttrib supporterAttrib = inventory.addSupporterAttrib(supporterInfo, quality, true);
				if (supporterAttrib != null && i < uids.Length)
				{
					supporterAttrib.charUniqueId = uids[i] + "";
				}
			}
			break;
		}
		default:
			// Unknown reward types are logged and skipped, so the other rewards of the claim still
			// apply.
			Debug.Log("GameConnectionEvent: unknown reward type " + resourceType);
			break;
		}
	}

	private void applyXiangQian(GameXiangQianCmd cmd, int xqResult, object data)
	{
		Inventory inventory = Inventory.mainInstance;
		// Resources are applied even when the item named by _itemUID is not found.
		applyPlayerResources(GameConnection.field(data, "player"));
		InvItemData itemData = inventory.getItemData(cmd._itemUID);
		if (itemData == null)
		{
			return;
		}
		// Mode 1 uses up the gem and mode 2 gives back the gem from _slotIndex. Other modes, or
		// xqResult 0, only refresh the sockets below.
		if (xqResult > 0)
		{
			if (cmd._mode == 1)
			{
				// the gem leaves the inventory
				InvItemData gem = inventory.getItemData(cmd._embedItemUID);
				if (gem != null)
				{
					inventory.removeInvItemQty(gem.itemInfo, 1, false);
				}
			}
			else if (cmd._mode == 2)
			{
				// the removed gem comes back
				InvItemInfo[] slots = itemData.slotItemInfos;
				// The returned gem is read from the old sockets here, before the server's
				// slotItemIds replace them at the end of this method.
				if (slots != null && cmd._slotIndex >= 0 && cmd._slotIndex < slots.Length && slots[cmd._slotIndex] != null)
				{
					int before = inventory.invItemDataArray.Count;
					inventory.addInvItemQty(slots[cmd._slotIndex], 1, slots[cmd._slotIndex].maxQuality, true);
					// a new row takes the server's id
					object uids = GameConnection.field(data, "uids");
					long[] ids = uids != null ? GameConnection.toData<SlotIds>(wrap("ids", uids)).ids : new long[0];
					if (ids.Length > 0 && inventory.invItemDataArray.Count > before)
					{
						// Only the first uid is used. It goes to the row at index `before`, the
						// first row that the add appended.
						inventory.invItemDataArray[before].itemUniqueId = ids[0] + "";
					}
				}
			}
		}
		object slotIds = GameConnection.field(data, "slotItemIds");
		if (slotIds != null)
		{
			long[] ids = GameConnection.toData<SlotIds>(wrap("ids", slotIds)).ids;
			// The sockets are rebuilt entirely from the server's list. For example, [0, 5] becomes
			// [null, the item info with id 5].
			InvItemInfo[] slots = new InvItemInfo[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				slots[i] = ids[i] > 0 ? inventory.invItemInfoRes.getItemInfo((int)ids[i]) : null;
			}
			itemData.slotItemInfos = slots;
		}
	}

	/// <summary>
	/// This is a holder for any list of numbers. wrap("ids", x) makes {ids: x}, and toData converts
	/// x into the long[] field. It is used for uids, slotItemIds and tutorFlags.
	/// </summary>
	private class SlotIds
	{
		public long[] ids = new long[0];
	}

	private static Hashtable wrap(string key, object value)
	{
		Hashtable table = new Hashtable();
		table[key] = value;
		return table;
	}

	/// <summary>Copies the player's resources from a server map onto the inventory (absent keys are left as they are).</summary>
	private static void applyPlayerResources(object player)
	{
		Inventory inventory = Inventory.mainInstance;
		if (player == null || inventory == null)
		{
			return;
		}
		// The server key "goldCoin" fills inventory.goldcoin.
		setInt(player, "cash", ref inventory.cash);
		setInt(player, "goldCoin", ref inventory.goldcoin);
		setInt(player, "fame", ref inventory.fame);
		setInt(player, "exp", ref inventory.exp);
		setInt(player, "kingLevel", ref inventory.kingLevel);
		setInt(player, "rank", ref inventory.rank);
		setInt(player, "battleEnergy", ref inventory.battleEnergy);
		setInt(player, "versusEnergy", ref inventory.versusEnergy);
		setInt(player, "allyPoint", ref inventory.allyPoint);
	}

	/// <summary>
	/// Returns whether the key was present. A present value that is not numeric is written as 0,
	/// because toLong falls back to 0.
	/// </summary>
	private static bool setInt(object map, string key, ref int target)
	{
		object value = GameConnection.field(map, key);
		if (value == null)
		{
			return false;
		}
		target = (int)GameConnection.toLong(value);
		return true;
	}

	private static void setDate(object map, string key, ref string target)
	{
		object value = GameConnection.field(map, key);
		if (value != null)
		{
			// The text is stored unchanged, so the yyyy-MM-dd dates stay strings.
			target = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	// ------------------------------------------------------------------ login

	/// <summary>
	/// Fills Inventory.mainInstance from a successful game login and opens the camp; a failed login is
	/// reported as a game status (its handler closes the "login" popup and says why).
	/// </summary>
	private void gameLoginResult(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData)
	{
		if (!result)
		{
			// A failed login goes to the status listener with the server's code, and no scene is
			// loaded.
			if (checkGameStatusEvent != null)
			{
				checkGameStatusEvent(false, statusCode);
			}
			return;
		}
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || playerData == null)
		{
			// Without an inventory or player data nothing is filled and the camp is not opened.
			return;
		}
		fillInventory(inventory, playerData);
		// GameConnection.finish stores _lastAnswer before dispatch raises gameLoginEvent, so this
		// is the login answer itself.
		GameConnection.Answer answer = GameConnection.instance()._lastAnswer;
		if (answer != null)
		{
			fillAccountState(GameConnection.field(answer._data, "playerInfo"));
		}
		// Because the cast can yield null, the pool ends up holding null when the answer had no
		// system messages.
		GameConnectionDataPool.Instance._systemMessageData =
			playerData.ContainsKey("systemMessage") ? (GameSystemMessageData)playerData["systemMessage"] : null;

		if (GameConfig.EnableLoadingScene)
		{
			GUILoadindPageEventHandler.helpLoadCampLevel("Rfo_chi_camp");
		}
		else
		{
			Application.LoadLevel("Rfo_chi_camp");
		}
	}

	private static InvItemData findItem(List<InvItemData> list, int itemUniqueId)
	{
		// The search runs from the end, so when uids repeat the last matching row is returned.
		// Uids are compared as strings, so 42 matches a row whose id is "42".
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (list[i].itemUniqueId == itemUniqueId.ToString())
			{
				return list[i];
			}
		}
		return null;
	}

	private void fillInventory(Inventory inventory, Dictionary<string, GameConnectionData> playerData)
	{
		// On success GameConnection.dispatch sets all six playerData keys, so the lookups below
		// find them; a section can still arrive empty.
		GameLoginPlayerInfoData playerInfo = (GameLoginPlayerInfoData)playerData["playerInfo"];
		if (playerInfo != null)
		{
			inventory.playerUniqueId = playerInfo._id + "";
			inventory.playerName = playerInfo._nickname;
			inventory.kingdomNameId = playerInfo._kingdomNameId;
			inventory.fame = playerInfo._fame;
			inventory.rank = playerInfo._rank;
			inventory.kingLevel = playerInfo._kingLevel;
			inventory.exp = playerInfo._exp;
			inventory.cash = playerInfo._cash;
			inventory.goldcoin = playerInfo._goldCoin;
			inventory.battleEnergy = playerInfo._battleEnergy;
			inventory.versusEnergy = playerInfo._versusEnergy;
			inventory.charGetCount = playerInfo._charGetCount;
			inventory.maxCharLevel = playerInfo._maxCharLevel;
			inventory.battleWinCount = playerInfo._battleWinCount;
			inventory.totalKoCount = playerInfo._totalKoCount;
			inventory.maxChainCount = playerInfo._maxChainCount;
			inventory.maxDamage = playerInfo._maxDamage;

			inventory.battleCharUniqueIds.Clear();
			// Each list is rebuilt with exactly three entries. An unset uid becomes "0".
			inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID1 + "");
			inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID2 + "");
			inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID3 + "");
			inventory.battleSupporterUniqueId = playerInfo._battleSupportCharUID1 + "";

			inventory.battleItemIds.Clear();
			inventory.battleItemIds.Add(playerInfo._battleItemID1);
			inventory.battleItemIds.Add(playerInfo._battleItemID2);
			inventory.battleItemIds.Add(playerInfo._battleItemID3);

			inventory.versusCharUniqueIds.Clear();
			inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID1 + "");
			inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID2 + "");
			inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID3 + "");
			inventory.versusSupporterUniqueId = playerInfo._versusSupportCharUID1 + "";

			// A loaded game: the camp and saveGame test gameLocalUid != 0.
			if (inventory.gameLocalUid == 0)
			{
				// This maps the player id into 1..int.MaxValue, so the value is never 0. For
				// example, _id 12345 gives 12346 and _id 0 gives 1.
				inventory.gameLocalUid = (int)(Math.Abs(playerInfo._id) % int.MaxValue) + 1;
			}
		}

		// Items must be loaded first, because characters and supporters look up their equipment in
		// invItemDataArray by uid.
		inventory.invItemDataArray.Clear();
		GameLoginPlayerItemData playerItem = (GameLoginPlayerItemData)playerData["playerItem"];
		if (playerItem != null)
		{
			foreach (GameLoginPlayerItemData.Data itemData in playerItem._dataList)
			{
				InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemData._itemInfoId);
				if (itemInfo == null)
				{
					Debug.Log("InvItemInfo not found: " + itemData._itemInfoId);
					continue;
				}
				// The created item is then overwritten with the server's id, quantity, minimum
				// level and rare values.
				InvItemData invItem = InvItemData.createItemData(itemInfo, itemData._itemQty, itemData._quality);
				inventory.invItemDataArray.Add(invItem);
				invItem.itemInfo = itemInfo;
				invItem.itemUniqueId = itemData._id + "";
				invItem.qty = itemData._itemQty;
				invItem.minLevel = itemData._minLevel;
				invItem.rare = itemData._rare;
			}
		}

		inventory.charAttribArray.Clear();
		GameLoginPlayerCharData playerChar = (GameLoginPlayerCharData)playerData["playerChar"];
		if (playerChar != null)
		{
			foreach (GameLoginPlayerCharData.Data charData in playerChar._dataList)
			{
				CharInfo charInfo = inventory.charInfoRes.getCharInfo(charData._charInfoId);
				if (charInfo == null)
				{
					Debug.Log("CharInfo not found: " + charData._charInfoId);
					continue;
				}
				CharAttrib charAttrib = new CharAttrib();
				inventory.charAttribArray.Add(charAttrib);
				charAttrib.charInfo = charInfo;
				charAttrib.charUniqueId = charData._id + "";
				charAttrib.kingdomNameId = charData._kingdomNameId;
				charAttrib.quality = charData._quality;
				charAttrib.level = charData._level;
				charAttrib.exp = charData._exp;
				if (charData._charPrimaryAttrib != null) charAttrib.addCharPrimaryAttrib = charData._charPrimaryAttrib;
				if (charData._unitAttrib != null) charAttrib.addUnitAttrib = charData._unitAttrib;
				// Slots are filled up to the smaller of EQUIP_SLOT_COUNT and the server's list. A
				// uid of 0 or less, or one with no matching item, leaves the slot as created.
				for (int j = 0; j < CharAttrib.EQUIP_SLOT_COUNT && j < charData._equipItemUIDs.Length; j++)
				{
					if (charData._equipItemUIDs[j] > 0)
					{
						InvItemData equip = findItem(inventory.invItemDataArray, charData._equipItemUIDs[j]);
						if (equip != null)
						{
							charAttrib.equipment[j] = equip;
						}
					}
				}
			}
		}

		inventory.supporterAttribArray.Clear();
		GameLoginPlayerCharSupportData playerSupporter = (GameLoginPlayerCharSupportData)playerData["playerCharSupport"];
		if (playerSupporter != null)
		{
			foreach (GameLoginPlayerCharSupportData.Data charData in playerSupporter._dataList)
			{
				SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(charData._charInfoId);
				if (supporterInfo == null)
				{
					Debug.Log("SupporterInfo not found: " + charData._charInfoId);
					continue;
				}
				SupporterAttrib supporterAttrib = new SupporterAttrib();
				inventory.supporterAttribArray.Add(supporterAttrib);
				supporterAttrib.supporterInfo = supporterInfo;
				supporterAttrib.charUniqueId = charData._id + "";
				supporterAttrib.kingdomNameId = charData._kingdomNameId;
				supporterAttrib.quality = charData._quality;
				for (int j = 0; j < SupporterAttrib.EQUIP_SLOT_COUNT && j < charData._equipItemUIDs.Length; j++)
				{
					if (charData._equipItemUIDs[j] > 0)
					{
						InvItemData equip = findItem(inventory.invItemDataArray, charData._equipItemUIDs[j]);
						if (equip != null)
						{
							supporterAttrib.equipment[j] = equip;
						}
					}
				}
			}
		}

		inventory.stageProgressArray.Clear();
		GameLoginPlayerStageProgressData playerStageProgress = (GameLoginPlayerStageProgressData)playerData["playerStageProgress"];
		if (playerStageProgress != null)
		{
			foreach (GameLoginPlayerStageProgressData.Data progressData in playerStageProgress._dataList)
			{
				StageProgress stageProgress = new StageProgress();
				inventory.stageProgressArray.Add(stageProgress);
				stageProgress.stageId = progressData._stageInfoId;
				stageProgress.playCount = progressData._playCount;
				stageProgress.winCount = progressData._winCount;
				stageProgress.bestClearTime = progressData._bestClearTime;
				stageProgress.bestKoCount = progressData._bestKoCount;
				stageProgress.bestChainCount = progressData._bestChainCount;
			}
		}
	}

	/// <summary>The login answer's account fields that GameLoginPlayerInfoData does not hold (gifts, VIP, tutorial).</summary>
	private void fillAccountState(object playerInfo)
	{
		Inventory inventory = Inventory.mainInstance;
		if (playerInfo == null || inventory == null)
		{
			return;
		}
		setInt(playerInfo, "vipLevel", ref inventory.vipLevel);
		object vipTime = GameConnection.field(playerInfo, "vipLevelAvailableTime");
		if (vipTime != null)
		{
			// Unix seconds are counted from the epoch in UTC and then converted to local time.
			inventory.vipLevelAvailableTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(GameConnection.toLong(vipTime)).ToLocalTime();
		}
		setDate(playerInfo, "dayLoginStartDate", ref inventory.dayLoginStartDate);
		setDate(playerInfo, "vipLoginStartDate", ref inventory.vipLoginStartDate);
		setInt(playerInfo, "gotDayLoginGiftCount", ref inventory.gotDayLoginGiftCount);
		setInt(playerInfo, "gotPayDayLoginGiftCount", ref inventory.gotPayDayLoginGiftCount);
		setInt(playerInfo, "gotVip1LoginGiftCount", ref inventory.gotVip1LoginGiftCount);
		setInt(playerInfo, "gotVip2LoginGiftCount", ref inventory.gotVip2LoginGiftCount);
		setInt(playerInfo, "gotVip3LoginGiftCount", ref inventory.gotVip3LoginGiftCount);
		setInt(playerInfo, "canGotDayLoginGiftFlag", ref inventory.canGotDayLoginGiftFlag);
		setInt(playerInfo, "canGotPayDayLoginGiftFlag", ref inventory.canGotPayDayLoginGiftFlag);
		setInt(playerInfo, "canGotVip1LoginGiftFlag", ref inventory.canGotVip1LoginGiftFlag);
		setInt(playerInfo, "canGotVip2LoginGiftFlag", ref inventory.canGotVip2LoginGiftFlag);
		setInt(playerInfo, "canGotVip3LoginGiftFlag", ref inventory.canGotVip3LoginGiftFlag);
		setInt(playerInfo, "dayPlaySurvivalCount", ref inventory.dayPlaySurvivalCount);
		setInt(playerInfo, "allyPoint", ref inventory.allyPoint);
		setInt(playerInfo, "lastBackingAllyCount", ref inventory.lastBackingAllyCount);
		setInt(playerInfo, "lastBackingNonAllyCount", ref inventory.lastBackingNonAllyCount);
		setInt(playerInfo, "lastBackingAllyPoint", ref inventory.lastBackingAllyPoint);
		object tutorFlags = GameConnection.field(playerInfo, "tutorFlags");
		if (tutorFlags != null && inventory.tutorFlags != null)
		{
			long[] flags = GameConnection.toData<SlotIds>(wrap("ids", tutorFlags)).ids;
			// Flags are copied only up to the shorter array, and any nonzero value counts as set.
			// Local flags past the server's list keep their values.
			for (int i = 0; i < flags.Length && i < inventory.tutorFlags.Length; i++)
			{
				inventory.tutorFlags[i] = flags[i] != 0;
			}
		}
	}
}
