/*
 * Runs the stage-selection screen for one chapter and difficulty. selectChapter fills
 * _displayStageInfo from the stage table, the left/right buttons move an index through it, and
 * updateState refreshes the arrows, the start button's lock state and the prize preview.
 * onDummyDrawComponent paints the stage details and a scrollable friend rank strip. Starting a
 * stage goes to the backing screen or sends a start command when online, and calls
 * startStageResult directly offline. startStageResult stores the chapter, mode and stage in static
 * fields so a later "progressStage" or "PreStage" entry returns to the right place. init must run
 * before enterState, since selection dereferences the components it looks up.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GUIZhengTaoStageStateHandler : GUIStateHandler, PopupHandler {
	public const int INSTANCE_BASE_CHAPTER = 11;
	
	private GUIMain.GUIComponentGroup _zhengTaoStage360RankGroup;
	
	private GUIMain.GUIComponent _btnStart;
	private GUIMain.GUIComponent _btnStartGlow;
	private GUIMain.GUIComponent _btnLeft;
	private GUIMain.GUIComponent _btnRight;
	private GUIMain.GUIComponent _mapLock;
	private GUIMain.GUIComponent _360Rank;
	
	private StageInfoRes _stageInfoRes;
	private StageInfo _selectedStageInfo;
	private List<StageInfo> _displayStageInfo;
	
	/// <summary>
	/// These are static so they outlive this component. They are written on entry with a chapter
	/// parameter and on a successful stage start, and read back on string-parameter entries.
	/// </summary>
	static private int _chapterNameId;
	static private int _hardMode;
	static public int _stageId;
	/// <summary>
	/// Index into _displayStageInfo; it becomes -1 when the list is empty and btnRight is pressed.
	/// </summary>
	private int _selectedStageInfoIndex;
	
	private AnimationCurve _animCurve;

	/// <summary>
	/// One friend ranking entry. Every field except _img is copied from a rank record, and _img is
	/// filled later by loadImgTexture.
	/// </summary>
	public class RankInfo {
		public string _qid;
		public string _nickname;
		public string _rank;
		public string _score;
		public string _imgUrl;
		public Texture2D _img;
	}
	public class RankInfoComparer : IComparer<RankInfo> {
		/// <summary>
		/// The rank strings are parsed with int.Parse, so a non-numeric rank throws. rank2 - rank1
		/// puts larger numbers first: ranks "1" and "3" sort as "3", "1".
		/// </summary>
		public int Compare(RankInfo v1, RankInfo v2) {
			int rank1 = int.Parse(v1._rank);
			int rank2 = int.Parse(v2._rank);
			return rank2 - rank1;
		}
	};
	private List<RankInfo> _rankInfoList;
	private Vector2 _scrollPos;	
	private bool _loadImg;
	
	private ItemCharSupporterInfo _prizeItemCharSupporterInfo;

	public override void init () {
		_displayStageInfo = new List<StageInfo>();
		
		_stageInfoRes = Inventory.mainInstance.stageInfoRes;
		
		GUIMain.GUIComponentGroup componentGroup;
		componentGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoStageButton");
		_btnStart = GUIMain.Instance.getGUIComponent(componentGroup, "btnStart");
		_btnStartGlow = GUIMain.Instance.getGUIComponent(componentGroup, "btnStartGlow");
		_btnLeft = GUIMain.Instance.getGUIComponent(componentGroup, "btnLeft");
		_btnRight = GUIMain.Instance.getGUIComponent(componentGroup, "btnRight");
		
		componentGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoStage");
		_mapLock = GUIMain.Instance.getGUIComponent(componentGroup, "mapLock");
		
		_zhengTaoStage360RankGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoStage360Rank");
		
		// Only the first second of this curve is sampled (Time.time % 1), where alpha climbs from
		// 0.3 to 1 at 0.5 and then falls back.
		_animCurve = new AnimationCurve(new Keyframe(0f,0.3f), new Keyframe(0.5f,1f), new Keyframe(1.5f,0.3f), new Keyframe(2.0f,1f), new Keyframe(2.5f,0.3f));
		
		_rankInfoList = new List<RankInfo>();
	}
	
	public override string getName () {
		return "ZhengTaoStage";
	}
	
	/// <summary>
	/// The subscription exists only online and when the connection singleton is present. enterState
	/// adds it and leaveState removes it, so the pair must stay balanced to avoid duplicate
	/// startStageResult calls.
	/// </summary>
	private void setGameConnectionEventHandler (bool flag) {
		if (GameConfig.OnlineMode == false) {
			return;
        }
        if (GameConnectionEvent.Instance == null) {
			return;
		}
		if (flag == true) {
			GameConnectionEvent.Instance.startStageEvent += startStageResult;
		} else {
			GameConnectionEvent.Instance.startStageEvent -= startStageResult;
		}
	}

	/// <summary>
	/// A chapter parameter opens that chapter at its most recently played stage, or at its first
	/// stage. The string "progressStage" opens the stage after the remembered chapter's progress
	/// stage, and "PreStage" the stage after the remembered _stageId; both fall back to chapter 1,
	/// normal mode, when nothing is remembered. Any other parameter type opens chapter 1, and a
	/// null parameter selects nothing here.
	/// </summary>
	public override void enterState (EnterStateParam param) {
		setGameConnectionEventHandler(true);
		
		if (param != null) {
			if (param is EnterStateChapterParam) {
				EnterStateChapterParam p = (EnterStateChapterParam) param;
				_chapterNameId = p._chapterNameId;
				_hardMode = p._hardMode;

				StageInfo stageInfo = getProgressStage(p._chapterNameId, p._hardMode);
				if (stageInfo != null) {
					selectChapter(_chapterNameId, _hardMode, stageInfo.stageId);
				} else {
					selectChapter(_chapterNameId, _hardMode);
				}
			} else if (param is EnterStateStringParam) {
				bool progressStage = ((EnterStateStringParam)param)._stringParam == "progressStage";
				bool preStage = ((EnterStateStringParam)param)._stringParam == "PreStage";
				if (progressStage == true) {
					if (_chapterNameId > 0) {
						autoSelectProgressChapterStage(_chapterNameId, _hardMode, true);
					} else {
						selectChapter(1, 0);
					}
				} else if (preStage == true) {
					if (_chapterNameId > 0 && _stageId > 0) {
						autoSelectPreChapterStage(_chapterNameId, _hardMode, _stageId, true);
					} else if (_chapterNameId > 0) {
						autoSelectProgressChapterStage(_chapterNameId, _hardMode, true);
					} else {
						selectChapter(1, 0);
					}
				}
			} else {
				selectChapter(1, 0);
			}
		}
		
		// The rank strip starts hidden on every entry; only onGetGameFriendRank shows it.
		_zhengTaoStage360RankGroup._visible = false;
    }
	
	public override void leaveState () {
		setGameConnectionEventHandler(false);
	}
	
	public bool onPopupButtonPressed (string popupId, PopupButtonType buttonType) {
		return true;
	}
	
	/// <summary>
	/// Returns true for the four buttons it handles so the caller stops there; any other name
	/// returns false.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string componentName = component._name;
        
        if (componentName == "btnBack") {
			GUIStateHandler handler = attachComponentTo<GUIZhengTaoChapterStateHandler>(gameObject);
			GUIMainEventHandler.Instance.updateState(handler, null);
            return true;
        }
        
        if (componentName == "btnStart") {
			if (_selectedStageInfo != null) {
	            startStage(_selectedStageInfo);
			}
            return true;
        }
        
        if (componentName == "btnLeft") {
			// Clamped at 0, so a press at index 0 keeps the first stage selected and updateState
			// keeps the left arrow hidden.
			_selectedStageInfoIndex--;
			if (_selectedStageInfoIndex < 0) {
				_selectedStageInfoIndex = 0;
			}
			if (_selectedStageInfoIndex < _displayStageInfo.Count) {
				_selectedStageInfo = _displayStageInfo[_selectedStageInfoIndex];
			}
			updateState();
            return true;
        }
        
        if (componentName == "btnRight") {
			// Clamped to the last index: with 5 stages, a press at index 4 goes to 5 and back to
			// 4. An empty list yields -1, and the Count check keeps it from being used as an
			// index.
			_selectedStageInfoIndex++;
			if (_selectedStageInfoIndex >= _displayStageInfo.Count) {
				_selectedStageInfoIndex = _displayStageInfo.Count - 1;
			}
			if (_displayStageInfo.Count > 0) {
				_selectedStageInfo = _displayStageInfo[_selectedStageInfoIndex];
			}
			updateState();
            return true;
        }
        
        return false;
	}
	
	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        
        if (groupName == "zhengTaoStageButton") {
	        if (componentName == "btnStartGlow") {
	            Color oldColor = GUI.color;
				Color newColor = Color.white;
				// A sampled alpha above 1 is wrapped down by 1 before the glow is drawn, and
				// GUI.color is restored so later drawing is unaffected.
				newColor.a = _animCurve.Evaluate(Time.time % 1f);
				if (newColor.a > 1f) {
					newColor.a--;
				}
	            GUI.color = newColor;
	            GUI.DrawTexture(rect, component._texture2DList[0]);
	            GUI.color = oldColor;
	            return true;
	        }
        } else if (groupName == "zhengTaoStage") {
	        if (componentName == "stageName") {
				if (_selectedStageInfo != null) {
		            int languageIndex = _selectedStageInfo.stageNameId;
		            string dispText = TextResLang.get(GameConfig.TextResGroupEnum.Stage, languageIndex);
					GUI.Label(rect, dispText);
				}
	            return true;
	        } else if (componentName == "map") {
	            if (_selectedStageInfo != null && _selectedStageInfo.mapTexture != null) {
	            	GUI.DrawTexture(rect, _selectedStageInfo.mapTexture);
	            }
	            return true;
	        } else if (componentName == "bestTime") {
				// The best-time row sits at y 330 while the rank strip is showing and at 422
				// otherwise; the caption and the value share the same rect.
				rect.y = _zhengTaoStage360RankGroup._visible == true ? 330 : 422;
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 0), GUIMain._middleLeftLabel);
				
				int hours = 0, minutes = 0, seconds = 0;
				// Shows 0:0:0 until the stage has been won once. Otherwise bestClearTime is split
				// by TimeSpan, so 3725 seconds gives 1, 2, 5. Hours is only the hours part of the
				// day, so whole days are dropped.
				StageProgress stageProgress = Inventory.mainInstance.getStageProcess(_selectedStageInfo.stageId);
				if (stageProgress != null && stageProgress.winCount > 0) {
					TimeSpan time = TimeSpan.FromSeconds(stageProgress.bestClearTime);						
					hours = time.Hours;
					minutes = time.Minutes;
					seconds = time.Seconds;
				}
	            GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 1), hours, minutes, seconds), GUIMain._middleRightLabel);
	            return true;
	        } else if (componentName == "winCondition") {
				int languageIndex = 28;
				string dispText = null;
				// With boss targets, a header line is followed by one boss name per line; with
				// none, a different fixed text is shown.
				if (_selectedStageInfo.winBossNameIds.Length > 0) {
					dispText = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 12);
					dispText += "\n";
					for (int index=0; index<_selectedStageInfo.winBossNameIds.Length; index++) {
						string bossName = TextResLang.get(GameConfig.TextResGroupEnum.Char, _selectedStageInfo.winBossNameIds[index]);
						dispText += bossName;
						dispText += "\n";
					}
		            GUI.Label(rect, dispText, GUIMain._middleCenterLabel);
				} else {
					dispText = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 13);
		            GUI.Label(rect, dispText, GUIMain._middleCenterLabel);
				}
	            return true;
	        } else if (componentName == "prize") {
				// A stage that is already cleared shows replayRewardCash instead of the
				// first-clear reward.
				int rewardCash = _selectedStageInfo.rewardCash;
				StageProgress stageProgress = Inventory.mainInstance.getStageProcess(_selectedStageInfo.stageId);
				if (Inventory.mainInstance.isStageCleared(_selectedStageInfo.stageId) == true) {
					rewardCash = _selectedStageInfo.replayRewardCash;
				}
				string dispText = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 7), rewardCash);
	            GUI.Label(rect, dispText, GUIMain._middleLeftLabel);
	            
	            return true;
	        } else if (componentName == "prizeItem") {
	            // The frame texture is drawn first and the reward icon over it. An invisible
	            // button over the same rect opens the card popup when the reward allows it.
	            GUI.DrawTexture(rect, component._texture2DList[0]);
				if (_prizeItemCharSupporterInfo != null) {
					GUI.DrawTexture(rect, _prizeItemCharSupporterInfo.getDisplayIcon());
					if (ItemCharSupporterInfo.canDisplayPopupCard(_prizeItemCharSupporterInfo) == true &&
						GUIMain.Instance.drawDummyButton(rect) == true) {
						GUIPopupCardStateHandler.Instance.display(_prizeItemCharSupporterInfo, false);
					}
				}
	            return true;
	        } else if (componentName == "prizeItemName") {
				if (_prizeItemCharSupporterInfo != null) {
					GUI.Label(rect, _prizeItemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				}
	            return true;
	        }
		} else if (groupName == "zhengTaoStage360Rank") {
			if (componentName == "360Rank") {	// choose 360 Rank friends
				int minShowItem = 3;
		        Rect marqueeRect = rect;
					
				// The strip is at least three slots wide even with fewer entries. With slot
				// spacing 110 and 2 entries the width is 330, and a group 300 wide then allows
				// scrolling from 0 to 30.
				int itemNum = Mathf.Max(minShowItem, _rankInfoList.Count);
				marqueeRect.width = itemNum * componentGroup._listItemDetail._nextItemDeltaX;
				float maxOffset = marqueeRect.width - componentGroup._groupRect.width;
				componentGroup._listItemDetail._scrolledX = Mathf.Clamp(componentGroup._listItemDetail._scrolledX, 0.0f, maxOffset);
				// The scroll position follows the group's clamped _scrolledX, and vertical
				// scrolling is pinned to 0.
				_scrollPos.x = componentGroup._listItemDetail._scrolledX;
				_scrollPos.y = 0;
		        _scrollPos = GUI.BeginScrollView(rect, _scrollPos, marqueeRect, true, true);

		        for (int index=0; index<_rankInfoList.Count; index++) {
					RankInfo rankInfo = _rankInfoList[index];
					
					// Each card is a 102x126 group: red rank at the top, a 50x50 avatar at (26,
					// 26) that shows a placeholder until the image arrives, yellow score at y 74
					// and black nickname at y 100. The shared label colour is saved and restored
					// around each label.
					Rect r = rect;
					r.width = 102;
					r.height = 126;
					GUI.BeginGroup(r);
					{
						Color savedColor;
						float top;
						float left;
						
						top = 0;
						left = 0;
						r.y = top;
						r.x = left;
						r.width = 102;
						r.height = 26;
						savedColor = GUIMain._middleCenterLabel.normal.textColor;
						GUIMain._middleCenterLabel.normal.textColor = Color.red;
						GUI.Label(r, rankInfo._rank, GUIMain._middleCenterLabel);
						GUIMain._middleCenterLabel.normal.textColor = savedColor;
						
						top = 26;
						left = 26;
						r.y = top;
						r.x = left;
						r.width = 50;
						r.height = 50;
						if (rankInfo._img != null) {
							GUI.DrawTexture(r, rankInfo._img);
						} else {
							GUI.DrawTexture(r, component._texture2DList[0]);
						}
						
						r.x = 0;
						r.y = 74;
						r.width = 102;
						r.height = 26;
						savedColor = GUIMain._middleCenterLabel.normal.textColor;
						GUIMain._middleCenterLabel.normal.textColor = Color.yellow;
						GUI.Label(r, rankInfo._score, GUIMain._middleCenterLabel);
						GUIMain._middleCenterLabel.normal.textColor = savedColor;
						
						r.x = 0;
						r.y = 100;
						r.width = 102;
						r.height = 26;
						savedColor = GUIMain._middleCenterLabel.normal.textColor;
						GUIMain._middleCenterLabel.normal.textColor = Color.black;
						GUI.Label(r, rankInfo._nickname, GUIMain._middleCenterLabel);
						GUIMain._middleCenterLabel.normal.textColor = savedColor;
					}
					GUI.EndGroup();
					// Shifts the next card right by one slot spacing.
					rect.x += componentGroup._listItemDetail._nextItemDeltaX;
				}
	
		        GUI.EndScrollView();

				return true;
			}
		}
	
        return false;
	}
	
	/// <summary>
	/// Records the stage and battle defaults in the inventory first. Online, the guest fields are
	/// cleared and the flow either goes to the backing screen or sends a start command with backing
	/// player "0", whose reply arrives through startStageEvent. Offline, startStageResult is called
	/// straight away with record id 0.
	/// </summary>
	public void startStage (StageInfo stageInfo) {
		Inventory.mainInstance.battleStageInfo = stageInfo;
		Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
		Inventory.mainInstance.battleStageStartWave = 0;
		if (GameConfig.OnlineMode == true) {
			Inventory.mainInstance.battleGuestPlayerId = string.Empty;
			Inventory.mainInstance.battleGuestPlayerIsAlly = 0;
			Inventory.mainInstance.battleGuestCharArray = null;
			if (GameConfig.EnableAllyBacking) {
				GUIStateHandler handler = attachComponentTo<GUIBackingStateHandler>(gameObject);
				GUIMainEventHandler.Instance.updateState(handler, null);
			} else {
				GameStartStageCmd cmd = new GameStartStageCmd ();
				cmd._stageInfoId = stageInfo.stageId;
				cmd._backingPlayerId = "0";
				GameConnectionEvent.Instance.excuteCmd(cmd);
			}
		} else {
			startStageResult(true, stageInfo.stageId, 0);
		}
	}
	
	/// <summary>
	/// Acts only on success and stops if the stage id is unknown. It queues a manual-cancel popup
	/// and remembers the chapter, mode and stage for the next entry. Only offline does it pay the
	/// stage requirement, save, fill the battle fields and load the scene. The level loads before
	/// the wave because LoadLevel replaces the scene and the wave is added on top.
	/// </summary>
	private void startStageResult (bool result, int stageInfoId, long stageRecordId) {
        if (result == true) {
			StageInfo stageInfo = _stageInfoRes.getStage(stageInfoId);
			if(stageInfo == false){
				return;	
			}
			
			PopupInfo popupInfo = PopupInfo.Create(this, "zhengTao", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11), PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			
			_chapterNameId = stageInfo.chapterNameId;
			_hardMode = stageInfo.hardMode;
			_stageId = stageInfo.stageId;

			if (GameConfig.OnlineMode == false) {
				// update stage info & save game
				Inventory.mainInstance.payStageRequirement(stageInfo);
	        	Inventory.mainInstance.saveGame();
	        
	        	// prepare battle Bg & Wave
				Inventory.mainInstance.battleStageInfo = stageInfo;
				Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
				Inventory.mainInstance.battleStageRecordId = stageRecordId;
				Inventory.mainInstance.battleStageStartWave = 0;
				
				if (GameConfig.EnableLoadingScene == false) {	
					Application.LoadLevel(stageInfo.levelName);
					Application.LoadLevelAdditive(stageInfo.battleWaveName);
				} else {
					GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
				}
			}
		}
	}
	
	/// <summary>
	/// Walks the progress list from its end and returns the first played entry whose stage is in
	/// the given chapter and mode, so the entry latest in list order wins. Returns null if none
	/// matches.
	/// </summary>
	public StageInfo getProgressStage (int chapterNameId, int hardMode) {
		for (int index=Inventory.mainInstance.stageProgressArray.Count-1; index >= 0; index--) {
			StageProgress stageProgress = Inventory.mainInstance.stageProgressArray[index];
			if (stageProgress.playCount <= 0) {
				continue;
			}
			StageInfo stageInfo = _stageInfoRes.getStage(stageProgress.stageId);
			if (stageInfo == null) {
				continue;
			}
			if (stageInfo.chapterNameId != chapterNameId) {
				continue;
			}
			if (stageInfo.hardMode != hardMode) {
				continue;
			}
			return stageInfo;
		}
		return null;
	}
	
	/// <summary>
	/// Searches the stage table from its end for the first stage in the given mode that requires
	/// stageId. If that stage's requirements pass it is selected, possibly in another chapter;
	/// otherwise the search stops and stageId itself is selected. An unknown stageId falls back to
	/// the chapter's first stage.
	/// </summary>
	private void autoSelectPreChapterStage (int chapterNameId, int hardMode, int stageId, bool enableNextStageId = false) {
		StageInfo preStageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageId);
		if (preStageInfo == null) {
			selectChapter(chapterNameId, hardMode);
		} else if (enableNextStageId == false) {
			selectChapter(preStageInfo.chapterNameId, preStageInfo.hardMode, preStageInfo.stageId);
		} else {
			for (int index = _stageInfoRes.stageInfoArray.Length-1; index >= 0; index--) {
				StageInfo stageInfo = _stageInfoRes.stageInfoArray[index];
				if (stageInfo == null) {
					continue;
				}
				if (stageInfo.hardMode == hardMode && stageInfo.reqStageId == preStageInfo.stageId) {
					int result = Inventory.mainInstance.isStageRequirementPass(stageInfo);
					if (result > 0) {
						selectChapter(stageInfo.chapterNameId, stageInfo.hardMode, stageInfo.stageId);
						return;
					}
					break;
				}
			}
			selectChapter(preStageInfo.chapterNameId, preStageInfo.hardMode, preStageInfo.stageId);
		}
	}

	/// <summary>
	/// Uses the same next-stage search as autoSelectPreChapterStage, but starts from the chapter's
	/// latest played stage as found by getProgressStage.
	/// </summary>
	private void autoSelectProgressChapterStage (int chapterNameId, int hardMode = 0, bool enableNextStageId = false) {
		StageInfo stageInfo = getProgressStage(chapterNameId, hardMode);
		if (stageInfo == null) {
			selectChapter(chapterNameId, hardMode);
		} else if (enableNextStageId == false) {
			selectChapter(stageInfo.chapterNameId, stageInfo.hardMode, stageInfo.stageId);
		} else {
			for (int index = _stageInfoRes.stageInfoArray.Length-1; index >= 0; index--) {
				StageInfo nextStageInfo = _stageInfoRes.stageInfoArray[index];
				if (nextStageInfo == null) {
					continue;
				}
				if (nextStageInfo.hardMode == hardMode && nextStageInfo.reqStageId == stageInfo.stageId) {
					int result = Inventory.mainInstance.isStageRequirementPass(nextStageInfo);
					if (result > 0) {
						selectChapter(nextStageInfo.chapterNameId, nextStageInfo.hardMode, nextStageInfo.stageId);
						return;
					}
					break;
				}
			}
			selectChapter(stageInfo.chapterNameId, stageInfo.hardMode, stageInfo.stageId);
		}
	}

	/// <summary>
	/// Rebuilds the list in stage-table order, keeping only stages with the given chapter and mode.
	/// The selection is the stage matching stageId, or index 0 when none matches; if no stage is
	/// listed, _selectedStageInfo is not reassigned.
	/// </summary>
	private void selectChapter (int chapterNameId, int hardMode, int stageId = 0) {
		_displayStageInfo.Clear ();
		_selectedStageInfoIndex = 0;
        foreach (StageInfo stageInfo in _stageInfoRes.stageInfoArray) {
			if (stageInfo == null) {
                continue;
            }
			if (stageInfo.hardMode == hardMode && stageInfo.chapterNameId == chapterNameId) {
				_displayStageInfo.Add(stageInfo);
				if (stageId == stageInfo.stageId) {
					_selectedStageInfoIndex = _displayStageInfo.Count - 1;
				}
			}
		}
		if (_displayStageInfo.Count > 0) {
			_selectedStageInfo = _displayStageInfo[_selectedStageInfoIndex];
		}
		updateState();
	}
	
	private void updateState () {
		// The arrows hide at the list ends, so a single stage hides both.
		_btnLeft._visible = _selectedStageInfoIndex == 0 ? false : true;
		_btnRight._visible = _selectedStageInfoIndex == _displayStageInfo.Count-1 ? false : true;
		
		// A result of 0 or less means the requirements are not met: start is disabled, the glow is
		// hidden and the lock picture is shown.
		int result = Inventory.mainInstance.isStageRequirementPass(_selectedStageInfo);

		_btnStart._disabled = result <= 0;
		_btnStartGlow._visible = result > 0;
		_mapLock._visible = result <= 0;
		
		// The prize preview uses only the first random reward. An item record is checked before a
		// character or supporter record, and a record with neither leaves an empty holder.
		_prizeItemCharSupporterInfo = null;
		if (_selectedStageInfo != null && _selectedStageInfo.rewardRandomItems.Length > 0) {
			_prizeItemCharSupporterInfo = new ItemCharSupporterInfo();
			RewardItemRec rewardItemRec = _selectedStageInfo.rewardRandomItems[0];
			if (rewardItemRec.itemInfo != null) {
				if (InvItemInfo.isQtyItem(rewardItemRec.itemInfo.itemClass)) {
					_prizeItemCharSupporterInfo.ItemData = InvItemData.createItemData(rewardItemRec.itemInfo, 1, 0);
				} else {
					_prizeItemCharSupporterInfo.ItemData = InvItemData.createItemData(rewardItemRec.itemInfo, 1, rewardItemRec.qtyMin);
				}
			} else if (rewardItemRec.charBaseInfo != null) {
				if (rewardItemRec.charBaseInfo is CharInfo) {
					_prizeItemCharSupporterInfo.CharAttrib = CharAttrib.createCharAttrib((CharInfo) rewardItemRec.charBaseInfo, 1);
				} else if (rewardItemRec.charBaseInfo is SupporterInfo) {
					_prizeItemCharSupporterInfo.SupporterAttrib = SupporterAttrib.createSupporterAttrib((SupporterInfo) rewardItemRec.charBaseInfo, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the rank list from ranks by copying each entry, sorting with RankInfoComparer and
	/// flagging an image load. The strip is shown only when there are entries.
	/// </summary>
	private void onGetGameFriendRank(string param) {
		_rankInfoList.Clear();

		List<GameCenter360FriendRank> ranks = new List<GameCenter360FriendRank>();
		if (ranks.Count > 0) {
			_zhengTaoStage360RankGroup._visible = true;
		
			foreach (GameCenter360FriendRank rank in ranks) {
				RankInfo rankInfo = new RankInfo();
				rankInfo._qid = rank.qid;
				rankInfo._nickname = rank.nick;
				rankInfo._rank = rank.rank;
				rankInfo._score = rank.score;
				rankInfo._imgUrl = rank.avatar;
				_rankInfoList.Add(rankInfo);
			}
			_rankInfoList.Sort(new RankInfoComparer());
			
			_loadImg = true;
		}
	}	
	
	void Update() {
		// The flag is cleared before the coroutine starts, so each load request starts one
		// coroutine.
		if (_loadImg == true) {
			_loadImg = false;
			StartCoroutine(loadImgTexture());
		}
	}
	
	/// <summary>
	/// Downloads avatars one at a time, waiting for each request to finish. A failed download
	/// leaves _img null, so the placeholder stays.
	/// </summary>
	IEnumerator loadImgTexture() {
		foreach (RankInfo info in _rankInfoList) {
			WWW www = new WWW(info._imgUrl);
			yield return www;
			
			if (www.error == null) {
				info._img = www.texture;
			}
		}
	}	
}
