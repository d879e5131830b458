/*
 * Fills the ally scroll list from the server's backing-list answer and draws its rows by hand.
 * enterState clears the rows and, in online mode, subscribes loadAllyBackingListResult to the
 * static GameConnection event before sending the command; leaveState unsubscribes. The answer
 * dictionary becomes rows through getListItemData, which builds a CharAttrib for each player's
 * leading character and computes its power. onDummyDrawComponent then paints each row's fields at
 * offsets taken from the row index, and a tap on a row opens the card popup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ally screen ("Ally", online only): the players who can back the player's stages, loaded with
/// GameLoadAllyBackingListCmd. A row shows the player's leading character; tapping it shows the
/// card. Groups: "allyA" (btnBack), "allyScrollList" (list: icon, playerName, rank, level, zhanLi,
/// charName, allyType).
/// </summary>
public class GUIAllyStateHandler : GUIStateHandler
{
	/// <summary>
	/// Key suffix of a player's character list in the ally answer: the player's info
	/// (GameLoginPlayerInfoData) is under the player id, the characters
	/// (GameLoginPlayerCharData, the leading one first) under the player id + CHAR_KEY_SUFFIX.
	/// </summary>
	public const string CHAR_KEY_SUFFIX = "_char";

	/// <summary>
	/// One row of an ally list.
	/// </summary>
	public class ListItemData
	{
		public ItemCharSupporterInfo _itemCharSupporterInfo;
		public string _playerId;
		public string _nickname;
		public string _rank;
		public int _atk;
		public int _def;
		public int _totalZhanLi;
		public int _isAlly;
	}

	/// <summary>
	/// The only store of rows; updateListCount has to follow every change so the scroll group's
	/// item count matches it.
	/// </summary>
	List<ListItemData> _allyList = new List<ListItemData>();
	GUIMain.GUIComponentGroup _scrollListGroup;

	/// <summary>
	/// Adds one row to list per player in allyDataList (see CHAR_KEY_SUFFIX); players without a
	/// known character are left out.
	/// </summary>
	public static void getListItemData(List<ListItemData> list, Dictionary<string, GameConnectionData> allyDataList)
	{
		if (list == null || allyDataList == null)
		{
			return;
		}
		Inventory inventory = Inventory.mainInstance;
		foreach (KeyValuePair<string, GameConnectionData> entry in allyDataList)
		{
			// Only player-info entries start a row; the character entries under the suffixed keys
			// are not this type and are skipped, so each player is visited once.
			GameLoginPlayerInfoData playerInfo = entry.Value as GameLoginPlayerInfoData;
			if (playerInfo == null)
			{
				continue;
			}
			GameConnectionData charData;
			if (!allyDataList.TryGetValue(entry.Key + CHAR_KEY_SUFFIX, out charData))
			{
				continue;
			}
			GameLoginPlayerCharData playerCharData = charData as GameLoginPlayerCharData;
			if (playerCharData == null || playerCharData._dataList.Count == 0)
			{
				continue;
			}
			// Only the first (leading) character is used; its info id must resolve in the local
			// char info resource, or the player is dropped.
			GameLoginPlayerCharData.Data leader = playerCharData._dataList[0];
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(leader._charInfoId);
			if (charInfo == null)
			{
				continue;
			}

			// The row gets a CharAttrib of its own, filled from the answer, so the card popup and
			// the power calculation work from the ally's data.
			CharAttrib charAttrib = new CharAttrib();
			charAttrib.charInfo = charInfo;
			charAttrib.charUniqueId = leader._id.ToString();
			charAttrib.kingdomNameId = leader._kingdomNameId;
			charAttrib.quality = leader._quality;
			charAttrib.level = leader._level;
			charAttrib.exp = leader._exp;
			if (leader._charPrimaryAttrib != null)
			{
				charAttrib.addCharPrimaryAttrib = leader._charPrimaryAttrib;
			}
			if (leader._unitAttrib != null)
			{
				charAttrib.addUnitAttrib = leader._unitAttrib;
			}

			// unitAttrib is passed to calcPower and read back below for _atk and _def; the other
			// three arguments are null.
			UnitAttrib unitAttrib = new UnitAttrib();
			int power = charAttrib.calcPower(unitAttrib, null, null, null);

			ListItemData item = new ListItemData();
			item._itemCharSupporterInfo = new ItemCharSupporterInfo();
			item._itemCharSupporterInfo.CharAttrib = charAttrib;
			item._playerId = entry.Key;
			item._nickname = playerInfo._nickname;
			// Stored as display text, looked up by the player's rank number in the Rank text
			// group.
			item._rank = TextResLang.get(GameConfig.TextResGroupEnum.Rank, playerInfo._rank);
			item._atk = unitAttrib.phyAtk;
			item._def = unitAttrib.phyDef;
			item._totalZhanLi = power;
			// The answer carries no ally mark; every row counts as a backer that is not an ally yet.
			item._isAlly = 0;
			list.Add(item);
		}
	}

	public override string getName()
	{
		return "Ally";
	}

	public override void init()
	{
		_scrollListGroup = GUIMain.Instance.getGUIComponentGroup("allyScrollList");
	}

	public override void enterState(EnterStateParam param)
	{
		_allyList.Clear();
		updateListCount();
		// Subscribing before the command is sent lets the handler hear the answer. Offline, the
		// list stays empty.
		if (GameConfig.OnlineMode && GameConnectionEvent.Instance != null)
		{
			GameConnection.loadAllyBackingListEvent += loadAllyBackingListResult;
			GameConnectionEvent.Instance.excuteCmd(new GameLoadAllyBackingListCmd());
		}
	}

	public override void leaveState()
	{
		// The event is static, so without this an answer arriving later would still fill this
		// handler's list.
		GameConnection.loadAllyBackingListEvent -= loadAllyBackingListResult;
	}

	void loadAllyBackingListResult(bool result, Dictionary<string, GameConnectionData> allyDataList)
	{
		// Each answer replaces the rows; a failed answer leaves the list empty.
		_allyList.Clear();
		if (result)
		{
			getListItemData(_allyList, allyDataList);
		}
		updateListCount();
	}

	void updateListCount()
	{
		if (_scrollListGroup != null && _scrollListGroup._listItemDetail != null)
		{
			_scrollListGroup._listItemDetail._curItemCount = _allyList.Count;
			GUIMain.Instance.fixScrollPos(_scrollListGroup, true);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "allyA" && component._name == "btnBack")
		{
			GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
			return true;
		}
		if (componentGroup._groupName == "allyScrollList")
		{
			// A tap outside the rows is still consumed but does nothing.
			if (listItemIndex >= 0 && listItemIndex < _allyList.Count)
			{
				GUIPopupCardStateHandler.Instance.display(_allyList[listItemIndex]._itemCharSupporterInfo, true);
			}
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// List taps go through onButtonPressed, so a row tap shows the card as a button tap does.
		return onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "allyScrollList")
		{
			return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
		}
		// Slots past the list draw nothing but still count as handled.
		if (listItemIndex < 0 || listItemIndex >= _allyList.Count)
		{
			return true;
		}
		ListItemData item = _allyList[listItemIndex];
		Rect rect = component._rect;
		if (componentGroup._listItemDetail != null)
		{
			// Each row shifts the template rect by its index, e.g. index 3 with _nextItemDeltaY
			// 100 draws 300 units lower.
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
		}
		switch (component._name)
		{
		case "icon":
			Texture2D icon = item._itemCharSupporterInfo.getDisplayIcon();
			if (icon != null)
			{
				GUI.DrawTexture(rect, icon);
			}
			break;
		case "playerName":
			GUI.Label(rect, item._nickname, GUIMain._middleCenterLabel);
			break;
		case "rank":
			GUI.Label(rect, item._rank, GUIMain._middleLeftLabel);
			break;
		case "level":
			GUI.Label(rect, item._itemCharSupporterInfo.CharAttrib.level.ToString(), GUIMain._middleLeftNumLabel);
			break;
		case "zhanLi":
			GUI.Label(rect, item._totalZhanLi.ToString(), GUIMain._middleLeftLabel);
			break;
		case "charName":
			GUI.Label(rect, item._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
			break;
		case "allyType":
			// Extra text 90 when _isAlly is above 0, 91 otherwise; getListItemData sets _isAlly to
			// 0, so those rows show 91.
			GUI.Label(rect, item._isAlly > 0 ? TextResLang.get(GameConfig.TextResGroupEnum.Extra, 90) : TextResLang.get(GameConfig.TextResGroupEnum.Extra, 91), GUIMain._middleCenterLabel);
			break;
		}
		return true;
	}
}
