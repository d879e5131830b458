using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Achievements screen ("ChengJiu"): lists the player's achievement counters
/// (Inventory.achievementQuestArray). Groups: "chengJiuA" (btnBack), "chengJiuScrollList"
/// (list: id, counter, state).
/// </summary>
public class GUIChengJiuStateHandler : GUIStateHandler
{
	List<AchievementQuest> _questList = new List<AchievementQuest>();
	GUIMain.GUIComponentGroup _scrollGroup;

	public override string getName()
	{
		return "ChengJiu";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("chengJiuScrollList");
	}

	public override void enterState(EnterStateParam param)
	{
		_questList.Clear();
		if (Inventory.mainInstance.achievementQuestArray != null)
		{
			_questList.AddRange(Inventory.mainInstance.achievementQuestArray);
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
		if (componentGroup._groupName == "chengJiuA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "chengJiuScrollList")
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
			else if (component._name == "state")
			{
				if (quest._gotReward > 0 && component._texture2DList != null && component._texture2DList.Length > 0)
				{
					GUI.DrawTexture(component._rect, component._texture2DList[0]);
				}
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
