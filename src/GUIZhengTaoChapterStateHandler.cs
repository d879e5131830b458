/*
 * Runs the chapter-select screen. It shows the team's total power, attack and defence, four team
 * head icons, a row of VIP supporter characters, a normal/hard toggle, and a horizontally scrolled
 * chapter list with lock overlays. init caches the list group and builds the arrow curve. Each
 * enterState recomputes the totals, the chapter locks and the VIP list. Clicks on buttons, list
 * items and dummy buttons change the selection or hand off to the stage or shop state through
 * GUIMainEventHandler.updateState. The lock array filled by updateChapterLock is read both when
 * drawing and on clicks, so both check the index against its length.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIZhengTaoChapterStateHandler : GUIStateHandler, PopupHandler
{
    // selected char info
    private int _totalAtk;
    private int _totalDef;
    private int _totalPower;

    // char card and icon
    private GUICharIconHandler _charIconHandler;

    // part A
    private int _hardMode;
    /// <summary>
    /// -1 means no team slot is highlighted; set when a head icon is clicked and reset on every
    /// entry.
    /// </summary>
    private int _selectedCardIndex;
    /// <summary>
    /// Horizontal offset in pixels for the arrow, sampled over a repeating 2-second window.
    /// </summary>
    private AnimationCurve _animCurve;
    /// <summary>
    /// Index i holds the lock for chapterNameId i + 1; true means locked.
    /// </summary>
    private bool[] _chapterLock;

    // part B
    private StageInfoRes _stageInfoRes;
    private GUIMain.GUIComponentGroup _chapterGroup;
    private GUIMain.GUIComponent _chapterGroupListItem;

    /// <summary>
    /// Pairs the VIP level a supporter needs with the supporter info built from try-use data.
    /// </summary>
    public class VipItemCharSupporterInfo
    {
        public int _vipLevel;
        public ItemCharSupporterInfo _itemCharSupporterInfo;
    }
    private List<VipItemCharSupporterInfo> _vipCharItemCharSupporterInfoList;

    // Use this for initialization
    public override void init()
    {
        // Created once here, because updateVipChar only clears and refills it.
        _vipCharItemCharSupporterInfoList = new List<VipItemCharSupporterInfo>();

        // Must exist before enterState, which forwards its parameter to this handler first.
        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
        this._chapterGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoChapterVScroll");
        this._chapterGroupListItem = GUIMain.Instance.getGUIComponent(this._chapterGroup, "btnSelectChapter");
        _stageInfoRes = Inventory.mainInstance.stageInfoRes;

        // Set only here, so the chosen difficulty carries over when the screen is left and entered
        // again.
        _hardMode = 0;
        // Keys at 0, 0.5, 1, 1.5 and 2 seconds go 0, 50, 0, 50, 0, so the arrow bounces twice in
        // each 2-second cycle of Time.time % 2.
        _animCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 50f), new Keyframe(1f, 0f), new Keyframe(1.5f, 50f), new Keyframe(2f, 0f));
    }

    public override string getName()
    {
        return "ZhengTaoChapter";
    }

    public override void enterState(EnterStateParam param)
    {
        // Totals are computed before the locks and VIP list are rebuilt; updateChapterLock uses
        // whatever _hardMode was left from the last visit.
        _charIconHandler.enterState(param);
        _selectedCardIndex = -1;
        Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk, out _totalDef);
        Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
        updateChapterLock();
        updateVipChar();
    }


    override public void leaveState()
    {
    }

    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        // These ids come from the VIP slot popup, built as "vip" plus the level, so only levels 1
        // to 3 open the shop. OK passes the id on as the shop's string parameter. Every popup is
        // reported as handled, whichever button was pressed.
        if (popupId == "vip1" || popupId == "vip2" || popupId == "vip3")
        {
            if (buttonType == PopupButtonType.OK)
            {
                GUIStateHandler newStateHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = popupId;
                GUIMainEventHandler.Instance.updateState(newStateHandler, param);
            }
            return true;
        }
        return true;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        if (componentGroupName == "zhengTaoChapterA")
        {
            if (componentName == "btnHard")
            {
                _hardMode = 1;
                updateChapterLock();
                return true;
            }
            else if (componentName == "btnNormal")
            {
                _hardMode = 0;
                updateChapterLock();
                return true;
            }
            else if (componentName == "btnUp")
            {
                // _scrolledY is compared with the negated item height. Once the list is within one
                // item of that edge, it scrolls by exactly -_scrolledY to return to 0.
                if (_chapterGroup._listItemDetail._scrolledY >= -_chapterGroup._listItemDetail._nextItemDeltaY)
                {
                    GUIMain.Instance.onScroll(_chapterGroup, 0, -_chapterGroup._listItemDetail._scrolledY);
                }
                else
                {
                    // Finds how far the list sits past the last item boundary, then adds one item
                    // height. With height 100 and _scrolledY -250, the cast truncates -2.5 to -2,
                    // giving -200, and the step becomes -250 + 200 + 100 = 50.
                    float step = ((int)(_chapterGroup._listItemDetail._scrolledY / _chapterGroup._listItemDetail._nextItemDeltaY)) * _chapterGroup._listItemDetail._nextItemDeltaY;
                    step = _chapterGroup._listItemDetail._scrolledY - step + _chapterGroup._listItemDetail._nextItemDeltaY;
                    GUIMain.Instance.onScroll(_chapterGroup, 0, step);
                }
                return true;
            }
            else if (componentName == "btnDown")
            {
                // Same step as btnUp but passed negated. With height 100, _scrolledY 0 gives -100,
                // and _scrolledY -250 gives -50.
                float step = ((int)(_chapterGroup._listItemDetail._scrolledY / _chapterGroup._listItemDetail._nextItemDeltaY)) * _chapterGroup._listItemDetail._nextItemDeltaY;
                step = _chapterGroup._listItemDetail._scrolledY - step + _chapterGroup._listItemDetail._nextItemDeltaY;
                GUIMain.Instance.onScroll(_chapterGroup, 0, -step);
                return true;
            }
            else if (componentName == "btnBuyVip")
            {
                // Opens the shop with the plain "vip" parameter, unlike the popup path, which
                // passes a level-specific id.
                GUIStateHandler newStateHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "vip";
                GUIMainEventHandler.Instance.updateState(newStateHandler, param);
                return true;
            }
        }
        return false;
    }

    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        if (componentGroupName == "zhengTaoChapterVScroll")
        {
            if (componentName == "btnSelectChapter")
            {
                // Only an in-range, unlocked index opens the stage screen. Clicks on locked
                // chapters are still reported as handled, so nothing else reacts to them.
                if (_chapterLock != null && listItemIndex < _chapterLock.Length && !_chapterLock[listItemIndex])
                {
                    GUIStateHandler newStateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
                    EnterStateChapterParam param = new EnterStateChapterParam();
                    // List index 0 maps to chapter 1, matching the layout of _chapterLock.
                    param._chapterNameId = listItemIndex + 1;
                    param._hardMode = _hardMode;
                    GUIMainEventHandler.Instance.updateState(newStateHandler, param);
                }
                return true;
            }
        }
        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (componentGroupName == "zhengTaoChapterA")
        {
            if (componentName == "bgEasyHard")
            {
                // Texture 1 is the hard-mode background and texture 0 the normal one.
                GUI.DrawTexture(rect, component._texture2DList[((_hardMode == 1) ? 1 : 0)]);
                return true;
            }
            else if (componentName == "arrow")
            {
                // Subtracts the curve value, so the arrow moves up to 50 pixels left of its layout
                // position.
                rect.x -= _animCurve.Evaluate(Time.time % 2f);
                GUI.DrawTexture(rect, component._texture2DList[0]);
                return true;
            }
            else if (componentName == "headIcon1")
            {
                Rect rectTemp = rect;
                // Draws four team slots 98 pixels apart. Each gets a frame, plus a highlight when
                // it is selected.
                for (int i = 0; i < 4; i++)
                {
                    GUI.DrawTexture(rectTemp, component._texture2DList[0]);
                    if (_selectedCardIndex == i)
                    {
                        GUI.DrawTexture(rectTemp, component._texture2DList[1]);
                    }

                    // 头像绘制
                    component._rect.x = rectTemp.x;
                    _charIconHandler.drawHeadIcon(component, i);
                    component._rect.x = rect.x;
                    if (GUIMain.Instance.drawDummyButton(rectTemp))
                    {
                        _selectedCardIndex = i;
                        // Clicking a slot both highlights it and opens that character's card
                        // popup.
                        GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(i), false);
                    }
                    rectTemp.x += 98;
                }
                return true;
            }
            else if (componentName == "vipHeadIcon1")
            {
                Rect rectTemp = rect;
                // VIP slots sit 128 pixels apart in list order. The highlighted one is the level
                // stored in useVipLevelChar.
                for (int i = 0; i < _vipCharItemCharSupporterInfoList.Count; ++i)
                {
                    int vipLevel = _vipCharItemCharSupporterInfoList[i]._vipLevel;
                    ItemCharSupporterInfo itemCharSupporterInfo = _vipCharItemCharSupporterInfoList[i]._itemCharSupporterInfo;

                    GUI.DrawTexture(rectTemp, component._texture2DList[0]);
                    if (Inventory.mainInstance.useVipLevelChar == vipLevel)
                    {
                        GUI.DrawTexture(rectTemp, component._texture2DList[1]);
                    }

                    // 头像绘制
                    GUI.DrawTexture(rectTemp, itemCharSupporterInfo.getDisplayIcon());


                    if (GUIMain.Instance.drawDummyButton(rectTemp))
                    {
                        // A player whose VIP level is high enough switches to this supporter
                        // directly. Otherwise a confirm popup with id "vip" plus the level is
                        // shown, and its answer returns through onPopupButtonPressed.
                        if (Inventory.mainInstance.vipLevel >= vipLevel)
                        {
                            Inventory.mainInstance.useVipLevelChar = vipLevel;
                        }
                        else
                        {
                            string text = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 156), vipLevel);
                            PopupInfo info;
                            info = PopupInfo.Create(this, "vip" + vipLevel, text, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f, -1);
                            GUIPopupStateHandler.Instance.addPopup(info);
                        }
                    }
                    rectTemp.x += 128;
                }
                return true;
            }
            else if (componentName == "allPower")
            {
                // The label style is shared and static, so its colour is switched to black only
                // for this draw and then put back. The same swap is repeated for attack and
                // defence.
                Color color = GUIMain._middleLeftNumLabel.normal.textColor;
                GUIMain._middleLeftNumLabel.normal.textColor = Color.black;
                GUI.Label(rect, _totalPower.ToString(), GUIMain._middleLeftNumLabel);
                GUIMain._middleLeftNumLabel.normal.textColor = color;
                return true;
            }
            else if (componentName == "allAtk")
            {
                Color color = GUIMain._middleLeftNumLabel.normal.textColor;
                GUIMain._middleLeftNumLabel.normal.textColor = Color.black;
                GUI.Label(rect, _totalAtk.ToString(), GUIMain._middleLeftNumLabel);
                GUIMain._middleLeftNumLabel.normal.textColor = color;
                return true;
            }
            else if (componentName == "allDef")
            {
                Color color = GUIMain._middleLeftNumLabel.normal.textColor;
                GUIMain._middleLeftNumLabel.normal.textColor = Color.black;
                GUI.Label(rect, _totalDef.ToString(), GUIMain._middleLeftNumLabel);
                GUIMain._middleLeftNumLabel.normal.textColor = color;
                return true;
            }

        }
        else if (componentGroupName == "zhengTaoChapterVScroll")
        {
            // Each list part is shifted by its index times the per-item deltas, so one component
            // definition draws every chapter.
            rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

            if (componentName == "chapterBg" || componentName == "chapterIndex")
            {
                // 章节上的数字
                if (listItemIndex < component._texture2DList.Length)
                {
                    // The texture at the chapter's index sets both the image and the size. Indexes
                    // past the texture list draw nothing but are still handled.
                    Texture2D bg = component._texture2DList[listItemIndex];
                    rect.width = bg.width;
                    rect.height = bg.height;
                    GUI.DrawTexture(rect, bg);
                }
                return true;
            }
            else if (componentName == "chapterName")
            {
                if (listItemIndex < component._texture2DList.Length)
                {
                    Texture2D chapterName = component._texture2DList[listItemIndex];
                    // A name wider than its slot is moved left by the overflow, so its right edge
                    // stays put. A 200-pixel name in a 150-pixel slot moves 50 pixels left.
                    if (chapterName.width > rect.width)
                    {
                        rect.x -= chapterName.width - rect.width;
                    }
                    rect.width = chapterName.width;
                    rect.height = chapterName.height;
                    GUI.DrawTexture(rect, chapterName);
                }
                return true;
            }
            else if (componentName == "chapterLock")
            {
                // The overlay is drawn only for locked chapters. Missing or out-of-range entries
                // show as unlocked here.
                if (_chapterLock != null && listItemIndex < _chapterLock.Length && _chapterLock[listItemIndex])
                {
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                }
                return true;
            }
        }
        return false;
    }

    void autoSelectProgressChapterStage(int hardMode = 0)
    {
        // Walks progress from newest to oldest entry and stops at the first one that was played,
        // is a known stage, is not a survival chapter and matches the requested mode. The list
        // then scrolls to that stage's chapter.
        for (int i = Inventory.mainInstance.stageProgressArray.Count - 1; i >= 0; --i)
        {
            StageProgress stageProcess = Inventory.mainInstance.stageProgressArray[i];
            if (stageProcess.playCount <= 0)
            {
                continue;
            }
            StageInfo stageInfo = _stageInfoRes.getStage(stageProcess.stageId);
            if (stageInfo == null)
            {
                continue;
            }
            if (stageInfo.chapterNameId >= StageInfo.SURVIVAL_CHAPTER_ID)
            {
                continue;
            }
            if (stageInfo.hardMode != hardMode)
            {
                continue;
            }

            autoChapterSelect(false, stageInfo.hardMode, stageInfo.chapterNameId);
            break;
        }
    }

    void autoChapterSelect(bool stageType, int hardMode, int chapterNameId)
    {
        // The largest scroll is item count times item width minus the visible width. With 10 items
        // 120 pixels wide and a 600-pixel view, that is 600. Chapter 3 scrolls to -min(600, 360) =
        // -360.
        float allMaxScrollSize = this._chapterGroup._listItemDetail._curItemCount * this._chapterGroup._listItemDetail._nextItemDeltaX - this._chapterGroup._groupRect.width;
        float scrolledX = -Mathf.Min(allMaxScrollSize, chapterNameId * this._chapterGroup._listItemDetail._nextItemDeltaX);
        GUIMain.Instance.onScroll(this._chapterGroup, scrolledX, 0);
    }

    int countChapterMax(int hardMode, bool countSurvivalChapter = false)
    {
        // Returns -1 when no stage matches. Survival chapters are counted by their offset above
        // SURVIVAL_CHAPTER_ID, so the two ranges never mix.
        int maxChapterNameId = -1;
        foreach (StageInfo stageInfo in _stageInfoRes.stageInfoArray)
        {
            if (stageInfo == null)
            {
                continue;
            }
            // Filters on the field _hardMode rather than on the argument.
            if (stageInfo.hardMode != this._hardMode)
            {
                continue;
            }
            if (!countSurvivalChapter && stageInfo.chapterNameId < StageInfo.SURVIVAL_CHAPTER_ID)
            {
                maxChapterNameId = Mathf.Max(maxChapterNameId, stageInfo.chapterNameId);
            }
            else if (countSurvivalChapter && stageInfo.chapterNameId >= StageInfo.SURVIVAL_CHAPTER_ID)
            {
                maxChapterNameId = Mathf.Max(maxChapterNameId, stageInfo.chapterNameId - StageInfo.SURVIVAL_CHAPTER_ID);
            }
        }
        return maxChapterNameId;
    }

    void updateChapterLock()
    {
        int chapterCount = countChapterMax(this._hardMode, false);
        // The array length is the highest normal chapter id, so chapters are expected to be
        // numbered from 1 without gaps.
        this._chapterLock = new bool[chapterCount];
        for (int i = 0; i < this._chapterLock.Length; i++)
        {
            // 确定第一关
            int chapterNameId = i + 1;
            // Finds the chapter's first stage, meaning the lowest stageId in this mode, and keeps
            // its requirement. 999 is the starting minimum, so only stage ids below 999 can be
            // picked.
            int minStageId = 999;
            int reqStageId = 0;
            foreach (StageInfo stageInfo in this._stageInfoRes.stageInfoArray)
            {
                if (stageInfo == null)
                {
                    continue;
                }
                if (stageInfo.hardMode != this._hardMode)
                {
                    continue;
                }
                if (stageInfo.chapterNameId == chapterNameId && stageInfo.stageId < minStageId)
                {
                    minStageId = stageInfo.stageId;
                    reqStageId = stageInfo.reqStageId;
                }
            }
            // A zero requirement, including a chapter with no stages in this mode, leaves the
            // chapter open. Otherwise it stays locked until the required stage has at least one
            // win.
            if (reqStageId == 0)
            {
                this._chapterLock[i] = false;
            }
            else
            {
                StageProgress stageProcess = Inventory.mainInstance.getStageProcess(reqStageId);
                if (stageProcess == null || stageProcess.winCount <= 0)
                {
                    this._chapterLock[i] = true;
                }
                else
                {
                    this._chapterLock[i] = false;
                }
            }
        }
    }

    void updateVipChar()
    {
        _vipCharItemCharSupporterInfoList.Clear();
        StageTryUseInfoRes stageTryUseInfoRes = Inventory.mainInstance.stageInfoRes.stageTryUseInfoRes;
        foreach (StageTryUseInfoRes.TryUseData tryUseData in stageTryUseInfoRes.tryUseDataArray)
        {
            // Only try-use entries that need a VIP level above 0 become slots, in array order.
            // create() builds fresh supporter info each time the screen is entered.
            if (tryUseData.reqVipLevel > 0)
            {
                VipItemCharSupporterInfo vipItemCharSupporterInfo = new VipItemCharSupporterInfo();
                vipItemCharSupporterInfo._vipLevel = tryUseData.reqVipLevel;
                vipItemCharSupporterInfo._itemCharSupporterInfo = tryUseData.itemCharSupporterPackage.create();
                _vipCharItemCharSupporterInfoList.Add(vipItemCharSupporterInfo);
            }
        }
    }
}
