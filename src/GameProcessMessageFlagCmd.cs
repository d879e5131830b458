using System.Collections.Generic;

/// <summary>
/// Loads the messages the server flagged (_loadDefault 1 on the first visit); answer: GameConnectionEvent.processMessageFlagEvent.
/// </summary>
public class GameProcessMessageFlagCmd : GameConnectionCmd
{
	public int _loadDefault;

	public override string cmdName
	{
		get { return "processMessageFlag"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["loadDefault"] = _loadDefault.ToString();
	}
}
