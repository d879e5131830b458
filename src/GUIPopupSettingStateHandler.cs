/*
 * Runs the settings popup's GUI: it shows one of four layout groups, turns button presses into
 * sound settings, info popups or actions, and handles the popups it opens. display must run before
 * any press, because it looks up the group and the four sound toggle buttons that syncToggleButton
 * later reads. Each sound change goes to GameConfig, is saved to PlayerPrefs, and is shown on the
 * buttons by syncToggleButton. Music changes also go to whichever main or start page event handler
 * exists at that moment.
 */
using System;
using UnityEngine;

public class GUIPopupSettingStateHandler : GUIStateHandler, PopupHandler
{
	
	/// <summary>
	/// Single live instance: Awake keeps the first one and destroys the GameObject of any later
	/// one, and OnDestroy clears it only when the instance being destroyed is the stored one.
	/// </summary>
	private static GUIPopupSettingStateHandler _instance;

	/// <summary>
	/// The group picked for the current mode; button lookups are done in this group.
	/// </summary>
	private GUIMain.GUIComponentGroup _popupSettingGroup ;

	private GUIMain.GUIComponentGroup _popupSettingAllGroup ;

	private GUIMain.GUIComponentGroup _popupSettingNormalGroup ;

	private GUIMain.GUIComponentGroup _popupSettingSoundOnlyGroup ;
	
	private GUIMain.GUIComponentGroup _popupSettingIOSGroup ;
	
	private GUIMain.GUIComponent _btnOpenBGMusic ;

	private GUIMain.GUIComponent _btnCloseBGMusic ;

	private GUIMain.GUIComponent _btnOpenSoundEffect ;

	private GUIMain.GUIComponent _btnCloseSoundEffect ;

	/// <summary>
	/// Layout mode from the last display call; it decides which of the four groups is visible.
	/// </summary>
	private Mode _mode ;

	private void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
		}
	}
	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}

	}

	public static GUIPopupSettingStateHandler Instance
	{
		get { return _instance; }
	}

	public override void init ()
	{
	}

	public override string getName ()
	{
		return "PopupSetting";
	}

	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		String groupName = componentGroup._groupName;
		string componentName = component._name;
		
		// Presses from all four layout groups are handled the same way; any other group, or an
		// unknown button name, falls through and returns false.
		if ( groupName == "popupSettingAll" || groupName == "popupSettingNormal" || groupName == "popupSettingSoundOnly" || groupName == "popupSettingIOS")
		{
			if(componentName == "btnBack"){
				GUIMain.Instance.setFreezeGUI(false);
				return true;
			}
			else if (componentName == "btnOpenBGMusic")
			{
				if (!GameConfig.EnableBackgroundMusic) {
					GameConfig.EnableBackgroundMusic = true ;
					syncToggleButton ();
					// 音乐设置生效
					if(GUIMainEventHandler.Instance != null)
					{
						GUIMainEventHandler.Instance.playMusic (true);
					}
					if(GUIStartPageEventHandler.Instance != null)
					{
						GUIStartPageEventHandler.Instance.playMusic (true);
					}
				}else{
					// The setting is already on, so the press only inverts this button's _selected
					// flag; GameConfig and PlayerPrefs are not touched.
					component._selected = !component._selected;
				}
				
				return true ;
			} else if (componentName == "btnCloseBGMusic")
			{
				if (GameConfig.EnableBackgroundMusic) {
					GameConfig.EnableBackgroundMusic = false ;
					syncToggleButton ();
					
					// 音乐设置生效
					if(GUIMainEventHandler.Instance != null)
					{
						GUIMainEventHandler.Instance.playMusic (false);
					}
					if(GUIStartPageEventHandler.Instance != null)
					{
						GUIStartPageEventHandler.Instance.playMusic (false);
					}
				}else{
					component._selected = !component._selected;
				}
				return true ;
			} else if (componentName == "btnOpenSoundEffect")
			{
				if (!GameConfig.EnableSoundEffect) {
					GameConfig.EnableSoundEffect = true ;
					syncToggleButton ();
				}else{
					component._selected = !component._selected;
				}
				return true ;
			} else if (componentName == "btnCloseSoundEffect")
			{
				if (GameConfig.EnableSoundEffect) {
					GameConfig.EnableSoundEffect = false ;
					syncToggleButton ();
				} else {
					component._selected = !component._selected;
				}
				return true ;
			} else if (componentName == "btnProducer")
			{
				//显示制作组界面
				GUIProducerStateHandler producerHandler = GUIStateHandler.attachComponentTo<GUIProducerStateHandler>(this.gameObject);
				producerHandler.display();

				return true ;

			} else if (componentName == "btnHelp")
			{
				//帮助
				PopupInfo popupInfo=PopupInfo.Create(this,"help",TextResLang.get(GameConfig.TextResGroupEnum.Extra,74),PopupType.MANUAL_CANCEL,PopupButtonType.OK,PopupButtonType.NONE,1f ,-1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				
				return true ;
				
			} else if (componentName == "btnAbout")
			{
				//关于
				
				return true ;
			} else if (componentName == "btnMoreGame")
			{
				//更多游戏
				PopupInfo popupInfo=PopupInfo.Create(this,"moreGame",TextResLang.get(GameConfig.TextResGroupEnum.Extra,71),PopupType.MANUAL_CANCEL,PopupButtonType.OK,PopupButtonType.NONE,1f ,-1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				
				return true ;
			} else if (componentName == "btnLeaveGame")
			{
				//离开游戏
				int StringId;

				StringId = 50;

				PopupInfo popupInfo=PopupInfo.Create(this,"exitGame",TextResLang.get(GameConfig.TextResGroupEnum.Popup,StringId),PopupType.MANUAL_CANCEL,PopupButtonType.OK,PopupButtonType.CANCEL,1f ,-1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				return true ;

			} else if (componentName == "btnReport"){

				// For two server IDs this opens a mail link and returns at once, skipping the
				// contact popup.
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK || GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE){
					Application.OpenURL("mailto:support@game-studio.example");
					return true;
				}

				//客服中心
				PopupInfo popupInfo=PopupInfo.Create(null,"contact",TextResLang.get(GameConfig.TextResGroupEnum.Extra,53),PopupType.MANUAL_CANCEL,PopupButtonType.OK,PopupButtonType.NONE,1f ,-1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				return true ;
				
			} else if (componentName == "btnOfficialSite"){
				//官方网站

				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK || GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE){
					Application.OpenURL("http://www.game-studio.example");
					return true;
				}
				PopupInfo popupInfo=PopupInfo.Create(null,"officialSite",TextResLang.get(GameConfig.TextResGroupEnum.Popup,70),PopupType.MANUAL_CANCEL,PopupButtonType.OK,PopupButtonType.NONE,1f ,-1);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				return true ;
			}

		}
		
		return false ;
	}
	
	/// <summary>
	/// Handles the popups this class created with itself as the handler. Only "exitGame" with OK
	/// quits; CANCEL on it, and any button on "help", "about" or "moreGame", only returns true.
	/// Other ids return false.
	/// </summary>
	public bool onPopupButtonPressed (String popupId, PopupButtonType popupButton)
	{
		if (popupId == "exitGame")
		{
			if ( popupButton == PopupButtonType.OK){
				QuitGameManager.quit();
			} 
			return true ;
			
		} 
		else if (popupId == "help" ||popupId == "about" || popupId == "moreGame")
		{
			return true ;
		}
		return false ;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{

		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		Rect rect = component._rect ;
		
		//popupList背景需要手动画
		if(componentGroup._groupName == "popupSettingBg"  && componentName == "bg")
		{
			//重设到窗口坐标系下
			GUI.EndGroup();
			
			// Keeps the current GUI matrix (scaling) so it can be put back after the unscaled
			// full-screen draw.
			Matrix4x4 lastMatrix = GUI.matrix ;
			GUI.matrix = Matrix4x4.identity;
			
			Rect rectBg = rect ;
			// Example: on a 1280x720 screen the texture fills 0,0 to 1280x720 whatever the
			// component's own rect is.
			rectBg.x = rectBg.y = 0 ;
			rectBg.width = Screen.width ;
			rectBg.height = Screen.height ;
			GUI.DrawTexture(rectBg,component._texture2DList [0]);
			
			GUI.matrix = lastMatrix ;
			GUI.BeginGroup(componentGroup._groupRect);
			
			return true ;
		}
		
		return false ;
	}

	/// <summary>
	/// Only unfreezes the GUI; the group visibility and cached buttons stay as they are.
	/// </summary>
	public void hide ()
	{
		GUIMain.Instance.setFreezeGUI(false);
	}

	public void display (Mode mode)
	{
		_mode = mode ;

		// Marks this handler's group as the one that keeps working while the rest of the GUI is
		// frozen by the next call.
		GUIMain.Instance.setNonFreezableComponentGroup("PopupSetting");
		GUIMain.Instance.setFreezeGUI(true);

		// The four groups are found only once, on the first display; later calls reuse them. A
		// group name missing from the list leaves its field null, and setting its _visible below
		// would then fail.
		if( _popupSettingAllGroup == null){

			GUIMain.NonFreezableGUIComponentGroup nonFreezableGroup = GUIMain.Instance.getNonFreezableGUIComponentGroup (getName ());
			GUIComponentGroupData data = nonFreezableGroup._guiComponentGroupData ;
			GUIMain.GUIComponentGroup [] list = data._componentGroupdList ;

			for (int i = 0; i < list.Length; i++) {
				if( list[i]._groupName == "popupSettingAll"){
					_popupSettingAllGroup = list[i];
				} else if( list[i]._groupName == "popupSettingNormal"){
					_popupSettingNormalGroup = list[i];
				}else if( list[i]._groupName == "popupSettingSoundOnly"){
					_popupSettingSoundOnlyGroup = list[i];
				}
				else if( list[i]._groupName == "popupSettingIOS"){
					_popupSettingIOSGroup = list[i];
				}
			}
		}


		// Exactly one of the four groups is made visible, the one matching the mode.
		_popupSettingAllGroup._visible = _mode == Mode.ALL;
		_popupSettingNormalGroup._visible = _mode == Mode.NORMAL;
		_popupSettingSoundOnlyGroup._visible = _mode == Mode.SOUND_ONLY;
		_popupSettingIOSGroup._visible = _mode == Mode.IOS;

		switch(_mode)
		{
		case Mode.ALL:
			_popupSettingGroup = _popupSettingAllGroup ;
			break ;
		case Mode.NORMAL:
			_popupSettingGroup = _popupSettingNormalGroup ;
			break ;
		case Mode.SOUND_ONLY:
			_popupSettingGroup = _popupSettingSoundOnlyGroup ;
			break ;
		case Mode.IOS:
			_popupSettingGroup = _popupSettingIOSGroup ;
			break ;
		}
		
		// The toggle buttons are looked up again on every display, because each mode uses a
		// different group.
		_btnOpenBGMusic = GUIMain.Instance.getGUIComponent(_popupSettingGroup ,"btnOpenBGMusic");
		_btnCloseBGMusic = GUIMain.Instance.getGUIComponent(_popupSettingGroup ,"btnCloseBGMusic");
		_btnOpenSoundEffect = GUIMain.Instance.getGUIComponent(_popupSettingGroup ,"btnOpenSoundEffect");
		_btnCloseSoundEffect = GUIMain.Instance.getGUIComponent(_popupSettingGroup ,"btnCloseSoundEffect");
			
		syncToggleButton ();
		
	}

	/// <summary>
	/// Saves both sound flags to PlayerPrefs as 1 or 0 and updates the buttons to match. It reads
	/// the four button fields, so display must have set them first.
	/// </summary>
	private void syncToggleButton()
	{
		if(GameConfig.EnableBackgroundMusic){
			PlayerPrefs.SetInt ("BGMusic", 1);
		}else{
			PlayerPrefs.SetInt ("BGMusic", 0);
		}
		
		if(GameConfig.EnableSoundEffect){
			PlayerPrefs.SetInt ("SoundEffect", 1);
		}else{
			PlayerPrefs.SetInt ("SoundEffect", 0);
		}

		PlayerPrefs.Save ();
		// The selection is inverted: with music enabled, the close button is selected and the open
		// button is not.
		_btnOpenBGMusic._selected = !GameConfig.EnableBackgroundMusic;
		_btnCloseBGMusic._selected = GameConfig.EnableBackgroundMusic;
		_btnOpenSoundEffect._selected = !GameConfig.EnableSoundEffect;
		_btnCloseSoundEffect._selected = GameConfig.EnableSoundEffect;
	}

	/// <summary>
	/// Explicit values: SOUND_ONLY is 0, so a Mode field that was never assigned means SOUND_ONLY.
	/// </summary>
	public enum Mode
	{
		SOUND_ONLY = 0,
		ALL = 1,
		NORMAL = 2,
		IOS = 3
	}
}
