/*
 * Defines the parameter objects handed to enterState and the start page that follows the sound
 * page. On init the start page listens for the version-update notification and may hide the
 * contact button in the login group. On entry it loads the saved sound flags when the sound page
 * is not shown. Any button press either loads the camp scene directly for an offline player who
 * already has a name, or switches to the login state. Drawing covers build info, a blinking prompt
 * texture driven by a coroutine, and the start button, whose click runs the button handler
 * directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Gives enterState one parameter type; the receiving state has to know which subclass it is given.
/// </summary>
public abstract class EnterStateParam
{
}

///
/// 返回的参数是字符串
///
public class EnterStateStringParam : EnterStateParam
{
	/// <summary>
	/// login360AuthorCode fills this with the code it forwards to the login state.
	/// </summary>
	public string _stringParam;
}

///
/// 章节参数
///
public class EnterStateChapterParam : EnterStateParam
{
	public int _chapterNameId;
	public int _hardMode;
}
	
///
/// 物品对象
///
public class EnterStateInvItemDataParam : EnterStateParam
{
	public InvItemData _invItemData;
}

///
/// 我方角色的属性
///
public class EnterStateCharAttribParam : EnterStateParam
{
	public CharAttrib _charAttrib;
}

///
/// 小伙伴的属性
///
public class EnterStateSupporterAttribParam : EnterStateParam
{
	public SupporterAttrib _supporterAttrib;
}

///
/// 装备小伙伴参数
///
public class EnterStateItemCharSupporterInfoParam : EnterStateParam
{
	public ItemCharSupporterInfo _itemCharSupporterInfo;
}

///
/// 装备参数
///
public class EnterStateZhuangBeiParam : EnterStateParam
{
	public ItemCharSupporterInfo _selectedItemCharSupporterInfo;
	public string _action; //old or new
}

///
/// 筛选强化页 参数
///
public class EnterStateFilterQiangFaParam : EnterStateParam
{
	public string _stringParam;
	public bool _isFilterUpQuality;
	public bool _isFilterUpLevel;
	public bool _isFilterXiangQian;
	public bool _isFilterBaoZhu;
	public InvItemSubClass _isFilterApplyItemSubClass;
	public ItemCharSupporterInfo _selectedItemCharSupporterInfo;
	public bool _isFilterZhuangBei;
	public string _equipType; //bow/arrow/clothes
}

///
/// 祭祀页参数
///
public class EnterStateJiSiParam : EnterStateParam
{
	public bool _filterByUpQuality;
	public bool _filterByEmbed;
	public int _requireJiSiCardCount;
	public ItemCharSupporterInfo _itemCharSupporterInfo;
	public List<ItemCharSupporterInfo> _jiSiSelectedList;
}

///
/// 强化页参数
///
public class EnterStateQiangFaParam : EnterStateParam
{
	public string _mode; //default/upQuality/upLevel/selectEmbedSe/selectEmbedBao
	public ItemCharSupporterInfo _itemCharSupporterInfo;
	public ItemCharSupporterInfo _embedItemCharSupporterInfo;
}
	
///
/// 来源状态参数
///
public class EnterFromGUIStateParam : EnterStateParam
{
	public GUIStateHandler _stateHandler;
}

///
///扭蛋宝箱的参数
///
public class EnterStateEggPoolListParam : EnterStateParam
{
	public string _backToStateHandler;
	public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
	public List<ItemCharSupporterInfo> _eggPoolList;

	public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
	public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}

///
/// 体力和爆竹两个道具页参数
/// 
public class EnterStateBoxGroupListParam : EnterStateParam
{
	public string _backToStateHandler;
	public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
	public List<ItemCharSupporterInfo> _boxGroupList;
	
	public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
	public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}

public class GUIStartPageStateHandler : GUIStateHandler
{
	/// <summary>
	/// _blinking stays true while a blink coroutine runs, so only one runs at a time; _drawBlink
	/// decides whether the texture is drawn in the current pass.
	/// </summary>
	protected bool _blinking;
	protected bool _drawBlink;
	
	private bool _checkedUpdate;
	
	public GUIStartPageStateHandler() : base() {
	}

	// 状态名称
    public override string getName()
    {
		return "StartPage";
	}

	// 初始化
    public override void init()
    {
		// 检测新的版本Update是否完成
		IOS91PayManager.versionUpdateFinishedNotification += versionUpdateFinishedNotification;
		
		// 需要控制“联系客服”按钮是否可用
		if (! GameConfig.EnableContactButton) {
			// The group and button are looked up by name, so they must match the names in the GUI
			// layout.
			GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("login");
			GUIMain.GUIComponent component = GUIMain.Instance.getGUIComponent(componentGroup, "btnContact");
			component._visible = false;
		}
	}

	// 组件销毁事件
	void OnDestroy () {
		// The event is reached through the type, so without this removal it would keep a reference
		// to, and keep calling, a destroyed component.
		IOS91PayManager.versionUpdateFinishedNotification -= versionUpdateFinishedNotification;
	}

	// 进入当前状态
    public override void enterState(EnterStateParam param)
    {
		GUIMain.Instance._dummyTexture = GUIStartPageEventHandler.Instance._blackTexture;
		
		if (! GameConfig.DisplaySoundPage) {
			// A missing key reads as 1, and any value above 0 counts as enabled; with no saved
			// choice both flags are true and music starts. When the sound page is displayed, the
			// flags come from that page instead.
			int bgMusicSetting = PlayerPrefs.GetInt("BGMusic", 1);
			int soundEffectSetting = PlayerPrefs.GetInt("SoundEffect", 1);
			
			GameConfig.EnableBackgroundMusic = (bgMusicSetting > 0);
			GameConfig.EnableSoundEffect = (soundEffectSetting > 0);
			
			if (GameConfig.EnableBackgroundMusic) {
				GUIStartPageEventHandler.Instance.playMusic(true);
			}
		}
	}

	public override void leaveState ()
	{
	}

    // 当按下按钮时
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {	
		bool handled = true;
		if (handled)
        {
			
			// 从拯救妹妹调转
			if (!GameConfig.OnlineMode && !string.IsNullOrEmpty(Inventory.mainInstance.playerName)) {
				// 有玩家名称就默认直接进入营地
				if(GameConfig.EnableLoadingScene){
					GUILoadindPageEventHandler.helpLoadCampLevel("Rfo_chi_camp");	
				}else{
					Application.LoadLevel("Rfo_chi_camp");	
				}
				
			} else {
				//进入起始页
				GUIStateHandler loginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject);
                if(loginStateHandler != null)
				{
					GUIStartPageEventHandler.Instance.updateState(loginStateHandler);
				}
			}
		}
		
		// Returns true whichever button fired, so every button this page receives is treated as
		// handled.
		return true;
	}

    // 自己绘制控件
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
		string componentName = component._name;
		Rect componentRect = component._rect;
		
		// Returns true even when build info is hidden, so the component still counts as drawn.
		if (componentName == "buildInfo") {
			if (GameConfig.DisplayBuildInfo) {
				GUI.Label(componentRect, GameConfig.BuildInfo);
			}			
			return true;
		}
		
		if (componentName == "tapLogin") {
			// Needs at least one texture in the component's list.
			drawBlinkTexture(componentRect, component._texture2DList[0]);
			return true;
		}

		if (componentName == "btnPressToStart") {
			GUIStyle buttonStyle = GUIMain.Instance.getGUIStyle();
			
			if (GameConfig.ENABLE_360_GAMECENTER) {
				//登录按钮修改优化
				Rect normalRect = new Rect (670, 550, 180, 84);
				// With the flag on, the list needs at least three textures: index 1 is the normal
				// background and index 2 the pressed one.
				buttonStyle.normal.background = component._texture2DList[1];  
				buttonStyle.active.background = component._texture2DList[2];  
				if (GUI.Button (normalRect, string.Empty, buttonStyle)) {
		               	GUIMain.Instance.playButtonSound ();
				}
			}
			// Clicking the dummy button over the component's rect calls onButtonPressed straight
			// from the draw pass.
			if(GUIMain.Instance.drawDummyButton(componentRect)){
				onButtonPressed(componentGroup, listItemIndex, component);
			}
				

			//登录按钮修改优化
			if (GameConfig.ENABLE_360_GAMECENTER) {
				Rect normalRect = new Rect (670, 550, 180, 84);
				// Drawn after the button, so this texture sits on top of it.
				GUI.DrawTexture (normalRect, component._texture2DList[1]);
			}
			
			return true;
		}
		return false;
	}

	// 检测新的版本Update是否完成
	public void versionUpdateFinishedNotification(String param) {
		_checkedUpdate = true;
	}

	// 直接传递authorCode方式登陆
	private void login360AuthorCode(String authorCode) {
		// 检测登录结果
		if (! string.IsNullOrEmpty(authorCode)) {
			
			// Looks only on this GameObject; if no event handler is attached, the code is ignored.
			GUIStartPageEventHandler guiStartPageEventHandler = GetComponent<GUIStartPageEventHandler>();
			
			if (guiStartPageEventHandler != null) {
				GUIStateHandler guiLoginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject);
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = authorCode;
				
		        guiStartPageEventHandler.updateState(guiLoginStateHandler, param);
			}

		} else {
			// An empty code only removes the popup named "login".
			GUIPopupStateHandler.Instance.removePopup("login");
		}
	}

	// 一闪光效
	public void drawBlinkTexture(Rect drawRect, Texture2D texture) {
		// A new blink starts only after the last one ends. Visible for 0.8 s, then hidden for 0.2
		// s, it repeats about once a second while this keeps being drawn.
		if (! _blinking) {
			StartCoroutine(startBlink());
		}
		
		if (_drawBlink) {
			GUI.DrawTexture(drawRect, texture);
		}
	}
	
	private IEnumerator startBlink() {
		_blinking = true;
		_drawBlink = true;
		
		yield return new WaitForSeconds(0.8f);
		_drawBlink = false;
		
		yield return new WaitForSeconds(0.2f);
		// Cleared only after the hidden gap, so the next draw call starts the next cycle.
		_blinking = false;
	}
	
	// 360登录成功
	private void onLogin360GameCenterOK(String param) 
	{		
		//离线模式
		if (param == "offline") 		
		{
		}
		else if (param == "online") 
		{
			//网络登录
		}
		
		// Both the offline and online results reach this same scene load.
		if(GameConfig.EnableLoadingScene){
			GUILoadindPageEventHandler.helpLoadCampLevel("Rfo_chi_camp");	
		}else{
			Application.LoadLevel("Rfo_chi_camp");	
		}

	}
	
	// 360登录失败
	private void onLogin360GameCenterFail(String param) {
	}
}
