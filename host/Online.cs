namespace Host
{
	// --online URL: the game runs online against the stand-in server at URL (stubs/GameServer), which serves
	// the account server under URL/account/ and the game-logic server under URL/gamelogic/. Every server
	// link of GameConfig points there, so no address the code names is ever called. Without URL the game
	// keeps (or gets back, when one process runs several games) the shipped offline mode.
	public partial class Runner
	{
		static GameConfig.ServerID offlineServerId = GameConfig.GameServerID;
		static bool offlineMode = GameConfig.OnlineMode;

		partial void SetOnline(string url)
		{
			// Offline, the links still point at this machine (the README's server port), so a debug scene's
			// button never reaches an address the code names.
			string baseUrl = url == null ? "http://127.0.0.1:8123/" : url.EndsWith("/") ? url : url + "/";
			string login = baseUrl + "account/";
			string game = baseUrl + "gamelogic/";
			GameConfig.OnlineMode = url != null || offlineMode;
			GameConfig.GameServerID = url != null ? GameConfig.ServerID.DEMO_SERVER : offlineServerId;
			GameConfig.DefaultLoginLink = login;
			GameConfig.DefaultGameConnectionLink = game;
			GameConfig.DEBUG_LOCAL_LOGIN = login;
			GameConfig.DEBUG_LOCAL_GAMECONNECTION = game;
			for (int i = 0; i < GameConfig.LoginLink.Length; i++)
			{
				GameConfig.LoginLink[i] = login;
			}
			for (int i = 0; i < GameConfig.GameConnectionLink.Length; i++)
			{
				GameConfig.GameConnectionLink[i] = game;
			}
		}
	}
}
