using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Warehouse screen ("CangKu"): the player's cards by tab, two cards a row. The enter parameter
/// (EnterStateFilterQiangFaParam) picks the tab (_stringParam: btnWuJiang characters, btnJunShi
/// supporters, btnWuQi equipment, btnJunXu battle supplies, btnBaoZhu gems) and what picking a card
/// does:
///   _isFilterZhuangBei  equip for the team screen (_equipType "btnEq" = equip the item on
///                       _selectedItemCharSupporterInfo, "btnChangeChar0-3" = put the card in that
///                       team slot, "btnItem1-3" = battle item slot, food only), then back to BuZheng;
///   _isFilterUpLevel    open QiangFa "UpLevel" with the card;
///   _isFilterXiangQian  open QiangFa "XiangQian" with the card;
///   _isFilterBaoZhu     the gem goes back to QiangFa "XiangQian" of _selectedItemCharSupporterInfo;
///   none                show the card popup.
/// A character or supporter already in the team, or an item a team member already wears, cannot be
/// picked again (Inventory.isBattleCharUniqueId / isBattleSupporterUniqueId / isItemEquiped): the
/// press is ignored. btnSort opens the sort popup (GUIPopupSortStateHandler) for the tab's kind of
/// cards; its OK replaces the list with the filtered and sorted one, Cancel keeps the list.
/// Groups: "cangKuA" (btnWuJiang, btnJunShi, btnWuQi, btnJunXu, btnBaoZhu, btnSort, btnBack, count),
/// "cangKuScrollList" (list, one row = two cards, the second _item2DeltaX to the right: icon,
/// name, level, btnEquip - all drawn here, btnEquip presses go through GUIMain.onButtonPressed).
/// </summary>
public class GUICangKuStateHandler : GUIStateHandler
{
	public const int CARDS_PER_ROW = 2;

	/// <summary>
	/// X distance of the second card of a row from the first.
	/// </summary>
	public float _item2DeltaX = 420f;

	List<ItemCharSupporterInfo> _cardList = new List<ItemCharSupporterInfo>();
	EnterStateFilterQiangFaParam _param = new EnterStateFilterQiangFaParam();
	string _tab = "btnWuJiang";
	int _tutorDrawIndex = -1;
	int _pressedColumn;
	GUIMain.GUIComponentGroup _cangKuGroup;
	GUIMain.GUIComponentGroup _scrollListGroup;

	public override string getName()
	{
		return "CangKu";
	}

	public override void init()
	{
		_cangKuGroup = GUIMain.Instance.getGUIComponentGroup("cangKuA");
		_scrollListGroup = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
	}

	public override void enterState(EnterStateParam param)
	{
		_param = param as EnterStateFilterQiangFaParam;
		if (_param == null)
		{
			// A plain EnterStateStringParam only picks the tab.
			_param = new EnterStateFilterQiangFaParam();
			if (param is EnterStateStringParam)
			{
				_param._stringParam = ((EnterStateStringParam)param)._stringParam;
			}
		}
		_tutorDrawIndex = -1;
		string tab = _param._stringParam;
		if (string.IsNullOrEmpty(tab))
		{
			tab = "btnWuJiang";
		}
		selectTab(tab);
	}

	void selectTab(string tab)
	{
		_tab = tab;
		updateCardList();
		if (_cangKuGroup != null)
		{
			GUIMain.Instance.selectGUIComponent(_cangKuGroup, tab);
		}
		updateRowCount();
		// A new list: the sort popup starts from its defaults again on its next opening.
		if (GUIPopupSortStateHandler.Instance != null)
		{
			GUIPopupSortStateHandler.Instance.resetHashCode();
		}
	}

	void updateRowCount()
	{
		if (_scrollListGroup != null && _scrollListGroup._listItemDetail != null)
		{
			_scrollListGroup._listItemDetail._curItemCount = (_cardList.Count + CARDS_PER_ROW - 1) / CARDS_PER_ROW;
			GUIMain.Instance.fixScrollPos(_scrollListGroup, true);
		}
	}

	/// <summary>
	/// The sort popup's mode for the current tab: characters and supporters, equipment (its armour
	/// check boxes; weapons and accessories always pass), gems and accessories, battle supplies.
	/// </summary>
	GUIPopupSortStateHandler.FilterMethod getFilterMethod()
	{
		if (_tab == "btnWuJiang" || _tab == "btnJunShi")
		{
			return GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
		}
		else if (_tab == "btnWuQi")
		{
			return GUIPopupSortStateHandler.FilterMethod.CANG_KU_ARMOR;
		}
		else if (_tab == "btnBaoZhu")
		{
			return GUIPopupSortStateHandler.FilterMethod.CANG_KU_BAO_ZANG;
		}
		else if (_tab == "btnJunXu")
		{
			return GUIPopupSortStateHandler.FilterMethod.CANG_KU_JUN_XU;
		}
		return GUIPopupSortStateHandler.FilterMethod.DEFAULT;
	}

	/// <summary>
	/// Called by the sort popup's OK with its filtered and sorted list.
	/// </summary>
	public void sortDelegate(List<ItemCharSupporterInfo> sortedList)
	{
		if (sortedList == null)
		{
			return;
		}
		_cardList.Clear();
		_cardList.AddRange(sortedList);
		updateRowCount();
	}

	void updateCardList()
	{
		_cardList.Clear();
		Inventory inventory = Inventory.mainInstance;
		if (_tab == "btnWuJiang")
		{
			foreach (CharAttrib charAttrib in inventory.charAttribArray)
			{
				ItemCharSupporterInfo info = new ItemCharSupporterInfo();
				info.CharAttrib = charAttrib;
				addCard(info);
			}
		}
		else if (_tab == "btnJunShi")
		{
			foreach (SupporterAttrib supporterAttrib in inventory.supporterAttribArray)
			{
				ItemCharSupporterInfo info = new ItemCharSupporterInfo();
				info.SupporterAttrib = supporterAttrib;
				addCard(info);
			}
		}
		else
		{
			foreach (InvItemData itemData in inventory.invItemDataArray)
			{
				if (!isTabItem(itemData.itemInfo))
				{
					continue;
				}
				ItemCharSupporterInfo info = new ItemCharSupporterInfo();
				info.ItemData = itemData;
				addCard(info);
			}
		}
	}

	bool isTabItem(InvItemInfo itemInfo)
	{
		if (itemInfo == null)
		{
			return false;
		}
		if (_tab == "btnWuQi")
		{
			return itemInfo.itemClass == InvItemClass.EQUIP;
		}
		else if (_tab == "btnJunXu")
		{
			return itemInfo.itemClass == InvItemClass.FOOD || itemInfo.itemClass == InvItemClass.FUNCTIONAL;
		}
		else if (_tab == "btnBaoZhu")
		{
			return itemInfo.itemClass == InvItemClass.SLOT_ITEM;
		}
		return false;
	}

	void addCard(ItemCharSupporterInfo info)
	{
		if (_param._isFilterUpLevel && !ItemCharSupporterInfo.canUpLevel(info))
		{
			return;
		}
		if (_param._isFilterXiangQian && !ItemCharSupporterInfo.canXiangQian(info))
		{
			return;
		}
		if (_param._isFilterBaoZhu && !ItemCharSupporterInfo.canEmbed(info, _param._isFilterApplyItemSubClass))
		{
			return;
		}
		if (_param._isFilterZhuangBei && !canPickForTeam(info))
		{
			return;
		}
		_cardList.Add(info);
	}

	bool canPickForTeam(ItemCharSupporterInfo info)
	{
		string equipType = _param._equipType;
		if (equipType == "btnEq")
		{
			ItemCharSupporterInfo owner = _param._selectedItemCharSupporterInfo;
			if (owner == null || !info._isItem)
			{
				return false;
			}
			if (owner._isChar)
			{
				return owner.CharAttrib.canEquipItem(info.ItemData);
			}
			if (owner._isSupporter)
			{
				return owner.SupporterAttrib.canEquipItem(info.ItemData);
			}
			return false;
		}
		if (equipType != null && equipType.StartsWith("btnItem"))
		{
			// A battle item slot takes supplies used up in battle (food, drinks, revival).
			return info._isItem && info.ItemData.itemInfo.itemClass == InvItemClass.FOOD;
		}
		return true;
	}

	/// <summary>
	/// Index in the current list of the first character with charInfoId that is not in the battle
	/// team, or -1.
	/// </summary>
	public int findCharNotEquipIndex(int charInfoId)
	{
		for (int i = 0; i < _cardList.Count; i++)
		{
			ItemCharSupporterInfo info = _cardList[i];
			if (info._isChar && info.CharAttrib.charInfo.charInfoId == charInfoId
				&& !Inventory.mainInstance.isBattleCharUniqueId(info.CharAttrib.charUniqueId))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Scrolls the list so that row is at the top (as far as the list allows).
	/// </summary>
	public void scrollPos(int row)
	{
		if (_scrollListGroup == null || _scrollListGroup._listItemDetail == null)
		{
			return;
		}
		GUIMain.Instance.resetScrollPos(_scrollListGroup);
		GUIMain.Instance.onScroll(_scrollListGroup, 0f, -row * _scrollListGroup._listItemDetail._nextItemDeltaY);
	}

	/// <summary>
	/// While index >= 0 only that card is drawn in its row (the tutorial draws the row over its
	/// backdrop); -1 draws normally again.
	/// </summary>
	public void tutorDrawComponent(int index)
	{
		_tutorDrawIndex = index;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "cangKuA")
		{
			if (componentName == "btnBack")
			{
				back();
				return true;
			}
			else if (componentName == "btnWuJiang" || componentName == "btnJunShi" || componentName == "btnWuQi"
				|| componentName == "btnJunXu" || componentName == "btnBaoZhu")
			{
				selectTab(componentName);
				return true;
			}
			else if (componentName == "btnSort")
			{
				// The popup keeps its check boxes while the list stays the same one (same hash).
				GUIPopupSortStateHandler.Instance.display(getFilterMethod(), GetHashCode(), _cardList, sortDelegate);
				return true;
			}
		}
		else if (groupName == "cangKuScrollList")
		{
			if (componentName == "btnEquip")
			{
				int cardIndex = listItemIndex * CARDS_PER_ROW + _pressedColumn;
				if (cardIndex >= 0 && cardIndex < _cardList.Count)
				{
					pickCard(_cardList[cardIndex]);
				}
				return true;
			}
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	/// <summary>
	/// For the team screen: a card already in the team, or an item a team member already wears,
	/// cannot be picked (again).
	/// </summary>
	bool isInTeam(ItemCharSupporterInfo info)
	{
		Inventory inventory = Inventory.mainInstance;
		return (info._isChar && inventory.isBattleCharUniqueId(info.CharAttrib.charUniqueId))
			|| (info._isSupporter && inventory.isBattleSupporterUniqueId(info.SupporterAttrib.charUniqueId))
			|| (info._isItem && inventory.isItemEquiped(info.ItemData));
	}

	void pickCard(ItemCharSupporterInfo info)
	{
		if (_param._isFilterZhuangBei)
		{
			if (isInTeam(info))
			{
				return;
			}
			equipForTeam(info);
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIBuZhengStateHandler>(gameObject));
		}
		else if (_param._isFilterBaoZhu)
		{
			EnterStateQiangFaParam param = new EnterStateQiangFaParam();
			param._mode = "XiangQian";
			param._itemCharSupporterInfo = _param._selectedItemCharSupporterInfo;
			param._embedItemCharSupporterInfo = info;
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIQiangFaStateHandler>(gameObject), param);
		}
		else if (_param._isFilterUpLevel || _param._isFilterXiangQian)
		{
			EnterStateQiangFaParam param = new EnterStateQiangFaParam();
			param._mode = _param._isFilterXiangQian ? "XiangQian" : "UpLevel";
			param._itemCharSupporterInfo = info;
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIQiangFaStateHandler>(gameObject), param);
		}
		else
		{
			GUIPopupCardStateHandler.Instance.display(info);
		}
	}

	void equipForTeam(ItemCharSupporterInfo info)
	{
		Inventory inventory = Inventory.mainInstance;
		string equipType = _param._equipType;
		if (equipType == null)
		{
			return;
		}
		if (equipType == "btnEq")
		{
			ItemCharSupporterInfo owner = _param._selectedItemCharSupporterInfo;
			InvItemData replaced;
			// An item is worn by one owner at a time: one left on a character outside the team
			// comes off it first.
			foreach (CharAttrib charAttrib in inventory.charAttribArray)
			{
				charAttrib.unequipItem(info.ItemData);
			}
			foreach (SupporterAttrib supporterAttrib in inventory.supporterAttribArray)
			{
				supporterAttrib.unequipItem(info.ItemData);
			}
			if (owner != null && owner._isChar)
			{
				owner.CharAttrib.equipItem(info.ItemData, -1, out replaced, true);
			}
			else if (owner != null && owner._isSupporter)
			{
				owner.SupporterAttrib.equipItem(info.ItemData, -1, out replaced, true);
			}
		}
		else if (equipType.StartsWith("btnChangeChar"))
		{
			int slot;
			if (!int.TryParse(equipType.Substring("btnChangeChar".Length), out slot))
			{
				return;
			}
			if (slot == GUICharIconHandler.SUPPORTER_SLOT)
			{
				if (info._isSupporter)
				{
					inventory.battleSupporterUniqueId = info.SupporterAttrib.charUniqueId;
				}
			}
			else if (info._isChar && slot >= 0)
			{
				// The character takes the slot's place (pickCard has refused team members).
				string uniqueId = info.CharAttrib.charUniqueId;
				if (slot < inventory.battleCharUniqueIds.Count)
				{
					inventory.battleCharUniqueIds[slot] = uniqueId;
				}
				else
				{
					inventory.battleCharUniqueIds.Add(uniqueId);
				}
			}
		}
		else if (equipType.StartsWith("btnItem"))
		{
			int slot;
			if (!int.TryParse(equipType.Substring("btnItem".Length), out slot) || !info._isItem)
			{
				return;
			}
			slot -= 1;
			if (inventory.battleItemIds == null)
			{
				inventory.battleItemIds = new List<int>();
			}
			int itemId = info.ItemData.itemInfo.itemId;
			int oldIndex = inventory.battleItemIds.IndexOf(itemId);
			while (inventory.battleItemIds.Count <= slot)
			{
				inventory.battleItemIds.Add(0);
			}
			if (oldIndex >= 0 && oldIndex != slot)
			{
				inventory.battleItemIds[oldIndex] = inventory.battleItemIds[slot];
			}
			inventory.battleItemIds[slot] = itemId;
		}

		if (!GameConfig.OnlineMode)
		{
			inventory.saveGame();
		}
	}

	void back()
	{
		GUIMainEventHandler eventHandler = GUIMainEventHandler.Instance;
		if (_param._isFilterZhuangBei)
		{
			eventHandler.updateState(attachComponentTo<GUIBuZhengStateHandler>(gameObject));
		}
		else if (_param._isFilterBaoZhu && _param._selectedItemCharSupporterInfo != null)
		{
			EnterStateQiangFaParam param = new EnterStateQiangFaParam();
			param._mode = "XiangQian";
			param._itemCharSupporterInfo = _param._selectedItemCharSupporterInfo;
			eventHandler.updateState(attachComponentTo<GUIQiangFaStateHandler>(gameObject), param);
		}
		else if (_param._isFilterUpLevel)
		{
			eventHandler.updateState(attachComponentTo<GUIQiangFaChoiceStateHandler>(gameObject));
		}
		else
		{
			eventHandler.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
		}
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "cangKuA")
		{
			if (componentName == "count")
			{
				GUI.Label(component._rect, _cardList.Count.ToString(), GUIMain._middleCenterNumLabel);
				return true;
			}
		}
		else if (groupName == "cangKuScrollList")
		{
			Rect rowRect = component._rect;
			if (componentGroup._listItemDetail != null)
			{
				rowRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
				rowRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			}
			for (int column = 0; column < CARDS_PER_ROW; column++)
			{
				int cardIndex = listItemIndex * CARDS_PER_ROW + column;
				if (cardIndex >= _cardList.Count)
				{
					break;
				}
				if (_tutorDrawIndex >= 0 && cardIndex != _tutorDrawIndex)
				{
					continue;
				}
				Rect rect = rowRect;
				rect.x += column * _item2DeltaX;
				drawCardComponent(componentGroup, listItemIndex, component, rect, column, _cardList[cardIndex]);
			}
			return true;
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}

	void drawCardComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component, Rect rect, int column, ItemCharSupporterInfo info)
	{
		string componentName = component._name;
		if (componentName == "icon")
		{
			Texture2D icon = info.getDisplayIcon();
			if (icon != null)
			{
				GUI.DrawTexture(rect, icon);
			}
		}
		else if (componentName == "name")
		{
			GUI.Label(rect, info.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
		}
		else if (componentName == "level")
		{
			string levelString;
			int levelValue;
			if (info.getLevelOrQuantity(TextResLang.textResInstance, out levelString, out levelValue))
			{
				GUI.Label(rect, levelString + levelValue, GUIMain._middleLeftNumLabel);
			}
		}
		else if (componentName == "equiped")
		{
			bool inTeam = (info._isChar && Inventory.mainInstance.isBattleCharUniqueId(info.CharAttrib.charUniqueId))
				|| (info._isSupporter && Inventory.mainInstance.isBattleSupporterUniqueId(info.SupporterAttrib.charUniqueId))
				|| (info._isItem && Inventory.mainInstance.isItemEquiped(info.ItemData));
			if (inTeam && component._texture2DList != null && component._texture2DList.Length > 0 && component._texture2DList[0] != null)
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
			}
		}
		else if (componentName == "btnEquip")
		{
			GUIStyle style = GUIMain.Instance.getGUIStyle();
			style.normal.background = component._texture2DList != null && component._texture2DList.Length > 0 ? component._texture2DList[0] : null;
			style.active.background = component._texture2DList != null && component._texture2DList.Length > 1 ? component._texture2DList[1] : style.normal.background;
			if (GUI.Button(rect, string.Empty, style))
			{
				// The press goes the normal way (root, tutorial first) with the column noted.
				_pressedColumn = column;
				GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
			}
		}
	}
}
