/// <summary>
/// Loads the paid 7-day login gift list; answer: GameConnection.getPayDayLoginGiftListEvent.
/// </summary>
public class GameGetPayDayLoginGiftListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "getPayDayLoginGiftList"; }
	}
}
