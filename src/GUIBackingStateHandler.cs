/*
 * Runs a screen that lists backing players fetched from the game connection, lets the user pick
 * one and starts the current stage with that player's id. enterState subscribes to the connection
 * events (online only), clears the selection, sends the list request and sizes the scroll list.
 * loadAllyBackingListResult refills _backingList and sizes the list again, and leaveState
 * unsubscribes. onDummyDrawComponent reads _backingList by list index every frame, so the item
 * count that changeMode sets bounds those indices. Confirm either stages the chosen character or
 * asks through a popup, and startStageResult shows a popup once the server reports a started
 * stage.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIBackingStateHandler : GUIStateHandler, PopupHandler
{

	/// <summary>
	/// Looked up by group name in init, and compared again by _groupName in the input and draw
	/// callbacks.
	/// </summary>
	public GUIMain.GUIComponentGroup _backingAGroup;
	public GUIMain.GUIComponentGroup _backingScrollListGroup;

	private GUICharIconHandler _charIconHandler;

	/// <summary>
	/// Filled by GUIAllyStateHandler.getListItemData. Its Count becomes the scroll list's item
	/// count, so every listItemIndex used below must stay under it.
	/// </summary>
	List<GUIAllyStateHandler.ListItemData> _backingList;

	/// <summary>
	/// Compared by reference in the checkBox drawing to mark the chosen row. While it is null,
	/// Confirm opens the "chooseBackingPlayer" popup instead of starting.
	/// </summary>
	GUIAllyStateHandler.ListItemData _selectedListItemData;

	/// <summary>
	/// -1 means no head icon is highlighted. Tapping headIcon1..4 sets it to 0..3.
	/// </summary>
	int _selectedCardIndex = -1;

	/// <summary>
	/// Must run before enterState, because enterState uses _charIconHandler and changeMode reads
	/// _backingScrollListGroup and _backingList.
	/// </summary>
	public override void init ()
	{
		_backingList = new List<GUIAllyStateHandler.ListItemData> ();

		_backingAGroup = GUIMain.Instance.getGUIComponentGroup ("backingA");

		_backingScrollListGroup = GUIMain.Instance.getGUIComponentGroup ("backingScrollList");

		_charIconHandler = attachComponentTo<GUICharIconHandler> (gameObject);
	}

	public override string getName ()
	{
		return "Backing";
	}

	/// <summary>
	/// Adds the handlers when flag is true and removes them when it is false. Offline, or with no
	/// GameConnectionEvent instance, it does nothing, so the result callbacks never fire.
	/// enterState and leaveState pair the calls so each handler is added only once per visit.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if (!GameConfig.OnlineMode) {
			return;
		}

		if (GameConnectionEvent.Instance == null) {
			return;
		}

		if (flag) {


			GameConnectionEvent.Instance.startStageEvent += startStageResult;
			GameConnection.loadAllyBackingListEvent += loadAllyBackingListResult;
		} else {


			GameConnectionEvent.Instance.startStageEvent -= startStageResult;
			GameConnection.loadAllyBackingListEvent -= loadAllyBackingListResult;
		}
	}

	public override void enterState (EnterStateParam param)
	{
		setGameConnectionEventHandler (true);

		_charIconHandler.enterState (param);

		// Reset on every entry so that a pick from an earlier visit is not confirmed by accident.
		_selectedCardIndex = -1;
		_selectedListItemData = null;

		// This only sends the request. _backingList keeps the previous visit's rows until the
		// result arrives, so changeMode sizes the list with those old rows for now.
		loadAllyBackingList ();
		changeMode ();
	}
	
	public override void leaveState ()
	{
		setGameConnectionEventHandler (false);
	}

	/// <summary>
	/// Only "chooseBackingPlayer" is acted on; any other popup id, such as "zhengTao", falls
	/// through and returns true.
	/// </summary>
	public bool onPopupButtonPressed (string popupId, PopupButtonType buttonType)
	{
		if (popupId == "chooseBackingPlayer") {
			if (buttonType == PopupButtonType.OK) {
				// Cleared so the stage starts with no guest character, which matches starting with
				// backing id "0".
				Inventory.mainInstance.battleGuestCharArray = null;

				startStage ("0");
			}

			return true;
		}

		return true;
	}

	public override bool onListItemPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "backingScrollList") {

			if (componentName == "btnList") {

				// The row is only remembered here. The checkBox drawing shows it, and btnConfirm
				// uses it.
				_selectedListItemData = _backingList [listItemIndex];
				
				return true;
			}

		}
		
		return false;
	}

	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "backingA") {

			if (componentName == "btnBack") {

				// Resets to the default state first, then switches to GUIZhengTaoStateHandler,
				// which is attached to the same GameObject.
				GUIMainEventHandler.DefaultState ();

				GUIStateHandler state = attachComponentTo<GUIZhengTaoStateHandler> (gameObject);
				
				GUIMainEventHandler.Instance.updateState (state);

				return true;

			}else if(componentName == "btnConfirm"){

				if (_selectedListItemData != null) {
					
					GUIMainEventHandler.DefaultState ("AllyBacking");
					
					
					// Creates a one-slot array only when there is none or it is empty. A longer
					// existing array is kept, and only its slot 0 is overwritten.
					if (Inventory.mainInstance.battleGuestCharArray == null || Inventory.mainInstance.battleGuestCharArray.Length<1) {
						
						Inventory.mainInstance.battleGuestCharArray = new CharAttrib[1];
						
					}
					
					Inventory.mainInstance.battleGuestCharArray [0] = _selectedListItemData._itemCharSupporterInfo.CharAttrib;
					
					startStage (_selectedListItemData._playerId);
					
					

				} else {
					
					// The OK and CANCEL buttons come back to onPopupButtonPressed; only OK starts
					// the stage.
					PopupInfo popupInfo = PopupInfo.Create (this, "chooseBackingPlayer", TextResLang.get (GameConfig.TextResGroupEnum.Popup, 148), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
					
					GUIPopupStateHandler.Instance.addPopup (popupInfo);
				}
				
				return true;			

			}


		}
		
		return false;
	}

	/// <summary>
	/// Builds the command from the inventory's battleStageInfo. The outcome comes back through
	/// startStageEvent to startStageResult, but only if enterState subscribed.
	/// </summary>
	public void startStage(string backingPlayerId) {


			GameStartStageCmd cmd = new GameStartStageCmd ();
			
			cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
			cmd._backingPlayerId = backingPlayerId;
			
			GameConnectionEvent.Instance.excuteCmd (cmd);

	}

	/// <summary>
	/// Returns true when it drew the component itself and false to leave default drawing to the
	/// caller.
	/// </summary>
	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect componentRect = component._rect;
		if (groupName == "backingA") {
						
			if (componentName == "headIcon1") {
				
				// The four headIcon branches differ only in cardIndex 0..3. Texture 0 is the frame
				// and texture 1 the selection overlay. Tapping a drawn icon selects it and opens
				// its card popup.
				int cardIndex = 0;
				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				if (_charIconHandler.drawHeadIcon (component, cardIndex)) {
					
					if (_selectedCardIndex == cardIndex) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [1]);
					}
					
					if (GUIMain.Instance.drawDummyButton (componentRect)) {
						
						_selectedCardIndex = cardIndex;
						
						GUIPopupCardStateHandler.Instance.display (_charIconHandler.getCharCardInfoList (cardIndex));
						
					}
				
				}
				
				return true;
			} else if (componentName == "headIcon2") {
				
				int cardIndex = 1;
				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				if (_charIconHandler.drawHeadIcon (component, cardIndex)) {
					
					if (_selectedCardIndex == cardIndex) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [1]);
					}
					
					if (GUIMain.Instance.drawDummyButton (componentRect)) {
						
						_selectedCardIndex = cardIndex;
						
						GUIPopupCardStateHandler.Instance.display (_charIconHandler.getCharCardInfoList (cardIndex));
						
					}
				
				}
				
				return true;
				
			} else if (componentName == "headIcon3") {
				
				int cardIndex = 2;
				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				if (_charIconHandler.drawHeadIcon (component, cardIndex)) {
					
					if (_selectedCardIndex == cardIndex) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [1]);
					}
					
					if (GUIMain.Instance.drawDummyButton (componentRect)) {
						
						_selectedCardIndex = cardIndex;
						
						GUIPopupCardStateHandler.Instance.display (_charIconHandler.getCharCardInfoList (cardIndex));
						
					}
				
				}
				
				return true;
				
			} else if (componentName == "headIcon4") {
				
				int cardIndex = 3;
				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				if (_charIconHandler.drawHeadIcon (component, cardIndex)) {
					
					if (_selectedCardIndex == cardIndex) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [1]);
					}
					
					if (GUIMain.Instance.drawDummyButton (componentRect)) {
						
						_selectedCardIndex = cardIndex;
						
						GUIPopupCardStateHandler.Instance.display (_charIconHandler.getCharCardInfoList (cardIndex));
						
					}
				
				}
				
				return true;
			}



		} else if (groupName == "backingScrollList") {
			
			
			// List rows share one component rect, which is shifted per row; for example, row 2
			// with _nextItemDeltaY 80 moves down 160.
			componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			
			GUIAllyStateHandler.ListItemData itemData = _backingList [listItemIndex];
			
			CharAttrib charAttrib = itemData._itemCharSupporterInfo.CharAttrib;
			
			
			if (componentName == "kingdom") {
				
				// kingdomNameId indexes the texture list directly, so the list needs one entry per
				// kingdom id.
				GUI.DrawTexture (componentRect, component._texture2DList [charAttrib.kingdomNameId]);
				
				return true;
				
				
				
			} else if (componentName == "atk") {

				GUI.Label (componentRect, itemData._atk.ToString (), GUIMain._middleLeftLabel);

				return true;
				
				
				
			} else if (componentName == "def") {

				GUI.Label (componentRect, itemData._def.ToString (), GUIMain._middleLeftLabel);

				return true;
				
				
			} else if (componentName == "level") {
				
				GUI.Label (componentRect, charAttrib.level.ToString (), GUIMain._middleLeftLabel);
				
				return true;
				
				
			}else if (componentName == "icon") {
				
				GUI.DrawTexture(componentRect,component._texture2DList[0]);
       
                // Insets the portrait 3 pixels and fixes it at 62x62 inside the frame drawn just
                // above.
                componentRect.x += 3;
                componentRect.y += 3;
                componentRect.width = 62;
                componentRect.height = 62;
				GUI.DrawTexture (componentRect, itemData._itemCharSupporterInfo.getDisplayIcon ());
				
				return true;
				
				
			} else if (componentName == "playerName") {
				
				GUI.Label (componentRect, itemData._nickname, GUIMain._middleCenterLabel);
				
				return true;
				
				
				
				
			} else if (componentName == "rank") {
				
				GUI.Label (componentRect, itemData._rank, GUIMain._middleLeftLabel);
				
				
				return true;
				
				
			} else if (componentName == "zhanLi") {
				
				GUI.Label (componentRect, itemData._totalZhanLi.ToString (), GUIMain._middleLeftLabel);
				
				return true;
				
				
			} else if (componentName == "charName") {
				
				GUI.Label (componentRect, itemData._itemCharSupporterInfo.getDisplayName (TextResLang.textResInstance), GUIMain._middleLeftLabel);
				
				return true;
				
				
			} else if (componentName == "star") {
				
				ItemCharSupporterInfo charSupporterInfo = itemData._itemCharSupporterInfo;
				
				if (charSupporterInfo != null && charSupporterInfo.canDisplayQuality ()) {
					
					int quality = charSupporterInfo.getQuality ();
					
					int maxQuality = charSupporterInfo.getMaxQuality ();
					
					// Draws quality+1 filled stars, then empty ones up to maxQuality, each
					// advancing x by its texture width. For example, quality 2 with max 4 draws 3
					// filled and 2 empty stars.
					for (int i = 0; i <= quality; i++) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [1]);
						
						componentRect.x += component._texture2DList [1].width;
					}
					
					for (int i = quality+1; i <= maxQuality; i++) {
						
						GUI.DrawTexture (componentRect, component._texture2DList [0]);
						
						componentRect.x += component._texture2DList [0].width;
					}
				}
				
				
				return true;

			} else if (componentName == "backingType") {
				// A positive _isAlly picks text 90, anything else text 91.
				GUI.Label (componentRect, itemData._isAlly > 0 ? TextResLang.get (GameConfig.TextResGroupEnum.Extra, 90) : TextResLang.get (GameConfig.TextResGroupEnum.Extra, 91), GUIMain._middleCenterLabel);
				
				return true;
			} else if (componentName == "allyPoint") {
				// The suffix follows the same _isAlly test as backingType: "+10" when positive,
				// "+5" otherwise.
				GUI.Label (componentRect, TextResLang.get (GameConfig.TextResGroupEnum.Extra, 92) + (itemData._isAlly > 0 ? "+10" : "+5"), GUIMain._middleCenterLabel);
				
				return true;
				
				
			} else if (componentName == "checkBox") {
				
				// Texture 1 is the empty box, and texture 2 is drawn over it only on the row held
				// in _selectedListItemData.
				GUI.DrawTexture (componentRect, component._texture2DList [1]);
				
				if (_selectedListItemData == itemData) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [2]);
				}
				return true;
				
			}

		}
		
		return false;
	}

	void loadAllyBackingList() {

		if (GameConfig.OnlineMode) {

			GameLoadAllyBackingListCmd cmd = new GameLoadAllyBackingListCmd ();
			
			
			
			GameConnectionEvent.Instance.excuteCmd (cmd);
		}

	}


	/// <summary>
	/// The list is cleared before refilling, so a failed result leaves an empty list. A selection
	/// from the old rows stays in _selectedListItemData.
	/// </summary>
	void loadAllyBackingListResult(bool result, Dictionary<string, GameConnectionData> allyDataList) {
		

		
		_backingList.Clear ();
		
		if (result) {
		
			          GUIAllyStateHandler.getListItemData (_backingList, allyDataList);
		}
		

		
		changeMode ();
	}

	/// <summary>
	/// With the default argument, the scroll position is reset whenever the count is updated.
	/// </summary>
	void changeMode(bool resetScrollPos = true)
	{
		_backingScrollListGroup._listItemDetail._curItemCount = _backingList != null ? _backingList.Count : 0;
		
		GUIMain.Instance.fixScrollPos (_backingScrollListGroup, resetScrollPos);
	}

    /// <summary>
    /// Does nothing on failure or when the stage id does not resolve to a stage. Otherwise it
    /// queues the "zhengTao" popup with this object as its handler.
    /// </summary>
    void startStageResult(bool result, int stageInfoId, long stageRecordId)
    {
        if (result)
        {
            StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfoId);

            if (!stageInfo)
            {
                return;
            }

            PopupInfo popupInfo = PopupInfo.Create(this, "zhengTao", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11), PopupType.MANUAL_CANCEL);

            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }
}
