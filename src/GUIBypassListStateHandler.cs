/*
 * Shows a scrolling list of entries fetched through LoginDialog, lets the user pick one, and logs
 * in with the chosen id. enterState subscribes to loadBypassListEvent and then requests the list;
 * the JSON reply rebuilds the list, sets the scroll group's row count and preselects the entry
 * whose id was saved in PlayerPrefs. onDummyDrawComponent draws each component of each row, and
 * clicking a row's background stores its index as the selection. btnYes saves that id and calls
 * one of two login methods depending on the configured server, while btnCancel switches to the
 * start page state; leaveState removes the event subscription.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIBypassListStateHandler : GUIStateHandler
{
	public class BypassListInfo
	{
		public int _bypassId;

		public string _bypassName;

		public string _bypassStatus;
	}

	public List<BypassListInfo> _bypassListInfoList;

	public GUIMain.GUIComponentGroup _scrollGroup;

	/// <summary>
	/// -1 means nothing is selected, and loginBypass does nothing in that case.
	/// </summary>
	private int _selectedComponentIndex = -1;

	public override string getName()
	{
		return "BypassList";
	}

	public override void init()
	{
		_bypassListInfoList = new List<BypassListInfo>();
		// init must run before enterState, because loadBypassListResult writes to this list and to
		// _scrollGroup.
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("bypassListScroll");
	}

	public override void enterState(EnterStateParam param)
	{
		// The subscription comes before the request so that a reply raised while loadBypassList is
		// still running reaches the handler.
		LoginDialogMsgHandler.loadBypassListEvent += loadBypassListResult;
		loadBypassList();
	}

	public override void leaveState()
	{
		LoginDialogMsgHandler.loadBypassListEvent -= loadBypassListResult;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "bypassListA")
		{
			if (name == "btnCancel")
			{
				GUIStateHandler startPageState = attachComponentTo<GUIStartPageStateHandler>(base.gameObject);
				GUIStartPageEventHandler.Instance.updateState(startPageState, null);
				return true;
			}
			if (name == "btnYes")
			{
				loginBypass();
				return true;
			}
		}
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;
		if (groupName == "bypassListA")
		{
			if (name == "title")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 85));
				return true;
			}
		}
		else if (groupName == "bypassListScroll")
		{
			// Every row reuses one component layout, shifted by its index: row 3 with a delta Y of
			// 40 is drawn 120 units lower.
			rect.x += (float)listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += (float)listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			// Rows past the loaded data are claimed as handled but left blank.
			if (listItemIndex >= _bypassListInfoList.Count)
			{
				return true;
			}
			BypassListInfo bypassListInfo = _bypassListInfoList[listItemIndex];
			if (name == "listBg")
			{
				GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
				if (GUIMain.Instance.drawDummyButton(rect))
				{
					_selectedComponentIndex = listItemIndex;
				}
				return true;
			}
			if (name == "index")
			{
				// Row numbers are shown starting at 1.
				GUI.Label(rect, (listItemIndex + 1).ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "name")
			{
				GUI.Label(rect, bypassListInfo._bypassName, GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "status")
			{
				GUI.Label(rect, bypassListInfo._bypassStatus, GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "selected")
			{
				if (_selectedComponentIndex == listItemIndex)
				{
					GUI.Label(rect, (Texture)component._texture2DList[0]);
				}
				return true;
			}
		}
		return false;
	}

	private void loadBypassList()
	{
		LoginDialog.instance().loadBypassList();
	}

	private void loadBypassListResult(string json)
	{
		// The selection stays -1 when the reply is null or its status is not "ok", which leaves an
		// empty list.
		int selectedComponentIndex = -1;
		_bypassListInfoList.Clear();
		JSONObject reply = (json != null) ? new JSONObject(json) : null;
		JSONObject status = (reply != null) ? reply.GetField("status") : null;
		if (status != null && status.str == "ok")
		{
			int savedBypassId = PlayerPrefs.GetInt("ByPassId", 0);
			// The count and every id and status code arrive as strings, so int.Parse throws if any
			// of them is not numeric.
			int bypassCount = int.Parse(reply.GetField("bypassCount").str);
			JSONObject names = reply.GetField("bypassName");
			JSONObject ids = reply.GetField("bypassId");
			JSONObject statuses = reply.GetField("bypassStatus");
			// The first row is the default when the saved id matches no entry; if there are no
			// entries, the bounds check in loginBypass rejects this 0.
			selectedComponentIndex = 0;
			for (int i = 0; i < bypassCount; i++)
			{
				BypassListInfo bypassListInfo = new BypassListInfo();
				bypassListInfo._bypassName = GameLangTranslator.translate(Util.DecodeEncodedNonAsciiCharacters(names[i].str));
				bypassListInfo._bypassId = int.Parse(ids[i].str);
				bypassListInfo._bypassStatus = statusStringFromCode(int.Parse(statuses[i].str));
				_bypassListInfoList.Add(bypassListInfo);
				// If several entries share the saved id, the last one wins.
				if (savedBypassId == bypassListInfo._bypassId)
				{
					selectedComponentIndex = i;
				}
			}
		}
		_scrollGroup._listItemDetail._curItemCount = _bypassListInfoList.Count;
		_selectedComponentIndex = selectedComponentIndex;
	}

	private string statusStringFromCode(int statusCode)
	{
		// A status code is an offset into the Extra text group, so code 2 reads entry 88.
		return TextResLang.get(GameConfig.TextResGroupEnum.Extra, 86 + statusCode);
	}

	private void loginBypass()
	{
		// This is the bounds check 0 <= index < Count.
		if (_selectedComponentIndex >= 0 && _selectedComponentIndex + 1 <= _bypassListInfoList.Count)
		{
			// The id is saved first so that the next list load preselects it.
			PlayerPrefs.SetInt("ByPassId", _bypassListInfoList[_selectedComponentIndex]._bypassId);
			PlayerPrefs.Save();
			if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK || GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
			{
				if (LoginDialog.instance().loginZalrovikBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId, "-", 0))
				{
					// The loading popup is shown only when the login call returns true.
					PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING, PopupButtonType.NONE, PopupButtonType.NONE, 1f, -1);
					GUIPopupStateHandler.Instance.addPopup(popupInfo);
				}
			}
			else if (LoginDialog.instance().loginBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId, "-", 0))
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.LOADING, PopupButtonType.NONE, PopupButtonType.NONE, 1f, -1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
		}
	}
}
