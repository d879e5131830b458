/*
 * Runs the end-of-battle screen for the survival stage. Update polls BattleMain until it reports a
 * win or a loss, then onStageEnd runs once: it grants the reward for the last wave reached,
 * computes and stores the survival score, may upload it, and opens a card-picking panel from wave
 * 10 on. Button presses and immediate-mode drawing go through onButtonPressed and
 * onDummyDrawComponent, keyed on group and component names. The ranking, prize list, prize claim
 * and nickname panels are overlays, and updateButtonState locks the main buttons while any of them
 * is open. Server replies arrive through RankingBase events, subscribed in enterState and removed
 * in leaveState.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class GUIEndStageSurvivalStateHandler : GUIStateHandler, PopupHandler
{
    /// <summary>
    /// Size of the 3x3 card grid, of _pickedList and _cardMaskList, and the number of entries put
    /// in _drawInfoList, so every card slot can end up filled.
    /// </summary>
    private const int MAX_PRIZE_COUNT = 9;
    /// <summary>
    /// Gold coins checked when the wave-20 button is pressed and removed in
    /// confirmedStartStageSurvival once a run with a start wave above zero actually begins.
    /// </summary>
    private const int WAVE_20_REQ_GOLDCOIN = 10;
    private GUICharIconHandler _charIconHandler;
    /// <summary>
    /// Set once a win or loss has been seen, so onStageEnd runs only once. Nothing in this class
    /// clears it again.
    /// </summary>
    private bool _checkedState = false;
    private bool _isWin = false;
    private BattleMain _battleMain;
    /// <summary>
    /// Stays null until onStageEnd grants a wave reward. The cashGain label is skipped while it is
    /// null.
    /// </summary>
    private GUIEndStageStateHandler.ResourceInfo _itemReward;
    private GuiTextureFont _guiTextureFont;

    private GUIMain.GUIComponentGroup _vScrollGroup;
    private GUIMain.GUIComponentGroup _pickPrizeGroup;
    private GUIMain.GUIComponentGroup _nicknameGroup;
    private GUIMain.GUIComponentGroup _rankingListGroup;
    private GUIMain.GUIComponentGroup _rankingListScrollGroup;
    private GUIMain.GUIComponentGroup _rankingGetPrizeGroup;
    private GUIMain.GUIComponentGroup _rankingPrizeListGroup;
    private GUIMain.GUIComponentGroup _rankingPrizeListScrollGroup;

    private GUIMain.GUIComponent _btnReplay;
    private GUIMain.GUIComponent _btnWave20;
    private GUIMain.GUIComponent _btnLeave;
    private GUIMain.GUIComponent _btnOK;
    private GUIMain.GUIComponent _btnRankingList;
    private GUIMain.GUIComponent _btnRankingPrizeList;
    private Texture2D[] _cardList;

    /// <summary>
    /// Weighted prize pool built in init. Entries are compared by reference, so two entries with
    /// the same item id still count as separate prizes.
    /// </summary>
    private List<DrawInfo> _drawInfoList;
    /// <summary>
    /// True for slots that were filled automatically after the player's picks ran out. Those slots
    /// get the mask texture drawn over the prize.
    /// </summary>
    private bool[] _cardMaskList;
    /// <summary>
    /// Prize revealed in each card slot, or null while the card is still face down. Indexed col * 3
    /// + row by the drawing code.
    /// </summary>
    private DrawInfo[] _pickedList;
    /// <summary>
    /// Set in checkPickPrize to (lastWaveNum + 1) / 10, so wave 10 gives 1 pick, wave 19 gives 2,
    /// and wave 29 gives 3.
    /// </summary>
    private int _prizeCanPickCount;
    private int _curPickedCount;

    private List<RankInfo> _rankInfoList;
    private List<CompetitionPrizeInfo> _prizeInfoList;
    /// <summary>
    /// Prize entry chosen in applyPrize. The claim button and onApplyPrizeResult both read it, so
    /// it must be set before the claim panel opens.
    /// </summary>
    private CompetitionPrizeInfo _prizeInfo;

    private int _survivalScore;
    private string _phone = string.Empty;
    /// <summary>
    /// Semicolon-joined text built in onStageEnd. It is sent with every score upload, whether
    /// automatic, retried or sent with a nickname.
    /// </summary>
    private string _survivalScoreAntiCheat = string.Empty;
    private string _nickname = string.Empty;
    /// <summary>
    /// Matches any character that is not an ASCII letter or digit. It is used to strip such
    /// characters from the nickname as it is typed.
    /// </summary>
    private System.Text.RegularExpressions.Regex _regex = new Regex("[^A-Za-z0-9]"); 

    /// <summary>
    /// Start wave kept while the competition popup is open, so the popup callback can start the
    /// same run.
    /// </summary>
    private int _startWave;

    public override string getName()
    {
        return "EndStageSurvival";
    }

    public override void init()
    {
        // Finds BattleMain by GameObject name. If no object with that name exists in the scene,
        // GetComponent is called on null and init fails.
        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
        _battleMain = GameObject.Find("BattleMain").GetComponent<BattleMain>();
        _guiTextureFont = GUIEndStageEventHandler.Instance._itemQtyFont;

        GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvival");
        _btnReplay = GUIMain.Instance.getGUIComponent(componentGroup, "btnReplay");
        _btnWave20 = GUIMain.Instance.getGUIComponent(componentGroup, "btnWave20");
        _btnLeave = GUIMain.Instance.getGUIComponent(componentGroup, "btnLeave");
        _btnRankingList = GUIMain.Instance.getGUIComponent(componentGroup, "btnRankingList");
        _btnRankingPrizeList = GUIMain.Instance.getGUIComponent(componentGroup, "btnRankingPrizeList");
        _vScrollGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalVScroll");
        _pickPrizeGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalPickPrize");
        _rankingListGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalRankingList");
        _rankingListScrollGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalRankingListScroll");
        _rankingGetPrizeGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalRankingGetPrize");
        _rankingPrizeListGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalRankingPrizeList");
        _rankingPrizeListScrollGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalRankingPrizeListScroll");
        _nicknameGroup = GUIMain.Instance.getGUIComponentGroup("endStageSurvivalNickname");
        _btnOK = GUIMain.Instance.getGUIComponent(_pickPrizeGroup, "btnOK");
        // Card textures: index 0 is the face-down back, 1 to 9 match the DrawInfo texture indexes,
        // and 10 is the mask overlay.
        _cardList = GUIMain.Instance.getGUIComponent(_pickPrizeGroup, "iconBg")._texture2DList;
        _pickedList = new DrawInfo[MAX_PRIZE_COUNT];
        _cardMaskList = new bool[MAX_PRIZE_COUNT];

        // Arguments are type, item or char id, quantity, quality, weight and texture index. The
        // weights add up to 87, so an entry with weight 20 starts out with a 20 in 87 chance.
        _drawInfoList = new List<DrawInfo>();
        _drawInfoList.Add(new DrawInfo("item", 4031, 5, 0, 10, 1));
        _drawInfoList.Add(new DrawInfo("item", 4037, 5, 0, 10, 2));
        _drawInfoList.Add(new DrawInfo("item", 4036, 1, 0, 10, 3));
        _drawInfoList.Add(new DrawInfo("item", 4231, 1, 0, 1, 4));
        _drawInfoList.Add(new DrawInfo("item", 4236, 1, 0, 10, 5));
        _drawInfoList.Add(new DrawInfo("cash", 0, 1000, 0, 20, 6)); // money
        _drawInfoList.Add(new DrawInfo("cash", 0, 5000, 0, 20, 7)); // money
        _drawInfoList.Add(new DrawInfo("item", 4235, 1, 0, 5, 8));
        _drawInfoList.Add(new DrawInfo("item", 4235, 3, 0, 1, 9));
    }

    /// <summary>
    /// Keeps polling every frame until BattleMain enters a winning or losing state. The flag is set
    /// before onStageEnd runs, so the end-of-stage work cannot repeat on a later frame.
    /// </summary>
    private void Update()
    {
        if (!_checkedState)
        {
            if (_battleMain.state == BattleMain.InterfaceState.WINNING || _battleMain.state == BattleMain.InterfaceState.WIN_REPORT)
            {
                _checkedState = true;
                _isWin = true;
                onStageEnd();
            }
            else if (_battleMain.state == BattleMain.InterfaceState.LOSING || _battleMain.state == BattleMain.InterfaceState.LOSE_REPORT)
            {
                _checkedState = true;
                _isWin = false;
                onStageEnd();
            }
        }
    }

    public override void enterState(EnterStateParam param)
    {
        // Passes the state entry to the character icon handler, sets the wave list length and
        // hides every overlay. The ranking buttons appear only when ranking is enabled in
        // GameConfig.
        _charIconHandler.enterState(param);
        updateVScrollList();
        _nicknameGroup._visible = false;
        _rankingListGroup._visible = false;
        _rankingListScrollGroup._visible = false;
        _rankingGetPrizeGroup._visible = false;
        _rankingPrizeListGroup._visible = false;
        _rankingPrizeListScrollGroup._visible = false;
        _btnRankingList._visible = GameConfig.EnablePriroNorRanking;
        _btnRankingPrizeList._visible = GameConfig.EnablePriroNorRanking;

        // register ranking events
        RankingBase.onGetGlobalRankListEvent += onGetRankListResult;
        // These handlers must be removed in leaveState. With C# events, each extra += without a
        // matching -= makes the handler run once more per event and keeps this object referenced.
        RankingBase.onGetPrizeListEvent += onGetPrizeListResult;
        RankingBase.onUploadScoreEvent += onUploadScoreResult;
        RankingBase.onApplyPrizeEvent += onApplyPrizeResult;
    }

    public override void leaveState()
    {
        // remove ranking events
        RankingBase.onGetGlobalRankListEvent -= onGetRankListResult;
        RankingBase.onGetPrizeListEvent -= onGetPrizeListResult;
        RankingBase.onUploadScoreEvent -= onUploadScoreResult;
        RankingBase.onApplyPrizeEvent -= onApplyPrizeResult;
    }

    /// <summary>
    /// Dispatches on group name first and then on component name. Every path returns true,
    /// including unmatched names.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "endStageSurvival")
        {
            if (componentName == "btnReplay")
            {
                startStageSurvival(0);
                return true;
            }
            else if (componentName == "btnWave20")
            {
                // The coin check happens here, but the coins are only removed once the run really
                // starts. A player short of coins is sent to the gold purchase screen instead.
                if (Inventory.mainInstance.goldcoin < WAVE_20_REQ_GOLDCOIN)
                {
                    GUIMain.Instance.callBuyGoldBox();
                }
                else
                {
                    startStageSurvival(20);
                }
                return true;
            }
            else if (componentName == "btnLeave")
            {
                GUIMainEventHandler.DefaultState(string.Empty);
                GUIEndStageUpLevelStateHandler.back();
                return true;
            }
            else if (componentName == "btnRankingPrizeList")
            {
                displayPrizeList();
                return true;
            }
            else if (componentName == "btnRankingList")
            {
                displayRankingList();
                return true;
            }
        }
        else if (groupName == "endStageSurvivalPickPrize")
        {
            if (componentName == "btnOK")
            {
                // Closes the card panel and unlocks the main buttons. The OK button is shown only
                // after delayShowExtraPrize has revealed the remaining cards.
                _pickPrizeGroup._visible = false;
                updateButtonState();
                return true;
            }
        }
        else if (groupName == "endStageSurvivalRankingList")
        {
            if (componentName == "btnClose")
            {
                _rankingListGroup._visible = false;
                _rankingListScrollGroup._visible = false;
                updateButtonState();
                return true;
            }
        }
        else if (groupName == "endStageSurvivalRankingGetPrize")
        {
            if (componentName == "btnClose")
            {
                // Layout was enabled when the phone entry panel opened in applyPrize. It is turned
                // off whenever that panel closes, by either button.
                GUIMain.Instance.EnableGUILayout = false;
                _rankingGetPrizeGroup._visible = false;
                updateButtonState();
                return true;
            }
            else if (componentName == "btnOK")
            {
                // Sends the claim for the selected prize together with whatever was typed in the
                // phone field. The result comes back through onApplyPrizeResult.
                RankingManager.Instance.Ranking.applyforPrize(_prizeInfo._id, _phone);
                GUIMain.Instance.EnableGUILayout = false;
                _rankingGetPrizeGroup._visible = false;
                updateButtonState();
                return true;
            }
        }
        else if (groupName == "endStageSurvivalRankingPrizeList")
        {
            if (componentName == "btnClose")
            {
                _rankingPrizeListGroup._visible = false;
                _rankingPrizeListScrollGroup._visible = false;
                updateButtonState();
                return true;
            }
        }
        else if (groupName == "endStageSurvivalNickname")
        {
            if (componentName == "btnOK")
            {
                // An empty nickname leaves the panel open and sends nothing. Because the regex
                // strips non-alphanumeric characters while typing, a name made only of symbols
                // also counts as empty.
                if (!string.IsNullOrEmpty(_nickname))
                {
                    GUIMain.Instance.EnableGUILayout = false;
                    RankingManager.Instance.Ranking.uploadScore(_survivalScore, _survivalScoreAntiCheat, _nickname);
                    _nicknameGroup._visible = false;
                    updateButtonState();
                }
                return true;
            }
        }

        return true;
    }

    /// <summary>
    /// Handles only the two popups created with this object as owner. UploadScore OK retries the
    /// upload without a nickname. For survivalCompetition, OK also joins the challenge, but the run
    /// starts with either button.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "UploadScore")
        {
            if (buttonType == PopupButtonType.OK)
            {
                RankingManager.Instance.Ranking.uploadScore(_survivalScore, _survivalScoreAntiCheat, null);
                return true;
            }
        }
        else if (popupId == "survivalCompetition")
        {
            if (buttonType == PopupButtonType.OK)
            {
                RankingManager.Instance.Ranking.challenge();
            }
            confirmedStartStageSurvival(_startWave);
            return true;
        }

        return true;
    }

    /// <summary>
    /// Draws the components the layout cannot draw alone. It returns false for names it does not
    /// handle, and true otherwise, including list rows skipped because they have no data.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect componentRect = component._rect;
        bool retVal = true;

        if (groupName == "endStageSurvival")
        {
            // The label style is shared through GUIMain, so its color is saved and restored to
            // keep black text from spreading to other screens.
            Color oldColor = GUIMain._middleLeftNum2Label.normal.textColor;
            GUIMain._middleLeftNum2Label.normal.textColor = Color.black;
            if (componentName == "dayPlayCount")
            {
                // The daily limit of 5 shown here matches the check in startStageSurvival.
                GUI.Label(componentRect, Inventory.mainInstance.dayPlaySurvivalCount.ToString() + "/5", GUIMain._middleLeftNum2Label);
            }
            else if (componentName == "score")
            {
                GUI.Label(componentRect, _survivalScore.ToString(), GUIMain._middleLeftNum2Label);
            }
            else if (componentName == "cashGain" && _itemReward != null)
            {
                GUI.Label(componentRect, _itemReward._cash.ToString(), GUIMain._middleLeftNum2Label);
            }
            GUIMain._middleLeftNum2Label.normal.textColor = oldColor;
        }
        else if (groupName == "endStageSurvivalVScroll")
        {
            // List rows share one component layout, so each row is shifted by its index times the
            // per-item delta.
            componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

            // Rows past the end of the stage's wave reward array draw nothing.
            if (Inventory.mainInstance.battleStageInfo.rewardRandomItems.Length <= listItemIndex)
            {
                return true;
            }

            if (componentName == "wave")
            {
                // Row index 0 is wave 1. The cash shown is the wave's qtyMin, the same quantity
                // onStageEnd grants.
                GUI.Label(componentRect, (listItemIndex + 1).ToString(), GUIMain._middleLeftNumLabel);
            }
            else if (componentName == "cashIcon")
            {
                GUI.DrawTexture(componentRect, component._texture2DList[0]);
            }
            else if (componentName == "cash")
            {
                GUI.Label(componentRect, Inventory.mainInstance.battleStageInfo.rewardRandomItems[listItemIndex].qtyMin.ToString(), GUIMain._middleLeftNumLabel);
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalPickPrize")
        {
            if (componentName == "iconBg")
            {
                // we have 9 card to pick max.
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        int index = col * 3 + row;
                        Rect drawRect = componentRect;
                        drawRect.x += col * 140;
                        drawRect.y += row * 120;
                        if (_pickedList[index] == null)
                        {
                            GUI.DrawTexture(drawRect, component._texture2DList[0]);
                            // A face-down card is clickable only while picks remain. Once they run
                            // out, the cards simply stay drawn as backs until the coroutine fills
                            // them.
                            if (_curPickedCount < _prizeCanPickCount)
                            {
                                if (GUIMain.Instance.drawDummyButton(drawRect))
                                {
                                    pickPrize(index);
                                }
                            }
                        }
                        else
                        {
                            GUI.DrawTexture(drawRect, component._texture2DList[_pickedList[index]._textureIndex]);
                            if (_cardMaskList[index])
                            {
                                GUI.DrawTexture(drawRect, component._texture2DList[10]);
                            }
                        }
                    }
                }
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalRankingList")
        {
            if (componentName == "nickname")
            {
                // Ranking entry 0 is shown in this header. The scroll list below starts at entry
                // 1, which is why its item count is Count - 1.
                if (_rankInfoList != null && _rankInfoList.Count > 0 && _rankInfoList[0] != null)
                {
                    Color oldColor = GUI.color;
                    GUI.color = Color.black;
                    GUI.Label(componentRect, _rankInfoList[0]._nickname);
                    GUI.color = oldColor;
                }
            }
            else if (componentName == "score")
            {
                if (_rankInfoList != null && _rankInfoList.Count > 0 && _rankInfoList[0] != null)
                {
                    Color oldColor = GUI.color;
                    GUI.color = Color.black;
                    GUI.Label(componentRect, _rankInfoList[0]._score);
                    GUI.color = oldColor;
                }
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalRankingListScroll")
        {
            componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
            // The list index is offset by one because entry 0 is in the header, so row 0 shows
            // entry 1.
            if (_rankInfoList == null || _rankInfoList.Count <= listItemIndex + 1)
            {
                return true;
            }

            RankInfo rankInfo = _rankInfoList[listItemIndex + 1];
            if (componentName == "numBg")
            {
                // The first three rows use textures 0 to 2. Later rows use texture 3, sized to
                // that texture and aligned to the bottom-right corner of the area texture 0 would
                // cover.
                if (listItemIndex < 3)
                {
                    GUI.DrawTexture(componentRect, component._texture2DList[listItemIndex]);
                }
                else
                {
                    componentRect.width = component._texture2DList[3].width;
                    componentRect.height = component._texture2DList[3].height;
                    componentRect.x += component._texture2DList[0].width - componentRect.width;
                    componentRect.y += component._texture2DList[0].height - componentRect.height;
                    GUI.DrawTexture(componentRect, component._texture2DList[3]);
                }
            }
            else if (componentName == "num")
            {
                GUI.Label(componentRect, rankInfo._place);
            }
            else if (componentName == "nickname")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                GUI.Label(componentRect, rankInfo._nickname);
                GUI.color = oldColor;
            }
            else if (componentName == "score")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                GUI.Label(componentRect, rankInfo._score);
                GUI.color = oldColor;
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalRankingPrizeListScroll")
        {
            componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
            if (_prizeInfoList == null || _prizeInfoList.Count <= listItemIndex)
            {
                return true;
            }

            CompetitionPrizeInfo prizeInfo = _prizeInfoList[listItemIndex];
            if (componentName == "numBg")
            {
                // The place arrives as text and is parsed with int.Parse, which throws on text
                // that is not a number. Places 1 to 3 pick texture place - 1, and anything else
                // falls back to texture 3.
                int place = int.Parse(prizeInfo._myPlace);
                if (place > 0 && place <= 3)
                {
                    GUI.DrawTexture(componentRect, component._texture2DList[place - 1]);
                }
                else
                {
                    componentRect.width = component._texture2DList[3].width;
                    componentRect.height = component._texture2DList[3].height;
                    componentRect.x += component._texture2DList[0].width - componentRect.width;
                    componentRect.y += component._texture2DList[0].height - componentRect.height;
                    GUI.DrawTexture(componentRect, component._texture2DList[3]);
                }
            }
            else if (componentName == "num")
            {
                GUI.Label(componentRect, prizeInfo._myPlace);
            }
            else if (componentName == "name")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                GUI.Label(componentRect, prizeInfo._name);
                GUI.color = oldColor;
            }
            else if (componentName == "score")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                GUI.Label(componentRect, prizeInfo._myScore);
                GUI.color = oldColor;
            }
            else if (componentName == "btnGain")
            {
                // Claimable and already-applying entries get a live button, texture 0 normally and
                // 1 when pressed. Other entries show texture 1 as a static image.
                if (prizeInfo._prizeStatus == CompetitionPrizeInfo.PrizeStatus.CAN_GET_PRIZE || prizeInfo._prizeStatus == CompetitionPrizeInfo.PrizeStatus.APPLYING_PRIZE)
                {
                    GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
                    guiStyle.normal.background = component._texture2DList[0];
                    guiStyle.active.background = component._texture2DList[1];
                    if (GUI.Button(componentRect, string.Empty, guiStyle))
                    {
                        applyPrize(prizeInfo);
                    }
                }
                else
                {
                    GUI.DrawTexture(componentRect, component._texture2DList[1]);
                }
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalRankingGetPrize")
        {
            if (componentName == "phone")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                // Phone input is limited to 20 characters and, unlike the nickname, is not
                // filtered.
                _phone = GUI.TextField(componentRect, _phone, 20);
                GUI.color = oldColor;
            }
            else
            {
                retVal = false;
            }
        }
        else if (groupName == "endStageSurvivalNickname")
        {
            if (componentName == "tips")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                GUI.Label(componentRect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 95));
                GUI.color = oldColor;
            }
            else if (componentName == "nickname")
            {
                Color oldColor = GUI.color;
                GUI.color = Color.black;
                // Filtering runs after every edit. For example, typing "Ab c!" leaves "Abc".
                _nickname = GUI.TextField(componentRect, _nickname, 20);
                _nickname = _regex.Replace(_nickname, string.Empty);
                GUI.color = oldColor;
            }
            else
            {
                retVal = false;
            }
        }
        else
        {
            retVal = false;
        }

        return retVal;
    }

    /// <summary>
    /// Ends the run once. It opens the card panel, records stage progress and the wave reward,
    /// updates achievements and ranking scores, builds the score and upload text, and saves. If
    /// there is no stage info, it returns before any of this and nothing is recorded.
    /// </summary>
    private void onStageEnd()
    {
        if (null == Inventory.mainInstance.battleStageInfo)
        {
            return;
        }

        // Resets the card panel first, so the pick state is fresh before any rewards are applied.
        checkPickPrize();

        // update progress to gain stage open
        Inventory.mainInstance.updateStageProgress(Inventory.mainInstance.battleStageInfo.stageId, true,
            true, _battleMain.battleDuration, _battleMain.killCount, _battleMain.maxChainCount, false);

        // give reward
        if (_battleMain.lastWaveNum > 0 && Inventory.mainInstance.battleStageInfo.rewardRandomItems.Length >= _battleMain.lastWaveNum)
        {
            // Rewards are indexed by wave, so lastWaveNum 12 reads rewardRandomItems[11]. qtyMin
            // is used both for the displayed ResourceInfo and for the inventory grant.
            RewardItemRec rewardItem = Inventory.mainInstance.battleStageInfo.rewardRandomItems[_battleMain.lastWaveNum - 1];
            _itemReward = new GUIEndStageStateHandler.ResourceInfo();
            GUIEndStageStateHandler.rewardItemRecToResourceInfo(rewardItem, rewardItem.qtyMin, _itemReward);

            // gain the reward
            Inventory.mainInstance.gainStageReward(null, rewardItem, rewardItem.qtyMin);

            Inventory.mainInstance.dayPlaySurvivalBestRecord = Mathf.Max(Inventory.mainInstance.dayPlaySurvivalBestRecord, _battleMain.lastWaveNum);
            // The daily count, best record and last play time change only when a wave reward was
            // granted. A run that ends at wave 0 does not use up a daily play.
            Inventory.mainInstance.dayPlaySurvivalCount++;
            Inventory.mainInstance.lastPlaySurvivalTime = DateTime.Now;
        }

        if (OfflineManager.Instance != null)
        {
            OfflineManager.Instance.updateAchievementQuest("COMBO_GE", _battleMain.maxChainCount, 0);
            OfflineManager.Instance.updateAchievementQuest("SURVIVAL_STAGE_WAVE_GE", _battleMain.lastWaveNum, 1);
        }

        //update ranking score
        Inventory.mainInstance.updateRankingScore(RankingScoreEnum.TOTAL_KILL_MOB, _battleMain.killCount);
        // For example, battleDuration 6000 and lastWaveNum 11 give 30000 * 2.0 - 30000 = 30000.
        // The same duration at wave 1 gives 30000 * 1.0 - 30000 = 0, and Mathf.Max keeps the
        // result from going negative.
        _survivalScore = (int)Mathf.Max(0, (36000 - _battleMain.battleDuration) * (1f + (_battleMain.lastWaveNum - 1) * 0.1f) - 30000);
        Inventory.mainInstance.updateRankingScore(RankingScoreEnum.SURVIVAL_SCORE, _survivalScore);
        // Duration and wave are added as numbers before ToString, so 300 and 5 hash the text
        // "305", not "3005".
        _survivalScoreAntiCheat = string.Format("{0};{1};{2};{3};{4}", 
            Inventory.mainInstance.cash.ToString(), 
            Inventory.mainInstance.goldcoin.ToString(),
            _battleMain.battleDuration.ToString(),
            _battleMain.lastWaveNum.ToString(),
            Hash.md5((_battleMain.battleDuration + _battleMain.lastWaveNum).ToString()));
        // Uploads automatically only when the ranking reports an active challenge. Failures come
        // back through onUploadScoreResult.
        if (RankingManager.Instance.Ranking.getChallengeStatus())
        {
            RankingManager.Instance.Ranking.uploadScore(_survivalScore, _survivalScoreAntiCheat, null);
        }

        Inventory.mainInstance.saveGame();
    }

    private void updateVScrollList()
    {
        // Without stage info the wave list is emptied. Otherwise it gets one row per wave reward.
        if (null == Inventory.mainInstance.battleStageInfo)
        {
            _vScrollGroup._listItemDetail._curItemCount = 0;
        }
        else
        {
            _vScrollGroup._listItemDetail._curItemCount = Inventory.mainInstance.battleStageInfo.rewardRandomItems.Length; 
        }
    }

    /// <summary>
    /// Enforces the daily limit of 5 first. When ranking is enabled and a competition is starting,
    /// it asks via popup and defers the start to onPopupButtonPressed. Otherwise it starts right
    /// away.
    /// </summary>
    private void startStageSurvival(int startWave)
    {
        if (Inventory.mainInstance.dayPlaySurvivalCount >= 5)
        {
            // already 5 times, don't let player play anymore
            PopupInfo popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 28),
                PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
            return;
        }
        else if (GameConfig.EnablePriroNorRanking && RankingManager.Instance.Ranking.isCompetitionStarting())
        {
            // ask player to join competition
            _startWave = startWave;
            PopupInfo popupInfo = PopupInfo.Create(this, "survivalCompetition", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 162),
                PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
            return;
        }

        confirmedStartStageSurvival(startWave);
    }

    /// <summary>
    /// Does nothing without stage info. Otherwise it removes and saves the wave-20 cost when
    /// startWave is above 0, records the start wave, and loads the stage level with the wave scene
    /// added on top.
    /// </summary>
    private void confirmedStartStageSurvival(int startWave)
    {
        StageInfo stageInfo = Inventory.mainInstance.battleStageInfo;
        if (stageInfo != null)
        {
            if (startWave > 0)
            {
                Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, WAVE_20_REQ_GOLDCOIN);
                Inventory.mainInstance.saveGame();
            }
            Inventory.mainInstance.battleStageStartWave = startWave;
            if (GameConfig.EnableLoadingScene)
            {
                GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
            }
            else
            {
                Application.LoadLevel(stageInfo.levelName);
                Application.LoadLevelAdditive(stageInfo.battleWaveName);
            }
            // Resets timeScale to 1 so the new stage runs at normal speed.
            Time.timeScale = 1;
        }
    }

    private void updateButtonState()
    {
        // True while any overlay that needs input is visible. The main buttons and the wave list
        // scroll then stay locked until every overlay closes.
        bool disabled = _pickPrizeGroup._visible || _rankingListGroup._visible ||
            _rankingGetPrizeGroup._visible || _rankingPrizeListGroup._visible || 
                _rankingPrizeListScrollGroup._visible || _nicknameGroup._visible;
        _btnReplay._disabled = disabled;
        _btnWave20._disabled = disabled;
        _btnLeave._disabled = disabled;
        _btnRankingList._disabled = disabled;
        _btnRankingPrizeList._disabled = disabled;
        _vScrollGroup._listItemDetail._disableScroll = disabled;
    }

    private void checkPickPrize()
    {
        // The panel opens only from wave 10 up. Its OK button stays hidden until every pick is
        // made and the remaining cards are revealed.
        _pickPrizeGroup._visible = _battleMain.lastWaveNum >= 10;
        _btnOK._visible = false;
        updateButtonState();
        _prizeCanPickCount = (_battleMain.lastWaveNum + 1) / 10;
        _curPickedCount = 0;
        // Clears all slots and masks so a new round of picking starts from face-down cards.
        for (int i = 0; i < MAX_PRIZE_COUNT; i++ )
        {
            _pickedList[i] = null;
            _cardMaskList[i] = false;
        }
    }

    /// <summary>
    /// Waits on realtime rather than scaled time, so the delay still passes if Time.timeScale is 0.
    /// It then puts each unpicked prize into the next empty slot, in pool order, with the mask set,
    /// and finally shows OK.
    /// </summary>
    private IEnumerator delayShowExtraPrize(float delayTime)
    {
        // show the remaining cards
        float startTime = Time.realtimeSinceStartup;
        while (startTime + delayTime > Time.realtimeSinceStartup)
        {
            yield return null;
        }

        foreach (DrawInfo drawInfo in getNotPrickedDrawInfo())
        {
            for (int i = 0; i < MAX_PRIZE_COUNT; i++)
            {
                if (_pickedList[i] == null)
                {
                    _pickedList[i] = drawInfo;
                    _cardMaskList[i] = true;
                    break;
                }
            }
        }
        _btnOK._visible = true;
    }

    /// <summary>
    /// Yields the pool entries not yet placed in any slot, matched by reference. Because the pool
    /// has 9 entries and there are 9 slots, after the fill every slot holds a distinct entry.
    /// </summary>
    private IEnumerable getNotPrickedDrawInfo()
    {
        foreach (DrawInfo drawInfo in _drawInfoList)
        {
            bool found = false;
            for (int i = 0; i < MAX_PRIZE_COUNT; i++)
            {
                if (_pickedList[i] != null && _pickedList[i] == drawInfo)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                yield return drawInfo;
            }
        }
    }

    /// <summary>
    /// Draws a weighted prize among the entries still unpicked, so picked prizes drop out of later
    /// draws. In offline mode it grants the prize straight into the inventory and saves.
    /// </summary>
    private void pickPrize(int cardIndex)
    {
        int totalProbability = 0;
        foreach (DrawInfo drawInfo in getNotPrickedDrawInfo())
        {
            totalProbability += drawInfo._probability;
        }

        DrawInfo pickedItem = null;
        // Random.Range with int arguments excludes the maximum, so randVal falls in 0 to total -
        // 1.
        int randVal = UnityEngine.Random.Range(0, totalProbability);
        foreach (DrawInfo drawInfo in getNotPrickedDrawInfo())
        {
            // Walks the pool subtracting weights until the value goes negative. For example,
            // randVal 25 with weights 10, 10, 10 gives 15, then 5, then -5, which selects the
            // third entry.
            randVal = randVal - drawInfo._probability;
            if (randVal < 0)
            {
                pickedItem = drawInfo;
                _pickedList[cardIndex] = pickedItem;
                _curPickedCount++;
                // After the last allowed pick, the rest of the grid is revealed 1.5 seconds later.
                if (_curPickedCount >= _prizeCanPickCount)
                {
                    StartCoroutine(delayShowExtraPrize(1.5f));
                }
                break;
            }
        }

        // Item and char prizes go through OfflineManager with their quality and quantity, while
        // cash is added straight to the inventory.
        if (!GameConfig.OnlineMode)
        {
            if (pickedItem._type == "item")
            {
                OfflineManager.Instance.addItemCharSupporter("item", pickedItem._itemOrCharInfoId, pickedItem._quality, pickedItem._qty);
            }
            else if (pickedItem._type == "char")
            {
                OfflineManager.Instance.addItemCharSupporter("char", pickedItem._itemOrCharInfoId, pickedItem._quality, pickedItem._qty);
            }
            else if (pickedItem._type == "cash")
            {
                Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.CASH, pickedItem._qty);
            }
            Inventory.mainInstance.saveGame();
        }
    }

    /// <summary>
    /// Shows the ranking overlay at the top of its scroll and clears the old data, so nothing is
    /// drawn until onGetRankListResult stores the new list.
    /// </summary>
    private void displayRankingList()
    {
        GUIMain.Instance.resetScrollPos(_rankingListScrollGroup);
        _rankingListGroup._visible = true;
        _rankingListScrollGroup._visible = true;
        updateButtonState();
        _rankInfoList = null;
        RankingManager.Instance.Ranking.getGobalRank();
    }

    private void onGetRankListResult(List<RankInfo> rankInfoList)
    {
        _rankInfoList = rankInfoList;
        if (_rankInfoList != null)
        {
            // Entry 0 goes to the header, so a list of 1 entry gives 0 scroll rows, and 10 entries
            // give 9.
            _rankingListScrollGroup._listItemDetail._curItemCount = Mathf.Max(0, _rankInfoList.Count - 1);
        }
    }

    private void displayPrizeList()
    {
        // Same pattern as the ranking list: show the empty overlay, then fill it when
        // onGetPrizeListResult arrives.
        GUIMain.Instance.resetScrollPos(_rankingPrizeListScrollGroup);
        _rankingPrizeListGroup._visible = true;
        _rankingPrizeListScrollGroup._visible = true;
        updateButtonState();
        _prizeInfoList = null;
        RankingManager.Instance.Ranking.getPrizeList();
    }

    private void onGetPrizeListResult(List<CompetitionPrizeInfo> prizeInfoList)
    {
        _prizeInfoList = prizeInfoList;
        if (_prizeInfoList != null)
        {
            // Walks backward so RemoveAt does not shift entries that have not been checked yet.
            // Entries with status 0 or NO_PRIZE are dropped.
            for (int i = _prizeInfoList.Count - 1; i >= 0; i--)
            {
                CompetitionPrizeInfo competitionPrizeInfo = _prizeInfoList[i];
                if (competitionPrizeInfo._prizeStatus == 0 ||
                    competitionPrizeInfo._prizeStatus == CompetitionPrizeInfo.PrizeStatus.NO_PRIZE)
                {
                    _prizeInfoList.RemoveAt(i);
                }
            }
            _rankingPrizeListScrollGroup._listItemDetail._curItemCount = _prizeInfoList.Count;
        }
    }

    /// <summary>
    /// Success needs no action. NICKNAME_REQUIRE opens the nickname panel, whose OK button uploads
    /// again with the name. NetworkError offers a retry popup handled in onPopupButtonPressed.
    /// CompetitionEnded and any other status show an error popup.
    /// </summary>
    private void onUploadScoreResult(bool result, string status)
    {
        if (!result)
        {
            if (status == "NICKNAME_REQUIRE")
            {
                GUIMain.Instance.EnableGUILayout = true;
                _nicknameGroup._visible = true;
                updateButtonState();
            }
            else
            {
                PopupInfo popupInfo = null;
                if (status == "NetworkError")
                {
                    popupInfo = PopupInfo.Create(this, "UploadScore", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 175),
                        PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
                    GUIPopupStateHandler.Instance.addPopup(popupInfo);
                }
                else
                {
                    int textId = 0;
                    if (status == "CompetitionEnded")
                    {
                        textId = 165;
                    }
                    else
                    {
                        textId = 164;
                    }
                    popupInfo = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId),
                        PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
                    GUIPopupStateHandler.Instance.addPopup(popupInfo);
                }
            }
        }
    }

    /// <summary>
    /// Applying and already-received prizes only show a popup. A claimable prize is remembered in
    /// _prizeInfo, and the phone entry panel replaces the prize list. Any other status is ignored.
    /// </summary>
    private void applyPrize(CompetitionPrizeInfo prizeInfo)
    {
        int textId = 0;
        if (prizeInfo._prizeStatus == CompetitionPrizeInfo.PrizeStatus.APPLYING_PRIZE)
        {
            textId = 169;
        }
        else if (prizeInfo._prizeStatus == CompetitionPrizeInfo.PrizeStatus.GOT_RPIZE)
        {
            textId = 170;
        }

        if (textId != 0)
        {
            PopupInfo popupInfo = PopupInfo.Create(null, "ApplyPrize", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId),
                PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
            return;
        }

        if (prizeInfo._prizeStatus != CompetitionPrizeInfo.PrizeStatus.CAN_GET_PRIZE)
        {
            return;
        }
 
        _prizeInfo = prizeInfo;

        GUIMain.Instance.EnableGUILayout = true;
        _rankingGetPrizeGroup._visible = true;
        _rankingPrizeListGroup._visible = false;
        _rankingPrizeListScrollGroup._visible = false;
        updateButtonState();
    }

    /// <summary>
    /// A result of 0 marks the remembered prize as applying, so pressing its button again shows the
    /// applying popup instead of reopening the claim panel. Any other result shows the failure
    /// text.
    /// </summary>
    private void onApplyPrizeResult(int result)
    {
        int textId = 0;
        if (result == 0)
        {
            textId = 167;
            _prizeInfo._prizeStatus = CompetitionPrizeInfo.PrizeStatus.APPLYING_PRIZE;
        }
        else
        {
            textId = 168;
        }

        PopupInfo popupInfo = PopupInfo.Create(null, "ApplyPrize", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId),
            PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
        GUIPopupStateHandler.Instance.addPopup(popupInfo);
    }

    /// <summary>
    /// One entry in the card prize pool. _probability is a relative weight within the entries not
    /// yet picked, and _textureIndex selects the face texture in the iconBg texture list.
    /// </summary>
    public class DrawInfo
    {
        public string _type;
        public int _itemOrCharInfoId;
        public int _qty;
        public int _quality;
        public int _probability;
        public int _textureIndex;

        public DrawInfo(string type, int itemOrCharInfoId, int qty, int quality, int probability, int textureIndex)
        {
            _type = type;
            _itemOrCharInfoId = itemOrCharInfoId;
            _qty = qty;
            _quality = quality;
            _probability = probability;
            _textureIndex = textureIndex;
        }
    }
}
