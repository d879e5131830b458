/*
 * Drives the login screen's immediate-mode GUI: it draws the username, password and nickname
 * fields, routes button presses, and turns results from LoginDialog into screen changes and
 * popups. In online mode, Start subscribes to static login events that deliver success, failure
 * and cancel results, and OnDestroy removes those subscriptions. A failed login with no account
 * switches from the "login" group to the "loginSetNickName" group. When the nickname is then
 * confirmed, the stored _loginType picks which login call to repeat with account creation on.
 * Offline, it skips the server and loads the camp scene once a nickname is saved.
 */
using UnityEngine;
using System;

public class GUILoginStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Shown by default. loginFail hides it when an account must first be created with a nickname.
	/// </summary>
	private GUIMain.GUIComponentGroup _loginGroup;
	private GUIMain.GUIComponentGroup _loginSetNickNameGroup;
	
	public string _username = string.Empty;
	public string _password = string.Empty;
	public bool 	_savePassword = true;
	public string _nickname = string.Empty;
	
	/// <summary>
	/// Last status text. It is only written to the debug log and is never displayed.
	/// </summary>
	private string _msg;
	/// <summary>
	/// Set by each login call before it contacts the server. loginFail and the nickname confirm and
	/// cancel buttons branch on it, so it must name the attempt whose result comes back.
	/// </summary>
	private LoginType _loginType;
	/// <summary>
	/// Last nickname produced by the filter in Update. Update reruns the filter only while this
	/// differs from _nickname.
	/// </summary>
	private string _nickNameCheckedAvailable = string.Empty;
	private string _360AuthorCode = string.Empty;
	/// <summary>
	/// Second ';' field of a failure message on a 360 login. It is passed back to login360 when the
	/// nickname is confirmed.
	/// </summary>
	private string _360Token = string.Empty;
	/// <summary>
	/// Second ';' field of a failure message on Zalrovik or bypass logins. loginZalrovikBypass and
	/// loginBypass send it back.
	/// </summary>
	private int    _bypassId = 0;
	/// <summary>
	/// While true, the password field draws as plain text. leaveState clears it.
	/// </summary>
	private bool _showPassword = false;
	private string _registerKeycode = string.Empty;
	private string MASK_PASSWORD = "********************";
	
	public enum LoginType
	{
		USERNAME_PASSWORD,
		LOGIN_DEVICE_ID,
		LOGIN_91_ACCOUNT,
		LOGIN_360_ACCOUNT,
		LOGIN_ZALROVIK_ACCOUNT,
		REGISTER_QUICK,
		LOGIN_BYPASS,
	}
	
    private void Start()
    {
		// Event subscriptions exist only in online mode. OnDestroy checks the same flag, so the
		// subscribe and unsubscribe calls stay paired.
		if (GameConfig.OnlineMode)
		{
			if(GameConfig.DebugMode == true)
			{
				_username = "test0001";
				_password = "<DEBUG_PASSWORD>";
			}
						
			// Runs after the debug defaults, so the username and password that LoginDialog
			// restores replace them.
			restoreAccount();
			LoginDialogMsgHandler.loginOkEvent += loginOk;
			LoginDialogMsgHandler.loginFailEvent += loginFail;
			LoginDialogMsgHandler.loginCancelEvent += loginCancel;
			IOS91PayManager.loginNotification += loginNotification;
		}
    }

    private void OnDestroy()
    {
		if (GameConfig.OnlineMode)
		{
			// The events are static, so they would keep calling this handler after its object is
			// destroyed if these lines were removed.
			LoginDialogMsgHandler.loginOkEvent -= loginOk;
			LoginDialogMsgHandler.loginFailEvent -= loginFail;
			LoginDialogMsgHandler.loginCancelEvent -= loginCancel;
			IOS91PayManager.loginNotification -= loginNotification;
		}
	}
	
    /// <summary>
    /// Filters the nickname text once per change. For "Ab1" every character is an ASCII letter or
    /// digit, so it is kept. The result equals _nickname, so later frames skip the loop until the
    /// user types again.
    /// </summary>
    private void Update()
    {
		// Nickname字驗證
		if (_nickNameCheckedAvailable != _nickname)
		{
			string chkAvaliableNick = string.Empty;
			// A character that is neither allowed nor translatable, with translate returning 0, is
			// dropped from the nickname.
			for (int i=0; i < _nickname.Length; i++)
			{
				// 這幾種可以直接加
				if (('A' <= _nickname[i] && _nickname[i] <= 'Z') || 
					('a' <= _nickname[i] && _nickname[i] <= 'z') || 
					('0' <= _nickname[i] && _nickname[i] <= '9') || 
					GameLangTranslator.available(_nickname[i], true))
				{
					chkAvaliableNick += _nickname[i];
				}
				else
				{
					// 如果是繁簡字嘗試轉換
					char c = GameLangTranslator.translate(_nickname[i]);
					if (c != 0)
					{
						chkAvaliableNick += c;
					}
				}
			}
			EditorLog(_nickname + " =>> " + chkAvaliableNick);
			// Writing the filtered text back into _nickname makes the next TextField draw show the
			// cleaned value.
			_nickname = chkAvaliableNick;
			_nickNameCheckedAvailable = chkAvaliableNick;
		}
   }
	
	private void restoreAccount()
	{
		// Loads saved credentials into the LoginDialog singleton, then copies them into the fields
		// the text boxes edit.
		LoginDialog.instance().restoreAccount();
		_username = LoginDialog.instance().username;
		_password = LoginDialog.instance().password;
	}
	
	private void login()
	{	
		if (GameConfig.OnlineMode)
		{
			// LoginDialog reads the credentials and the save flag from itself, so they are copied
			// over before either login path runs.
			LoginDialog.instance().username = _username;
			LoginDialog.instance().password = _password;
			LoginDialog.instance().savePassword = _savePassword;
			
			// 台服目前讓玩家直接用member服login即可，但後續可能會給fb或者是其他登入方式
			if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
				GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
			{
				loginZalrovikMember(false);
			}
			else
			{
				// Set before btnLogin so that a failure arriving later branches on the
				// username/password type. The returned bool is not used.
				_loginType = LoginType.USERNAME_PASSWORD;
				if (LoginDialog.instance().btnLogin())
				{
				}
			}
		}
		else
		{
			// Offline, there is no authentication and the camp scene loads at once, through the
			// loading scene when it is enabled.
			if (GameConfig.EnableLoadingScene)
            {
                GUILoadindPageEventHandler.helpLoadCampLevel("Rfo_chi_camp");
            }
            else
            {
                Application.LoadLevel("Rfo_chi_camp");
            }
		}	
	}

	private void register()
	{
		// Does nothing when no GUIStartPageEventHandler sits on the same GameObject.
		GUIStartPageEventHandler eventHandler = GetComponent<GUIStartPageEventHandler>();
		if (eventHandler != null)
		{
			GUIStateHandler registerState = attachComponentTo<GUIRegisterStateHandler>(this.gameObject);
			eventHandler.updateState(registerState);
		}
	}
	
	private void forgotPassword()
	{
	}
	
	private void loginOk(int bypassId)
	{
		_msg = "Login OK";
		EditorLog(_msg);
		
		// The bypass id from the login result travels to the game connection inside the command
		// object.
		GameConnectionLoginCmd cmd = new GameConnectionLoginCmd();
		cmd._bypassId = bypassId;
		GameConnectionEvent.Instance.excuteCmd(cmd);		
	}
	
	private void loginFail(string param)
	{
		// Removes the "login" loading popup that the login calls add, before any new state or
		// error popup appears.
		GUIPopupStateHandler.Instance.removePopup("login");
		
		// 台服支付參數放後面
		string[] paramParts = param.Split(";"[0]);
		if (paramParts.Length >= 1) param = paramParts[0];
		
		if (param == "GAMEACCOUNT_NOT_EXIST")
		{
			// A missing game account is always handled as a bypass login, whatever type started
			// the attempt. That guarantees the nickname branch below takes it and returns.
			_loginType = LoginType.LOGIN_BYPASS;
		}
		
		if (param == "ACCOUNT_NOT_EXIST" || param == "GAMEACCOUNT_NOT_EXIST")
		{
			// For these types, the login state is re-entered through updateState before the groups
			// are switched below.
			if (_loginType == LoginType.LOGIN_ZALROVIK_ACCOUNT || _loginType == LoginType.LOGIN_BYPASS)
			{
				GUIStateHandler loginState = attachComponentTo<GUILoginStateHandler>(this.gameObject);
				GUIStartPageEventHandler.Instance.updateState(loginState);
			}
			
			// Account-creating login types switch to the nickname group and return without an
			// error popup. A plain username/password attempt with ACCOUNT_NOT_EXIST falls through
			// to the popup instead.
			if (_loginType == LoginType.LOGIN_DEVICE_ID ||
				_loginType == LoginType.LOGIN_360_ACCOUNT ||
				_loginType == LoginType.LOGIN_91_ACCOUNT ||
				_loginType == LoginType.LOGIN_ZALROVIK_ACCOUNT ||
				_loginType == LoginType.REGISTER_QUICK ||
				_loginType == LoginType.LOGIN_BYPASS)
			{
				// 裝置碼為第一次註冊，顯示請求XXX身份，請輸入XXX
				_loginGroup._visible = false;
				_loginSetNickNameGroup._visible = true;
				if (_loginType == LoginType.LOGIN_360_ACCOUNT)
				{
					// 360的詭異格式，為了讓loginFail維持一樣的參數讀取，設計tokenParam用;解析token的值
					if (paramParts.Length >= 2) _360Token = paramParts[1];
				}
				else if (_loginType == LoginType.LOGIN_ZALROVIK_ACCOUNT || _loginType == LoginType.LOGIN_BYPASS)
				{
					// 台服的詭異格式，為了讓loginFail維持一樣的參數讀取，設計tokenParam用;解析token的值
					if (paramParts.Length >= 2) _bypassId = int.Parse(paramParts[1]);
				}
				return;
			}
		}
		// 360 authorcode 被用過或是過期，重新產生authorcide
		else if (param == "REQUIRE_360_AUTHOR_CODE")
		{
			// do nothing => fall back to error dialog
		}
		// 要求選擇BYPASS account對談
		else if (param == "REQUIRE_SELECT_BYPASS")
		{
			GUIStateHandler bypassListState = attachComponentTo<GUIBypassListStateHandler>(this.gameObject);
			GUIStartPageEventHandler.Instance.updateState(bypassListState);
			return;
		}		
		// 台服註冊成功
		else if (param == "REGISTER_OK")
		{
			PopupInfo regOkPopup = PopupInfo.Create(null, "registerOK",
			                                        TextResLang.get(GameConfig.TextResGroupEnum.Popup, 26)
			                                        + "\n"
			                                        + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 130),
				PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
			GUIPopupStateHandler.Instance.addPopup(regOkPopup);
			
			// Re-enters the login state after showing the registration popup.
			GUIStateHandler loginState = attachComponentTo<GUILoginStateHandler>(this.gameObject);
			GUIStartPageEventHandler.Instance.updateState(loginState);
			
			// Set after the state switch. leaveState clears this flag, so setting it earlier would
			// be undone if the switch leaves this state.
			_showPassword = true;
			return;
		}

		
		// 對話框資訊
		_msg = param;
		EditorLog("login fail {" + _msg + "}");
		
		PopupInfo popupInfo = null;
		if (param == "MAINTAIN")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 60), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "CONNECTION_ERROR")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 3), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "username or password invalid")
        {
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 65), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
        }
		else if (param == "ACCOUNT_DELETED")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 94), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "ACCOUNT_NOT_EXIST")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 95), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "NICKNAME_EXIST")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 20), TextResLang.get(GameConfig.TextResGroupEnum.Popup, 22)), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "WRONG_NICKNAME")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 84), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "WRONG_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 97), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "REQUIRE_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 98), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "NOT_REQUIRE_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 99), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "KEYCODE_NOT_EXIST")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 100), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "KEYCODE_USED")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 101), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "KEYCODE_DELETED")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 102), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "WRONG_TIME")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 127), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "GAME_NOT_OPEN")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 128), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "ERROR_ACCOUNT_API")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 129), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else if (param == "ACCOUNT_BAND")
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 57), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		else
		{
			popupInfo = PopupInfo.Create(null, "loginFail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 1), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
		}
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
		
		// Runs after the popup is queued, so the popup still shows over the start page.
		if (param == "MAINTAIN")
		{

			// During maintenance, logins through the 360, 91 or Zalrovik accounts return to the
			// start page. Other types stay on this screen.
			if (_loginType == LoginType.LOGIN_360_ACCOUNT || _loginType == LoginType.LOGIN_91_ACCOUNT || _loginType == LoginType.LOGIN_ZALROVIK_ACCOUNT)
			{
				GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
				GUIStartPageEventHandler.Instance.updateState(startPageState);
			}
		}
		else if (param == "TOKEN_EXPIRE")
		{
			GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
			GUIStartPageEventHandler.Instance.updateState(startPageState);
		}
	}
	
	private void loginCancel()
	{
		_msg = "login cancel";
		EditorLog(_msg);
		// Uses the GUI_COMPONENT popup type with no buttons, unlike the error popups, which need
		// an OK.
		PopupInfo popupInfo = PopupInfo.Create( null, "loginCancel", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 2), PopupType.GUI_COMPONENT, PopupButtonType.NONE, PopupButtonType.NONE, 1 );
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}
	
	private void extendToken(bool result)
	{
		_msg = (result ? "extend ok" : "extend fail");
		EditorLog(_msg);
	}	
	
	
	
	public override void init()
	{
		// The group names must match the layout names that onButtonPressed and
		// onDummyDrawComponent compare against.
		_loginGroup = GUIMain.Instance.getGUIComponentGroup("login");
		_loginSetNickNameGroup = GUIMain.Instance.getGUIComponentGroup("loginSetNickName");
		_loginSetNickNameGroup._visible = false;
		
		// 91登入方式不再使用
		GUIMain.GUIComponent btnQuickLogin = GUIMain.Instance.getGUIComponent(_loginGroup, "btnQuickLogin");
		btnQuickLogin._visible = false;
		
		// 360版本不顯示論壇
		GUIMain.GUIComponent btnDiscuss = GUIMain.Instance.getGUIComponent(_loginGroup, "btnDiscuss");
		// The forum button shows only when the server is not SERVER_360 and has a non-null
		// DiscussLink entry. The array is indexed by the server enum, so it needs an entry for
		// every server id.
		btnDiscuss._visible = ((GameConfig.GameServerID != GameConfig.ServerID.SERVER_360) && (GameConfig.DiscussLink[(int)GameConfig.GameServerID] != null));
		
		// Syncs the radio button with _savePassword, which starts true. Later presses flip the
		// field in onButtonPressed.
		GUIMain.Instance.setGUIComponentSelectState(_loginGroup, "radSavePassword", _savePassword);
	
	}
	
	public override string getName()
	{
		return "Login";
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Each entry reloads saved credentials, replacing anything typed in the fields earlier.
		restoreAccount();

		if (!GameConfig.OnlineMode)
		{
			// 單機，回到登入畫面的時候直接進入nickname eidt，もう登録の入力を省く
			// (寫在注冊也可以，但是每次都會看到)
			_loginGroup._visible = false;
			_loginSetNickNameGroup._visible = true;
		}
	}
	
	public override void leaveState()
	{
		_showPassword = false;
	}
	
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Returns true when the press is handled here, and false so other handlers can take it.
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (groupName == "login")
		{
			if (componentName == "btnLogin")
			{
				login();
				return true;
			}
			else if (componentName == "btnQuickLogin")
			{
				registerQuick(false);
				return true;
			}
			else if (componentName == "btnRegister")
			{
				register();
				return true;
			}
			else if (componentName == "btnForgetPassword")
			{
				forgotPassword();
				return true;
			}
			else if (componentName == "radSavePassword")
			{
				// Only the local flag changes here. It reaches LoginDialog at the next login().
				_savePassword = !_savePassword;
				return true;
			}
			else if (componentName == "btnContact")
			{
				// 台服另有客服信箱
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
					GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
				{
					Application.OpenURL("mailto:support@publisher.example");
				}
				else
				{
					PopupInfo contactPopup = PopupInfo.Create(null, "contact", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 53), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
					GUIPopupStateHandler.Instance.addPopup(contactPopup);
				}
				return true;
			}			
			else if (componentName == "btnDiscuss")
			{
				if (GameConfig.DiscussLink[(int)GameConfig.GameServerID] != null)
					Application.OpenURL(GameConfig.DiscussLink[(int)GameConfig.GameServerID]);
				return true;
			}
			else if (componentName == "btn360Forum")
			{
				if (GameConfig.DiscussLink[(int)GameConfig.GameServerID] != null)
					Application.OpenURL(GameConfig.DiscussLink[(int)GameConfig.GameServerID]);
				return true;
			}
			else if (componentName == "btnOfficialSite")
			{
				// On other servers the press is still reported as handled but does nothing.
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
					GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
				{
					Application.OpenURL("http://ws.publisher.example");					
				}
				return true;
			}
		}

		
		if (groupName == "login91")
		{
			if (componentName == "btnLogin91")
			{
					if(IOS91Pay.isLogined() == false)
					{
							IOS91Pay.login();
					}
					else
					{
							login91();
					}
				return true;
			}
		}
		else if (groupName == "loginSetNickName")
        {
            if (componentName == "btnRegisterNickname")
            {
                // An empty nickname is ignored but still reported as handled, so nothing else
                // reacts to the press.
                if (string.IsNullOrEmpty(_nickname))
                {
                    return true;
                }

				// single mode	
                if (!GameConfig.OnlineMode)
                {
					Inventory inventory = Inventory.mainInstance;
					// Offline, the nickname is stored in the player inventory and saved before the
					// camp scene loads.
					inventory.playerName = _nickname;
					inventory.saveGame();
					
					// 載入器材
					PopupInfo loadPlacementPopup = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING_TXT, PopupButtonType.NONE, PopupButtonType.NONE, 1);
					GUIPopupStateHandler.Instance.addPopup(loadPlacementPopup);
					
					if (GameConfig.EnableLoadingScene)
                    {
                        GUILoadindPageEventHandler.helpLoadCampLevel("Rfo_chi_camp");
                    }
                    else
                    {
                        Application.LoadLevel("Rfo_chi_camp");
                    }
                    
                }
				// www mode
                else
                {
					// Repeats the failed login with account creation on. The type was stored by
					// loginFail or registerQuick. USERNAME_PASSWORD matches no case, and
					// LOGIN_91_ACCOUNT does nothing, so neither sends a request.
					switch (_loginType)
					{
					case LoginType.LOGIN_DEVICE_ID:
						loginDeviceId(true);
						break;
					case LoginType.LOGIN_91_ACCOUNT:
						break;
					case LoginType.LOGIN_360_ACCOUNT:
						login360(true, string.Empty, _360Token);
						break;
					case LoginType.LOGIN_ZALROVIK_ACCOUNT:
						// Zalrovik accounts continue through the bypass call using _bypassId, not
						// the member login with username and password.
						loginZalrovikBypass(true);
						break;
					case LoginType.REGISTER_QUICK:
						registerQuick(true);
						break;
					case LoginType.LOGIN_BYPASS:
						loginBypass(true);
						break;
					}
				}			
				return true;
            }
            else if (componentName == "btnCancelRegisterNickname")
            {
				// 單機版直接回到Start Screen
				if (!GameConfig.OnlineMode)
                {
					GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
					GUIStartPageEventHandler.Instance.updateState(startPageState);
        		}
				else if (_loginType == LoginType.LOGIN_DEVICE_ID ||
							_loginType == LoginType.REGISTER_QUICK)
				{
					_loginGroup._visible = true;
					_loginSetNickNameGroup._visible = false;
				}
				else if (_loginType == LoginType.LOGIN_ZALROVIK_ACCOUNT ||
						_loginType == LoginType.LOGIN_BYPASS)
				{
					GUIStateHandler bypassListState = attachComponentTo<GUIBypassListStateHandler>(this.gameObject);
					GUIStartPageEventHandler.Instance.updateState(bypassListState);
				}
				else
				{
					GUIStartPageEventHandler eventHandler = GetComponent<GUIStartPageEventHandler>();
					if (eventHandler != null)
					{
						GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
						if (startPageState != null)
						{
							eventHandler.updateState(startPageState);
						}
					}
				}
                return true;
            }
        }
        else if (groupName == "loginCmButton")
        {
			if (componentName == "btnSetting")
            {
				GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.SOUND_ONLY);
                return true;
            }
			else if (componentName == "btnHelp")
			{
				// 助け
				PopupInfo popupInfoHelp = 
					PopupInfo.Create(this, "help", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 74) +
				                 "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Extra, 75) + 
				                 "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Extra, 76),
				                 PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1 );
				GUIPopupStateHandler.Instance.addPopup(popupInfoHelp);
				return true;
			}
			else if (componentName == "btnAbout")
			{
				PopupInfo popupInfoAbout = 
					PopupInfo.Create(this, "about", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 117) +
						"\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 118), 
				                 PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1 );
				GUIPopupStateHandler.Instance.addPopup(popupInfoAbout);
				return true;
			}
            else if (componentName == "btnMoreGame")
            {
				PopupInfo popupInfo = 
					PopupInfo.Create(this, "moreGame", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 71),
				                 PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1 );
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
                return true;
            }
            else if (componentName == "btnLeaveGame")
            {
				int popupTxtIdx = 50;
				
                // The popup has OK and CANCEL. onPopupButtonPressed quits only on OK.
                PopupInfo popupInfo = PopupInfo.Create( this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTxtIdx), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1 );
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			
				return true;
			}
        }

		return false;
	}
	
	/// <summary>
	/// Draws the custom text fields each GUI pass. Nothing is drawn while Inventory.mainInstance is
	/// null.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null) return false;
		
		Color originalColor = GUI.color;
		
		if (groupName == "login")
		{
			if (componentName == "username")
			{
				// Input is capped at 20 characters. The returned string replaces _username on
				// every draw.
				_username = GUI.TextField( rect, _username, 20);
				return true;
			}
			else if (componentName == "password")
			{
				if (_showPassword)
				{
					_password = GUI.TextField(rect, _password, 20);
				}
				else
				{
					// The password field masks with '*'. A label with the same number of asterisks
					// is then drawn over the same rect, aligned left.
					_password = GUI.PasswordField(rect, _password, '*', 20);
					GUI.Label( rect, new string ('*', _password.Length), GUIMain._middleLeftLabel );
				}
				return true;
			}
		}
		else if (groupName == "loginSetNickName")
		{
			if (componentName == "nickname")
			{
				// Capped at 10 characters. Update filters the new text on the next frame.
				_nickname = GUI.TextField( rect, _nickname, 10);
				return true;
			}
			else if (componentName == "registerKey")
			{
				_registerKeycode = GUI.TextField( rect, _registerKeycode, 16);
				return true;
			}
		}
		else if (groupName == "loginContact")
		{
			if (componentName == "line1")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 53));
				return true;
			}
			else if (componentName == "line2")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 54));
				return true;				
			}
		}		
		else if (componentName == "lolginBg")
		{	
			GUI.DrawTexture(rect, component._texture2DList[1]);
			return true;
		}
		
		return false;
	}
	

    
	public void loginNotification(string param)
	{
		EditorLog("loginNotification: " + param);
		// Only these two exact result strings are acted on. Any other notification is just logged.
		if(param == "error=0&result=1")
		{
			login91();
		}
		else if(param == "error=-12&result=0")
		{
			GUIStartPageEventHandler eventHandler = GetComponent<GUIStartPageEventHandler>();
			if (eventHandler != null)
			{
				GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
				eventHandler.updateState(startPageState);
			}
		}
	}
	



	private void login91()
	{		
	}
	
	private void loginDeviceId(bool autoCreateAccount)
	{
	}
	
	
	private void login360(bool autoCreateAccount, string authorCode, string token360)
	{
	}
	
	private void login360AuthorCode(string authorCode)
	{
		// A null code is skipped. Otherwise login360 runs without account creation and with an
		// empty token.
		if (authorCode != null)
		{
			login360(false, authorCode, string.Empty);
		}
	}
	
	// 台服會員登入
	private void loginZalrovikMember(bool autoCreateAccount)
	{
		// Set before the request so that loginFail and the nickname buttons treat the result as a
		// Zalrovik login.
		_loginType = LoginType.LOGIN_ZALROVIK_ACCOUNT;
		// Without account creation, "-" is sent as the nickname and the flag is 0. With creation,
		// _nickname is sent and the flag is 1.
		string nickname = autoCreateAccount ? _nickname : "-";
		if (LoginDialog.instance().loginZalrovikMember(_username, _password, nickname, autoCreateAccount ? 1 : 0))
		{
			// The loading popup appears only when the request starts. Its id "login" matches the
			// one loginFail removes.
			PopupInfo loadingPopup = PopupInfo.Create( null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING_TXT, PopupButtonType.NONE, PopupButtonType.NONE, 1 );
			GUIPopupStateHandler.Instance.addPopup(loadingPopup);
		}
	}
	
	private void loginZalrovikBypass(bool autoCreateAccount)
	{
		_loginType = LoginType.LOGIN_ZALROVIK_ACCOUNT;
		string nickname = autoCreateAccount ? _nickname : "-";
		// Uses _bypassId parsed from an earlier failure message, so it depends on loginFail having
		// run first.
		if (LoginDialog.instance().loginZalrovikBypass(_bypassId, nickname, autoCreateAccount ? 1 : 0))
		{
			PopupInfo loadingPopup = PopupInfo.Create( null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING_TXT, PopupButtonType.NONE, PopupButtonType.NONE, 1 );
			GUIPopupStateHandler.Instance.addPopup(loadingPopup);
		}
	}
	
    public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton)
    {
        // Consumes only the popups this handler created. Other ids return false.
        if (popupId == "exitGame")
        {
			if (popupButton == PopupButtonType.OK)
            {
				QuitGameManager.quit();
            }
            return true;
        }
		else if (popupId == "help" || popupId == "about" || popupId == "moreGame") 
		{
			return true;
		}
        return false;
    }
		
	/// <summary>
	/// With false, no request is sent. It simulates ACCOUNT_NOT_EXIST so that loginFail opens the
	/// nickname group under REGISTER_QUICK. The confirm button later calls it with true, which
	/// registers _nickname.
	/// </summary>
	public void registerQuick(bool flag)
	{
		_loginType = LoginType.REGISTER_QUICK;		
		
		if (!flag)
		{
			loginFail("ACCOUNT_NOT_EXIST");
			return;
		}
		
		LoginDialog.instance().registerQuick(_nickname);
	}
	
	/// <summary>
	/// Write-only, so other code can force the password to show as plain text until leaveState.
	/// </summary>
	public bool ShowPassword
	{
		set { _showPassword = value; }
	}
	
	public void loginBypass(bool autoCreateAccount)
	{
		// Stores the bypass type before the request, so a failure returns to the nickname group or
		// the bypass list.
		_loginType = LoginType.LOGIN_BYPASS;
		string nickname = autoCreateAccount ? _nickname : "-";
		if (LoginDialog.instance().loginBypass(_bypassId, nickname, autoCreateAccount ? 1 : 0))
		{
			PopupInfo loadingPopup = PopupInfo.Create( null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING_TXT, PopupButtonType.NONE, PopupButtonType.NONE, 1 );
			GUIPopupStateHandler.Instance.addPopup(loadingPopup);
		}
	}
	
	private void EditorLog(string msg)
	{
		// Messages reach the Unity console only in debug mode.
		if (GameConfig.DebugMode)
		{
			Debug.Log(msg);
		}
	}
}
