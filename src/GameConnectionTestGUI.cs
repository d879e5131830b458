/*
 * Test screen that drives a login dialog and a queue of game connection commands. On a successful
 * game login it copies the server's player data into the scene's inventory. Start subscribes the
 * handlers and runs an init command, the buttons enqueue login commands, and Update runs the head
 * of the queue one at a time. resultState clears the running flag and drops the head only on a
 * finished result, so commands that fail stay queued and run again. gameLogin rebuilds items
 * first, then characters and supporters that look up their equipped items in the new item list,
 * then stage progress.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

public class GameConnectionTestGUI : MonoBehaviour
{
	/// <summary>
	/// Set when Update starts the queued head, cleared by any state handled in resultState; while
	/// set, nothing else from the queue runs.
	/// </summary>
	bool _excutingCmd = false;
	string _msg = null;
	bool _loginDialogShown;
	/// <summary>
	/// Minimum seconds between two command runs; it keeps its default of 0, so any later frame
	/// passes the check.
	/// </summary>
	float _excuteCmdInterval;
	float _lastExcuteCmdTime = 0.0f;
	
	List<GameConnectionCmd> _gameConnectionList;
	
	void Start ()
	{
		_gameConnectionList = new List<GameConnectionCmd>();
		
		// Handlers are subscribed before the init command runs, so its results reach resultState.
		LoginDialogMsgHandler.loginOkEvent += loginOk;
		LoginDialogMsgHandler.loginFailEvent += loginFail;
		LoginDialogMsgHandler.loginCancelEvent += loginCancel;
		LoginDialogMsgHandler.extendTokenEvent += extendToken;
		
		GameConnection.resultStateEvent += resultState;
		GameConnection.gameLoginEvent += gameLogin;
		
		GameConnectionInitCmd cmd = new GameConnectionInitCmd();
		cmd._gameIdentifier = "com.albelix.test";
		cmd._gameVersionCode = 1;
		// Runs directly rather than through the queue, so _excutingCmd stays false and a finished
		// result for it removes nothing.
		cmd.excute();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Waits until the dialog is hidden, no queued command is running, the queue is not empty,
		// the connection is idle and the interval has elapsed.
		if (!LoginDialog.instance().isShow() && !_excutingCmd && _gameConnectionList.Count > 0 && !GameConnection.instance().isBusy() &&
			Time.time - _lastExcuteCmdTime > _excuteCmdInterval)
		{
			_lastExcuteCmdTime = Time.time;
			_excutingCmd = true;
			// Only the head runs; it stays in the list until resultState sees STATE_FINISHED.
			_gameConnectionList[0].excute();
		}
	}
	
	void OnGUI()
	{
		// The button label follows _loginDialogShown, which this code toggles; dialog visibility
		// changed elsewhere does not update it.
		if (GUI.Button(new Rect(0, 0, 200, 50), _loginDialogShown ? "hide" : "show"))
		{
			_loginDialogShown = !_loginDialogShown;
			
			if (_loginDialogShown )
			{
				LoginDialog.instance().show();
			}
			else
			{
				LoginDialog.instance().hide();
			}
		}
		
		if (GUI.Button(new Rect(210, 0, 200, 50), "login"))
		{
			LoginDialog.instance().login();
		}

		if (GUI.Button(new Rect(0, 50, 200, 50), "game login"))
		{
			// Only queued here; Update runs it later, once the dialog is hidden and the connection
			// is idle.
			GameConnectionLoginCmd cmd = new GameConnectionLoginCmd();
			_gameConnectionList.Add(cmd);
		}
		
		
		if (_msg != null)
		{
			GUI.Label(new Rect(60, 200, 400, 50), _msg);
		}
	}
	
	void loginOk(int bypassId){
		_msg = "Login OK";
		Debug.Log("Unity: login ok");
	}
	
	void loginFail(string param){
		_msg = param;		
		Debug.Log("Unity: login fail {"+param+"}");
	}
	
	void loginCancel(){
		_msg = "login cancel";		
		Debug.Log("Unity: login cancel");
	}
	
	void extendToken(bool result){
		_msg = result? "extend ok": "extend fail";
		Debug.Log("Unity: "+_msg);
	}
	
	void resultState(GameConnection.ResultState state){
		switch (state) {
		// Showing the dialog also holds back Update until it is hidden, and the command stays
		// queued to run again after login.
		case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
			_msg = "GameConnection requestLogin";
			LoginDialog.instance().show();
			Debug.Log(_msg);
			_excutingCmd = false;
			break;
				
		case GameConnection.ResultState.STATE_BUSY:
			_msg = "GameConnection Busy";
			Debug.Log(_msg);
			_excutingCmd = false;
			break;
				
		case GameConnection.ResultState.STATE_NETWORK_ERROR:
			_msg = "GameConnection request network error";
			Debug.Log(_msg);
			_excutingCmd = false;
			break;
				
		case GameConnection.ResultState.STATE_FINISHED:
			Debug.Log("GameConnection request finished");
			// Removes the head only when a queued command was running, so a finished result for
			// the init command from Start leaves the queue untouched.
			if (_excutingCmd && _gameConnectionList.Count > 0)
			{
				_gameConnectionList.RemoveAt(0);
			}
			_excutingCmd = false;
			break;
		// Other states leave _excutingCmd unchanged, so the queue stays held until a handled state
		// arrives.
		default:
			Debug.Log("uncatched state: "+state);
			break;
		}
	}
	
	/// <summary>
	/// Scans from the end and compares the stored string id with the number formatted as text; for
	/// example, 42 matches "42". Returns null for a null list or when nothing matches.
	/// </summary>
	private InvItemData getInvItemDataFromList(List<InvItemData> list, int itemUniqueId)
	{
		if(list == null) {
			return null;
		}
		
		for(int i = list.Count - 1; i >= 0; i--) {
			if(list[i].itemUniqueId == itemUniqueId.ToString()) {
				return list[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// On success, clears each inventory list and refills it from playerData. Each of the five keys
	/// must be present, because the Dictionary indexer throws for a missing key.
	/// </summary>
	void gameLogin(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData){
		_msg = result ? "game login ok" : "game login fail";
		Debug.Log("Unity: "+ _msg);
		if(result) {
			Inventory inventory = GameObject.Find("inventory").GetComponent<Inventory>(); 
			if(inventory != null) {
				// PlayerInfoData
				GameLoginPlayerInfoData playerInfo 
					= (GameLoginPlayerInfoData)playerData["playerInfo"];
				if(playerInfo != null) {
					// Numeric ids are turned into strings by appending an empty string, which
					// matches how the other unique ids in the inventory are stored.
					inventory.playerUniqueId = playerInfo._id+"";
					inventory.playerName = playerInfo._nickname;
					inventory.kingdomNameId = playerInfo._kingdomNameId;
					inventory.fame = playerInfo._fame;
					inventory.rank = playerInfo._rank;
					inventory.kingLevel = playerInfo._kingLevel;
					inventory.exp	= playerInfo._exp; 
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
					
					// Cleared and refilled with exactly three entries, so indices 0 to 2 hold
					// slots 1 to 3 in order.
					inventory.battleCharUniqueIds.Clear();
					inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID1+"");
					inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID2+"");
					inventory.battleCharUniqueIds.Add(playerInfo._battleCharUID3+"");
					inventory.battleSupporterUniqueId = playerInfo._battleSupportCharUID1 + "";
					
					inventory.battleItemIds.Clear();
					inventory.battleItemIds.Add(playerInfo._battleItemID1);
					inventory.battleItemIds.Add(playerInfo._battleItemID2);
					inventory.battleItemIds.Add(playerInfo._battleItemID3); 

					inventory.versusCharUniqueIds.Clear();
					inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID1+"");
					inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID2+"");
					inventory.versusCharUniqueIds.Add(playerInfo._versusCharUID3+"");
					inventory.versusSupporterUniqueId = playerInfo._versusSupportCharUID1+"";
				}
				
				//player item data
				inventory.invItemDataArray.Clear();
				// Items are rebuilt before characters and supporters so that the equipment lookups
				// below find the newly created item objects.
				GameLoginPlayerItemData playerItem 
					= (GameLoginPlayerItemData)playerData["playerItem"];
				if(playerItem != null) {
					for (int i = 0; i < playerItem._dataList.Count; i++){
						var itemData = playerItem._dataList[i];
						InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemData._itemInfoId);
						// Entries whose info id is unknown are logged and skipped, so the
						// inventory can hold fewer items than the server sent.
						if(itemInfo == null) {
							Debug.Log("InvItemInfo not found: "+itemData._itemInfoId);
							continue;
						}
					
						InvItemData invItem = InvItemData.createItemData(itemInfo, 
							itemData._itemQty, itemData._quality);
						// Added before its fields are set; the list holds the same object, so the
						// assignments below still apply to the stored item.
						inventory.invItemDataArray.Add(invItem);
						invItem.itemInfo = itemInfo;
						invItem.itemUniqueId = (itemData._id) + "";
						invItem.qty = itemData._itemQty;
						invItem.minLevel = itemData._minLevel;
						invItem.rare = itemData._rare;	
					}
				}
				
				//char data
				inventory.charAttribArray.Clear();
				GameLoginPlayerCharData playerCharData = (GameLoginPlayerCharData)playerData["playerChar"];
				if(playerCharData != null) {
					for(int i = 0; i < playerCharData._dataList.Count; i++){
						var charData = playerCharData._dataList[i];
						CharInfo charInfo = inventory.charInfoRes.getCharInfo(charData._charInfoId);
						if(charInfo == null) {
							Debug.Log("CharInfo not found: "+charData._charInfoId);
							continue;
						}
						CharAttrib charAttrib = new CharAttrib();
						inventory.charAttribArray.Add(charAttrib);
						charAttrib.charInfo = charInfo;
						charAttrib.charUniqueId = charData._id+"";
						charAttrib.kingdomNameId = charData._kingdomNameId;			
						charAttrib.quality = charData._quality;
						charAttrib.level = charData._level;
						charAttrib.exp = charData._exp;
						charAttrib.addCharPrimaryAttrib = charData._charPrimaryAttrib;
						charAttrib.addUnitAttrib = charData._unitAttrib;
						
						// Walks EQUIP_SLOT_COUNT slots, so _equipItemUIDs needs at least that many
						// entries.
						for(int j = 0; j < CharAttrib.EQUIP_SLOT_COUNT; j++) {
							// A UID of zero or less marks an empty slot and is skipped; a UID with
							// no matching item is logged and its slot is left as created.
							if(charData._equipItemUIDs[j] > 0) {
								InvItemData itemData = getInvItemDataFromList(inventory.invItemDataArray,
									charData._equipItemUIDs[j]);
								if(itemData == null) {
									Debug.Log("Error load char equipItem from equipItemUID");
									continue;
								}
								
								charAttrib.equipment[j] = itemData;
							}
						}
					}
				}
				
				//supporter char attrib array
				inventory.supporterAttribArray.Clear();
				GameLoginPlayerCharSupportData playerCharSupportData = (GameLoginPlayerCharSupportData)playerData["playerCharSupport"];
				if(playerCharSupportData != null) {
					for(int i = 0; i < playerCharSupportData._dataList.Count; i++){
						var charData = playerCharSupportData._dataList[i];
						SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(charData._charInfoId);
						if(supporterInfo == null) {
							Debug.Log("SupporterInfo not found: "+charData._charInfoId);
							continue;
						}
						SupporterAttrib supporterAttrib = new SupporterAttrib();
						inventory.supporterAttribArray.Add(supporterAttrib);
						supporterAttrib.supporterInfo = supporterInfo;
						supporterAttrib.charUniqueId = charData._id+"";
						supporterAttrib.kingdomNameId = charData._kingdomNameId;			
						supporterAttrib.quality = charData._quality;
						
						// Same slot handling as for characters, using the supporter slot count.
						for(int j = 0; j < SupporterAttrib.EQUIP_SLOT_COUNT; j++) {
							if(charData._equipItemUIDs[j] > 0) {
								InvItemData itemData = getInvItemDataFromList(inventory.invItemDataArray, 
									charData._equipItemUIDs[j]);
								if(itemData == null) {
									Debug.Log("Error load supporter equipItem from equipItemUID");
									continue;
								}
								
								supporterAttrib.equipment[j] = itemData;
							}
						}
					}
				}
				
				// stage progress array
				inventory.stageProgressArray.Clear();
				GameLoginPlayerStageProgressData playerStageProgress 
					= (GameLoginPlayerStageProgressData)playerData["playerStageProgress"];
				if(playerStageProgress != null) {
					for(int i = 0; i < playerStageProgress._dataList.Count; i++){
						var progressData = playerStageProgress._dataList[i];

						// Stage progress needs no info lookup, so every server entry is copied.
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
		}
	}
}
