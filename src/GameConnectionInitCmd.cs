using System.Collections.Generic;

/// <summary>
/// Checks the game status for this game and version (maintenance, new version required, ...);
/// answer: GameConnectionEvent.checkGameStatusEvent. Needs no login.
/// </summary>
public class GameConnectionInitCmd : GameConnectionCmd
{
	public string _gameIdentifier;
	public int _gameVersionCode;

	public override string cmdName
	{
		get { return "init"; }
	}

	public override bool requireLogin
	{
		get { return false; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["gameIdentifier"] = _gameIdentifier ?? GameConfig.GameIdentifier;
		form["versionCode"] = _gameVersionCode.ToString();
	}
}
