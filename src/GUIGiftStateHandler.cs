/*
 * Shows a seven-day login gift calendar for five separate tracks: a daily track, a paid track and
 * three VIP tiers. init creates one list per track and requests each list, either as a server
 * command when online or through an offline loader callback. getGiftListResult turns each result
 * into display entries. changeMode points _displayDayLoginGiftList at one track's list and picks
 * the highlighted day from the inventory counters. The draw and button callbacks then read that
 * list and those counters. A claim button goes through getGift, which checks the selected day and
 * flags before sending a claim request; the claim result handlers show a popup naming the gift.
 * Online result handlers are attached in enterState and detached in leaveState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Implements PopupHandler so that the "BuyVip" popups this class creates with itself as owner send
/// their button presses back to onPopupButtonPressed.
/// </summary>
public class GUIGiftStateHandler : GUIStateHandler, PopupHandler
{

	/// <summary>
	/// Gold coin price of a paid-track claim. It is drawn by the "price" component, and
	/// getPayDayLoginGift compares it against the inventory gold coins before sending any request.
	/// </summary>
	public const int		PAY_GOLDCOIN = 15;
	

    /// <summary>
    /// Selects which of the five gift lists, and which pair of inventory counters (claimed count
    /// and can-claim flag), drive the drawing and claiming.
    /// </summary>
    public enum Mode
    {
        DAY_LOGIN_GIFT,
		PAY_DAY_LOGIN_GIFT,
		VIP1_DAY_LOGIN_GIFT,
		VIP2_DAY_LOGIN_GIFT,
		VIP3_DAY_LOGIN_GIFT,
    };
	
    /// <summary>
    /// Start of the seven-day window, parsed in changeMode; _endDate is six days after it, so the
    /// range is inclusive on both ends.
    /// </summary>
    DateTime 	_startDate;
    DateTime 	_endDate;
      
    /// <summary>
    /// Built once per changeMode and drawn by the "startDate" component on every GUI pass, so the
    /// text lookups and date formatting are not repeated each frame.
    /// </summary>
    string 		_formatedDayLoginDate;
    
	/// <summary>
	/// One-based day number of the highlighted calendar cell, and 0 before anything is chosen.
	/// changeMode sets it to the claimed count plus the can-claim flag, so a claimed count of 2
	/// with flag 1 highlights day 3.
	/// </summary>
	int 		_selectDay = 0;
	
    // call back item
    public class ListItemCharSupporterResourceInfo
    {
		public int 							_day;					
		public int 							_fame;
		public int							_exp;
		public int							_goldcoin;
		public int							_cash;
		public int							_qty;  
        public ItemCharSupporterInfo		_itemCharSupporterInfo;		
    }
	
    /// <summary>
    /// A reference to one of the five lists below, not a copy, so a later list refresh is seen
    /// without calling changeMode again. It stays null until changeMode first runs.
    /// </summary>
    List<ListItemCharSupporterResourceInfo>    _displayDayLoginGiftList;
	
	/// <summary>
	/// Backing lists that getGiftListResult clears and refills. Drawing and the claim popup find
	/// day d at index d-1, so the order in which entries arrive, not their _day field, decides
	/// which gift appears under which day.
	/// </summary>
	List<ListItemCharSupporterResourceInfo>    _dayLoginGiftList;
	List<ListItemCharSupporterResourceInfo>    _payDayLoginGiftList;
	List<ListItemCharSupporterResourceInfo>    _vip1LoginGiftList;
	List<ListItemCharSupporterResourceInfo>    _vip2LoginGiftList;
	List<ListItemCharSupporterResourceInfo>    _vip3LoginGiftList;

    /// <summary>
    /// Bitmap font used only to draw the quantity number over a gift cell.
    /// </summary>
    GuiTextureFont              _guiTextureFont;	
    
    Mode						_selectedMode;
	/// <summary>
	/// Drawn into the "shangChengLogMsg" background only in paid mode and only when it is not null.
	/// </summary>
	ItemMallManager				_itemmallManager;
	bool						_purchasing;
	string						_retryValidateOrderGuid;
	int							_validateCount = 0;
	float						_retryValidateTime = 0;
	
	/// <summary>
	/// Radio-button group for the track options; enterState marks the button named in its parameter
	/// as selected there.
	/// </summary>
	GUIMain.GUIComponentGroup	_giftOptionBtnGroup;
	/// <summary>
	/// The buy-VIP button, whose _visible flag updateBuyVipButton recomputes on every mode change.
	/// </summary>
	GUIMain.GUIComponent		_btnBuyVip;
	
	int							MAX_VALIDATE_COUNT = 2;
	float						RETRY_VALIDATE_DELAY_TIME = 5.0f;

	/// <summary>
	/// Runs setup. The lists are created before any request goes out, because a result callback
	/// starts by calling Clear on its target list and needs the list to exist.
	/// </summary>
	public override void init ()
	{
        _dayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();
        _payDayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();
		_vip1LoginGiftList = new List<ListItemCharSupporterResourceInfo>();
		_vip2LoginGiftList = new List<ListItemCharSupporterResourceInfo>();
        _vip3LoginGiftList = new List<ListItemCharSupporterResourceInfo>();
		
		// In offline mode the stored day-login and VIP start dates are reset before the offline
		// lists are loaded.
		if(!GameConfig.OnlineMode){
			OfflineManager.Instance.resetDayLoginStartDate();
			OfflineManager.Instance.resetVipLoginStartDate();
		}
		
        _guiTextureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");

        // The daily track is the default until enterState or a radio button chooses another one.
        _selectedMode = Mode.DAY_LOGIN_GIFT;

        // load data
        getDayLoginGiftList();
        getPayDayLoginGiftList();
		getVip1LoginGiftList();
		getVip2LoginGiftList();
        getVip3LoginGiftList();
        
		GUIMain.GUIComponentGroup 	giftLoginGroup;
		
		// The buy-VIP button is looked up once here and kept, so updateBuyVipButton can toggle it
		// without repeating the lookup.
		giftLoginGroup = GUIMain.Instance.getGUIComponentGroup("giftLogin");
		_btnBuyVip = GUIMain.Instance.getGUIComponent(giftLoginGroup,"btnBuyVip");
		
		_giftOptionBtnGroup = GUIMain.Instance.getGUIComponentGroup("giftOptionBtn");		
	}

	/// <summary>
	/// Name this state handler reports for itself.
	/// </summary>
	public override string getName ()
	{
		return "Gift";
	}

	/// <summary>
	/// Attaches the result handlers when flag is true and detaches them when it is false; it does
	/// nothing offline, where results come through the callbacks passed to the loader. Detaching
	/// with a new delegate instance works because delegates compare equal by target and method.
	/// </summary>
	void setGameConnectionEventHandler(bool flag) 
	{
		if(!GameConfig.OnlineMode) 
			return;

		if(flag) 
		{
			GameConnection.getDayLoginGiftListEvent += new GameConnection.OnGetDayLoginGiftListDelegate(getDayLoginGiftListResult);
			GameConnection.getPayDayLoginGiftListEvent += new GameConnection.OnGetPayDayLoginGiftListDelegate(getPayDayLoginGiftListResult);
			// The online VIP list event feeds _vip1LoginGiftList, and the online VIP claim event
			// below goes to getVip1LoginGiftResult, which uses the shared claim result path.
			GameConnection.getVipLoginGiftListEvent += new GameConnection.OnGetVipLoginGiftListDelegate(getVip1LoginGiftListResult);
			// The claim result events sit on the GameConnectionEvent instance, so they are bound
			// only when that instance exists; the list events are static and are always bound.
			if( GameConnectionEvent.Instance != null ) 
			{
				GameConnectionEvent.Instance.getDayLoginGiftEvent += new GameConnectionEvent.OnGetDayLoginGiftDelegate(getDayLoginGiftResult);
				GameConnectionEvent.Instance.getPayDayLoginGiftEvent += new GameConnectionEvent.OnGetPayDayLoginGiftDelegate(getPayDayLoginGiftResult);
				GameConnectionEvent.Instance.getVipLoginGiftEvent += new GameConnectionEvent.OnGetVipLoginGiftDelegate(getVip1LoginGiftResult);
			}
		}
		else 
		{
			GameConnection.getDayLoginGiftListEvent -= new GameConnection.OnGetDayLoginGiftListDelegate(getDayLoginGiftListResult);
			GameConnection.getPayDayLoginGiftListEvent -= new GameConnection.OnGetPayDayLoginGiftListDelegate(getPayDayLoginGiftListResult);
			GameConnection.getVipLoginGiftListEvent -= new GameConnection.OnGetVipLoginGiftListDelegate(getVip1LoginGiftListResult);
			if( GameConnectionEvent.Instance != null ) 
			{
				GameConnectionEvent.Instance.getDayLoginGiftEvent -= new GameConnectionEvent.OnGetDayLoginGiftDelegate(getDayLoginGiftResult);
				GameConnectionEvent.Instance.getPayDayLoginGiftEvent -= new GameConnectionEvent.OnGetPayDayLoginGiftDelegate(getPayDayLoginGiftResult);
				GameConnectionEvent.Instance.getVipLoginGiftEvent -= new GameConnectionEvent.OnGetVipLoginGiftDelegate(getVip1LoginGiftResult);
			}
		}
	}

	/// <summary>
	/// Attaches the handlers, then uses the optional button-name parameter to choose the mode. A
	/// non-null parameter of any other type than EnterStateStringParam throws at the cast. A null
	/// parameter keeps the last mode.
	/// </summary>
	public override void enterState (EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		
		if(param != null )
		{
			string 		pressedBtnName = ((EnterStateStringParam) param)._stringParam;
			GUIMain.Instance.selectGUIComponent(_giftOptionBtnGroup, pressedBtnName);
            // An unrecognised name is logged as an error and leaves _selectedMode as it was.
            if(pressedBtnName == "radDayLogin" ) _selectedMode = Mode.DAY_LOGIN_GIFT;
            else if(pressedBtnName == "radCharge" ) _selectedMode = Mode.PAY_DAY_LOGIN_GIFT;
            else if(pressedBtnName == "radVip1" ) _selectedMode = Mode.VIP1_DAY_LOGIN_GIFT;
			else if(pressedBtnName == "radVip2" ) _selectedMode = Mode.VIP2_DAY_LOGIN_GIFT;
			else if(pressedBtnName == "radVip3" ) _selectedMode = Mode.VIP3_DAY_LOGIN_GIFT;
			else Debug.LogError("No support: " + pressedBtnName);
		}
        
        // Always runs, so the display list, highlighted day, date text and buy-VIP button are
        // rebuilt from the current inventory on every entry.
        changeMode(_selectedMode);
	}

	
	/// <summary>
	/// Detaches the online handlers so results that arrive after leaving are no longer handled
	/// here.
	/// </summary>
	public override void leaveState() 
	{
		setGameConnectionEventHandler(false);
	}
	
	/// <summary>
	/// Handles OK on the "chargeGoldcoin" and "BuyVip" popups by switching to the shop state,
	/// opened on its gold or VIP page. It returns true for every popup id and button, whether or
	/// not it acted.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if(popupId == "chargeGoldcoin") 
		{
			if(buttonType == PopupButtonType.OK)
			{
				GUIStateHandler			shopHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
				EnterStateStringParam 	param = new EnterStateStringParam();
				param._stringParam = "chargeGoldcoin";
				GUIMainEventHandler.Instance.updateState(shopHandler,param);
            }
			return true;
		}
		else if(popupId == "BuyVip") 
		{
			if(buttonType == PopupButtonType.OK)
			{
				GUIStateHandler			shopHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
				EnterStateStringParam 	param = new EnterStateStringParam();
				param._stringParam = "vip";
				GUIMainEventHandler.Instance.updateState(shopHandler, param);
			}
			return true;
		}
		return true;
	}
    /// <summary>
    /// Routes button presses by group and component name. It returns true when handled and false
    /// otherwise, so the caller can apply its own default.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string          groupName = componentGroup._groupName;
        string          componentName = component._name;
		
		if (groupName == "giftOptionBtn")
        {
            if (componentName == "radDayLogin")
            {
                changeMode(Mode.DAY_LOGIN_GIFT);
                return true;
            }
			else if (componentName == "radCharge")
            {
                changeMode(Mode.PAY_DAY_LOGIN_GIFT);
                return true;
            }
			else if (componentName == "radVip1")
            {
                changeMode(Mode.VIP1_DAY_LOGIN_GIFT);
                return true;
            }
			else if (componentName == "radVip2")
            {
                changeMode(Mode.VIP2_DAY_LOGIN_GIFT);
                return true;
            }
			else if (componentName == "radVip3")
            {
                changeMode(Mode.VIP3_DAY_LOGIN_GIFT);
                return true;
            }
			else if (componentName == "radChengJiu")
            {
                // This option leaves the gift screen for a different state handler instead of
                // changing the mode.
                GUIStateHandler         handler = attachComponentTo<GUIChengJiuStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(handler, null);
                return true;
            }				
        }
        else if (groupName == "giftLogin")
        {
            if (componentName == "btnBack")
            {
                GUIStateHandler         handler = attachComponentTo<GUIMainStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(handler, null);
                return true;
            }
            else if (componentName == "btnGetGift" || componentName == "btnPayGift" || componentName == "btnGetVip1Gift" || componentName == "btnGetVip2Gift" || componentName == "btnGetVip3Gift")
            {
                getGift();
                return true;
            }
			else if (componentName == "btnBuyVip")
            {
				// Same shop transition as OK on the "BuyVip" popup.
				GUIStateHandler			shopHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
				EnterStateStringParam 	param = new EnterStateStringParam();
				param._stringParam = "vip";
				GUIMainEventHandler.Instance.updateState(shopHandler, param);
				return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Custom drawing for the dummy components, called on every GUI pass. It returns true when it
    /// has drawn, or deliberately skipped, the component, and false to leave the component to
    /// default drawing.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string          groupName = componentGroup._groupName;
        string          componentName = component._name;
        Rect            componentRect = component._rect;
		
		if (groupName == "giftLogin")
		{
			
            if (componentName == "startDate")
            {
                // The shared label style is turned black only for this label and restored at once,
                // so other labels that use the style keep their colour.
                Color bakColor = GUIMain._middleCenterLabel.normal.textColor;
                GUIMain._middleCenterLabel.normal.textColor = Color.black;
                GUI.Label(componentRect, _formatedDayLoginDate, GUIMain._middleCenterLabel);
                GUIMain._middleCenterLabel.normal.textColor = bakColor;
				return true;
            }
            else if (componentName == "day")
            {
                // Lays out one row of seven cells, 126 px apart; the j loop runs once, and the 135
                // px row step only matters if that loop is widened.
                Rect        iterRect = componentRect;
                for(int j=0; j<1; ++j)
                {
                    for(int i=0; i<7; ++i)
                    {
                        // Labels the cells j*7+i+1, which gives days 1 to 7 for the single row.
                        GUI.Label(iterRect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 59), j*7+i+1), GUIMain._middleCenterLabel);
                        iterRect.x += 126;
                    }
                    iterRect.x = componentRect.x;
                    iterRect.y += 135;
                }
                return true;
            }
            else if (componentName == "icon")
            {
                Rect            iterRect = componentRect;
                for(int j=0; j<1; ++j)
                {
                    for (int i=0; i<7; ++i)
                    {
                        int     day = j*7+i+1;
                        // The first click on a cell selects that day; a second click on the
                        // already selected day opens the card popup, but only for item, char or
                        // supporter gifts.
                        if (GUIMain.Instance.drawDummyButton(iterRect))
                        {
                            if (_selectDay == day)
                            {
                                // The count check guards the index day-1 against a list shorter
                                // than seven entries.
                                if (_displayDayLoginGiftList.Count >= day && _displayDayLoginGiftList[day-1]._itemCharSupporterInfo != null)
                                    GUIPopupCardStateHandler.Instance.display(_displayDayLoginGiftList[day-1]._itemCharSupporterInfo, false);
                            }
                            else
                                _selectDay = day;
                        }

                        // Texture 1 marks the selected cell and texture 0 the others.
                        if (day == _selectDay)
                            GUI.DrawTexture(iterRect, component._texture2DList[1]);
                        else
                            GUI.DrawTexture(iterRect, component._texture2DList[0]);

                        // Days with no entry in the list get only the background texture.
                        if (_displayDayLoginGiftList.Count >= day)
                        {
                            Rect    backupRect = iterRect;

                            // Inside the group, coordinates are relative to the cell, which is why
                            // the icon and star rects below use small local offsets such as x = 6.
                            GUI.BeginGroup(backupRect);

                            ListItemCharSupporterResourceInfo   giftInfo = _displayDayLoginGiftList[day-1];
                            if (giftInfo._itemCharSupporterInfo != null)
                            {
                                iterRect.x = 6;
                                iterRect.y = 0;
                                iterRect.width = 92;
                                iterRect.height = 94;
                                GUI.DrawTexture(iterRect, giftInfo._itemCharSupporterInfo.getDisplayIcon());

                                Rect    starRect = iterRect;
                                if (giftInfo._itemCharSupporterInfo.canDisplayQuality())
                                {
                                    int     quality = giftInfo._itemCharSupporterInfo.getQuality();
                                    // Centres quality+1 stars spaced 19 px apart and then shifts
                                    // them 6 px left; with a width of 110 and quality 2 this gives
                                    // (110 - 57) / 2 - 6 = 20.5.
                                    starRect.x = (componentRect.width - (quality+1)*19) / 2 - 6;
                                    starRect.y = 65;
                                    starRect.width = 27;
                                    starRect.height = 24;
                                    // The loop runs from 0 to quality inclusive, so quality 0
                                    // still draws one star.
                                    for (int k=0; k<=quality; ++k)
                                    {
                                        GUI.DrawTexture(starRect, component._texture2DList[4]);
                                        starRect.x += 19;
                                    }
                                }
                            }
                            else if (giftInfo._cash > 0)
                            {
                                iterRect.width = component._texture2DList[3].width;
                                iterRect.height = component._texture2DList[3].height;
                                // The icon is centred in the cell at its own texture size and
                                // raised 10 px to leave room for the quantity line.
                                iterRect.x = (componentRect.width - iterRect.width) / 2;
                                iterRect.y = (componentRect.height - iterRect.height) / 2 - 10;
                                GUI.DrawTexture(iterRect, component._texture2DList[3]);
                            }
                            else if (giftInfo._goldcoin > 0)
                            {
                                iterRect.width = component._texture2DList[2].width;
                                iterRect.height = component._texture2DList[2].height;
                                iterRect.x = (componentRect.width - iterRect.width) / 2;
                                iterRect.y = (componentRect.height - iterRect.height) / 2 - 10;
                                GUI.DrawTexture(iterRect, component._texture2DList[2]);
                            }
                            else if (giftInfo._exp > 0)
                            {
                                iterRect.width = component._texture2DList[5].width;
                                iterRect.height = component._texture2DList[5].height;
                                iterRect.x = (componentRect.width - iterRect.width) / 2;
                                iterRect.y = (componentRect.height - iterRect.height) / 2 - 10;
                                GUI.DrawTexture(iterRect, component._texture2DList[5]);
                            }
                            
                            // A quantity of 1 is not written; larger quantities are drawn centred
                            // along the lower strip of the cell.
                            if (giftInfo._qty > 1)
                            {
                                iterRect.x = 0;
                                iterRect.y = 65;
                                iterRect.width = componentRect.width;
                                iterRect.height = 26;
                                _guiTextureFont.drawString(iterRect, giftInfo._qty.ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter);
                            }
                            GUI.EndGroup();
                        }
                        
                        iterRect.x += 126;
                    }
                    iterRect.x = componentRect.x;
                    iterRect.y += 135;
                }
                
                return true;
            } 
			else if (componentName == "arrow") 
			{
				// Draws connecting arrows after days 1 to 6 while the day is below the claimed
				// count plus the can-claim flag, and stops at the first day that fails. A claimed
				// count of 3 with flag 1 gives arrows after days 1, 2 and 3.
				Rect	iterRect = componentRect;
				bool	exit = false;
				// The exit flag carries the inner break out to the outer loop, so no further cells
				// are drawn once a day fails.
				for(int j=0; j<1; ++j)
				{
					for (int i=0; i<6; ++i)
					{
						int     day = j*7+i+1;
						if(_selectedMode == Mode.DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag
							|| _selectedMode == Mode.PAY_DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag
							|| _selectedMode == Mode.VIP1_DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotVip1LoginGiftCount + Inventory.mainInstance.canGotVip1LoginGiftFlag 
							|| _selectedMode == Mode.VIP2_DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotVip2LoginGiftCount + Inventory.mainInstance.canGotVip2LoginGiftFlag
							|| _selectedMode == Mode.VIP3_DAY_LOGIN_GIFT && day < Inventory.mainInstance.gotVip3LoginGiftCount + Inventory.mainInstance.canGotVip3LoginGiftFlag)
						{
							GUI.DrawTexture(iterRect, component._texture2DList[1]);
						}else
						{
							exit = true;
							break;
						}
						
						iterRect.x += 126;
					}
					if(exit == true)
					{
						break;
					}else
					{
						iterRect.x = componentRect.x;
						iterRect.y += 135;
					}
					
				}
				return true;
			}
			else if (componentName == "tick") 
			{
				// Draws ticks on days 1 to 7 up to and including the claimed count, so a claimed
				// count of 3 ticks days 1, 2 and 3 and stops there.
				Rect	iterRect = componentRect;
				bool	exit = false;
				for(int j=0; j<1; ++j)
				{
					for (int i=0; i<7; ++i)
					{
						int     day = j*7+i+1;
						if(_selectedMode == Mode.DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotDayLoginGiftCount
							|| _selectedMode == Mode.PAY_DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotPayDayLoginGiftCount
							|| _selectedMode == Mode.VIP1_DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotVip1LoginGiftCount 
							|| _selectedMode == Mode.VIP2_DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotVip2LoginGiftCount
							|| _selectedMode == Mode.VIP3_DAY_LOGIN_GIFT && day <= Inventory.mainInstance.gotVip3LoginGiftCount)
						{
							GUI.DrawTexture(iterRect, component._texture2DList[1]);
						}else
						{
							exit = true;
							break;
						}
						iterRect.x += 126;
					}
					if(exit == true)
					{
						break;
					}else
					{
						iterRect.x = componentRect.x;
						iterRect.y += 135;
					}					
				}
				return true;
			}
            else if (componentName == "gotGift")
            {
                // The got-gift stamp shows when the selected day is strictly below the claimed
                // count; with a claimed count of 3, selecting day 2 shows it and selecting day 3
                // does not.
                if (_selectedMode == Mode.DAY_LOGIN_GIFT && _selectDay < Inventory.mainInstance.gotDayLoginGiftCount)
                    GUI.DrawTexture(componentRect, component._texture2DList[0]);
                else if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _selectDay < Inventory.mainInstance.gotPayDayLoginGiftCount)
                    GUI.DrawTexture(componentRect, component._texture2DList[0]);
                else if (_selectedMode == Mode.VIP1_DAY_LOGIN_GIFT && _selectDay < Inventory.mainInstance.gotVip1LoginGiftCount)
                    GUI.DrawTexture(componentRect, component._texture2DList[0]);
                else if (_selectedMode == Mode.VIP2_DAY_LOGIN_GIFT && _selectDay < Inventory.mainInstance.gotVip2LoginGiftCount)
                    GUI.DrawTexture(componentRect, component._texture2DList[0]);
                else if (_selectedMode == Mode.VIP3_DAY_LOGIN_GIFT && _selectDay < Inventory.mainInstance.gotVip3LoginGiftCount)
                    GUI.DrawTexture(componentRect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "btnGetGift")
            {
                // The claim button is drawn only in its own mode and only when the selected day is
                // the claimed count or the one after. With a claimed count of 3 it shows on days 3
                // and 4, but only day 4 actually sends a claim in getGift.
                if (_selectedMode == Mode.DAY_LOGIN_GIFT)
                {
                    if (_selectDay == Inventory.mainInstance.gotDayLoginGiftCount || _selectDay == Inventory.mainInstance.gotDayLoginGiftCount + 1)
                        GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
            }
			else if (componentName == "btnPayGift")
			{
                if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT)
                {
                    if (_selectDay == Inventory.mainInstance.gotPayDayLoginGiftCount
                        || _selectDay == Inventory.mainInstance.gotPayDayLoginGiftCount + 1)
                        GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
			}
			else if (componentName == "btnGetVip1Gift")
			{
                if (_selectedMode == Mode.VIP1_DAY_LOGIN_GIFT)
                {
                    if (_selectDay == Inventory.mainInstance.gotVip1LoginGiftCount
                        || _selectDay == Inventory.mainInstance.gotVip1LoginGiftCount + 1)
                        GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
			}
			else if (componentName == "btnGetVip2Gift")
			{
                if (_selectedMode == Mode.VIP2_DAY_LOGIN_GIFT)
                {
                    if (_selectDay == Inventory.mainInstance.gotVip2LoginGiftCount
                        || _selectDay == Inventory.mainInstance.gotVip2LoginGiftCount + 1)
                        GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
			}
			else if (componentName == "btnGetVip3Gift")
			{
                if (_selectedMode == Mode.VIP3_DAY_LOGIN_GIFT)
                {
                    if (_selectDay == Inventory.mainInstance.gotVip3LoginGiftCount
                        || _selectDay == Inventory.mainInstance.gotVip3LoginGiftCount + 1)
                        GUIMain.Instance.drawNormalButton(componentGroup, listItemIndex, component);
                }
                return true;
			}
			else if(componentName == "price")
			{
				// In paid mode this draws a background, the coin icon offset by (40, 25) at its
				// texture size, and then the PAY_GOLDCOIN price 80 px further right. Rect is a
				// struct, so these changes only affect the local copy.
				if(_selectedMode == Mode.PAY_DAY_LOGIN_GIFT)
				{
					GUI.DrawTexture(componentRect, component._texture2DList[1]);
					componentRect.x += 40.0f;
					componentRect.y += 25.0f;
					componentRect.width = component._texture2DList[2].width;
					componentRect.height = component._texture2DList[2].height;
					GUI.DrawTexture(componentRect, component._texture2DList[2]);
					componentRect.x += 80.0f;
					GUI.Label(componentRect, PAY_GOLDCOIN.ToString(), GUIMain._middleCenterLabel);
				}
				return true;
			}
        }
		else if(groupName == "shangChengLogMsg")
		{
			// In paid mode the background is handed to the item mall log drawer. Every component
			// of this group returns true, which suppresses default drawing for the whole group in
			// all modes.
			if(componentName == "bg"){
				if(_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _itemmallManager != null )
				{
					Texture2D 	logBgTexture = component._texture2DList[1];
					_itemmallManager.DrawGUI(componentRect, logBgTexture);					
				}
			}
			return true;
		}
        
        return false;
    }

    /// <summary>
    /// Online, this sends the list command and the result comes back through
    /// GameConnection.getDayLoginGiftListEvent; offline, the loader calls getDayLoginGiftListResult
    /// directly.
    /// </summary>
    void getDayLoginGiftList()
    {
        if (GameConfig.OnlineMode)
        {
            GameGetDayLoginGiftListCmd      cmd = new GameGetDayLoginGiftListCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            OfflineManager.Instance.ResourceLoader.getDayLoginGiftList(new OfflineResourceLoader.GetDayLoginGiftListResultDelegate(getDayLoginGiftListResult));
        }
    }
	void getPayDayLoginGiftList()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetPayDayLoginGiftListCmd      cmd = new GameGetPayDayLoginGiftListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.ResourceLoader.getPayDayLoginGiftList(new OfflineResourceLoader.GetPayDayLoginGiftListResultDelegate(getPayDayLoginGiftListResult));
		}
	}
	void getVip1LoginGiftList()
	{
		if(GameConfig.OnlineMode)
		{
			GameGetVipLoginGiftListCmd cmd = new GameGetVipLoginGiftListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}else{
			OfflineManager.Instance.ResourceLoader.getVip1LoginGiftList(new OfflineResourceLoader.GetVipLoginGiftListResultDelegate(getVip1LoginGiftListResult));
		}
	}
	
	/// <summary>
	/// Online, this sends the same VIP list command as getVip1LoginGiftList; only the offline path
	/// uses a tier-specific loader and result handler.
	/// </summary>
	void getVip2LoginGiftList()
	{
		if(GameConfig.OnlineMode)
		{
			Debug.Log("Tmp tmp tmp...");
			GameGetVipLoginGiftListCmd cmd = new GameGetVipLoginGiftListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}else{
			OfflineManager.Instance.ResourceLoader.getVip2LoginGiftList(new OfflineResourceLoader.GetVipLoginGiftListResultDelegate(getVip2LoginGiftListResult));
		}
	}

    void getVip3LoginGiftList()
    {
        if(GameConfig.OnlineMode)
        {
            Debug.Log("Tmp tmp tmp...");   
            GameGetVipLoginGiftListCmd cmd = new GameGetVipLoginGiftListCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }else{
            OfflineManager.Instance.ResourceLoader.getVip3LoginGiftList(new OfflineResourceLoader.GetVipLoginGiftListResultDelegate(getVip3LoginGiftListResult));   
        }
    }
   
    /// <summary>
    /// Starts a claim for the selected mode. A claim is sent only when the selected day is the
    /// claimed count plus one and the can-claim flag is positive; otherwise a notice popup appears.
    /// VIP tier n first needs vipLevel of at least n, and without it a "BuyVip" popup owned by this
    /// handler offers OK and CANCEL.
    /// </summary>
    void getGift()
    {
        PopupInfo   popupInfo = null;
        switch(_selectedMode)
        {
        case Mode.DAY_LOGIN_GIFT:
            // With a claimed count of 2 and flag 1, selecting day 3 claims the gift, while
            // selecting day 2 or day 4 shows the notice popup.
            if (_selectDay == Inventory.mainInstance.gotDayLoginGiftCount+1 &&
                Inventory.mainInstance.canGotDayLoginGiftFlag > 0)
                getDayLoginGift();
            else
                popupInfo = PopupInfo.Create(null, "GetGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 157),
                                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            break;
		case Mode.PAY_DAY_LOGIN_GIFT:
			if (_selectDay == Inventory.mainInstance.gotPayDayLoginGiftCount+1 &&
				Inventory.mainInstance.canGotPayDayLoginGiftFlag > 0)
			getPayDayLoginGift();
			else
				popupInfo = PopupInfo.Create(null, "GetGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 157),
				                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
			break;			
		case Mode.VIP1_DAY_LOGIN_GIFT:
            if (Inventory.mainInstance.vipLevel > 0)
            {
    			if (_selectDay == Inventory.mainInstance.gotVip1LoginGiftCount+1 &&
    				Inventory.mainInstance.canGotVip1LoginGiftFlag > 0)
    				getVip1LoginGift();
    			else
    				popupInfo = PopupInfo.Create(null, "GetGift", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 159), 1),
    				                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            }
            else
            {
                popupInfo = PopupInfo.Create(this, "BuyVip", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 158), 1),
    		        		                  PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1);
            }
            break;
		case Mode.VIP2_DAY_LOGIN_GIFT:
            if (Inventory.mainInstance.vipLevel > 1)
            {
                if (_selectDay == Inventory.mainInstance.gotVip2LoginGiftCount+1 &&
                    Inventory.mainInstance.canGotVip2LoginGiftFlag > 0)
                    getVip2LoginGift();
                else
                    popupInfo = PopupInfo.Create(null, "GetGift", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 159), 2),
                                                  PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            }
            else
            {
    			popupInfo = PopupInfo.Create(this, "BuyVip", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 158), 2),
    			                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1);
            }
			break;
        case Mode.VIP3_DAY_LOGIN_GIFT:
            if (Inventory.mainInstance.vipLevel > 2)
            {
                if (_selectDay == Inventory.mainInstance.gotVip3LoginGiftCount+1 &&
                    Inventory.mainInstance.canGotVip3LoginGiftFlag > 0)
                    getVip3LoginGift();
                else
                    popupInfo = PopupInfo.Create(null, "GetGift", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 159), 3),
                                                  PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            }
            else
            {
                popupInfo = PopupInfo.Create(this, "BuyVip", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 158), 3),
                                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1);
            }
            break;
        }
        // Only the notice and buy-VIP paths set a popup; a sent claim shows nothing here, and its
        // popup comes from the result handler.
        if (popupInfo != null)
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
    }

    /// <summary>
    /// The day sent is recomputed from the claimed count rather than taken from _selectDay; getGift
    /// has already checked that the two agree. Offline, the whole list is passed so the manager can
    /// look up the gift itself.
    /// </summary>
    void getDayLoginGift()
    {
        if (GameConfig.OnlineMode)
        {
            GameGetDayLoginGiftCmd      cmd = new GameGetDayLoginGiftCmd();
            cmd._day = Inventory.mainInstance.gotDayLoginGiftCount+1;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            OfflineManager.Instance.getDayLoginGift(Inventory.mainInstance.gotDayLoginGiftCount+1, _dayLoginGiftList,
                                                    new OfflineManager.GetDayLoginGiftResultDelegate(getDayLoginGiftResult));
        }
    }
	void getPayDayLoginGift()
	{
		// With fewer gold coins than the price, the buy-gold box opens and no claim is sent.
		if(Inventory.mainInstance.goldcoin < PAY_GOLDCOIN) 
		{
			GUIMain.Instance.callBuyGoldBox();
			return;
		}
		
		if (GameConfig.OnlineMode)
		{
			GameGetPayDayLoginGiftCmd      cmd = new GameGetPayDayLoginGiftCmd();
			cmd._day = Inventory.mainInstance.gotPayDayLoginGiftCount+1;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.getPayDayLoginGift(Inventory.mainInstance.gotPayDayLoginGiftCount+1, _payDayLoginGiftList,
			                                        new OfflineManager.GetPayDayLoginGiftResultDelegate(getPayDayLoginGiftResult));
		}
	}
	/// <summary>
	/// Online, the day goes out in the shared VIP claim command; offline, the tier's own list and
	/// result callback are used.
	/// </summary>
	void getVip1LoginGift()
	{
        if (GameConfig.OnlineMode)
        {
            GameGetVipLoginGiftCmd      cmd = new GameGetVipLoginGiftCmd();
            cmd._day = Inventory.mainInstance.gotVip1LoginGiftCount+1;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            OfflineManager.Instance.getVip1LoginGift(Inventory.mainInstance.gotVip1LoginGiftCount+1, _vip1LoginGiftList,
                                                     new OfflineManager.GetDayLoginGiftResultDelegate(getVip1LoginGiftResult));
        }
	}
    
    /// <summary>
    /// Online, this uses the same VIP claim command type as tier 1, carrying only the day number
    /// from the tier-2 counter.
    /// </summary>
    void getVip2LoginGift()
    {
        if (GameConfig.OnlineMode)
        {
            Debug.Log("Tmp tmp tmp....");
			GameGetVipLoginGiftCmd      cmd = new GameGetVipLoginGiftCmd();
            cmd._day = Inventory.mainInstance.gotVip2LoginGiftCount+1; 
			GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            OfflineManager.Instance.getVip2LoginGift(Inventory.mainInstance.gotVip2LoginGiftCount+1, _vip2LoginGiftList,
                                                    new OfflineManager.GetDayLoginGiftResultDelegate(getVip2LoginGiftResult));            
        }
    }

    /// <summary>
    /// Same pattern as tier 2, with the day taken from the tier-3 counter.
    /// </summary>
    void getVip3LoginGift()
    {
        if (GameConfig.OnlineMode)
        {
            Debug.Log("Tmp tmp tmp....");
            GameGetVipLoginGiftCmd      cmd = new GameGetVipLoginGiftCmd();
            cmd._day = Inventory.mainInstance.gotVip3LoginGiftCount+1; 
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            OfflineManager.Instance.getVip3LoginGift(Inventory.mainInstance.gotVip3LoginGiftCount+1, _vip3LoginGiftList,
                                                     new OfflineManager.GetDayLoginGiftResultDelegate(getVip3LoginGiftResult));            
        }
    }

    /// <summary>
    /// Rebuilds the given list from a list result. The list is cleared first even on failure, so a
    /// failed load leaves that track with empty cells.
    /// </summary>
    void getGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData, List<ListItemCharSupporterResourceInfo> list)
    {
        list.Clear();
        if (result)
        {
            foreach (GameDayLoginGiftListData.Data data in dayLoginGiftListData._dataList)
            {
                ListItemCharSupporterResourceInfo   info = new ListItemCharSupporterResourceInfo();
                info._day = data._day;
                info._qty = data._qty;

                // Each known resource type copies the quantity into its own field. An unknown type
                // string still adds the entry, with only _day and _qty set.
                if (data._resourceType == "cash")
                    info._cash = data._qty;
                else if (data._resourceType == "fame")
                    info._fame = data._qty;
                else if (data._resourceType == "goldcoin")
                    info._goldcoin = data._qty;
                else if (data._resourceType == "exp")
                    info._exp = data._qty;
                else if (data._resourceType == "item")
                {
                    InvItemInfo     itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(data._itemOrCharInfoId);
                    // An item, char or supporter id that cannot be resolved drops the entry
                    // without adding it, which shifts every later gift one index down against its
                    // day.
                    if (itemInfo == null) continue;

                        // The gift's quantity and quality are built into the item data, so the
                        // card popup and icon reflect them.
                        InvItemData             itemData = InvItemData.createItemData(itemInfo, data._qty, data._quality);
                    info._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    info._itemCharSupporterInfo.ItemData = itemData;
                }
                else if (data._resourceType == "char")
                {
                    CharInfo            charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(data._itemOrCharInfoId);
                    if (charInfo == null) continue;

                        CharAttrib              charAttrib = CharAttrib.createCharAttrib(charInfo, data._quality);
                    info._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    info._itemCharSupporterInfo.CharAttrib = charAttrib;
                }
                else if (data._resourceType == "supporter")
                {
                    SupporterInfo       supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(data._itemOrCharInfoId);
                    if (supporterInfo == null) continue;

                        SupporterAttrib         supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, data._quality);
                    info._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    info._itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
                }

                list.Add(info);
            }
        }
    }
    /// <summary>
    /// The five list handlers differ only in which backing list they pass to the shared builder.
    /// </summary>
    void getDayLoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
    {
        getGiftListResult(result, dayLoginGiftListData, _dayLoginGiftList);
    }
	void getPayDayLoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
	{
		getGiftListResult(result, dayLoginGiftListData, _payDayLoginGiftList);
	}
	void getVip1LoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
	{
		getGiftListResult(result, dayLoginGiftListData, _vip1LoginGiftList);
	}
	
	void getVip2LoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
	{
		getGiftListResult(result, dayLoginGiftListData, _vip2LoginGiftList);
	}

    void getVip3LoginGiftListResult(bool result, GameDayLoginGiftListData dayLoginGiftListData)
    {
        getGiftListResult(result, dayLoginGiftListData, _vip3LoginGiftList);
    }

    /// <summary>
    /// Claim result handler shared by all five tracks. Success goes to getGiftResult. A failure
    /// shows an auto-dismissing error popup whose text is chosen by status code: "-5" and "-6" each
    /// have their own text, and any other code uses the default.
    /// </summary>
    void getDayLoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
    {
        if (result == true)
        {
            getGiftResult(result, dayLoginGiftData);
        }
        else
        {
			int				textId = 108;	// setting error popup text resource code.
			if(statusCode == "-5"){
				 textId = 119;
			}else if(statusCode == "-6"){
				 textId = 61;
			}
            PopupInfo       popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId),
                                                          PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }
	/// <summary>
	/// The paid and VIP claim results all go through the daily handler, so they share its error
	/// texts.
	/// </summary>
	void getPayDayLoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
	{
		getDayLoginGiftResult(result,statusCode,dayLoginGiftData);
	}
	void getVip1LoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
	{
		getDayLoginGiftResult(result,statusCode,dayLoginGiftData);
	}
	
	void getVip2LoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
	{
        getDayLoginGiftResult(result,statusCode,dayLoginGiftData);
	}
    
    void getVip3LoginGiftResult(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData)
    {
        getDayLoginGiftResult(result,statusCode,dayLoginGiftData);
    }

    /// <summary>
    /// Shows the success popup for a claim; a failed result or null data shows nothing. The paid
    /// track uses a different header text. The gift is looked up at index day-1 of the list shown
    /// at the moment the result arrives.
    /// </summary>
    void getGiftResult(bool result, GameDayLoginGiftData dayLoginGiftData)
    {
        PopupInfo       popupInfo = null;
        if (result && dayLoginGiftData != null)
        {
            int     textId = 109;
            if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT)
                textId = 118;

            int     day = dayLoginGiftData._data._day;
            // When the returned day is beyond the list, only the header text is shown, without a
            // gift name or quantity.
            if (_displayDayLoginGiftList.Count >= day)
            {
                string      gotItemName = string.Empty;
                ListItemCharSupporterResourceInfo   info = _displayDayLoginGiftList[day-1];
                // The name comes from the item info first, then from cash, fame, exp and gold coin
                // in that order; an entry with none of these gives an empty name.
                if (info._itemCharSupporterInfo != null)
                    gotItemName = info._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance);
                else if (info._cash > 0)
                    gotItemName = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8);
                else if (info._fame > 0)
                    gotItemName = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 4);
                else if (info._exp > 0)
                    gotItemName = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7);
                else if (info._goldcoin > 0)
                    gotItemName = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);

                popupInfo = PopupInfo.Create(null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId) + "\n" +
                                              string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), gotItemName, info._qty),
                                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            }
            else
            {
                popupInfo = PopupInfo.Create(null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId),
                                                  PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1);
            }
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }

    /// <summary>
    /// Shows the buy-VIP button only in a VIP mode whose tier the player lacks. With vipLevel 1 it
    /// is visible in VIP2 and VIP3 but hidden in VIP1; it is always hidden in the daily and paid
    /// modes.
    /// </summary>
    void updateBuyVipButton()
    {
        int      vipLevel = Inventory.mainInstance.vipLevel;
        _btnBuyVip._visible = (_selectedMode == Mode.VIP1_DAY_LOGIN_GIFT && vipLevel == 0) ||
                              (_selectedMode == Mode.VIP2_DAY_LOGIN_GIFT && vipLevel < 2) || 
                              (_selectedMode == Mode.VIP3_DAY_LOGIN_GIFT && vipLevel < 3);
    }

    /// <summary>
    /// Switches the calendar to a track. It repoints the display list, highlights the claimed count
    /// plus the can-claim flag, and rebuilds the date text. A claimed count of 4 highlights day 5
    /// when the flag is 1, and day 4 when it is 0.
    /// </summary>
    void changeMode(Mode mode)
    {
        switch (mode)
        {
        case Mode.DAY_LOGIN_GIFT:
            _displayDayLoginGiftList = _dayLoginGiftList;
            _selectDay = Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag;
            break;
		case Mode.PAY_DAY_LOGIN_GIFT:
			_displayDayLoginGiftList = _payDayLoginGiftList;
			_selectDay = Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag;
			break;
		case Mode.VIP1_DAY_LOGIN_GIFT:
			_displayDayLoginGiftList = _vip1LoginGiftList;
			_selectDay = Inventory.mainInstance.gotVip1LoginGiftCount + Inventory.mainInstance.canGotVip1LoginGiftFlag;
			break;
		case Mode.VIP2_DAY_LOGIN_GIFT:
			_displayDayLoginGiftList = _vip2LoginGiftList;
			_selectDay = Inventory.mainInstance.gotVip2LoginGiftCount + Inventory.mainInstance.canGotVip2LoginGiftFlag;
			break;
        case Mode.VIP3_DAY_LOGIN_GIFT:
            _displayDayLoginGiftList = _vip3LoginGiftList;
            _selectDay = Inventory.mainInstance.gotVip3LoginGiftCount + Inventory.mainInstance.canGotVip3LoginGiftFlag;
            break;
        }
        
        // Every track shows the same date range, parsed from dayLoginStartDate with the current
        // culture; a string that cannot be parsed throws FormatException here.
        _startDate = Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
        _endDate = _startDate.AddDays(6);                
        // Weekday names are text entries 60 plus DayOfWeek, where Sunday is 0, so the seven
        // weekdays map to entries 60 through 66.
        _formatedDayLoginDate = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 58), 
                                               _startDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_startDate.DayOfWeek),
                                               _endDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_endDate.DayOfWeek));
        // The mode is stored before updateBuyVipButton runs, because that method reads
        // _selectedMode to decide the button's visibility.
        _selectedMode = mode;
        updateBuyVipButton();
    }

};
