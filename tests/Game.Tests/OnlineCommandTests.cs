/*
 * Drives the client through a Runner against a GameServer.Server to check the online lobby and
 * battle requests. Each test shapes the server's data, registers an account and logs in with a new
 * Runner. It then plays typed lines and compares three views: the server's Player, the client's
 * Inventory, and the request log read through Count. Play runs lines on the current runner, so
 * LoginToCamp must come first. Every runner LoginToCamp makes writes to the same output, so text
 * assertions also see earlier output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameServer;
using Host;
using UnityEngine;
using Xunit;

// Online lobby and battle commands: start stage, login gifts, level-up, messages, ally backing,
// tutorial flag, through the host's runner against the stand-in server (stubs/GameServer), which each test
// starts on a free 127.0.0.1 port and stops.
public class OnlineCommandTests : IDisposable
{
	readonly Server server = new Server();
	readonly StringWriter output = new StringWriter();
	readonly int port = Server.FreePort();
	Runner runner;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own server on its own
	/// port, and Dispose stops it.
	/// </summary>
	public OnlineCommandTests()
	{
		server.Start(port);
	}

	public void Dispose()
	{
		server.Stop();
		// The flag is static and would carry into later tests, so it is set back to off whatever
		// the test did.
		GameConfig.EnableAllyBacking = false;
	}

	void Play(params string[] lines)
	{
		foreach (string line in lines)
		{
			runner.Execute(line);
		}
	}

	// A new game process: the start scene, its login screen, the account's login into the camp.
	void LoginToCamp(string username)
	{
		runner = new Runner(output);
		// A new data folder each time, so nothing saved locally carries over between logins;
		// whatever survives a second login comes from the server.
		runner.Start(Path.Combine(Path.GetTempPath(), "online13-" + Guid.NewGuid().ToString("N")), server.Url, null);
		Play("wait 8", "tap startPage btnPressToStart", "wait 1",
			"tap login username", "type " + username, "tap login password", "type secret1", "tap login btnLogin", "wait 5");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
	}

	// An account whose player starts in the first lesson (as the data file says) or past every lesson.
	Player NewAccount(string username, bool lessonsDone)
	{
		// new int[n] gives n zeros and ConvertAll maps each to 1. That yields COUNT finished flags
		// when lessonsDone and an empty list otherwise, set on the server's new-player data before
		// the account is registered.
		server.data.newPlayer.tutorFlags = new List<int>(new int[lessonsDone ? (int)Inventory.TutorLesson.COUNT : 0]).ConvertAll(f => 1);
		Assert.Equal("ok", server.Register(username, username, "secret1", username + "@example.com"));
		return server.FindAccount(username).players[1];
	}

	/// <summary>
	/// Counts exact matches in the server's request log, so a test can tell whether a screen sent a
	/// request or answered by itself.
	/// </summary>
	int Count(string request)
	{
		return server.RequestLog.FindAll(r => r == request).Count;
	}

	static string Popup(int textId)
	{
		return "popup: " + TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId);
	}

	static GUIStateHandler Screen()
	{
		return GUIMain.Instance._eventHandler.CurStateHandler;
	}

	static Inventory Inv
	{
		get { return Inventory.mainInstance; }
	}

	/// <summary>
	/// Looks only at the last repaint and returns the first label with exactly this text, or null.
	/// </summary>
	static GUIDraw Label(string text)
	{
		foreach (GUIDraw draw in EngineHost.LastRepaint)
		{
			if (draw.kind == "label" && draw.text == text)
			{
				return draw;
			}
		}
		return null;
	}

	// The first lesson from the camp to the stage screen, then Start.
	void StartFirstStage()
	{
		// Each tap at 480,320 moves the lesson's message box on before the next button is tapped.
		Play("tapat 480 320", "tap mainB btnZhengTao1", "tapat 480 320", "tap zhengTaoChapterVScroll btnSelectChapter 0",
			"tapat 480 320", "tap zhengTaoStageButton btnStart", "wait 3");
	}

	[Fact]
	public void StartStageOnlineTheServersAnswerStartsTheBattle()
	{
		Player player = NewAccount("stage01", false);
		LoginToCamp("stage01");
		StartFirstStage();
		Assert.Equal(1, Count("game startStage"));
		Assert.Contains("scene: Battle_stage", output.ToString());
		Assert.Contains("scene: Battle_wave", output.ToString());
		Assert.Contains("battle: stage 401", output.ToString());
		// the server took the price and numbered the record; the client has both
		StageRecord record = Assert.Single(player.stageRecords.Values);
		Assert.Equal(401, record.stageInfoId);
		Assert.Equal(record.id, Inv.battleStageRecordId);
		Assert.Equal(401, Inv.battleStageInfo.stageId);
		Assert.Equal(47, player.battleEnergy);
		Assert.Equal(47, Inv.battleEnergy);
	}

	[Fact]
	public void GiftsOnlineListFromTheServerClaimOnceClaimAgainFails()
	{
		// Set before the account exists so the day's gift is a recognisable 1234 cash: 10000
		// starting cash + 1234 = 11234 after the claim.
		server.data.loginGifts["day"][0].qty = 1234;
		Player player = NewAccount("gift01", true);
		LoginToCamp("gift01");
		Play("tap menu btnDayLogin", "wait 1", "show");
		Assert.Equal(1, Count("game getDayLoginGiftList"));
		Assert.Contains("  label: 1234", output.ToString());

		Play("tap giftLogin btnGetGift", "wait 1");
		Assert.Contains("popup: Daily gift received!\nReceived Cash x1234", output.ToString().Replace("\r", ""));
		Assert.Equal(11234, Inv.cash);
		Assert.Equal(11234, player.cash);
		Assert.Equal(1, Inv.gotDayLoginGiftCount);

		// again: the screen refuses by itself
		Play("tap popupTips btn2", "tap giftLogin btnGetGift", "wait 1");
		Assert.Contains(Popup(157), output.ToString());
		// Still one claim request: the client refused on its own flags.
		Assert.Equal(1, Count("game getDayLoginGift"));

		// again with a client that believes the day is still open: the server refuses ("-6")
		Play("tap popupTips btn2");
		// Reopening the day on the client makes the screen send the claim again; the server still
		// refuses it, and neither side's cash changes.
		Inv.gotDayLoginGiftCount = 0;
		Inv.canGotDayLoginGiftFlag = 1;
		Play("tap giftLogin btnGetGift", "wait 1");
		Assert.Equal(2, Count("game getDayLoginGift"));
		Assert.Contains(Popup(61), output.ToString());
		Assert.Equal(11234, Inv.cash);
		Assert.Equal(11234, player.cash);
		Assert.Equal(1, player.gotDayLoginGiftCount);
	}

	[Fact]
	public void LevelUpOnlineTheServerTakesTheCostAndRefusesWhatCannotBePaid()
	{
		Player player = NewAccount("level01", true);
		LoginToCamp("level01");
		Play("tap menu btnQiangFa", "tap qiangFaChoice btnUpRobot", "tap cangKuScrollList btnEquip 0");
		Assert.IsType<GUIQiangFaStateHandler>(Screen());
		CharAttrib lin = Inv.getCharAttrib(player.chars[0].id + "");
		Play("tap qiangFaShengJi btnUpLevel", "wait 1");
		Assert.Equal(2, player.chars[0].level);
		Assert.Equal(2, lin.level);
		// The cost is read off the server's cash: the 10000 it started with minus what is left.
		int cost = 10000 - player.cash;
		Assert.Equal(CharAttrib.expTable[1], cost);
		Assert.Equal(player.cash, Inv.cash);

		// spent elsewhere: the server refuses, the screen says so, the client learns the real cash
		Assert.True(server.SetCash("level01", 100));
		Play("tap qiangFaShengJi btnUpLevel", "wait 1");
		Assert.Equal(2, Count("game qiangFaUpLevel"));
		Assert.Contains(Popup(132), output.ToString());
		Assert.Equal(2, player.chars[0].level);
		Assert.Equal(2, lin.level);
		Assert.Equal(100, Inv.cash);

		Play("tap popupTips btn2", "tap qiangFaShengJi btnBack", "show");
		Assert.Contains("  label: Level: 2", output.ToString());
	}

	[Fact]
	public void MessagesShowTheServersSystemMessagesWithMarkupAndOfflineNoVersusTab()
	{
		Player player = NewAccount("msg01", true);
		player.versusMessages.Add("Rider attacked you and lost.");
		LoginToCamp("msg01");
		// Bit 0 of the message flag is set after this login and is cleared once the versus tab has
		// been shown.
		Assert.Equal(1u, Inv.serverMsgFlag & 1);
		Play("tap menu btnXiaoXi", "wait 1", "show");
		Assert.Equal(1, Count("game processMessageFlag"));
		// [color] and [url] markup becomes label colours and a link, and is never printed as text.
		Assert.Equal(Color.black, Label("Welcome to the test server.").color);
		Assert.Equal(new Color(1f, 128 / 255f, 0f, 1f), Label("Double rewards this weekend.").color);
		GUIDraw link = Label("Read the news");
		Assert.Equal(Color.red, link.color);
		Assert.DoesNotContain("[color", output.ToString());
		Assert.DoesNotContain("[url", output.ToString());
		// the link's button covers its text, which starts at the left of its row
		Play("tapat " + (link.screenRect.x + 10) + " " + link.screenRect.center.y);
		Assert.Contains("OpenURL: http://127.0.0.1/news", output.ToString());
		Play("tap xiaoXiA radVersus", "show");
		Assert.Contains("  label: Rider attacked you and lost.", output.ToString());
		Assert.Equal(0u, Inv.serverMsgFlag & 1);

		// offline: no versus tab
		server.Stop();
		string dir = Path.Combine(Path.GetTempPath(), "offline13-" + Guid.NewGuid().ToString("N"));
		runner = new Runner(new StringWriter());
		runner.Start(dir, null, null);
		Play("wait 4", "tapat 480 320", "tap loginSetNickName nickname", "type Hero", "tap loginSetNickName btnRegisterNickname", "wait 3");
		for (int i = 0; i < Inv.tutorFlags.Length; i++)
		{
			Inv.tutorFlags[i] = true;
		}
		Inv.saveGame();
		StringWriter offline = new StringWriter();
		runner = new Runner(offline);
		runner.Start(dir, null, null);
		Play("wait 4", "tapat 480 320", "wait 3", "tap menu btnXiaoXi", "show");
		Assert.IsType<GUIXiaoXiStateHandler>(Screen());
		Assert.Contains("radSystem:OPTION_BUTTON", offline.ToString());
		Assert.DoesNotContain("radVersus", offline.ToString());
	}

	[Fact]
	public void AllyBackingTheBackingScreenListsTheServersHelpersAndConfirmStartsWithOne()
	{
		NewAccount("buddy01", true);
		Player player = NewAccount("ally01", true);
		LoginToCamp("ally01");

		// as shipped (off): the menu's Ally button only says the feature is not open
		Play("tap menu btnAlly", "wait 1");
		// With EnableAllyBacking off, no list request is sent and the main screen stays.
		Assert.Contains(Popup(16), output.ToString());
		Assert.IsType<GUIMainStateHandler>(Screen());
		Assert.Equal(0, Count("game loadAllyBackingList"));
		Play("tap popupTips btn2");

		// on: the Ally button opens the ally screen with the server's list
		GameConfig.EnableAllyBacking = true;
		Play("tap menu btnAlly", "wait 1", "show");
		Assert.IsType<GUIAllyStateHandler>(Screen());
		Assert.Equal(1, Count("game loadAllyBackingList"));
		foreach (string name in new[] { "buddy01", "Ironside", "Willow" })
		{
			Assert.Contains("  label: " + name, output.ToString());
		}

		// Now Start on a stage opens the backing screen first: a second list request, and still no
		// startStage.
		Play("tap allyA btnBack", "tap mainB btnZhengTao1", "tap zhengTaoChapterVScroll btnSelectChapter 0",
			"tap zhengTaoStageButton btnStart", "wait 1", "show");
		Assert.IsType<GUIBackingStateHandler>(Screen());
		Assert.Equal(2, Count("game loadAllyBackingList"));
		Assert.Equal(0, Count("game startStage"));
		Assert.Contains("  label: Ironside", output.ToString());

		// Confirming with the first helper sends startStage once. The record names a backing
		// player, one guest character joins the battle, and both sides hold 5 ally points.
		Play("tap backingScrollList btnList 0", "tap backingA btnConfirm", "wait 3");
		Assert.Equal(1, Count("game startStage"));
		StageRecord record = Assert.Single(player.stageRecords.Values);
		Assert.NotEqual("0", record.backingPlayerId);
		CharAttrib guest = Assert.Single(Inv.battleGuestCharArray);
		Assert.Contains("scene: Battle_wave", output.ToString());
		Assert.Contains("(Char" + guest.charInfo.charInfoId + ") appears", output.ToString());
		Assert.Equal(5, player.allyPoint);
		Assert.Equal(5, Inv.allyPoint);
	}

	[Fact]
	public void FinishedLessonOnlineSendsTheTutorFlagAndTheNextLoginKeepsIt()
	{
		Player player = NewAccount("tutor01", false);
		LoginToCamp("tutor01");
		Assert.False(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_START_BATTLE_1]);
		StartFirstStage();
		// Finishing the first lesson sends the flag once, and the server stores it as 1.
		Assert.Equal(1, Count("game setTutorFlag"));
		Assert.Equal(1, player.tutorFlags[(int)Inventory.TutorLesson.GUI_START_BATTLE_1]);

		// A fresh data folder, so the set flag can only come from the server at login.
		LoginToCamp("tutor01");
		Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_START_BATTLE_1]);
		Play("show");
		// Only the output after the last show is checked, and there the first lesson's hint is
		// absent.
		Assert.DoesNotContain("Tap Campaign to start your first battle.", output.ToString().Substring(output.ToString().LastIndexOf("> show")));
	}
}
