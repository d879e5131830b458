/*
 * Shows the end-of-stage upgrade panel: a 2x3 grid of the battle characters and their weapons,
 * each with its current level, next level and upgrade cost, plus one upgrade button per entry.
 * enterState fills the six-slot list, and updateUpgradeInfo then computes each slot's cost and
 * whether it can be afforded. onDummyDrawComponent draws the grid every GUI pass. An upgrade
 * button pressed there stores its entry in _pendingUpgradeInfo, and onButtonPressed passes that
 * entry to upLevel. In offline mode, upLevel spends the resources, raises the level, saves and
 * starts the level-up popup animation through _animCurveTime. The other buttons and the popups
 * leave the battle through the static back and replay helpers.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;

public class GUIEndStageUpLevelStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Per-slot state for the grid. _reqCash and _reqGoldcoin are -1 when _hasUpgrade is false, and
	/// _canUpgrade is only recomputed when _hasUpgrade is true.
	/// </summary>
	public class UpgradeInfo
	{
		public ItemCharSupporterInfo _itemCharSupporter;
		public bool _hasUpgrade;
		public bool _canUpgrade;
		public int _reqCash;
		public int _reqGoldcoin;
	}
	
	/// <summary>
	/// When -1, every slot is drawn; otherwise only the slot with this grid index is drawn.
	/// </summary>
	public int _tutorDrawIndex = -1;
	
	/// <summary>
	/// Pixel offsets between grid cells: column x is shifted by x*HORI_DELTA_X and row y by
	/// y*VERT_DELTA_Y from the designed component rect.
	/// </summary>
	public int HORI_DELTA_X = 410;
	public int VERT_DELTA_Y = 140;
	
	public override string getName()
	{
		return "EndStageUpLevel";
	}
	
	private BattleMain _battleMain;
	
	private GuiTextureFont _guiTextureFont;
	
	private List<UpgradeInfo> _upgradeInfoArray;
	
	private AudioSource _audio;

	private AnimationCurve _animCurve;
	
	public override void init()
	{
		// Six null slots are pre-created because enterState assigns by index rather than
		// appending, and the draw loop reads indices 0..5.
		_upgradeInfoArray = new List<UpgradeInfo>();
		for(int i=0; i<6; ++i)
			_upgradeInfoArray.Add(null);

		_battleMain = GameObject.Find("BattleMain").GetComponent<BattleMain>();
		_guiTextureFont = GUIEndStageEventHandler.Instance._itemQtyFont;

		// Vertical position of the level-up popup image over time: it starts at y=-400, reaches
		// y=100 at 0.5s and holds there until 2s, after which it is no longer drawn.
		_animCurve = new AnimationCurve(
			new Keyframe(0, -400),
			new Keyframe(0.5f, 100),
			new Keyframe(2, 100));
	}
	
	void OnDestroy()
	{
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Each matching character takes two consecutive slots, itself at an even index and its
		// weapon (or null) at the next odd one. The draw loop's y*2+x mapping therefore puts
		// characters in column 0 and their weapons in column 1. For example, the second battle
		// character's weapon is slot 3, drawn at x=1, y=1.
		int index = 0;
		foreach(string charId in Inventory.mainInstance.battleCharUniqueIds)
		{
			foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
			{
				if(!charAttrib.charUniqueId.Equals(charId))
					continue;
				
				// char
				{
					UpgradeInfo upgradeInfo = new UpgradeInfo();
					upgradeInfo._itemCharSupporter = new ItemCharSupporterInfo();
					upgradeInfo._itemCharSupporter.CharAttrib = charAttrib;
					_upgradeInfoArray[index++] = upgradeInfo;
				}
				if(charAttrib.equipment[CharAttrib.WEAPON_SLOT] != null)
				{
					UpgradeInfo upgradeInfo = new UpgradeInfo();
					upgradeInfo._itemCharSupporter = new ItemCharSupporterInfo();
					upgradeInfo._itemCharSupporter.ItemData = charAttrib.equipment[CharAttrib.WEAPON_SLOT];
					_upgradeInfoArray[index++] = upgradeInfo;
				}
				else
				{
					_upgradeInfoArray[index++] = null;
				}
			}
		}
		
		updateUpgradeInfo();
	}
	
	public override void leaveState()
	{
	}
	
	/// <summary>
	/// Set by the grid's upgrade button just before the press is forwarded, and consumed and
	/// cleared by the content-group branch below.
	/// </summary>
	private UpgradeInfo _pendingUpgradeInfo;
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentGroupName = componentGroup._groupName;
		string componentName = component._name;
		
		if(componentGroupName == "endStageButton")
		{
			if(componentName == "btnReplay")
			{
				replay();
				return true;
			}
			if(componentName == "btnUpLevel")
			{
				GUIMainEventHandler.DefaultState("QiangFa");
				back();
				return true;
			}
			if(componentName == "btnShop")
			{
				GUIMainEventHandler.DefaultState("ShangCheng");
				back();
				return true;
			}
			if(componentName == "btnMain")
			{
				GUIMainEventHandler.DefaultState(string.Empty);
				back();
				return true;
			}
			if(componentName == "btnSelectStage")
			{
				// The stage selection screen is opened only for a positive stage id that is not a
				// survival stage. Otherwise back() returns to the previous scene with no default
				// state.
				if(GUIZhengTaoStageStateHandler._stageId > 0
					&& !StageInfo.IsSurvivalStage(GUIZhengTaoStageStateHandler._stageId)
				)
				{
					GUIMainEventHandler.DefaultState("ZhengTao");
				}
				back();
				return true;
			}
		}
		else if(componentGroupName == "endStageUpLevelContent")
		{
			if(componentName == "btnUpLevel")
			{
				if(_pendingUpgradeInfo != null)
				{
					upLevel(_pendingUpgradeInfo);
					_pendingUpgradeInfo = null;
				}
				return true;
			}
		}
		
		// Every press returns true, including unrecognised groups and names.
		return true;
	}
	
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
		if(popupId == "chargeGoldcoin")
		{
	        if(buttonType == PopupButtonType.OK)
			{
				GUIMainEventHandler.DefaultState("chargeGoldcoin");
				back();
			}
			return true;
		}
		else if(popupId == "chargeCash")
		{
	        if(buttonType == PopupButtonType.OK)
			{
				GUIMainEventHandler.DefaultState("chargeCash");
				back();
			}
			return true;
		}
		return false;
    }
	
	/// <summary>
	/// Reloads the battle's level scene and wave, either directly (the wave loaded additively on
	/// top) or through the loading page helper. timeScale is restored only when a stage is known.
	/// </summary>
	public static void replay()
	{
		StageInfo stageInfo = Inventory.mainInstance.battleStageInfo;
		if(stageInfo != null)
		{
			if(!GameConfig.EnableLoadingScene)
			{
				Application.LoadLevel(stageInfo.levelName);
				Application.LoadLevelAdditive(stageInfo.battleWaveName);
			}
			else
			{
				GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
			}
			Time.timeScale = 1;
		}
	}
	
	/// <summary>
	/// Leaves the battle scene for the recorded return level; when none is recorded, nothing is
	/// loaded and timeScale is left as it is.
	/// </summary>
	public static void back()
	{
		if(!string.IsNullOrEmpty(Inventory.mainInstance.battleEndLevelName))
		{
			if(!GameConfig.EnableLoadingScene)
			{
				Application.LoadLevel(Inventory.mainInstance.battleEndLevelName);
			}
			else
			{
				GUILoadindPageEventHandler.helpLoadLevel(Inventory.mainInstance.battleEndLevelName);
			}
			Time.timeScale = 1;
		}
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, 
		int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentGroupName = componentGroup._groupName;
		string componentName = component._name;
		Rect componentRect = component._rect;
		
		if(componentGroupName == "endStageUpLevelContent")
		{
			for(int y=0; y<3; ++y)
			{
				for(int x=0; x<2; ++x)
				{
					// Row-major index into _upgradeInfoArray: row y, column x gives y*2+x, so row
					// 2, column 1 is slot 5.
					int upgradeIndex = y*2 + x;
				
					if(_tutorDrawIndex != -1 && upgradeIndex != _tutorDrawIndex)
						continue;
					
					if(_upgradeInfoArray.Count <= upgradeIndex || _upgradeInfoArray[upgradeIndex] == null)
						continue;
	
					UpgradeInfo upgradeInfo = _upgradeInfoArray[upgradeIndex];
					ItemCharSupporterInfo itemCharSupporter = upgradeInfo._itemCharSupporter;
					Rect rect = componentRect;
					rect.x += x*HORI_DELTA_X;
					rect.y += y*VERT_DELTA_Y;
					
					if(componentName == "icon")
					{
						GUI.DrawTexture(rect, component._texture2DList[0]);
						GUI.DrawTexture(rect, itemCharSupporter.getDisplayIcon());
						// The icon doubles as an invisible button that opens the detail card, but
						// only for entries that canDisplayPopupCard accepts.
						if(ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporter) 
							&& GUIMain.Instance.drawDummyButton(rect))
						{
							GUIPopupCardStateHandler.Instance.display(itemCharSupporter, false);
						}
							
					}
					else if(componentName =="arrow")
					{
						if(upgradeInfo._hasUpgrade)
						{
							GUI.DrawTexture(rect, component._texture2DList[0]);
						}
					}
					else if(componentName =="goldIcon")
					{
						GUI.DrawTexture(rect, component._texture2DList[0]);
					}
					else if(componentName =="cashIcon")
					{
						GUI.DrawTexture(rect, component._texture2DList[0]);
					}
					else if(componentName =="lvTitle")
					{
						GUI.DrawTexture(rect, component._texture2DList[0]);
					}
					else if(componentName =="curLv")
					{
						_guiTextureFont.drawString(
							rect, 
							itemCharSupporter.getLevel().ToString(), 
							1f, 
							1f, 
							TextAnchor.MiddleCenter);
					}
					else if(componentName =="nextLv")
					{
						if(upgradeInfo._hasUpgrade)
						{
							_guiTextureFont.drawString(
								rect, 
								(itemCharSupporter.getLevel()+1).ToString(), 
								1f, 
								1f, 
								TextAnchor.MiddleCenter);
						}
					}
					else if(componentName =="reqCash")
					{
						if(upgradeInfo._hasUpgrade)
						{
							_guiTextureFont.drawString(
								rect, 
								upgradeInfo._reqCash.ToString(), 
								1, 
								1, 
								TextAnchor.MiddleLeft);
						}
					}
					else if(componentName =="reqGoldcoin")
					{
						if(upgradeInfo._hasUpgrade)
						{
							_guiTextureFont.drawString(
								rect, 
								upgradeInfo._reqGoldcoin.ToString(), 
								1, 
								1, 
								TextAnchor.MiddleLeft);
						}
					}
					else if(componentName =="btnUpLevel")
					{
						// Entries with no upgrade show the pressed-state texture as a static image
						// instead of a clickable button.
						if(upgradeInfo._hasUpgrade)
						{
							GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
							guiStyle.normal.background = component._texture2DList[0];
							guiStyle.active.background = component._texture2DList[1];
							if(GUI.Button(rect, string.Empty, guiStyle))
							{
								_pendingUpgradeInfo = upgradeInfo;
								GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
							}
						}
						else
						{
							GUI.DrawTexture(rect, component._texture2DList[1]);
						}
					}
				}
			}
			
			return true;
		}
		else if(componentGroupName == "upLevelPopup")
		{
			if(componentName =="img")
			{
				// Real time is used so the animation runs even if timeScale is zero. Before the
				// first upLevel, _animCurveTime is 0, so the elapsed time is usually past 2s and
				// nothing is drawn.
				float animTime = Time.realtimeSinceStartup - _animCurveTime;
				if(animTime >= 2)
				{
					return true;
				}
				componentRect.y = _animCurve.Evaluate(animTime);
				GUI.DrawTexture(componentRect, component._texture2DList[0]);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Recomputes every non-null slot's upgrade flags and costs from the current inventory; it is
	/// run after each level change so costs follow the new level.
	/// </summary>
	private void updateUpgradeInfo()
	{
		foreach(UpgradeInfo upgradeInfo in _upgradeInfoArray)
		{
			if(upgradeInfo == null)
				continue;
			
			ItemCharSupporterInfo itemCharSupporter = upgradeInfo._itemCharSupporter;
			
			upgradeInfo._hasUpgrade = GUIQiangFaStateHandler.canUpgrade(itemCharSupporter);
			if(!upgradeInfo._hasUpgrade)
			{
				upgradeInfo._hasUpgrade = false;
				upgradeInfo._reqCash = -1;
				upgradeInfo._reqGoldcoin = -1;
			}
			else
			{
				GUIQiangFaStateHandler.calcReqCashGoldcoin(
					itemCharSupporter, out upgradeInfo._reqCash, out upgradeInfo._reqGoldcoin);
				// Both resources must cover the cost, and equality is enough.
				upgradeInfo._canUpgrade = Inventory.mainInstance.goldcoin >= upgradeInfo._reqGoldcoin
					&& Inventory.mainInstance.cash >= upgradeInfo._reqCash;
			}
		}
	}
	
	/// <summary>
	/// Costs are recalculated here rather than read from upgradeInfo. Gold coins are checked before
	/// cash, so when both are short only the gold purchase box opens. In online mode the checks and
	/// purchase prompts still run, but no level or resource changes happen here.
	/// </summary>
	private void upLevel(UpgradeInfo upgradeInfo)
	{
		if(!upgradeInfo._hasUpgrade)
			return;
		
		ItemCharSupporterInfo itemCharSupporter = upgradeInfo._itemCharSupporter;
		
		int reqCash = 0, reqGoldcoin = 0;
		GUIQiangFaStateHandler.calcReqCashGoldcoin(
			itemCharSupporter, out reqCash, out reqGoldcoin);
			
		if(Inventory.mainInstance.goldcoin < reqGoldcoin)
		{
			GUIMain.Instance.callBuyGoldBox();
			return;
		}
		
		if(Inventory.mainInstance.cash < reqCash)
		{
			GUIMain.Instance.callBuyCashBox();
			return;
		}
		
		if(!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, reqCash);
			Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, reqGoldcoin);
			
			if(itemCharSupporter._isItem)
			{
				// The achievement update below reads getLevel after this increment, so it receives
				// the new level.
				itemCharSupporter.ItemData.modLevel++;
				
				if(GameConfig.EnableSoundEffect)
					GUIEndStageEventHandler.Instance.audio.PlayOneShot(
						GUIEndStageEventHandler.Instance._audioUpLevelEquip);
				
				if(OfflineManager.Instance != null)
				{
					OfflineManager.Instance.updateAchievementQuest("LEVEL_EQUIP_GE", itemCharSupporter.getLevel(), 0);
				}
			}
			else
			if(itemCharSupporter._isChar)
			{
				itemCharSupporter.CharAttrib.level++;
				
				if(GameConfig.EnableSoundEffect)
					GUIEndStageEventHandler.Instance.audio.PlayOneShot(
						GUIEndStageEventHandler.Instance._audioUpLevelRobot);
					
				if(OfflineManager.Instance != null)
				{
					OfflineManager.Instance.updateAchievementQuest("LEVEL_CHAR_GE", itemCharSupporter.getLevel(), 0);
				}
			}
			Inventory.mainInstance.saveGame();
			
			// Restarts the popup image animation from y=-400 on the next draw.
			_animCurveTime = Time.realtimeSinceStartup;
			
			updateUpgradeInfo();			
		}
	}
	
	/// <summary>
	/// Lets tutorial code ask whether a slot is both upgradeable and affordable; missing list,
	/// out-of-range index and empty slot all give false.
	/// </summary>
	public bool tutorCanUpgrade(int index)
	{
		if(_upgradeInfoArray == null 
			|| _upgradeInfoArray.Count <= index 
			|| _upgradeInfoArray[index] == null
			|| ! _upgradeInfoArray[index]._canUpgrade
		)
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Real-time timestamp of the last successful upgrade, read by the popup image animation.
	/// </summary>
	public float _animCurveTime;
}
