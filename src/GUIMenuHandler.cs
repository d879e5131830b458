/*
 * Drives the menu bar. onButtonPressed maps each button in the menu group to a state handler
 * attached to the same GameObject and hands it to GUIMainEventHandler; a few buttons also pass an
 * entry parameter or check a gate first. onDummyDrawComponent spins two icon textures and blinks a
 * tip while the new achievement flag is set. Update swaps the main and composition buttons
 * depending on whether the current state is the main panel, and it advances the blink timer that
 * drawBlinkTexture reads.
 */
using UnityEngine;

// 游戏的菜单面板
public class GUIMenuHandler : GUIStateHandler {
    /// <summary>
    /// Blink timing shared by drawBlinkTexture and updateBlinkTime: about one second visible, then
    /// 0.4 seconds hidden.
    /// </summary>
    protected float _nextDrawBlinkTextureTime = 0f;
    protected bool _drawBlink = false;
    protected float _drawBlinkTextureInterval = 0.4f;
    
    /// <summary>
    /// Cached by init so Update can toggle their visibility every frame without looking them up
    /// again.
    /// </summary>
    protected GUIMain.GUIComponent _btnMain;
    protected GUIMain.GUIComponent _btnComposition;

    public override void init() {
        GUIMain.GUIComponentGroup group = GUIMain.Instance.getGUIComponentGroup("menu");
        _btnMain = GUIMain.Instance.getGUIComponent(group, "btnMain");
        _btnComposition = GUIMain.Instance.getGUIComponent(group, "btnComposition");
    }

    public override string getName() {
        return "Menu";
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        // Only the menu group is handled; each matched button returns true after requesting its
        // state change, and any other name returns false.
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        
        if(groupName == "menu") {
            GUIMainEventHandler mainEventHandler = GUIMainEventHandler.Instance;
            if(componentName == "btnMain") {
                // Most buttons attach their target handler and switch to it only when the attach
                // returns non-null.
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnBuZheng") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnCangKu") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnQiangFa") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIQiangFaChoiceStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnXiangQian") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
                // Enters the warehouse state with the string parameter "btnWuQi" and the XiangQian
                // filter flag set, unlike the plain entry btnCangKu uses.
                EnterStateFilterQiangFaParam param = new EnterStateFilterQiangFaParam();
                param._stringParam = "btnWuQi";
                param._isFilterXiangQian = true;
                mainEventHandler.updateState(transToStateHandler, param);
                return true;
            } else if(componentName == "btnCompound") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUICompoundStateHandler>(gameObject);
				mainEventHandler.updateState(transToStateHandler, null);
                return true;
            } else if(componentName == "btnShangCheng") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if (componentName == "btnRenWu") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIRenWuStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if (componentName == "btnPaiHang") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIPaiHangStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if (componentName == "btnChengJiu") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIChengJiuStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if (componentName == "btnXiaoXi") {
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIXiaoXiStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnAlly") {
                // When ally backing is disabled, a notice popup replaces the transition, and the
                // press still counts as handled.
                if(!GameConfig.EnableAllyBacking) {
                    PopupInfo popup = PopupInfo.Create(
						null, "notOpen", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 16), 
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE,
						1f, -1);
				
                    GUIPopupStateHandler.Instance.addPopup(popup);
                    return true;
                }
                
                GUIStateHandler transToStateHandler = GUIStateHandler.attachComponentTo<GUIAllyStateHandler>(gameObject);
				if(transToStateHandler != null) {
                    mainEventHandler.updateState(transToStateHandler, null);
				}
                return true;
            } else if(componentName == "btnDayLogin") {
                // Uses the same gift screen and "radDayLogin" parameter as the main panel's
                // btnPresent.
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIGiftStateHandler>(gameObject);
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "radDayLogin";
                GUIMainEventHandler.Instance.updateState(stateHandler, param);
                return true;
            } else if(componentName == "btnKeycode") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIKeycodeStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            } else if(componentName == "btnComposition") {
                GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUICompositionStageHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(stateHandler, null);
                return true;
            }
        }
        return false;
    }
    
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect drawRect = component._rect;

        if(groupName == "menu") {
            if(componentName == "btnMainAnim" || componentName == "btnShangChengAnim") {
                // The pivot is the component's centre in screen space: the group origin plus the
                // component offset plus half its size.
                Vector2 pivot = new Vector2(
					componentGroup._groupRect.x + drawRect.x + drawRect.width / 2.0f, 
					componentGroup._groupRect.y + drawRect.y + drawRect.height / 2.0f);

				// radian works out to Time.time times pi/2, and the quaternion (0, 0, sin r, cos
				// r) turns about z by 2r, so the icon spins 180 degrees per second; at t=1 it is
				// (0, 0, 1, 0), a half turn.
				float angle = Time.time * 360;
				// 备份当前Matrix
				Matrix4x4 backupMatrix = GUI.matrix;
				// 旋转下一帧矩阵
                float radian = angle / 360.0f * Mathf.PI / 2;
				// Translating to the pivot, rotating, then translating back makes the texture spin
				// about its own centre rather than the screen origin.
				GUI.matrix = GUI.matrix * Matrix4x4.TRS(pivot, new Quaternion(0, 0, Mathf.Sin(radian), Mathf.Cos(radian)), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one);
				// 绘制贴图
                GUI.DrawTexture(drawRect, component._texture2DList[0]);
                // Restoring the saved matrix keeps the rotation from applying to every component
                // drawn later in the pass.
                GUI.matrix = backupMatrix;

                return true;
            } else if(componentName == "canGotTips") {
                // Tests the NEW_ACHIEVEMENT bit of serverMsgFlag; the tip blinks only while that
                // bit is set.
                if((Inventory.mainInstance.serverMsgFlag & (uint)Inventory.MessageFlag.NEW_ACHIEVEMENT) > 0u) {
                    drawBlinkTexture(drawRect, component._texture2DList[0]);
                }
                return true;
            }
        }
        
        return false;
    }

    private void Update() {
        // Both null checks cover frames where the event handler or its current state is not yet
        // available; in those frames visibility is left unchanged.
        if(GUIMainEventHandler.Instance != null
         && GUIMainEventHandler.Instance.CurStateHandler != null
        ) {
            // On the main panel the main button is hidden and composition is shown; on any other
            // state it is the reverse.
            if(GUIMainEventHandler.Instance.CurStateHandler is GUIMainStateHandler) {
                _btnMain._visible = false;
                _btnComposition._visible = true;
            } else {
                _btnMain._visible = true;
                _btnComposition._visible = false;
            }
        }

        // Runs every frame so the blink phase ends on time even when the tip is not drawn.
        updateBlinkTime();
    }

    public void updateBlinkTime() {
        // Ends a visible phase one second after it began and schedules the next one 0.4 seconds
        // later.
        if(_drawBlink && Time.time >= _nextDrawBlinkTextureTime + 1) {
            _drawBlink = false;
            _nextDrawBlinkTextureTime = Time.time + _drawBlinkTextureInterval;
        }
    }

    public void drawBlinkTexture(Rect drawRect, Texture2D texture) {
        // Draws only after the hidden phase; the first draw of a phase stamps its start, so the
        // tip shows from that moment until updateBlinkTime ends the phase one second later.
        if(Time.time >= _nextDrawBlinkTextureTime) {
            if(!_drawBlink) {
                _nextDrawBlinkTextureTime = Time.time;
            }

            GUI.DrawTexture(drawRect, texture);
            _drawBlink = true;
        }
    }
}
