/*
 * Runs the scripted tutorial lessons as a single GUI state handler. Each Update, when no lesson is
 * active and no popup is open, it picks the next unfinished lesson for whichever screen handler
 * exists, main screen first and otherwise end-of-stage, and calls startTutorMode. startTutorMode
 * checks that lesson's preconditions, attaches its state handler to this GameObject and freezes
 * the GUI except the "Tutor" group. finishedTutorMode records the lesson in
 * Inventory.mainInstance.tutorFlags and persists it by server command or local save. endTutorMode
 * then clears the active flag and unfreezes the GUI so the next lesson can be chosen.
 */
using UnityEngine;

public class GUITutorStateHandler : GUIStateHandler
{
	/// <summary>
	/// Set by the first Awake and cleared only by that same instance's OnDestroy.
	/// </summary>
	static GUITutorStateHandler _instance;

	/// <summary>
	/// Only GUI_START_BATTLE_1/2, GUI_UP_LEVEL_1/2, GUI_BU_ZHENG and GUI_COMPOUND have branches in
	/// startTutorMode and tutorFlagToTutorLesson; the other values reach their default branches.
	/// </summary>
	public enum TutorFlag
	{
		NONE = 0,
		GUI_START_BATTLE_1 = 16,
		GUI_UP_LEVEL_1 = 17,
        GUI_START_BATTLE_2 = 18,
        GUI_UP_LEVEL_2 = 19,
        GUI_BU_ZHENG = 20,
        GUI_COMPOUND = 21,
        BUY_ITEMMALL = 22,
        UP_LEVEL = 23,
        UP_QUALITY = 24,
        TAO_FA = 25,
    }
	TutorFlag _curTutorFlag = TutorFlag.NONE;


    /// <summary>
    /// Set at the start of startTutorMode and cleared only when a lesson actually starts, so an
    /// early return leaves it true, with _failTutorTime marking the attempt.
    /// </summary>
    bool _failTutor = false;
    float _failTutorTime;
    /// <summary>
    /// When false, Update returns before choosing a lesson or freezing the GUI.
    /// </summary>
    bool _enableTutor = true;
    public GUITutorStateHandler()
    { }

    void Awake()
	{
		// A second copy destroys its whole GameObject, not just this component, and leaves the
		// first registration in place.
		if(_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	void OnDestroy()
	{
		// Only the registered instance clears the static, so a destroyed duplicate does not unset
		// it.
		if(_instance == this)
		{
			_instance = null;
		}
	}

	public static GUITutorStateHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	void Update()
	{
        // Clears the failure mark while no more than 60 seconds of real time have passed since the
        // last attempt.
        if (_failTutor && _failTutorTime + 60 >= Time.realtimeSinceStartup)
            _failTutor = false;

        // Because && binds tighter than ||, this returns when an attempt is marked failed, the
        // tutor is disabled, neither the main nor the end-stage handler has a current state, or a
        // popup is showing.
        if (_failTutor || !_enableTutor ||
            (GUIMainEventHandler.Instance == null || GUIMainEventHandler.Instance.CurStateHandler == null) &&
            (GUIEndStageEventHandler.Instance == null || GUIEndStageEventHandler.Instance.CurStateHandler == null) ||
            GUIPopupStateHandler.Instance != null && GUIPopupStateHandler.Instance.hasPopup())
			return;

		// Lessons are tried in a fixed order, and the first unfinished one wins. A later lesson is
		// not tried while an earlier one is unfinished, even if the earlier one's preconditions
		// fail. In that case startTutorMode returns without switching, and the same lesson is
		// tried again on a later frame.
		if (!inTutorMode())
		{
			if(GUIMainEventHandler.Instance != null)
			{
				if(_curTutorFlag != TutorFlag.GUI_START_BATTLE_1 && !isTutorFinished(TutorFlag.GUI_START_BATTLE_1))
				{
					startTutorMode(TutorFlag.GUI_START_BATTLE_1);
				}
                else if (_curTutorFlag != TutorFlag.GUI_START_BATTLE_2 && !isTutorFinished(TutorFlag.GUI_START_BATTLE_2))
                {
                    startTutorMode(TutorFlag.GUI_START_BATTLE_2);
                }
                else if (_curTutorFlag != TutorFlag.GUI_BU_ZHENG && !isTutorFinished(TutorFlag.GUI_BU_ZHENG))
                {
                    startTutorMode(TutorFlag.GUI_BU_ZHENG);
                }
                else if (_curTutorFlag != TutorFlag.GUI_COMPOUND && !isTutorFinished(TutorFlag.GUI_COMPOUND))
                {
                    startTutorMode(TutorFlag.GUI_COMPOUND);
                }
            }
			else if(GUIEndStageEventHandler.Instance != null)
			{
                if (_curTutorFlag != TutorFlag.GUI_UP_LEVEL_1 && !isTutorFinished(TutorFlag.GUI_UP_LEVEL_1) &&
                GUIEndStageEventHandler.Instance != null && GUIEndStageEventHandler.Instance.CurStateHandler is GUIEndStageStateHandler)
				{
					startTutorMode(TutorFlag.GUI_UP_LEVEL_1);
				}
                else if(_curTutorFlag != TutorFlag.GUI_UP_LEVEL_2 && !isTutorFinished(TutorFlag.GUI_UP_LEVEL_2) &&
                GUIEndStageEventHandler.Instance != null && GUIEndStageEventHandler.Instance.CurStateHandler is GUIEndStageStateHandler)
                {
                    startTutorMode(TutorFlag.GUI_UP_LEVEL_2);
                }
			}
		}
		
		// While a lesson runs, this re-freezes the GUI if anything unfroze it, keeping the "Tutor"
		// group interactive.
		if(_curTutorFlag != TutorFlag.NONE)
		{
			if(!GUIMain.Instance._freezeGUI)
			{
				GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
				GUIMain.Instance.setFreezeGUI(true);
			}
		}
	}

	/// <summary>
	/// Flags without a lesson mapping fall back to the GUI_START_BATTLE_1 entry through
	/// tutorFlagToTutorLesson.
	/// </summary>
	public bool isTutorFinished(TutorFlag tutorFlag)
	{
		return Inventory.mainInstance.tutorFlags[(int)tutorFlagToTutorLesson(tutorFlag)];
	}

	public override void init()
	{
	}
	
	public override string getName()
	{
		return "Tutor";
	}
	
	/// <summary>
	/// Returns true when the component was drawn here; false lets the caller draw it normally.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup,
		                                          int listItemIndex,
		                                          GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect innerRect = component._rect;
		if (groupName == "tutorBg")
		{
			if(componentName == "bg")
			{
				// The background is drawn outside the current group so it is not clipped to
				// innerRect. The identity matrix makes Screen.width and Screen.height cover the
				// full screen in pixels regardless of GUI scaling.
				GUI.EndGroup();

				Matrix4x4 oldMatrix = GUI.matrix;
				GUI.matrix = Matrix4x4.identity;

				Rect fullRect = innerRect;
				fullRect.x = fullRect.y = 0f;
				fullRect.width = Screen.width;
				fullRect.height = Screen.height;
				
				GUI.DrawTexture(fullRect,component._texture2DList[0]);

				// The matrix is restored and the group reopened with innerRect so the caller's
				// matching EndGroup still pairs up.
				GUI.matrix = oldMatrix;

				GUI.BeginGroup(innerRect);
                return true;
			}
		}
        else if (groupName == "tutorTips")
        {
            if (componentName == "drawTool")
            {
                base.onDummyDrawComponent(componentGroup, listItemIndex, component);
                return true;
            }
        }
		return false;
	}

	public void startTutorMode(TutorFlag tutorFlag)
	{
        // The attempt is marked failed up front. Every early return below leaves it that way, and
        // only a case that starts its lesson reaches the reset after the switch.
        _failTutorTime = Time.realtimeSinceStartup;
        _failTutor = true;
        GUIStateHandler start = null;
        switch (tutorFlag)
        {
            case TutorFlag.GUI_START_BATTLE_1:
                if (GUIMainEventHandler.Instance == null)
                    return;
                // The lesson runs over GUIMainStateHandler, so if another state is showing, one is
                // attached to this GameObject and switched in first.
                if (!(GUIMainEventHandler.Instance.CurStateHandler is GUIMainStateHandler))
                {
                    start = attachComponentTo<GUIMainStateHandler>(this.gameObject);
                    GUIMainEventHandler.Instance.updateState(start);
                }
                start = attachComponentTo<GUITutorStartBattleStateHandler>(this.gameObject);
                updateState(start);
                break;

            case TutorFlag.GUI_START_BATTLE_2:
                if (GUIMainEventHandler.Instance == null)
                    return;
                start = attachComponentTo<GUITutorStartBattle2StateHandler>(this.gameObject);
                updateState(start);
                break;

            case TutorFlag.GUI_UP_LEVEL_1:
                if (GUIEndStageEventHandler.Instance == null)
                    return;
                if (!(GUIEndStageEventHandler.Instance.CurStateHandler is GUIEndStageStateHandler))
                {
                    start = attachComponentTo<GUIEndStageStateHandler>(this.gameObject);
                    GUIEndStageEventHandler.Instance.updateState(start);
                }
                start = attachComponentTo<GUITutorUpLevel1StateHandler>(this.gameObject);
                updateState(start);
                break;

            case TutorFlag.GUI_UP_LEVEL_2:
                if (GUIEndStageEventHandler.Instance == null)
                    return;
                // This lesson also requires stage progress entry 402 to exist with at least one
                // play.
                StageProgress sp = Inventory.mainInstance.getStageProcess(402);
                if (sp == null || sp.playCount <= 0)
                    return;
                if (!(GUIEndStageEventHandler.Instance.CurStateHandler is GUIEndStageStateHandler))
                {
                    start = attachComponentTo<GUIEndStageStateHandler>(this.gameObject);
                    GUIEndStageEventHandler.Instance.updateState(start);
                }
                start = attachComponentTo<GUITutorUpLevel2StateHandler>(this.gameObject);
                updateState(start);
                break;

            case TutorFlag.GUI_COMPOUND:
                if (GUIMainEventHandler.Instance == null)
                    return;
                // Needs a single inventory entry with itemId 4205 holding at least 10; quantities
                // spread across entries are not added together.
                bool bFind = false;
                foreach (InvItemData itemData in Inventory.mainInstance.invItemDataArray)
                {
                    if (itemData.itemInfo.itemId != 4205)
                        continue;
                    if (itemData.qty >= 10)
                    {
                        bFind = true;
                        break;
                    }
                }
                if (!bFind)
                    return;
                start = attachComponentTo<GUITutorCompoundStateHandler>(this.gameObject);
                updateState(start);
                break;

            case TutorFlag.GUI_BU_ZHENG:
                if (GUIMainEventHandler.Instance == null)
                    return;
                StageProgress stageProgress = Inventory.mainInstance.getStageProcess(402);
                if (stageProgress == null || stageProgress.playCount <= 0)
                    return;
                // Needs at least one character with charInfoId 1004 for which isBattleCharUniqueId
                // reports false.
                bool find = false;
                foreach (CharAttrib ca in Inventory.mainInstance.charAttribArray)
                {
                    if (ca.charInfo.charInfoId != 1004)
                        continue;
                    if (Inventory.mainInstance.isBattleCharUniqueId(ca.charUniqueId))
                        continue;
                    find = true;
                    break;
                }
                if (!find)
                    return;
                start = attachComponentTo<GUITutorBuZhengStateHandler>(this.gameObject);
                updateState(start);
                break;

            // Unmapped flags such as TAO_FA log and return with _failTutor still set.
            default:
                Debug.Log("unhandle tutor flag");
                return;
        }
        // Only now is the lesson current, so Update stops choosing and keeps the GUI frozen.
        _failTutor = false;
        _curTutorFlag = tutorFlag;
		GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
		GUIMain.Instance.setFreezeGUI(true);
	}

	/// <summary>
	/// Maps the six handled flags to their Inventory lessons. Any other flag is logged and treated
	/// as GUI_START_BATTLE_1, so marking or reading it affects that lesson's entry.
	/// </summary>
	public Inventory.TutorLesson tutorFlagToTutorLesson(TutorFlag tutorFlag)
	{
		switch(tutorFlag)
		{
		case TutorFlag.GUI_START_BATTLE_1: return Inventory.TutorLesson.GUI_START_BATTLE_1;
		case TutorFlag.GUI_UP_LEVEL_1: return Inventory.TutorLesson.GUI_UP_LEVEL_1;
            case TutorFlag.GUI_START_BATTLE_2: return Inventory.TutorLesson.GUI_START_BATTLE_2;
            case TutorFlag.GUI_UP_LEVEL_2: return Inventory.TutorLesson.GUI_UP_LEVEL_2;
            case TutorFlag.GUI_COMPOUND: return Inventory.TutorLesson.GUI_COMPOUND;
            case TutorFlag.GUI_BU_ZHENG: return Inventory.TutorLesson.GUI_BU_ZHENG;
		}
		Debug.Log("unhandle finishedTutorMode: " + tutorFlag);
		return Inventory.TutorLesson.GUI_START_BATTLE_1;
	}

	public void finishedTutorMode(TutorFlag tutorFlag, bool endTutor = true)
	{
		Inventory.TutorLesson tutorLesson = tutorFlagToTutorLesson(tutorFlag);

		// The local flag is set before persisting, so isTutorFinished reports true at once in both
		// online and offline modes.
		Inventory.mainInstance.tutorFlags[(int)tutorLesson] = true;
		
		if(GameConfig.OnlineMode)
		{
			GameSetTutorFlagCmd setTutorFlagCmd = new GameSetTutorFlagCmd();
			setTutorFlagCmd._tutorLesson = tutorLesson;
			GameConnectionEvent.Instance.excuteCmd(setTutorFlagCmd);
		}
		else
		{
			Inventory.mainInstance.saveGame();
		}
		
		// Passing false records the lesson but keeps the current lesson handler and the GUI freeze
		// in place.
		if(endTutor)
		{
			endTutorMode();
		}
	}

	public void endTutorMode()
	{
		// Clearing the flag first means the next Update no longer re-freezes the GUI and may start
		// the next unfinished lesson.
		_curTutorFlag = TutorFlag.NONE;
		if(_curStateHandler != null)
		{
			_curStateHandler.leaveState();
			_curStateHandler = null;
		}
		GUIMain.Instance._freezeGUI = false;
	}

	public bool inTutorMode()
	{
		return _curTutorFlag != TutorFlag.NONE;
	}

}
