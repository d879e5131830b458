using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Connection to the game-logic server, one request at a time.
///
/// Request: HTTP POST to GameConfig.GameConnectionLink[(int)GameConfig.GameServerID] (the default link when
/// the id is past the table; a null link is "no server"), form fields cmd, token (the account session from
/// LoginDialog), bypassId, gameIdentifier, versionCode and the command's own fields named without the leading
/// underscore.
/// Answer: PHP serialize() of a map {result (bool), statusCode (string, "0" = ok), serverMsgFlag (int), data}.
/// data's keys are the answer's field names without the leading underscore; lists are PHP lists.
///
/// Transport failure, timeout or an unreadable answer -> STATE_NETWORK_ERROR; statusCode "-1" (session
/// unknown or expired) -> STATE_LOGIN_REQUIRE; a request while one is in flight -> STATE_BUSY; any other
/// answer -> STATE_FINISHED, then the command's own event.
/// </summary>
public class GameConnection : MonoBehaviour
{
	public enum ResultState
	{
		STATE_LOGIN_REQUIRE,
		STATE_BUSY,
		STATE_NETWORK_ERROR,
		STATE_FINISHED,
	}

	public delegate void OnResultStateDelegate(GameConnection.ResultState state);
	public delegate void OnGameLoginDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData);
	public delegate void OnGetDayLoginGiftListDelegate(bool result, GameDayLoginGiftListData data);
	public delegate void OnGetPayDayLoginGiftListDelegate(bool result, GameDayLoginGiftListData data);
	public delegate void OnGetVipLoginGiftListDelegate(bool result, GameDayLoginGiftListData data);
	public delegate void OnLoadDataDelegate(bool result, GameConnectionData data);
	public delegate void OnLoadDataListDelegate(bool result, Dictionary<string, GameConnectionData> dataList);

	public static event OnResultStateDelegate resultStateEvent;
	public static event OnGameLoginDelegate gameLoginEvent;
	public static event OnGetDayLoginGiftListDelegate getDayLoginGiftListEvent;
	public static event OnGetPayDayLoginGiftListDelegate getPayDayLoginGiftListEvent;
	public static event OnGetVipLoginGiftListDelegate getVipLoginGiftListEvent;
	public static event OnLoadDataDelegate loadKeycodeProductListEvent;
	public static event OnLoadDataDelegate loadKeycodeListEvent;
	public static event OnLoadDataListDelegate loadAllyBackingListEvent;

	/// <summary>Seconds (real time) a request may take before it counts as a network error.</summary>
	public const float REQUEST_TIMEOUT = 15f;

	/// <summary>A parsed answer envelope.</summary>
	public class Answer
	{
		public bool _result;
		public string _statusCode;
		public uint _serverMsgFlag;
		public object _data;
	}

	private static GameConnection _instance;
	private static HttpClient _httpClient;

	private GameConnectionCmd _cmd;
	private Task<byte[]> _request;
	private CancellationTokenSource _cancel;
	private System.Diagnostics.Stopwatch _requestWatch;
	private int _bypassId;

	/// <summary>The last answer read (its raw data holds fields beyond the typed records).</summary>
	public Answer _lastAnswer;

	public static GameConnection instance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("GameConnection");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<GameConnection>();
		}
		return _instance;
	}

	public bool isBusy()
	{
		return _cmd != null;
	}

	/// <summary>Sends the game-server login directly (the same request as GameConnectionLoginCmd).</summary>
	public void gameLogin(int bypassId)
	{
		GameConnectionLoginCmd cmd = new GameConnectionLoginCmd();
		cmd._bypassId = bypassId;
		send(cmd);
	}

	/// <summary>The game server's address for the configured server, or null when there is none.</summary>
	public static string serverLink()
	{
		int id = (int)GameConfig.GameServerID;
		string[] links = GameConfig.GameConnectionLink;
		if (links != null && id >= 0 && id < links.Length)
		{
			return links[id];
		}
		return GameConfig.DefaultGameConnectionLink;
	}

	public void send(GameConnectionCmd cmd)
	{
		if (cmd == null)
		{
			return;
		}
		if (_cmd != null)
		{
			finish(cmd, ResultState.STATE_BUSY, null);
			return;
		}

		string link = serverLink();
		string token = LoginDialog.instance().token;
		if (cmd.requireLogin && string.IsNullOrEmpty(token))
		{
			finish(cmd, ResultState.STATE_LOGIN_REQUIRE, null);
			return;
		}
		if (string.IsNullOrEmpty(link))
		{
			Debug.Log("GameConnection: no game server configured for " + GameConfig.GameServerID);
			finish(cmd, ResultState.STATE_NETWORK_ERROR, null);
			return;
		}

		if (cmd is GameConnectionLoginCmd)
		{
			_bypassId = ((GameConnectionLoginCmd)cmd)._bypassId;
		}

		Dictionary<string, string> form = new Dictionary<string, string>();
		form["cmd"] = cmd.cmdName;
		form["token"] = token ?? string.Empty;
		form["bypassId"] = _bypassId.ToString();
		form["gameIdentifier"] = GameConfig.GameIdentifier;
		form["versionCode"] = GameConfig.VersionCode.ToString();
		cmd.addFields(form);

		_cmd = cmd;
		_cancel = new CancellationTokenSource();
		_requestWatch = System.Diagnostics.Stopwatch.StartNew();
		_request = post(link, form, _cancel.Token);
	}

	private static HttpClient httpClient()
	{
		if (_httpClient == null)
		{
			_httpClient = new HttpClient();
			_httpClient.Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT);
		}
		return _httpClient;
	}

	private static async Task<byte[]> post(string link, Dictionary<string, string> form, CancellationToken cancel)
	{
		using (FormUrlEncodedContent content = new FormUrlEncodedContent(form))
		using (HttpResponseMessage response = await httpClient().PostAsync(link, content, cancel).ConfigureAwait(false))
		{
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
		}
	}

	void Update()
	{
		if (_request == null)
		{
			return;
		}
		// A loopback answer normally arrives within this short wait, so it is handled in the frame
		// after the request was sent; a slow server lets frames go on until the timeout.
		try
		{
			_request.Wait(50);
		}
		catch (AggregateException)
		{
		}
		if (!_request.IsCompleted)
		{
			if (_requestWatch.Elapsed.TotalSeconds < REQUEST_TIMEOUT)
			{
				return;
			}
			_cancel.Cancel();
		}

		GameConnectionCmd cmd = _cmd;
		Task<byte[]> request = _request;
		_cmd = null;
		_request = null;
		_cancel = null;

		if (!request.IsCompleted || request.IsFaulted || request.IsCanceled)
		{
			Debug.Log("GameConnection: " + cmd.cmdName + " failed: " +
				(request.Exception != null ? request.Exception.GetBaseException().Message : "timeout"));
			finish(cmd, ResultState.STATE_NETWORK_ERROR, null);
			return;
		}

		Answer answer = parseAnswer(request.Result);
		if (answer == null)
		{
			Debug.Log("GameConnection: " + cmd.cmdName + ": unreadable answer");
			finish(cmd, ResultState.STATE_NETWORK_ERROR, null);
			return;
		}
		if (answer._statusCode == "-1" && cmd.requireLogin)
		{
			finish(cmd, ResultState.STATE_LOGIN_REQUIRE, answer);
			return;
		}
		if (Inventory.mainInstance != null)
		{
			Inventory.mainInstance.serverMsgFlag = answer._serverMsgFlag;
		}
		finish(cmd, ResultState.STATE_FINISHED, answer);
	}

	/// <summary>
	/// Reports a command's end: the result state (the status check sends no STATE_FINISHED, its answer is
	/// the game status), then the command's own answer event.
	/// </summary>
	private void finish(GameConnectionCmd cmd, ResultState state, Answer answer)
	{
		if (resultStateEvent != null && !(state == ResultState.STATE_FINISHED && cmd is GameConnectionInitCmd))
		{
			resultStateEvent(state);
		}
		_lastAnswer = answer;
		if (state == ResultState.STATE_FINISHED)
		{
			dispatch(cmd, answer);
		}
		GameConnectionEvent.onCmdDone(cmd, state, answer);
	}

	/// <summary>Raises this class's answer events; the action answers go through GameConnectionEvent.</summary>
	private void dispatch(GameConnectionCmd cmd, Answer answer)
	{
		bool result = answer._result;
		if (cmd is GameConnectionLoginCmd)
		{
			Dictionary<string, GameConnectionData> playerData = null;
			if (result)
			{
				playerData = new Dictionary<string, GameConnectionData>();
				playerData["playerInfo"] = toData<GameLoginPlayerInfoData>(field(answer._data, "playerInfo"));
				playerData["playerItem"] = toData<GameLoginPlayerItemData>(listSection(answer._data, "playerItem"));
				playerData["playerChar"] = toData<GameLoginPlayerCharData>(listSection(answer._data, "playerChar"));
				playerData["playerCharSupport"] = toData<GameLoginPlayerCharSupportData>(listSection(answer._data, "playerCharSupport"));
				playerData["playerStageProgress"] = toData<GameLoginPlayerStageProgressData>(listSection(answer._data, "playerStageProgress"));
				playerData["systemMessage"] = toData<GameSystemMessageData>(listSection(answer._data, "systemMessage", "msgList"));
			}
			if (gameLoginEvent != null)
			{
				gameLoginEvent(result, answer._statusCode, playerData);
			}
		}
		else if (cmd is GameGetDayLoginGiftListCmd)
		{
			if (getDayLoginGiftListEvent != null)
			{
				getDayLoginGiftListEvent(result, toData<GameDayLoginGiftListData>(listSection(answer._data, "list")));
			}
		}
		else if (cmd is GameGetPayDayLoginGiftListCmd)
		{
			if (getPayDayLoginGiftListEvent != null)
			{
				getPayDayLoginGiftListEvent(result, toData<GameDayLoginGiftListData>(listSection(answer._data, "list")));
			}
		}
		else if (cmd is GameGetVipLoginGiftListCmd)
		{
			if (getVipLoginGiftListEvent != null)
			{
				getVipLoginGiftListEvent(result, toData<GameDayLoginGiftListData>(listSection(answer._data, "list")));
			}
		}
		else if (cmd is GameLoadKeycodeProductListCmd)
		{
			if (loadKeycodeProductListEvent != null)
			{
				loadKeycodeProductListEvent(result, toData<GameKeycodeProductData>(listSection(answer._data, "list")));
			}
		}
		else if (cmd is GameLoadKeycodeListCmd)
		{
			if (loadKeycodeListEvent != null)
			{
				loadKeycodeListEvent(result, toData<GameKeycodeProductData>(listSection(answer._data, "list")));
			}
		}
		else if (cmd is GameLoadAllyBackingListCmd)
		{
			if (loadAllyBackingListEvent != null)
			{
				loadAllyBackingListEvent(result, toAllyDataList(answer._data));
			}
		}
	}

	// ------------------------------------------------------------------ answer decoding

	public static Answer parseAnswer(byte[] body)
	{
		if (body == null || body.Length == 0)
		{
			return null;
		}
		Hashtable envelope;
		try
		{
			envelope = PHPSerializer.UnSerialize(body, typeof(Hashtable)) as Hashtable;
		}
		catch (Exception e)
		{
			Debug.Log("GameConnection: " + e.Message);
			return null;
		}
		if (envelope == null || !envelope.ContainsKey("result"))
		{
			return null;
		}
		Answer answer = new Answer();
		answer._result = toBool(envelope["result"]);
		answer._statusCode = envelope["statusCode"] != null ? Convert.ToString(envelope["statusCode"], CultureInfo.InvariantCulture) : "0";
		answer._serverMsgFlag = envelope["serverMsgFlag"] != null ? (uint)toLong(envelope["serverMsgFlag"]) : 0;
		answer._data = envelope["data"];
		return answer;
	}

	/// <summary>A field of a PHP map (null when absent or when the value is no map).</summary>
	public static object field(object map, string key)
	{
		Hashtable table = map as Hashtable;
		return table != null ? table[key] : null;
	}

	/// <summary>A section holding a list, wrapped as {key: list} so that toData fills _dataList (or another list field).</summary>
	private static object listSection(object map, string key, string listField = "dataList")
	{
		Hashtable section = new Hashtable();
		object value = field(map, key);
		section[listField] = value != null ? value : new ArrayList();
		return section;
	}

	/// <summary>Every section of a PHP map as a GameConnectionData entry (rows of unknown shape become GameConnectionData).</summary>
	public static Dictionary<string, GameConnectionData> toDataList(object map)
	{
		Dictionary<string, GameConnectionData> list = new Dictionary<string, GameConnectionData>();
		Hashtable table = map as Hashtable;
		if (table != null)
		{
			foreach (DictionaryEntry entry in table)
			{
				string key = Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
				if (key == "versusMessage")
				{
					list[key] = toData<GameVersusMessageData>(listSection(table, key, "msgList"));
				}
				else if (key == "systemMessage")
				{
					list[key] = toData<GameSystemMessageData>(listSection(table, key, "msgList"));
				}
				else
				{
					list[key] = new GameConnectionData();
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The ally backing list: per player, "&lt;playerId&gt;" holds a playerInfo map (GameLoginPlayerInfoData) and
	/// "&lt;playerId&gt;" + GUIAllyStateHandler.CHAR_KEY_SUFFIX a list of character rows (GameLoginPlayerCharData).
	/// </summary>
	public static Dictionary<string, GameConnectionData> toAllyDataList(object map)
	{
		Dictionary<string, GameConnectionData> list = new Dictionary<string, GameConnectionData>();
		Hashtable table = map as Hashtable;
		if (table != null)
		{
			foreach (DictionaryEntry entry in table)
			{
				string key = Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
				if (key.EndsWith(GUIAllyStateHandler.CHAR_KEY_SUFFIX))
				{
					list[key] = toData<GameLoginPlayerCharData>(listSection(table, key));
				}
				else
				{
					list[key] = toData<GameLoginPlayerInfoData>(entry.Value);
				}
			}
		}
		return list;
	}

	public static T toData<T>(object value) where T : new()
	{
		return (T)toObject(value, typeof(T));
	}

	private static object toObject(object value, Type type)
	{
		object target = Activator.CreateInstance(type);
		Hashtable table = value as Hashtable;
		if (table == null)
		{
			return target;
		}
		foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			string key = f.Name.TrimStart('_');
			if (!table.ContainsKey(key))
			{
				continue;
			}
			object converted = convert(table[key], f.FieldType);
			if (converted != null || !f.FieldType.IsValueType)
			{
				f.SetValue(target, converted);
			}
		}
		return target;
	}

	private static object convert(object value, Type type)
	{
		if (value == null)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type == typeof(string))
		{
			if (value is bool) return (bool)value ? "1" : "0";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (type == typeof(int)) return (int)toLong(value);
		if (type == typeof(long)) return toLong(value);
		if (type == typeof(uint)) return (uint)toLong(value);
		if (type == typeof(float)) return (float)toDouble(value);
		if (type == typeof(double)) return toDouble(value);
		if (type == typeof(bool)) return toBool(value);
		if (type.IsEnum) return Enum.ToObject(type, toLong(value));
		IList items = rows(value);
		if (type.IsArray)
		{
			Type elementType = type.GetElementType();
			Array array = Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				array.SetValue(convert(items[i], elementType), i);
			}
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type elementType = type.GetGenericArguments()[0];
			IList list = (IList)Activator.CreateInstance(type);
			foreach (object item in items)
			{
				list.Add(convert(item, elementType));
			}
			return list;
		}
		if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
		{
			return toObject(value, type);
		}
		return null;
	}

	/// <summary>The rows of a PHP list (a map with numeric keys is taken in key order; anything else is no rows).</summary>
	private static IList rows(object value)
	{
		if (value is ArrayList)
		{
			return (ArrayList)value;
		}
		ArrayList list = new ArrayList();
		Hashtable table = value as Hashtable;
		if (table != null)
		{
			List<long> keys = new List<long>();
			foreach (object key in table.Keys)
			{
				long k;
				if (long.TryParse(Convert.ToString(key, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out k))
				{
					keys.Add(k);
				}
			}
			keys.Sort();
			foreach (long k in keys)
			{
				list.Add(table.ContainsKey((int)k) ? table[(int)k] : table[k.ToString(CultureInfo.InvariantCulture)]);
			}
		}
		return list;
	}

	public static long toLong(object value)
	{
		if (value == null) return 0;
		if (value is bool) return (bool)value ? 1 : 0;
		if (value is double) return (long)(double)value;
		long l;
		if (long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
		{
			return l;
		}
		double d;
		if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
		{
			return (long)d;
		}
		return 0;
	}

	public static double toDouble(object value)
	{
		if (value == null) return 0;
		if (value is bool) return (bool)value ? 1 : 0;
		double d;
		if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
		{
			return d;
		}
		return 0;
	}

	public static bool toBool(object value)
	{
		if (value == null) return false;
		if (value is bool) return (bool)value;
		if (value is string) return (string)value != "" && (string)value != "0";
		return toDouble(value) != 0;
	}
}
