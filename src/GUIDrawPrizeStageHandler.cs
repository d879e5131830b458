using UnityEngine;

/// <summary>
/// Prize-draw screen ("DrawPrize", reached from the main screen's btnDrawPrize). Holds only its back button; no prize table exists in the game's data.
/// Group: "drawPrizeA" (btnBack).
/// </summary>
public class GUIDrawPrizeStageHandler : GUIStateHandler
{
	public override string getName()
	{
		return "DrawPrize";
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawPrizeA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}
}
