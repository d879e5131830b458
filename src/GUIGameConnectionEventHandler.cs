/*
 * Bridges server connection events to the GUI. In online mode, init subscribes to the connection's
 * result-state and game-status events, and OnDestroy unsubscribes. Every frame, Update freezes the
 * GUI behind a wait-server display while a command is executing, unless a popup or the tutorial is
 * active. Failed results and statuses become popups owned by this handler, and their OK or Cancel
 * buttons trigger reconnect, relogin and a return to the start scene.
 */
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class GUIGameConnectionEventHandler : GUIStateHandler, PopupHandler
{
	public GUIGameConnectionEventHandler()
	{
	}
	
	public override void init()
	{
		setGameConnectionEventHandler(true);	
	}
	
	/// <summary>
	/// True only while this handler has put up the wait display, so the unfreeze branch runs once
	/// per freeze and never undoes a freeze set elsewhere.
	/// </summary>
	private bool _flagFreezeGUI = false;
	
	private void setGameConnectionEventHandler(bool flag)
	{
		if(!GameConfig.OnlineMode)
			return;
		
		if(GameConnectionEvent.Instance == null)
			return;
		
		if(flag)
		{
			GameConnectionEvent.Instance.resultStateEvent += new GameConnectionEvent.OnResultStateDelegate(gameConnectionResultState);
			GameConnectionEvent.Instance.checkGameStatusEvent += new GameConnectionEvent.OnCheckGameStatusDelegate(checkGameStatus);
		}
		else
		{
			// Removal uses a new delegate instance; C# delegate equality compares target and
			// method, so this detaches the handlers added in init.
			GameConnectionEvent.Instance.resultStateEvent -= new GameConnectionEvent.OnResultStateDelegate(gameConnectionResultState);
			GameConnectionEvent.Instance.checkGameStatusEvent -= new GameConnectionEvent.OnCheckGameStatusDelegate(checkGameStatus);
		}
	}
	
    void OnDestroy()
    {
		setGameConnectionEventHandler(false);
	}
	
	void Update()
	{
		// While a popup is shown or the tutorial is running, the check is skipped entirely, so a
		// freeze raised earlier stays in place until both clear.
		if(GUIPopupStateHandler.Instance == null 
			|| ! GUIPopupStateHandler.Instance.hasPopup())
		{
			// check in tutor mode
			if(GUITutorStateHandler.Instance == null 
				|| ! GUITutorStateHandler.Instance.inTutorMode()
			)
			{
		        if(GameConnectionEvent.Instance != null)
		        {
		            bool isFreeze = GameConnectionEvent.Instance.isExcutingCmd();
		            if(isFreeze)
		            {
		                // A freeze already in place in GUIMain is left alone, and _flagFreezeGUI
		                // stays unchanged in that case.
		                if(!GUIMain.Instance._freezeGUI)
		                {
							if(GUIPopupWaitServerStateHandler.Instance != null)
							{
								GUIPopupWaitServerStateHandler.Instance.display();
							}
							else
							{
								// The waitServer group is marked non-freezable before freezing, so
								// it stays usable while everything else is locked.
								GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
								GUIMain.Instance.setFreezeGUI(isFreeze);
							}
							
			                _flagFreezeGUI = true;
		                }
		            }
		            else
		            {
		                if(_flagFreezeGUI)
		                {
							if(GUIPopupWaitServerStateHandler.Instance != null)
							{
								GUIPopupWaitServerStateHandler.Instance.hide();
							}
							else
							{
								// In this fallback path the non-freezable group is cleared and
								// the GUI is unfrozen.
								GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
								GUIMain.Instance.setFreezeGUI(false);
							}

			                _flagFreezeGUI = false;
		                }
		            }
		        }
			}
		}
	}
	
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
		// checkGameStatus and requireLogin share one response: OK relogs in and reloads the start
		// scene.
		if(popupId == "requireLogin" || popupId == "checkGameStatus")
		{
	        if(buttonType == PopupButtonType.OK)
			{
				GameConnectionEvent.Instance.relogin();
				Application.LoadLevel("Rfo_chi_begin");
			}
			return true;
		}
		else if(popupId == "networkError")
		{
	        // For a network error, OK retries the connection, while Cancel abandons it and returns
	        // to the start scene.
	        if(buttonType == PopupButtonType.OK)
			{
				GameConnectionEvent.Instance.reconnect();
			}
			else
			{
				GameConnectionEvent.Instance.relogin();
				Application.LoadLevel("Rfo_chi_begin");
			}
			return true;
		}			
		else if(popupId == "downloadNewVersion")
		{
	        if(buttonType == PopupButtonType.OK)
			{
				// The download link is picked by the current server id before relogging in.
				Application.OpenURL(GameConfig.DownloadLink[(int)GameConfig.GameServerID]);
				GameConnectionEvent.Instance.relogin();
				Application.LoadLevel("Rfo_chi_begin");
			}
		}
		
		return false;
    }
	
    private void gameConnectionResultState(GameConnection.ResultState state)
	{
		PopupInfo popupInfo = null;
		switch(state)
		{
		case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
			{
				popupInfo = PopupInfo.Create(
					this, "requireLogin", 
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				break;
			}
		case GameConnection.ResultState.STATE_BUSY:
			{
				// No handler is passed for the busy popup, so its button press is not routed to
				// onPopupButtonPressed here.
				popupInfo = PopupInfo.Create(
					null, "stateBusy", 
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 19),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				break;
			}
		case GameConnection.ResultState.STATE_NETWORK_ERROR:
			{
				popupInfo = PopupInfo.Create(
					this, "networkError", 
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 6),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				break;
			}
		// A finished state raises no popup; any state without a case is only logged.
		case GameConnection.ResultState.STATE_FINISHED:
			{
				break;
			}
		default:
			Debug.Log("uncatched state: " + state);
			break;
		}
	}

    private void checkGameStatus(bool result, string statusCode)
	{
		if(!result)
		{
			PopupInfo popupInfo = null;
			// Each failure code selects a different popup text entry, and any code not listed
			// falls back to a generic one. Only "-2" may change the popup id, and only when a
			// download link exists for the current server.
			if(statusCode == "-99")
			{
				popupInfo = PopupInfo.Create(
					this, "checkGameStatus",
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 60),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			}
			else if(statusCode == "-1")
			{
				popupInfo = PopupInfo.Create(
					this, "checkGameStatus",
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			}
			else if(statusCode == "-2")
			{
				if(GameConfig.DownloadLink[(int)GameConfig.GameServerID] != null)
				{
					popupInfo = PopupInfo.Create(
						this, "downloadNewVersion", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
				}
				else
				{
					popupInfo = PopupInfo.Create(
						this, "checkGameStatus",
						TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
				}
			}
			else if(statusCode == "-3")
			{
				popupInfo = PopupInfo.Create(
					this, "checkGameStatus",
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 56),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			}
			else if(statusCode == "-4")
			{
				popupInfo = PopupInfo.Create(
					this, "checkGameStatus",
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 57),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			}
			else
			{
				popupInfo = PopupInfo.Create(
					this, "checkGameStatus", 
					TextResLang.get(GameConfig.TextResGroupEnum.Popup, 3),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			}
			if(GUIPopupStateHandler.Instance != null)
			{
				// Any "login" popup is removed before the status popup is added, so the two are
				// not shown together. Without a popup handler instance, the failure is dropped
				// silently.
				GUIPopupStateHandler.Instance.removePopup("login");
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
		}
	}
}
