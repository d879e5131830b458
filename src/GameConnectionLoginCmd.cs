using System.Collections.Generic;

/// <summary>
/// Logs the signed-in account into the game server (bypass = server zone); answer: GameConnection.gameLoginEvent with the player's data.
/// </summary>
public class GameConnectionLoginCmd : GameConnectionCmd
{
	public int _bypassId;

	public override string cmdName
	{
		get { return "login"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["bypassId"] = _bypassId.ToString();
	}
}
