/*
 * Drives a step-by-step tutorial overlay as a Unity component. It tracks a state number and a
 * sub-step number, each with the real time it began, and both advance only through pending values
 * that updatePending applies, so requests made while drawing take effect later. The wait helpers
 * first arm an invisible dummy button and later force the advance themselves. The drawing helpers
 * render tips, a nine-sliced message box with a character picture, and a texture that blinks on a
 * real-time schedule kept by Update.
 */
using UnityEngine;

public class GUITutorBaseHandler : GUIStateHandler {
	protected const int PENDING_STATE_NONE = -1;
	protected const int PENDING_SUB_STEP_NONE = -1;
	protected const float MAX_WAIT_TIME = 10f;
	protected const float DRAW_BLINK_TEXTURE_INTERVAL = 0.4f;
	protected Rect _screenRect = new Rect(0, 0, 960, 640);
	
	protected int _tutorState;
	protected float _tutorStateStartTime;
	protected int _tutorSubStep;
	protected float _tutorSubStepStartTime;
	protected int _pendingTutorState = PENDING_STATE_NONE;
	protected int _pendingTutorSubStep = PENDING_SUB_STEP_NONE;
	protected float _maxWaitTime = MAX_WAIT_TIME;
	protected float _minWaitTime;
	protected float _nextDrawBlinkTextureTime;
	protected float _drawBlinkTextureInterval = DRAW_BLINK_TEXTURE_INTERVAL;
	protected bool _drawBlink;
	
	protected bool _enableDummyButtonNextState;
	protected bool _enableDummyButtonNextSubStep;
	
	public override string getName () {
		return "TutorBase";
	}
	
	public override void leaveState () {
		Destroy(this);
	}
	
	void Update () {
		updateBlinkTime();
	}
	
	/// <summary>
	/// Blink cycle: drawBlinkTexture shows the texture once the clock reaches
	/// _nextDrawBlinkTextureTime and sets _drawBlink. A second after that time, this clears the
	/// flag and schedules the next showing one interval later. For example, with next at 5.0 the
	/// texture is visible from 5.0, hidden at 6.0 and visible again from 6.4.
	/// </summary>
	public void updateBlinkTime () {
		if (_drawBlink == true) {
			if (Time.realtimeSinceStartup >= _nextDrawBlinkTextureTime+1) {
				_drawBlink = false;
				_nextDrawBlinkTextureTime = Time.realtimeSinceStartup + _drawBlinkTextureInterval;
			}
		}
	}
	
	/// <summary>
	/// Only records the target, so calling it twice before updatePending still moves forward by
	/// one, because both calls read the unchanged _tutorState.
	/// </summary>
	public void nextTutorState () {
		_pendingTutorState = _tutorState + 1;
	}
	
	/// <summary>
	/// Entering a state also restarts at sub-step 0, which clears any pending sub-step and disarms
	/// both dummy-button flags.
	/// </summary>
	public void setTutorState (int tutorState) {
		_pendingTutorState = PENDING_STATE_NONE;
		
		_tutorState = tutorState;
		_tutorStateStartTime = Time.realtimeSinceStartup;				
		_enableDummyButtonNextState = false;
		_enableDummyButtonNextSubStep = false;
		
		setTutorSubStep(0);
	}
	
	public void nextTutorSubStep () {
		_pendingTutorSubStep = _tutorSubStep + 1;
	}
	
	public void setTutorSubStep (int step) {
		_pendingTutorSubStep = PENDING_SUB_STEP_NONE;

		_tutorSubStep = step;
		_tutorSubStepStartTime = Time.realtimeSinceStartup;
		_enableDummyButtonNextState = false;
		_enableDummyButtonNextSubStep = false;
	}
	
	/// <summary>
	/// The state is applied first, and because setTutorState clears the pending sub-step, a
	/// sub-step request is dropped whenever a state change is applied in the same call.
	/// </summary>
	public void updatePending () {
		if (_pendingTutorState != PENDING_STATE_NONE) {
			setTutorState(_pendingTutorState);
			_pendingTutorState = PENDING_STATE_NONE;
		}
		
		if (_pendingTutorSubStep != PENDING_SUB_STEP_NONE) {
			setTutorSubStep(_pendingTutorSubStep);
			_pendingTutorSubStep = PENDING_SUB_STEP_NONE;
		}
	}
	
	/// <summary>
	/// A click advances the state if that flag is armed, otherwise the sub-step; it does nothing
	/// until a wait helper arms a flag.
	/// </summary>
	public void drawDummyButton (Rect drawRect, string buttonId = "") {
		GUIStyle style = GUIMain.Instance.getGUIStyle();
		style.normal.background = null;
		style.active.background = null;
		if (GUI.Button(drawRect, string.Empty, style) == true) {
			if (_enableDummyButtonNextState == true) {
				nextTutorState();
			} else if (_enableDummyButtonNextSubStep == true) {
				nextTutorSubStep();
			}
		}
	}
	
	/// <summary>
	/// With _minWaitTime 0 and _maxWaitTime 10, click-through is armed right after the sub-step
	/// starts, and the sub-step advances by itself once 10 s have passed.
	/// </summary>
	public void waitTimeNextSubStep () {
		if (Time.realtimeSinceStartup > _tutorSubStepStartTime + _minWaitTime) {
			_enableDummyButtonNextSubStep = true;
		}
		if (Time.realtimeSinceStartup > _tutorSubStepStartTime + _maxWaitTime) {
			nextTutorSubStep();
		}		
	}

	public void waitTimeNextState () {
		// Both limits are measured from the start of the current sub-step, not of the state.
		if (Time.realtimeSinceStartup > _tutorSubStepStartTime + _minWaitTime) {
			_enableDummyButtonNextState = true;
		}
		if (Time.realtimeSinceStartup > _tutorSubStepStartTime + _maxWaitTime) {
			nextTutorState();
		}
	}
	
	public void drawTips (Rect drawRect, string tips, Texture2D bg) {
		// The label style is a static shared with other drawing code, so its colour is restored
		// after drawing white text.
		Color oldColor = GUIMain._upperLeftLabel.normal.textColor;
		GUIMain._upperLeftLabel.normal.textColor = Color.white;
		GUIMain.Instance.drawScaleTexture(drawRect, bg);
		GUI.Label(drawRect, tips, GUIMain._upperLeftLabel);
		GUIMain._upperLeftLabel.normal.textColor = oldColor;
	}
	
	public void drawBlinkTexture (Rect drawRect, Texture2D texture) {
		if (Time.realtimeSinceStartup >= _nextDrawBlinkTextureTime) {
			GUIMain.Instance.drawScaleTexture(drawRect, texture);
			_drawBlink = true;
		}		
	}
	
	public void drawMsgBox (GUIMain.GUIComponent component, Texture2D charTexture, int tipsIndex) {
		Rect rect = new Rect(200, 80, 420, 300);
		GUIMain.Instance.drawTexture9(rect, component._texture2DList);
			
		// The text is inset 40 units from the box's top-left corner, and the character picture is
		// drawn at its own pixel size at (600, 30).
		rect.x += 40; rect.y += 40;
		GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, tipsIndex), GUIMain._upperLeftLabel);
	
		rect = new Rect(600, 30, charTexture.width, charTexture.height);
		GUI.DrawTexture(rect, charTexture);		
	}
}
