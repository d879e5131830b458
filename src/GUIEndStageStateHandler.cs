/*
 * Drives the end-of-stage screen for one battle. Each frame it polls the battle's state once until
 * a win or loss shows up, then runs the matching handler exactly once. On a win it grants the
 * rewards, saves, and counts the cash display up over time. On a loss it saves progress and plays
 * a pop-in animation. Drawing, button presses, the VIP popup and the purchase callbacks all read
 * the same fields those handlers fill in.
 */
using UnityEngine;

/// <summary>
/// Receives GUI drawing and button callbacks as a state handler, popup results as a PopupHandler,
/// and item-mall purchase results as an ItemmallPayStateListener.
/// </summary>
public class GUIEndStageStateHandler : GUIStateHandler, PopupHandler, ItemmallPayStateListener
{
	private GUICharIconHandler _charIconHandler;

	private bool _checkedState;

	private bool _isWin;

	private BattleMain _battleMain;

	private int _reserveCash;

	private int _totalWinCash;

	/// <summary>
	/// Set by onStageWin to the random item rolled for this win; null until a win is processed,
	/// which keeps the card and paid box inert.
	/// </summary>
	private GUIEndStageStateHandler.ResourceInfo _itemReward;

	private GuiTextureFont _guiTextureFont;

	private GUIMain.GUIComponent _btnPaidBox;

	private GUIMain.GUIComponentGroup _winGroup;

	private GUIMain.GUIComponentGroup _loseGroup;

	private AnimationCurve _animationCurve;

	private int _grade;

	private float _startAnimTime;

	/// <summary>
	/// Win cash-count phase: 0 waits to start, 1 counts up, and 2 leaves the final total on screen.
	/// </summary>
	private int _animStep;

	/// <summary>
	/// Cash value shown by the "cash" label, rewritten each frame while _animStep is 1.
	/// </summary>
	private int _animTotalCash;

	private int _animLevel;

	private int _animExp;

	private AnimationCurve _endStageLoseGroupAnimCurve;

	public float _endStageLoseGroupAnimCurveTime;

	public override string getName()
	{
		return "EndStage";
	}

	public override void init()
	{
		this._charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(base.gameObject);
		// Looks the battle up by GameObject name, so a scene object called "BattleMain" with that
		// component must exist before init runs.
		this._battleMain = GameObject.Find("BattleMain").GetComponent<BattleMain>();
		this._guiTextureFont = GUIEndStageEventHandler.Instance._itemQtyFont;
		this._winGroup = GUIMain.Instance.getGUIComponentGroup("endStageWin");
		this._loseGroup = GUIMain.Instance.getGUIComponentGroup("endStageLose");
		this._btnPaidBox = GUIMain.Instance.getGUIComponent(this._winGroup, "btnPaidBox");
		// Goes from 0 to 1 over 1.34 seconds, matching the length the count-up phase checks for in
		// Update.
		Keyframe[] keys = new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1.34f, 1f)
		};
		this._animationCurve = new AnimationCurve(keys);
	}

	private void Update()
	{
		// _checkedState makes the win or lose handler run only once, even though the battle stays
		// in those states for many frames.
		if (!this._checkedState)
		{
			if (this._battleMain.state == BattleMain.InterfaceState.WINNING || this._battleMain.state == BattleMain.InterfaceState.WIN_REPORT)
			{
				this._checkedState = true;
				this._isWin = true;
				this.onStageWin();
			}
			else if (this._battleMain.state == BattleMain.InterfaceState.LOSING || this._battleMain.state == BattleMain.InterfaceState.LOSE_REPORT)
			{
				this._checkedState = true;
				this._isWin = false;
				this.onStageLose();
			}
		}
		if (this._isWin)
		{
			if (this._animStep == 0)
			{
				// Step 0 moves to step 1 only while no more than one second has passed since
				// _startAnimTime, restarting the timer and playing the cash sound.
				if (this._startAnimTime + 1f >= Time.realtimeSinceStartup)
				{
					this._startAnimTime = Time.realtimeSinceStartup;
					this._animStep = 1;
					this._battleMain.playSoundOneShot(this._battleMain.cashSound);
				}
			}
			else if (this._animStep == 1)
			{
				float animTime = Time.realtimeSinceStartup - this._startAnimTime;
				if (animTime >= 1.34f)
				{
					this._startAnimTime = Time.realtimeSinceStartup;
					this._animStep = 2;
					// Snaps to the exact final total so curve rounding never leaves the display
					// short.
					this._animTotalCash = this._reserveCash + this._totalWinCash;
				}
				else
				{
					// For example, with _reserveCash 0 and _totalWinCash 200, a curve value of 0.5
					// shows 100; the float product is truncated by the int cast.
					this._animTotalCash = (int)(this._reserveCash + this._totalWinCash * this._animationCurve.Evaluate(animTime));
				}
			}
		}
	}

	public override void enterState(EnterStateParam param)
	{
		this._charIconHandler.enterState(param);
		// Clears the starting cash that the count-up adds to.
		this._reserveCash = 0;
	}

	public override void leaveState()
	{
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string name = component._name;
		if (name != null)
		{
			if (name == "btnLeave")
			{
				GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIEndStageUpLevelStateHandler>(base.gameObject);
				GUIEndStageEventHandler.Instance.updateState(stateHandler, null);
				return true;
			}
			if (name == "btnPaidBox")
			{
				// Does nothing unless a win has rolled an item record, but the press is still
				// reported as handled.
				if (this._isWin && this._itemReward != null && this._itemReward._rewardItemRec != null)
				{
					if (Inventory.mainInstance.vipLevel > 0)
					{
						// VIP players receive the kill cash and the rolled item a second time. The
						// total is doubled and the count-up restarts from _reserveCash so the new
						// total animates in.
						this.onStageKillNPCReward();
						Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, this._itemReward._rewardItemRec, this._itemReward._qty);
						this._totalWinCash *= 2;
						this._animStep = 0;
						this._startAnimTime = Time.realtimeSinceStartup;
						this._animTotalCash = this._reserveCash;
						Inventory.mainInstance.saveGame();
						PopupInfo popupInfo = PopupInfo.Create(null, "PaidOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 27), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f, -1);
						GUIPopupStateHandler.Instance.addPopup(popupInfo);
						// Hiding the button stops the bonus from being claimed again on this
						// screen.
						this._btnPaidBox._visible = false;
					}
					else
					{
						// Registers this handler, so onPopupButtonPressed receives the
						// "RequireVIP" answer.
						PopupInfo popupInfo = PopupInfo.Create(this, "RequireVIP", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 156), 1), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f, -1);
						GUIPopupStateHandler.Instance.addPopup(popupInfo);
					}
				}
				return true;
			}
			if (name == "btnDummy")
			{
				GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIEndStageUpLevelStateHandler>(base.gameObject);
				GUIEndStageEventHandler.Instance.updateState(stateHandler, null);
				return true;
			}
		}
		return true;
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if (popupId == "RequireVIP")
		{
			// Only in offline mode does OK open the item mall, whose load result arrives in
			// loadItemmallResult.
			if (buttonType == PopupButtonType.OK && !GameConfig.OnlineMode)
			{
				OfflineManager.Instance.ResourceLoader.loadItemmall(this.loadItemmallResult);
			}
			return true;
		}
		// Returning false leaves popups with other ids to other handlers.
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;
		if (groupName == "endStageWin")
		{
			if (name == "cash")
			{
				GUI.Label(rect, this._animTotalCash.ToString(), GUIMain._middleCenterNumLabel);
				return true;
			}
			if (name == "grade")
			{
				// The grade picks a texture by index; an index past the list draws nothing. The
				// texture is centred horizontally within the component's rect at its own size.
				if (this._grade < component._texture2DList.Length)
				{
					Texture2D texture2D = component._texture2DList[this._grade];
					rect.x += (rect.width - texture2D.width) / 2f;
					rect.width = texture2D.width;
					rect.height = texture2D.height;
					GUI.DrawTexture(rect, texture2D);
				}
				return true;
			}
			if (name == "card")
			{
				if (this._itemReward != null)
				{
					this._charIconHandler.drawCard(rect, this._itemReward._itemCharSupporterInfo, true, true, false);
					// The card opens a detail popup only when the reward type allows it and the
					// invisible button over it is pressed.
					if (ItemCharSupporterInfo.canDisplayPopupCard(this._itemReward._itemCharSupporterInfo) && GUIMain.Instance.drawDummyButton(rect))
					{
						GUIPopupCardStateHandler.Instance.display(this._itemReward._itemCharSupporterInfo, false);
					}
				}
				return true;
			}
			if (name == "playTime")
			{
				int seconds = this._battleMain.battleDuration % 60;
				int minutes = this._battleMain.battleDuration / 60 % 60;
				int hours = this._battleMain.battleDuration / 3600;
				// Seconds, minutes and hours fill placeholders 0, 1 and 2, so 3725 seconds prints
				// "01:02:05".
				GUI.Label(rect, string.Format("{2:00}:{1:00}:{0:00}", seconds, minutes, hours), GUIMain._middleCenterNumLabel);
				return true;
			}
		}
		else if (groupName == "endStageLose")
		{
			float animTime = Time.realtimeSinceStartup - this._endStageLoseGroupAnimCurveTime;
			// During the first second after a loss, only bg, lose and grade are drawn, with tint
			// and scale from the lose curve. Every other lose-group component, including btnDummy,
			// is swallowed by returning true.
			if (animTime < 1f)
			{
				if (name == "bg" || name == "lose" || name == "grade")
				{
					Color white = Color.white;
					// The curve peaks at 1.2 at 0.75 seconds, so alpha is clamped to 1 while the
					// scale is allowed to overshoot.
					white.a = Mathf.Min(1f, this._endStageLoseGroupAnimCurve.Evaluate(animTime));
					GUI.color = white;
					GUIUtility.ScaleAroundPivot(new Vector2(this._endStageLoseGroupAnimCurve.Evaluate(animTime), this._endStageLoseGroupAnimCurve.Evaluate(animTime)), new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f));
					GUI.DrawTexture(rect, component._texture2DList[0]);
				}
				return true;
			}
			if (name == "btnDummy")
			{
				if (GUIMain.Instance.drawDummyButton(rect))
				{
					// After the intro, pressing the invisible button is forwarded through
					// GUIMain's button dispatch.
					GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
				}
				return true;
			}
		}
		// Returns false for any component this method does not handle.
		return false;
	}

	/// <summary>
	/// Fills a caller-supplied ResourceInfo from a reward record and a rolled quantity. Record
	/// types other than NONE and CASH set only _rewardItemRec.
	/// </summary>
	public static void rewardItemRecToResourceInfo(RewardItemRec rewardItemRec, int qty, GUIEndStageStateHandler.ResourceInfo resourceInfo)
	{
		resourceInfo._rewardItemRec = rewardItemRec;
		switch (rewardItemRec.resourceType)
		{
		case Inventory.QuantityResourceEnum.NONE:
			if (rewardItemRec.itemInfo != null)
			{
				InvItemData invItemData = null;
				// Stackable items keep the roll as a count. Other items become a single item, and
				// the roll is passed as the third createItemData argument.
				if (InvItemInfo.isQtyItem(rewardItemRec.itemInfo.itemClass))
				{
					resourceInfo._qty = qty;
					invItemData = InvItemData.createItemData(rewardItemRec.itemInfo, qty, 0);
				}
				else
				{
					resourceInfo._qty = 1;
					invItemData = InvItemData.createItemData(rewardItemRec.itemInfo, 1, qty);
				}
				resourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
				resourceInfo._itemCharSupporterInfo.ItemData = invItemData;
			}
			else if (rewardItemRec.charBaseInfo != null)
			{
				// Characters and supporters always count as one; the roll is passed into the
				// attribute factory instead.
				resourceInfo._qty = 1;
				if (rewardItemRec.charBaseInfo is CharInfo)
				{
					resourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
					resourceInfo._itemCharSupporterInfo.CharAttrib = CharAttrib.createCharAttrib((CharInfo)rewardItemRec.charBaseInfo, qty);
				}
				else if (rewardItemRec.charBaseInfo is SupporterInfo)
				{
					resourceInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
					resourceInfo._itemCharSupporterInfo.SupporterAttrib = SupporterAttrib.createSupporterAttrib((SupporterInfo)rewardItemRec.charBaseInfo, qty);
				}
			}
			break;
		case Inventory.QuantityResourceEnum.CASH:
			resourceInfo._cash = qty;
			resourceInfo._qty = qty;
			break;
		}
	}

	private void onStageKillNPCReward()
	{
		// Adds the battle's kill cash to the inventory. Called on every win, and again by the VIP
		// paid box.
		Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.CASH, this._battleMain.cashToAdd);
	}

	private void onStageWin()
	{
		this._winGroup._visible = true;
		this._loseGroup._visible = false;
		this.onStageKillNPCReward();
		this._totalWinCash += this._battleMain.cashToAdd;
		// First clears of a stage pay rewardCash; replays pay replayRewardCash.
		if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId))
		{
			this._totalWinCash += Inventory.mainInstance.battleStageInfo.rewardCash;
		}
		else
		{
			this._totalWinCash += Inventory.mainInstance.battleStageInfo.replayRewardCash;
		}
		RewardItemRec[] rewardItems = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
		// When a drop material is configured and the player holds fewer than 10 of it, a copy of
		// the stage's reward table gets one extra entry. That entry is a single unit of the
		// material with probability 20.
		if (GameConfig.StageDropMaterialId > 0 && Inventory.mainInstance.getItemQtyX(GameConfig.StageDropMaterialId) < 10)
		{
			RewardItemRec[] withMaterial = new RewardItemRec[rewardItems.Length + 1];
			for (int i = 0; i < rewardItems.Length; i++)
			{
				withMaterial[i] = rewardItems[i];
			}
			RewardItemRec materialRec = new RewardItemRec();
			materialRec.itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(GameConfig.StageDropMaterialId);
			materialRec.qtyMin = 1;
			materialRec.qtyMax = 1;
			materialRec.probability = 20;
			withMaterial[rewardItems.Length] = materialRec;
			rewardItems = withMaterial;
		}
		RewardItemRec reward = RewardItemRec.randomRewardItem(rewardItems);
		int qty = reward.qtyRandom();
		this._itemReward = new GUIEndStageStateHandler.ResourceInfo();
		GUIEndStageStateHandler.rewardItemRecToResourceInfo(reward, qty, this._itemReward);
		// The item is granted and the stage progress recorded before the save at the end, so both
		// are persisted together.
		Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, reward, qty);
		Inventory.mainInstance.updateStageProgress(Inventory.mainInstance.battleStageInfo.stageId, true, true, this._battleMain.battleDuration, this._battleMain.killCount, this._battleMain.maxChainCount, false);
		// Resets the count-up to step 0 from _reserveCash, starting now.
		this._animStep = 0;
		this._startAnimTime = Time.realtimeSinceStartup;
		this._animTotalCash = this._reserveCash;
		this._grade = this.calcGrade();
		// Achievement reporting is skipped when no OfflineManager instance exists.
		if (OfflineManager.Instance != null)
		{
			OfflineManager.Instance.updateAchievementQuest("COMBO_GE", this._battleMain.maxChainCount, 0);
		}
		Inventory.mainInstance.saveGame();
	}

	/// <summary>
	/// The grade equals the number of dead player-team members while it is 0, 1 or 2; three or more
	/// also map to 0.
	/// </summary>
	private int calcGrade()
	{
		int deadCount = this._battleMain.playerTeamDeadCount();
		if (deadCount >= 3)
		{
			deadCount = 0;
		}
		return deadCount;
	}

	private void onStageLose()
	{
		this._winGroup._visible = false;
		this._loseGroup._visible = true;
		// Progress is recorded only if a stage is set. The save runs either way.
		if (Inventory.mainInstance.battleStageInfo != null)
		{
			Inventory.mainInstance.updateStageProgress(Inventory.mainInstance.battleStageInfo.stageId, this._battleMain._isFinish, false, this._battleMain.battleDuration, this._battleMain.killCount, this._battleMain.maxChainCount, false);
		}
		Inventory.mainInstance.saveGame();
		// The lose curve is built once and reused on later losses. It scales from 0.5 up to 1.2 at
		// 0.75 seconds, then settles to 1 at 1 second.
		if (this._endStageLoseGroupAnimCurve == null)
		{
			Keyframe[] keys = new Keyframe[]
			{
				new Keyframe(0f, 0.5f),
				new Keyframe(0.75f, 1.2f),
				new Keyframe(1f, 1f)
			};
			this._endStageLoseGroupAnimCurve = new AnimationCurve(keys);
		}
		this._endStageLoseGroupAnimCurveTime = Time.realtimeSinceStartup;
	}

	private void loadItemmallResult(bool result, GameItemmallData itemmallData)
	{
		if (result)
		{
			// Passes this object as the purchase listener, so the outcome comes back through
			// purchaseSuccessful and the other listener methods.
			GUIShangChengStateHandler.buyVip(itemmallData._dataList, this);
		}
	}

	public void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail)
	{
		// Maps the bought product identifier to VIP level 1 or 2; other products are ignored.
		if (itemmallPurchaseDetail._productIdentifier == GameConfig.VIP1_IDENTIFIER)
		{
			GUIShangChengStateHandler.buyVipResult(1, true);
		}
		else if (itemmallPurchaseDetail._productIdentifier == GameConfig.VIP2_IDENTIFIER)
		{
			GUIShangChengStateHandler.buyVipResult(2, true);
		}
	}

	public void purchaseCancelled()
	{
	}

	public void purchaseFailed(string error)
	{
	}

	/// <summary>
	/// Editor context-menu action that forces the win path without waiting for the battle, setting
	/// the battle state to WINNING.
	/// </summary>
	[ContextMenu("WinGame")]
	public void WinGame()
	{
		this._checkedState = true;
		this._isWin = true;
		this._battleMain.state = BattleMain.InterfaceState.WINNING;
		this.onStageWin();
	}

	/// <summary>
	/// Display-side summary of one reward: the source record, cash amount, quantity, and card data
	/// for drawing.
	/// </summary>
	public class ResourceInfo
	{
		public RewardItemRec _rewardItemRec;

		public int _cash;

		public int _qty;

		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}
}
