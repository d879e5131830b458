/*
 * Lists every quest row loaded at enterState and, for each row, draws its text, the player's
 * capped progress, its reward and a state, looking up the player's record by quest id on every
 * draw. A quest's text id is chosen by the quest type's position in QUEST_TYPES. btnGet asks
 * OfflineManager to pay out the row's reward and shows a popup whose text depends on the returned
 * status.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quests screen ("RenWu", menu btnRenWu): every quest of the quest table
/// (OfflineResourceLoader.getAchievementQuestRows, Resources/Offline/AchievementQuest.txt) with the
/// player's progress from Inventory.achievementQuestArray (kept up by
/// OfflineManager.updateAchievementQuest) and its reward; a finished quest's reward is claimed
/// once with the row's btnGet (OfflineManager.getAchievementQuestReward).
/// Groups: "renWuA" (btnBack), "renWuScrollList" (list: id = quest text, counter = progress,
/// reward, state, btnGet).
/// </summary>
public class GUIRenWuStateHandler : GUIStateHandler
{
	/// <summary>
	/// Extra text of a quest type: TEXT_QUEST_BASE + its index in QUEST_TYPES ({0} target, {1} param).
	/// </summary>
	public const int TEXT_QUEST_BASE = 250;
	/// <summary>
	/// These are Extra text ids; the POPUP_ constants are Popup text ids, so a shared number such
	/// as 250 names different texts in the two groups.
	/// </summary>
	public const int TEXT_PROGRESS = 260;
	public const int TEXT_REWARD = 261;
	public const int TEXT_STATE_IN_PROGRESS = 262;
	public const int TEXT_STATE_DONE = 263;
	public const int TEXT_STATE_CLAIMED = 264;
	public const int POPUP_NOT_FINISHED = 250;
	public const int POPUP_ALREADY_CLAIMED = 251;

	/// <summary>
	/// Order matters: a type's index is added to TEXT_QUEST_BASE, so "COMBO_GE" at index 4 uses
	/// text 254, and reordering the array changes the text of every later type.
	/// </summary>
	static readonly string[] QUEST_TYPES = {
		"LEVEL_CHAR_GE", "KING_LEVEL_GE", "QUALITY_CHAR_GE", "FINISH_STAGE", "COMBO_GE",
		"SURVIVAL_STAGE_WAVE_GE", "LEVEL_EQUIP_GE", "EMBED_EQUIP_GE", "RANK_GE" };

	List<OfflineResourceLoader.AchievementQuestRow> _questRows = new List<OfflineResourceLoader.AchievementQuestRow>();
	GUIMain.GUIComponentGroup _scrollGroup;

	public override string getName()
	{
		return "RenWu";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("renWuScrollList");
	}

	public override void enterState(EnterStateParam param)
	{
		// Reloaded on every entry; the row count sets the scroll list's length.
		_questRows = OfflineManager.Instance.ResourceLoader.getAchievementQuestRows();
		if (_scrollGroup != null && _scrollGroup._listItemDetail != null)
		{
			_scrollGroup._listItemDetail._curItemCount = _questRows.Count;
			GUIMain.Instance.fixScrollPos(_scrollGroup, true);
		}
	}

	/// <summary>
	/// The quests listed, in table (id) order.
	/// </summary>
	public List<OfflineResourceLoader.AchievementQuestRow> QuestRows
	{
		get { return _questRows; }
	}

	/// <summary>
	/// The player's record of a quest, or null while nothing was counted for it.
	/// </summary>
	public static AchievementQuest findQuest(int id)
	{
		// Linear search by id; returns null when the array is null or holds no record with that
		// id, and callers then count the progress as 0.
		List<AchievementQuest> list = Inventory.mainInstance.achievementQuestArray;
		if (list != null)
		{
			foreach (AchievementQuest quest in list)
			{
				if (quest._id == id)
				{
					return quest;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The display name of a reward (resource name, item or character name).
	/// </summary>
	public static string getRewardName(OfflineResourceLoader.RewardRow row)
	{
		Inventory inventory = Inventory.mainInstance;
		// Plain resources map to fixed Attribute texts; item, char and supporter look up their
		// info by _itemOrCharInfoId, and an unknown type or missing info falls back to the raw
		// _resourceType string.
		switch (row._resourceType)
		{
		case "cash":
			return TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8);
		case "goldcoin":
			return TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);
		case "fame":
			return TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 4);
		case "exp":
			return TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7);
		case "item":
		{
			InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(row._itemOrCharInfoId);
			return itemInfo != null ? TextResLang.get(GameConfig.TextResGroupEnum.Item, itemInfo.itemNameId) : row._resourceType;
		}
		case "char":
		{
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(row._itemOrCharInfoId);
			return charInfo != null ? TextResLang.get(GameConfig.TextResGroupEnum.Char, charInfo.charNickNameId) : row._resourceType;
		}
		case "supporter":
		{
			SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(row._itemOrCharInfoId);
			return supporterInfo != null ? TextResLang.get(GameConfig.TextResGroupEnum.Char, supporterInfo.charNickNameId) : row._resourceType;
		}
		}
		return row._resourceType;
	}

	/// <summary>
	/// "name xqty" of a reward.
	/// </summary>
	public static string getRewardText(OfflineResourceLoader.RewardRow row)
	{
		return string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_REWARD), getRewardName(row), row._qty);
	}

	static string getQuestText(OfflineResourceLoader.AchievementQuestRow row)
	{
		// A type not in QUEST_TYPES is shown as its raw type string.
		int typeIndex = System.Array.IndexOf(QUEST_TYPES, row._questType);
		if (typeIndex < 0)
		{
			return row._questType;
		}
		string param = row._param.ToString();
		// Only FINISH_STAGE turns its param into a stage name; for other types, or a stage not
		// found, {1} is the param number. Example: FINISH_STAGE with target 1 and param 5 uses
		// text 253 with {0} = 1 and {1} = the name of stage 5.
		if (row._questType == "FINISH_STAGE")
		{
			StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(row._param);
			if (stageInfo != null)
			{
				param = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageInfo.stageNameId);
			}
		}
		return string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_QUEST_BASE + typeIndex), row._target, param);
	}

	void claimReward(int listItemIndex)
	{
		// Indices outside the loaded rows are ignored.
		if (listItemIndex < 0 || listItemIndex >= _questRows.Count)
		{
			return;
		}
		OfflineResourceLoader.AchievementQuestRow row = _questRows[listItemIndex];
		string status = OfflineManager.Instance.getAchievementQuestReward(row._id);
		string tips;
		if (status == OfflineManager.STATUS_OK)
		{
			tips = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), getRewardName(row), row._qty);
		}
		else if (status == OfflineManager.STATUS_CANNOT_CLAIM)
		{
			// This status covers both an unfinished and an already claimed quest; the player's
			// record tells them apart by _gotReward. Any other status shows the general failure
			// text 108.
			AchievementQuest quest = findQuest(row._id);
			tips = TextResLang.get(GameConfig.TextResGroupEnum.Popup, quest != null && quest._gotReward != 0 ? POPUP_ALREADY_CLAIMED : POPUP_NOT_FINISHED);
		}
		else
		{
			tips = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 108);
		}
		PopupInfo popup = PopupInfo.Create(null, "renWuReward", tips, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f, -1);
		GUIPopupStateHandler.Instance.addPopup(popup);
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "renWuA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		if (componentGroup._groupName == "renWuScrollList" && component._name == "btnGet")
		{
			claimReward(listItemIndex);
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "renWuScrollList")
		{
			// Rows outside the loaded quests return true so nothing else draws them.
			if (listItemIndex < 0 || listItemIndex >= _questRows.Count)
			{
				return true;
			}
			// List components share one template rect; each row is shifted by its index.
			Rect rect = component._rect;
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

			OfflineResourceLoader.AchievementQuestRow row = _questRows[listItemIndex];
			AchievementQuest quest = findQuest(row._id);
			// No record yet counts as progress 0.
			int counter = quest != null ? quest._counter : 0;
			if (component._name == "id")
			{
				GUI.Label(rect, getQuestText(row), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "counter")
			{
				// Progress is capped at the target, so a counter of 12 with target 10 shows 10 of
				// 10.
				GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_PROGRESS), Mathf.Min(counter, row._target), row._target), GUIMain._middleCenterNumLabel);
				return true;
			}
			else if (component._name == "reward")
			{
				GUI.Label(rect, getRewardText(row), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "state")
			{
				// Claimed wins over done: a nonzero _gotReward shows the claimed text whatever the
				// counter; otherwise counter >= target shows done.
				int textId = quest != null && quest._gotReward != 0 ? TEXT_STATE_CLAIMED
					: counter >= row._target ? TEXT_STATE_DONE : TEXT_STATE_IN_PROGRESS;
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, textId), GUIMain._middleCenterLabel);
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
