/*
 * Runs a step-by-step tutorial over the end-of-stage screens. On entering, the handler sets its
 * single tutor state. Each call to onDummyDrawComponent then acts on the inherited sub-step
 * counter: it shows a message box, or redraws one real button above the tutorial layer with a
 * blinking highlight. Presses on those buttons advance the counter. Pressing btnMain ends the mode
 * with the GUI_UP_LEVEL_2 flag. Sub-steps 5 and 7 ask the GUIEndStageUpLevelStateHandler on the
 * same game object whether a slot can be upgraded, and they skip ahead when it cannot.
 */
using UnityEngine;

public class GUITutorUpLevel2StateHandler : GUITutorBaseHandler
{
	public enum TutorState
	{
		SELECT_QIANG_FA = 0,
	};
	
	/// <summary>
	/// These groups and buttons are looked up once in init, which must run before any draw or press
	/// handling reads them.
	/// </summary>
	private GUIMain.GUIComponentGroup _endStageWin;
	private GUIMain.GUIComponentGroup _endStageLose;
	private GUIMain.GUIComponentGroup _endStageButton;
	private GUIMain.GUIComponentGroup _endStageUpLevelContent;
	
	private GUIMain.GUIComponent _btnLeave;
	private GUIMain.GUIComponent _btnDummy;
	private GUIMain.GUIComponent _btnUpLevel;
	private GUIMain.GUIComponent _btnMain;

	public override string getName()
	{
		return "TutorUpLevel2State";
	}

	public override void init()
	{
		_endStageWin = GUIMain.Instance.getGUIComponentGroup("endStageWin");
		_endStageLose = GUIMain.Instance.getGUIComponentGroup("endStageLose");
		_endStageButton = GUIMain.Instance.getGUIComponentGroup("endStageButton");
		_endStageUpLevelContent = GUIMain.Instance.getGUIComponentGroup("endStageUpLevelContent");

		_btnLeave = GUIMain.Instance.getGUIComponent(_endStageWin, "btnLeave");
		_btnDummy = GUIMain.Instance.getGUIComponent(_endStageLose, "btnDummy");
		_btnUpLevel = GUIMain.Instance.getGUIComponent(_endStageUpLevelContent, "btnUpLevel");
		_btnMain = GUIMain.Instance.getGUIComponent(_endStageButton, "btnMain");
	}
	
	public override void enterState(EnterStateParam param)
	{
		// The handler has only one tutor state, so progress within it is kept entirely by the
		// sub-step counter.
		setTutorState((int)TutorState.SELECT_QIANG_FA);
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		// Each recognised button advances one sub-step and returns false; any other button falls
		// through and returns true.
		if ("endStageUpLevelContent" == groupName)
		{
			if ("btnUpLevel" == componentName)
			{
				nextTutorSubStep();

				return false;
			}
		}
		else if ("endStageWin" == groupName)
		{
			if ("btnLeave" == componentName)
			{
				nextTutorSubStep();
				
				return false;
			}
		}
		else if ("endStageLose" == groupName)
		{
			if ("btnDummy" == componentName)
			{
				nextTutorSubStep();
				
				return false;
			}
		}
		else if ("endStageButton" == groupName)
		{
			if ("btnMain" == componentName)
			{
				// Pressing btnMain finishes this tutor mode instead of advancing a sub-step.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_UP_LEVEL_2, true);
				
				return false;
			}
		}

		return true;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D tutorBlink = component._texture2DList[9]; 
		Texture2D tutorMsgBoxBg = component._texture2DList[10];

		if (_tutorState == (int)TutorState.SELECT_QIANG_FA)
		{
			// Sub-steps 0 and 1 draw nothing and jump straight to 2.
			if (_tutorSubStep == 0 || _tutorSubStep == 1)
			{
				setTutorSubStep(2);
			}
			else if (_tutorSubStep == 2)
			{
				// The win and lose screens get different message indices, 3 and 13, depending on
				// which group is visible.
				if (_endStageWin._visible == true)
				{
					drawMsgBox(component, tutorMsgBoxBg, 3);
				}
				else
				{
					drawMsgBox(component, tutorMsgBoxBg, 13);
				}

				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 3)
			{
				if (_endStageWin._visible == true)
				{
					// Only the target button is redrawn, inside its group so that its rect is
					// group-relative; the lose branch draws btnDummy with no blink.
					GUI.BeginGroup(_endStageWin._groupRect);
					GUIMain.Instance.drawGUIComponent(_endStageWin, 0, _btnLeave, 0);
					drawBlinkTexture(_btnLeave._rect, tutorBlink);
					GUI.EndGroup();
				}
				else
				{
					GUI.BeginGroup(_endStageLose._groupRect);
					GUIMain.Instance.drawGUIComponent(_endStageLose, 0, _btnDummy, 0);
					GUI.EndGroup();
				}
			}
			else if (_tutorSubStep == 4)
			{
				drawMsgBox(component, tutorMsgBoxBg, 6);
				
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 5)
			{
				// Slot 0 is marked as the draw target only while its button is drawn, then reset
				// to -1; if slot 0 cannot be upgraded, the step skips to 6.
				GUIEndStageUpLevelStateHandler endStageUplevelHandler = gameObject.GetComponent<GUIEndStageUpLevelStateHandler>();

				if (endStageUplevelHandler != null)
				{
					if (endStageUplevelHandler.tutorCanUpgrade(0))
					{
						endStageUplevelHandler._tutorDrawIndex = 0;
					
						GUI.BeginGroup(_endStageUpLevelContent._groupRect);
						GUIMain.Instance.drawGUIComponent(_endStageUpLevelContent, 0, _btnUpLevel, 0);
						
						// The highlight grows by 2 px on every side, so a rect at (10,10) sized
						// 80x30 becomes (8,8) sized 84x34.
						Rect blinkRect = _btnUpLevel._rect;
						blinkRect.x -= 2;
						blinkRect.y -= 2;
						blinkRect.width += 4;
						blinkRect.height += 4;
					
						drawBlinkTexture(blinkRect, tutorBlink);
						
						GUI.EndGroup();

						endStageUplevelHandler._tutorDrawIndex = -1;
					}
					else
					{
						setTutorSubStep(6);
					}
				}
			}
			else if (_tutorSubStep == 6)
			{
				drawMsgBox(component, tutorMsgBoxBg, 7);
				
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 7)
			{
				GUIEndStageUpLevelStateHandler endStageUplevelHandler = gameObject.GetComponent<GUIEndStageUpLevelStateHandler>();
				
				if (endStageUplevelHandler != null)
				{
					if (endStageUplevelHandler.tutorCanUpgrade(1))
					{
						endStageUplevelHandler._tutorDrawIndex = 1;
					
						GUI.BeginGroup(_endStageUpLevelContent._groupRect);
						GUIMain.Instance.drawGUIComponent(_endStageUpLevelContent, 0, _btnUpLevel, 0);
						
						Rect blinkRect = _btnUpLevel._rect;
						// Slot 1's button sits HORI_DELTA_X to the right of slot 0's, so the
						// highlight is shifted by that amount before it is enlarged.
						blinkRect.x += endStageUplevelHandler.HORI_DELTA_X;
						blinkRect.x -= 2;
						blinkRect.y -= 2;
						blinkRect.width += 4;
						blinkRect.height += 4;
					
						drawBlinkTexture(blinkRect, tutorBlink);
						
						GUI.EndGroup();

						endStageUplevelHandler._tutorDrawIndex = -1;
					}
					else
					{
						setTutorSubStep(8);
					}
				}
			}
			else if (_tutorSubStep == 8)
			{
				GUI.BeginGroup(_endStageButton._groupRect);
				GUIMain.Instance.drawGUIComponent(_endStageButton, 0, _btnMain, 0);
				
				drawBlinkTexture(_btnMain._rect, tutorBlink);
				
				GUI.EndGroup();
			}
		}
		
		// While either next flag is set, a screen-wide dummy button with an empty label is drawn.
		if (_enableDummyButtonNextState
		|| _enableDummyButtonNextSubStep)
		{
			drawDummyButton(_screenRect, string.Empty);
		}
		
		// This runs on every draw call, after the sub-step logic.
		updatePending();
		
		return true;
	}
}
