/*
 * Fills a scrollable list of cards from whichever of the two enter params arrives, and keeps that
 * param's back target and buy callback until the next enterState. Drawing and taps read the same
 * _cardList by row index, so a row outside it draws nothing and does nothing. Tapping a row opens
 * the big-card overlay with flipping off.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List overlay of the cards an egg (draw) or a box can give ("PopupEggList"), entered with
/// EnterStateEggPoolListParam or EnterStateBoxGroupListParam: shows the list, btnBuy calls the
/// param's _buyItemmallDegate (the buy itself is the caller's), btnBack returns to the screen named
/// by _backToStateHandler (a handler on this object, by its getName) or the main screen.
/// Groups: "popupEggList" (btnBack, btnBuy), "popupEggListScroll" (list: card).
/// </summary>
public class GUIPopupEggListStateHandler : GUIStateHandler
{
	public delegate void BuyItemmallDelegate();

	List<ItemCharSupporterInfo> _cardList = new List<ItemCharSupporterInfo>();
	string _backToStateHandler;
	BuyItemmallDelegate _buyItemmallDelegate;
	GUIMain.GUIComponentGroup _scrollGroup;
	GUICharIconHandler _charIconHandler;

	public override string getName()
	{
		return "PopupEggList";
	}

	public override void init()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("popupEggListScroll");
		_charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
	}

	public override void enterState(EnterStateParam param)
	{
		// All three fields are reset first, so any other param type leaves an empty list, no buy
		// callback and a null back target, which makes btnBack fall back to the main screen.
		_cardList.Clear();
		_backToStateHandler = null;
		_buyItemmallDelegate = null;
		if (param is EnterStateEggPoolListParam)
		{
			EnterStateEggPoolListParam p = (EnterStateEggPoolListParam)param;
			if (p._eggPoolList != null)
			{
				_cardList.AddRange(p._eggPoolList);
			}
			_backToStateHandler = p._backToStateHandler;
			_buyItemmallDelegate = p._buyItemmallDegate;
		}
		else if (param is EnterStateBoxGroupListParam)
		{
			EnterStateBoxGroupListParam p = (EnterStateBoxGroupListParam)param;
			if (p._boxGroupList != null)
			{
				_cardList.AddRange(p._boxGroupList);
			}
			_backToStateHandler = p._backToStateHandler;
			_buyItemmallDelegate = p._buyItemmallDegate;
		}
		// The list gets one row per card, e.g. 12 cards give 12 rows, and its scroll position is
		// fixed for the new count.
		if (_scrollGroup != null && _scrollGroup._listItemDetail != null)
		{
			_scrollGroup._listItemDetail._curItemCount = _cardList.Count;
			GUIMain.Instance.fixScrollPos(_scrollGroup, true);
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "popupEggList")
		{
			if (component._name == "btnBack")
			{
				// Picks the first handler on this object or its children, other than this one and
				// the event handler, whose getName equals _backToStateHandler; with no match the
				// main state handler is attached and used.
				GUIStateHandler backTo = null;
				foreach (GUIStateHandler handler in GetComponentsInChildren<GUIStateHandler>())
				{
					if (handler != this && handler != GUIMainEventHandler.Instance && handler.getName() == _backToStateHandler)
					{
						backTo = handler;
						break;
					}
				}
				if (backTo == null)
				{
					backTo = attachComponentTo<GUIMainStateHandler>(gameObject);
				}
				GUIMainEventHandler.Instance.updateState(backTo);
				return true;
			}
			else if (component._name == "btnBuy")
			{
				if (_buyItemmallDelegate != null)
				{
					_buyItemmallDelegate();
				}
				return true;
			}
		}
		else if (componentGroup._groupName == "popupEggListScroll")
		{
			if (listItemIndex >= 0 && listItemIndex < _cardList.Count)
			{
				// canFlip is false here, so a tap on the overlay's card hides it instead of
				// turning it.
				GUIPopupCardStateHandler.Instance.display(_cardList[listItemIndex], false);
			}
			return true;
		}
		return false;
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Row taps take the same path as button presses.
		return onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "popupEggListScroll" && component._name == "card")
		{
			if (listItemIndex >= 0 && listItemIndex < _cardList.Count)
			{
				_charIconHandler.drawCard(component._rect, _cardList[listItemIndex], true, true, false);
			}
			return true;
		}
		return false;
	}
}
