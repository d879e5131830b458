/// <summary>
/// Loads the VIP login gift list; answer: GameConnection.getVipLoginGiftListEvent.
/// </summary>
public class GameGetVipLoginGiftListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "getVipLoginGiftList"; }
	}
}
