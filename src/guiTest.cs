/*
 * Test screen that drives the login dialog and the GameCenter service. Start subscribes to both
 * components' static events. OnGUI buttons either call LoginDialog directly or append GameCenter
 * commands to a queue. Update runs the head of that queue one at a time, and resultStateEvent
 * either removes it (finished) or leaves it for a retry (login required, busy, network error).
 * Each callback writes its result to _msg, which OnGUI shows as a label.
 */
using UnityEngine;
using System.Collections.Generic;

public class guiTest : LanguageUI {
	public float achievementPercent = 0;
	private LanguageString.LangStringContent _langContent;
	private Font oldFont;

	bool _loginDialogShown = false;
	string _msg = null;

	/// <summary>
	/// Commands run in insertion order; the head stays in the list until a finished state removes
	/// it, and _excutingCmd stops a second command from starting in the meantime.
	/// </summary>
	List<GameCenterCmd> _gameCenterCmdList;
	bool _excutingCmd = false;
	float _lastExcuteCmdTime;
	float _excuteCmdInterval = 3.0f;

	override protected void Start() {
		// The queue is created before subscribing, since the GameCenter handlers read it and the
		// init command is executed right after.
		base.Start();
		_gameCenterCmdList = new List<GameCenterCmd>();
		LoginDialogMsgHandler.loginOkEvent += loginOk;
		LoginDialogMsgHandler.loginFailEvent += loginFail;
		LoginDialogMsgHandler.loginCancelEvent += loginCancel;
		LoginDialogMsgHandler.extendTokenEvent += extendToken;

		GameCenterInitCmd gameCenterInitCmd = new GameCenterInitCmd();
		gameCenterInitCmd._gameIdentifier = "com.albelix.test";
		gameCenterInitCmd.excute();

		GameCenter.resultStateEvent += resultStateEvent;
		GameCenter.reportAchievementEvent += reportAchievement;
		GameCenter.reportPlayPointEvent += reportPlayPoint;
		GameCenter.loadAchievementListEvent += loadAchievementList;
		GameCenter.reportLeaderboardEvent += reportLeaderboard;
		GameCenter.loadPlayerAchievementListEvent += loadPlayerAchievementList;
		GameCenter.loadLeaderboardListEvent += loadLeaderboardList;
		GameCenter.loadPlayerLeaderboardListEvent += loadPlayerLeaderboardList;
		GameCenter.getGamePointEvent += getGamePoint;
	}

	/// <summary>
	/// Looks up an object named by the language prefix plus "LanguageString"; a missing object or
	/// missing content is logged and returns false.
	/// </summary>
	override protected bool changeLang(Language.LangType langType){
		string objName = LanguageMgr.instance().getLanguagePrefix() + "LanguageString";
		GameObject langObj = GameObject.Find(objName);
		if(langObj != null){
			LanguageString langString = langObj.GetComponent<LanguageString>();
			if(useLanguageString(langString, langType)){
				return true;
			}
		}
		Debug.Log("changeLang: {" + langType + "} failed " + gameObject);
		return false;
	}

	override protected bool  useLanguageString(LanguageString langString, Language.LangType langType){
		if(langString != null){
			// The field is assigned before the null check, so a failed lookup clears any earlier
			// content and OnGUI falls back to the skin's own font.
			_langContent = langString.getContent(Language.LangTypeToString(langType));
			if(_langContent != null){
				return true;
			}
		}
		return false;
	}


	void Update(){
		// All five conditions must hold. _lastExcuteCmdTime starts at 0, so the first command can
		// start once Time.time reaches 3. After a busy or error state at t=10, for a command
		// started at 8, the retry waits until 11.
		if(!LoginDialog.instance().isShow() && !_excutingCmd && _gameCenterCmdList.Count > 0 && !GameCenter.instance().isBusy() && Time.time - _lastExcuteCmdTime >= _excuteCmdInterval){
			_lastExcuteCmdTime = Time.time;
			_excutingCmd = true;
			_gameCenterCmdList[0].excute();
		}
	}

	void OnGUI() {
		if(_langContent != null){
			// The skin font is swapped only while language content is loaded, and it is restored
			// at the end under the same test, so the shared skin is left as found each frame.
			oldFont = GUI.skin.font;
			GUI.skin.font = _langContent._font;
		}

		if (GUI.Button(new Rect(210, 0, 200, 50), "login")) {
			LoginDialog.instance().login();
		}
		if (GUI.Button(new Rect(0, 0, 200, 50), _loginDialogShown ? "hide" : "show")) {
			_loginDialogShown = !_loginDialogShown;
			if(_loginDialogShown){
				LoginDialog.instance().show();
			}
			else{
				LoginDialog.instance().hide();
			}
		}

		if (GUI.Button(new Rect(0, 50, 200, 50), "report ach")) {
			// Each click enqueues a fresh command, so repeated clicks queue duplicates; the
			// percentage is read from achievementPercent at click time.
			GameCenterReportAchievementCmd cmd = new GameCenterReportAchievementCmd();
			cmd._achievementIdentifier = "com.albelix.test.ach1";
			cmd._percentage = this.achievementPercent;
			_gameCenterCmdList.Add(cmd);
		}
		if (GUI.Button(new Rect(210, 50, 200, 50), "ach list")) {
			GameCenterLoadAchievementListCmd cmd = new GameCenterLoadAchievementListCmd();
			_gameCenterCmdList.Add(cmd);
		}
		if (GUI.Button(new Rect(420, 0, 200, 50), "player ach list")) {
			GameCenterLoadPlayerAchievementListCmd cmd = new GameCenterLoadPlayerAchievementListCmd();
			_gameCenterCmdList.Add(cmd);
		}


		if (GUI.Button(new Rect(420, 50, 200, 50), "report play pt")) {
			GameCenterReportPlayPointCmd cmd = new GameCenterReportPlayPointCmd();
			cmd._playPointType = "pt1";
			cmd._point = 1;
			_gameCenterCmdList.Add(cmd);
		}

		if (GUI.Button(new Rect(0, 100, 200, 50), "get game pt")) {
			GameCenterGetGamePointCmd cmd = new GameCenterGetGamePointCmd();
			_gameCenterCmdList.Add(cmd);
		}
		if (GUI.Button(new Rect(210, 100, 200, 50), "leaderboardList")) {
			GameCenterLoadLeaderboardListCmd cmd = new GameCenterLoadLeaderboardListCmd();
			_gameCenterCmdList.Add(cmd);
		}
		if (GUI.Button(new Rect(420, 100, 200, 50), "P leaderboardList")) {
			GameCenterLoadPlayerLeaderboardListCmd cmd = new GameCenterLoadPlayerLeaderboardListCmd();
			cmd._leaderboardIdentifier = "com.albelix.test.leaderboard1";
			_gameCenterCmdList.Add(cmd);
		}

		if (GUI.Button(new Rect(0, 150, 200, 50), "report leaderboard")) {
			GameCenterReportLeaderboardCmd cmd = new GameCenterReportLeaderboardCmd();
			cmd._leaderboardIdentifier = "com.albelix.test.leaderboard1";
			cmd._value = 1;
			_gameCenterCmdList.Add(cmd);
		}


		if (_msg != null) {
			GUI.Label(new Rect(60, 200,400, 50), _msg);
		}


		if(_langContent != null){
			GUI.skin.font = oldFont;
		}
	}

	void loginOk(int bypassId){
		_msg = "Login OK";
		Debug.Log("Unity: login ok");
		// The id from the login dialog (0 when it sent none) is passed on to the game server
		// login.
		GameConnection.instance().gameLogin(bypassId);
	}
	
	void loginFail(string param){
		_msg = param;
		Debug.Log("Unity: login fail {" + param + "}");
	}
	
	void loginCancel(){
		_msg = "login cancel";
		Debug.Log("Unity: login cancel");
	}
	void extendToken(bool result){
		_msg = result ? "extend ok" : "extend fail";
		Debug.Log("Unity: " + _msg);

	}
	void resultStateEvent(GameCenter.ResultState state){
		switch(state){
		// The command stays queued, and Update does not dispatch while the dialog is visible, so
		// it is retried after the dialog closes and the interval has passed.
		case GameCenter.ResultState.STATE_LOGIN_REQUIRE:
			_msg = "GameCenter requestLogin";
			LoginDialog.instance().show();
			Debug.Log(_msg);
			_excutingCmd = false;
			break;

		case GameCenter.ResultState.STATE_BUSY:
			_msg = "GameCenter Busy";
			Debug.Log(_msg);
			_excutingCmd = false;
			break;
			
		case GameCenter.ResultState.STATE_NETWORK_ERROR:
			_msg = "GameCenter request network error";
			Debug.Log(_msg);
			_excutingCmd = false;
			break;

		case GameCenter.ResultState.STATE_FINISHED:
			Debug.Log("GameCenter request finished");
			// The _excutingCmd guard stops a finished state this screen did not start from
			// removing a command that is still waiting.
			if (_excutingCmd && _gameCenterCmdList.Count > 0)
			{
				_gameCenterCmdList.RemoveAt(0);
			}
			_excutingCmd = false;
			// Backdating by one interval makes the next command eligible on the next frame:
			// finishing at t=10 sets 7, and 10 - 7 meets the 3 second gap.
			_lastExcuteCmdTime = Time.time - _excuteCmdInterval;
			break;

		default:
			// Any other state leaves _excutingCmd as it was.
			Debug.Log("uncatched state: " + state);
			break;
		}
	}
	void reportAchievement(bool result, float percentage){
		_msg = "Unity: reportAchievement {" + result + "} {" + percentage + " }";
		Debug.Log(_msg);
	}
	void reportLeaderboard(string leaderboardIdentifier, bool result, int value){
		_msg = "Unity: reportLeaderboard {" + result + "} {" + leaderboardIdentifier + " " + value + " }";
		Debug.Log(_msg);
	}

	void reportPlayPoint(bool result, int point){
		_msg = "Unity: reportPlayPoint {" + result + "} {" + point + " }";
		Debug.Log(_msg);
	}
	void loadAchievementList(bool result){
		Debug.Log("Unity: loadAchievementList {" + result + "}");
		if(result){
			// Each entry overwrites _msg, so the label ends on the last entry while every entry is
			// logged.
			foreach(System.Collections.Generic.KeyValuePair<string, GameCenter.AchievementInfo> entry in GameCenter.instance()._achievementList)
			{
				string content = entry.Value._name;
				_msg =  content;
				Debug.Log(_msg);
			}        
		}
	}
	void loadPlayerAchievementList(bool result){
		// This heading stays only when the load failed or the list is empty; any entry replaces
		// it.
		_msg = "Unity: loadPlayerAchievementList {" + result + "}";
		if(result){
			foreach(System.Collections.Generic.KeyValuePair<string, float> entry in GameCenter.instance()._playerAchievementList)
			{
				
				string content = entry.Key + " " + entry.Value;
				_msg =  content;
				Debug.Log(_msg);
			}                    
		}
	}

	void loadLeaderboardList(bool result){
		Debug.Log("Unity: loadLeaderboardList {" + result + "}");
		if(result){
			foreach(System.Collections.Generic.KeyValuePair<string, GameCenter.LeaderboardInfo> entry in GameCenter.instance()._leaderboardList)
			{
				string content = entry.Key + " " + entry.Value._name ;
				_msg = content;
				Debug.Log(_msg);
			}        
		}
	}

	void loadPlayerLeaderboardList(string leaderboardIdentifier, bool result){
		_msg = "Unity: loadPlayerLeaderboardList {" + result + "}";
		if(result){
			foreach(System.Collections.Generic.KeyValuePair<string, long> entry in GameCenter.instance()._playerLeaderboardList)
			{
				
				string content = leaderboardIdentifier + " " + entry.Key + " " + entry.Value ;
				_msg =  content;
				Debug.Log(_msg);
			}                
		}
	}

	void getGamePoint(bool result, int purchasePoint, int playPoint){

		_msg = "Unity: getGamePoint {" + result + "} {" + purchasePoint + ", " + playPoint + " }";
		Debug.Log(_msg);
	}

}
