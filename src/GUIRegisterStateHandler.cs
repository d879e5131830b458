/*
 * Runs the account registration screen: it draws the input fields, checks and cleans their
 * contents every frame, and sends a valid form onward for registration. Update rebuilds
 * _validFormat each frame, holding one pass/fail slot per field, and also rewrites the nickname,
 * username and email text in place. onDummyDrawComponent then draws the input fields and the state
 * icon for each slot. A register button press reads those slots in a fixed order and, if all pass,
 * copies the fields into LoginDialog and calls btnRegister. The outcome comes back through the two
 * LoginDialogMsgHandler events subscribed in Start, which queue popups; confirming the success
 * popup switches to the login state with the credentials filled in.
 */
using UnityEngine;
using System;
using System.Text;
using System.Text.RegularExpressions;

public class GUIRegisterStateHandler : GUIStateHandler, PopupHandler
{
    /// <summary>
    /// Status text built by registerOk or registerFail and passed to EditorLog after the popup is
    /// queued.
    /// </summary>
    private string _msg;
    /// <summary>
    /// Nickname text already run through the character filter in Update; the filter runs again only
    /// when _nickname differs from this value, so unchanged input is not rebuilt every frame.
    /// </summary>
    private string _nickNameCheckedAvailable;

    /// <summary>
    /// Public so the login flow and debug setup can read or preset them; Update and the text fields
    /// rewrite them while the screen is shown.
    /// </summary>
    public string _nickname             = string.Empty;
    public string _username             = string.Empty;
    public string _password             = string.Empty;
    public string _password2            = string.Empty;
    public string _email                = string.Empty;
    public string _keycode             = string.Empty;

    /// <summary>
    /// Email text already normalized in Update, so the dot replacement runs only after the text
    /// changes.
    /// </summary>
    private string _emailCheckAvailable;

    /// <summary>
    /// Used to compare a username's UTF-8 byte count with its character count.
    /// </summary>
    private UTF8Encoding _utf8Encoding = new UTF8Encoding();
    private Regex _emailRegex = new Regex("^([a-zA-Z0-9])+([a-zA-Z0-9\\._-])*@([a-zA-Z0-9])+([a-zA-Z0-9\\._-])*\\.([a-zA-Z])+$", RegexOptions.Compiled);

    /// <summary>
    /// Slots: 0 nickname, 1 username, 2 password, 3 confirm password, 4 email or keycode depending
    /// on ENABLE_KEYCODE_REGISTER. Update writes them and register and the state icons read them.
    /// </summary>
    private bool[] _validFormat = new bool[5];

#region MonoBehaviour

    /// <summary>
    /// In debug mode the fields start filled with values that pass every check, so registration can
    /// be tried at once.
    /// </summary>
    private void Start()
    {
        if (GameConfig.DebugMode)
        {
            _nickname = "test000";
            _username = "test000";
            _password = "123456";
            _password2 = "123456";
            _email = "a@a.com";
            _keycode = "123456789012";
        }

        // Server replies reach this screen only through these two events, which call registerOk or
        // registerFail.
        LoginDialogMsgHandler.registerOkEvent += new LoginDialogMsgHandler.OnRegisterOKDelegate(registerOk);
        LoginDialogMsgHandler.registerFailEvent += new LoginDialogMsgHandler.OnRegisterFailDelegate(registerFail);
    }

    /// <summary>
    /// Starts every slot at true and clears slots as checks fail, so a slot is valid only if no
    /// rule below rejects it in this frame.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < 5; ++i)
        {
            _validFormat[i] = true;
        }

        if (string.IsNullOrEmpty(_nickname))
        {
            _validFormat[0] = false;
        }

        // A nickname fails only when both limits are exceeded: six 3-byte characters give 18 bytes
        // and 6 characters, so it fails, while five such characters (15 bytes, 5 characters) pass.
        if (_validFormat[0])
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] utf8Bytes = utf8.GetBytes(_nickname);
            if (utf8Bytes.Length > 10 && _nickname.Length > 5)
            {
                _validFormat[0] = false;
            }
        }

        // Keeps ASCII letters and digits and anything GameLangTranslator.available accepts; any
        // other character is replaced by GameLangTranslator.translate's result, or dropped when
        // that result is 0.
        if (_validFormat[0] && _nickNameCheckedAvailable != _nickname)
        {
            string nicknameAvaiable = string.Empty;
            for (int i = 0; i < _nickname.Length; ++i)
            {
                if ((_nickname[i] >= 'A' && _nickname[i] <= 'Z') ||
                    (_nickname[i] >= 'a' && _nickname[i] <= 'z') ||
                    (_nickname[i] >= '0' && _nickname[i] <= '9') ||
                    GameLangTranslator.available(_nickname[i], true))
                {
                    nicknameAvaiable += _nickname[i];
                }
                else
                {
                    char ch = GameLangTranslator.translate(_nickname[i]);
                    if (ch != 0)
                    {
                        nicknameAvaiable += ch;
                    }
                }
            }
            EditorLog(_nickname + " =>> " + nicknameAvaiable);
            // Writing the filtered text back and caching it means the next frame skips this loop
            // unless the user edits the nickname again.
            _nickname = nicknameAvaiable;
            _nickNameCheckedAvailable = nicknameAvaiable;
        }

        // On these two servers usernames are lowercased before validation.
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
            GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
        {
            if (!string.IsNullOrEmpty(_username))
            {
                for (int i = 0; i < _username.Length; i++)
                {
                    if (_username[i] >= 'A' && _username[i] <= 'Z')
                    {
                        // Replace changes every occurrence of that uppercase letter at once;
                        // adding 32 maps 'A'..'Z' to 'a'..'z', so "AbA" becomes "aba" at i = 0.
                        // The length never changes, so the loop index stays in range.
                        _username = _username.Replace(_username[i], (char)(_username[i] - ('A' - 'a')));
                    }
                }
            }
        }

        //username: 6-16 alpha or number, first char should be an alpha
        if (string.IsNullOrEmpty(_username) || _username.Length < 6 ||
            ((_username[0] < 'A' || _username[0] > 'Z') && (_username[0] < 'a' || _username[0] > 'z')) ||
            _username.Length != _utf8Encoding.GetBytes(_username).Length)
        {
            // The byte-count test fails any character outside ASCII, because such characters take
            // more than one UTF-8 byte, so "abcdeé" (6 characters, 7 bytes) is rejected.
            _validFormat[1] = false;
        }
        else
        {
            // Index 0 was already checked as a letter, so the scan starts at 1 and stops at the
            // first character that is not an ASCII letter or digit.
            for (int i = 1; i < _username.Length; ++i)
            {
                if ((_username[i] >= 'A' && _username[i] <= 'Z') ||
                    (_username[i] >= 'a' && _username[i] <= 'z') ||
                    (_username[i] >= '0' && _username[i] <= '9'))
                {
                    continue;
                }
                _validFormat[1] = false;
                break;
            }
        }

        // Password needs at least 6 characters, all ASCII letters or digits; the text field caps
        // it at 16.
        if (string.IsNullOrEmpty(_password) || _password.Length < 6)
        {
            _validFormat[2] = false;
        }
        else
        {
            for (int i = 0; i < _password.Length; ++i)
            {
                if ((_password[i] >= 'A' && _password[i] <= 'Z') ||
                    (_password[i] >= 'a' && _password[i] <= 'z') ||
                    (_password[i] >= '0' && _password[i] <= '9'))
                {
                    continue;
                }
                _validFormat[2] = false;
                break;
            }
        }

        // The confirmation only needs length 6 or more and an exact match; it inherits the
        // character rules through the equality with _password.
        if (string.IsNullOrEmpty(_password2) || _password2.Length < 6 || _password != _password2)
        {
            _validFormat[3] = false;
        }

        // In keycode mode only a non-empty keycode is required, and the email is not checked at
        // all.
        if (GameConfig.ENABLE_KEYCODE_REGISTER)
        {
            if (string.IsNullOrEmpty(_keycode))
            {
                _validFormat[4] = false;
            }
        }
        else if (string.IsNullOrEmpty(_email) || !_email.Contains("@") || !_email.Contains(".") || !_emailRegex.IsMatch(_email))
        {
            _validFormat[4] = false;

            // Replaces two dot-like non-ASCII characters with '.', so an address typed with them
            // can pass the checks on the next frame.
            if (!string.IsNullOrEmpty(_email) && _email != _emailCheckAvailable)
            {
                _email = _email.Replace("‧", ".");
                _email = _email.Replace("。", ".");

                _emailCheckAvailable = _email;
            }
        }
    }

#endregion

#region GUIStateHandler

    public override string getName()
    {
        return "Register";
    }

    /// <summary>
    /// Hides the five email components in keycode mode, or the five keycode components otherwise,
    /// so slot 4 is shown for only one of the two inputs.
    /// </summary>
    public override void init()
    {
        GUIMain.GUIComponentGroup registerGroup = GUIMain.Instance.getGUIComponentGroup("register");
        if (GameConfig.ENABLE_KEYCODE_REGISTER)
        {
            GUIMain.GUIComponent emailTitle = GUIMain.Instance.getGUIComponent(registerGroup, "emailTitle");
            GUIMain.GUIComponent emailField = GUIMain.Instance.getGUIComponent(registerGroup, "emailField");
            GUIMain.GUIComponent email      = GUIMain.Instance.getGUIComponent(registerGroup, "email");
            GUIMain.GUIComponent emailState = GUIMain.Instance.getGUIComponent(registerGroup, "emailState");
            GUIMain.GUIComponent emailTips  = GUIMain.Instance.getGUIComponent(registerGroup, "emailTips");

            emailTitle._visible = false;
            emailField._visible = false;
            email._visible      = false;
            emailState._visible = false;
            emailTips._visible  = false;
        }
        else
        {
            GUIMain.GUIComponent keycodeTitle = GUIMain.Instance.getGUIComponent(registerGroup, "keycodeTitle");
            GUIMain.GUIComponent keycodeField = GUIMain.Instance.getGUIComponent(registerGroup, "keycodeField");
            GUIMain.GUIComponent keycode      = GUIMain.Instance.getGUIComponent(registerGroup, "keycode");
            GUIMain.GUIComponent keycodeState = GUIMain.Instance.getGUIComponent(registerGroup, "keycodeState");
            GUIMain.GUIComponent keycodeTips  = GUIMain.Instance.getGUIComponent(registerGroup, "keycodeTips");

            keycodeTitle._visible = false;
            keycodeField._visible = false;
            keycode._visible      = false;
            keycodeState._visible = false;
            keycodeTips._visible  = false;
        }
    }

    /// <summary>
    /// The popup names this handler and the id "RegisterOk", so its OK press comes back to
    /// onPopupButtonPressed.
    /// </summary>
    private void registerOk()
    {
        _msg = "register ok";
        PopupInfo popupInfo = PopupInfo.Create(this, "RegisterOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_OK), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
        GUIPopupStateHandler.Instance.addPopup(popupInfo);
        EditorLog(_msg);
    }

    /// <summary>
    /// Maps each failure code, from the server or from register's local checks, to a popup text;
    /// any unmatched code gets the generic failure text. These popups have no handler.
    /// </summary>
    private void registerFail(string param)
    {
        _msg = "register fail: " + param;
        PopupInfo popupInfo = null;
        // The three *_EXIST cases insert a specific reason into the REGISTER_ERROR format string;
        // the other cases show their own text directly.
        if (param == "USERNAME_EXIST")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_USERNAME_EXIST)), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "NICKNAME_EXIST")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_NICKNAME_EXIST)), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "EMAIL_EXIST")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_EMAIL_EXIST)), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_EMAIL")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_EMAIL_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "MAINTAIN")
        {
            // MAINTAIN and CONNECTION_ERROR use manual popups with an OK button, while the other
            // codes use auto-cancelling popups without buttons.
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_MAINTAIN), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "CONNECTION_ERROR")
        {
            // Connection failures reuse the login screen's connection text.
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.LOGIN_ERROR_CONNECTION_FAIL), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_NICKNAME")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_NICKNAME_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_USERNAME")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_USERNAME_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_PASSWORD")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_PASSWORD_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_CONFIRM_PASSWORD")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_CONFIRMPASSWORD_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_KEYCODE")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_KEYCODE_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "REQUIRE_KEYCODE")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_REQUIRE_KEYCODE), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "NOT_REQUIRE_KEYCODE")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_NOT_REQUIRE_KEYCODE), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "KEYCODE_NOT_EXIST")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_KEYCODE_NOT_EXIST), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "KEYCODE_USED")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_KEYCODE_USED), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "KEYCODE_DELETED")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_KEYCODE_DELETED), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "ACCOUNT_BAND")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_ACCOUNT_BAND), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "WRONG_TIME")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_WRONG_TIME), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "GAME_NOT_OPEN")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_GAME_NOT_OPEN), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else if (param == "ERROR_ACCOUNT_API")
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_ACCOUNT_API_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        else
        {
            popupInfo = PopupInfo.Create(null, "RegisterError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, (int)Popup.REGISTER_ERROR_FAIL), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
        EditorLog(_msg);
    }

    private void EditorLog(string msg)
    {
    }

    /// <summary>
    /// Changes state only when a GUIStartPageEventHandler sits on the same GameObject; otherwise
    /// the button does nothing.
    /// </summary>
    private void cancel()
    {
        GUIStartPageEventHandler eventHandler = gameObject.GetComponent<GUIStartPageEventHandler>();
        if (eventHandler != null)
        {
            GUILoginStateHandler loginState = attachComponentTo<GUILoginStateHandler>(gameObject);
            eventHandler.updateState(loginState);
        }
    }

    /// <summary>
    /// Checks the slots in screen order and shows only the first failure, so a bad nickname hides
    /// any username or password error until it is corrected. The slots come from the latest Update,
    /// not from a fresh check here.
    /// </summary>
    private void register()
    {
        if (!_validFormat[0])
        {
            registerFail("WRONG_NICKNAME");
            return;
        }

        if (!_validFormat[1])
        {
            registerFail("WRONG_USERNAME");
            return;
        }

        if (!_validFormat[2])
        {
            registerFail("WRONG_PASSWORD");
            return;
        }

        if (!_validFormat[3])
        {
            registerFail("WRONG_CONFIRM_PASSWORD");
            return;
        }

        // Slot 4 means keycode or email depending on the mode, so the error code sent to
        // registerFail follows the same switch.
        if (GameConfig.ENABLE_KEYCODE_REGISTER)
        {
            if (!_validFormat[4])
            {
                registerFail("WRONG_KEYCODE");
                return;
            }
        }
        else
        {
            if (!_validFormat[4])
            {
                registerFail("WRONG_EMAIL");
                return;
            }
        }

        // The values pass to LoginDialog only after every slot passes; the reply arrives later
        // through the events subscribed in Start.
        LoginDialog.instance().nickname = _nickname;
        LoginDialog.instance().username = _username;
        LoginDialog.instance().password = _password;
        LoginDialog.instance().email    = _email;
        // The keycode is uppercased on submit, so "ab12" and "AB12" reach LoginDialog the same.
        // The email is copied in both modes.
        LoginDialog.instance().keycode  = _keycode.ToUpper();
        LoginDialog.instance().btnRegister();
    }

    /// <summary>
    /// Clears only the inputs; the slots and icons turn invalid on the next Update, and the cached
    /// check strings stay as they were.
    /// </summary>
    private void reset()
    {
        _nickname   = string.Empty;
        _username   = string.Empty;
        _password   = string.Empty;
        _password2  = string.Empty;
        _email      = string.Empty;
        _keycode   = string.Empty;
    }

#endregion

#region PopupHandler

    /// <summary>
    /// Only the "RegisterOk" popup triggers a state change; the method returns true for every popup
    /// id.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "RegisterOk")
        {
            GUIStartPageEventHandler eventHandler = gameObject.GetComponent<GUIStartPageEventHandler>();
            if (eventHandler != null)
            {
                GUILoginStateHandler loginState = attachComponentTo<GUILoginStateHandler>(gameObject);
                eventHandler.updateState(loginState);
                // The username and password are copied into the new login state after updateState,
                // so the login form opens already filled with the new account.
                loginState._username = _username;
                loginState._password = _password;
            }
        }
        return true;
    }

#endregion

#region GUIMainEventHandler

    /// <summary>
    /// Returns true for the three buttons it handles and false for any other component name.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentName = component._name;
        if (componentName == "btnCancel")
        {
            cancel();
            return true;
        }
        else if (componentName == "btnRegister")
        {
            register();
            return true;
        }
        else if (componentName == "btnReset")
        {
            reset();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The max lengths set here (nickname 10, username 16, passwords 16, email 128, keycode 16) are
    /// the only upper limits; Update checks only minimums and character rules.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentName = component._name;
        Rect componentRect = component._rect;
        if (componentName == "nickname")
        {
            _nickname = GUI.TextField(componentRect, _nickname, 10);
            return true;
        }
        else if (componentName == "username")
        {
            _username = GUI.TextField(componentRect, _username, 16);
            return true;
        }
        else if (componentName == "password")
        {
            _password = GUI.PasswordField(componentRect, _password, '*', 16);
            return true;
        }
        else if (componentName == "confirmPassword")
        {
            _password2 = GUI.PasswordField(componentRect, _password2, '*', 16);
            return true;
        }
        else if (componentName == "email")
        {
            _email = GUI.TextField(componentRect, _email, 128);
            return true;
        }
        else if (componentName == "keycode")
        {
            _keycode = GUI.TextField(componentRect, _keycode, 16);
            return true;
        }
        else if (componentName == "nicknameState")
        {
            // Each state icon shows texture 1 while its slot is valid and texture 0 otherwise, so
            // each state component needs at least two textures.
            GUI.DrawTexture(componentRect, _validFormat[0] ? component._texture2DList[1] : component._texture2DList[0]);
            return true;
        }
        else if (componentName == "usernameState")
        {
            GUI.DrawTexture(componentRect, _validFormat[1] ? component._texture2DList[1] : component._texture2DList[0]);
            return true;
        }
        else if (componentName == "passwordState")
        {
            GUI.DrawTexture(componentRect, _validFormat[2] ? component._texture2DList[1] : component._texture2DList[0]);
            return true;
        }
        else if (componentName == "confirmPasswordState")
        {
            GUI.DrawTexture(componentRect, _validFormat[3] ? component._texture2DList[1] : component._texture2DList[0]);
            return true;
        }
        else if (componentName == "emailState" || componentName == "keycodeState")
        {
            // Email and keycode share slot 4; init hides whichever state icon belongs to the
            // inactive mode.
            GUI.DrawTexture(componentRect, _validFormat[4] ? component._texture2DList[1] : component._texture2DList[0]);
            return true;
        }
        return false;
    }
#endregion
}
