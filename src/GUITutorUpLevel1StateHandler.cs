/// <summary>
/// Walks the player through the end-of-stage screens and the character level-up. Sub-steps 0 and 1
/// jump straight to 2. Later steps choose their message and target by whether the win group is
/// visible. They highlight the up-level button for list items 0 and 1 when
/// GUIEndStageUpLevelStateHandler reports they can upgrade, and finally highlight btnSelectStage.
/// onButtonPressed advances the step for btnLeave, btnDummy and btnUpLevel and ends the tutorial on
/// btnSelectStage. Each of these presses is let through, while other presses are consumed.
/// </summary>
public class GUITutorUpLevel1StateHandler : GUITutorBaseHandler
{
    public enum TutorState
    {
        SELECT_QIANG_FA = 0
    }

    private GUIMain.GUIComponentGroup _endStageWin;
    private GUIMain.GUIComponentGroup _endStageLose;
    private GUIMain.GUIComponentGroup _endStageButton;
    private GUIMain.GUIComponentGroup _endStageUpLevelContent;

    private GUIMain.GUIComponent _btnLeave;
    private GUIMain.GUIComponent _btnDummy;
    private GUIMain.GUIComponent _btnUpLevel;
    private GUIMain.GUIComponent _btnSelectStage;
    
    public override string getName()
    {
        return "TutorUpLevel1State";
    }

    public override void init()
    {
        // Both the win and the lose groups are looked up, because steps 2 and 3 choose between
        // them by _endStageWin._visible.
        _endStageWin = GUIMain.Instance.getGUIComponentGroup("endStageWin");
        _endStageLose = GUIMain.Instance.getGUIComponentGroup("endStageLose");
        _endStageButton = GUIMain.Instance.getGUIComponentGroup("endStageButton");
        _endStageUpLevelContent = GUIMain.Instance.getGUIComponentGroup("endStageUpLevelContent");

        _btnLeave = GUIMain.Instance.getGUIComponent(_endStageWin, "btnLeave");
        _btnDummy = GUIMain.Instance.getGUIComponent(_endStageLose, "btnDummy");
        _btnUpLevel = GUIMain.Instance.getGUIComponent(_endStageUpLevelContent, "btnUpLevel");
        _btnSelectStage = GUIMain.Instance.getGUIComponent(_endStageButton, "btnSelectStage");
    }

    public override void enterState(EnterStateParam param)
    {
        setTutorState((int)TutorState.SELECT_QIANG_FA);
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        if (groupName == "endStageUpLevelContent")
        {
			if (compName == "btnUpLevel")
			{
				nextTutorSubStep();
				return false;
			}
        }
        else if (groupName == "endStageWin")
        {
			if (compName == "btnLeave")
			{
				nextTutorSubStep();
				return false;
			}
        }
		else if (groupName == "endStageLose")
		{
			if (compName == "btnDummy")
			{
				nextTutorSubStep();
				return false;
			}
		}
        else if (groupName == "endStageButton")
        {
			if (compName == "btnSelectStage")
			{
				// Pressing btnSelectStage ends the tutorial with true without advancing the step,
				// and the press still goes through.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_UP_LEVEL_1, true);
				return false;
			}
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        UnityEngine.Texture2D fingerTexture = component._texture2DList[9];
        UnityEngine.Texture2D msgTexture = component._texture2DList[10];

        if (_tutorState == (int)TutorState.SELECT_QIANG_FA)
        {
			if (_tutorSubStep == 0
				|| _tutorSubStep == 1)
            {
                // The first two sub-steps are skipped, so on the first draw the run moves to 2.
                setTutorSubStep(2);
            }
            else if (_tutorSubStep == 2)
            {
                // A win and a loss get different messages, and the choice depends only on whether
                // the win group is visible.
                if (_endStageWin._visible)
                {
                    drawMsgBox(component, msgTexture, 3);
                }
                else
                {
                    drawMsgBox(component, msgTexture, 13);
                }

                waitTimeNextSubStep();
            }
			else if (_tutorSubStep == 3)
			{
				if (_endStageWin._visible)
				{
					UnityEngine.GUI.BeginGroup(_endStageWin._groupRect);
					GUIMain.Instance.drawGUIComponent(_endStageWin, 0, _btnLeave, 0);
					drawBlinkTexture(_btnLeave._rect, fingerTexture);
					UnityEngine.GUI.EndGroup();
				}
				else
				{
					// On a loss, btnDummy is drawn with no finger over it; pressing it still
					// advances the step.
					UnityEngine.GUI.BeginGroup(_endStageLose._groupRect);
					GUIMain.Instance.drawGUIComponent(_endStageLose, 0, _btnDummy, 0);
					UnityEngine.GUI.EndGroup();
				}
			}
			else if (_tutorSubStep == 4)
			{
				drawMsgBox(component, msgTexture, 6);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 5)
			{
				// If GUIEndStageUpLevelStateHandler is not on this object, nothing is drawn and
				// the step stays at 5.
				GUIEndStageUpLevelStateHandler handler = gameObject.GetComponent<GUIEndStageUpLevelStateHandler>();
				if (handler != null)
				{
					// If item 0 cannot be upgraded, the highlight is skipped and the step jumps to
					// 6.
					if (handler.tutorCanUpgrade(0))
					{
						// _tutorDrawIndex points at the item only for this draw and is reset to -1
						// right after EndGroup.
						handler._tutorDrawIndex = 0;
						UnityEngine.GUI.BeginGroup(_endStageUpLevelContent._groupRect);
						GUIMain.Instance.drawGUIComponent(_endStageUpLevelContent, 0, _btnUpLevel, 0);
						
						UnityEngine.Rect rect = _btnUpLevel._rect;
						rect.x -= 2;
						rect.y -= 2;
						rect.width += 4;
						rect.height += 4;
						drawBlinkTexture(rect, fingerTexture);
						UnityEngine.GUI.EndGroup();
						handler._tutorDrawIndex = -1;
					}
					else
					{
						setTutorSubStep(6);
					}
				}
			}
			else if (_tutorSubStep == 6)
			{
				drawMsgBox(component, msgTexture, 7);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 7)
			{
				GUIEndStageUpLevelStateHandler handler = gameObject.GetComponent<GUIEndStageUpLevelStateHandler>();
				if (handler != null)
				{
					if (handler.tutorCanUpgrade(1))
					{
						handler._tutorDrawIndex = 1;
						UnityEngine.GUI.BeginGroup(_endStageUpLevelContent._groupRect);
						GUIMain.Instance.drawGUIComponent(_endStageUpLevelContent, 0, _btnUpLevel, 0);
						
						UnityEngine.Rect rect = _btnUpLevel._rect;
						// Item 1 sits one HORI_DELTA_X to the right of item 0. With the 2-pixel
						// pad, a button at x 100 gets its finger at 100 + HORI_DELTA_X - 2.
						rect.x += handler.HORI_DELTA_X;
						rect.x -= 2;
						rect.y -= 2;
						rect.width += 4;
						rect.height += 4;
						drawBlinkTexture(rect, fingerTexture);
						UnityEngine.GUI.EndGroup();
						handler._tutorDrawIndex = -1;
					}
					else
					{
						// If item 1 cannot be upgraded, the step skips straight to the final
						// select-stage highlight.
						setTutorSubStep(8);
					}
				}
			}
			else if (_tutorSubStep == 8)
			{
				UnityEngine.GUI.BeginGroup(_endStageButton._groupRect);
				GUIMain.Instance.drawGUIComponent(_endStageButton, 0, _btnSelectStage, 0);
				
				// The rect gets a 2-pixel margin on each side, so (100, 50, 80, 30) becomes (98,
				// 48, 84, 34).
				UnityEngine.Rect rect = _btnSelectStage._rect;
				rect.x -= 2;
				rect.y -= 2;
				rect.width += 4;
				rect.height += 4;
				drawBlinkTexture(rect, fingerTexture);
				
				UnityEngine.GUI.EndGroup();
			}
        }
        
        if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
		{
			drawDummyButton(_screenRect, string.Empty);
		}
		
		updatePending();
        
        return true;
    }
}
