/*
 * Starts single debug scenes in the host by name and checks what they log, draw and leave among
 * the live objects. Scenes that talk to a server get a fresh GameServer with one registered
 * account, and the SignIn taps are replayed before the scene's own buttons are pressed. These
 * scene components subscribe to static events, so each server test resets the engine and then
 * drops the delegates whose targets were destroyed. This keeps them from running in later tests.
 * The last test drives the DynLoadedRes types directly, loading placeholder resources and checking
 * that they are freed by use count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The debug scenes of the given harness components (host --scene NAME), played through the Runner.
public class DebugSceneTests
{
	static string DataDir()
	{
		// A unique temp dir for each start, so tests never share a save.
		return Path.Combine(Path.GetTempPath(), "debugscene-" + Guid.NewGuid().ToString("N"));
	}

	static Runner Start(StringWriter output, string scene, string online = null)
	{
		Runner runner = new Runner(output);
		// online is null for scenes that need no server.
		runner.Start(DataDir(), online, scene);
		return runner;
	}

	static void Run(Runner runner, params string[] lines)
	{
		foreach (string line in lines)
		{
			runner.Execute(line);
		}
	}

	// The harnesses subscribe to static events and never leave them (as in Unity); once the scene is
	// gone, handlers of its destroyed objects are dropped so they do not answer in later tests.
	static void DropStaleHandlers(params Type[] types)
	{
		foreach (Type type in types)
		{
			// Every static field is checked; fields that hold no delegate are skipped.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
			{
				Delegate handlers = field.GetValue(null) as Delegate;
				if (handlers == null || !typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					continue;
				}
				// GetInvocationList returns a copy, so removing from handlers inside this loop is
				// allowed.
				foreach (Delegate handler in handlers.GetInvocationList())
				{
					Object owner = handler.Target as Object;
					// The target is a UnityEngine.Object that still compares equal to null:
					// Unity's equality reports a destroyed object as null, while the is test sees
					// the live reference.
					if (handler.Target is Object && owner == null)
					{
						handlers = Delegate.Remove(handlers, handler);
					}
				}
				// The field is written back even when nothing was removed.
				field.SetValue(null, handlers);
			}
		}
	}

	static GameServer.Server StartServer()
	{
		GameServer.Server server = new GameServer.Server();
		// The server runs on a port taken from FreePort, and its Url is what the scenes are given.
		server.Start(GameServer.Server.FreePort());
		using (HttpClient client = new HttpClient())
		{
			// Registers the one account that the SignIn taps type in.
			Dictionary<string, string> form = new Dictionary<string, string>
			{
				{ "op", "register" }, { "username", "tester" }, { "password", "secret1" },
				{ "nickname", "Tester" }, { "email", "tester@example.com" },
			};
			// .Result blocks on both async calls, so the helper stays synchronous.
			string answer = client.PostAsync(server.Url + "account/", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
			Assert.Contains("\"ok\"", answer);
		}
		return server;
	}

	// The sign-in dialog: show it (the harness's first button), type the account, press Login.
	static readonly string[] SignIn =
	{
		"tapat 100 25", "tapat 530 255", "type tester", "tapat 530 295", "type secret1", "tapat 400 350", "wait 1",
	};

	[Fact]
	public void GameConnectionTestGUILogsInAndCopiesThePlayerIntoTheInventory()
	{
		GameServer.Server server = StartServer();
		try
		{
			StringWriter output = new StringWriter();
			Runner runner = Start(output, "GameConnectionTestGUI", server.Url);
			Run(runner, SignIn);
			// Presses the scene's button at (100, 75), then waits two seconds before show prints
			// the labels.
			Run(runner, "tapat 100 75", "wait 2", "show");
			string text = output.ToString();
			Assert.Contains("Debug: Unity: login ok", text);
			Assert.Contains("Debug: GameConnection request finished", text);
			Assert.Contains("Debug: Unity: game login ok", text);
			Assert.Contains("label: game login ok", text);
			// The scene fills the Inventory on the object named inventory.
			Inventory inventory = GameObject.Find("inventory").GetComponent<Inventory>();
			Assert.Equal("Tester", inventory.playerName);
			// Cash must equal the server's new-player data.
			Assert.Equal(server.data.newPlayer.cash, inventory.cash);
			Assert.Equal(3, inventory.battleCharUniqueIds.Count);
		}
		finally
		{
			server.Stop();
			// Reset comes before the handler drop, so the scene's objects are destroyed by the
			// time their delegates are checked.
			EngineHost.Reset();
			DropStaleHandlers(typeof(GameConnection), typeof(LoginDialogMsgHandler), typeof(GameCenter));
		}
	}

	[Fact]
	public void GuiTestReportsAnAchievementAndAScoreAndLoadsThemBack()
	{
		GameServer.Server server = StartServer();
		try
		{
			StringWriter output = new StringWriter();
			Runner runner = Start(output, "guiTest", server.Url);
			Run(runner, SignIn);
			// report ach, report leaderboard, player ach list, P leaderboardList
			Run(runner, "tapat 100 75", "tapat 100 175", "tapat 520 25", "tapat 520 125", "wait 4", "show");
			string text = output.ToString();
			Assert.Contains("Debug: Unity: reportAchievement {True} {0 }", text);
			Assert.Contains("Debug: Unity: reportLeaderboard {True} {com.albelix.test.leaderboard1 1 }", text);
			Assert.Contains("Debug: com.albelix.test.ach1 0", text);
			Assert.Contains("label: com.albelix.test.leaderboard1 tester 1", text);
			// The loaded lists are keyed by achievement id and by player name.
			Assert.Equal(0f, GameCenter.instance()._playerAchievementList["com.albelix.test.ach1"]);
			Assert.Equal(1L, GameCenter.instance()._playerLeaderboardList["tester"]);
		}
		finally
		{
			server.Stop();
			EngineHost.Reset();
			DropStaleHandlers(typeof(GameConnection), typeof(LoginDialogMsgHandler), typeof(GameCenter));
		}
	}

	[Fact]
	public void TestPhpSerializerPrintsItsValuesReadBack()
	{
		StringWriter output = new StringWriter();
		Start(output, "TestPhpSerializer");
		string text = output.ToString();
		// The serialised text is matched in full, so any change in order or value types fails
		// here.
		Assert.Contains("Debug: a:3:{i:0;C:19:\"TestPhpSerializer_A\":54:{a:5:{i:0;i:1;i:1;d:2;i:2;b:1;i:3;s:1:\"d\";i:4;s:1:\"e\";}}i:1;s:1:\"b\";i:2;s:1:\"c\";}", text);
		Assert.Contains("Debug: System.Collections.ArrayList", text);
		Assert.Contains("Debug: TestPhpSerializer+A", text);
		Assert.Contains("Debug: b", text);
		Assert.DoesNotContain("exception", text);
	}

	[Fact]
	public void VersusSoldiersPlayTheLog()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output, "versus");
		// Eight seconds lets the five logged actions play to the end.
		Run(runner, "wait 8");
		string text = output.ToString();
		VersusReplay replay = Object.FindObjectOfType<VersusReplay>();
		int r1 = replay.rightTeam[0].CurSp;
		// The first hit takes a third of R1's sp by integer division; for example, sp 100 gives 33
		// and leaves 67.
		int hit = r1 / 3;
		Assert.Contains("Debug: versus: L1 attacks R1: " + hit + " damage, sp " + (r1 - hit), text);
		// The skill then takes all that is left.
		Assert.Contains("Debug: versus: L2 skill 1 R1: " + (r1 - hit) + " damage (critical), sp 0, defeated", text);
		Assert.Contains("Debug: versus: L1 attacks R2: " + replay.rightTeam[1].CurSp + " damage, sp 0, defeated", text);
		Assert.Contains("Debug: versus: Left wins", text);
		Assert.DoesNotContain("exception", text);
		Assert.True(replay.finished);
		Assert.Equal(5, replay.played);
		Assert.Equal(12, replay.soldiers.Count);
		foreach (Soldier soldier in replay.soldiers)
		{
			// Right-team soldiers have ids starting with R, and every one of them is expected to
			// be defeated.
			bool defeated = soldier.charAttrib.charUniqueId.StartsWith("R");
			Assert.Equal(defeated ? Soldier.AnimEnum.DIE : Soldier.AnimEnum.IDLE, soldier.CurAnim);
			Assert.True(soldier.leftBillboard.enabled);
			// a dying soldier holds the last frame of its motion
			if (defeated)
			{
				// The frame is checked by the name of the billboard's material.
				Assert.Equal("Versus/left_die_3", soldier.leftBillboard.sharedMaterial.name);
			}
			Assert.True(soldier.GetComponentInChildren<Animation>() != null);
		}
	}

	[Fact]
	public void TestDrawCardDrawsTheFirstCharactersCard()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output, "TestDrawCard");
		Run(runner, "show");
		TestDrawCard test = Object.FindObjectOfType<TestDrawCard>();
		CharInfo first = test.charAttribArray[0].charInfo;
		string text = output.ToString();
		// The expected label is read from the scene's language table 7 at the first character's
		// name id.
		Assert.Contains("label: " + test.langString.defLang[7][first.charUniqueNameId], text);
		Assert.DoesNotContain("exception", text);
	}

	[Fact]
	public void TestAdditiveAnimationPlaysWalkAndHitOnTheirLayers()
	{
		Start(new StringWriter(), "TestAdditiveAnimation");
		Animation animation = GameObject.Find("TestAdditiveAnimation").animation;
		Assert.True(animation.IsPlaying("Walk"));
		Assert.True(animation.IsPlaying("L.HitA"));
		Assert.Equal(1, animation["Walk"].layer);
		Assert.Equal(2, animation["L.HitA"].layer);
	}

	[Fact]
	public void CaptureScreenshotRemovesItself()
	{
		StringWriter output = new StringWriter();
		Start(output, "captureScreenshot");
		Assert.Contains("scene: captureScreenshot", output.ToString());
		// The scene destroyed its own object, so Unity's equality reports it as null.
		Assert.True(GameObject.Find("captureScreenshot") == null);
	}

	[Fact]
	public void FPSTextMeshCountsTheCameraFrames()
	{
		Runner runner = Start(new StringWriter(), "FPSTextMesh");
		// 1.5 seconds gives the counter a full second to count.
		Run(runner, "wait 1.5");
		// 30 frames a second; the frame at the start of the second is counted too
		string fps = GameObject.Find("FPS").GetComponent<TextMesh>().text;
		Assert.EndsWith(" fps", fps);
		// Parsing with the invariant culture reads the decimal point the same way on every
		// machine; the upper bound allows the extra counted frame.
		Assert.InRange(float.Parse(fps.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 29f, 31.5f);
	}

	// Characters' and items' models load through Resources (LOAD_RESOURCES): a placeholder model that
	// has what each reference takes; counted users, freed at the last one.
	[Fact]
	public void DynLoadedRefsLoadPlaceholderModelsThroughResources()
	{
		// Reset comes first because this test builds its own objects without a scene.
		EngineHost.Reset();
		// The static error flag is cleared so that only this test's loads can set it.
		DynLoadedRes.loadResErrorFlag = false;
		DynLoadedAnimation model = Ref<DynLoadedAnimation>("Model/TestChar");
		DynLoadedSkinnedMeshRenderer part = Ref<DynLoadedSkinnedMeshRenderer>("Part/TestBody");
		DynLoadedTransform attach = Ref<DynLoadedTransform>("Attach/TestWeapon");
		DynLoadedRenderer renderer = Ref<DynLoadedRenderer>("Part/TestShield");
		// Making the body part depend on the model gives the model a second user, which the
		// freeing steps below rely on.
		part.dependentParents = new DynLoadedRes[] { model };

		Load(part);
		Load(attach);
		Load(renderer);
		Load(model);
		Assert.True(model.isLoadResSuccess() && part.isLoadResSuccess() && attach.isLoadResSuccess() && renderer.isLoadResSuccess());
		Assert.Equal("Model/TestChar", model.getResLoaded().name);
		Assert.Equal("Part/TestBody", part.getResLoaded().name);
		Assert.Equal("Attach/TestWeapon", attach.getResLoaded().name);
		Assert.Equal("Part/TestShield", renderer.getResLoaded().name);
		Assert.False(DynLoadedRes.loadResErrorFlag);

		part.freeRes();
		// Freeing the part leaves the model loaded, because the model's own ref still uses it.
		Assert.True(model.isLoadResSuccess());
		model.freeRes();
		Assert.False(model.isLoadResFinish());
		// Once the last user frees it, the loaded object is released.
		Assert.True(model.getResLoaded() == null);
	}

	static T Ref<T>(string path) where T : DynLoadedRes
	{
		// Each ref sits on its own prefab object that the host creates.
		T res = EngineHost.NewPrefab("ref " + path).AddComponent<T>();
		// The path is given in Assets/Resources form, and LOAD_RESOURCES tells the loader to load
		// it through Resources.
		res.assetPath = "Assets/Resources/" + path + ".prefab";
		res.dynLoadMethod = DynLoadedRes.DynLoadMethod.LOAD_RESOURCES;
		// Empty by default; a test sets dependencies after creating the ref.
		res.dependentParents = new DynLoadedRes[0];
		return res;
	}

	static void Load(DynLoadedRes res)
	{
		// loadRes is a coroutine, and draining MoveNext runs it to completion synchronously.
		IEnumerator loading = res.loadRes();
		while (loading.MoveNext())
		{
		}
	}
}
