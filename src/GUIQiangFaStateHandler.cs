/*
 * Drives the upgrade screen for one selected card, with two right-hand panels: one levels up an
 * item or character, the other makes, fills and empties up to three gem slots on an item. Button
 * and popup callbacks check costs against the inventory. Online, they send a command to the server
 * and wait for the matching GameConnectionEvent; offline, they change the inventory, save, and
 * call the same result handler directly. Both paths end in changeMode, which recomputes the
 * level-up figures and the panel visibility that onDummyDrawComponent reads on every GUI pass.
 * enterState must run before drawing, because it takes the card from its parameter.
 */
using UnityEngine;

public class GUIQiangFaStateHandler : GUIStateHandler
                                , PopupHandler
{
    /// <summary>
    /// Gem-slot costs in rows of nine per slot index, read as XiangQianReq[slot * 9 + k]: k 0 to 2
    /// serve making the slot, 3 to 5 embedding, and 6 to 8 removing. In each triple the first value
    /// picks the currency (0 cash, 1 goldcoin) and the second is the amount. The third is shown as
    /// the success figure, and for making and embedding it is also the threshold for the offline
    /// roll. For slot 0, entry 0 is 0, so making that slot costs entry 1 in cash.
    /// </summary>
    public static int[] XiangQianReq = new int[]
    {
        0, 1500, 90, 0, 500,    100, 1, 5,   100,
        1, 5,    90, 0, 500,    100, 1, 5,   100,
        1, 15,   90, 0, 500,    100, 1, 5,   100
    };

    /// <summary>
    /// Which right-hand panel is shown; changeMode and updateRightPanel switch on it, and only
    /// SHENG_JI recomputes level-up costs.
    /// </summary>
    public enum Mode
    {
        SHENG_JI,
        XIANG_QIAN
    }

    /// <summary>
    /// Level from which levelling up also costs goldcoin, used by calcReqCashGoldcoin; as a mutable
    /// static, a change to it affects every instance and the static helpers.
    /// </summary>
    public static int REQ_GOLDCOIN_LEVEL = 6;

    public const int RAND_UP_LEVEL_REQ_GOLDCOIN = 10;
    public const int RAND_UP_LEVEL_MIN = 2;
    public const int RAND_UP_LEVEL_MAX = 4;

    /// <summary>
    /// Panel groups looked up by name in init; changeMode toggles their _visible flags, and the
    /// left and middle card panels are shown in both modes.
    /// </summary>
    GUIMain.GUIComponentGroup _leftPanelCard;
    GUIMain.GUIComponentGroup _middlePanelCardBack;

    GUIMain.GUIComponentGroup _shengJi;
    GUIMain.GUIComponentGroup _shengJiPopup;

    GUIMain.GUIComponentGroup _xiangQian;
    /// <summary>
    /// Slot-panel buttons whose visibility or disabled state updateSelectedSlotIndex recomputes
    /// from the card's slot array.
    /// </summary>
    GUIMain.GUIComponent _btnEmbed;
    GUIMain.GUIComponent _btnMakeSlot;
    GUIMain.GUIComponent _btnRemove;
    GUIMain.GUIComponent _btnSlot2;
    GUIMain.GUIComponent _btnSlot3;

    /// <summary>
    /// Card being upgraded (item, character or supporter); set from the parameter in enterState and
    /// cleared by reset.
    /// </summary>
    ItemCharSupporterInfo _itemCharSupporterInfo = null;

    /// <summary>
    /// Mode currently shown; it carries over between visits unless the enter parameter names a
    /// mode.
    /// </summary>
    Mode _selectedMode = Mode.SHENG_JI;

    /// <summary>
    /// Draws the item, character and supporter cards for the left and middle panels, and receives
    /// the same parameter in enterState.
    /// </summary>
    GUICharIconHandler _charIconHandler = null;

    // SHENG_JI
    string _reqMoney = null;
    /// <summary>
    /// The level-up costs (this and _reqMoney above) are kept as text because the labels draw them
    /// directly. upLevel and testRequirePopup parse them back, and calcUpLevelReq sets them to "-"
    /// before computing.
    /// </summary>
    string _reqGoldcoin = null;
    /// <summary>
    /// Current stat values and the gain the next level adds; the addValue labels draw the value and
    /// the value plus gain side by side.
    /// </summary>
    int _value1 = 0;
    int _value2 = 0;
    int _addValue1 = 0;
    int _addValue2 = 0;
    string _successPercentage = null;
    int _successPercentageValue = 0;
    /// <summary>
    /// Bitmap font looked up by name in init and used for the stat numbers.
    /// </summary>
    GuiTextureFont _textureFont = null;

    // XIANG_QIAN
    int _selectedSlotIndex = 0;
    /// <summary>
    /// Gem picked for embedding into _selectedSlotIndex, which ranges 0 to 2. It is dropped when
    /// another slot is selected, on btnReset and in reset, and it can arrive already filled through
    /// EnterStateQiangFaParam.
    /// </summary>
    InvItemData _selectedSlotItemData = null;

    /// <summary>
    /// Added to the GameObject in enterState and destroyed in leaveState, so level-up sounds only
    /// play while the state is active.
    /// </summary>
    AudioSource _audio = null;
    /// <summary>
    /// Vertical position of the level-up popup image over time, built in init.
    /// </summary>
    AnimationCurve _animCurve = null;
    /// <summary>
    /// realtimeSinceStartup at the last successful level-up; the popup image is drawn only while
    /// less than two seconds have passed since this value.
    /// </summary>
    public float _animCurveTime = 0.0f;

    /// <summary>
    /// Runs once to attach the card-drawing helper, fetch the font, and look up all panel groups
    /// and slot buttons by the names used in the GUI layout.
    /// </summary>
    public override void init()
    {
        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
        _textureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontItemQty");

        GUIMain GUIInstance = GUIMain.Instance;
        _leftPanelCard = GUIInstance.getGUIComponentGroup("qiangFaLeftPanelCard");
        _middlePanelCardBack = GUIInstance.getGUIComponentGroup("qiangFaMiddlePanelCardBack");

        _shengJi = GUIInstance.getGUIComponentGroup("qiangFaShengJi");

        _shengJiPopup = GUIInstance.getGUIComponentGroup("qiangFaShengJiPopup");

        _xiangQian = GUIInstance.getGUIComponentGroup("qiangFaXiangQian");
        _btnEmbed = GUIInstance.getGUIComponent(_xiangQian, "btnEmbed");
        _btnRemove = GUIInstance.getGUIComponent(_xiangQian, "btnRemove");
        _btnMakeSlot = GUIInstance.getGUIComponent(_xiangQian, "btnMakeSlot");
        _btnSlot2 = GUIInstance.getGUIComponent(_xiangQian, "btnSlot2");
        _btnSlot3 = GUIInstance.getGUIComponent(_xiangQian, "btnSlot3");

        _selectedMode = Mode.SHENG_JI;

        // Keys move the image from y -400 to y 100 within half a second and hold it there until
        // two seconds; past 2.0 the draw code stops drawing it.
        _animCurve = new AnimationCurve(
            new Keyframe(0.0f, -400.0f)
            , new Keyframe(0.5f, 100.0f)
            , new Keyframe(2.0f, 100.0f)
        );
    }

    public override string getName()
    {
        return "QiangFa";
    }

    /// <summary>
    /// Subscribes (true) or unsubscribes (false) the two server result callbacks. With no
    /// GameConnectionEvent instance nothing is wired, and the offline code calls the same callbacks
    /// directly.
    /// </summary>
    void setGameConnectionEventHandler(bool flag)
    {
        if (GameConnectionEvent.Instance == null)
        {
            return;
        }

        if (flag)
        {
            GameConnectionEvent.Instance.qiangFaUpLevelEvent += this.upLevelResult;
            GameConnectionEvent.Instance.qiangFaXiangQianEvent += this.xiangQianResult;
        }
        else
        {
            GameConnectionEvent.Instance.qiangFaUpLevelEvent -= this.upLevelResult;
            GameConnectionEvent.Instance.qiangFaXiangQianEvent -= this.xiangQianResult;
        }
    }

    /// <summary>
    /// Unhooks the result callbacks so a reply that arrives after leaving no longer refreshes this
    /// screen, then removes the AudioSource added in enterState.
    /// </summary>
    public override void leaveState()
    {
        setGameConnectionEventHandler(false);

        if(_audio != null)
        {
            Destroy(_audio);
            _audio = null;
        }
    }

    /// <summary>
    /// Audio and callbacks are set up first, then the card helper receives the parameter, the card
    /// is taken from the parameter, and changeMode builds the panels for it.
    /// </summary>
    public override void enterState(EnterStateParam param)
    {
        // The null check stops a second enterState without a leaveState from adding another
        // AudioSource.
        if (_audio == null)
        {
            _audio = gameObject.AddComponent<AudioSource>();
        }

        // Delegates added with += stack, so leaveState must run between two enterState calls, or
        // each server reply is handled twice.
        setGameConnectionEventHandler(true);

        _charIconHandler.enterState(param);

        // Clears the previous card before reading the parameters: the card comes with an
        // EnterStateQiangFaParam, or back from the sacrifice pick with its EnterStateJiSiParam.
        reset();

        // parameter handling
        if (param != null && param is EnterStateQiangFaParam)
        {
            EnterStateQiangFaParam enterStateQiangFaParam = (EnterStateQiangFaParam)param;
            // Any other _mode text keeps the mode from the previous visit.
            if (enterStateQiangFaParam._mode == "XiangQian")
            {
                _selectedMode = Mode.XIANG_QIAN;
            }
            else if (enterStateQiangFaParam._mode == "UpLevel")
            {
                _selectedMode = Mode.SHENG_JI;
            }

            _itemCharSupporterInfo = enterStateQiangFaParam._itemCharSupporterInfo;

            // A gem passed as _embedItemCharSupporterInfo becomes the pending embed choice;
            // otherwise no gem is pending.
            _selectedSlotItemData = null;
            if (enterStateQiangFaParam._embedItemCharSupporterInfo != null)
            {
                _selectedSlotItemData = enterStateQiangFaParam._embedItemCharSupporterInfo.ItemData;
            }

        }
        else if (param is EnterStateJiSiParam)
        {
            // Only the card is taken over here; the mode stays as it was.
            _itemCharSupporterInfo = ((EnterStateJiSiParam)param)._itemCharSupporterInfo;
        }

        // With a null or unrecognised parameter, the card stays null after reset and changeMode
        // still runs.
        changeMode(_selectedMode);

        return;
    }

    /// <summary>
    /// Callback for popups created with this handler as owner; it returns true for every popup id,
    /// handled or not.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonClicked)
    {
        if (popupId == "unEmbed")
        {
            if (buttonClicked == PopupButtonType.OK)
            {
                // Removal cost from entries 6 and 7 of the selected row: the flag in entry 6 sends
                // the amount in entry 7 to either cash or goldcoin. For slot 0, entry 6 is 1, so
                // reqGoldcoin takes entry 7 and reqCash is 0.
                int reqCash = (XiangQianReq[_selectedSlotIndex * 9 + 6] == 0) ? XiangQianReq[_selectedSlotIndex * 9 + 7] : 0;
                int reqGoldcoin = (XiangQianReq[_selectedSlotIndex * 9 + 6] == 1) ? XiangQianReq[_selectedSlotIndex * 9 + 7] : 0;

                if (GameConfig.OnlineMode)
                {
                    GameXiangQianCmd cmd = new GameXiangQianCmd();
                    // Mode 2 asks the server to remove the gem; the embed UID is sent as "0", as
                    // makeSlot does.
                    cmd._mode = 2;
                    cmd._slotIndex = _selectedSlotIndex;
                    cmd._reqMoney = reqCash;
                    cmd._reqGoldcoin = reqGoldcoin;
                    cmd._itemUID = _itemCharSupporterInfo.ItemData.itemUniqueId;
                    cmd._embedItemUID = "0";
                    GameConnectionEvent.Instance.excuteCmd(cmd);

                    // wait for xiangQianResult event
                }
                else
                {
                    // Offline removal charges the cost and returns one unit of the gem to the
                    // inventory at its maxQuality. It then empties the slot but keeps the slot
                    // itself, saves, and reports success as mode 2.
                    InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();
                    int slotLen = (embedItemInfo == null) ? 0 : embedItemInfo.Length;

                    // Stops without charging if the slot no longer exists, for example slot index
                    // 2 on an item with two slots.
                    if (_selectedSlotIndex + 1 > slotLen)
                    {
                        return true;
                    }
                    if (reqCash > 0)
                    {
                        Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, reqCash);
                    }
                    if (reqGoldcoin > 0)
                    {
                        Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, reqGoldcoin);
                    }

                    Inventory.mainInstance.addInvItemQty(embedItemInfo[_selectedSlotIndex], 1, embedItemInfo[_selectedSlotIndex].maxQuality, true);
                    // Nulling the entry leaves the array length unchanged, so the slot is drawn as
                    // empty rather than missing.
                    embedItemInfo[_selectedSlotIndex] = null;
                    _selectedSlotItemData = null;

                    Inventory.mainInstance.saveGame();

                    // The same handler a server reply would reach; xqResult 1 picks the success
                    // text.
                    xiangQianResult(true, 2, 1);
                }  
            }
            return true;
        }
        else if (popupId == "chargeGoldcoin")
        {
            if (buttonClicked == PopupButtonType.OK)
            {
                // OK on a charge popup switches to the shop state and passes the popup id as its
                // string parameter.
                GUIStateHandler shangChengStateHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "chargeGoldcoin";
                GUIMainEventHandler.Instance.updateState(shangChengStateHandler, param);
            }
            return true;
        }
        else if (popupId == "chargeCash")
        {
            if (buttonClicked == PopupButtonType.OK)
            {
                GUIStateHandler shangChengStateHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "chargeCash";
                GUIMainEventHandler.Instance.updateState(shangChengStateHandler, param);
            }
            return true;
        }
        else if (popupId == "RandUpLevel")
        {
            return true;
        }
        return true;
    }

    /// <summary>
    /// Routes button presses by group and component name; btnReset is checked first and applies in
    /// any group.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (componentName == "btnReset")
        {
            // Drops the pending gem and rebuilds the current mode's panels.
            _selectedSlotItemData = null;
            changeMode(_selectedMode);
            return true;
        }

        if (groupName == "qiangFaShengJi")
        {
            if (componentName == "btnUpLevel")
            {
                upLevel();

                return true;
            }
            else if (componentName == "btnBack")
            {
                GUIMainEventHandler GUIEventHandler = GUIMainEventHandler.Instance;
                GUIStateHandler cangKuStateHandler = attachComponentTo<GUICangKuStateHandler>(gameObject);
                // Goes back to the warehouse state filtered for level-up cards. It opens the
                // character tab when the card is a character, and the weapon tab otherwise,
                // including when there is no card.
                EnterStateFilterQiangFaParam enterStateFilterQiangFa = new EnterStateFilterQiangFaParam();
                if (_itemCharSupporterInfo != null)
                {
                    if (_itemCharSupporterInfo._isChar == true)
                    {
                        enterStateFilterQiangFa._stringParam = "btnWuJiang";
                    }
                    else
                    {
                        enterStateFilterQiangFa._stringParam = "btnWuQi";
                    }
                }
                else
                {
                    enterStateFilterQiangFa._stringParam = "btnWuQi";
                }

                enterStateFilterQiangFa._isFilterUpLevel = true;
                GUIEventHandler.updateState(cangKuStateHandler, enterStateFilterQiangFa);

                return true;
            }
        }
        else if (groupName == "qiangFaXiangQian")
        {
            // The three slot buttons map to slot indices 0, 1 and 2.
            if (componentName == "btnSlot1")
            {
                updateSelectedSlotIndex(0);
                return true;
            }
            else if (componentName == "btnSlot2")
            {
                updateSelectedSlotIndex(1);
                return true;
            }
            else if (componentName == "btnSlot3")
            {
                updateSelectedSlotIndex(2);
                return true;
            }
            else if (componentName == "btnRemove")
            {
                unEmbed();

                return true;
            }
            else if (componentName == "btnEmbed")
            {
                embed();

                return true;
            }
            else if (componentName == "btnMakeSlot")
            {
                makeSlot();
                return true;
            }
            else if (componentName == "btnBack")
            {
                // Back from the slot panel opens the warehouse weapon tab filtered for gem work.
                GUIMainEventHandler GUIEventHandler = GUIMainEventHandler.Instance;
                GUIStateHandler cangKuStateHandler = attachComponentTo<GUICangKuStateHandler>(gameObject);
                EnterStateFilterQiangFaParam enterStateFilterQiangFa = new EnterStateFilterQiangFaParam();
                enterStateFilterQiangFa._stringParam = "btnWuQi";
                enterStateFilterQiangFa._isFilterXiangQian = true;
                GUIEventHandler.updateState(cangKuStateHandler, enterStateFilterQiangFa);
            }
        }

        return false;
    }

    /// <summary>
    /// Custom drawing for layout components, called on every GUI pass. It returns true when it
    /// handled the component, and it reads the state left by changeMode and the action methods.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect r = component._rect;

        if (groupName == "qiangFaLeftPanelCard")
        {
            // The first true flag among _isItem, _isChar and _isSupporter picks the card renderer;
            // the boolean argument is true for the left panel and false for the card back in the
            // middle.
            if (_itemCharSupporterInfo._isItem)
            {
                _charIconHandler.drawItemCard(r, _itemCharSupporterInfo.ItemData, true);
            }
            else if (_itemCharSupporterInfo._isChar)
            {
                _charIconHandler.drawCharCard(r, _itemCharSupporterInfo.CharAttrib, true, true);
            }
            else if (_itemCharSupporterInfo._isSupporter)
            {
                _charIconHandler.drawSupporterCharCard(r, _itemCharSupporterInfo.SupporterAttrib, true);
            }
            return true;
        }
        else if (groupName == "qiangFaMiddlePanelCardBack")
        {
            if (_itemCharSupporterInfo._isItem)
            {
                _charIconHandler.drawItemCard(r, _itemCharSupporterInfo.ItemData, false);
            }
            else if (_itemCharSupporterInfo._isChar)
            {
                _charIconHandler.drawCharCard(r, _itemCharSupporterInfo.CharAttrib, false, true);
            }
            else if (_itemCharSupporterInfo._isSupporter)
            {
                _charIconHandler.drawSupporterCharCard(r, _itemCharSupporterInfo.SupporterAttrib, false);
            }
            return true;
        }
        if (groupName == "qiangFaShengJi")
        {
            if (componentName == "reqMoney")
            {
                GUI.Label(r, _reqMoney, GUIMain._middleLeftNumLabel);
            }
            else if (componentName == "reqGoldcoin")
            {
                // Non-zero goldcoin costs are drawn at twice the parsed value: stored "6" draws
                // 12. "0" is drawn as is, and text that fails to parse, such as "-", draws 0.
                if (_reqGoldcoin == "0")
                {
                    GUI.Label(r, _reqGoldcoin, GUIMain._middleLeftNumLabel);
                }
                else
                {
                    int reqGoldcoinInt = 0;
                    int.TryParse(_reqGoldcoin, out reqGoldcoinInt);
                    GUI.Label(r, (reqGoldcoinInt * 2).ToString(), GUIMain._middleLeftNumLabel);
                }
            }
            else if (componentName == "reqGoldcoinX")
            {
            }
            else if (componentName == "reqGoldcoinVipIcon")
            {
            }
            else if (componentName == "reqGoldcoinVip")
            {
            }
            else if (componentName == "value1Bg")
            {
                // Texture 0 backs character stats and texture 1 backs item stats.
                int iconIndex = 0;
                if (_itemCharSupporterInfo._isItem) iconIndex = 1;
                GUI.DrawTexture(r, component._texture2DList[iconIndex]);
            }
            else if (componentName == "addValue1")
            {
                // Draws the current value, then moves 120 pixels right and draws the value after
                // the level-up: value 30 with gain 5 shows 30 and 35.
                _textureFont.drawString(r, _value1.ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter);
                r.x = r.x + 120.0f;
                _textureFont.drawString(r, (_value1 + _addValue1).ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter);
            }
            else if (componentName == "value2Bg")
            {
                int iconIndex = 0;
                if (_itemCharSupporterInfo._isItem) iconIndex = 1;
                GUI.DrawTexture(r, component._texture2DList[iconIndex]);
            }
            else if (componentName == "addValue2")
            {
                _textureFont.drawString(r, _value2.ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter);
                r.x = r.x + 120.0f;
                _textureFont.drawString(r, (_value2 + _addValue2).ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter);
            }
            return true;
        }
        else if (groupName == "qiangFaShengJiPopup")
        {
            if (componentName == "img")
            {
                // Real time since the last successful level-up, fed to the curve; from two seconds
                // on, the image is skipped.
                float deltaTime = Time.realtimeSinceStartup - _animCurveTime;
                if (deltaTime >= 2.0f)
                {
                    return true;
                }

                // Only the y coordinate comes from the curve; x and size stay as laid out.
                r.y = _animCurve.Evaluate(deltaTime);
                GUI.DrawTexture(r, component._texture2DList[0]);

                return true;
            }
        }
        else if (groupName == "qiangFaXiangQian")
        {
            // Slot frames use texture 0 when the slot does not exist, 1 when it exists but is
            // empty, and 2 when it holds a gem. slotDisplayN exists once the array length is at
            // least N, so length 2 makes slots 1 and 2 exist.
            if (componentName == "slotDisplay1")
            {
                if (_itemCharSupporterInfo != null)
                {
                    InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();
                    if (embedItemInfo != null && embedItemInfo.Length > 0)
                    {
                        if (embedItemInfo[0] != null)
                        {
                            GUI.DrawTexture(r, component._texture2DList[2]);
                        }
                        else
                        {
                            GUI.DrawTexture(r, component._texture2DList[1]);
                        }
                    }
                    else
                    {
                        GUI.DrawTexture(r, component._texture2DList[0]);
                    }
                }
                else
                {
                    GUI.DrawTexture(r, component._texture2DList[0]);
                }
                return true;
            }
            else if (componentName == "slotDisplay2")
            {
                if (_itemCharSupporterInfo != null)
                {
                    InvItemInfo[] embedItemInfos = _itemCharSupporterInfo.getEmbedItemInfo();
                    if (embedItemInfos != null && embedItemInfos.Length > 1)
                    {
                        if (embedItemInfos[1] != null)
                        {
                            GUI.DrawTexture(r, component._texture2DList[2]);
                        }
                        else
                        {
                            GUI.DrawTexture(r, component._texture2DList[1]);
                        }
                    }
                    else
                    {
                        GUI.DrawTexture(r, component._texture2DList[0]);
                    }
                }
                else
                {
                    GUI.DrawTexture(r, component._texture2DList[0]);
                }
                return true;
            }
            else if (componentName == "slotDisplay3")
            {
                if (_itemCharSupporterInfo != null)
                {
                    InvItemInfo[] embedItemInfos = _itemCharSupporterInfo.getEmbedItemInfo();
                    if (embedItemInfos != null && embedItemInfos.Length > 2)
                    {
                        if (embedItemInfos[2] != null)
                        {
                            GUI.DrawTexture(r, component._texture2DList[2]);
                        }
                        else
                        {
                            GUI.DrawTexture(r, component._texture2DList[1]);
                        }
                    }
                    else
                    {
                        GUI.DrawTexture(r, component._texture2DList[0]);
                    }
                }
                else
                {
                    GUI.DrawTexture(r, component._texture2DList[0]);
                }
                return true;
            }
            else if (componentName == "star")
            {
                // Draws five stars 19 pixels apart for the selected slot: filled ones for a gem's
                // maxQuality + 1, then empty ones for the rest. maxQuality 2 gives three filled
                // stars and two empty ones.
                bool found = false;
                if (_itemCharSupporterInfo != null)
                {
                    InvItemInfo[] embedItemInfos = _itemCharSupporterInfo.getEmbedItemInfo();
                    if (embedItemInfos != null && embedItemInfos.Length > _selectedSlotIndex)
                    {
                        found = true;

                        InvItemInfo slotGemInfo = embedItemInfos[_selectedSlotIndex];

                        int i = 0;
                        if (slotGemInfo != null)
                        {
                            for (; i < slotGemInfo.maxQuality + 1; i++)
                            {
                                GUI.DrawTexture(r, component._texture2DList[1]);
                                r.x += 19.0f;
                            }
                        }
                        // Continues from where the filled loop stopped, so the row ends at five;
                        // an empty slot gives five empty stars.
                        for (; i < 5; i++)
                        {
                            GUI.DrawTexture(r, component._texture2DList[0]);
                            r.x += 19.0f;
                        }
                    }
                }
                // No card, or no such slot, also shows five empty stars.
                if (found == false)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        GUI.DrawTexture(r, component._texture2DList[0]);
                        r.x += 19.0f;
                    }
                }
                return true;
            }
            else if (componentName == "msg")
            {
                bool found = false;
                string sMsg = string.Empty;
                // The label style is a shared static, so its colour is set to white here and
                // restored at the end of this branch.
                Color oldColor = GUIMain._upperLeftLabel.normal.textColor;
                GUIMain._upperLeftLabel.normal.textColor = Color.white;
                if (_itemCharSupporterInfo != null)
                {
                    InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();
                    if (embedItemInfo != null && embedItemInfo.Length > _selectedSlotIndex)
                    {
                        found = true;
                        InvItemInfo slotGemInfo = embedItemInfo[_selectedSlotIndex];
                        // Filled slot: shows the removal cost and figure from entries 6 to 8, then
                        // the gem's icon, name and first attribute.
                        if (slotGemInfo != null)
                        {
                            // The currency word comes from the row's flag entry: 0 selects
                            // Attribute text 8 and other values select text 9. The same pattern is
                            // used with entries 3 and 0 for embedding and making.
                            sMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 42), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 44), XiangQianReq[_selectedSlotIndex * 9 + 7],
                                (XiangQianReq[_selectedSlotIndex * 9 + 6] == 0) ? TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8) : TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9));
                            sMsg = sMsg + "\n";
                            sMsg = sMsg + string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 41), XiangQianReq[_selectedSlotIndex * 9 + 8]);

                            GUI.Label(r, sMsg, GUIMain._upperLeftLabel);

                            // The icon box sits 15 pixels below the message rectangle, shifted 2
                            // pixels left, at 92 by 94 pixels.
                            r.x -= 2.0f;
                            r.y = r.yMax + 15.0f;
                            r.width = 92.0f;
                            r.height = 94.0f;
                            GUI.DrawTexture(r, component._texture2DList[1]);
                            GUI.DrawTexture(r, slotGemInfo.iconTexture);

                            r.x = r.xMax + 10.0f;
                            r.width = 150.0f;
                            r.height = 100.0f;
                            GUI.Label(r, TextResLang.get(GameConfig.TextResGroupEnum.Item, slotGemInfo.itemNameId), GUIMain._upperLeftLabel);

                            // A temporary item of quantity 1 at the gem's maxQuality is wrapped in
                            // an ItemCharSupporterInfo so getAttr can supply attribute 0 for
                            // display.
                            InvItemData itemData = InvItemData.createItemData(slotGemInfo, 1, slotGemInfo.maxQuality);
                            ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
                            itemCharSupporterInfo.ItemData = itemData;

                            r.y = r.y + 40.0f;
                            string attribName, attribValue;
                            int attribValueInt, attribValueTypeInt;
                            if(itemCharSupporterInfo.getAttr(TextResLang.textResInstance, 0, out attribName, out attribValue, out attribValueInt, out attribValueTypeInt, false))
                            {
                                // Attribute type 0 draws text plus number, 1 adds a percent sign,
                                // and 2 draws the text alone; other types draw nothing.
                                if(attribValueTypeInt == 0)
                                    GUI.Label(r, attribValue + attribValueInt.ToString(), GUIMain._upperLeftLabel);
                                else if(attribValueTypeInt == 1)
                                    GUI.Label(r, attribValue + attribValueInt.ToString() + "%", GUIMain._upperLeftLabel);
                                else if(attribValueTypeInt == 2)
                                    GUI.Label(r, attribValue, GUIMain._upperLeftLabel);
                            }

                        }
                        else
                        {
                            // Empty slot: shows the embed cost and figure from entries 3 to 5,
                            // plus a picker button for the gem.
                            sMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 42), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 39), XiangQianReq[_selectedSlotIndex * 9 + 4],
                                (XiangQianReq[_selectedSlotIndex * 9 + 3] == 0) ? TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8) : TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9));
                            sMsg = sMsg + "\n";
                            sMsg = sMsg + string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 41), XiangQianReq[_selectedSlotIndex * 9 + 5]);

                            GUI.Label(r, sMsg, GUIMain._upperLeftLabel);

                            r.x -= 2.0f;
                            r.y = r.yMax + 15.0f;
                            r.width = 92.0f;
                            r.height = 94.0f;
                            GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
                            guiStyle.normal.background = component._texture2DList[1];
                            guiStyle.active.background = component._texture2DList[2];
                            // In immediate mode GUI.Button returns true on the click, so the state
                            // switch happens from inside drawing.
                            if (GUI.Button(r, string.Empty, guiStyle))
                            {
                                GUIStateHandler cangKuStateHandler = attachComponentTo<GUICangKuStateHandler>(gameObject);
                                EnterStateFilterQiangFaParam enterStateFilterQiangFa = new EnterStateFilterQiangFaParam();
                                enterStateFilterQiangFa._stringParam = "btnBaoZhu";
                                enterStateFilterQiangFa._selectedItemCharSupporterInfo = _itemCharSupporterInfo;
                                enterStateFilterQiangFa._isFilterBaoZhu = true;
                                // The warehouse gets this card and its item subclass as filter
                                // values for the gem list.
                                enterStateFilterQiangFa._isFilterApplyItemSubClass = _itemCharSupporterInfo.ItemData.itemInfo.itemSubClass;
                                GUIMainEventHandler.Instance.updateState(cangKuStateHandler, enterStateFilterQiangFa);
                            }

                            // The chosen gem's icon is drawn over the button, with its name and
                            // first attribute beside it; without a gem, a placeholder text is
                            // shown.
                            if (_selectedSlotItemData != null)
                            {
                                GUI.DrawTexture(r, _selectedSlotItemData.itemInfo.iconTexture);
                            }

                            r.x = r.xMax + 10.0f;
                            r.width = 150.0f;
                            r.height = 100.0f;
                            if(_selectedSlotItemData != null)
                            {
                                GUI.Label(r, TextResLang.get(GameConfig.TextResGroupEnum.Item, _selectedSlotItemData.itemInfo.itemNameId), GUIMain._upperLeftLabel);
                            }
                            else
                            {
                                GUI.Label(r, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 46), GUIMain._upperLeftLabel);
                            }

                            if(_selectedSlotItemData != null)
                            {
                                ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
                                itemCharSupporterInfo.ItemData = _selectedSlotItemData;

                                r.y = r.y + 40.0f;
                                string attribName, attribValue;
                                int attribValueInt, attribValueTypeInt;
                                if (itemCharSupporterInfo.getAttr(TextResLang.textResInstance, 0, out attribName, out attribValue, out attribValueInt, out attribValueTypeInt, false))
                                {
                                    if (attribValueTypeInt == 0)
                                        GUI.Label(r, attribValue + attribValueInt.ToString(), GUIMain._upperLeftLabel);
                                    else if (attribValueTypeInt == 1)
                                        GUI.Label(r, attribValue + attribValueInt.ToString() + "%", GUIMain._upperLeftLabel);
                                    else if (attribValueTypeInt == 2)
                                        GUI.Label(r, attribValue, GUIMain._upperLeftLabel);
                                }
                            }
                        }
                    }
                }
                // No card, or no such slot: shows the cost to make the slot from entries 0 to 2.
                if (found == false)
                {
                    sMsg = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 42), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 43), XiangQianReq[_selectedSlotIndex * 9 + 1],
                        (XiangQianReq[_selectedSlotIndex * 9 + 0] == 0) ? TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8) : TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9));
                    sMsg = sMsg + "\n";
                    sMsg = sMsg + string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 41), XiangQianReq[_selectedSlotIndex * 9 + 2]);

                    GUI.Label(r, sMsg, GUIMain._upperLeftLabel);
                }
                GUIMain._upperLeftLabel.normal.textColor = oldColor;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the card and the pending gem, leaving the mode and the selected slot as they were.
    /// </summary>
    void reset()
    {
        _itemCharSupporterInfo = null;
        _selectedSlotItemData = null;
    }

    /// <summary>
    /// Central refresh after any change. It recomputes level-up figures only in SHENG_JI, then sets
    /// panel visibility; in XIANG_QIAN, updateRightPanel also re-evaluates the slot buttons.
    /// </summary>
    void changeMode(Mode mode)
    {
        _selectedMode = mode;
        switch (_selectedMode)
        {
            case Mode.SHENG_JI:
                calcUpLevelReq();
                break;
            case Mode.XIANG_QIAN:
                break;
        }
        updateLeftPanel();
        updateMiddlePanel();
        updateRightPanel();
    }

    void updateLeftPanel()
    {
        _leftPanelCard._visible = true;
    }

    void updateMiddlePanel()
    {
        _middlePanelCardBack._visible = true;
    }

    /// <summary>
    /// Hides all three right-hand groups, then shows the ones for the mode, so switching modes
    /// never leaves the other panel visible.
    /// </summary>
    void updateRightPanel()
    {
        _shengJi._visible = false;
        _shengJiPopup._visible = false;
        _xiangQian._visible = false;

        switch (_selectedMode)
        {
            case Mode.SHENG_JI:
                _shengJi._visible = true;
                _shengJiPopup._visible = true;
                break;
            case Mode.XIANG_QIAN:
                _xiangQian._visible = true;

                // Re-running with the current index keeps the pending gem, since
                // updateSelectedSlotIndex only drops it when the index changes.
                updateSelectedSlotIndex(_selectedSlotIndex);
                break;
        }
    }

    /// <summary>
    /// Fills the cost strings and stat figures for the level-up panel. Items take them from
    /// modifier vectors and characters from primary attributes; any other card ends with zero stats
    /// and costs of "0".
    /// </summary>
    void calcUpLevelReq()
    {
        _reqMoney = "-";
        _reqGoldcoin = "-";
        _value1 = 0;
        _value2 = 0;
        _addValue1 = 0;
        _addValue2 = 0;

        int reqCash = 0;
        int reqGoldcoin = 0;

        if (_itemCharSupporterInfo._isItem)
        {
            calcReqCashGoldcoin(_itemCharSupporterInfo, out reqCash, out reqGoldcoin);

            // The modifier vector has 44 entries; each shown value adds entry 6 to entry 42 or
            // entry 43.
            int[] modifierOut = new int[44];
            _itemCharSupporterInfo.ItemData.postToModifierVector(modifierOut, true);
            _value1 = modifierOut[6] + modifierOut[42];
            _value2 = modifierOut[6] + modifierOut[43];

            // The next-level figure comes from a clone with modLevel raised by one, so the card
            // itself is untouched. The gain is next minus current: 40 - 35 = 5.
            InvItemData tmpItemData = _itemCharSupporterInfo.ItemData.Clone();
            tmpItemData.modLevel += 1;
            int[] nextLevelModifierOut = new int[44];
            tmpItemData.postToModifierVector(nextLevelModifierOut, true);
            _addValue1 = nextLevelModifierOut[6] + nextLevelModifierOut[42] - _value1;
            _addValue2 = nextLevelModifierOut[6] + nextLevelModifierOut[43] - _value2;
            tmpItemData = null;
            modifierOut = null;
            nextLevelModifierOut = null;
        }
        else if (_itemCharSupporterInfo._isChar)
        {
            calcReqCashGoldcoin(_itemCharSupporterInfo, out reqCash, out reqGoldcoin);

            // For characters the gain is the fixed per-level increment of str and vit from
            // charInfo, not a recomputation.
            CharPrimaryAttrib charPrimaryAttrib = new CharPrimaryAttrib();
            _itemCharSupporterInfo.CharAttrib.calcPrimaryAttrib(charPrimaryAttrib);
            _value1 = charPrimaryAttrib.str;
            _value2 = charPrimaryAttrib.vit;
            _addValue1 = _itemCharSupporterInfo.CharAttrib.charInfo.incCharPrimaryAttribArray.str;
            _addValue2 = _itemCharSupporterInfo.CharAttrib.charInfo.incCharPrimaryAttribArray.vit;
            charPrimaryAttrib = null;
        }

        // Written last, so the "-" placeholders remain only if a step above throws.
        _reqMoney = reqCash.ToString();
        _reqGoldcoin = reqGoldcoin.ToString();
    }

    /// <summary>
    /// Static check that needs no instance. It returns false for null, for cards that are neither
    /// item nor character, and for cards already at the last level of their table: with a table of
    /// length 10, level 9 gives 10 &gt;= 10 and returns false.
    /// </summary>
    public static bool canUpgrade(ItemCharSupporterInfo info)
    {
        if (info == null)
        {
            return false;
        }
        if (!info._isItem && !info._isChar)
        {
            return false;
        }
        if (info._isItem && info.ItemData.modLevel + 1 >= InvItemInfo.modExpTable.Length)
        {
            return false;
        }
        if (info._isChar && info.CharAttrib.level + 1 >= CharAttrib.expTable.Length)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Static cost rule: cash comes from the level's experience table entry, and goldcoin grows by
    /// 2 per level from REQ_GOLDCOIN_LEVEL on.
    /// </summary>
    public static void calcReqCashGoldcoin(ItemCharSupporterInfo info, out int reqCash, out int reqGoldcoin)
    {
        reqCash = 0;
        reqGoldcoin = 0;

        if (info == null)
        {
            return;
        }

        int level = info.getLevel();

        if (info._isItem)
        {
            // Items index the table with level - 1; characters use the level itself.
            reqCash = InvItemInfo.modExpTable[level - 1];
        }
        else // character
        {
            reqCash = CharAttrib.expTable[level];
        }

        // With REQ_GOLDCOIN_LEVEL at 6, level 5 costs 0, level 6 costs (6 - 6 + 1) * 2 = 2, and
        // level 8 costs (8 - 6 + 1) * 2 = 6.
        reqGoldcoin = (level >= REQ_GOLDCOIN_LEVEL) ? (level - REQ_GOLDCOIN_LEVEL + 1) * 2 : 0;
    }

    /// <summary>
    /// Level-up action: it rejects cards at the level cap with an auto-dismiss popup and checks
    /// funds. It then sends the command online, or applies the upgrade offline and reports through
    /// upLevelResult.
    /// </summary>
    void upLevel()
    {
        if (_itemCharSupporterInfo != null)
        {
            if (_itemCharSupporterInfo._isItem && _itemCharSupporterInfo.ItemData.modLevel + 1 >= InvItemInfo.modExpTable.Length)
            {
                string sError = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 71), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 32));

                PopupInfo errorPopupInfo = PopupInfo.Create(null, "upLevelLimit", sError, PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(errorPopupInfo);

                return;
            }
            else if (_itemCharSupporterInfo._isChar && _itemCharSupporterInfo.CharAttrib.level + 1 >= CharAttrib.expTable.Length)
            {
                string sError = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 71), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));

                PopupInfo errorPopupInfo = PopupInfo.Create(null, "upLevelLimit", sError, PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
                GUIPopupStateHandler.Instance.addPopup(errorPopupInfo);

                return;
            }
        }

        // Opens the cash or goldcoin buy box and stops when funds fall short.
        if (!testRequirePopup())
        {
            return;
        }

        int reqMoney = 0;
        int reqGoldcoin = 0;

        // The costs are parsed back from the strings calcUpLevelReq wrote.
        if (!int.TryParse(_reqMoney, out reqMoney) || !int.TryParse(_reqGoldcoin, out reqGoldcoin))
        {
            return;
        }

        if (GameConfig.OnlineMode)
        {
            GameQiangFaUpLevelCmd cmd = new GameQiangFaUpLevelCmd();
            cmd.reset();

            // Type 1 marks an item and 2 anything else; the unique id is taken from the matching
            // data.
            cmd._type = (_itemCharSupporterInfo._isItem) ? 1 : 2;
            cmd._uniqueId = (_itemCharSupporterInfo._isItem) ? _itemCharSupporterInfo.ItemData.itemUniqueId : _itemCharSupporterInfo.CharAttrib.charUniqueId;
            cmd._mode = 0;
            cmd._jisiListLength = 0;
            cmd._reqMoney = reqMoney;
            cmd._reqGoldcoin = reqGoldcoin;
            cmd._expAdd = 0;

            GameConnectionEvent.Instance.excuteCmd(cmd);

            // wait for upLevelResult event
        }
        else
        {
            int modLevel = 0;
            int newModLevel = 0;

            // Offline, the costs are deducted by adding negative amounts before the level changes.
            Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.CASH, -reqMoney);
            Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, -reqGoldcoin);

            if (_itemCharSupporterInfo._isItem)
            {
                modLevel = _itemCharSupporterInfo.ItemData.modLevel;
                newModLevel = _itemCharSupporterInfo.ItemData.modLevel + 1;
                _itemCharSupporterInfo.ItemData.modLevel = newModLevel;

                // The level-up sound plays only with sound effects enabled, on the AudioSource
                // from enterState.
                if (GameConfig.EnableSoundEffect)
                {
                    _audio.clip = GUIMainEventHandler.Instance._audioUpLevelEquip;
                    _audio.Play();
                }

                if (OfflineManager.Instance != null) OfflineManager.Instance.updateAchievementQuest("LEVEL_EQUIP_GE", newModLevel + 1, 0); // + 1 so it's higher than 0 (modLevel on equipment always >= 0)
            }
            else if (_itemCharSupporterInfo._isChar)
            {
                modLevel = _itemCharSupporterInfo.CharAttrib.level;
                newModLevel = _itemCharSupporterInfo.CharAttrib.level + 1;
                _itemCharSupporterInfo.CharAttrib.level = newModLevel;

                if (GameConfig.EnableSoundEffect)
                {
                    _audio.clip = GUIMainEventHandler.Instance._audioUpLevelRobot;
                    _audio.Play();
                }

                // The character quest gets the new level itself, unlike the item quest above.
                if (OfflineManager.Instance != null) OfflineManager.Instance.updateAchievementQuest("LEVEL_CHAR_GE", newModLevel, 0);
            }

            Inventory.mainInstance.saveGame();

            // newLevel is the raised level, or 0 if the level did not go up, as for a supporter
            // card where neither branch runs.
            upLevelResult(true, 0, ((newModLevel > modLevel) ? newModLevel : 0));
        }
    }

    /// <summary>
    /// Shared result handler for server replies and offline level-ups. Success starts the popup
    /// image animation and refreshes the panels; failure shows a fail popup and leaves the panels
    /// as they are.
    /// </summary>
    void upLevelResult(bool result, int expAdded, int newLevel)
    {
        if(result)
        {
            _animCurveTime = Time.realtimeSinceStartup;
            changeMode(_selectedMode);
        }
        else
        {
            PopupInfo popupInfo = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 132), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }

    /// <summary>
    /// Checks cash first, then goldcoin; only the first shortfall opens its buy box, and text that
    /// fails to parse returns false without a popup.
    /// </summary>
    bool testRequirePopup()
    {
        int reqMoney = 0;
        if (!int.TryParse(_reqMoney, out reqMoney))
        {
            return false;
        }

        if (reqMoney > Inventory.mainInstance.cash)
        {
            GUIMain.Instance.callBuyCashBox();
            return false;
        }

        int reqGoldcoin = 0;
        if (!int.TryParse(_reqGoldcoin, out reqGoldcoin))
        {
            return false;
        }

        if (reqGoldcoin > Inventory.mainInstance.goldcoin)
        {
            GUIMain.Instance.callBuyGoldBox();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Selects a slot and derives the slot buttons. Slot 2 is enabled once one slot exists and slot
    /// 3 once two exist, so the next slot to make can be picked. btnRemove shows for a filled slot,
    /// btnEmbed for an empty one, and btnMakeSlot when the slot does not exist. With one slot made,
    /// selecting slot 2 shows btnMakeSlot.
    /// </summary>
    void updateSelectedSlotIndex(int slotIndex)
    {
        if(slotIndex != _selectedSlotIndex)
        {
            _selectedSlotItemData = null;
        }

        _selectedSlotIndex = slotIndex;

        _btnEmbed._visible = false;
        _btnRemove._visible = false;
        _btnMakeSlot._visible = false;
        _btnSlot2._disabled = true;
        _btnSlot3._disabled = true;

        bool found = false;
        if (_itemCharSupporterInfo != null)
        {
            InvItemInfo[] invItemInfos = _itemCharSupporterInfo.getEmbedItemInfo();
            if (invItemInfos != null)
            {
                if (invItemInfos.Length >= 1)
                {
                    _btnSlot2._disabled = false;
                }
                if (invItemInfos.Length >= 2)
                {
                    _btnSlot3._disabled = false;
                }

                if (invItemInfos.Length > _selectedSlotIndex)
                {
                    found = true;

                    InvItemInfo invItemInfo = invItemInfos[_selectedSlotIndex];
                    if (invItemInfo != null)
                    {
                        _btnRemove._visible = true;
                    }
                    else
                    {
                        _btnEmbed._visible = true;
                    }
                }
            }
        }
        // A selection on a disabled slot button falls back to slot 0 and moves the group's
        // highlight there too.
        if( (_btnSlot2._disabled == true && _selectedSlotIndex == 1) ||
            (_btnSlot3._disabled == true && _selectedSlotIndex == 2))
        {
            _selectedSlotIndex = 0;
            _xiangQian._selectedComponentIndex = 0;
        }

        if(found == false)
        {
            _btnMakeSlot._visible = true;
        }
    }

    /// <summary>
    /// Makes the selected slot; it needs a card, fewer than three slots, and the cost from entries
    /// 0 and 1. Online the server decides; offline a roll against entry 2 decides, and the cost is
    /// charged either way.
    /// </summary>
    void makeSlot()
    {
        if (_itemCharSupporterInfo == null)
        {
            string TEXT_WORD = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 39); // equipment

            string sError = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 0), TEXT_WORD);
            PopupInfo popupInfo = PopupInfo.Create(null, "reqSelectCard", sError, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);

            return;
        }

        InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();
        if (embedItemInfo != null && embedItemInfo.Length >= 3)
        {
            return;
        }

        // Entry 0 chooses the currency: 0 charges entry 1 in cash and 1 charges it in goldcoin, so
        // with this table one of the two amounts is 0.
        int reqCash = (XiangQianReq[_selectedSlotIndex * 9 + 0] == 0) ? XiangQianReq[_selectedSlotIndex * 9 + 1] : 0;
        if (Inventory.mainInstance.cash < reqCash)
        {
            // You don't have enough cash.
            popupError(-1);
            return;
        }

        int reqGoldcoin = (XiangQianReq[_selectedSlotIndex * 9 + 0] == 1) ? XiangQianReq[_selectedSlotIndex * 9 + 1] : 0;
        if (Inventory.mainInstance.goldcoin < reqGoldcoin)
        {
            // You don't have enough goldcoin.
            popupError(-2);
            return;
        }

        if (GameConfig.OnlineMode)
        {
            GameXiangQianCmd cmd = new GameXiangQianCmd();
            cmd._mode = 0; // make slot
            cmd._slotIndex = _selectedSlotIndex;
            cmd._reqMoney = reqCash;
            cmd._reqGoldcoin = reqGoldcoin;
            cmd._itemUID = _itemCharSupporterInfo.ItemData.itemUniqueId;
            cmd._embedItemUID = "0";
            GameConnectionEvent.Instance.excuteCmd(cmd);

            // wait for xiangQianResult event
        }
        else
        {
            int slotLen = (embedItemInfo == null) ? 0 : embedItemInfo.Length;

            // Offline, slots are made in order: only the index equal to the current slot count can
            // be made, so with one slot only index 1 qualifies.
            if (_selectedSlotIndex != slotLen || slotLen >= 3)
            {
                return;
            }

            // Random.Range with ints excludes the maximum, so the roll is 0 to 99. A threshold of
            // 90 succeeds on 91 of 100 rolls, and a threshold of 100 always succeeds.
            bool success = UnityEngine.Random.Range(0, 100) <= XiangQianReq[_selectedSlotIndex * 9 + 2];

            if (reqCash > 0)
            {
                Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, reqCash);
            }
            if (reqGoldcoin > 0)
            {
                Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, reqGoldcoin);
            }

            if (success)
            {
                // Success grows the array by one, copying the existing gems and leaving the new
                // slot null, and stores it on the item.
                int newSlotLen = slotLen + 1;
                InvItemInfo[] tmp = new InvItemInfo[newSlotLen];
                for (int i = 0; i < newSlotLen; i++)
                {
                    tmp[i] = (embedItemInfo != null && embedItemInfo.Length > i) ? embedItemInfo[i] : null;
                }
                _itemCharSupporterInfo.ItemData.slotItemInfos = tmp;
            }

            Inventory.mainInstance.saveGame();

            // xqResult is 1 on success and 0 on a failed roll, which picks the result text.
            xiangQianResult(true, 0, (success) ? 1 : 0);
        }
    }

    /// <summary>
    /// Puts the pending gem into the selected slot; the cost comes from entries 3 and 4, and the
    /// offline roll from entry 5.
    /// </summary>
    void embed()
    {
        if (_itemCharSupporterInfo == null)
        {
            return;
        }

        if (_selectedSlotItemData == null)
        {
            popupError(-3);
            return;
        }

        int reqCash = (XiangQianReq[_selectedSlotIndex * 9 + 3] == 0) ? XiangQianReq[_selectedSlotIndex * 9 + 4] : 0;
        if (Inventory.mainInstance.cash < reqCash)
        {
            // You don't have enough cash.
            popupError(-1);
            return;
        }

        int reqGoldcoin = (XiangQianReq[_selectedSlotIndex * 9 + 3] == 1) ? XiangQianReq[_selectedSlotIndex * 9 + 4] : 0;
        if (Inventory.mainInstance.goldcoin < reqGoldcoin)
        {
            // You don't have enough goldcoin.
            popupError(-2);
            return;
        }

        if (GameConfig.OnlineMode)
        {
            GameXiangQianCmd cmd = new GameXiangQianCmd();
            cmd._mode = 1; // embed
            cmd._slotIndex = _selectedSlotIndex;
            cmd._reqMoney = reqCash;
            cmd._reqGoldcoin = reqGoldcoin;
            cmd._itemUID = _itemCharSupporterInfo.ItemData.itemUniqueId;
            cmd._embedItemUID = _selectedSlotItemData.itemUniqueId;
            GameConnectionEvent.Instance.excuteCmd(cmd);

            // wait for xiangQianResult event
        }
        else
        {
            InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();
            int slotLen = (embedItemInfo == null) ? 0 : embedItemInfo.Length;

            // The slot must already exist; a missing slot returns without charging.
            if (_selectedSlotIndex + 1 > slotLen)
            {
                return;
            }

            bool success = UnityEngine.Random.Range(0, 100) <= XiangQianReq[_selectedSlotIndex * 9 + 5];

            if (reqCash > 0)
            {
                Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, reqCash);
            }
            if (reqGoldcoin > 0)
            {
                Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, reqGoldcoin);
            }

            if (success)
            {
                int slotItemId = _selectedSlotItemData.itemInfo.itemId;
                // The slot stores the item info looked up by the gem's id, and one unit of the gem
                // leaves the inventory; a failed roll keeps the gem but still charges.
                embedItemInfo[_selectedSlotIndex] = Inventory.mainInstance.invItemInfoRes.getItemInfo(slotItemId);

                Inventory.mainInstance.removeInvItemQty(_selectedSlotItemData.itemInfo, 1, false);

                // Counts filled slots after placing this gem for the embed achievement: two filled
                // slots of three reports 2.
                int filledSlotCount = 0;
                for (int i = 0; i < slotLen; i++)
                {
                    if (embedItemInfo[i] != null)
                    {
                        filledSlotCount++;
                    }
                }
                if (OfflineManager.Instance != null) OfflineManager.Instance.updateAchievementQuest("EMBED_EQUIP_GE", filledSlotCount, 0);
            }

            Inventory.mainInstance.saveGame();

            xiangQianResult(true, 1, (success) ? 1 : 0);
        }
    }

    /// <summary>
    /// Checks that the selected slot holds a gem and that funds cover the removal cost, then asks
    /// for confirmation. The removal itself happens in onPopupButtonPressed under the id "unEmbed".
    /// </summary>
    void unEmbed()
    {
        if (_itemCharSupporterInfo == null)
        {
            return;
        }
        InvItemInfo[] embedItemInfo = _itemCharSupporterInfo.getEmbedItemInfo();

        if (embedItemInfo == null || embedItemInfo.Length < (_selectedSlotIndex + 1) || embedItemInfo[_selectedSlotIndex] == null)
        {
            return;
        }

        int reqCash = (XiangQianReq[_selectedSlotIndex * 9 + 6] == 0) ? XiangQianReq[_selectedSlotIndex * 9 + 7] : 0;
        if (Inventory.mainInstance.cash < reqCash)
        {
            GUIMain.Instance.callBuyCashBox();

            return;
        }

        int reqGoldcoin = (XiangQianReq[_selectedSlotIndex * 9 + 6] == 1) ? XiangQianReq[_selectedSlotIndex * 9 + 7] : 0;
        if (Inventory.mainInstance.goldcoin < reqGoldcoin)
        {
            GUIMain.Instance.callBuyGoldBox();

            return;
        }

        // This handler is passed as owner so the popup's OK and CANCEL come back to
        // onPopupButtonPressed.
        PopupInfo popupInfo = PopupInfo.Create(this, "unEmbed", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 89), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
        GUIPopupStateHandler.Instance.addPopup(popupInfo);
    }

    /// <summary>
    /// Maps status codes to feedback: -1 and -2 open the buy boxes directly, -3 shows an error
    /// popup, and other codes do nothing.
    /// </summary>
    void popupError(int statusCode)
    {
        PopupInfo popupInfo = null;
        switch(statusCode)
        {
            case -1:
                GUIMain.Instance.callBuyCashBox();
                break;
            case -2:
                GUIMain.Instance.callBuyGoldBox();
                break;
            case -3:
                popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 88), PopupType.MANUAL_CANCEL | PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
                break;
        }

        if (popupInfo != null)
        {
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }

    /// <summary>
    /// Shared result handler for the three slot actions, online and offline. On success it shows a
    /// popup whose text depends on xqResult and whose action word depends on mode, then refreshes;
    /// result false only shows the fail popup.
    /// </summary>
    void xiangQianResult(bool result, int mode, int xqResult)
    {
        if(result)
        {
            string sResult = string.Empty;
            if (xqResult > 0)
            {
                sResult = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 91);
            }
            else
            {
                sResult = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 90);
            }

            string act = string.Empty;

            // Modes 0, 1 and 2 (make, embed, remove) use the same Extra texts 43, 39 and 44 that
            // the slot message uses for those actions.
            if (mode == 0)
            {
                act = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 43);
            }
            else if (mode == 1)
            {
                act = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 39);
            }
            else if (mode == 2)
            {
                act = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 44);
            }

            PopupInfo popupInfo = PopupInfo.Create(null, "ok", string.Format(sResult, act), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);

            // Refreshing re-reads the slot array so the buttons and frames match the outcome.
            changeMode(_selectedMode);
        }
        else
        {
            PopupInfo popupInfo = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 132), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }
}
