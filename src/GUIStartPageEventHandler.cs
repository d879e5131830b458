using UnityEngine;

/// <summary>
/// Root handler of the start scene (Rfo_chi_begin, GUIMain._eventHandler). It inits every handler of
/// its object, shows the logo screen, then the sound page (GameConfig.DisplaySoundPage) or the start
/// page, and hands GUIMain's input to the overlays (popups, settings, credits) before the current
/// screen.
/// </summary>
public class GUIStartPageEventHandler : GUIStateHandler
{
	static GUIStartPageEventHandler _instance;

	public Texture2D _blackTexture;
	public AudioSource _musicAudioSource;

	bool _musicPlaying;

	public static GUIStartPageEventHandler Instance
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

		updateState(attachComponentTo<GUIZenvaliaLogoStateHandler>(gameObject));
	}

	void Update()
	{
		// The logo screen only reports that it is done; the next screen is chosen here.
		GUIZenvaliaLogoStateHandler logoStateHandler = _curStateHandler as GUIZenvaliaLogoStateHandler;
		if (logoStateHandler != null && logoStateHandler.IsFinishedDisplayLogo)
		{
			if (GameConfig.DisplaySoundPage)
			{
				updateState(attachComponentTo<GUISoundPageStateHandler>(gameObject));
			}
			else
			{
				updateState(attachComponentTo<GUIStartPageStateHandler>(gameObject));
			}
		}
	}

	public override string getName()
	{
		return "StartPageRoot";
	}

	void initSceneHandlers()
	{
		GUIStateHandler[] ownHandlers = GetComponentsInChildren<GUIStateHandler>();
		foreach (GUIStateHandler handler in getOverlayHandlers())
		{
			if (handler != null && System.Array.IndexOf(ownHandlers, handler) < 0)
			{
				handler.init();
			}
		}
	}

	/// <summary>
	/// Starts (true, only when background music is enabled) or stops the start-scene music.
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
			GUIPopupWaitServerStateHandler.Instance,
			producer
		};
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onButtonPressed(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		return base.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onListItemPressed(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		return base.onListItemPressed(componentGroup, listItemIndex, component);
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		foreach (GUIStateHandler overlay in getOverlayHandlers())
		{
			if (overlay != null && overlay != this && overlay.onDummyDrawComponent(componentGroup, listItemIndex, component))
			{
				return true;
			}
		}
		return base.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
