using UnityEngine;

/// <summary>
/// Ticket screen ("DrawTicket", reached from the main screen's btnTicket, hidden while GameConfig.DISABLE_WEB_LINK). Holds only its back button; the ticket draw itself is not in the game's data.
/// Group: "drawTicketA" (btnBack).
/// </summary>
public class GUIDrawTicketStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "DrawTicket";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawTicketA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}
}
