using System.Collections.Generic;

/// <summary>
/// Claims the VIP login gift of _day (claimed count + 1); answer: GameConnectionEvent.getVipLoginGiftEvent.
/// </summary>
public class GameGetVipLoginGiftCmd : GameConnectionCmd
{
	public int _day;

	public override string cmdName
	{
		get { return "getVipLoginGift"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["day"] = _day.ToString();
	}
}
