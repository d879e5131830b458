// Stand-in for the native sign-in dialog plug-in (see README): it asks the account server
// (GameConfig.LoginLink[(int)GameConfig.GameServerID]) and hands each answer to LoginDialogMsgHandler by the
// message names the plug-in uses (OnLoginOK, OnLoginFail, OnRegisterOK, OnRegisterFail, OnExtendToken,
// OnLoadBypassList). It never approves by itself: no server, no sign-in (OnLoginFail("CONNECTION_ERROR")).
//
// Request: HTTP POST, form fields op (login | loginBypass | loginZalrovikBypass | loginZalrovikMember |
// registerQuick | register | bypassList | extendToken), username, password, nickname, email, keycode, bypassId,
// autoCreateAccount, token, gameIdentifier, versionCode.
// Answer: JSON with string values. Sign-in ops: {"status":"ok","bypassId":"<id>","token":"<session>"} or
// {"status":"<FAIL_CODE>"[,"extra":"<text>"]} (passed on as "CODE;extra"). register: {"status":"ok"} or the
// code. extendToken: {"status":"ok"[,"token":"<new>"]}. bypassList: the list JSON itself, passed on as it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// One persistent instance, made on demand by instance(), queues each request as a Pending task
/// posted through one shared HttpClient. Update() waits up to 50 ms on the oldest request. It then
/// removes every finished or timed-out request, in queue order, and passes its body to deliver().
/// deliver() reads the status and token and calls the matching LoginDialogMsgHandler method by
/// reflection. send() returns true even when no account server is configured, so that failure
/// arrives on a later frame as OnLoginFail("CONNECTION_ERROR"). The username, and the password only
/// when savePassword is set, are kept in a two-line file under persistentDataPath.
/// </summary>
public class LoginDialog : MonoBehaviour
{
	public string username;
	public string password;
	public string nickname;
	public string email;
	public string keycode;
	public bool savePassword;

	/// <summary>The account session the game server accepts; set by a sign-in, null when signed out.</summary>
	public string token;

	public const float REQUEST_TIMEOUT = 15f;
	private const string ACCOUNT_FILE = "LoginDialog.account";

	private class Pending
	{
		public string op;
		public Task<string> task;
		public System.Diagnostics.Stopwatch watch;
		public CancellationTokenSource cancel;
	}

	private static LoginDialog _instance;
	private static HttpClient _httpClient;
	private readonly List<Pending> _pending = new List<Pending>();
	private bool _show;

	public static LoginDialog instance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("LoginDialog");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<LoginDialog>();
		}
		return _instance;
	}

	// ------------------------------------------------------------------ the dialog itself

	public bool isShow()
	{
		return _show;
	}

	public void show()
	{
		_show = true;
	}

	public void hide()
	{
		_show = false;
	}

	void OnGUI()
	{
		if (!_show)
		{
			return;
		}
		GUI.Label(new Rect(330, 200, 300, 30), "Sign in");
		GUI.Label(new Rect(330, 240, 100, 30), "Username");
		username = GUI.TextField(new Rect(430, 240, 200, 30), username ?? string.Empty, 32);
		GUI.Label(new Rect(330, 280, 100, 30), "Password");
		password = GUI.PasswordField(new Rect(430, 280, 200, 30), password ?? string.Empty, '*', 32);
		if (GUI.Button(new Rect(330, 330, 140, 40), "Login"))
		{
			login();
		}
		if (GUI.Button(new Rect(490, 330, 140, 40), "Close"))
		{
			hide();
			callHandler("OnLoginCancel", null);
		}
	}

	// ------------------------------------------------------------------ account operations

	/// <summary>Signs in with the dialog's username and password.</summary>
	public void login()
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["username"] = username ?? string.Empty;
		form["password"] = password ?? string.Empty;
		send("login", form);
	}

	/// <summary>The game's login button: username, password and savePassword were set by the caller. True when the request went out.</summary>
	public bool btnLogin()
	{
		saveAccount();
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["username"] = username ?? string.Empty;
		form["password"] = password ?? string.Empty;
		return send("login", form);
	}

	public void btnRegister()
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["nickname"] = nickname ?? string.Empty;
		form["username"] = username ?? string.Empty;
		form["password"] = password ?? string.Empty;
		form["email"] = email ?? string.Empty;
		form["keycode"] = keycode ?? string.Empty;
		send("register", form);
	}

	public void registerQuick(string nickname)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["nickname"] = nickname ?? string.Empty;
		send("registerQuick", form);
	}

	public bool loginBypass(int bypassId, string nickname, int autoCreateAccount)
	{
		return send("loginBypass", bypassForm(bypassId, nickname, autoCreateAccount));
	}

	public bool loginZalrovikBypass(int bypassId, string nickname, int autoCreateAccount)
	{
		return send("loginZalrovikBypass", bypassForm(bypassId, nickname, autoCreateAccount));
	}

	public bool loginZalrovikMember(string username, string password, string nickname, int autoCreateAccount)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["username"] = username ?? string.Empty;
		form["password"] = password ?? string.Empty;
		form["nickname"] = nickname ?? string.Empty;
		form["autoCreateAccount"] = autoCreateAccount.ToString();
		return send("loginZalrovikMember", form);
	}

	public void loadBypassList()
	{
		send("bypassList", new Dictionary<string, string>());
	}

	public void extendToken()
	{
		send("extendToken", new Dictionary<string, string>());
	}

	/// <summary>Reads the account saved on this device (the username, and the password when it was saved).</summary>
	public void restoreAccount()
	{
		try
		{
			string path = accountPath();
			if (path == null || !File.Exists(path))
			{
				return;
			}
			string[] lines = File.ReadAllLines(path, Encoding.UTF8);
			if (lines.Length > 0)
			{
				username = lines[0];
			}
			if (lines.Length > 1)
			{
				password = lines[1];
				savePassword = password.Length > 0;
			}
		}
		catch (Exception e)
		{
			Debug.Log("LoginDialog: cannot read the saved account: " + e.Message);
		}
	}

	private void saveAccount()
	{
		try
		{
			string path = accountPath();
			if (path == null)
			{
				return;
			}
			File.WriteAllLines(path, new string[] { username ?? string.Empty, savePassword ? (password ?? string.Empty) : string.Empty }, new UTF8Encoding(false));
		}
		catch (Exception e)
		{
			Debug.Log("LoginDialog: cannot save the account: " + e.Message);
		}
	}

	private static string accountPath()
	{
		string dir = Application.persistentDataPath;
		if (string.IsNullOrEmpty(dir))
		{
			return null;
		}
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, ACCOUNT_FILE);
	}

	private static Dictionary<string, string> bypassForm(int bypassId, string nickname, int autoCreateAccount)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["bypassId"] = bypassId.ToString();
		form["nickname"] = nickname ?? string.Empty;
		form["autoCreateAccount"] = autoCreateAccount.ToString();
		return form;
	}

	// ------------------------------------------------------------------ transport

	private static string accountLink()
	{
		int id = (int)GameConfig.GameServerID;
		string[] links = GameConfig.LoginLink;
		if (links != null && id >= 0 && id < links.Length)
		{
			return links[id];
		}
		return GameConfig.DefaultLoginLink;
	}

	private bool send(string op, Dictionary<string, string> form)
	{
		form["op"] = op;
		form["token"] = token ?? string.Empty;
		form["gameIdentifier"] = GameConfig.GameIdentifier;
		form["versionCode"] = GameConfig.VersionCode.ToString();

		Pending pending = new Pending();
		pending.op = op;
		pending.watch = System.Diagnostics.Stopwatch.StartNew();
		pending.cancel = new CancellationTokenSource();
		string link = accountLink();
		if (string.IsNullOrEmpty(link))
		{
			pending.task = Task.FromException<string>(new InvalidOperationException("no account server for " + GameConfig.GameServerID));
		}
		else
		{
			pending.task = post(link, form, pending.cancel.Token);
		}
		_pending.Add(pending);
		return true;
	}

	private static async Task<string> post(string link, Dictionary<string, string> form, CancellationToken cancel)
	{
		if (_httpClient == null)
		{
			_httpClient = new HttpClient();
			_httpClient.Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT);
		}
		using (FormUrlEncodedContent content = new FormUrlEncodedContent(form))
		using (HttpResponseMessage response = await _httpClient.PostAsync(link, content, cancel).ConfigureAwait(false))
		{
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
		}
	}

	void Update()
	{
		if (_pending.Count == 0)
		{
			return;
		}
		// As the plug-in's messages, answers are delivered on a later frame; a loopback answer
		// arrives within this short wait.
		Pending first = _pending[0];
		try
		{
			first.task.Wait(50);
		}
		catch (AggregateException)
		{
		}
		for (int i = 0; i < _pending.Count; i++)
		{
			Pending pending = _pending[i];
			if (!pending.task.IsCompleted)
			{
				if (pending.watch.Elapsed.TotalSeconds < REQUEST_TIMEOUT)
				{
					continue;
				}
				pending.cancel.Cancel();
			}
			_pending.RemoveAt(i);
			i--;
			string body = pending.task.Status == TaskStatus.RanToCompletion ? pending.task.Result : null;
			if (body == null)
			{
				Debug.Log("LoginDialog: " + pending.op + " failed: " +
					(pending.task.Exception != null ? pending.task.Exception.GetBaseException().Message : "timeout"));
			}
			deliver(pending.op, body);
		}
	}

	private void deliver(string op, string body)
	{
		if (op == "bypassList")
		{
			callHandler("OnLoadBypassList", body);
			return;
		}

		JSONObject json = body != null ? new JSONObject(body) : null;
		JSONObject statusField = json != null ? json.GetField("status") : null;
		string status = statusField != null ? statusField.str : null;

		if (op == "extendToken")
		{
			if (status == "ok")
			{
				JSONObject newToken = json.GetField("token");
				if (newToken != null && !string.IsNullOrEmpty(newToken.str))
				{
					token = newToken.str;
				}
			}
			callHandler("OnExtendToken", status == "ok" ? "1" : "0");
			return;
		}

		if (op == "register")
		{
			if (status == "ok")
			{
				callHandler("OnRegisterOK", null);
			}
			else
			{
				callHandler("OnRegisterFail", status ?? "CONNECTION_ERROR");
			}
			return;
		}

		// the sign-in operations
		if (status == "ok")
		{
			JSONObject tokenField = json.GetField("token");
			JSONObject bypassField = json.GetField("bypassId");
			token = tokenField != null ? tokenField.str : null;
			if (string.IsNullOrEmpty(token))
			{
				callHandler("OnLoginFail", "ERROR_ACCOUNT_API");
				return;
			}
			hide();
			string bypassId = bypassField != null && !string.IsNullOrEmpty(bypassField.str) ? bypassField.str : null;
			int parsed;
			if (bypassId != null && !int.TryParse(bypassId, out parsed))
			{
				bypassId = null;
			}
			callHandler("OnLoginOK", bypassId);
		}
		else
		{
			string code = status ?? "CONNECTION_ERROR";
			JSONObject extra = json != null ? json.GetField("extra") : null;
			if (extra != null && extra.str != null)
			{
				code += ";" + extra.str;
			}
			callHandler("OnLoginFail", code);
		}
	}

	/// <summary>Sends a plug-in message to the LoginDialogMsgHandler object (made when the scene has none).</summary>
	private static void callHandler(string method, string param)
	{
		LoginDialogMsgHandler handler = null;
		GameObject go = GameObject.Find("LoginDialogMsgHandler");
		if (go != null)
		{
			handler = go.GetComponent<LoginDialogMsgHandler>();
		}
		if (handler == null)
		{
			handler = new GameObject("LoginDialogMsgHandler").AddComponent<LoginDialogMsgHandler>();
		}
		MethodInfo m = typeof(LoginDialogMsgHandler).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		if (m == null)
		{
			Debug.LogError("LoginDialog: LoginDialogMsgHandler has no " + method);
			return;
		}
		m.Invoke(handler, m.GetParameters().Length == 0 ? null : new object[] { param });
	}
}
