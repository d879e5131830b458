/// <summary>
/// Adds nothing to GUITutorBaseHandler; the constructor is empty.
/// </summary>
public class GUITutorBuyItemmallStateHandler : GUITutorBaseHandler
{
	public GUITutorBuyItemmallStateHandler()
	{
	}
}
