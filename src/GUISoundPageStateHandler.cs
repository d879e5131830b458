/*
 * Lets the player switch all sound on or off at once. Entering the state clears both sound flags.
 * btnOpen or btnClose then sets both flags together and stores them as 1 or 0 under the BGMusic
 * and SoundEffect keys. It then switches the start-page event handler to the start-page state,
 * which is fetched or added on the same GameObject, and only the open path starts music.
 */
using UnityEngine;

public class GUISoundPageStateHandler : GUIStateHandler
{
	private GUIMain.GUIComponentGroup _soundPageGroup;
	private GUIMain.GUIComponent _cmLogo;
	
	public GUISoundPageStateHandler() : base() {
	}

    // 状态名称
    public override string getName()
    {
		return "SoundPage";
	}

	// 初始化
    public override void init()
    {
		_soundPageGroup = GUIMain.Instance.getGUIComponentGroup("soundPage");
		_cmLogo = GUIMain.Instance.getGUIComponent(_soundPageGroup, "cmLogo");
	}

	// 进入当前状态
    public override void enterState(EnterStateParam param)
    {
		// Both flags stay off until a button is pressed, so nothing plays while the choice is on
		// screen.
		GameConfig.EnableSoundEffect = false;
		GameConfig.EnableBackgroundMusic = false;
	}

    // 当按下按钮时
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {	
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (groupName == "soundPage") {
			if (componentName == "btnOpen") {
				GameConfig.EnableBackgroundMusic = true;
				GameConfig.EnableSoundEffect = true;
				
				// The start page reads these keys with a default of 1, so a player who never saved
				// a choice gets sound enabled there.
				PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0); //0:none 1:Enable
				PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0); //0:none 1:Enable
				PlayerPrefs.Save();
				
				// An existing start-page handler on this GameObject is reused; otherwise one is
				// added and its init runs once.
				GUIStateHandler guiStartPageStateHandler = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject);
	                        
				GUIStartPageEventHandler.Instance.playMusic(true);
				GUIStartPageEventHandler.Instance.updateState(guiStartPageStateHandler);
				return true;
			} else if (componentName == "btnClose") {
				GameConfig.EnableBackgroundMusic = false;
				GameConfig.EnableSoundEffect = false;
				
				PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0); //0:none 1:Enable
				PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0); //0:none 1:Enable
				PlayerPrefs.Save();
				GUIStateHandler guiStartPageStateHandler = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject);
				
				GUIStartPageEventHandler.Instance.updateState(guiStartPageStateHandler);
				return true;
			}
		}
		return false;
	}

    // 自己绘制控件
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect componentRect = component._rect;
		
		if (groupName == "soundPage") {
			if (componentName == "textOpenSound") {
				// The label style is reached through the type, so it is shared; its colour is
				// saved, set to white for this one label, and put back afterwards.
				Color normalColor = GUIMain._middleCenterLabel.normal.textColor; 				
		        GUIMain._middleCenterLabel.normal.textColor = Color.white;
				GUI.Label(componentRect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 69), GUIMain._middleCenterLabel);	
		        GUIMain._middleCenterLabel.normal.textColor = normalColor;	
			}
			
			// Every component in this group counts as handled, even ones this method draws nothing
			// for.
			return true;
		}
		return false;
	}
}
