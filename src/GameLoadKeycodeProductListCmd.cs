/// <summary>
/// Loads what the keycodes grant; answer: GameConnection.loadKeycodeProductListEvent.
/// </summary>
public class GameLoadKeycodeProductListCmd : GameConnectionCmd
{
	public override string cmdName
	{
		get { return "loadKeycodeProductList"; }
	}
}
