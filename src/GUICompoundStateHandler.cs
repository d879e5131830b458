/*
 * Runs a compound screen where materials are spent to create a product or raise the quality of one
 * already owned. init turns every enabled recipe into a template ListInfo with a preview of its
 * product. changeMode picks the templates for the current tab and appends one row for each owned
 * entry that can still gain a quality level. It then fills quantities through updateListInfo,
 * sorts with ListInfoComparer and resizes the scroll group. The draw and button callbacks index
 * _displayListInfoArray by list position. A press on "collect" runs compoundItem, which spends
 * material, upgrades or grants, saves and rebuilds the list. The tutor methods scroll to one row
 * and can hide the others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GUICompoundStateHandler : GUIStateHandler
{
    /// <summary>
    /// CHAR covers both characters and supporters. The numeric value also multiplies the tab
    /// indicator offset in onDummyDrawComponent (CHAR 0, ITEM 1).
    /// </summary>
    public enum Mode
    {
        CHAR,
        ITEM
    }

    /// <summary>
    /// One row of the compound list, either a recipe template or a row built from an owned
    /// inventory entry.
    /// </summary>
    public class ListInfo
    {
        public ItemCompoundInfoRes.CompoundInfo _compoundInfo;
        /// <summary>
        /// What the row displays. For inventory rows it is a clone with quality one higher, so
        /// previewing never alters the owned object.
        /// </summary>
        public ItemCharSupporterInfo _copyItemCharSupporterInfo;
        /// <summary>
        /// True for rows built from an owned entry, false for recipe templates.
        /// </summary>
        public bool _isInvItem;
        /// <summary>
        /// The owned object itself, set only on inventory rows; compoundItem raises its quality in
        /// place.
        /// </summary>
        public ItemCharSupporterInfo _invItemCharSupporterInfo;

        /// <summary>
        /// Owned count of the recipe's material, refreshed by updateListInfo.
        /// </summary>
        public int _ownItemQty;
        public bool _canCompound;
        /// <summary>
        /// Material cost, looked up in QUALITY_REQ_QTY at _compoundQuality.
        /// </summary>
        public int _compoundReqQty;
        /// <summary>
        /// Quality used for the cost lookup; compoundItem also uses it as the old level in its
        /// result text.
        /// </summary>
        public int _compoundQuality;
    }

    /// <summary>
    /// Orders rows by higher level first, then by higher owned-to-required percentage, then by
    /// smaller requirement.
    /// </summary>
    public class ListInfoComparer : IComparer<ListInfo>
    {
        public int Compare(ListInfo v1, ListInfo v2)
        {
            int v1Level = v1._copyItemCharSupporterInfo.getLevel();
            int v2Level = v2._copyItemCharSupporterInfo.getLevel();

            if (v1Level != v2Level)
            {
                // v2 minus v1 sorts descending.
                return v2Level - v1Level;
            }

            // Integer percentage, e.g. owning 3 of 5 gives 60 and 1 of 2 gives 50, so at equal
            // level the 3-of-5 row sorts first.
            int v1LimitPer = (v1._ownItemQty * 100) / v1._compoundReqQty;
            int v2LimitPer = (v2._ownItemQty * 100) / v2._compoundReqQty;

            if (v1LimitPer != v2LimitPer)
            {
                return v2LimitPer - v1LimitPer;
            }

            // Ascending, so at equal level and percentage the cheaper recipe comes first.
            return v1._compoundReqQty - v2._compoundReqQty;
        }
    }

    /// <summary>
    /// Templates for all enabled recipes, built once in init and reused by every changeMode.
    /// </summary>
    private List<ListInfo> _listInfoArray;

    /// <summary>
    /// Rows currently listed, rebuilt by changeMode; listItemIndex in the callbacks indexes this
    /// list.
    /// </summary>
    private List<ListInfo> _displayListInfoArray;

    private Mode _selectedMode;

    private GUICharIconHandler _charIconHandler;

    private GUIMain.GUIComponentGroup _compoundScrollGroup;

    /// <summary>
    /// When above 0, only the row at this index is drawn; 0 or less draws every row.
    /// </summary>
    private int _tutorDrawIndex;

    public override void init()
    {
        _listInfoArray = new List<ListInfo>();
        _displayListInfoArray = new List<ListInfo>();

        // Icon drawing is delegated to a GUICharIconHandler component on the same object, which
        // also receives enterState.
        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);

        // Cached so changeMode can set its row count and scroll position.
        _compoundScrollGroup = GUIMain.Instance.getGUIComponentGroup("compoundScroll");

        foreach (ItemCompoundInfoRes.CompoundInfo compoundInfo in Inventory.mainInstance.itemCompoundInfoRes.compoundInfoArray)
        {
            // Disabled recipes never produce a row in either tab.
            if (compoundInfo.isDisabled)
            {
                continue;
            }

            ListInfo listInfo = new ListInfo();
            _listInfoArray.Add(listInfo);

            listInfo._compoundInfo = compoundInfo;
            listInfo._copyItemCharSupporterInfo = new ItemCharSupporterInfo();
            listInfo._ownItemQty = 0;
            listInfo._isInvItem = false;

            // The template preview is filled according to the material's sub-class. Weapon and
            // slot-item materials both go through getCompoundItem. An unknown sub-class logs an
            // error and leaves the preview empty, so it matches neither tab's filter.
            int itemId = compoundInfo.reqItemInfo.itemId;
            switch (compoundInfo.reqItemInfo.itemSubClass)
            {
                case InvItemSubClass.MATERIAL_WEAPON:
                    listInfo._copyItemCharSupporterInfo.ItemData = Inventory.mainInstance.getCompoundItem(itemId);
                    break;
                case InvItemSubClass.MATERIAL_CHAR:
                    listInfo._copyItemCharSupporterInfo.CharAttrib = Inventory.mainInstance.getCompoundChar(itemId);
                    break;
                case InvItemSubClass.MATERIAL_SUPPORTER:
                    listInfo._copyItemCharSupporterInfo.SupporterAttrib = Inventory.mainInstance.getCompoundSupporter(itemId);
                    break;

                case InvItemSubClass.MATERIAL_SLOT_ITEM:
                    listInfo._copyItemCharSupporterInfo.ItemData = Inventory.mainInstance.getCompoundItem(itemId);
                    break;

                default:
                    Debug.LogError("no handle: " + itemId);
                    break;
            }
        }

        // Starting tab; enterState applies whatever _selectedMode holds.
        _selectedMode = Mode.CHAR;
    }

    public GUICompoundStateHandler() : base()
    {
    }

    public override string getName()
    {
        return "Compound";
    }

    public override void enterState(EnterStateParam param)
    {
        // The list is rebuilt on each entry, so owned quantities and upgrade rows match the
        // current inventory.
        _charIconHandler.enterState(param);
        changeMode(_selectedMode);
    }

    public override void leaveState()
    {
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "compound")
        {
            if (componentName == "radChar")
            {
                changeMode(Mode.CHAR);
                return true;
            }
            else if (componentName == "radItem")
            {
                changeMode(Mode.ITEM);
                return true;
            }
            else if (componentName == "btnBack")
            {
                GUIStateHandler newStateHandler = attachComponentTo<GUIMainStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(newStateHandler);
                return true;
            }
        }
        else if (groupName == "compoundScroll")
        {
            if (componentName == "collect")
            {
                // Drawing and pressing both index _displayListInfoArray, so the pressed row is the
                // row that was drawn at that position.
                ListInfo listInfo = _displayListInfoArray[listItemIndex];
                compoundItem(listInfo);
                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect drawRect = component._rect;

        if (groupName == "compoundScroll")
        {
            // Each row is offset by its index times the per-row delta, e.g. index 2 with deltaX
            // 200 shifts x by 400.
            drawRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            drawRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

            // Rows past the end of the list, or hidden by the tutor filter, draw nothing but still
            // report the component as handled.
            if (listItemIndex >= _displayListInfoArray.Count || (_tutorDrawIndex > 0 && _tutorDrawIndex != listItemIndex)) { return true; }

            ListInfo listInfo = _displayListInfoArray[listItemIndex];

            if (componentName == "name")
            {
                GUI.DrawTexture(drawRect, component._texture2DList[0]);
                GUI.Label(drawRect, listInfo._copyItemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleCenterLabel);
                return true;
            }
            else if (componentName == "card")
            {
                _charIconHandler.drawCard(drawRect, listInfo._copyItemCharSupporterInfo);
                return true;
            }
            else if (componentName == "collect")
            {
                // Only rows that can compound get a live button, which forwards the press to
                // GUIMain.Instance.onButtonPressed with this row's index; other rows show the
                // disabled texture.
                if (listInfo._canCompound)
                {
                    GUI.DrawTexture(drawRect, component._texture2DList[0]);

                    if (GUIMain.Instance.drawDummyButton(drawRect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }
                else
                {
                    GUI.DrawTexture(drawRect, component._texture2DList[1]);
                }

                return true;
            }
            else if (componentName == "collectQty")
            {
                // Shows owned over required, e.g. "3/5".
                GUI.Label(drawRect, string.Format("{0}/{1}", listInfo._ownItemQty, listInfo._compoundReqQty), GUIMain._middleRightNumLabel);

                return true;
            }
            else if (componentName == "btnTips")
            {
                if (listInfo._copyItemCharSupporterInfo != null)
                {
                    // The shared GUIStyle is given this component's normal and pressed textures
                    // before the button is drawn.
                    GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
                    guiStyle.normal.background = component._texture2DList[0];
                    guiStyle.active.background = component._texture2DList[1];

                    if (GUI.Button(drawRect, string.Empty, guiStyle))
                    {
                        GUIMain.Instance.playButtonSound();
                        GUIPopupCardStateHandler.Instance.display(listInfo._copyItemCharSupporterInfo);
                    }
                }
                return true;
            }
        }
        else if (groupName == "compound")
        {
            if (componentName == "tap")
            {
                // The tab indicator slides horizontally by mode: CHAR at +0, ITEM at +171.
                drawRect.x += (int)_selectedMode * 171;
                GUI.DrawTexture(drawRect, component._texture2DList[0]);
            }

            // Every other component in this group counts as handled, even the ones not drawn here.
            return true;
        }

        return false;
    }

    /// <summary>
    /// resetScrollPos is passed through to fixScrollPos after the list is rebuilt.
    /// </summary>
    private void changeMode(Mode mode, bool resetScrollPos = true)
    {
        _selectedMode = mode;

        _displayListInfoArray.Clear();

        switch (mode)
        {
            case Mode.CHAR:
                foreach (ListInfo listInfo in _listInfoArray)
                {
                    // In this tab every char or supporter template is listed, whatever material is
                    // owned, unlike the item tab below.
                    if (listInfo._copyItemCharSupporterInfo._isChar || listInfo._copyItemCharSupporterInfo._isSupporter)
                    {
                        updateListInfo(listInfo);
                        _displayListInfoArray.Add(listInfo);
                    }
                }

                // templateCount captures the count before the loop, so only the template rows are expanded and
                // the rows appended inside it are not scanned again.
                for (int templateCount = _displayListInfoArray.Count, j = 0 ; j < templateCount ; j++)
                {
                    ListInfo compoundListInfo = _displayListInfoArray[j];

                    // Get single char.
                    foreach (CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
                    {
                        // A row is added for each owned character matching the template's base id
                        // whose quality is below the last index of QUALITY_REQ_QTY. The raised
                        // preview quality is then still a valid index: with a table of length 5,
                        // qualities 0 to 3 get rows, with previews 1 to 4.
                        if (compoundListInfo._copyItemCharSupporterInfo._isChar
                            && charAttrib.charInfo.charInfoId == compoundListInfo._compoundInfo.charBaseInfo.charInfoId
                            && charAttrib.quality < ItemCompoundInfoRes.QUALITY_REQ_QTY.Length - 1)
                        {
                            ListInfo newListInfo = new ListInfo();
                            _displayListInfoArray.Add(newListInfo);

                            newListInfo._compoundInfo = compoundListInfo._compoundInfo;
                            newListInfo._isInvItem = true;

                            newListInfo._invItemCharSupporterInfo = new ItemCharSupporterInfo();
                            newListInfo._invItemCharSupporterInfo.CharAttrib = charAttrib;
                            newListInfo._copyItemCharSupporterInfo = new ItemCharSupporterInfo();
                            // The clone carries the raised quality so the row shows the result
                            // without touching the owned character.
                            newListInfo._copyItemCharSupporterInfo.CharAttrib = charAttrib.Clone();
                            newListInfo._copyItemCharSupporterInfo.CharAttrib.quality = charAttrib.quality + 1;
                            // The cost is computed from the raised preview quality, because
                            // _isInvItem is already set.
                            updateListInfo(newListInfo);
                        }
                    }

                    // Get single supporter.
                    foreach (SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray)
                    {
                        // Same expansion as for characters, matched against the supporter
                        // inventory; only supporter templates pass the first test.
                        if (compoundListInfo._copyItemCharSupporterInfo._isSupporter &&
                            supporterAttrib.supporterInfo.charInfoId == compoundListInfo._compoundInfo.charBaseInfo.charInfoId &&
                            supporterAttrib.quality < ItemCompoundInfoRes.QUALITY_REQ_QTY.Length - 1)
                        {
                            ListInfo newListInfo = new ListInfo();
                            _displayListInfoArray.Add(newListInfo);

                            newListInfo._compoundInfo = compoundListInfo._compoundInfo;
                            newListInfo._isInvItem = true;

                            newListInfo._invItemCharSupporterInfo = new ItemCharSupporterInfo();
                            newListInfo._invItemCharSupporterInfo.SupporterAttrib = supporterAttrib;
                            newListInfo._copyItemCharSupporterInfo = new ItemCharSupporterInfo();
                            newListInfo._copyItemCharSupporterInfo.SupporterAttrib = supporterAttrib.Clone();
                            newListInfo._copyItemCharSupporterInfo.SupporterAttrib.quality = supporterAttrib.quality + 1;
                            updateListInfo(newListInfo);
                        }
                    }
                }

                break;

            case Mode.ITEM:
                foreach (ListInfo listInfo in _listInfoArray)
                {
                    // Item templates stay only when some of their material is owned, and inventory
                    // rows are only added for the templates kept.
                    if (listInfo._copyItemCharSupporterInfo._isItem)
                    {
                        updateListInfo(listInfo);

                        if (listInfo._ownItemQty > 0)
                        {
                            _displayListInfoArray.Add(listInfo);
                        }
                    }
                }

                for (int templateCount = _displayListInfoArray.Count, j = 0; j < templateCount; j++)
                {
                    ListInfo compoundListInfo = _displayListInfoArray[j];

                    foreach (InvItemData itemData in Inventory.mainInstance.invItemDataArray)
                    {
                        // Owned items match by their itemInfo against the recipe's product, with
                        // the same quality ceiling as for characters.
                        if (itemData.itemInfo == compoundListInfo._compoundInfo.itemInfo &&
                            itemData.quality < ItemCompoundInfoRes.QUALITY_REQ_QTY.Length - 1)
                        {
                            ListInfo newListInfo = new ListInfo();
                            _displayListInfoArray.Add(newListInfo);

                            newListInfo._compoundInfo = compoundListInfo._compoundInfo;
                            newListInfo._isInvItem = true;

                            newListInfo._invItemCharSupporterInfo = new ItemCharSupporterInfo();
                            newListInfo._invItemCharSupporterInfo.ItemData = itemData;
                            newListInfo._copyItemCharSupporterInfo = new ItemCharSupporterInfo();
                            newListInfo._copyItemCharSupporterInfo.ItemData = itemData.Clone();
                            newListInfo._copyItemCharSupporterInfo.ItemData.quality = itemData.quality + 1;
                            updateListInfo(newListInfo);
                        }
                    }
                }

                break;
        }

        // Templates and inventory rows are sorted together. List.Sort is not stable, so rows that
        // compare equal may change order between rebuilds.
        if (_displayListInfoArray.Count > 1)
        {
            _displayListInfoArray.Sort(new ListInfoComparer());
        }

        // Tells the scroll group how many rows exist, so it sizes the list and calls back for each
        // index.
        _compoundScrollGroup._listItemDetail._curItemCount = _displayListInfoArray.Count;

        GUIMain.Instance.fixScrollPos(_compoundScrollGroup, resetScrollPos);
    }

    public void updateListInfo(ListInfo listInfo)
    {
        // Owned count of the material, queried live from the inventory.
        listInfo._ownItemQty = Inventory.mainInstance.getItemQtyX(listInfo._compoundInfo.reqItemInfo.itemId);
        // A slot-item product always costs the recipe's maxQuality level. Otherwise an inventory
        // row uses its raised preview quality and a template uses 0. For example, an owned
        // character at quality 2 previews as 3 and costs QUALITY_REQ_QTY[3].
        if (listInfo._compoundInfo.itemInfo != null && listInfo._compoundInfo.itemInfo.itemSubClass == InvItemSubClass.SLOT_ITEM)
        {
            listInfo._compoundQuality = listInfo._compoundInfo.itemInfo.maxQuality;
        }
        else
        {
            listInfo._compoundQuality = listInfo._isInvItem ? listInfo._copyItemCharSupporterInfo.getQuality() : 0;
        }
        listInfo._compoundReqQty = ItemCompoundInfoRes.QUALITY_REQ_QTY[listInfo._compoundQuality];
        // For example, owning 4 with a cost of 5 makes the row non-compoundable.
        listInfo._canCompound = listInfo._ownItemQty >= listInfo._compoundReqQty;
    }

    /// <summary>
    /// Returns the highest quality among owned entries of itemInfo not above limitQuality, or -1
    /// when none qualifies.
    /// </summary>
    public int getItemMaxQuality(InvItemInfo itemInfo, int limitQuality)
    {
        int maxQuality = -1;
        foreach (InvItemData itemData in Inventory.mainInstance.invItemDataArray)
        {
            if (itemData.itemInfo == itemInfo && itemData.quality <= limitQuality && itemData.quality > maxQuality)
            {
                maxQuality = itemData.quality;
            }
        }
        return maxQuality;
    }

    /// <summary>
    /// Re-reads the owned count instead of trusting the cached _ownItemQty, and acts only when
    /// enough is owned and GameConfig.OnlineMode is false; otherwise nothing happens.
    /// </summary>
    private void compoundItem(ListInfo listInfo)
    {
        InvItemInfo compoundReqItem = listInfo._compoundInfo.reqItemInfo;
        int needItemQty = listInfo._compoundReqQty;
        int oldQuality = listInfo._compoundQuality;
        int ownItemQty = Inventory.mainInstance.getItemQtyX(compoundReqItem.itemId);

        if (ownItemQty >= needItemQty
            && !GameConfig.OnlineMode)
        {
            // The material is removed before the product is upgraded or granted.
            Inventory.mainInstance.removeInvItemQty(compoundReqItem, needItemQty, false);

            // The target level is one above oldQuality, e.g. 3 becomes 4.
            string upToText = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 154), oldQuality + 1);     //提昇至 {0} 等
            string itemCharName = string.Empty;

            if (listInfo._copyItemCharSupporterInfo._isItem)
            {
                if (listInfo._isInvItem)
                {
                    // An inventory row raises the owned entry's quality in place. A template
                    // grants one new entry at oldQuality instead, which is 0, or maxQuality for
                    // slot items. The same split applies in the char and supporter branches.
                    listInfo._invItemCharSupporterInfo.ItemData.quality += 1;
                }
                else
                {
                    OfflineManager.Instance.addItemCharSupporter("item", listInfo._compoundInfo.itemInfo.itemId, oldQuality, 1);
                }
                itemCharName = TextResLang.get(GameConfig.TextResGroupEnum.Item, listInfo._compoundInfo.itemInfo.itemNameId);
            }
            else if (listInfo._copyItemCharSupporterInfo._isChar)
            {
                if (listInfo._isInvItem)
                {
                    listInfo._invItemCharSupporterInfo.CharAttrib.quality += 1;
                }
                else
                {
                    OfflineManager.Instance.addItemCharSupporter("char", listInfo._compoundInfo.charBaseInfo.charInfoId, oldQuality, 1);
                }
                itemCharName = TextResLang.get(GameConfig.TextResGroupEnum.Char, listInfo._compoundInfo.charBaseInfo.charNickNameId);
            }
            else if (listInfo._copyItemCharSupporterInfo._isSupporter)
            {
                if (listInfo._isInvItem)
                {
                    listInfo._invItemCharSupporterInfo.SupporterAttrib.quality += 1;
                }
                else
                {
                    OfflineManager.Instance.addItemCharSupporter("supporter", listInfo._compoundInfo.charBaseInfo.charInfoId, oldQuality, 1);
                }
                itemCharName = TextResLang.get(GameConfig.TextResGroupEnum.Char, listInfo._compoundInfo.charBaseInfo.charNickNameId);
            }

            // Saved after both the removal and the upgrade or grant.
            Inventory.mainInstance.saveGame();

            // The message depends on the row kind: inventory rows report old level, name and new
            // level; templates report the up-to text with the name and a count of 1. The null
            // handler means no callback runs on OK.
            PopupInfo result = PopupInfo.Create(null,
                                                "CompoundOK",
                                                listInfo._isInvItem ? 
                                                string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 136), oldQuality, itemCharName, oldQuality + 1) :      // 玩家++{0}等 {1} 提昇至 {2}等
                                                string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), upToText + itemCharName, 1),      //成功合成{0}:{1}
                                                PopupType.MANUAL_CANCEL,
                                                PopupButtonType.OK,
                                                PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(result);
            // Rebuilds the list so quantities, upgrade rows and order reflect the change; the
            // scroll position is reset by default.
            changeMode(_selectedMode);
        }
    }

    /// <summary>
    /// Selects "radItem" through the scroll group, switches to the item tab and finds the first
    /// compoundable row for the material. It then resets the scroll and scrolls by minus the row
    /// index times deltaX, e.g. row 3 with deltaX 200 scrolls by -600. With no matching row the
    /// scroll is left as changeMode set it.
    /// </summary>
    public void setTutorMode(int materialItemId)
    {
        GUIMain.GUIComponentGroup scrollComponentGroup = GUIMain.Instance.getGUIComponentGroup("compoundScroll");

        GUIMain.Instance.selectGUIComponent(scrollComponentGroup, "radItem");

        changeMode(Mode.ITEM);

        int rowIndex = getTutorDrawIndex(materialItemId);

        if (rowIndex != -1)
        {
            GUIMain.Instance.fixScrollPos(_compoundScrollGroup, true);

            GUIMain.Instance.onScroll(_compoundScrollGroup, -rowIndex * _compoundScrollGroup._listItemDetail._nextItemDeltaX, 0);
        }
    }

    /// <summary>
    /// Returns the first displayed row whose recipe needs materialItemId and can compound now, or
    /// -1.
    /// </summary>
    public int getTutorDrawIndex(int materialItemId)
    {
        int rowIndex = -1;

        for (int i = 0, j = _displayListInfoArray.Count; i < j; i++)
        {
            if (_displayListInfoArray[i]._compoundInfo.reqItemInfo.itemId == materialItemId &&
                _displayListInfoArray[i]._canCompound)
            {
                rowIndex = i;
                break;
            }
        }

        return rowIndex;
    }

    /// <summary>
    /// Values above 0 limit drawing to that single row; 0 restores the full list.
    /// </summary>
    public void setTutorDrawIndex(int tutorDrawIndex)
    {
        _tutorDrawIndex = tutorDrawIndex;
    }
}
