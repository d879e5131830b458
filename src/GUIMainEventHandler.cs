using UnityEngine;

/// <summary>
/// Root handler of the camp scene (GUIMain._eventHandler). It inits every handler of its object,
/// keeps the menu bar (GUIMenuHandler) as a permanent handler, enters the screen chosen before the
/// scene was loaded (DefaultState) and hands GUIMain's input to the overlays (popups, settings,
/// sort, card popup, credits; each answers only its own groups), then to a running tutorial lesson
/// (which keeps every press but the one it points at), then to the menu bar and last to the
/// current screen.
/// </summary>
public class GUIMainEventHandler : GUIStateHandler
{
	static GUIMainEventHandler _instance;

	/// <summary>
	/// Name of the camp screen to open on the next camp start; null or empty opens the main screen.
	/// Set by DefaultState (from the battle results) and used once.
	/// </summary>
	static string _defaultStateName;

	public UnitPreviewer _unitPreviewer;
	public CardMenu _carMenu;
	public GuiTextureFont[] _guiTextureFontList;
	public AudioSource _musicAudioSource;
	public AudioClip _audioUpLevelRobot;
	public AudioClip _audioUpLevelEquip;
	public AudioClip _audioDrawEgg;

	GUIMenuHandler _menuHandler;
	bool _musicPlaying;

	public static GUIMainEventHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Chooses the screen the camp opens with next time it is loaded: "" / null main, "QiangFa",
	/// "ShangCheng", "chargeGoldcoin", "chargeCash", "ZhengTao", "AllyBacking", "BuZheng".
	/// </summary>
	public static void DefaultState(string stateName = null)
	{
		_defaultStateName = stateName;
	}

	void Awake()
	{
		// Only the first instance is kept; a later duplicate destroys its own object.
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

		// The menu bar is always there; it is drawn with every camp screen and gets the input that
		// the current screen does not take.
		_menuHandler = attachComponentTo<GUIMenuHandler>(gameObject);

		if (GameConfig.EnableBackgroundMusic)
		{
			playMusic(true);
		}

		enterDefaultState();
	}

	public override string getName()
	{
		return "MainEventHandler";
	}

	/// <summary>
	/// Overlay singletons kept on other objects of the scene are not reached by initGUIStateHandler;
	/// they are inited here.
	/// </summary>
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

	void enterDefaultState()
	{
		string stateName = _defaultStateName;
		// Used once: the next camp start opens the main screen unless it is chosen again.
		_defaultStateName = null;

		GUIStateHandler stateHandler = null;
		EnterStateParam param = null;
		if (stateName == "QiangFa")
		{
			stateHandler = attachComponentTo<GUIQiangFaChoiceStateHandler>(gameObject);
		}
		else if (stateName == "ShangCheng")
		{
			stateHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
		}
		else if (stateName == "chargeGoldcoin" || stateName == "chargeCash")
		{
			stateHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
			EnterStateStringParam stringParam = new EnterStateStringParam();
			stringParam._stringParam = stateName;
			param = stringParam;
		}
		else if (stateName == "ZhengTao" || stateName == "AllyBacking")
		{
			// Back to the stage list of the stage last played.
			stateHandler = attachComponentTo<GUIZhengTaoStageStateHandler>(gameObject);
			EnterStateStringParam stringParam = new EnterStateStringParam();
			stringParam._stringParam = "PreStage";
			param = stringParam;
		}
		else if (stateName == "BuZheng")
		{
			stateHandler = attachComponentTo<GUIBuZhengStateHandler>(gameObject);
		}
		else
		{
			stateHandler = attachComponentTo<GUIMainStateHandler>(gameObject);
		}

		updateState(stateHandler, param);
	}

	public GuiTextureFont getGUITextureFont(string name)
	{
		if (_guiTextureFontList != null)
		{
			foreach (GuiTextureFont font in _guiTextureFontList)
			{
				if (font != null && font.name == name)
				{
					return font;
				}
			}
		}
		foreach (GuiTextureFont font in GetComponentsInChildren<GuiTextureFont>())
		{
			if (font.name == name)
			{
				return font;
			}
		}
		return null;
	}

	/// <summary>
	/// Starts (true, only when background music is enabled) or stops the camp music.
	/// </summary>
	public void playMusic(bool play)
	{
		if (_musicAudioSource == null)
		{
			return;
		}
		if (play && GameConfig.EnableBackgroundMusic)
		{
			if (!_musicPlaying)
			{
				_musicAudioSource.Play();
				_musicPlaying = true;
			}
		}
		else
		{
			_musicAudioSource.Stop();
			_musicPlaying = false;
		}
	}

	/// <summary>
	/// The handlers drawn over the screens; each one only answers its own groups.
	/// </summary>
	GUIStateHandler[] getOverlayHandlers()
	{
		GUIProducerStateHandler producer = null;
		if (GUIPopupSettingStateHandler.Instance != null)
		{
			producer = GUIPopupSettingStateHandler.Instance.GetComponent<GUIProducerStateHandler>();
		}
		return new GUIStateHandler[] {
			GUIPopupStateHandler.Instance,
			GUIPopupSettingStateHandler.Instance,
			GUIPopupSortStateHandler.Instance,
			GUIPopupWaitServerStateHandler.Instance,
			GUIPopupCardStateHandler.Instance,
			producer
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
		if (_menuHandler != null && _menuHandler.onButtonPressed(componentGroup, listItemIndex, component))
		{
			return true;
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	/// <summary>
	/// The CashGoldChange box (GUIMain.callBuyCashBox / callBuyGoldBox, over any camp screen):
	/// btnBuy closes it and opens the shop on the page it offers (chargeCash / chargeGoldcoin),
	/// btnClose closes it and leaves the screen below as it was.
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
			GUIStateHandler shop = attachComponentTo<GUIShangChengStateHandler>(gameObject);
			EnterStateStringParam param = new EnterStateStringParam();
			param._stringParam = shopPage;
			updateState(shop, param);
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
		if (_menuHandler != null && _menuHandler.onListItemPressed(componentGroup, listItemIndex, component))
		{
			return true;
		}
		return base.onListItemPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// The tutorial draws its own groups (tutorBg, tutorTips) whether or not a lesson runs.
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
		if (_menuHandler != null && _menuHandler.onDummyDrawComponent(componentGroup, listItemIndex, component))
		{
			return true;
		}
		if (componentGroup._groupName == "playerInfo" && drawPlayerInfo(component))
		{
			return true;
		}
		if (GUIShangChengStateHandler.drawCashGoldChangeTips(componentGroup, component))
		{
			return true;
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}

	/// <summary>
	/// The player's status on the lobby (group "playerInfo"): name, level, cash, gold coins and
	/// battle energy against its maximum.
	/// </summary>
	bool drawPlayerInfo(GUIMain.GUIComponent component)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null)
		{
			return false;
		}
		string text;
		switch (component._name)
		{
		case "playerName":
			text = inventory.playerName;
			break;
		case "level":
			text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 18) + " " + inventory.kingLevel;
			break;
		case "cash":
			text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8) + " " + inventory.cash;
			break;
		case "goldcoin":
			text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9) + " " + inventory.goldcoin;
			break;
		case "energy":
			text = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 10) + " " + inventory.battleEnergy + "/" + inventory.BattleEnergyMax;
			break;
		default:
			return false;
		}
		GUI.Label(component._rect, text, GUIMain._middleLeftLabel);
		return true;
	}
}
