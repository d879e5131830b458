/*
 * Runs the start scene on a directory from NewDataDir with command strings such as waits, taps at
 * points or on named buttons, and typing. It then checks the printed output, the current scene,
 * the game's static instances and the save file. Several tests call Play again on the same
 * directory to start over from what the earlier run left there, and the Runner that Play returns
 * takes further commands through Execute.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// The start scene: logo, start page, offline login, save game, settings.
public class BeginSceneTests
{
	/// <summary>
	/// First-run script shared by several tests: register is tapped once before any name is typed,
	/// then the nickname field is tapped, Hero is typed and register is tapped again, so a later
	/// run on the same directory finds a named player.
	/// </summary>
	static readonly string[] newPlayer = { "wait 4", "tapat 480 320", "tap loginSetNickName btnRegisterNickname", "wait 1",
		"tap loginSetNickName nickname", "type Hero", "tap loginSetNickName btnRegisterNickname", "wait 3" };

	string SaveFile(string dir)
	{
		// Uses the game's own file name, so tests read and rewrite the very save the game writes.
		return Path.Combine(dir, Inventory.saveFilename);
	}

	[Fact]
	public void NewPlayerNamesHimselfAndReachesTheCampWithTheNameSaved()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Play(dir, output, newPlayer);
		Assert.Contains("scene: Rfo_chi_camp", output.ToString());
		Assert.Equal("Hero", Inventory.mainInstance.playerName);
		Assert.Contains("\"Hero\"", File.ReadAllText(SaveFile(dir)));
	}

	[Fact]
	public void TraditionalNicknameEntersTheCampInSimplifiedCharacters()
	{
		Play(NewDataDir(), new StringWriter(), "wait 4", "tapat 480 320", "tap loginSetNickName nickname", "type 諸葛亮",
			"tap loginSetNickName btnRegisterNickname", "wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		// A name typed in traditional characters must be stored in simplified ones; of the three
		// characters, only the first differs between the two strings.
		Assert.Equal("诸葛亮", Inventory.mainInstance.playerName);
	}

	[Fact]
	public void ReturningPlayerGoesStraightToTheCamp()
	{
		string dir = NewDataDir();
		Play(dir, new StringWriter(), newPlayer);
		// This run has no naming taps, so reaching the camp with Hero as the name shows that the
		// first run's save was loaded.
		Play(dir, new StringWriter(), "wait 4", "tapat 480 320", "wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("Hero", Inventory.mainInstance.playerName);
	}

	[Fact]
	public void SaveWithAChangedSignedLineIsRefusedAndANewGameStarts()
	{
		string dir = NewDataDir();
		Play(dir, new StringWriter(), newPlayer);
		string[] lines = File.ReadAllLines(SaveFile(dir));
		// Only the third line changes, by one character, so the load must fail with the hash
		// message, leave the name empty and stay in the login state.
		lines[2] = lines[2].Replace("\"Hero\"", "\"Hexo\"");
		File.WriteAllLines(SaveFile(dir), lines);
		StringWriter output = new StringWriter();
		Play(dir, output, "wait 4", "tapat 480 320");
		Assert.Contains("loadGame fail, hash incorrect", output.ToString());
		Assert.Equal("", Inventory.mainInstance.playerName);
		Assert.Equal("GUILoginStateHandler", GUIMain.Instance._eventHandler.CurStateHandler.GetType().Name);
	}

	[Fact]
	public void MusicSettingPersistsCreditsOpenAndLeavingEndsTheProgram()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = Play(dir, output, "wait 4", "tapat 480 320", "tap loginCmButton btnSetting");
		AudioSource music = GUIStartPageEventHandler.Instance._musicAudioSource;
		Assert.True(music.isPlaying);
		runner.Execute("tap popupSettingSoundOnly btnCloseBGMusic");
		Assert.False(music.isPlaying);
		runner.Execute("tap popupSettingSoundOnly btnOpenBGMusic");
		Assert.True(music.isPlaying);
		runner.Execute("tap popupSettingSoundOnly btnCloseBGMusic");
		runner.Execute("tap popupSettingSoundOnly btnProducer");
		runner.Execute("show");
		Assert.Contains("label: Credits", output.ToString());
		// Music was switched off last, before the credits, so a new run on the same directory must
		// read BGMusic as 0.
		Play(dir, new StringWriter(), "wait 1");
		Assert.Equal(0, PlayerPrefs.GetInt("BGMusic"));
		Play(dir, new StringWriter(), "wait 4", "tapat 480 320", "tap loginCmButton btnLeaveGame", "tap popupTips btn1");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void SaveThenLoadGivesBackTheSameGame()
	{
		string dir = NewDataDir();
		Play(dir, new StringWriter(), newPlayer);
		Inventory inventory = Inventory.mainInstance;
		inventory.cash = 1234;
		inventory.goldcoin = 56;
		inventory.lastDrawPrizeTime = new DateTime(2026, 12, 1, 8, 30, 0);
		inventory.stageProgressArray[0].winCount = 3;
		string equipped = inventory.charAttribArray[0].equipment[0].itemInfo.itemId + "/" + inventory.charAttribArray[0].equipment[0].itemUniqueId;
		int items = inventory.invItemDataArray.Count, chars = inventory.charAttribArray.Count;
		// The fields change after the naming run, so saveGame is called directly to write them
		// before the reload.
		inventory.saveGame();

		Play(dir, new StringWriter(), "wait 4");
		inventory = Inventory.mainInstance;
		Assert.Equal("Hero", inventory.playerName);
		Assert.Equal(1234, inventory.cash);
		Assert.Equal(56, inventory.goldcoin);
		Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), inventory.lastDrawPrizeTime);
		Assert.Equal(3, inventory.stageProgressArray[0].winCount);
		Assert.Equal(chars, inventory.charAttribArray.Count);
		Assert.Equal(items, inventory.invItemDataArray.Count);
		Assert.Equal(equipped, inventory.charAttribArray[0].equipment[0].itemInfo.itemId + "/" + inventory.charAttribArray[0].equipment[0].itemUniqueId);
	}

	[Fact]
	public void ReplaceablePopupIsOverwrittenAndTimedPopupGoesByItself()
	{
		StringWriter output = new StringWriter();
		Runner runner = Play(NewDataDir(), output, "wait 4");
		GUIPopupStateHandler popups = GUIPopupStateHandler.Instance;
		popups.addPopup(PopupInfo.Create(null, "load", "Loading", PopupType.LOADING_TXT));
		popups.addPopup(PopupInfo.Create(null, "ask", "Sure?", PopupType.MANUAL_CANCEL, PopupButtonType.OK));
		popups.addPopup(PopupInfo.Create(null, "note", "Saved", PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1));
		// Loading is the replaceable kind, so it must never be printed, while Sure? shows and
		// Saved waits behind it.
		runner.Execute("wait 2");
		Assert.DoesNotContain("popup: Loading", output.ToString());
		Assert.Contains("popup: Sure?", output.ToString());
		runner.Execute("tap popupTips btn2");
		Assert.Contains("popup: Saved", output.ToString());
		runner.Execute("wait 1.5");
		// Saved only shows once Sure? is closed with btn2, and waiting 1.5 outlasts the 1 it was
		// given, so no popup may be left.
		Assert.False(popups.hasPopup());
	}
}
