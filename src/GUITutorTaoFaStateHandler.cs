/// <summary>
/// Adds nothing to GUITutorBaseHandler; the constructor is empty.
/// </summary>
public class GUITutorTaoFaStateHandler : GUITutorBaseHandler
{
	public GUITutorTaoFaStateHandler()
	{
	}
}
