using System.Collections.Generic;

/// <summary>
/// Claims the day login gift of _day (claimed count + 1); answer: GameConnectionEvent.getDayLoginGiftEvent.
/// </summary>
public class GameGetDayLoginGiftCmd : GameConnectionCmd
{
	public int _day;

	public override string cmdName
	{
		get { return "getDayLoginGift"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["day"] = _day.ToString();
	}
}
