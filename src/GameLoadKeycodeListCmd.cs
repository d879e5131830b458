/// <summary>
/// Loads the player's used keycodes; answer: GameConnection.loadKeycodeListEvent.
/// </summary>
public class GameLoadKeycodeListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "loadKeycodeList"; }
	}
}
