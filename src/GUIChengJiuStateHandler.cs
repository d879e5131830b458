/*
 * Lists the characters and supporters held in the inventory's achievement array, one row per
 * record, with name, kind and obtained count. enterState takes the row count from that array and
 * fixes the scroll position. Rows are drawn on demand by onDummyDrawComponent, which reads the
 * same array again for each component. btnBack returns to the main screen.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Achievements screen ("ChengJiu", menu btnChengJiu, gift screen radChengJiu): the characters and
/// supporters the player has ever owned, as Inventory.achievementOwnCharSupporterArray holds them
/// (one record per type and info id, counted by OfflineManager.updateAchievementOwnCharSupporter,
/// ordered by _id: characters first, then supporters).
/// Groups: "chengJiuA" (btnBack), "chengJiuScrollList" (list: name, type, counter).
/// </summary>
public class GUIChengJiuStateHandler : GUIStateHandler
{
	/// <summary>
	/// Extra text id used as the format string for the counter label, filled with the record's
	/// _counter.
	/// </summary>
	public const int TEXT_OBTAINED = 265;

	GUIMain.GUIComponentGroup _scrollGroup;

	public override string getName()
	{
		return "ChengJiu";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("chengJiuScrollList");
	}

	/// <summary>
	/// Read from the inventory on every access. A null array gives zero rows and draws nothing.
	/// </summary>
	List<AchievementOwnCharSupporter> OwnList
	{
		get { return Inventory.mainInstance.achievementOwnCharSupporterArray; }
	}

	public override void enterState(EnterStateParam param)
	{
		if (_scrollGroup != null && _scrollGroup._listItemDetail != null)
		{
			// The row count is set only on entering, so records added while the screen is open
			// appear on the next entry.
			_scrollGroup._listItemDetail._curItemCount = OwnList != null ? OwnList.Count : 0;
			GUIMain.Instance.fixScrollPos(_scrollGroup, true);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "chengJiuA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	/// <summary>
	/// Looks up the info resource for the record's type and returns its nickname text. An unknown
	/// type or a missing info falls back to the id as digits, e.g. id 1203 shows "1203".
	/// </summary>
	static string getOwnName(AchievementOwnCharSupporter own)
	{
		Inventory inventory = Inventory.mainInstance;
		if (own._type == OfflineManager.OWN_TYPE_CHAR)
		{
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(own._charInfoId);
			if (charInfo != null)
			{
				return TextResLang.get(GameConfig.TextResGroupEnum.Char, charInfo.charNickNameId);
			}
		}
		else if (own._type == OfflineManager.OWN_TYPE_SUPPORTER)
		{
			SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(own._charInfoId);
			if (supporterInfo != null)
			{
				// Supporter nicknames are read from the Char text group as well.
				return TextResLang.get(GameConfig.TextResGroupEnum.Char, supporterInfo.charNickNameId);
			}
		}
		return own._charInfoId.ToString();
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "chengJiuScrollList")
		{
			if (OwnList == null || listItemIndex < 0 || listItemIndex >= OwnList.Count)
			{
				// An out-of-range row is reported as handled without drawing anything, so the base
				// handler never sees it.
				return true;
			}
			// List components share one template rect; each row is shifted by its index.
			Rect rect = component._rect;
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

			AchievementOwnCharSupporter own = OwnList[listItemIndex];
			if (component._name == "name")
			{
				GUI.Label(rect, getOwnName(own), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "type")
			{
				// Attribute 20 "Character", 70 "Supporter"
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, own._type == OfflineManager.OWN_TYPE_SUPPORTER ? 70 : 20), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "counter")
			{
				GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_OBTAINED), own._counter), GUIMain._middleLeftLabel);
				return true;
			}
		}
		// Components of other groups, and unmatched names, fall through to the base handler.
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
