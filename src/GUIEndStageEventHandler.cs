using UnityEngine;

/// <summary>
/// Root handler of the GUI of a battle scene (GUIMain._eventHandler). During the fight it holds the
/// "Default" state; when BattleMain reports a win or a loss (WIN_REPORT / LOSE_REPORT) it enters the results screen
/// (GUIEndStageSurvivalStateHandler for the survival stage, GUIEndStageStateHandler otherwise).
/// GUIMain's input goes to the overlays, then to a running tutorial lesson, then to the current screen.
/// </summary>
public class GUIEndStageEventHandler : GUIStateHandler
{
	static GUIEndStageEventHandler _instance;

	public GuiTextureFont _itemQtyFont;
	public AudioClip _audioUpLevelEquip;
	public AudioClip _audioUpLevelRobot;

	BattleMain _battleMain;

	public static GUIEndStageEventHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void Start()
	{
		if (_instance != this)
		{
			return;
		}

		// GUIMain hands its input to the scene's root handler.
		if (GUIMain.Instance != null && GUIMain.Instance._eventHandler == null)
		{
			GUIMain.Instance._eventHandler = this;
		}

		initGUIStateHandler();
		initSceneHandlers();

		updateState(attachComponentTo<GUIDefaultStateHandler>(gameObject));
	}

	void Update()
	{
		// Nothing to do once a results screen is up (the results screens move on by themselves).
		if (_curStateHandler != null && !(_curStateHandler is GUIDefaultStateHandler))
		{
			return;
		}

		if (_battleMain == null)
		{
			GameObject battleMainObject = GameObject.Find("BattleMain");
			if (battleMainObject != null)
			{
				_battleMain = battleMainObject.GetComponent<BattleMain>();
			}
			if (_battleMain == null)
			{
				return;
			}
		}

		// The results come with the report state, after BattleMain's victory / defeat banner.
		BattleMain.InterfaceState state = _battleMain.state;
		if (state == BattleMain.InterfaceState.WIN_REPORT || state == BattleMain.InterfaceState.LOSE_REPORT)
		{
			StageInfo stageInfo = Inventory.mainInstance != null ? Inventory.mainInstance.battleStageInfo : null;
			if (stageInfo != null && StageInfo.IsSurvivalStage(stageInfo.stageId))
			{
				updateState(attachComponentTo<GUIEndStageSurvivalStateHandler>(gameObject));
			}
			else
			{
				updateState(attachComponentTo<GUIEndStageStateHandler>(gameObject));
			}
		}
	}

	public override string getName()
	{
		return "EndStageRoot";
	}

	void initSceneHandlers()
	{
		GUIStateHandler[] ownHandlers = GetComponentsInChildren<GUIStateHandler>();
		GUIStateHandler[] overlays = getOverlayHandlers();
		GUIStateHandler[] sceneHandlers = new GUIStateHandler[overlays.Length + 1];
		overlays.CopyTo(sceneHandlers, 0);
		sceneHandlers[overlays.Length] = GUITutorStateHandler.Instance;
		foreach (GUIStateHandler handler in sceneHandlers)
		{
			if (handler != null && System.Array.IndexOf(ownHandlers, handler) < 0)
			{
				handler.init();
			}
		}
	}

	GUIStateHandler[] getOverlayHandlers()
	{
		return new GUIStateHandler[] {
			GUIPopupStateHandler.Instance,
			GUIPopupSettingStateHandler.Instance,
			GUIPopupWaitServerStateHandler.Instance,
			GUIPopupCardStateHandler.Instance
		};
	}

	bool tutorActive()
	{
		return GUITutorStateHandler.Instance != null && GUITutorStateHandler.Instance.inTutorMode();
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (onCashGoldChangePressed(componentGroup, component))
		{
			return true;
		}
		// Overlays only answer their own groups, and while one is up the rest of the GUI is frozen.
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onButtonPressed(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		// A running lesson sees the press next; it returns true to keep it from the screen.
		if (tutorActive() && GUITutorStateHandler.Instance.onButtonPressed(componentGroup, listItemIndex, component))
		{
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	/// <summary>
	/// The CashGoldChange box (GUIMain.callBuyCashBox / callBuyGoldBox, over the results screens):
	/// btnClose closes it; btnBuy closes it and goes back to the camp, which opens the shop on the
	/// page the box offers (as the level-up screen's chargeGoldcoin / chargeCash popups do).
	/// </summary>
	bool onCashGoldChangePressed(GUIMain.GUIComponentGroup componentGroup, GUIMain.GUIComponent component)
	{
		string shopPage = GUIShangChengStateHandler.cashGoldChangeShopPage(componentGroup._groupName);
		if (shopPage == null)
		{
			return false;
		}
		if (component._name == "btnBuy" || component._name == "btnClose")
		{
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
			GUIMain.Instance.setFreezeGUI(false);
		}
		if (component._name == "btnBuy")
		{
			GUIMainEventHandler.DefaultState(shopPage);
			GUIEndStageUpLevelStateHandler.back();
		}
		return true;
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Overlays only answer their own groups, and while one is up the rest of the GUI is frozen.
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onListItemPressed(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		// A running lesson sees the press next; it returns true to keep it from the screen.
		if (tutorActive() && GUITutorStateHandler.Instance.onListItemPressed(componentGroup, listItemIndex, component))
		{
			return true;
		}
		return base.onListItemPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (GUITutorStateHandler.Instance != null && GUITutorStateHandler.Instance.onDummyDrawComponent(componentGroup, listItemIndex, component))
		{
			return true;
		}
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onDummyDrawComponent(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		if (GUIShangChengStateHandler.drawCashGoldChangeTips(componentGroup, component))
		{
			return true;
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
