/// <summary>
/// Guides the player through a fixed sequence on the formation screens. It shows message boxes,
/// then a blinking finger over one button at a time: btnBuZheng in the menu, a head icon,
/// btnChangeChar, an equip button in cangKuScrollList, btnMain, then btnQuickBattle. init looks up
/// the groups and components once. onDummyDrawComponent picks what to draw each frame from
/// _tutorState and _tutorSubStep, and onButtonPressed advances _tutorSubStep when a listed button
/// is pressed and lets that press through. In online mode the equip step advances only from
/// charEquipItemResult, and _waitServerResult is shared between the press handler and the result
/// callbacks.
/// </summary>
public class GUITutorBuZhengStateHandler : GUITutorBaseHandler
{
	private GUIMain.GUIComponentGroup _buZhengHeadIcon;
	private GUIMain.GUIComponentGroup _buZhengRadB;
	private GUIMain.GUIComponentGroup _cangKuScrollList;
	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponentGroup _mainB;
	
	private GUIMain.GUIComponent _headIcon2;
	private GUIMain.GUIComponent _btnChangeChar;
	private GUIMain.GUIComponent _btnEquip;
	private GUIMain.GUIComponent _btnBuZheng;
	private GUIMain.GUIComponent _btnMain;
	private GUIMain.GUIComponent _btnQuickBattle;
	
	/// <summary>
	/// Set when an online equip press is let through, so a second press before the server answers
	/// is not let through again; cleared by the result callbacks.
	/// </summary>
	private bool _waitServerResult;
	
	public enum TutorState
	{
		EQUIP = 0
	}
	
	public override string getName()
	{
		return "TutorBuZhengState";
	}
	
	public override void init()
	{
		// Groups and components are looked up by name once here, and the draw and press methods
		// read these fields, so init has to run before either of them.
		_buZhengHeadIcon = GUIMain.Instance.getGUIComponentGroup("buZhengHeadIcon");
		_headIcon2 = GUIMain.Instance.getGUIComponent(_buZhengHeadIcon, "btnHeadIcon2");
		
		_buZhengRadB = GUIMain.Instance.getGUIComponentGroup("buZhengRadB");
		_btnChangeChar = GUIMain.Instance.getGUIComponent(_buZhengRadB, "btnChangeChar");
		
		_cangKuScrollList = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
		_btnEquip = GUIMain.Instance.getGUIComponent(_cangKuScrollList, "btnEquip");
		
		_menu = GUIMain.Instance.getGUIComponentGroup("menu");
		_btnMain = GUIMain.Instance.getGUIComponent(_menu, "btnMain");
		_btnBuZheng = GUIMain.Instance.getGUIComponent(_menu, "btnBuZheng");
		
		_mainB = GUIMain.Instance.getGUIComponentGroup("mainB");
		_btnQuickBattle = GUIMain.Instance.getGUIComponent(_mainB, "btnQuickBattle");
	}
	
	public override void enterState(EnterStateParam param)
	{
		// The tutorial starts at EQUIP and finishedTutorMode is called at once with false. It is
		// called with true only from the btnQuickBattle press, or when no matching character is
		// found at step 5 or 6.
		setTutorState((int)TutorState.EQUIP);
		GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_BU_ZHENG, false);
	}
	
	public override void leaveState()
	{
	}
	
	/// <summary>
	/// Returning true consumes the press for the tutorial; returning false lets the normal handler
	/// process it.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		
		if (groupName == "buZhengHeadIcon")
		{
			if (compName == "btnHeadIcon2")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "buZhengRadB")
		{
			if (compName == "btnChangeChar")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "menu")
		{
			if (compName == "btnMain")
			{
				nextTutorSubStep();
				return false;
			}
			else if (compName == "btnBuZheng")
			{
				nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "cangKuScrollList")
		{
			if (compName == "btnEquip")
			{
				// Offline the equip press advances the step here; online the press goes to the
				// normal handler and the step advances on the server result.
				if (!GameConfig.OnlineMode)
				{
					nextTutorSubStep();
					return false;
				}
				else
				{
					// While a server result is pending, further presses are kept from the normal
					// handler by the final return true.
					if (!_waitServerResult)
					{
						_waitServerResult = true;
						return false;
					}
				}
			}
		}
		else if (groupName == "mainB")
		{
			if (compName == "btnQuickBattle")
			{
				// Pressing quick battle ends this tutorial with true and still lets the press
				// reach the normal handler.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_BU_ZHENG, true);
				return false;
			}
		}
		
		// Presses on any other group, or on an unlisted component of a listed group, are consumed
		// here, so only the listed buttons reach the normal handler.
		return true;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Texture slots 9 and 10 of the component supply the finger and message images used by
		// every step.
		UnityEngine.Texture2D fingerTexture = component._texture2DList[9];
		UnityEngine.Texture2D msgTexture = component._texture2DList[10];
		
		if (_tutorState == (int)TutorState.EQUIP)
		{
			if (_tutorSubStep == 0)
			{
				drawMsgBox(component, msgTexture, 9);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 1)
			{
				// Each highlight opens the owning group's rect so the component's _rect, which is
				// relative to that group, lands in place. Every BeginGroup is paired with an
				// EndGroup; leaving one out would unbalance the GUI group stack.
				UnityEngine.GUI.BeginGroup(_menu._groupRect);
				GUIMain.Instance.drawGUIComponent(_menu, 0, _btnBuZheng, 0);
				drawBlinkTexture(_btnBuZheng._rect, fingerTexture);
				
				UnityEngine.Rect rect = _btnBuZheng._rect;
				rect.height -= 1;
				drawBlinkTexture(rect, fingerTexture);
				
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 2)
			{
				UnityEngine.GUI.BeginGroup(_buZhengHeadIcon._groupRect);
				GUIMain.Instance.drawGUIComponent(_buZhengHeadIcon, 0, _headIcon2, 0);
				drawBlinkTexture(_headIcon2._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 3)
			{
				UnityEngine.GUI.BeginGroup(_buZhengRadB._groupRect);
				GUIMain.Instance.drawGUIComponent(_buZhengRadB, 0, _btnChangeChar, 0);
				drawBlinkTexture(_btnChangeChar._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 4)
			{
				drawMsgBox(component, msgTexture, 10);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 5
				|| _tutorSubStep == 6)
			{
				// Steps 5 and 6 share this code. Step 5 scrolls the list once and then switches to
				// 6, so later frames redraw without scrolling again.
				GUICangKuStateHandler handler = attachComponentTo<GUICangKuStateHandler>(this.gameObject);
				if (handler != null)
				{
					// findCharNotEquipIndex is asked with the id 1004. A result of -1 means none
					// was found, and the else branch then ends the tutorial with true.
					int charIndex = handler.findCharNotEquipIndex(1004);
					if (charIndex != -1)
					{
						// Items are laid out two per row. For charIndex 5, x = 1 and y = 2, so the
						// finger moves right by one _item2DeltaX and down by two _nextItemDeltaY.
						int x = charIndex % 2;
						int y = charIndex / 2;
						
						if (_tutorSubStep == 5)
							handler.scrollPos(y);
						
						_tutorSubStep = 6;
						
						UnityEngine.GUI.BeginGroup(_cangKuScrollList._groupRect);
						
						// tutorDrawComponent gets charIndex before the row's components are drawn
						// and -1 after, so the handler's tutorial setting holds only for this
						// draw.
						handler.tutorDrawComponent(charIndex);
						for (int i = 0; i < _cangKuScrollList._guiComponentList.Length; i++)
						{
							GUIMain.Instance.drawGUIComponent(_cangKuScrollList, y, _cangKuScrollList._guiComponentList[i], i);
						}
						handler.tutorDrawComponent(-1);
						
						UnityEngine.Rect btnRect = _btnEquip._rect;
						btnRect.x += x * handler._item2DeltaX;
						btnRect.y += y * _cangKuScrollList._listItemDetail._nextItemDeltaY;
						drawBlinkTexture(btnRect, fingerTexture);
						
						UnityEngine.GUI.EndGroup();
					}
					else
					{
						GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.GUI_BU_ZHENG, true);
					}
				}
			}
			else if (_tutorSubStep == 7)
			{
				drawMsgBox(component, msgTexture, 12);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 8)
			{
				UnityEngine.GUI.BeginGroup(_menu._groupRect);
				GUIMain.Instance.drawGUIComponent(_menu, 0, _btnMain, 0);
				drawBlinkTexture(_btnMain._rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
			else if (_tutorSubStep == 9)
			{
				drawMsgBox(component, msgTexture, 14);
				waitTimeNextSubStep();
			}
			else if (_tutorSubStep == 10)
			{
				UnityEngine.GUI.BeginGroup(_mainB._groupRect);
				GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnQuickBattle, 0);
				
				// The quick battle finger rect is trimmed, so (100, 50, 80, 40) becomes (100, 48,
				// 74, 35).
				UnityEngine.Rect rect = _btnQuickBattle._rect;
				rect.y -= 2;
				rect.width -= 6;
				rect.height -= 5;
				drawBlinkTexture(rect, fingerTexture);
				UnityEngine.GUI.EndGroup();
			}
		}

		// When either dummy-button flag is set, a button with no text is drawn over the whole
		// _screenRect.
		if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
		{
			drawDummyButton(_screenRect, string.Empty);
		}
		
		// updatePending runs on every frame after the step drawing, whatever the current step is.
		updatePending();
		
		return true;
	}
	
	private void charEquipItemResult(bool result)
	{
		// The flag is cleared on any result, so a failed equip lets the next press through again.
		// Only a successful result advances the step.
		_waitServerResult = false;
		if (result)
			nextTutorSubStep();
	}
	
	private void equipCharResult(bool result, string charUID1, string charUID2, string charUID3)
	{
		// This result only clears the pending flag and never advances the step.
		_waitServerResult = false;
	}
	
	private void setBattleItemResult(bool result)
	{
	}
}
