/*
 * Shows a text field for entering a key code, redeems the code when Yes is pressed and reports the
 * outcome in a popup. Entering the state turns GUI layout on and, in online mode, subscribes to
 * two GameConnection events and sends the matching load commands. Leaving turns layout off, clears
 * the field and unsubscribes, so each enter needs a matching leave to avoid duplicate handlers.
 * Redemption in this code runs only in offline mode, through OfflineManager. Its callback builds
 * either an error popup from the status code or a reward list from the returned product data.
 */
using UnityEngine;
using System;

public class GUIKeycodeStateHandler : GUIStateHandler
{
	/// <summary>
	/// Text typed into the field, cleared when the state is left.
	/// </summary>
	private string _keycode = String.Empty;
	
	#region State Handler Abstract Methods
	public override void init()
	{
		//nothing
	}
	
	public override string getName()
	{
		return "Keycode";
	}
	
	public override void enterState(EnterStateParam param)
	{
		if (GUIMain.Instance != null)
		{
			GUIMain.Instance.EnableGUILayout = true;
		}
		
		if (GameConfig.OnlineMode)
		{
			GameConnection.loadKeycodeProductListEvent += loadKeycodeProductListResult;
			GameConnection.loadKeycodeListEvent += loadKeycodeListResult;
			loadKeycodeProductList();
			loadKeycodeList();
		}
	}
	
	public override void leaveState()
	{
		_keycode = string.Empty;
		
		if (GUIMain.Instance != null)
		{
			GUIMain.Instance.EnableGUILayout = false;
		}
		
		if (GameConfig.OnlineMode)
		{
			GameConnection.loadKeycodeProductListEvent -= loadKeycodeProductListResult;
			GameConnection.loadKeycodeListEvent -= loadKeycodeListResult;
		}
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "keycode" && componentName == "btnYes")
		{
			useKeycode();
			return true;
		}
		
		return false;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		Rect rect = component._rect;
		
		if (groupName == "keycode")
		{
			if (componentName == "keycodeText")
			{
				Color prevColor = GUI.color;
				GUI.color = Color.black;
				// Input is limited to 16 characters. The field is drawn in black and the previous
				// GUI colour is restored afterwards, so later components are unaffected.
				_keycode = GUI.TextField(rect, _keycode, 16, GUIMain._middleCenterLabel);
				GUI.color = prevColor;
				return true;
			}
			// Every other keycode component is reported as handled and nothing is drawn for it.
			return true;
		}
		
		return false;
	}
	#endregion
	
	#region Private Method
	private void useKeycode()
	{
		// Passes the typed text to OfflineManager, which reports back through
		// useKeycodeProductResult.
		if (!GameConfig.OnlineMode)
		{
			OfflineManager.Instance.useKeycode(_keycode, useKeycodeProductResult);
		}

	}

	private void loadKeycodeProductList()
	{
		GameLoadKeycodeProductListCmd gameLoadKeycodeProductListCmd = new GameLoadKeycodeProductListCmd();
		GameConnectionEvent.Instance.excuteCmd(gameLoadKeycodeProductListCmd);
	}

	private void useKeycodeProductResult(bool result, string statusCode, GameKeycodeProductData keycodeProductData)
	{
		PopupInfo popupInfo = null;
		if (!result)
		{
			// Status codes map to popup text ids, and any code not listed falls back to text 103.
			int msgId = -1;
			if (statusCode == OfflineManager.STATUS_KEYCODE_NOT_EXIST)
			{
				msgId = 104;
			}
			else if (statusCode == OfflineManager.STATUS_KEYCODE_USED)
			{
				msgId = 105;
			}
			else if (statusCode == "-34")
			{
				msgId = 106;
			}
			else if (statusCode == "-5")
			{
				msgId = 111;
			}
			else if (statusCode == "-6")
			{
				msgId = 125;
			}
			else if (statusCode == OfflineManager.STATUS_WRONG_KEYCODE)
			{
				msgId = 107;
			}
			else 
			{
				msgId = 103;
			}
			
		popupInfo = PopupInfo.Create(null, "KeycodeError", TextResLang.get(GameConfig.TextResGroupEnum.Popup, msgId), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
		
		}
		else
		{
			String msgStr = String.Empty;
			String resourceTypeStr = String.Empty;
			
			// Builds one line per reward. The name comes from attribute text for cash and gold
			// coins, or from the info resource's name id for items, characters and supporters, and
			// it is formatted with the quantity. An unknown type reuses the previous name, or an
			// empty one for the first reward.
			foreach(GameKeycodeProductData.Data d in keycodeProductData._dataList)
			{
				
				if (d._resourceType == "cash")
				{
					resourceTypeStr = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8);
				}
				else if(d._resourceType == "goldcoin")
				{
					resourceTypeStr = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);
				}
				else if(d._resourceType == "item")
				{
					InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(d._itemOrCharInfoId);
					resourceTypeStr = TextResLang.get(GameConfig.TextResGroupEnum.Item, itemInfo.itemNameId);
				}
				else if(d._resourceType == "char")
				{
					CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(d._itemOrCharInfoId);
					resourceTypeStr = TextResLang.get(GameConfig.TextResGroupEnum.Char, charInfo.charNickNameId);
				}
				else if(d._resourceType == "supporter")
				{
					SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(d._itemOrCharInfoId);
					resourceTypeStr = TextResLang.get(GameConfig.TextResGroupEnum.Char, supporterInfo.charNickNameId);
				}
				
				msgStr = msgStr + string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), resourceTypeStr, d._qty) + "\n";
			}
			
			popupInfo = PopupInfo.Create(null, "KeycodeOK", msgStr, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	private void loadKeycodeProductListResult(bool result,GameConnectionData loadKeycodeProductListData)
	{
	}

	private void loadKeycodeList()
	{
		GameLoadKeycodeListCmd gameLoadKeycodeListCmd = new GameLoadKeycodeListCmd();
		GameConnectionEvent.Instance.excuteCmd(gameLoadKeycodeListCmd);
	}

	private void loadKeycodeListResult(bool result,GameConnectionData loadKeycodeListData)
	{
		
	}
	#endregion

}
