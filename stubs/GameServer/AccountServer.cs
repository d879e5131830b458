// Stand-in for the publisher's account server that the sign-in plug-in (stubs/LoginDialog) asks (see README):
// register, login with user name and password, the server ("bypass") list, login into a zone, extend token.
// Answers are JSON objects of strings; failures carry the codes GUILoginStateHandler / GUIRegisterStateHandler handle.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;

namespace GameServer
{
	public partial class Server
	{
		private const string SESSION_COOKIE = "ACCOUNTSESSION";

		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		// Accounts that signed in with user name and password but still have to pick a zone, by session cookie.
		private readonly Dictionary<string, Account> _pendingZone = new Dictionary<string, Account>();
		private long _nextId = 1;

		/// <summary>The account with this user name, or null.</summary>
		public Account FindAccount(string username)
		{
			lock (_lock)
			{
				Account account;
				return _accounts.TryGetValue(username ?? string.Empty, out account) ? account : null;
			}
		}

		/// <summary>Registers an account as the register screen does (tests); answers "ok" or the failure code.</summary>
		public string Register(string nickname, string username, string password, string email)
		{
			NameValueCollection form = new NameValueCollection();
			form["nickname"] = nickname;
			form["username"] = username;
			form["password"] = password;
			form["email"] = email;
			lock (_lock)
			{
				return (string)register(form)["status"];
			}
		}

		private Dictionary<string, object> accountRequest(NameValueCollection form, HttpListenerContext context)
		{
			switch (form["op"])
			{
			case "register":
				return register(form);
			case "login":
				return login(form, context);
			case "loginBypass":
				return loginBypass(form, context);
			case "bypassList":
				return bypassList();
			case "extendToken":
				return extendToken(form);
			default:
				// registerQuick and the Zalrovik member logins belong to other publishers' servers
				return status("ERROR_ACCOUNT_API");
			}
		}

		private static Dictionary<string, object> status(string code)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["status"] = code;
			return answer;
		}

		private bool nicknameTaken(string nickname)
		{
			foreach (Account account in _accounts.Values)
			{
				if (string.Equals(account.nickname, nickname, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				foreach (Player player in account.players.Values)
				{
					if (string.Equals(player.nickname, nickname, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		private Dictionary<string, object> register(NameValueCollection form)
		{
			string username = form["username"], password = form["password"], nickname = form["nickname"], email = form["email"];
			if (string.IsNullOrEmpty(nickname)) return status("WRONG_NICKNAME");
			if (string.IsNullOrEmpty(username)) return status("WRONG_USERNAME");
			if (string.IsNullOrEmpty(password) || password.Length < 6) return status("WRONG_PASSWORD");
			if (string.IsNullOrEmpty(email) || !email.Contains("@")) return status("WRONG_EMAIL");
			if (_accounts.ContainsKey(username)) return status("USERNAME_EXIST");
			if (nicknameTaken(nickname)) return status("NICKNAME_EXIST");
			foreach (Account other in _accounts.Values)
			{
				if (string.Equals(other.email, email, StringComparison.OrdinalIgnoreCase)) return status("EMAIL_EXIST");
			}

			Account account = new Account();
			account.username = username;
			account.password = password;
			account.nickname = nickname;
			account.email = email;
			_accounts[username] = account;
			if (data.findBypass(data.startBypassId) != null)
			{
				account.players[data.startBypassId] = newPlayer(nickname);
				account.bypassId = data.startBypassId;
			}
			return status("ok");
		}

		private Dictionary<string, object> login(NameValueCollection form, HttpListenerContext context)
		{
			Account account;
			if (!_accounts.TryGetValue(form["username"] ?? string.Empty, out account)) return status("ACCOUNT_NOT_EXIST");
			if (account.password != form["password"]) return status("username or password invalid");
			if (account.bypassId == 0)
			{
				string key = Guid.NewGuid().ToString("N");
				_pendingZone[key] = account;
				context.Response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + key + "; Path=/");
				return status("REQUIRE_SELECT_BYPASS");
			}
			return signIn(account, account.bypassId);
		}

		// Logs the signed-in account (token) or the one that has to pick a zone (cookie) in to a zone;
		// a zone where it has no player yet makes one when autoCreateAccount is 1, else asks for a nickname.
		private Dictionary<string, object> loginBypass(NameValueCollection form, HttpListenerContext context)
		{
			Account account = null;
			Session session;
			if (_sessions.TryGetValue(form["token"] ?? string.Empty, out session))
			{
				account = session.account;
			}
			Cookie cookie = context.Request.Cookies[SESSION_COOKIE];
			if (account == null && cookie != null)
			{
				_pendingZone.TryGetValue(cookie.Value, out account);
			}
			if (account == null) return status("TOKEN_EXPIRE");

			int bypassId = intField(form, "bypassId");
			ServerData.Bypass bypass = data.findBypass(bypassId);
			if (bypass == null) return status("GAME_NOT_OPEN");
			if (!account.players.ContainsKey(bypassId))
			{
				string nickname = form["nickname"];
				if (form["autoCreateAccount"] != "1")
				{
					Dictionary<string, object> answer = status("GAMEACCOUNT_NOT_EXIST");
					answer["extra"] = bypassId.ToString();
					return answer;
				}
				if (string.IsNullOrEmpty(nickname) || nickname == "-") return status("WRONG_NICKNAME");
				if (nicknameTaken(nickname) && nickname != account.nickname) return status("NICKNAME_EXIST");
				account.players[bypassId] = newPlayer(nickname);
			}
			if (cookie != null)
			{
				_pendingZone.Remove(cookie.Value);
			}
			account.bypassId = bypassId;
			return signIn(account, bypassId);
		}

		private Dictionary<string, object> signIn(Account account, int bypassId)
		{
			// one session per account: a new sign-in ends the old one
			foreach (KeyValuePair<string, Session> entry in new List<KeyValuePair<string, Session>>(_sessions))
			{
				if (entry.Value.account == account)
				{
					_sessions.Remove(entry.Key);
				}
			}
			Session session = new Session();
			session.token = Guid.NewGuid().ToString("N");
			session.account = account;
			session.bypassId = bypassId;
			_sessions[session.token] = session;

			Dictionary<string, object> answer = status("ok");
			answer["bypassId"] = bypassId.ToString();
			answer["token"] = session.token;
			return answer;
		}

		private Dictionary<string, object> bypassList()
		{
			List<string> names = new List<string>(), ids = new List<string>(), statuses = new List<string>();
			foreach (ServerData.Bypass bypass in data.bypass)
			{
				names.Add(bypass.name);
				ids.Add(bypass.id.ToString());
				statuses.Add(bypass.status.ToString());
			}
			Dictionary<string, object> answer = status("ok");
			answer["bypassCount"] = data.bypass.Count.ToString();
			answer["bypassName"] = names;
			answer["bypassId"] = ids;
			answer["bypassStatus"] = statuses;
			return answer;
		}

		private Dictionary<string, object> extendToken(NameValueCollection form)
		{
			return _sessions.ContainsKey(form["token"] ?? string.Empty) ? status("ok") : status("TOKEN_EXPIRE");
		}

		private Player newPlayer(string nickname)
		{
			ServerData.NewPlayer start = data.newPlayer;
			Player player = new Player();
			player.id = _nextId++;
			player.nickname = nickname;
			player.kingLevel = start.kingLevel;
			player.cash = start.cash;
			player.goldCoin = start.goldCoin;
			player.battleEnergy = start.battleEnergy;
			player.versusEnergy = start.versusEnergy;
			foreach (ServerData.StartItem item in start.items)
			{
				PlayerItem row = new PlayerItem();
				row.id = _nextId++;
				row.itemInfoId = item.itemInfoId;
				row.itemQty = item.qty;
				row.quality = item.quality;
				player.items.Add(row);
			}
			foreach (ServerData.StartChar start1 in start.chars)
			{
				player.chars.Add(newChar(start1));
			}
			foreach (ServerData.StartChar start1 in start.supporters)
			{
				player.supporters.Add(newChar(start1));
			}
			player.tutorFlags.AddRange(start.tutorFlags);
			foreach (int stageId in start.stages)
			{
				PlayerStageProgress progress = new PlayerStageProgress();
				progress.stageInfoId = stageId;
				player.stageProgress.Add(progress);
			}
			return player;
		}

		private PlayerChar newChar(ServerData.StartChar start)
		{
			PlayerChar row = new PlayerChar();
			row.id = _nextId++;
			row.charInfoId = start.charInfoId;
			row.kingdomNameId = start.kingdomNameId;
			row.quality = start.quality;
			row.level = start.level;
			return row;
		}
	}
}
