/// <summary>
/// Answer to a login-gift claim: the day that was claimed.
/// </summary>
public class GameDayLoginGiftData : GameConnectionData
{
	public class Data
	{
		public int _day;
	}

	public GameDayLoginGiftData.Data _data = new GameDayLoginGiftData.Data();
}
