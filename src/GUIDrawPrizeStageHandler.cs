using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Daily prize draw ("DrawPrize", main lobby btnDrawPrize): one draw a day
/// (OfflineManager.drawPrize: Inventory.dayDrawPrizeCount / lastDrawPrizeTime, reset by Inventory's
/// daily reset) from the prize table Resources/Offline/DrawPrize.txt; the prize is added to the
/// inventory and the count saved; a second draw that day is refused with a popup.
/// Groups: "drawPrizeA" (btnBack, btnDraw, drawCount, lastPrize), "drawPrizeList" (list: prize).
/// </summary>
public class GUIDrawPrizeStageHandler : GUIStateHandler
{
	public const int TEXT_DRAWS_LEFT = 270;
	public const int TEXT_LAST_PRIZE = 271;
	public const int POPUP_ALREADY_DRAWN = 253;
	public const int POPUP_NOT_AVAILABLE = 254;

	GUIMain.GUIComponentGroup _prizeListGroup;
	List<OfflineResourceLoader.DrawPrizeRow> _prizeRows = new List<OfflineResourceLoader.DrawPrizeRow>();
	OfflineResourceLoader.DrawPrizeRow _lastPrize;

	public override string getName()
	{
		return "DrawPrize";
	}

	public override void init()
	{
		_prizeListGroup = GUIMain.Instance.getGUIComponentGroup("drawPrizeList");
	}

	/// <summary>
	/// The prize of the last draw made on this screen, null before one.
	/// </summary>
	public OfflineResourceLoader.DrawPrizeRow LastPrize
	{
		get { return _lastPrize; }
	}

	public override void enterState(EnterStateParam param)
	{
		// A new day clears the count of the day before (Inventory's daily reset).
		Inventory.mainInstance.generateEnergy();
		_lastPrize = null;
		_prizeRows = OfflineManager.Instance.ResourceLoader.getDrawPrizeRows();
		if (_prizeListGroup != null && _prizeListGroup._listItemDetail != null)
		{
			_prizeListGroup._listItemDetail._curItemCount = _prizeRows.Count;
			GUIMain.Instance.fixScrollPos(_prizeListGroup, true);
		}
	}

	void draw()
	{
		OfflineResourceLoader.DrawPrizeRow prize;
		string status = OfflineManager.Instance.drawPrize(out prize);
		string tips;
		if (status == OfflineManager.STATUS_OK)
		{
			_lastPrize = prize;
			tips = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), GUIRenWuStateHandler.getRewardName(prize), prize._qty);
		}
		else if (status == OfflineManager.STATUS_CANNOT_CLAIM)
		{
			tips = TextResLang.get(GameConfig.TextResGroupEnum.Popup, POPUP_ALREADY_DRAWN);
		}
		else
		{
			tips = TextResLang.get(GameConfig.TextResGroupEnum.Popup, POPUP_NOT_AVAILABLE);
		}
		PopupInfo popup = PopupInfo.Create(null, "drawPrize", tips, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f, -1);
		GUIPopupStateHandler.Instance.addPopup(popup);
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawPrizeA")
		{
			if (component._name == "btnBack")
			{
				GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
				return true;
			}
			else if (component._name == "btnDraw")
			{
				draw();
				return true;
			}
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "drawPrizeA")
		{
			if (component._name == "drawCount")
			{
				int left = Mathf.Max(0, OfflineManager.DAY_DRAW_PRIZE_MAX - Inventory.mainInstance.dayDrawPrizeCount);
				GUI.Label(component._rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_DRAWS_LEFT), left), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "lastPrize")
			{
				if (_lastPrize != null)
				{
					GUI.Label(component._rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_LAST_PRIZE), GUIRenWuStateHandler.getRewardText(_lastPrize)), GUIMain._middleCenterLabel);
				}
				return true;
			}
		}
		else if (componentGroup._groupName == "drawPrizeList")
		{
			if (listItemIndex < 0 || listItemIndex >= _prizeRows.Count)
			{
				return true;
			}
			if (component._name == "prize")
			{
				// List components share one template rect; each row is shifted by its index.
				Rect rect = component._rect;
				rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
				rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
				GUI.Label(rect, GUIRenWuStateHandler.getRewardText(_prizeRows[listItemIndex]), GUIMain._middleLeftLabel);
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
