/*
 * Builds a fixed table of shop slots once in init and, on each tab change, copies that tab's slots
 * into _slotList, which the scroll list draws and btnBuy indexes. A slot with a product identifier
 * is bought through a shared, lazily created ItemMallManager, and the result comes back through
 * the purchase listener methods. A slot without one is a goldcoin exchange confirmed through a
 * popup. _pendingSlot carries the chosen slot from buy to the popup answer or the store callback,
 * and each of those clears it; VIP results go through the static buyVipResult, which other screens
 * can call too.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop screen ("ShangCheng"). Four pages, chosen by the enter parameter or the tab buttons:
/// "vip" (also "vip1".."vip3": VIP1-3 from the store), "chargeGoldcoin" (goldcoin packs and the
/// revive item from the store; also the plain shop, entered without a parameter), "chargeCash"
/// (goldcoin exchanged for cash) and "chargeEnergy" (goldcoin exchanged for battle energy).
/// Store products (GameConfig's product identifiers) go through ItemMallManager (this screen is the
/// purchase listener); exchanges are paid from the player's goldcoin at once and saved (offline).
/// Groups: "shangChengA" (radVip, radGoldcoin, radCash, radEnergy, btnBack, goldcoin, cash, energy),
/// "shangChengScrollList" (list: name, price, btnBuy).
/// </summary>
public class GUIShangChengStateHandler : GUIStateHandler, ItemmallPayStateListener, PopupHandler
{
	/// <summary>
	/// Each successful VIP purchase adds this many days, counted from the later of today and the
	/// current expiry.
	/// </summary>
	public const int VIP_DAYS = 30;

	// Popup text ids (TextResGroupEnum.Popup).
	public const int TEXT_PURCHASE_FAILED = 108;
	public const int TEXT_PURCHASE_OK = 230;
	public const int TEXT_NOT_ENOUGH_GOLDCOIN = 231;
	public const int TEXT_CONFIRM_EXCHANGE = 232;
	public const int TEXT_VIP_OK = 233;
	public const int TEXT_ENERGY_FULL = 234;
	// Texts of the CashGoldChange box (Popup): not enough gold coins / not enough cash.
	public const int TEXT_CASH_GOLD_CHANGE_GOLD = 235;
	public const int TEXT_CASH_GOLD_CHANGE_CASH = 236;
	// Text of the price of a store product (Extra): "{0} (App Store)", {0} = product identifier.
	public const int TEXT_STORE_PRICE = 216;

	/// <summary>
	/// One product of the shop: a store product (_productIdentifier) or an exchange of _priceGoldcoin
	/// goldcoin; either gives _gainQty of _gainType, or of the item _gainItemInfoId, or VIP _vipLevel.
	/// _nameTextId: its name (Extra).
	/// </summary>
	public class ItemmallSlot
	{
		public string _tab;
		public string _productIdentifier;
		public int _priceGoldcoin;
		public Inventory.QuantityResourceEnum _gainType;
		public int _gainQty;
		public int _gainItemInfoId;
		public int _vipLevel;
		public int _nameTextId;
	}

	static ItemMallManager _itemMallManager;

	/// <summary>
	/// Built once in init; _slotList holds the current tab's slots in table order, and row indices
	/// refer to it.
	/// </summary>
	List<ItemmallSlot> _allSlotList;
	List<ItemmallSlot> _slotList = new List<ItemmallSlot>();
	string _tab = "chargeGoldcoin";
	ItemmallSlot _pendingSlot;
	GUIMain.GUIComponentGroup _shangChengGroup;
	GUIMain.GUIComponentGroup _scrollListGroup;

	public override string getName()
	{
		return "ShangCheng";
	}

	public override void init()
	{
		_shangChengGroup = GUIMain.Instance.getGUIComponentGroup("shangChengA");
		_scrollListGroup = GUIMain.Instance.getGUIComponentGroup("shangChengScrollList");

		_allSlotList = new List<ItemmallSlot>();
		// Arguments: tab, product identifier (null for exchanges), goldcoin price, gain type, gain
		// quantity, item info id, VIP level, name text id. VIP slots gain nothing by type;
		// purchaseSuccessful applies their level from the identifier.
		addSlot("vip", GameConfig.VIP1_IDENTIFIER, 0, Inventory.QuantityResourceEnum.NONE, 0, 0, 1, 200);
		addSlot("vip", GameConfig.VIP2_IDENTIFIER, 0, Inventory.QuantityResourceEnum.NONE, 0, 0, 2, 201);
		addSlot("vip", GameConfig.VIP3_IDENTIFIER, 0, Inventory.QuantityResourceEnum.NONE, 0, 0, 3, 214);
		// The goldcoin packs give what their product identifiers name (goldcoin60/200/500).
		addSlot("chargeGoldcoin", GameConfig.GOLDCOIN20_IDENTIFIER, 0, Inventory.QuantityResourceEnum.GOLDCOIN, 60, 0, 0, 202);
		addSlot("chargeGoldcoin", GameConfig.GOLDCOIN150_IDENTIFIER, 0, Inventory.QuantityResourceEnum.GOLDCOIN, 200, 0, 0, 203);
		addSlot("chargeGoldcoin", GameConfig.GOLDCOIN300_IDENTIFIER, 0, Inventory.QuantityResourceEnum.GOLDCOIN, 500, 0, 0, 204);
		// The revive slot names an item info id, so purchaseSuccessful adds that item rather than
		// a quantity resource.
		addSlot("chargeGoldcoin", GameConfig.REVIVE_IDENTIFIER, 0, Inventory.QuantityResourceEnum.NONE, 1, GameConfig.ReviveItemInfoId, 0, 215);
		// Exchange slots: e.g. 50 goldcoin buys 55000 cash, and 20 goldcoin buys 50 battle energy.
		addSlot("chargeCash", null, 10, Inventory.QuantityResourceEnum.CASH, 10000, 0, 0, 205);
		addSlot("chargeCash", null, 50, Inventory.QuantityResourceEnum.CASH, 55000, 0, 0, 206);
		addSlot("chargeCash", null, 100, Inventory.QuantityResourceEnum.CASH, 120000, 0, 0, 207);
		addSlot("chargeEnergy", null, 5, Inventory.QuantityResourceEnum.BATTLE_ENERGY, 10, 0, 0, 208);
		addSlot("chargeEnergy", null, 20, Inventory.QuantityResourceEnum.BATTLE_ENERGY, 50, 0, 0, 209);
	}

	/// <summary>
	/// Appends in call order, which is the row order on each page.
	/// </summary>
	void addSlot(string tab, string productIdentifier, int priceGoldcoin, Inventory.QuantityResourceEnum gainType, int gainQty, int gainItemInfoId, int vipLevel, int nameTextId)
	{
		ItemmallSlot slot = new ItemmallSlot();
		slot._tab = tab;
		slot._productIdentifier = productIdentifier;
		slot._priceGoldcoin = priceGoldcoin;
		slot._gainType = gainType;
		slot._gainQty = gainQty;
		slot._gainItemInfoId = gainItemInfoId;
		slot._vipLevel = vipLevel;
		slot._nameTextId = nameTextId;
		_allSlotList.Add(slot);
	}

	public override void enterState(EnterStateParam param)
	{
		// A missing, non-string or empty param opens the goldcoin page.
		string tab = "chargeGoldcoin";
		if (param is EnterStateStringParam && !string.IsNullOrEmpty(((EnterStateStringParam)param)._stringParam))
		{
			tab = ((EnterStateStringParam)param)._stringParam;
		}
		selectTab(tab);
	}

	void selectTab(string tab)
	{
		// "vip1".."vip3" (the chapter screen's VIP helpers) open the VIP page.
		if (tab == "vip1" || tab == "vip2" || tab == "vip3")
		{
			tab = "vip";
		}
		// Any other name falls back to the goldcoin page, so _tab always holds one of the four
		// page names.
		if (tab != "vip" && tab != "chargeGoldcoin" && tab != "chargeCash" && tab != "chargeEnergy")
		{
			tab = "chargeGoldcoin";
		}
		_tab = tab;
		_slotList.Clear();
		foreach (ItemmallSlot slot in _allSlotList)
		{
			if (slot._tab == tab)
			{
				_slotList.Add(slot);
			}
		}

		if (_shangChengGroup != null)
		{
			GUIMain.Instance.selectGUIComponent(_shangChengGroup, tabButtonName(tab));
		}
		if (_scrollListGroup != null && _scrollListGroup._listItemDetail != null)
		{
			// e.g. the "vip" page gives 3 rows and "chargeEnergy" 2.
			_scrollListGroup._listItemDetail._curItemCount = _slotList.Count;
			GUIMain.Instance.fixScrollPos(_scrollListGroup, true);
		}
	}

	/// <summary>
	/// Unknown pages map to radGoldcoin, matching selectTab's fallback.
	/// </summary>
	static string tabButtonName(string tab)
	{
		switch (tab)
		{
		case "vip": return "radVip";
		case "chargeCash": return "radCash";
		case "chargeEnergy": return "radEnergy";
		default: return "radGoldcoin";
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "shangChengA")
		{
			if (componentName == "btnBack")
			{
				GUIMainEventHandler.Instance.updateState(attachComponentTo<GUIMainStateHandler>(gameObject));
				return true;
			}
			else if (componentName == "radVip")
			{
				selectTab("vip");
				return true;
			}
			else if (componentName == "radGoldcoin")
			{
				selectTab("chargeGoldcoin");
				return true;
			}
			else if (componentName == "radCash")
			{
				selectTab("chargeCash");
				return true;
			}
			else if (componentName == "radEnergy")
			{
				selectTab("chargeEnergy");
				return true;
			}
		}
		else if (groupName == "shangChengScrollList")
		{
			// Rows outside _slotList fall through to the base handler.
			if (componentName == "btnBuy" && listItemIndex >= 0 && listItemIndex < _slotList.Count)
			{
				buy(_slotList[listItemIndex]);
				return true;
			}
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		return onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		Inventory inventory = Inventory.mainInstance;
		if (groupName == "shangChengA")
		{
			if (componentName == "goldcoin")
			{
				// Balances are read from the inventory on each draw, so an exchange shows at once;
				// energy is drawn as current/max.
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9) + " " + inventory.goldcoin, GUIMain._middleCenterNumLabel);
				return true;
			}
			else if (componentName == "cash")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8) + " " + inventory.cash, GUIMain._middleCenterNumLabel);
				return true;
			}
			else if (componentName == "energy")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 10) + " " + inventory.battleEnergy + "/" + inventory.BattleEnergyMax, GUIMain._middleCenterNumLabel);
				return true;
			}
		}
		else if (groupName == "shangChengScrollList")
		{
			if (listItemIndex < 0 || listItemIndex >= _slotList.Count)
			{
				return true;
			}
			ItemmallSlot slot = _slotList[listItemIndex];
			if (componentName == "name")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, slot._nameTextId), GUIMain._middleLeftLabel);
				return true;
			}
			else if (componentName == "price")
			{
				// Store products show their identifier inside the TEXT_STORE_PRICE text; exchanges
				// show the goldcoin price, e.g. "10 " followed by the goldcoin name.
				string price = slot._productIdentifier != null ? string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, TEXT_STORE_PRICE), slot._productIdentifier)
					: slot._priceGoldcoin + " " + TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);
				GUI.Label(rect, price, GUIMain._middleLeftNumLabel);
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}

	void buy(ItemmallSlot slot)
	{
		// Store purchase: the slot is remembered so purchaseSuccessful can apply its gain when the
		// store answers.
		if (!string.IsNullOrEmpty(slot._productIdentifier))
		{
			_pendingSlot = slot;
			getItemMallManager().buyProduct(slot._productIdentifier, this);
			return;
		}

		// Exchanges are checked before asking, and on too little goldcoin only a notice shows and
		// nothing is taken.
		if (Inventory.mainInstance.goldcoin < slot._priceGoldcoin)
		{
			PopupInfo popupInfo = PopupInfo.Create(null, "notEnoughGoldcoin", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_NOT_ENOUGH_GOLDCOIN),
				PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}

		// Battle energy never goes above its maximum (Inventory.addQuantityResource), so a charge
		// at full energy would take the goldcoin for nothing.
		if (slot._gainType == Inventory.QuantityResourceEnum.BATTLE_ENERGY && Inventory.mainInstance.battleEnergy >= Inventory.mainInstance.BattleEnergyMax)
		{
			PopupInfo popupInfo = PopupInfo.Create(null, "energyFull", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_ENERGY_FULL),
				PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}

		// The confirm popup answers through onPopupButtonPressed, since this handler is passed as
		// its owner.
		_pendingSlot = slot;
		PopupInfo confirmPopup = PopupInfo.Create(this, "confirmExchange", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_CONFIRM_EXCHANGE),
			PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
		GUIPopupStateHandler.Instance.addPopup(confirmPopup);
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		// Only OK spends; both OK and Cancel clear _pendingSlot. Other popup ids are reported as
		// handled too.
		if (popupId == "confirmExchange")
		{
			if (buttonType == PopupButtonType.OK && _pendingSlot != null)
			{
				exchange(_pendingSlot);
			}
			_pendingSlot = null;
			return true;
		}
		return true;
	}

	void exchange(ItemmallSlot slot)
	{
		Inventory inventory = Inventory.mainInstance;
		// The balance is checked again when OK is pressed; without enough goldcoin nothing changes
		// and no popup shows.
		if (inventory.goldcoin < slot._priceGoldcoin)
		{
			return;
		}
		// Example: the 10-goldcoin slot takes 10 goldcoin and adds 10000 cash; the game is saved
		// only in offline mode.
		inventory.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, slot._priceGoldcoin);
		inventory.addQuantityResource(slot._gainType, slot._gainQty);
		if (!GameConfig.OnlineMode)
		{
			inventory.saveGame();
		}
		PopupInfo popupInfo = PopupInfo.Create(null, "exchangeOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_PURCHASE_OK),
			PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	/// <summary>
	/// The shop page that the CashGoldChange box (GUIMain.callBuyCashBox / callBuyGoldBox) offers
	/// through the btnBuy of its group: "chargeCash" for "cashGoldChangeCash", "chargeGoldcoin" for
	/// "cashGoldChangeGold"; null for any other group. The scene roots handle the box's buttons.
	/// </summary>
	public static string cashGoldChangeShopPage(string groupName)
	{
		if (groupName == "cashGoldChangeCash")
		{
			return "chargeCash";
		}
		if (groupName == "cashGoldChangeGold")
		{
			return "chargeGoldcoin";
		}
		return null;
	}

	/// <summary>
	/// Draws the text of the CashGoldChange box (its "tips" component); false for anything else.
	/// </summary>
	public static bool drawCashGoldChangeTips(GUIMain.GUIComponentGroup componentGroup, GUIMain.GUIComponent component)
	{
		// Any group but the two CashGoldChange groups, or any component but "tips", returns false
		// so the caller can draw it otherwise; the cash page picks the not-enough-cash text.
		string shopPage = cashGoldChangeShopPage(componentGroup._groupName);
		if (shopPage == null || component._name != "tips")
		{
			return false;
		}
		int textId = shopPage == "chargeCash" ? TEXT_CASH_GOLD_CHANGE_CASH : TEXT_CASH_GOLD_CHANGE_GOLD;
		GUI.Label(component._rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId), GUIMain._middleCenterLabel);
		return true;
	}

	static ItemMallManager getItemMallManager()
	{
		// Created once on first use and kept across scene loads; the static field shares it
		// between all instances and the static buyVip.
		if (_itemMallManager == null)
		{
			GameObject managerObject = new GameObject("ItemMallManager");
			Object.DontDestroyOnLoad(managerObject);
			_itemMallManager = managerObject.AddComponent<ItemMallManager>();
		}
		return _itemMallManager;
	}

	/// <summary>
	/// Buys VIP through the store: the first VIP product of dataList (VIP1 before VIP2); the store
	/// answers listener.
	/// </summary>
	public static void buyVip(List<GameItemmallData.Data> dataList, ItemmallPayStateListener listener)
	{
		if (dataList == null)
		{
			return;
		}
		string productIdentifier = null;
		// VIP1 wins over VIP2 in any order: [VIP2, VIP1] takes VIP2 and then replaces it with
		// VIP1, while [VIP1, VIP2] keeps VIP1. Other products, VIP3 included, are skipped, and
		// with none found nothing is bought.
		foreach (GameItemmallData.Data data in dataList)
		{
			if (data != null && (data._productIdentifier == GameConfig.VIP1_IDENTIFIER || data._productIdentifier == GameConfig.VIP2_IDENTIFIER))
			{
				if (productIdentifier == null || data._productIdentifier == GameConfig.VIP1_IDENTIFIER)
				{
					productIdentifier = data._productIdentifier;
				}
			}
		}
		if (productIdentifier == null)
		{
			return;
		}
		getItemMallManager().buyProduct(productIdentifier, listener);
	}

	/// <summary>
	/// A VIP purchase came back: on success the player gets vipLevel (never lower than before) for
	/// VIP_DAYS more days.
	/// </summary>
	public static void buyVipResult(int vipLevel, bool result)
	{
		if (!result || Inventory.mainInstance == null)
		{
			return;
		}
		Inventory inventory = Inventory.mainInstance;
		// The level only rises: buying VIP1 while at VIP2 keeps VIP2 but still extends the time.
		if (vipLevel > inventory.vipLevel)
		{
			inventory.vipLevel = vipLevel;
		}
		// Time stacks: with 10 days left the new expiry is today plus 40 days; an expiry not after
		// today restarts at today plus 30.
		System.DateTime from = inventory.vipLevelAvailableTime > System.DateTime.Today ? inventory.vipLevelAvailableTime : System.DateTime.Today;
		inventory.vipLevelAvailableTime = from.AddDays(VIP_DAYS);
		if (!GameConfig.OnlineMode)
		{
			inventory.saveGame();
		}
		// The popup is skipped when no popup handler exists.
		if (GUIPopupStateHandler.Instance != null)
		{
			PopupInfo popupInfo = PopupInfo.Create(null, "vipOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_VIP_OK),
				PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	public void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail)
	{
		// VIP products are recognised by identifier alone, so they apply even without a matching
		// _pendingSlot.
		if (itemmallPurchaseDetail._productIdentifier == GameConfig.VIP1_IDENTIFIER)
		{
			buyVipResult(1, true);
		}
		else if (itemmallPurchaseDetail._productIdentifier == GameConfig.VIP2_IDENTIFIER)
		{
			buyVipResult(2, true);
		}
		else if (itemmallPurchaseDetail._productIdentifier == GameConfig.VIP3_IDENTIFIER)
		{
			buyVipResult(3, true);
		}
		else if (_pendingSlot != null && _pendingSlot._productIdentifier == itemmallPurchaseDetail._productIdentifier)
		{
			Inventory inventory = Inventory.mainInstance;
			if (_pendingSlot._gainItemInfoId != 0)
			{
				inventory.addInvItemQty(inventory.invItemInfoRes.getItemInfo(_pendingSlot._gainItemInfoId), _pendingSlot._gainQty, 0, true);
			}
			else
			{
				inventory.addQuantityResource(_pendingSlot._gainType, _pendingSlot._gainQty);
			}
			if (!GameConfig.OnlineMode)
			{
				inventory.saveGame();
			}
			PopupInfo popupInfo = PopupInfo.Create(null, "purchaseOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_PURCHASE_OK),
				PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		// Cleared after every success, matched or not.
		_pendingSlot = null;
	}

	public void purchaseCancelled()
	{
		// A cancel forgets the slot without a popup.
		_pendingSlot = null;
	}

	public void purchaseFailed(string error)
	{
		// A failure also forgets the slot and shows the general failure text.
		_pendingSlot = null;
		PopupInfo popupInfo = PopupInfo.Create(null, "purchaseFailed", TextResLang.get(GameConfig.TextResGroupEnum.Popup, TEXT_PURCHASE_FAILED),
			PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}
}
