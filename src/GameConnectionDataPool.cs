/// <summary>
/// Keeps the last messages the game server sent (system announcements from the login answer,
/// versus messages from the message-flag answer) for the screens that show them. Exists offline
/// too, empty.
/// </summary>
public class GameConnectionDataPool
{
	private static GameConnectionDataPool _instance;

	public static GameConnectionDataPool Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameConnectionDataPool();
			}
			return _instance;
		}
	}

	public GameSystemMessageData _systemMessageData;
	public GameVersusMessageData _versusMessageData;
}
