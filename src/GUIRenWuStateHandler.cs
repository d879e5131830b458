using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quests screen ("RenWu"): the achievement counters whose reward is not taken yet.
/// Groups: "renWuA" (btnBack), "renWuScrollList" (list: id, counter).
/// </summary>
public class GUIRenWuStateHandler : GUIStateHandler
{
	List<AchievementQuest> _questList = new List<AchievementQuest>();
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
		_questList.Clear();
		if (Inventory.mainInstance.achievementQuestArray != null)
		{
			foreach (AchievementQuest quest in Inventory.mainInstance.achievementQuestArray)
			{
				if (quest._gotReward == 0)
				{
					_questList.Add(quest);
				}
			}
			_questList.Sort();
		}
		if (_scrollGroup != null && _scrollGroup._listItemDetail != null)
		{
			_scrollGroup._listItemDetail._curItemCount = _questList.Count;
			GUIMain.Instance.fixScrollPos(_scrollGroup, true);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "renWuA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "renWuScrollList")
		{
			if (listItemIndex < 0 || listItemIndex >= _questList.Count)
			{
				return true;
			}
			AchievementQuest quest = _questList[listItemIndex];
			if (component._name == "id")
			{
				GUI.Label(component._rect, quest._id.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if (component._name == "counter")
			{
				GUI.Label(component._rect, quest._counter.ToString(), GUIMain._middleCenterNumLabel);
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
