using System.Collections.Generic;

/// <summary>
/// Claims the paid day login gift of _day (claimed count + 1); answer: GameConnectionEvent.getPayDayLoginGiftEvent.
/// </summary>
public class GameGetPayDayLoginGiftCmd : GameConnectionCmd
{
	public int _day;

	public override string cmdName
	{
		get { return "getPayDayLoginGift"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["day"] = _day.ToString();
	}
}
