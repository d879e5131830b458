/// <summary>
/// Runs the first start-battle tutorial in six sub-steps that alternate message boxes with a
/// blinking finger. The targets are the ZhengTao buttons on mainB, a chapter entry in the
/// zhengTaoChapterVScroll list, and then btnStart. Chapter presses arrive through onListItemPressed
/// and button presses through onButtonPressed. Each matched press advances _tutorSubStep and is let
/// through, while unmatched presses are consumed. Pressing btnStart also ends the tutorial with
/// true.
/// </summary>
public class GUITutorStartBattleStateHandler : GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _mainB;
	private GUIMain.GUIComponent _btnZhengTao;
	private GUIMain.GUIComponent _btnZhengTao1;
	private GUIMain.GUIComponent _btnZhengTao2;
	private GUIMain.GUIComponent _btnZhengTao3;
	
	private GUIMain.GUIComponentGroup _zhengTaoVScroll;
	private GUIMain.GUIComponent _btnSelectChapter;
	
	private GUIMain.GUIComponentGroup _zhengTaoStageButton;
	private GUIMain.GUIComponent _btnStart;
	
	public enum TutorState
	{
		ZHENG_TAO = 0
	}
	
	public override string getName()
	{
		return "TutorStartBattle";
	}
	
	public override void init()
	{
		_mainB = GUIMain.Instance.getGUIComponentGroup("mainB");
		_btnZhengTao = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao");
		_btnZhengTao1 = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao1");
		_btnZhengTao2 = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao2");
		_btnZhengTao3 = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao3");
		
		// The group is looked up as zhengTaoChapterVScroll, which is the same name
		// onListItemPressed matches.
		_zhengTaoVScroll = GUIMain.Instance.getGUIComponentGroup("zhengTaoChapterVScroll");
		_btnSelectChapter = GUIMain.Instance.getGUIComponent(_zhengTaoVScroll, "btnSelectChapter");
		
		_zhengTaoStageButton = GUIMain.Instance.getGUIComponentGroup("zhengTaoStageButton");
		_btnStart = GUIMain.Instance.getGUIComponent(_zhengTaoStageButton, "btnStart");
	}
	
	public override void enterState(EnterStateParam param)
	{
		setTutorState((int)TutorState.ZHENG_TAO);
	}
	
	/// <summary>
	/// Handles presses on list items; only btnSelectChapter in the chapter list advances the step.
	/// </summary>
	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		
		if (groupName == "zhengTaoChapterVScroll")
		{
			if (compName == "btnSelectChapter")
			{
				nextTutorSubStep();
				return false;
			}
		}
		
		return true;
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		
		if (groupName == "mainB")
		{
			// Any of the three numbered ZhengTao buttons advances the step. btnZhengTao itself is
			// not matched, so a press on it is consumed.
			if (compName == "btnZhengTao1"
			|| compName == "btnZhengTao2"
			|| compName == "btnZhengTao3")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "zhengTaoStageButton")
		{
			if (compName == "btnStart")
			{
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_START_BATTLE_1, true);
				
				nextTutorSubStep();
				return false;
			}
		}
		
		return true;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		UnityEngine.Texture2D fingerTexture = component._texture2DList[9];
		UnityEngine.Texture2D msgTexture = component._texture2DList[10];
		
		if (_tutorState == (int)TutorState.ZHENG_TAO)
		{
			if (_tutorSubStep == 0)
			{
				drawMsgBox(component, msgTexture, 0);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 1)
			{
				UnityEngine.GUI.BeginGroup(_mainB._groupRect);
				// All four ZhengTao buttons are redrawn, but the finger is placed only on
				// btnZhengTao's rect.
				GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnZhengTao, 0);
				GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnZhengTao1, 0);
				GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnZhengTao2, 0);
				GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnZhengTao3, 0);
				drawBlinkTexture(_btnZhengTao._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 2)
			{
				drawMsgBox(component, msgTexture, 1);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 3)
			{
				UnityEngine.GUI.BeginGroup(_zhengTaoVScroll._groupRect);
				// Every component of row 0 of the chapter list is drawn, so the first chapter is
				// the one shown under the finger.
				for (int i = 0; i < _zhengTaoVScroll._guiComponentList.Length; i++)
				{
					GUIMain.Instance.drawGUIComponent(_zhengTaoVScroll, 0, _zhengTaoVScroll._guiComponentList[i], i);
				}
				
				// The finger rect moves up and left and grows, so (100, 50, 60, 20) becomes (92,
				// 42, 65, 25).
				UnityEngine.Rect rect = _btnSelectChapter._rect;
				rect.x -= 8;
				rect.y -= 8;
				rect.width += 5;
				rect.height += 5;
				drawBlinkTexture(rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 4)
			{
				drawMsgBox(component, msgTexture, 2);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 5)
			{
				UnityEngine.GUI.BeginGroup(_zhengTaoStageButton._groupRect);
				GUIMain.Instance.drawGUIComponent(_zhengTaoStageButton, 0, _btnStart, 0);
				
				// x and y shrink by 4 and 6 while width and height grow by 3 and 5. This is the
				// same adjustment the stage-start step uses elsewhere.
				UnityEngine.Rect rect = _btnStart._rect;
				rect.x -= 4;
				rect.y -= 6;
				rect.width += 3;
				rect.height += 5;
				drawBlinkTexture(rect, fingerTexture);
				
				UnityEngine.GUI.EndGroup();
			}
		}
		
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
		{
			// The dummy button covers the whole screen and is drawn only while one of the two
			// flags is set.
			drawDummyButton(_screenRect, string.Empty);
		}
		
		updatePending();
		
		return true;
	}
}
