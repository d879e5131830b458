using UnityEngine;

/// <summary>
/// Ticket screen ("DrawTicket", main lobby btnTicket). Its only caller is GUIMainStateHandler, whose
/// init hides btnTicket when GameConfig.DISABLE_WEB_LINK and then always ("temporarily hide the
/// ticket button"), so the lobby does not reach this screen in play. The ticket is the draw-egg
/// ticket (item GameConfig.DrawEggTicketItemInfoId, "draws one egg for free"), whose one use is the
/// egg draw's ticket button (GUIDrawEggStateHandler.btnUseDrawEggTicket): the screen shows how many
/// tickets the player holds and btnUseTicket opens the egg draw to use them.
/// Group: "drawTicketA" (btnBack, ticketCount, btnUseTicket).
/// </summary>
public class GUIDrawTicketStateHandler : GUIStateHandler
{
	public const int TEXT_TICKET_COUNT = 275;

	public override string getName()
	{
		return "DrawTicket";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawTicketA")
		{
			if (component._name == "btnBack")
			{
				GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
				return true;
			}
			else if (component._name == "btnUseTicket")
			{
				GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIDrawEggStateHandler>(gameObject));
				return true;
			}
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawTicketA" && component._name == "ticketCount")
		{
			GUI.Label(component._rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_TICKET_COUNT),
				Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId)), GUIMain._middleLeftLabel);
			return true;
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
