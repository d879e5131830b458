/// <summary>
/// Loads the 7-day login gift list; answer: GameConnection.getDayLoginGiftListEvent.
/// </summary>
public class GameGetDayLoginGiftListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "getDayLoginGiftList"; }
	}
}
