/*
 * Drives a message panel with three tabs, system, versus and backing, chosen by radio buttons in
 * the "xiaoXiA" group. init builds the system message from pooled connection data and hides the
 * versus tab offline. enterState subscribes to processMessageFlagEvent and, on the first entry or
 * when Inventory.mainInstance.MessageFlagXiaoXi is set, sends a process-message-flag command. The
 * reply handler builds the versus message, and leaveState removes the subscription.
 * onDummyDrawComponent draws the selected tab's entries in a scroll view, parsing inline color and
 * link tags in system lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class GUIXiaoXiStateHandler : GUIStateHandler
{
	public enum Mode
	{
		SYSTEM,
		VERSUS,
        BACKING,
	}

	/// <summary>
	/// Each is null until built, and a tab whose message is null draws nothing.
	/// </summary>
	SystemMessage _systemMessage;
	VersusMessage _versusMessage;
    BackingMessage _backingMessage;

    Mode _selectedMode = Mode.SYSTEM;
	
	/// <summary>
	/// Scroll offset passed to GUI.BeginScrollView; its vertical part is recopied from the group's
	/// _scrolledY on every draw.
	/// </summary>
	Vector2 _serverMsgScrollPos = Vector2.zero;

	/// <summary>
	/// Held per instance, so only the first enterState asks for default messages; later entries
	/// request only when the inventory flag is raised.
	/// </summary>
	bool _fisrtEnterStateFlag = true;

	public override string getName()
	{
		return "XiaoXi";
	}
	
	public override void init()
	{
		// Offline there is no server to answer, so the versus radio is hidden.
		if(!GameConfig.OnlineMode)
		{
			GUIMain.GUIComponentGroup xiaoXiComponentGroup = GUIMain.Instance.getGUIComponentGroup("xiaoXiA");
			GUIMain.GUIComponent component = GUIMain.Instance.getGUIComponent(xiaoXiComponentGroup,"radVersus");
			component._visible = false;
        }
        GameSystemMessageData systemMessageData = GameConnectionDataPool.Instance._systemMessageData;
        // Without pooled system data, _systemMessage is not replaced.
        if (systemMessageData != null)
        {
            _systemMessage = SystemMessage.CreateNew(systemMessageData);
		}

		_selectedMode = Mode.SYSTEM;
	}
	
	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		
		// processMessageFlag receives true only on the first entry.
		if(_fisrtEnterStateFlag || Inventory.mainInstance.MessageFlagXiaoXi)
		{
			processMessageFlag(_fisrtEnterStateFlag);
		
			_fisrtEnterStateFlag = false;
		}
	}

	/// <summary>
	/// Adds the reply handler when flag is true and removes it when false; offline, or with no
	/// connection instance, it does nothing. Each enterState must be matched by a leaveState, since
	/// a second += adds the handler twice.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if(!GameConfig.OnlineMode)
			return;
		
		if(GameConnectionEvent.Instance == null)
			return;
		
		if(flag)
		{
			GameConnectionEvent.Instance.processMessageFlagEvent += onProcessMessageFlag;
		}
		else
		{
			GameConnectionEvent.Instance.processMessageFlagEvent -= onProcessMessageFlag;
		}
	}
	
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup,
		                                     int listItemIndex,
		                                     GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (groupName == "xiaoXiA")
		{
			// Each tab switch resets _serverMsgScrollPos and returns true to mark the press as
			// handled.
			if(componentName == "radSystem") 
			{
				_serverMsgScrollPos = Vector2.zero;
				_selectedMode = Mode.SYSTEM;
				return true;
			}
			else if(componentName == "radVersus") 
			{
				_serverMsgScrollPos = Vector2.zero;
				_selectedMode = Mode.VERSUS;
				return true;
			}
            else if (componentName == "radBacking")
            {
                _serverMsgScrollPos = Vector2.zero;
                _selectedMode = Mode.BACKING;
                return true;
            }
		}
		return false;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup,
		                                          int listItemIndex,
		                                          GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect innerRect = component._rect;
		if (groupName == "xiaoXiA")
		{
			// Returning true claims btn360Forum without drawing anything for it.
			if(componentName == "btn360Forum") return true;
		}
		else if (groupName == "xiaoXiScroll")
		{
			if(componentName == "msg") 
			{
                if (_selectedMode == Mode.SYSTEM)
                {
                    if (_systemMessage != null)
                    {
                        // Rows are 29 px apart, and 45 px is added for the board's margins. With
                        // 10 lines, msgHeight is 290 and contentHeight 335, and the view takes the
                        // taller of that and the group.
                        int lineHeight = 29;
                        int msgHeight = _systemMessage._msg.Count * lineHeight;
                        int contentHeight = msgHeight + 45;
                        float scrollViewHeight = Mathf.Max(componentGroup._groupRect.height, contentHeight);
                        Rect viewRect = new Rect(innerRect.x, innerRect.y, innerRect.width, scrollViewHeight);

                        // The group's _scrolledY is the source of the offset. It is clamped to the
                        // view height minus the visible height and copied into the scroll position
                        // each frame.
                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0, scrollViewHeight - innerRect.height);

                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;
                        _serverMsgScrollPos = GUI.BeginScrollView(innerRect, _serverMsgScrollPos, viewRect);

                        // The board is 20 px narrower than the area and 40 px taller than the
                        // lines. It is drawn inside the scroll view, so it scrolls with them.
                        Rect boardRect = new Rect(innerRect.x, innerRect.y, innerRect.width - 20, msgHeight + 40);
                        GUIMain.Instance.drawScaleTexture(boardRect, component._texture2DList[1]);

                        // _upperLeftLabel is a shared static style, so its color is saved here and
                        // restored after the loop.
                        Color oldLabelColor = GUIMain._upperLeftLabel.normal.textColor;
                        GUIMain._upperLeftLabel.normal.textColor = Color.black;
                        GUIContent content = new GUIContent();
                        // Both patterns have four capture groups, and Regex.Split puts captured
                        // groups into its result. So each match adds five entries: the text before
                        // it, the opening tag, the tag value, the inner text and the closing tag.
                        string colorPattern = @"(\[color#([0-9a-fA-F]+)\])([^\[]*)(\[/color\])";
                        string urlPattern = @"(\[url#([^\]]+)\])([^\[]*)(\[/url\])";
                        Regex colorRegex = new Regex(colorPattern);
                        Regex urlRegex = new Regex(urlPattern);
                        Vector2 size;
                        for (int idx = 0; idx < _systemMessage._msg.Count; idx++)
                        {
                            string msg = _systemMessage._msg[idx];
                            Rect row = new Rect(innerRect.x + 20, innerRect.y + idx * lineHeight + 20, innerRect.width, lineHeight);
                            // Any line with a color tag takes this branch, so link tags in the
                            // same line are drawn as plain text.
                            if (colorRegex.IsMatch(msg))
                            {
                                string[] parts = colorRegex.Split(msg);
                                int c = parts.Length;
                                // With "Hi [color#ff0000]red[/color]!" the parts are "Hi ",
                                // "[color#ff0000]", "ff0000", "red", "[/color]" and "!", so c is
                                // 6. The first pass draws "Hi " in black and "red" in the tag
                                // color, and the second pass draws "!".
                                for (int i = 0; i < c; i += 5)
                                {
                                    if (parts[i].Length > 0)
                                    {
                                        content.text = parts[i];
                                        size = GUIMain._upperLeftLabel.CalcSize(content);
                                        GUI.Label(row, parts[i], GUIMain._upperLeftLabel);
                                        // Each segment is placed after the previous one by
                                        // advancing row.x by its measured width.
                                        row.x += size.x;
                                    }
                                    if (i + 2 < c && parts[i + 2].Length > 0)
                                    {
                                        GUIMain._upperLeftLabel.normal.textColor = colorFromHex(parts[i + 2]);
                                    }
                                    if (i + 3 < c && parts[i + 3].Length > 0)
                                    {
                                        content.text = parts[i + 3];
                                        size = GUIMain._upperLeftLabel.CalcSize(content);
                                        GUI.Label(row, parts[i + 3], GUIMain._upperLeftLabel);
                                        row.x += size.x;
                                    }
                                    GUIMain._upperLeftLabel.normal.textColor = Color.black;
                                }
                            }
                            else if (urlRegex.IsMatch(msg))
                            {
                                string[] parts = urlRegex.Split(msg);
                                int c = parts.Length;
                                for (int i = 0; i < c; i += 5)
                                {
                                    if (parts[i].Length > 0)
                                    {
                                        content.text = parts[i];
                                        size = GUIMain._upperLeftLabel.CalcSize(content);
                                        GUI.Label(row, parts[i], GUIMain._upperLeftLabel);
                                        row.x += size.x;
                                    }
                                    // parts[i + 2] holds the link target and parts[i + 3] its
                                    // visible text.
                                    if (i + 3 < c && parts[i + 3].Length > 0)
                                    {
                                        content.text = "_";
                                        Vector2 charSize = GUIMain._upperLeftLabel.CalcSize(content);
                                        content.text = parts[i + 3];
                                        size = GUIMain._upperLeftLabel.CalcSize(content);
                                        // The underline length is the link width in underscore
                                        // widths, rounded. A 100 px link with 8 px underscores
                                        // gives 13. The source string holds 53 underscores, so a
                                        // wider link gets an underline of 53.
                                        GUI.Label(row, "_____________________________________________________".Substring(0, Mathf.Min(53, (int)(size.x / charSize.x + 0.5f))), GUIMain._upperLeftLabel);
                                        // The underscores are drawn first in the current color,
                                        // then the red link text on the same row, so the underline
                                        // sits beneath it.
                                        GUIMain._upperLeftLabel.normal.textColor = Color.red;
                                        GUI.Label(row, parts[i + 3], GUIMain._upperLeftLabel);

                                        var btn = row;
                                        btn.width = size.x;
                                        btn.height = size.y;
                                        // An invisible button over the measured text opens the
                                        // target when pressed.
                                        if (GUIMain.Instance.drawDummyButton(btn))
                                        {
                                            Application.OpenURL(parts[i + 2]);
                                        }
                                        row.x += size.x;
                                    }
                                    GUIMain._upperLeftLabel.normal.textColor = Color.black;
                                }
                            }
                            else
                            {
                                GUI.Label(row, msg, GUIMain._upperLeftLabel);
                            }
                        }
                        GUIMain._upperLeftLabel.normal.textColor = oldLabelColor;
                        GUI.EndScrollView(); 
                    }
                    // Each tab returns true even when its message is null, so the default drawing
                    // never runs for msg.
                    return true;
                }
                else if (_selectedMode == Mode.VERSUS)
                {
                    if (_versusMessage != null)
                    {
                        // Each versus entry takes 130 px, holding a 120 px board and a 110 px
                        // label offset by 20 px; 5 entries need 650 px.
                        float scrollViewHeight = Mathf.Max(componentGroup._groupRect.height, _versusMessage._msg.Count * 130);
                        Rect viewRect = new Rect(innerRect.x, innerRect.y, innerRect.width, scrollViewHeight);

                        // Unlike the system tab, this clamp subtracts the group height rather than
                        // innerRect.height.
                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0, scrollViewHeight - componentGroup._groupRect.height);

                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;
                        // The two true arguments force both scrollbars to show.
                        _serverMsgScrollPos = GUI.BeginScrollView(innerRect, _serverMsgScrollPos, viewRect, true, true);
                        for (int i = 0; i < _versusMessage._msg.Count; i++)
                        {
                            Rect boardRect = new Rect(innerRect.x, innerRect.y + i * 130, innerRect.width - 20, 120);
                            GUIMain.Instance.drawScaleTexture(boardRect, component._texture2DList[1]);
                            Rect rect = new Rect(innerRect.x + 20, innerRect.y + i * 130 + 20, innerRect.width - 20, 110);
                            GUI.Label(rect, _versusMessage._msg[i], GUIMain._middleLeftLabel);
                        }
                        GUI.EndScrollView(); 
                    }
                    return true;
                }
                else if (_selectedMode == Mode.BACKING)
                {
                    if (_backingMessage != null)
                    {
                        // The backing tab's minimum height is half the group height minus 5;
                        // entries use the same 130 px layout as versus.
                        float scrollViewHeight = Mathf.Max(componentGroup._groupRect.height / 2 - 5, _backingMessage._msg.Count * 130);
                        Rect viewRect = new Rect(innerRect.x, innerRect.y, innerRect.width, scrollViewHeight);

                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0, scrollViewHeight - componentGroup._groupRect.height);

                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;
                        _serverMsgScrollPos = GUI.BeginScrollView(innerRect, _serverMsgScrollPos, viewRect, true, true);
                        for (int i = 0; i < _backingMessage._msg.Count; i++)
                        {
                            Rect boardRect = new Rect(innerRect.x, innerRect.y + i * 130, innerRect.width - 20, 120);
                            GUIMain.Instance.drawScaleTexture(boardRect, component._texture2DList[1]);
                            Rect rect = new Rect(innerRect.x + 20, innerRect.y + i * 130 + 20, innerRect.width - 20, 110);
                            GUI.Label(rect, _backingMessage._msg[i], GUIMain._middleLeftLabel);
                        }
                        GUI.EndScrollView(); 
                    }
                    return true;
                }
			}
		}
		return false;
	}
	
	void onProcessMessageFlag(bool result, Dictionary<string,GameConnectionData> processMessageFlagDataList)
	{
		// Pooled versus data is cleared first, so a failed reply leaves the pool null while
		// _versusMessage keeps its previous value.
		GameConnectionDataPool.Instance._versusMessageData = null;

		if(result)
		{
            // A missing "versusMessage" key stores null in the pool and leaves _versusMessage
            // unchanged.
            GameVersusMessageData versusMessageData = processMessageFlagDataList.ContainsKey("versusMessage") ? (GameVersusMessageData)processMessageFlagDataList["versusMessage"] : null;
            GameConnectionDataPool.Instance._versusMessageData = versusMessageData;

            if (versusMessageData != null)
            {
                _versusMessage = VersusMessage.CreateNew(versusMessageData);
            }
        }
    }

	/// <summary>
	/// Runs online only, sending loadDefault as 1 or 0. Offline nothing is requested, so no versus
	/// message is built.
	/// </summary>
	void processMessageFlag(bool loadDefault)
	{
		if(GameConfig.OnlineMode)
		{
			GameProcessMessageFlagCmd processMessageFlagCmd = new GameProcessMessageFlagCmd();
			processMessageFlagCmd._loadDefault = loadDefault ? 1 : 0;
			GameConnectionEvent.Instance.excuteCmd(processMessageFlagCmd);
		}
	}

	/// <summary>
	/// Two hex digits are read per channel in r, g, b, a order, and alpha defaults to 1, so
	/// "ff8000" gives (1, 0.502, 0, 1). Digits beyond the eighth and an unpaired last digit are
	/// ignored.
	/// </summary>
	Color colorFromHex(string hexString)
	{
		string s = hexString.ToLower();
		int value = 0;
		float[] channels = new float[4]{0,0,0,1};
		for(int i = 0;i + 1 < s.Length && i < 8; i += 2)
		{
			// Convert.ToInt32 with base 16 throws FormatException on non-hex digits. The color
			// pattern captures only hex digits, so values taken from it parse.
			value = System.Convert.ToInt32(s.Substring(i,2),16);
			channels[i/2] = value / 255.0f;
		}
		return new Color(channels[0],channels[1],channels[2],channels[3]);
	}
}
