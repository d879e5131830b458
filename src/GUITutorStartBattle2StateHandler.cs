/// <summary>
/// Runs the second start-battle tutorial. On step 0 it switches to GUIZhengTaoStageStateHandler
/// with the string parameter "PreStage" if that state is not current, and otherwise shows a
/// message. On step 1 it highlights btnStart. Pressing btnStart ends the tutorial with true,
/// advances the step and lets the press through; any other press is consumed.
/// </summary>
public class GUITutorStartBattle2StateHandler : GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _zhengTaoStageButton;
	private GUIMain.GUIComponent _btnStart;
	
	public enum TutorState
	{
		ZHENG_TAO = 0
	}
	
	public override string getName()
	{
		return "TutorStartBattle2";
	}
	
	public override void init()
	{
		_zhengTaoStageButton = GUIMain.Instance.getGUIComponentGroup("zhengTaoStageButton");
		_btnStart = GUIMain.Instance.getGUIComponent(_zhengTaoStageButton, "btnStart");
	}
	
	public override void enterState(EnterStateParam param)
	{
		setTutorState((int)TutorState.ZHENG_TAO);
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		
		if (groupName == "zhengTaoStageButton")
		{
			if (compName == "btnStart")
			{
				// finishedTutorMode is called before nextTutorSubStep, so the tutorial is marked
				// finished in the same press that advances the step.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_START_BATTLE_2, true);
				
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
				if (!(GUIMainEventHandler.Instance.CurStateHandler is GUIZhengTaoStageStateHandler))
				{
					GUIStateHandler handler = attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
					// The stage state is entered with _stringParam set to "PreStage". The message
					// box is drawn only on frames where that state is already current.
					EnterStateStringParam param = new EnterStateStringParam();
					param._stringParam = "PreStage";
					GUIMainEventHandler.Instance.updateState(handler, param);
				}
				else
				{
					drawMsgBox(component, msgTexture, 17);
					waitTimeNextSubStep();
				}
			}
			else if (_tutorSubStep == 1)
			{
				UnityEngine.GUI.BeginGroup(_zhengTaoStageButton._groupRect);
				GUIMain.Instance.drawGUIComponent(_zhengTaoStageButton, 0, _btnStart, 0);
				
				// The finger rect grows around the button, so (100, 50, 80, 30) becomes (96, 44,
				// 83, 35).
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
			drawDummyButton(_screenRect, string.Empty);
		}
		
		updatePending();
		
		return true;
	}
}
