/*
 * Runs a selection screen that lists inventory items, characters or supporters that can be used up
 * for a target entry, and lets the player tick some of them before going back to
 * GUIQiangFaStateHandler. enterState copies the target and the filter flags from an
 * EnterStateJiSiParam. updateScrollList then picks one of three reload methods by the target's
 * kind, and each one rebuilds _itemCharSupporterInfoList, sorts it and re-applies any earlier
 * selection passed in. Checkbox presses update the _selected flags and _selectedCount under a cap
 * chosen by the filter flags, and onDummyDrawComponent draws every row from the same list. Back
 * and Confirm both hand the target and flags back, and Confirm also hands back the ticked entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIJiSiStateHandler : GUIStateHandler
{
	/// <summary>
	/// Row wrapper holding per-screen state. _qtyMinusOne is set only for the stack row built in
	/// reloadItemList, as quantity minus one, and _selected is the checkbox state. The reload
	/// methods create every entry as this type, and the casts elsewhere rely on that.
	/// </summary>
	public class ListItemCharSupporterInfo : ItemCharSupporterInfo
	{
		public int _qtyMinusOne;
		public bool _selected;
	}
	
	/// <summary>
	/// Scroll list group fetched in init. Its _curItemCount limits how many rows are drawn, so it
	/// is set to the list count after every rebuild.
	/// </summary>
	private GUIMain.GUIComponentGroup _scrollListGroup;
	
	private bool _filterByUpQuality = false;
	private bool _filterByEmbed = false;
	/// <summary>
	/// Target entry that candidates are chosen for. updateScrollList reads its kind flags directly,
	/// so enterState must receive a param that sets it.
	/// </summary>
	private ItemCharSupporterInfo _itemCharSupporterInfo = null;
	private List<ItemCharSupporterInfo> _itemCharSupporterInfoList;
	/// <summary>
	/// Selection carried in from a previous visit. The reload method applies it once and then sets
	/// it to null.
	/// </summary>
	private List<ItemCharSupporterInfo> _tmpJiSiSelectedList = null;
	
	/// <summary>
	/// Counts ticked units, not rows: a stack row can count as several. The cap checks and the desc
	/// label both read this value.
	/// </summary>
	private int _selectedCount = 0;
	/// <summary>
	/// Cap used when _filterByUpQuality is set. It is also the upper bound on how many copies a
	/// stack row counts for.
	/// </summary>
	private int _requireJiSiCardCount;

	// if _sortAscending == true : ASC
    // if _sortAscending == false: DESC
    private bool _sortAscending = true;

	#region State Handler Abstract Methods
	public override void init()
	{
		// The list is created here and later only cleared or refilled, never replaced.
		_scrollListGroup = GUIMain.Instance.getGUIComponentGroup("jiSiScrollList");
		_itemCharSupporterInfoList = new List<ItemCharSupporterInfo>();
	}
	
	public override string getName()
	{
		return "JiSi";
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Clearing first means that a param which is missing or of another type leaves the filters
		// off and carries no selection.
		reset();
		
		if ((param != null) &&
		    ((param as EnterStateJiSiParam) != null))
		{
			EnterStateJiSiParam p = (EnterStateJiSiParam)param;
			_filterByUpQuality = p._filterByUpQuality;
			_filterByEmbed = p._filterByEmbed;
			_requireJiSiCardCount = p._requireJiSiCardCount;
			_itemCharSupporterInfo = p._itemCharSupporterInfo;
			_tmpJiSiSelectedList = p._jiSiSelectedList;
		}
		
		updateScrollList();
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;
		
		if (componentName == "btnBack")
		{
			// Back returns the target and the flags but does not set _jiSiSelectedList.
			EnterStateJiSiParam enterStateJiSiParam = new EnterStateJiSiParam();
			enterStateJiSiParam._filterByUpQuality = _filterByUpQuality;
			enterStateJiSiParam._filterByEmbed = _filterByEmbed;
			enterStateJiSiParam._requireJiSiCardCount = _requireJiSiCardCount;
			enterStateJiSiParam._itemCharSupporterInfo = _itemCharSupporterInfo;
			
			// The next handler is attached to the same GameObject and passed to updateState
			// together with the param.
			GUIStateHandler guiStateHandler = attachComponentTo<GUIQiangFaStateHandler>(gameObject);
			GUIMainEventHandler.Instance.updateState(guiStateHandler, enterStateJiSiParam);
			return true;
		}
		else if (componentName == "btnReset")
		{
			resetSelected();
			return true;
		}
		else if (componentName == "btnConfirm")
		{
			EnterStateJiSiParam enterStateJiSiParam = new EnterStateJiSiParam();
			enterStateJiSiParam._filterByUpQuality = _filterByUpQuality;
			enterStateJiSiParam._filterByEmbed = _filterByEmbed;
			enterStateJiSiParam._requireJiSiCardCount = _requireJiSiCardCount;
			enterStateJiSiParam._itemCharSupporterInfo = _itemCharSupporterInfo;
			
			// The list is allocated only when at least one row is ticked, so confirming with
			// nothing ticked sends no list at all, not an empty one.
			bool anySelected = false;
			foreach (ItemCharSupporterInfo info in _itemCharSupporterInfoList)
			{
				ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)info;
				if (itemCharSupporterInfo._selected)
				{
					anySelected = true;
					break;
				}
			}
			
			if (anySelected)
			{
				enterStateJiSiParam._jiSiSelectedList = new List<ItemCharSupporterInfo>();
				foreach (ItemCharSupporterInfo info in _itemCharSupporterInfoList)
				{
					ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)info;
					if (itemCharSupporterInfo._selected)
					{
						// A stack row is added once for each counted unit: with _selectedCount at
						// 3 the same info goes in three times. Plain rows go in once.
						if (itemCharSupporterInfo._qtyMinusOne > 0)
						{
							for (int i = 0; i < _selectedCount; i++)
							{
								enterStateJiSiParam._jiSiSelectedList.Add(info);
							}
						}
						else
						{
							enterStateJiSiParam._jiSiSelectedList.Add(info);
						}
					}
				}
			}
			
			GUIStateHandler guiStateHandler = attachComponentTo<GUIQiangFaStateHandler>(gameObject);
			GUIMainEventHandler.Instance.updateState(guiStateHandler, enterStateJiSiParam);
			return true;
		}
		else if (componentName == "btnSort")
		{
			GUIPopupSortStateHandler.FilterMethod filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
			// The sort popup gets this handler's hash code and the live list, and it delivers its
			// result through sortDelegate.
			GUIPopupSortStateHandler.Instance.display(filterMethod, this.GetHashCode (), _itemCharSupporterInfoList, sortDelegate);
            return true;
		}
		
		return false;
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;
		
		if (componentName == "chkBox")
		{
			// This press comes from the row-wide button drawn in the chkBox branch of
			// onDummyDrawComponent.
			ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[listItemIndex];
			if (!itemCharSupporterInfo._selected)
			{
				bool toBeSelected = true;
				// Embed mode allows one selection: ticking a new row clears the old one first, so
				// the press is always accepted.
				if (_filterByEmbed)
				{
					if (_selectedCount >= 1)
					{
						resetSelected();
					}
				}
				else if (!_filterByUpQuality)
				{
					// Without the quality filter the cap is GameConfig.UP_LEVEL_JISI_CARD_NUM, and
					// a press at the cap leaves the row unticked.
					if (_selectedCount >= GameConfig.UP_LEVEL_JISI_CARD_NUM)
						toBeSelected = false;
				}
				else
				{
					// With the quality filter the cap is _requireJiSiCardCount.
					if (_selectedCount >= _requireJiSiCardCount)
						toBeSelected = false;
				}
				itemCharSupporterInfo._selected = toBeSelected;
				
				// A stack row sets the count outright to its spare copies, capped by
				// _requireJiSiCardCount: 5 spare with 3 required gives 3. A rejected stack press
				// sets the count to 0, and a plain row adds one.
				if (itemCharSupporterInfo._qtyMinusOne > 0)
					_selectedCount = toBeSelected ? Mathf.Min(itemCharSupporterInfo._qtyMinusOne, _requireJiSiCardCount) : 0;
				else
					_selectedCount += toBeSelected ? 1 : 0;
			}
			else
			{
				// Unticking reverses the same rule: a stack row zeroes the count and a plain row
				// takes one off.
				itemCharSupporterInfo._selected = false;
				if (itemCharSupporterInfo._qtyMinusOne > 0)
					_selectedCount = 0;
				else
					_selectedCount--;
			}
			return true;
		}
		
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Handles only desc in jiSiA. Every jiSiScrollList component returns true, including rows
		// past the end of the list.
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		Rect rect = component._rect;
		
		if (groupName == "jiSiA")
		{
			if (componentName ==  "desc")
			{
				string desc;
				// The second format argument is the cap from the same three-way rule as
				// onListItemPressed: 1 in embed mode, the config constant, or
				// _requireJiSiCardCount.
				if (_filterByEmbed)
				{
					desc = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 50), _selectedCount, 1);
				}
				else if (!_filterByUpQuality)
				{
					desc = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 14), _selectedCount, GameConfig.UP_LEVEL_JISI_CARD_NUM);
				}
				else
				{
					desc = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 15), _selectedCount, _requireJiSiCardCount);
				}
				GUI.Label(rect, desc, GUIMain._middleLeftLabel);
				return true;
			}
		}
		else if (groupName == "jiSiScrollList")
		{
			// Indices past the end of the list draw nothing.
			if (listItemIndex >= _itemCharSupporterInfoList.Count)
			{
				return true;
			}
			
			
			// Component rects are laid out for row 0. Each row is shifted by its index times the
			// per-item delta, so row 2 with a y delta of 110 moves down 220.
			rect.x += (listItemIndex * componentGroup._listItemDetail._nextItemDeltaX);
			rect.y += (listItemIndex * componentGroup._listItemDetail._nextItemDeltaY);
			ItemCharSupporterInfo itemCharSupporterInfo = _itemCharSupporterInfoList[listItemIndex];
			if (componentName == "icon")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				
				// The entry icon is inset 3 pixels inside the frame texture and drawn at 62 by 62.
				rect.x += 3f;
				rect.y += 3f;
				rect.width = 62;
				rect.height = 62;
				GUI.DrawTexture(rect, itemCharSupporterInfo.getDisplayIcon());
				return true;
			}
			else if (componentName == "btnIcon")
			{
				if (ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo) &&
				    GUIMain.Instance.drawDummyButton(rect))
				{
					GUIPopupCardStateHandler.Instance.display(itemCharSupporterInfo);
				}
				return true;
			}
			else if (componentName == "embedIcon")
			{
				if (itemCharSupporterInfo._isItem)
				{
					InvItemInfo[] itemInfos = itemCharSupporterInfo.getEmbedItemInfo();
					if (itemInfos != null)
					{
						// Each embed position gets a 24-pixel step: the empty-slot texture is
						// always drawn, and the filled texture goes on top when that position
						// holds an item.
						for (int i = 0; i < itemInfos.Length; i++)
						{
							GUI.DrawTexture(rect, component._texture2DList[0]);
							if (itemInfos[i] != null)
								GUI.DrawTexture(rect, component._texture2DList[1]);
							
							rect.x += 24;
						}
					}
				}
				return true;
			}
			else if (componentName == "kingdom")
			{
				if (!itemCharSupporterInfo._isItem)
				{
					// The kingdom name id is used directly as the texture index.
					GUI.DrawTexture(rect, component._texture2DList[itemCharSupporterInfo.getKingdomNameId()]);
				}
				return true;
			}
			else if (componentName == "rare")
			{
				GUI.DrawTexture(rect, component._texture2DList[itemCharSupporterInfo.getRare()]);
				return true;
			}
			else if (componentName == "star")
			{
				if (itemCharSupporterInfo.canDisplayQuality())
				{
					int maxQuality = itemCharSupporterInfo.getMaxQuality();
					
					// Draws maxQuality + 1 stars, lit up to and including getQuality(): quality 2
					// with a maximum of 4 gives three lit stars and two dim ones.
					for (int i = 0; i <= maxQuality; i++)
					{
						if (itemCharSupporterInfo.getQuality() >= i)
						{
							GUI.DrawTexture(rect, component._texture2DList[1]);
						}
						else
						{
							GUI.DrawTexture(rect, component._texture2DList[0]);
						}
						rect.x += (component._texture2DList[0]).width;
					}
				}
				return true;
			}
			else if (componentName == "name")
			{
				GUI.Label(rect, itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				return true;
			}
			else if (componentName == "attr")
			{
				string attrName;
				string attrAcronym;
				int attrValue, attrType;
				Rect aRect = rect;
				
				// Checks up to four attribute slots. Only the slots getAttr reports advance x, so
				// the shown attributes pack to the left.
				for (int i = 0; i < 4; i++)
				{
					if (itemCharSupporterInfo.getAttr(TextResLang.textResInstance, i, out attrName, out attrAcronym, out attrValue, out attrType, true))
					{
						GUI.Label(rect, attrName, GUIMain._middleCenterLabel);
						aRect.x = rect.x;
						aRect.y = rect.y + 30;
						// Type 0 shows a plain number, type 1 a percentage, and type 2 the acronym
						// with its newlines turned into tabs.
						if (attrType == 0)
						{
							GUI.Label(aRect, attrValue.ToString(), GUIMain._middleCenterLabel);
						}
						else if (attrType == 1)
						{
							GUI.Label(aRect, attrValue.ToString() + "%", GUIMain._middleCenterLabel);
						}
						else if (attrType == 2)
						{
							attrAcronym = attrAcronym.Replace("\n", "\t");
							GUI.Label(aRect, attrAcronym, GUIMain._middleCenterLabel);
						}
						// Characters step by one rect width, and other entries step 20 pixels
						// further.
						rect.x += (itemCharSupporterInfo._isChar ? rect.width : rect.width + 20);
					}
				}
				return true;
			}
			else if (componentName == "level")
			{
				ListItemCharSupporterInfo listItemCharSupporterInfo = (ListItemCharSupporterInfo)itemCharSupporterInfo;
				// A stack row shows its spare-copy count in place of a level.
				if (listItemCharSupporterInfo._qtyMinusOne > 0)
				{
					string qtyStr = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 9) + ": " + listItemCharSupporterInfo._qtyMinusOne;
					GUI.Label(rect, qtyStr, GUIMain._middleCenterLabel);
				}
				else
				{
					string levelStr;
					int levelNum;
					if (itemCharSupporterInfo.getLevelOrQuantity(TextResLang.textResInstance, out levelStr, out levelNum))
					{
						GUI.Label(rect, levelStr + levelNum, GUIMain._middleCenterLabel);
					}
				}
				return true;
			}
			else if (componentName == "jisi")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 2), GUIMain._middleCenterLabel);
				return true;
			}
			else if (componentName == "chkBox")
			{
				GUIStyle onePixWhiteStyle = GUIMain._defaultStyle;
				// The backgrounds are cleared so the row-wide button draws no fill.
				onePixWhiteStyle.normal.background = null;
				onePixWhiteStyle.active.background = null;
				
				Rect chkBoxRect = rect;
				// The click area is widened from the checkbox to the whole row: 823 left, 53 up,
				// 908 by 100. Pressing anywhere on the row then toggles it through
				// onListItemPressed.
				rect.x -= 823;
				rect.y -= 53;
				rect.width = 908;
				rect.height = 100;
				
				if (GUI.Button(rect, string.Empty, onePixWhiteStyle))
				{
					GUIMain.Instance.onListItemPressed(componentGroup, listItemIndex, component);
				}
				
				// The box texture is drawn at the original checkbox rect, with the tick drawn over
				// it when the row is selected.
				GUI.DrawTexture(chkBoxRect, component._texture2DList[1]);
				ListItemCharSupporterInfo selectedItemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[listItemIndex];
				if (selectedItemCharSupporterInfo._selected)
				{
					GUI.DrawTexture(chkBoxRect, component._texture2DList[2]);
				}
				return true;
			}
		}
		
		return false;
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Leaves _requireJiSiCardCount, the row list and _sortAscending unchanged.
	/// </summary>
	private void reset()
	{
		_filterByUpQuality = false;
		_filterByEmbed = false;
		_itemCharSupporterInfo = null;
		_tmpJiSiSelectedList = null;
		_selectedCount = 0;
	}

	private void updateScrollList()
	{
		// Scroll position and row count are zeroed before the rebuild, and the reload method sets
		// the real count at its end.
		GUIMain.Instance.resetScrollPos(_scrollListGroup);
		_scrollListGroup._listItemDetail._curItemCount = 0;
		if (_itemCharSupporterInfo._isItem)
		{
			reloadItemList();
		}
		else if (_itemCharSupporterInfo._isChar)
		{
			reloadCharList();
		}
		else if (_itemCharSupporterInfo._isSupporter)
		{
			reloadSupporterList();
		}

        GUIPopupSortStateHandler.Instance.resetHashCode();
    }
	
	private void reloadItemList()
	{
		_itemCharSupporterInfoList.Clear();
		
		InvItemData targetItemData = _itemCharSupporterInfo.ItemData;
		// Stack mode applies when the quality filter is on and the target is a slot item. The only
		// candidate is then the target's own stack, offered when it holds at least 2 copies.
		bool isPlusInfinityItem = (_filterByUpQuality && targetItemData.itemInfo.itemSubClass == InvItemSubClass.SLOT_ITEM);
		
		List<InvItemData> itemMgrInvItemDataArray = Inventory.mainInstance.invItemDataArray;
		int itemMgrInvItemDataArrayCount = itemMgrInvItemDataArray.Count;
		for (int i = 0; i < itemMgrInvItemDataArrayCount; i++)
		{
			InvItemData invItemData = itemMgrInvItemDataArray[i];
			if (isPlusInfinityItem)
			{
				if ((invItemData != targetItemData) ||
				    (invItemData.qty < 2))
				{
					continue;
				}
				ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
				itemCharSupporterInfo.ItemData = invItemData;
				itemCharSupporterInfo._qtyMinusOne = invItemData.qty - 1;
				_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
			}
			
			// Excludes the target by reference or by unique id. In stack mode this also stops the
			// stack row just added from being followed by a second row for the same data.
			if ((invItemData == targetItemData) ||
			    (invItemData.itemUniqueId == targetItemData.itemUniqueId))
			{
				continue;
			}
			
			// Embed mode keeps slot-class items whose applyItemSubClassMin equals the target's sub
			// class.
			if (_filterByEmbed)
			{
				if (invItemData.itemInfo.itemClass != InvItemClass.SLOT_ITEM)
				{
					continue;
				}
				if (invItemData.itemInfo.applyItemSubClassMin != targetItemData.itemInfo.itemSubClass)
				{
					continue;
				}

				ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
				itemCharSupporterInfo.ItemData = invItemData;
				_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
			}
			else
			{
				// Otherwise the quality filter requires the same quality and item id. In every
				// case the sub class must match and the item must not be equipped.
				if (_filterByUpQuality &&
					((invItemData.quality != targetItemData.quality) ||
				    (invItemData.itemInfo.itemId != targetItemData.itemInfo.itemId)))
				{
					continue;
				}
				
				if (invItemData.itemInfo.itemSubClass == targetItemData.itemInfo.itemSubClass)
				{
					if (!Inventory.mainInstance.isItemEquiped(invItemData))
					{
					ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
					itemCharSupporterInfo.ItemData = invItemData;
					_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
				}
			}
		}
		}
		
		sort();
		
		if (_tmpJiSiSelectedList != null)
		{
			for (int i = 0; i < _itemCharSupporterInfoList.Count; i++)
			{
				for (int j = 0; j < _tmpJiSiSelectedList.Count; j++)
				{
					// Stack rows are freshly created each reload, so they match by ItemData and
					// restore the counted copies; other rows match by ItemData too.
					if (isPlusInfinityItem)
					{
						if (_itemCharSupporterInfoList[i].ItemData == _tmpJiSiSelectedList[j].ItemData)
						{
							ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[i];
							itemCharSupporterInfo._selected = true;
							// A restored stack row gets the same min(spare, required) count that
							// pressing it would give.
							_selectedCount = Mathf.Min(itemCharSupporterInfo._qtyMinusOne, _requireJiSiCardCount);
							break;
						}
					}
					else
					{
						if (_itemCharSupporterInfoList[i].ItemData == _tmpJiSiSelectedList[j].ItemData)
						{
							ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[i];
							itemCharSupporterInfo._selected = true;
							// A restored plain row adds one to the count for each match.
							_selectedCount++;
							break;
					}
				}
			}
		}
		// Cleared so the carried selection applies to one rebuild only.
		_tmpJiSiSelectedList = null;
		}
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	private void reloadCharList()
	{
		_itemCharSupporterInfoList.Clear();
		
		// Candidates are other characters that are not in battle, matching quality and char info
		// id when the quality filter is on. Without the filter, supporters not in battle are
		// listed too.
		CharAttrib targetCharAttrib = _itemCharSupporterInfo.CharAttrib;
		
		List<CharAttrib> charMgrCharAttribArray = Inventory.mainInstance.charAttribArray;
		int charMgrCharAttribArrayCount = charMgrCharAttribArray.Count;
		for (int i = 0; i < charMgrCharAttribArrayCount; i++)
		{
			CharAttrib charAttrib = charMgrCharAttribArray[i];
			if ((charAttrib == targetCharAttrib) ||
			    (charAttrib.charUniqueId == targetCharAttrib.charUniqueId))
			{
				continue;
			}
			
			if (_filterByUpQuality &&
			    ((charAttrib.quality != targetCharAttrib.quality) ||
			    (charAttrib.charInfo.charInfoId != targetCharAttrib.charInfo.charInfoId)))
			{
				continue;
			}
			
			if (Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
			{
				continue;
			}
			ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
			itemCharSupporterInfo.CharAttrib = charAttrib;
			_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
		}
		
		if (!_filterByUpQuality)
		{
			List<SupporterAttrib> supporterMgrSupporterAttribArray = Inventory.mainInstance.supporterAttribArray;
			int supporterMgrSupporterAttribArrayCount = supporterMgrSupporterAttribArray.Count;
			for (int i = 0; i < supporterMgrSupporterAttribArrayCount; i++)
			{
				SupporterAttrib supporterAttrib = supporterMgrSupporterAttribArray[i];
				if (Inventory.mainInstance.isBattleSupporterUniqueId(supporterAttrib.charUniqueId))
				{
					continue;
				}
				ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
				itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
				_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
			}
		}
		
		sort();
		
		if (_tmpJiSiSelectedList != null)
		{
			for (int i = 0; i < _itemCharSupporterInfoList.Count; i++)
			{
				for (int j = 0; j < _tmpJiSiSelectedList.Count; j++)
				{
					// The non-null checks stop a row from matching a carried entry just because
					// both lack that attribute.
					if ((_itemCharSupporterInfoList[i].CharAttrib != null && _itemCharSupporterInfoList[i].CharAttrib == _tmpJiSiSelectedList[j].CharAttrib) ||
						(_itemCharSupporterInfoList[i].SupporterAttrib != null && _itemCharSupporterInfoList[i].SupporterAttrib == _tmpJiSiSelectedList[j].SupporterAttrib))
					{
						ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[i];
						itemCharSupporterInfo._selected = true;
						_selectedCount++;
						break;
					}
				}
			}
		}
		_tmpJiSiSelectedList = null;
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	private void reloadSupporterList()
	{
		_itemCharSupporterInfoList.Clear();
		
		// Uses the same rules as characters, but draws only from the supporter list.
		SupporterAttrib targetSupporterAttrib = _itemCharSupporterInfo.SupporterAttrib;
		
		List<SupporterAttrib> supporterMgrSupporterAttribArray = Inventory.mainInstance.supporterAttribArray;
		int supporterMgrSupporterAttribArrayCount = supporterMgrSupporterAttribArray.Count;
		for (int i = 0; i < supporterMgrSupporterAttribArrayCount; i++)
		{
			SupporterAttrib supporterAttrib = supporterMgrSupporterAttribArray[i];
			if ((supporterAttrib == targetSupporterAttrib) ||
			    (supporterAttrib.charUniqueId == targetSupporterAttrib.charUniqueId))
			{
				continue;
			}
			if (_filterByUpQuality &&
			    ((supporterAttrib.quality != targetSupporterAttrib.quality) ||
				(supporterAttrib.supporterInfo.charInfoId != targetSupporterAttrib.supporterInfo.charInfoId)))
			{
				continue;
			}
			
			if (Inventory.mainInstance.isBattleSupporterUniqueId(supporterAttrib.charUniqueId))
			{
				continue;
			}
			
			ListItemCharSupporterInfo itemCharSupporterInfo = new ListItemCharSupporterInfo();
			itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
			_itemCharSupporterInfoList.Add(itemCharSupporterInfo);
		}
		
		sort();
		
		if (_tmpJiSiSelectedList != null)
		{
			for (int i = 0; i < _itemCharSupporterInfoList.Count; i++)
			{
				for (int j = 0; j < _tmpJiSiSelectedList.Count; j++)
				{
					if (_itemCharSupporterInfoList[i].SupporterAttrib == _tmpJiSiSelectedList[j].SupporterAttrib)
					{
						ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[i];
						itemCharSupporterInfo._selected = true;
						_selectedCount++;
						break;
					}
				}
			}
		}
		_tmpJiSiSelectedList = null;
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	private void sort()
	{
		// Lists of 0 or 1 entries are left as they are. Longer lists use the comparer chosen by
		// _sortAscending.
		if (_itemCharSupporterInfoList.Count > 1)
		{
			if (_sortAscending)
			{
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareAscendingComparer());
			}
			else
			{
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareDecendingComparer());
			}
		}
	}
	
	private void resetSelected()
	{
		// Used by btnReset, and by embed mode before a new tick.
		foreach (ItemCharSupporterInfo info in _itemCharSupporterInfoList)
		{
			ListItemCharSupporterInfo itemCharSupporterInfo = (ListItemCharSupporterInfo)info;
			itemCharSupporterInfo._selected = false;
		}
		_selectedCount = 0;
	}

	public void sortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList)
	{
		// Callback from the sort popup. It copies the returned order into the existing list
		// instead of replacing it, and a null result leaves the list untouched. Selection flags
		// live on the entries, so they move with the reorder.
		if (null == sortedItemCharSupporterInfoList)
			return;
		_itemCharSupporterInfoList.Clear();
		
		foreach(ItemCharSupporterInfo itemcharsupporterinfo in sortedItemCharSupporterInfoList)
		{
			_itemCharSupporterInfoList.Add(itemcharsupporterinfo);
		}
		
		
		// The row count and scroll position are updated so the reordered list draws within range.
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
		GUIMain.Instance.fixScrollPos(_scrollListGroup, true);
	}
	#endregion
}
