// Stand-in for the platform game-center plug-in (see README): achievements, play points and leaderboards
// kept in memory for this device while the program runs. Commands need a signed-in account (the LoginDialog
// session), else STATE_LOGIN_REQUIRE. Nothing is bought through it, so the purchase points stay 0.
using System;
using System.Collections.Generic;

public class GameCenter
{
	public enum ResultState
	{
		STATE_LOGIN_REQUIRE,
		STATE_BUSY,
		STATE_NETWORK_ERROR,
		STATE_FINISHED,
	}

	public class AchievementInfo
	{
		public string _name;
	}

	public class LeaderboardInfo
	{
		public string _name;
	}

	public delegate void OnResultStateDelegate(GameCenter.ResultState state);
	public delegate void OnReportAchievementDelegate(bool result, float percentage);
	public delegate void OnReportPlayPointDelegate(bool result, int point);
	public delegate void OnResultDelegate(bool result);
	public delegate void OnReportLeaderboardDelegate(string leaderboardIdentifier, bool result, int value);
	public delegate void OnLoadPlayerLeaderboardListDelegate(string leaderboardIdentifier, bool result);
	public delegate void OnGetGamePointDelegate(bool result, int purchasePoint, int playPoint);

	public static event OnResultStateDelegate resultStateEvent;
	public static event OnReportAchievementDelegate reportAchievementEvent;
	public static event OnReportPlayPointDelegate reportPlayPointEvent;
	public static event OnResultDelegate loadAchievementListEvent;
	public static event OnReportLeaderboardDelegate reportLeaderboardEvent;
	public static event OnResultDelegate loadPlayerAchievementListEvent;
	public static event OnResultDelegate loadLeaderboardListEvent;
	public static event OnLoadPlayerLeaderboardListDelegate loadPlayerLeaderboardListEvent;
	public static event OnGetGamePointDelegate getGamePointEvent;

	public Dictionary<string, GameCenter.AchievementInfo> _achievementList = new Dictionary<string, GameCenter.AchievementInfo>();
	public Dictionary<string, float> _playerAchievementList = new Dictionary<string, float>();
	public Dictionary<string, GameCenter.LeaderboardInfo> _leaderboardList = new Dictionary<string, GameCenter.LeaderboardInfo>();
	public Dictionary<string, long> _playerLeaderboardList = new Dictionary<string, long>();

	private static GameCenter _instance;

	private string _gameIdentifier;
	private bool _busy;
	// per player: achievement id -> percent, leaderboard id -> best score, play point type -> points
	private readonly Dictionary<string, Dictionary<string, float>> _achievements = new Dictionary<string, Dictionary<string, float>>();
	private readonly Dictionary<string, Dictionary<string, long>> _scores = new Dictionary<string, Dictionary<string, long>>();
	private readonly Dictionary<string, Dictionary<string, int>> _playPoints = new Dictionary<string, Dictionary<string, int>>();

	public static GameCenter instance()
	{
		if (_instance == null)
		{
			_instance = new GameCenter();
		}
		return _instance;
	}

	public bool isBusy()
	{
		return _busy;
	}

	private static string player()
	{
		LoginDialog dialog = LoginDialog.instance();
		if (string.IsNullOrEmpty(dialog.token))
		{
			return null;
		}
		return string.IsNullOrEmpty(dialog.username) ? "player" : dialog.username;
	}

	private static TValue entry<TValue>(Dictionary<string, TValue> table, string key) where TValue : new()
	{
		TValue value;
		if (!table.TryGetValue(key, out value))
		{
			value = new TValue();
			table[key] = value;
		}
		return value;
	}

	private static void state(ResultState s)
	{
		if (resultStateEvent != null)
		{
			resultStateEvent(s);
		}
	}

	/// <summary>Runs a command: its result state first, then its own event.</summary>
	public void excute(GameCenterCmd cmd)
	{
		if (_busy)
		{
			state(ResultState.STATE_BUSY);
			return;
		}
		_busy = true;
		try
		{
			if (cmd is GameCenterInitCmd)
			{
				_gameIdentifier = ((GameCenterInitCmd)cmd)._gameIdentifier;
				state(ResultState.STATE_FINISHED);
				return;
			}
			string name = player();
			if (name == null || _gameIdentifier == null)
			{
				state(ResultState.STATE_LOGIN_REQUIRE);
				return;
			}
			string key = _gameIdentifier + "\n" + name;

			if (cmd is GameCenterReportAchievementCmd)
			{
				GameCenterReportAchievementCmd c = (GameCenterReportAchievementCmd)cmd;
				bool ok = !string.IsNullOrEmpty(c._achievementIdentifier) && !float.IsNaN(c._percentage);
				float percent = Math.Max(0f, Math.Min(100f, c._percentage));
				if (ok)
				{
					Dictionary<string, float> mine = entry(_achievements, key);
					float old;
					mine[c._achievementIdentifier] = mine.TryGetValue(c._achievementIdentifier, out old) ? Math.Max(old, percent) : percent;
				}
				state(ResultState.STATE_FINISHED);
				if (reportAchievementEvent != null) reportAchievementEvent(ok, percent);
			}
			else if (cmd is GameCenterLoadAchievementListCmd)
			{
				_achievementList = new Dictionary<string, AchievementInfo>();
				foreach (KeyValuePair<string, Dictionary<string, float>> p in _achievements)
				{
					if (!p.Key.StartsWith(_gameIdentifier + "\n")) continue;
					foreach (string id in p.Value.Keys)
					{
						AchievementInfo info = new AchievementInfo();
						info._name = id;
						_achievementList[id] = info;
					}
				}
				state(ResultState.STATE_FINISHED);
				if (loadAchievementListEvent != null) loadAchievementListEvent(true);
			}
			else if (cmd is GameCenterLoadPlayerAchievementListCmd)
			{
				_playerAchievementList = new Dictionary<string, float>(entry(_achievements, key));
				state(ResultState.STATE_FINISHED);
				if (loadPlayerAchievementListEvent != null) loadPlayerAchievementListEvent(true);
			}
			else if (cmd is GameCenterReportPlayPointCmd)
			{
				GameCenterReportPlayPointCmd c = (GameCenterReportPlayPointCmd)cmd;
				bool ok = !string.IsNullOrEmpty(c._playPointType) && c._point >= 0;
				if (ok)
				{
					Dictionary<string, int> mine = entry(_playPoints, key);
					int old;
					mine.TryGetValue(c._playPointType, out old);
					mine[c._playPointType] = old + c._point;
				}
				state(ResultState.STATE_FINISHED);
				if (reportPlayPointEvent != null) reportPlayPointEvent(ok, c._point);
			}
			else if (cmd is GameCenterGetGamePointCmd)
			{
				int playPoint = 0;
				foreach (int p in entry(_playPoints, key).Values) playPoint += p;
				state(ResultState.STATE_FINISHED);
				if (getGamePointEvent != null) getGamePointEvent(true, 0, playPoint);
			}
			else if (cmd is GameCenterLoadLeaderboardListCmd)
			{
				_leaderboardList = new Dictionary<string, LeaderboardInfo>();
				foreach (KeyValuePair<string, Dictionary<string, long>> p in _scores)
				{
					if (!p.Key.StartsWith(_gameIdentifier + "\n")) continue;
					foreach (string id in p.Value.Keys)
					{
						LeaderboardInfo info = new LeaderboardInfo();
						info._name = id;
						_leaderboardList[id] = info;
					}
				}
				state(ResultState.STATE_FINISHED);
				if (loadLeaderboardListEvent != null) loadLeaderboardListEvent(true);
			}
			else if (cmd is GameCenterLoadPlayerLeaderboardListCmd)
			{
				string board = ((GameCenterLoadPlayerLeaderboardListCmd)cmd)._leaderboardIdentifier;
				_playerLeaderboardList = new Dictionary<string, long>();
				foreach (KeyValuePair<string, Dictionary<string, long>> p in _scores)
				{
					if (!p.Key.StartsWith(_gameIdentifier + "\n")) continue;
					long score;
					if (board != null && p.Value.TryGetValue(board, out score))
					{
						_playerLeaderboardList[p.Key.Substring(_gameIdentifier.Length + 1)] = score;
					}
				}
				state(ResultState.STATE_FINISHED);
				if (loadPlayerLeaderboardListEvent != null) loadPlayerLeaderboardListEvent(board, board != null);
			}
			else if (cmd is GameCenterReportLeaderboardCmd)
			{
				GameCenterReportLeaderboardCmd c = (GameCenterReportLeaderboardCmd)cmd;
				bool ok = !string.IsNullOrEmpty(c._leaderboardIdentifier);
				if (ok)
				{
					Dictionary<string, long> mine = entry(_scores, key);
					long old;
					mine[c._leaderboardIdentifier] = mine.TryGetValue(c._leaderboardIdentifier, out old) ? Math.Max(old, c._value) : c._value;
				}
				state(ResultState.STATE_FINISHED);
				if (reportLeaderboardEvent != null) reportLeaderboardEvent(c._leaderboardIdentifier, ok, (int)c._value);
			}
			else
			{
				state(ResultState.STATE_NETWORK_ERROR);
			}
		}
		finally
		{
			_busy = false;
		}
	}
}
