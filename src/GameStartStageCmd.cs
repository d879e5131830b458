using System.Collections.Generic;

/// <summary>
/// Starts a stage ("0" = no backing player); answer: GameConnectionEvent.startStageEvent.
/// </summary>
public class GameStartStageCmd : GameConnectionCmd
{
	public int _stageInfoId;
	public string _backingPlayerId;

	public override string cmdName
	{
		get { return "startStage"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["stageInfoId"] = _stageInfoId.ToString();
		form["backingPlayerId"] = _backingPlayerId ?? "0";
	}
}
