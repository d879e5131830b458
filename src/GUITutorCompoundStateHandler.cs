/// <summary>
/// Guides the player from the main screen to the compound list. It switches to GUIMainStateHandler
/// if needed and shows a message, then highlights btnQiangFa, btnCompound and the collect button of
/// one compound list item in turn. onDummyDrawComponent chooses what to draw from _tutorSubStep
/// each frame. onButtonPressed advances the sub-step when one of those three buttons is pressed and
/// lets that press through, consuming any other. Steps 3 and 6 need no press: step 3 sets up the
/// compound handler and moves to 4, and step 6 ends the tutorial.
/// </summary>
public class GUITutorCompoundStateHandler : GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponent _btnQiangFa;
	private GUIMain.GUIComponentGroup _qiangFaChoice;
	private GUIMain.GUIComponent _btnCompound;
	private GUIMain.GUIComponentGroup _compoundScroll;
	private GUIMain.GUIComponent _btnCollect;
	
	public enum TutorState
	{
		COMPOUND_ITEM = 0
	}
	
	public override string getName()
	{
		return "TutorCompoundState";
	}
	
	public override void init()
	{
		_menu = GUIMain.Instance.getGUIComponentGroup("menu");
		_btnQiangFa = GUIMain.Instance.getGUIComponent(_menu, "btnQiangFa");
		
		_qiangFaChoice = GUIMain.Instance.getGUIComponentGroup("qiangFaChoice");
		_btnCompound = GUIMain.Instance.getGUIComponent(_qiangFaChoice, "btnCompound");
		
		_compoundScroll = GUIMain.Instance.getGUIComponentGroup("compoundScroll");
		_btnCollect = GUIMain.Instance.getGUIComponent(_compoundScroll, "collect");
	}
	
	public override void enterState(EnterStateParam param)
	{
		setTutorState((int)TutorState.COMPOUND_ITEM);
	}
	
	public override void leaveState()
	{
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		
		if (groupName == "menu")
		{
			if (compName == "btnQiangFa")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "qiangFaChoice")
		{
			if (compName == "btnCompound")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "compoundScroll")
		{
			if (compName == "collect")
			{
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
		
		if (_tutorState == (int)TutorState.COMPOUND_ITEM)
		{
			if (_tutorSubStep == 0)
			{
				// While the main state is not current, step 0 only requests the switch. The
				// message box is drawn on a later frame, once the main state is current.
				if (!(GUIMainEventHandler.Instance.CurStateHandler is GUIMainStateHandler))
				{
					GUIStateHandler handler = attachComponentTo<GUIMainStateHandler>(gameObject);
					GUIMainEventHandler.Instance.updateState(handler, null);
				}
				else
				{
					drawMsgBox(component, msgTexture, 15);
					waitTimeNextSubStep();
				}
			}
			else if (_tutorSubStep == 1)
			{
				UnityEngine.GUI.BeginGroup(_menu._groupRect);
				GUIMain.Instance.drawGUIComponent(_menu, 0, _btnQiangFa, 0);
				drawBlinkTexture(_btnQiangFa._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 2)
			{
				UnityEngine.GUI.BeginGroup(_qiangFaChoice._groupRect);
				GUIMain.Instance.drawGUIComponent(_qiangFaChoice, 0, _btnCompound, 0);
				drawBlinkTexture(_btnCompound._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 3)
			{
				GUICompoundStateHandler handler = attachComponentTo<GUICompoundStateHandler>(this.gameObject);
				// setTutorMode receives 4205 and the step jumps straight to 4, so this setup runs
				// for a single frame.
				handler.setTutorMode(4205);
				setTutorSubStep(4);
			}
			else if (_tutorSubStep == 4)
			{
				GUICompoundStateHandler handler = attachComponentTo<GUICompoundStateHandler>(this.gameObject);
				// When getTutorDrawIndex returns -1, nothing is drawn and the step stays at 4.
				int drawIndex = handler.getTutorDrawIndex(4205);
				if (drawIndex != -1)
				{
					UnityEngine.GUI.BeginGroup(_compoundScroll._groupRect);
					
					// The draw index is set only around this row's draw and is reset to -1
					// afterwards.
					handler.setTutorDrawIndex(drawIndex);
					for (int i = 0; i < _compoundScroll._guiComponentList.Length; i++)
					{
						GUIMain.Instance.drawGUIComponent(_compoundScroll, drawIndex, _compoundScroll._guiComponentList[i], i);
					}
					handler.setTutorDrawIndex(-1);
					
					UnityEngine.Rect btnRect = _btnCollect._rect;
					// The list runs horizontally. A drawIndex of 2 shifts the finger right by
					// twice _nextItemDeltaX and leaves y unchanged.
					btnRect.x += drawIndex * _compoundScroll._listItemDetail._nextItemDeltaX;
					drawBlinkTexture(btnRect, fingerTexture);
					
					UnityEngine.GUI.EndGroup();
				}
			}
			else if (_tutorSubStep == 5)
			{
				drawMsgBox(component, msgTexture, 16);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 6)
			{
				// Step 6 follows the step 5 message and ends the tutorial with true.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_COMPOUND, true);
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
