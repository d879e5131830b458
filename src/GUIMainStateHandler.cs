/*
 * Drives the game's main panel. init caches components, builds the system message, shows a one-off
 * ally point summary, sets up the glow curve and hides or moves the link buttons. enterState runs
 * on each entry: it recomputes team totals, toggles the VIP widgets and tries the ranking notice
 * once per run. onButtonPressed routes mainA and mainB clicks to other state handlers, popups or
 * stage starts, while onDummyDrawComponent paints labels, the VIP days widget and the quick battle
 * glow. Popups raised with this object as handler come back through onPopupButtonPressed, and
 * Update advances the blink timer that drawBlinkTexture reads.
 */
using UnityEngine;
using System;

// 游戏的主窗口面板
public class GUIMainStateHandler : GUIStateHandler, PopupHandler {
    /// <summary>
    /// Stays null when the connection pool holds no system message data at the time init runs.
    /// </summary>
    private SystemMessage _systemMessage;
    private GUICharIconHandler _charIconHandler;
    private int _selectedHeadIconIndex;
    private bool _cardDisplayFront;
    /// <summary>
    /// Team totals are cached on each enterState, so the draw pass reads plain fields instead of
    /// recomputing them every frame.
    /// </summary>
    private int _totalAtk;
    private int _totalDef;
    private int _totalPower;
    
    /// <summary>
    /// Blink timing shared by drawBlinkTexture and updateBlinkTime: the texture shows for about one
    /// second, then hides for _drawBlinkTextureInterval seconds (0.4), and the cycle repeats.
    /// </summary>
    protected float _nextDrawBlinkTextureTime = 0f;
    protected bool _drawBlink = false;
    protected float _drawBlinkTextureInterval = 0.4f;
    
    private Vector2 _serverMsgScrollPos = Vector2.zero;
    
    // 光效动画曲线
    private AnimationCurve _animCurve;
    /// <summary>
    /// Cached in init so enterState can swap their visibility on every entry without looking them
    /// up again.
    /// </summary>
    private GUIMain.GUIComponent _vipRemainDays;
    private GUIMain.GUIComponent _btnBuyVip;
    
    // 当完成副本，进到系统主页面面板时检查是否有排行榜活动信息窗口显示
    private static bool _hasPopupRankingCompetitionInfo = false;

    public override void init() {
        // Attaches the character icon handler to the same GameObject; enterState forwards to it,
        // so it has to exist before the first entry.
        _charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(gameObject);
				
        // 从服务器取得系统信息
        GameSystemMessageData messageData = GameConnectionDataPool.Instance._systemMessageData;
        // 只有在数据已经被设定时才设定SystemMessage
        if(messageData != null) {
						_systemMessage = SystemMessage.CreateNew(messageData);
				}		
        // Starts on the first head icon with the card front showing.
        selectHeadIcon(0);
        
        // 刚上线时，显示上次出售道具和卡片时留下的联盟积分
        if(Inventory.mainInstance.lastBackingAllyPoint > 0) {
            // The message fills three placeholders with the ally count, the non-ally count and the
            // ally points, in that order; a null handler means the OK button reports back to
            // nothing here.
            PopupInfo popup = PopupInfo.Create(
				null, "allyPoint", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 150),
				Inventory.mainInstance.lastBackingAllyCount, 
				Inventory.mainInstance.lastBackingNonAllyCount, 
				Inventory.mainInstance.lastBackingAllyPoint),
				PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE,
				1f, -1);
				
			GUIPopupStateHandler.Instance.addPopup(popup);
            
            // Clearing the three counters after queuing the popup keeps the summary from
            // reappearing on a later init until new sales add points again.
            Inventory.mainInstance.lastBackingAllyCount = 0;
            Inventory.mainInstance.lastBackingNonAllyCount = 0;
            Inventory.mainInstance.lastBackingAllyPoint = 0;
        }
        
        // 闪动动画曲线
        _animCurve = new AnimationCurve(new Keyframe[] { 
            new Keyframe(0, 0.3f), 
            new Keyframe(0.5f, 1), 
            new Keyframe(1.5f, 0.3f), 
            new Keyframe(2f, 1), 
            new Keyframe(2.5f, 0.3f)});
        
        // Components are looked up by group and name: mainA holds the header widgets and links,
        // mainB the battle and draw buttons.
        GUIMain.GUIComponentGroup mainAGroup = GUIMain.Instance.getGUIComponentGroup("mainA");
        this._vipRemainDays = GUIMain.Instance.getGUIComponent(mainAGroup, "vipRemainDays");
        this._btnBuyVip = GUIMain.Instance.getGUIComponent(mainAGroup, "btnBuyVip");

        GUIMain.GUIComponent btnSite2 = GUIMain.Instance.getGUIComponent(mainAGroup, "btnSite2");
        GUIMain.GUIComponent btnTicket = GUIMain.Instance.getGUIComponent(mainAGroup, "btnTicket");
        GUIMain.GUIComponent btnOfficialSite = GUIMain.Instance.getGUIComponent(mainAGroup, "btnOfficialSite");
        
        GUIMain.GUIComponentGroup mainBGroup = GUIMain.Instance.getGUIComponentGroup("mainB");
        GUIMain.GUIComponent btnPrize = GUIMain.Instance.getGUIComponent(mainBGroup, "btnDrawPrize");
        GUIMain.GUIComponent btnEgg = GUIMain.Instance.getGUIComponent(mainBGroup, "btnDrawEgg");
        
        if(GameConfig.DISABLE_WEB_LINK) {
            btnSite2._visible = false;
            btnTicket._visible = false;
        }
        
        if(GameConfig.DISABLE_3KO_LINK) {
            btnOfficialSite._visible = false;
        }
        
        // When both kinds of link are hidden, the prize and egg buttons move to fixed coordinates
        // to fill the space the links leave.
        if(GameConfig.DISABLE_WEB_LINK && GameConfig.DISABLE_3KO_LINK) {
                btnPrize._rect.y = 180f;
                btnEgg._rect.x = 685f;
                btnEgg._rect.y = 320f;
        }

        // 暂时屏蔽兑换券按钮
        btnTicket._visible = false;
    }

    public override void enterState(EnterStateParam param) {
        // Forwards the entry parameter to the icon handler attached in init before this panel does
        // its own work.
        _charIconHandler.enterState(param);
        
        // 计算队伍的攻防分
        Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk, out _totalDef);
        // 计算队伍的总战力
        Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
        
        // The two VIP widgets are complementary: level 0 shows only the buy button, and any
        // positive level shows only the remaining days.
        this._vipRemainDays._visible = Inventory.mainInstance.vipLevel > 0;
        this._btnBuyVip._visible = Inventory.mainInstance.vipLevel == 0;
        
        // 离线模拟中，检查成就任务标记
        if(!GameConfig.OnlineMode) {
            OfflineManager.Instance.checkAchievementQuestFlag();
        }
        
        // The static flag is set before the ranking checks, so the notice is tried only on the
        // first entry in the run; if no competition is starting at that moment, later entries
        // don't show it either.
        if(_hasPopupRankingCompetitionInfo == false) {
            _hasPopupRankingCompetitionInfo = true;
            if(GameConfig.EnablePriroNorRanking && RankingManager.Instance.Ranking.isCompetitionStarting()) {
                string info = RankingManager.Instance.Ranking.getCompetitionInfo();
                // An empty or null info string suppresses the popup.
                if(!string.IsNullOrEmpty(info)) {
                    RankingManager.Instance.Ranking.popupBox(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 171), info);
                }
            }
        }
    }
    
    public override string getName() {
        return "Main";
    }
    
	// 点击列表中的任何项目
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        // Dispatches by group name, then by component name; each handled button returns true, and
        // any name not matched here falls through to false.
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        
        if(groupName == "mainA") {
            if(componentName == "btnBuyVip") {
                // Opens the shop state with "vip" as its string parameter, the same route the VIP
                // days widget takes in onDummyDrawComponent.
                GUIStateHandler statHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "vip";
                GUIMainEventHandler.Instance.updateState(statHandler, param);
                return true;
            } else if(componentName == "btnOfficialSite") {
                // Link buttons open their pages in the system browser through Application.OpenURL.
                Application.OpenURL("http://mobile.studio.example/game/official.html");
                return true;
            } else if(componentName == "btnSite2") {
                Application.OpenURL("http://mobile.studio.example/game/site2.html");
                return true;
            } else if(componentName == "btnKeycode") {	
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIKeycodeStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            } else if(componentName == "btnTicket") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIDrawTicketStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            } else if(componentName == "btnSetting") {
                GUIPopupSettingStateHandler.Instance.display(GUIPopupSettingStateHandler.Mode.SOUND_ONLY);
                return true;
            } else if(componentName == "btnPresent") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIGiftStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                // The gift screen is entered with "radDayLogin", the same parameter the menu's
                // btnDayLogin passes.
                param._stringParam = "radDayLogin";
                GUIMainEventHandler.Instance.updateState(stateHandler, param);
                return true;
            }
        } else if(groupName == "mainB") {
            if(componentName == "btnZhengTao1" || componentName == "btnZhengTao2" || componentName == "btnZhengTao3") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoChapterStateHandler>(gameObject);
                if(stateHandler != null) {
                    // The static flag starts true, so the first press in a run opens the chapter
                    // screen with "progressStage" and clears the flag; every later press passes
                    // null.
                    if(_zhengTaoSelectProgressStage) {
                        EnterStateStringParam param = new EnterStateStringParam();
                        param._stringParam = "progressStage";
                        GUIMainEventHandler.Instance.updateState(stateHandler, param);
                        _zhengTaoSelectProgressStage = false;
                    } else {
                        GUIMainEventHandler.Instance.updateState(stateHandler, null);
                    }
                }
                return true;
            } else if(componentName == "btnSurvival") {
                // Daily survival limit of five: once dayPlaySurvivalCount reaches 5, only a notice
                // is shown and no stage starts.
                if(Inventory.mainInstance.dayPlaySurvivalCount >= 5) {
                    PopupInfo popup = PopupInfo.Create(
						null, "limitCount", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 28),
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE,
						1f, -1);
				
                    GUIPopupStateHandler.Instance.addPopup(popup);
                } else {
                    // During a ranking competition the player first gets an OK/Cancel popup with
                    // this object as handler; onPopupButtonPressed then starts the stage whichever
                    // button is pressed.
                    if(GameConfig.EnablePriroNorRanking && RankingManager.Instance.Ranking.isCompetitionStarting()) {
                        PopupInfo popup = PopupInfo.Create(
							this, "survivalCompetition", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 162),
							PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL,
							1f, -1);
				
                        GUIPopupStateHandler.Instance.addPopup(popup);
                    } else {
                        // If no survival stage is found, the press still counts as handled but
                        // nothing starts.
                        StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(StageInfo.SURVIVAL_STAGE_ID);
                        if(stageInfo != null) {
                            GUIZhengTaoStageStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
                            stateHandler.startStage(stageInfo);
                        }
                    }
                }
                return true;
            } else if(componentName == "btnDrawPrize") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIDrawPrizeStageHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            } else if(componentName == "btnDrawEgg") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIDrawEggStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            } else if(componentName == "btnQuickBattle") {
                // 自动选取下一个正在进行的副本，或者选取进度游标对应的副本级
                // 得到可战斗的副本
                StageInfo stageInfo = Inventory.mainInstance.getProgressStage(0, false);
                // 找到下一个可战斗副本，没有则使用当前副本
                StageInfo nextStageEnabledStageInfo = Inventory.mainInstance.getNextStageEnabled(stageInfo);
                GUIZhengTaoStageStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
                stateHandler.startStage(nextStageEnabledStageInfo != null ? nextStageEnabledStageInfo : stageInfo);
                return true;
            }
        }
        
        return false;
    }
    
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        // Custom drawing for components that need more than a plain texture; returns true when the
        // component was drawn here and false otherwise.
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect drawRect = component._rect;
        
        Inventory inventory = Inventory.mainInstance;
        // Without a main inventory nothing is drawn here, and false is returned for every
        // component.
        if(inventory == null) {
            return false;
        }
        
        if(groupName == "mainA") {
            if(componentName == "totalPower") {
                // Reads totalZhanLi from the inventory on each draw, while attack and defence use
                // the values cached in enterState.
                GUI.Label(drawRect, inventory.totalZhanLi.ToString(), GUIMain._middleCenterNumLabel);
                return true;
            } else if (componentName == "totalAtk") {
                GUI.Label(drawRect, _totalAtk.ToString(), GUIMain._middleCenterNumLabel);
                return true;
            } else if (componentName == "totalDef") {
                GUI.Label(drawRect, _totalDef.ToString(), GUIMain._middleCenterNumLabel);
                return true;
            } else if (componentName == "vipRemainDays") {

                // Uses the component's first texture as the background for both normal and pressed
                // states; a click plays the button sound and opens the VIP shop the same way
                // btnBuyVip does.
                GUIStyle style = GUIMain.Instance.getGUIStyle();
                style.normal.background = component._texture2DList[0];
                style.active.background = component._texture2DList[0];
                if(GUI.Button(drawRect, string.Empty, style)) {
                    GUIMain.Instance.playButtonSound();

                    GUIStateHandler statHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                    EnterStateStringParam param = new EnterStateStringParam();
                    param._stringParam = "vip";
                    GUIMainEventHandler.Instance.updateState(statHandler, param);
                }

                // drawRect is a copy of the component's Rect, so shifting it 65 right and 10 up
                // moves only the day count label, not the stored layout.
                drawRect.x += 65;
                drawRect.y -= 10;
                // Remaining days are the whole days between today's midnight and the VIP expiry;
                // for example, an expiry three days and six hours ahead shows 3.
                TimeSpan remainTime = Inventory.mainInstance.vipLevelAvailableTime - System.DateTime.Today;
                GUI.Label(drawRect, remainTime.Days.ToString(), GUIMain._middleCenterNumLabel);
                return true;
            }
        } else if(groupName == "mainB") {
            if(componentName == "btnZhengTao1" 
                || componentName == "btnZhengTao2"
                || componentName == "btnZhengTao3") {
                
                // Drawn as invisible buttons; a click is handed to
                // GUIMain.Instance.onButtonPressed with the same group, index and component.
                if(GUIMain.Instance.drawDummyButton(drawRect)) {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            } else if(componentName == "quickBattleGlow") {
                // 光效动画
                Color origColor = GUI.color;
                Color color = Color.white;
                // Alpha follows _animCurve over a repeating two-second window: 0.3 at 0s, 1 at
                // 0.5s, 0.3 at 1.5s, then rising toward 1 at 2s. Any value above 1 is lowered by
                // 1, so 1.05 would become 0.05.
                color.a = _animCurve.Evaluate(Time.time % 2f);
                if(color.a > 1) {
                    color.a -= 1;
                }
                // GUI.color is restored right after the draw so the tint doesn't carry over to
                // later components.
                GUI.color = color;
                GUI.DrawTexture(drawRect, component._texture2DList[0]);
                GUI.color = origColor;
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Resets the card to its front face and records the chosen head icon index.
    /// </summary>
    private void selectHeadIcon(int index) {
        _cardDisplayFront = true;
        _selectedHeadIconIndex = index;
    }

    /// <summary>
    /// Static, so the progress stage jump applies to the first ZhengTao press in the run rather
    /// than once per panel instance.
    /// </summary>
    private static bool _zhengTaoSelectProgressStage = true;

    // 弹出窗口响应
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType) {
        // Handles popups created with this object as handler; every popup id, known or not,
        // returns true.
        if(popupId == "chargeEnergy") {
            if(buttonType == PopupButtonType.OK) {
                // On OK, opens the shop with "chargeEnergy" as its parameter; any other button
                // only closes the popup.
                GUIStateHandler statHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = popupId;
                GUIMainEventHandler.Instance.updateState(statHandler, param);
            }
            return true;
        } else if(popupId == "survivalCompetition") {
            if(buttonType == PopupButtonType.OK) {
                // OK enters the competition challenge before the stage starts; Cancel skips the
                // challenge but still goes into survival mode.
                RankingManager.Instance.Ranking.challenge();
            }
            // 进入生存模式
            StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(StageInfo.SURVIVAL_STAGE_ID);
            if(stageInfo != null) {
                GUIZhengTaoStageStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
                stateHandler.startStage(stageInfo);
            }
            return true;
        }
        return true;
    }
    
    private void Update() {
        // Runs every frame so the blink phase ends on time even in frames where drawBlinkTexture
        // is not called.
        updateBlinkTime();
    }
    
    public void updateBlinkTime() {
        // Ends a visible phase one second after it began and schedules the next visible phase 0.4
        // seconds later.
        if(_drawBlink && Time.time >= _nextDrawBlinkTextureTime + 1) {
            _drawBlink = false;
            _nextDrawBlinkTextureTime = Time.time + _drawBlinkTextureInterval;
        }        
    }

    public void drawBlinkTexture(Rect drawRect, Texture2D texture) {     
        // Draws only after the hidden phase is over, and the first draw of a phase stamps its
        // start time. Example: a first call at t=0 starts a phase; draws continue until
        // updateBlinkTime sees t>=1, nothing draws until 1.4, and then a new phase begins.
        if(Time.time >= _nextDrawBlinkTextureTime) {
            if(!_drawBlink) {
                _nextDrawBlinkTextureTime = Time.time;
            }
            
            GUI.DrawTexture(drawRect, texture);
            _drawBlink = true;
        }
    }

    /// <summary>
    /// Reads pairs of hex digits as red, green, blue and alpha, each divided by 255. For example,
    /// "ff8000" gives (1, 0.50, 0) with alpha left at 1, while eight digits also set alpha.
    /// </summary>
    private Color colorFromHex(string hexString) {
        string lowerHex = hexString.ToLower(); int hexVal = 0;
        float[] rgba = new float[4]; rgba[3] = 1.0f;
        for (int i = 0; i < lowerHex.Length; i += 2) {
            hexVal = Convert.ToInt32(lowerHex.Substring(i, 2), 16);
            rgba[i / 2] = (float)hexVal / 255f;
        }
        return new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
    }
}
