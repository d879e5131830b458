/// <summary>
/// Loads the players who can back the next stage; answer: GameConnection.loadAllyBackingListEvent.
/// </summary>
public class GameLoadAllyBackingListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "loadAllyBackingList"; }
	}
}
