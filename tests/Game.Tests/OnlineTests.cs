/*
 * Drives the game end to end against a local game server. Each test instance picks a free port,
 * starts the server on it in the constructor, builds a Runner that writes into a StringWriter, and
 * stops the server in Dispose, which xUnit calls after each test. The tests start the game with a
 * fresh temp data directory and the server's Url, and feed it scripted lines (tap, type, wait,
 * show) through Play. They then check the printed output, the current GUI state handler, game
 * singletons, and the server's account data and request log. Some tests stop and restart the
 * server on the same port mid-run to exercise network errors and the command queue.
 */
using System;
using System.IO;
using GameServer;
using Host;
using UnityEngine;
using Xunit;

// Online mode: the game through the host's runner against the stand-in server (stubs/GameServer),
// which each test starts on a free 127.0.0.1 port and stops.
public class OnlineTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new OnlineTests for every test, so each test has its own server, port,
	/// runner and output.
	/// </summary>
	readonly Server server = new Server();
	readonly StringWriter output = new StringWriter();
	readonly Runner runner;
	/// <summary>
	/// Field initializers run before the constructor body, so the port is chosen before
	/// server.Start. Restarts inside a test reuse this same port, and the game only learns the
	/// address through server.Url in StartGame.
	/// </summary>
	readonly int port = Server.FreePort();

	public OnlineTests()
	{
		server.Start(port);
		// Everything the game prints lands in output, and assertions search its whole text, so a
		// line printed earlier in the same test also satisfies Contains.
		runner = new Runner(output);
	}

	public void Dispose()
	{
		server.Stop();
	}

	void StartGame()
	{
		// A new GUID-named directory under the temp path gives every game start an empty save, so
		// no save from another test is loaded.
		runner.Start(Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N")), server.Url, null);
	}

	void Play(params string[] lines)
	{
		foreach (string line in lines)
		{
			// Lines run strictly in order, and the scripts rely on their own wait lines wherever a
			// step needs time to complete.
			runner.Execute(line);
		}
	}

	// From the start scene to the login screen.
	void OpenLogin()
	{
		StartGame();
		// The wait 8 lets the start scene load before the tap, and the final wait 1 lets the login
		// screen open.
		Play("wait 8", "tap startPage btnPressToStart", "wait 1");
	}

	void Login(string username, string password)
	{
		// Each field is tapped before typing so the text goes into it. The wait 5 leaves time for
		// the login round trip before the caller checks the scene.
		Play("tap login username", "type " + username, "tap login password", "type " + password, "tap login btnLogin", "wait 5");
	}

	// Signs in through the sign-in plug-in without the login screen (for the rules below).
	void SignIn(string username)
	{
		// The account is created directly on the server, with the name as both nickname and
		// username, and Register must answer "ok".
		Assert.Equal("ok", server.Register(username, username, "secret1", username + "@example.com"));
		// Fills the dialog's fields and calls its button handler directly, without taps on the
		// login screen.
		LoginDialog.instance().username = username;
		LoginDialog.instance().password = "secret1";
		LoginDialog.instance().btnLogin();
		// Three frames let the login answer be handled, and a non-empty token afterwards shows
		// that a session was granted.
		runner.Frames(3);
		Assert.False(string.IsNullOrEmpty(LoginDialog.instance().token));
	}

	static string Popup(int textId)
	{
		// The expected popup line is built from the text table for the given id, so assertions
		// follow the loaded language rather than fixed English.
		return "popup: " + TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId);
	}

	static GUIStateHandler Screen()
	{
		// The GUI's current state handler; tests check its type to know which screen is open.
		return GUIMain.Instance._eventHandler.CurStateHandler;
	}

	int Count(string request)
	{
		// Counts exact matches in the server's request log, so "game setTutorFlag" counts one per
		// such request received.
		return server.RequestLog.FindAll(r => r == request).Count;
	}

	[Fact]
	public void RegisterThenLoginOpensTheCampWithTheServersPlayer()
	{
		OpenLogin();
		Play("tap login btnRegister", "wait 1",
			"tap register nickname", "type Hero1", "tap register username", "type hero001",
			"tap register password", "type secret1", "tap register confirmPassword", "type secret1",
			"tap register btnRegister", "wait 3",
			"tap register email", "type hero@example.com", "tap register confirmPassword", "type secret2",
			"tap register btnRegister", "wait 3");
		// the empty e-mail and the mismatched confirmation are refused by the screen itself
		Assert.Equal(0, Count("account register"));
		Assert.IsType<GUIRegisterStateHandler>(Screen());

		// With a matching confirmation the register request is sent. Tapping btn2 on the popup
		// that follows must leave the game on the login screen.
		Play("tap register confirmPassword", "type secret1", "tap register btnRegister", "wait 1", "tap popupTips btn2", "wait 1");
		Assert.NotNull(server.FindAccount("hero001"));
		Assert.IsType<GUILoginStateHandler>(Screen());

		Login("hero001", "secret1");
		Play("show");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("Hero1", Inventory.mainInstance.playerName);
		// The id of the server account's players[1], turned into a string by + "", must equal the
		// client's playerUniqueId.
		Assert.Equal(server.FindAccount("hero001").players[1].id + "", Inventory.mainInstance.playerUniqueId);
		Assert.Equal(3, Inventory.mainInstance.charAttribArray.Count);
		// show prints the visible labels, each indented by two spaces.
		Assert.Contains("  label: Hero1", output.ToString());
	}

	[Fact]
	public void WrongPasswordShowsTheLoginFailurePopupAndStaysOnTheLoginScreen()
	{
		// Registered before the game starts, so the account exists and only the password is wrong.
		server.Register("Hero2", "hero002", "secret1", "hero2@example.com");
		OpenLogin();
		Login("hero002", "secret9");
		Assert.Contains(Popup(65), output.ToString());
		Assert.Equal("Rfo_chi_begin", EngineHost.CurrentScene);
		Assert.IsType<GUILoginStateHandler>(Screen());
		// No "game login" request reaches the server when the account login is refused.
		Assert.Equal(0, Count("game login"));
	}

	[Fact]
	public void ServerListLoginEntersTheChosenZone()
	{
		// With startBypassId 0 the server leaves the zone unchosen, so after login the zone list
		// opens instead of the camp.
		server.data.startBypassId = 0;
		server.Register("Rider", "rider01", "secret1", "rider@example.com");
		OpenLogin();
		Login("rider01", "secret1");
		Play("show");
		Assert.IsType<GUIBypassListStateHandler>(Screen());
		Assert.Contains("  label: Zone 1", output.ToString());
		Assert.Contains("  label: Zone 2", output.ToString());

		// a zone without a player asks for its nickname
		Play("tap bypassListScroll listBg 1", "tap bypassListA btnYes", "wait 2",
			"tap loginSetNickName nickname", "type Rider2", "tap loginSetNickName btnRegisterNickname", "wait 5");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("Rider2", Inventory.mainInstance.playerName);
		// The chosen zone is stored both on the server account and in PlayerPrefs under ByPassId.
		// List row 1, the second row, maps to zone 2 here.
		Assert.Equal(2, server.FindAccount("rider01").bypassId);
		Assert.Equal(2, PlayerPrefs.GetInt("ByPassId", 0));
	}

	[Fact]
	public void StoppedServerGivesTheNetworkErrorPopupRetryGoesOnCancelReturnsToTheStart()
	{
		// a player past the lessons, so that the camp's menu is free
		server.data.newPlayer.tutorFlags = new System.Collections.Generic.List<int>(new int[(int)Inventory.TutorLesson.COUNT]).ConvertAll(f => 1);
		server.Register("Storm", "storm01", "secret1", "storm@example.com");
		OpenLogin();
		Login("storm01", "secret1");
		// Stopped after login, so the next request, from the message button, fails.
		server.Stop();
		// btn3 on the error popup is the cancel choice, which must return to the start scene and
		// clear the token.
		Play("tap menu btnXiaoXi", "wait 1", "tap popupTips btn3", "wait 1");
		Assert.Contains(Popup(6), output.ToString());
		Assert.Equal("Rfo_chi_begin", EngineHost.CurrentScene);
		Assert.Null(LoginDialog.instance().token);

		// The same port is used, so the game's stored server Url reaches the restarted server.
		server.Start(port);
		Play("wait 8", "tap startPage btnPressToStart", "wait 1");
		Login("storm01", "secret1");
		server.Stop();
		Play("tap menu btnXiaoXi", "wait 1");
		// The request was never received while the server was down, so the log has no entry for
		// it.
		Assert.Equal(0, Count("game processMessageFlag"));
		server.Start(port);
		// btn1 retries the failed request; with the server back it is received exactly once and
		// the messages screen opens.
		Play("tap popupTips btn1", "wait 1", "show");
		Assert.Equal(1, Count("game processMessageFlag"));
		Assert.IsType<GUIXiaoXiStateHandler>(Screen());
		Assert.Contains("  label: Welcome to the test server.", output.ToString());
	}

	[Fact]
	public void QueueRunsOneCommandAtATime()
	{
		StartGame();
		SignIn("queue01");
		// Each answer is delayed 100 ms, so the three commands would overlap if they were sent
		// together.
		server.AnswerDelayMs = 100;
		for (int i = 0; i < 3; i++)
		{
			GameSetTutorFlagCmd cmd = new GameSetTutorFlagCmd();
			// Three consecutive lessons, starting at GUI_START_BATTLE_1.
			cmd._tutorLesson = Inventory.TutorLesson.GUI_START_BATTLE_1 + i;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		// Right after queuing, the first command is still in flight.
		Assert.True(GameConnectionEvent.Instance.isExcutingCmd());
		runner.Wait(1);
		Assert.False(GameConnectionEvent.Instance.isExcutingCmd());
		Assert.Equal(3, Count("game setTutorFlag"));
		// A MaxInFlight of 1 means the server never held two of these requests at once.
		Assert.Equal(1, server.MaxInFlight);
		// Eight flags with the last three set means the three lessons set above occupy indices 5,
		// 6 and 7.
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 1, 1 }, server.FindAccount("queue01").players[1].tutorFlags);
	}

	[Fact]
	public void QueueKeepsACommandWhileTheConnectionIsBusyAndOnNetworkError()
	{
		StartGame();
		SignIn("queue02");
		// a request sent past the queue makes the connection busy: a second one is answered STATE_BUSY,
		// the queued one waits and goes out after it
		server.AnswerDelayMs = 200;
		// excute sends directly, bypassing the queue. The second direct call meets a connection
		// still busy with the first.
		new GameProcessMessageFlagCmd().excute();
		new GameProcessMessageFlagCmd().excute();
		// Queued while the connection is busy, so it goes out after the direct request.
		GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd());
		runner.Wait(1);
		Assert.Contains(Popup(19), output.ToString());
		// The order of the last two logged requests shows that the queued command went out after a
		// message-flag request.
		Assert.Equal(new[] { "game processMessageFlag", "game setTutorFlag" }, server.RequestLog.GetRange(server.RequestLog.Count - 2, 2).ToArray());
		Assert.Equal(1, server.MaxInFlight);
		Play("tap popupTips btn2");

		// no server: the command stays queued (the GUI is not frozen) until the player retries
		server.AnswerDelayMs = 0;
		// The server is stopped before queuing, so the send fails, the error popup shows, and
		// isExcutingCmd is false while the command stays kept.
		server.Stop();
		GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd());
		runner.Wait(1);
		Assert.Contains(Popup(6), output.ToString());
		Assert.False(GameConnectionEvent.Instance.isExcutingCmd());
		server.Start(port);
		runner.Wait(1);
		// Restarting the server alone does not resend: the count stays at the single request from
		// the first part.
		Assert.Equal(1, Count("game setTutorFlag"));
		// reconnect sends the kept command, which brings the count to 2.
		GameConnectionEvent.Instance.reconnect();
		runner.Wait(1);
		Assert.Equal(2, Count("game setTutorFlag"));
		Assert.False(GameConnectionEvent.Instance.isExcutingCmd());
	}

	/// <summary>
	/// Each row sets the server's game status answer and the popup text id the game must show for
	/// it at startup.
	/// </summary>
	[Theory]
	[InlineData("-99", 60)]
	[InlineData("-1", 5)]
	[InlineData("-2", 4)]
	[InlineData("-3", 56)]
	[InlineData("-4", 57)]
	[InlineData("-7", 3)]
	public void GameStatusCodesMapToThePopups(string statusCode, int textId)
	{
		server.data.gameStatus = statusCode;
		StartGame();
		// No tap is needed: the status answer arrives at startup, and wait 1 gives it time.
		runner.Wait(1);
		Assert.Contains(Popup(textId), output.ToString());
	}

	[Fact]
	public void UnknownSessionGivesTheLoginRequiredPopupWhoseOkReturnsToTheStart()
	{
		StartGame();
		SignIn("queue03");
		// signed in elsewhere since: the server no longer knows this session
		LoginDialog.instance().token = "expired";
		// The token now holds a value the server does not know, so this command's request is
		// refused.
		GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd());
		runner.Wait(1);
		Assert.Contains(Popup(5), output.ToString());
		Play("tap popupTips btn2", "wait 1");
		// OK on the popup must clear the token and leave the queue idle.
		Assert.Null(LoginDialog.instance().token);
		Assert.False(GameConnectionEvent.Instance.isExcutingCmd());
	}
}
