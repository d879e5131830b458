using UnityEngine;

/// <summary>
/// Ranking screen ("PaiHang", menu btnPaiHang): the player's own ranking scores as the game keeps
/// them (Inventory.rankingScoreArray, one row per RankingScoreEnum value, kept by
/// Inventory.updateRankingScore: the team screen reports the team's total power, the survival
/// result the kills and the survival score). Offline there is no list of other players.
/// Groups: "paiHangA" (btnBack, playerName), "paiHangScrollList" (list: name, score); row names
/// are Extra texts TEXT_SCORE_NAME_BASE + score index.
/// </summary>
public class GUIPaiHangStateHandler : GUIStateHandler
{
	public const int TEXT_SCORE_NAME_BASE = 210;

	GUIMain.GUIComponentGroup _scrollGroup;

	public override string getName()
	{
		return "PaiHang";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("paiHangScrollList");
	}

	public override void enterState(EnterStateParam param)
	{
		if (_scrollGroup != null && _scrollGroup._listItemDetail != null)
		{
			_scrollGroup._listItemDetail._curItemCount = Inventory.mainInstance.rankingScoreArray != null ? Inventory.mainInstance.rankingScoreArray.Count : 0;
			GUIMain.Instance.fixScrollPos(_scrollGroup, true);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "paiHangA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "paiHangA" && component._name == "playerName")
		{
			GUI.Label(component._rect, Inventory.mainInstance.playerName, GUIMain._middleLeftLabel);
			return true;
		}
		if (componentGroup._groupName == "paiHangScrollList")
		{
			if (Inventory.mainInstance.rankingScoreArray == null || listItemIndex < 0 || listItemIndex >= Inventory.mainInstance.rankingScoreArray.Count)
			{
				return true;
			}
			// List components share one template rect; each row is shifted by its index.
			Rect rect = component._rect;
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			if (component._name == "name")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_SCORE_NAME_BASE + listItemIndex), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "score")
			{
				GUI.Label(rect, Inventory.mainInstance.rankingScoreArray[listItemIndex].ToString(), GUIMain._middleRightNumLabel);
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
