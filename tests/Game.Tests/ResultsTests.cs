/*
 * Checks how battles end in offline games run by the host Runner. It covers the win and lose
 * results screens, the quick level-up screen and its exits, survival results and the UP_LEVEL_1
 * lesson, followed by rules tests that start stage 401 directly in the battle scene. Camp builds a
 * new save with the newPlayer script, marks lessons done, saves, and starts again with
 * returningPlayer, so each run begins in the camp lobby. StartStage401, Win and Lose then drive
 * the battle through scripted input. Assertions read the current handler's type name, group
 * visibility, the last repaint's textures, private handler fields by reflection, and Inventory
 * values, and a later fresh start on the same directory proves what was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// After the battle: the results screens of the battle scene, the quick level-up screen
// and the ways back to the camp, the survival results, the UP_LEVEL_1 lesson; then the rules.
public class ResultsTests
{
	/// <summary>
	/// Starts a game in dataDir, straight in the named scene when one is given, runs the lines in
	/// order and returns the runner for further steps.
	/// </summary>
	static Runner Play(string dataDir, StringWriter output, string scene, params string[] lines)
	{
		Runner runner = new Runner(output);
		runner.Start(dataDir, null, scene);
		foreach (string line in lines)
		{
			runner.Execute(line);
		}
		return runner;
	}

	// Marks the lessons done (all, or all but UP_LEVEL_1) in the running game.
	static void FinishLessons(bool keepUpLevel1)
	{
		foreach (Inventory.TutorLesson lesson in new[] { Inventory.TutorLesson.GUI_START_BATTLE_1, Inventory.TutorLesson.GUI_UP_LEVEL_1,
			Inventory.TutorLesson.GUI_START_BATTLE_2, Inventory.TutorLesson.GUI_UP_LEVEL_2, Inventory.TutorLesson.GUI_BU_ZHENG,
			Inventory.TutorLesson.GUI_COMPOUND })
		{
			// Every listed lesson is set to true, except UP_LEVEL_1 when keepUpLevel1 is set;
			// lessons not in this array keep their value.
			Inventory.mainInstance.tutorFlags[(int)lesson] = !(keepUpLevel1 && lesson == Inventory.TutorLesson.GUI_UP_LEVEL_1);
		}
	}

	// A new game (saved with its lessons done, but UP_LEVEL_1 when asked), started again: the camp lobby.
	static Runner Camp(string dir, StringWriter output, bool keepUpLevel1 = false)
	{
		// The first run's output is discarded, so only the restarted run's output reaches the
		// test.
		Play(dir, new StringWriter(), null, newPlayer);
		FinishLessons(keepUpLevel1);
		// Saved after the flags are set, so the restart loads them.
		Inventory.mainInstance.saveGame();
		return Play(dir, output, null, returningPlayer);
	}

	// From the lobby: campaign, chapter 1, its first stage (401), Start; the countdown is over.
	static void StartStage401(Runner runner)
	{
		runner.Execute("tap mainB btnZhengTao1");
		// Chapter row 0 is chapter 1.
		runner.Execute("tap zhengTaoChapterVScroll btnSelectChapter 0");
		runner.Execute("tap zhengTaoStageButton btnStart");
		runner.Execute("wait 4");
	}

	// Holds attack until the battle is won (released then), then waits for the results screen.
	static void Win(Runner runner)
	{
		runner.Execute("down 885 565");
		// At most 30 one-second waits; the loop stops as soon as the state leaves BATTLE, and
		// attack stays held until then.
		for (int i = 0; i < 30 && BattleMain.findInstance.state == BattleMain.InterfaceState.BATTLE; i++)
		{
			runner.Execute("wait 1");
		}
		runner.Execute("up");
		runner.Execute("wait 4");
	}

	// Without input the team falls; then the results screen.
	static void Lose(Runner runner)
	{
		// At most 60 one-second waits; with no input the state leaves BATTLE once the team falls.
		for (int i = 0; i < 60 && BattleMain.findInstance.state == BattleMain.InterfaceState.BATTLE; i++)
		{
			runner.Execute("wait 1");
		}
		runner.Execute("wait 4");
	}

	// The battle ends as the results screen's own WinGame menu ends it (rules tests: no fight needed).
	static void EndBattle(Runner runner, BattleMain.InterfaceState state)
	{
		// Setting the state skips the fight, and wait 4 lets the battle handle it and open the
		// results screen.
		BattleMain.findInstance.state = state;
		runner.Execute("wait 4");
	}

	static string Screen()
	{
		GUIStateHandler root = GUIMain.Instance._eventHandler;
		// Returns null when no handler is current, otherwise the handler's class name; tests
		// compare names rather than types.
		return root.CurStateHandler != null ? root.CurStateHandler.GetType().Name : null;
	}

	static bool Visible(string group)
	{
		return GUIMain.Instance.getGUIComponentGroup(group)._visible;
	}

	static T Field<T>(object target, string name)
	{
		// Reads a private instance field by reflection. A wrong name makes GetField return null,
		// which gives a NullReferenceException here.
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	static bool Drawn(string texture)
	{
		// Searches only the textures drawn in the last repaint, so the texture must be on screen
		// now.
		foreach (GUIDraw draw in EngineHost.LastRepaint)
		{
			if (draw.texture == texture)
			{
				return true;
			}
		}
		return false;
	}

	// Taps a component where the layout puts it, moved right by dx (the level-up grid's second column).
	static void TapUnder(Runner runner, string groupName, string componentName, float dx)
	{
		GUIMain.GUIComponentGroup group = GUIMain.Instance.getGUIComponentGroup(groupName);
		Rect rect = GUIMain.Instance.getGUIComponent(group, componentName)._rect;
		// Taps the component's centre in screen coordinates: group origin plus rect origin plus
		// half the size, plus dx. For example, group x 100, rect x 50, width 80 and dx 410 give x
		// = 100 + 50 + 40 + 410 = 600. InvariantCulture keeps a dot as the decimal separator in
		// the tapat line.
		runner.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tapat {0} {1}",
			group._groupRect.x + rect.x + rect.width / 2 + dx, group._groupRect.y + rect.y + rect.height / 2));
	}

	// ---- runs -----------------------------------------------------------------------------------

	[Fact]
	public void WinningStage1ShowsTheRewardsSavesThemWithTheProgressAndLeavesToTheLevelUpScreen()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = Camp(dir, output);
		Inventory inventory = Inventory.mainInstance;
		int cash = inventory.cash;
		// The held count of item 4205 before the battle; the win must add 10.
		int material = inventory.getItemQtyX(4205);
		StartStage401(runner);
		Win(runner);
		runner.Execute("show");

		BattleMain battleMain = BattleMain.findInstance;
		// The expected gain is cashToAdd plus a fixed 300, the same amount that must appear on
		// screen and be added to cash.
		int gained = battleMain.cashToAdd + 300;
		Assert.Equal("GUIEndStageStateHandler", Screen());
		Assert.True(Visible("endStageWin") && !Visible("endStageLose"));
		// Output from the last show onwards.
		string shown = output.ToString().Substring(output.ToString().LastIndexOf("> show"));
		Assert.Contains("label: " + gained, shown);
		// The duration is printed as 00:00: followed by two digits, so a battleDuration of 17
		// expects the label 00:00:17.
		Assert.Contains(string.Format("label: 00:00:{0:00}", battleMain.battleDuration), shown);
		Assert.DoesNotContain("label: Kills", shown);			// the battle HUD has left the screen
		Assert.True(Drawn("GUIMain/endStageWin/grade_0"));		// nobody of the team fell
		Assert.True(Drawn("Card/Item/4006"));					// the reward card: fragments of the longsword
		Assert.False(GUITutorStateHandler.Instance.inTutorMode());

		Assert.Equal(cash + gained, inventory.cash);
		Assert.Equal(material + 10, inventory.getItemQtyX(4205));
		Assert.Equal(battleMain.battleDuration, inventory.getStageProcess(401).bestClearTime);
		Assert.True(inventory.isStageCleared(401));

		runner.Execute("tap endStageWin btnLeave");
		Assert.Equal("GUIEndStageUpLevelStateHandler", Screen());
		Assert.True(Visible("endStageUpLevelContent") && Visible("endStageButton"));

		// saved: the next start of the game has them, and stage 402 is open
		int duration = battleMain.battleDuration;
		// A new game on the same directory loads the save. Inventory.mainInstance is read again
		// because the new start replaces it.
		Play(dir, new StringWriter(), null, "wait 4");
		inventory = Inventory.mainInstance;
		Assert.Equal(cash + gained, inventory.cash);
		Assert.Equal(material + 10, inventory.getItemQtyX(4205));
		Assert.Equal(1, inventory.getStageProcess(401).winCount);
		Assert.Equal(duration, inventory.getStageProcess(401).bestClearTime);
		// isStageRequirementPass returns 1 when stage 402's requirement is met.
		Assert.Equal(1, inventory.isStageRequirementPass(inventory.stageInfoRes.getStage(402)));
	}

	[Fact]
	public void QuickLevelUpCostsAsTheEnhanceScreenAndReplaySelectStageAndUpLevelLeadOn()
	{
		StringWriter output = new StringWriter();
		Runner runner = Camp(NewDataDir(), output);
		Inventory inventory = Inventory.mainInstance;
		StartStage401(runner);
		Win(runner);
		runner.Execute("tap endStageWin btnLeave");

		// the first slot of the grid is the first hero of the team
		CharAttrib hero = inventory.getCharAttrib(inventory.battleCharUniqueIds[0]);
		// The hero's level and the balances before the level-up, used to check exact changes.
		int level = hero.level, cash = inventory.cash, goldcoin = inventory.goldcoin;
		int reqCash, reqGoldcoin;
		// The cost comes from the enhance screen's own calculation, so both screens must charge
		// the same amount.
		GUIQiangFaStateHandler.calcReqCashGoldcoin(new ItemCharSupporterInfo { CharAttrib = hero }, out reqCash, out reqGoldcoin);
		runner.Execute("tap endStageUpLevelContent btnUpLevel");
		Assert.Equal(level + 1, hero.level);
		Assert.Equal(cash - reqCash, inventory.cash);
		Assert.Equal(goldcoin - reqGoldcoin, inventory.goldcoin);
		runner.Execute("show");
		Assert.Contains("label: " + (level + 1), output.ToString().Substring(output.ToString().LastIndexOf("> show")));

		// Replay: the same battle again
		BattleMain first = BattleMain.findInstance;
		runner.Execute("tap endStageButton btnReplay");
		runner.Execute("wait 4");
		Assert.Equal("Battle_stage", EngineHost.CurrentScene);
		// A different BattleMain instance shows that the scene was loaded again.
		Assert.NotSame(first, BattleMain.findInstance);
		Assert.Equal(401, inventory.battleStageInfo.stageId);
		Assert.Equal(BattleMain.InterfaceState.BATTLE, BattleMain.findInstance.state);
		Assert.Equal("GUIDefaultStateHandler", Screen());

		// Select stage: the camp's stage screen
		Win(runner);
		runner.Execute("tap endStageWin btnLeave");
		runner.Execute("tap endStageButton btnSelectStage");
		runner.Execute("wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIZhengTaoStageStateHandler", GUIMainEventHandler.Instance.CurStateHandler.GetType().Name);

		// Up level: the camp's enhance screen
		runner.Execute("tap zhengTaoStageButton btnStart");
		runner.Execute("wait 4");
		Win(runner);
		runner.Execute("tap endStageWin btnLeave");
		runner.Execute("tap endStageButton btnUpLevel");
		runner.Execute("wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIQiangFaChoiceStateHandler", GUIMainEventHandler.Instance.CurStateHandler.GetType().Name);
	}

	[Fact]
	public void LosingStage1ShowsTheLoseScreenSavesTheLostPlayAndMainGoesBackToTheCampLobby()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = Camp(dir, output);
		Inventory inventory = Inventory.mainInstance;
		int cash = inventory.cash;
		StartStage401(runner);
		Lose(runner);

		Assert.Equal("GUIEndStageStateHandler", Screen());
		Assert.True(Visible("endStageLose") && !Visible("endStageWin"));
		// One play is recorded with no win, no clear and unchanged cash.
		StageProgress progress = inventory.getStageProcess(401);
		Assert.Equal(1, progress.playCount);
		Assert.Equal(0, progress.winCount);
		Assert.False(inventory.isStageCleared(401));
		Assert.Equal(cash, inventory.cash);

		// btnDummy on the lose screen moves on to the level-up screen.
		runner.Execute("tap endStageLose btnDummy");
		Assert.Equal("GUIEndStageUpLevelStateHandler", Screen());
		runner.Execute("tap endStageButton btnMain");
		runner.Execute("wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIMainStateHandler", GUIMainEventHandler.Instance.CurStateHandler.GetType().Name);

		// A fresh start on the same directory must still show the lost play.
		Play(dir, new StringWriter(), null, "wait 4");
		Assert.Equal(1, Inventory.mainInstance.getStageProcess(401).playCount);
		Assert.Equal(0, Inventory.mainInstance.getStageProcess(401).winCount);
	}

	[Fact]
	public void SurvivalResultsShowWavesScoreAndCashWave20CostsTenGoldcoinAndPrizesArePicked()
	{
		StringWriter output = new StringWriter();
		Runner runner = Camp(NewDataDir(), output);
		Inventory inventory = Inventory.mainInstance;
		int cash = inventory.cash;
		runner.Execute("tap mainB btnSurvival");
		runner.Execute("wait 4");
		Lose(runner);
		runner.Execute("show");

		BattleMain battleMain = BattleMain.findInstance;
		StageInfo survival = inventory.battleStageInfo;
		Assert.Equal(StageInfo.SURVIVAL_STAGE_ID, survival.stageId);
		Assert.Equal("GUIEndStageSurvivalStateHandler", Screen());
		int wave = battleMain.lastWaveNum;
		// The wave cash is the qtyMin of the stage's random reward at index wave - 1, the last
		// wave reached.
		int waveCash = survival.rewardRandomItems[wave - 1].qtyMin;
		// The score is (36000 - duration) x (1 + 0.1 per wave beyond the first) - 30000, floored
		// at 0 and truncated to int. For example, a duration of 60 at wave 3 gives 35940 x 1.2 -
		// 30000 = 13128.
		int score = (int)Mathf.Max(0, (36000 - battleMain.battleDuration) * (1f + (wave - 1) * 0.1f) - 30000);
		string shown = output.ToString().Substring(output.ToString().LastIndexOf("> show"));
		Assert.Contains("group endStageSurvivalVScroll x30", shown);
		foreach (string label in new[] { "1/5", score.ToString(), waveCash.ToString(), "10", "1000" })
		{
			Assert.Contains("label: " + label, shown);
		}
		Assert.Equal(1, inventory.dayPlaySurvivalCount);
		Assert.Equal(cash + waveCash, inventory.cash);
		Assert.False(Visible("endStageSurvivalPickPrize"));		// under 10 waves: no prize

		// wave 20 without 10 goldcoin: the buy-gold box, no battle
		inventory.goldcoin = 5;
		// With less than the 10-goldcoin price, the gold variant of the buy box opens, and neither
		// the coins nor the battle change.
		runner.Execute("tap endStageSurvival btnWave20");
		GUIMain.NonFreezableGUIComponentGroup buyBox = GUIMain.Instance.getNonFreezableGUIComponentGroup("CashGoldChange");
		Assert.True(buyBox._visible && buyBox._guiComponentGroupData._componentGroupdList[1]._groupName == "cashGoldChangeGold"
			&& buyBox._guiComponentGroupData._componentGroupdList[1]._visible);
		Assert.Same(battleMain, BattleMain.findInstance);
		Assert.Equal(5, inventory.goldcoin);
		runner.Execute("tap cashGoldChangeGold btnClose");

		inventory.goldcoin = 20;
		runner.Execute("tap endStageSurvival btnWave20");
		// With 20 goldcoin the price of 10 is paid, and the next battle starts at wave 20.
		Assert.Equal(10, inventory.goldcoin);
		Assert.Equal(20, inventory.battleStageStartWave);
		runner.Execute("wait 4");
		Lose(runner);
		Assert.Equal(20, BattleMain.findInstance.lastWaveNum);
		// Each survival play adds one to the day's play count.
		Assert.Equal(2, inventory.dayPlaySurvivalCount);

		// 20 waves: two picks; a third card does nothing; then the rest are shown and OK closes
		Assert.True(Visible("endStageSurvivalPickPrize"));
		// Leave stays disabled while picks are pending.
		Assert.True(GUIMain.Instance.getGUIComponent(GUIMain.Instance.getGUIComponentGroup("endStageSurvival"), "btnLeave")._disabled);
		GUIEndStageSurvivalStateHandler handler = (GUIEndStageSurvivalStateHandler)GUIMain.Instance._eventHandler.CurStateHandler;
		foreach (string card in new[] { "395 85", "535 85", "675 85" })
		{
			runner.Execute("tapat " + card);
		}
		// 20 waves allow two picks, so the third tap on a card is ignored.
		Assert.Equal(2, Field<int>(handler, "_curPickedCount"));
		runner.Execute("wait 2");
		runner.Execute("tap endStageSurvivalPickPrize btnOK");
		Assert.False(Visible("endStageSurvivalPickPrize"));

		runner.Execute("tap endStageSurvival btnLeave");
		runner.Execute("wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIMainStateHandler", GUIMainEventHandler.Instance.CurStateHandler.GetType().Name);
	}

	[Fact]
	public void TheUpLevel1LessonLeadsFromTheWinScreenThroughTwoLevelUpsToTheStageScreen()
	{
		StringWriter output = new StringWriter();
		// Leaving UP_LEVEL_1 undone makes that lesson start after the win.
		Runner runner = Camp(NewDataDir(), output, true);
		Inventory inventory = Inventory.mainInstance;
		StartStage401(runner);
		Win(runner);
		runner.Execute("show");
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());
		Assert.IsType<GUITutorUpLevel1StateHandler>(GUITutorStateHandler.Instance.CurStateHandler);
		Assert.Contains("label: Victory! Tap Leave to continue.", output.ToString());

		// the screen is frozen: only the button the lesson points at answers
		runner.Execute("tapat 480 320");						// the message
		runner.Execute("tap endStageWin btnPaidBox");			// not pointed at: nothing
		Assert.Equal("GUIEndStageStateHandler", Screen());
		Assert.DoesNotContain("popup:", output.ToString().Substring(output.ToString().LastIndexOf("> tap endStageWin btnPaidBox")));
		runner.Execute("tap endStageWin btnLeave");
		Assert.Equal("GUIEndStageUpLevelStateHandler", Screen());
		runner.Execute("show");
		Assert.Contains("label: Tap Level Up to spend EXP on your first character.", output.ToString());

		CharAttrib hero = inventory.getCharAttrib(inventory.battleCharUniqueIds[0]);
		int level = hero.level;
		runner.Execute("tapat 480 320");
		runner.Execute("tap endStageButton btnMain");			// not pointed at: nothing
		// Still in the battle scene: the frozen screen ignored Main.
		Assert.Equal("Battle_stage", EngineHost.CurrentScene);
		runner.Execute("tap endStageUpLevelContent btnUpLevel");
		Assert.Equal(level + 1, hero.level);
		runner.Execute("show");
		Assert.Contains("label: Now level up your second character too.", output.ToString());
		runner.Execute("tapat 480 320");
		// The second character's button is 410 to the right of the first one's, so it is tapped by
		// position.
		TapUnder(runner, "endStageUpLevelContent", "btnUpLevel", 410);
		runner.Execute("tap endStageButton btnSelectStage");
		runner.Execute("wait 3");
		// Finishing the lesson set its flag.
		Assert.True(inventory.tutorFlags[(int)Inventory.TutorLesson.GUI_UP_LEVEL_1]);
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIZhengTaoStageStateHandler", GUIMainEventHandler.Instance.CurStateHandler.GetType().Name);
	}

	// ---- rules ----------------------------------------------------------------------------------

	// Stage 401 started by itself with the lessons done.
	static Runner StartBattle(StringWriter output)
	{
		// Battle_stage starts directly, without the camp. The lessons are marked after the start
		// and before the countdown wait.
		Runner runner = Play(NewDataDir(), output, "Battle_stage");
		FinishLessons(false);
		runner.Execute("wait 4");
		return runner;
	}

	[Fact]
	public void TheFirstClearPaysTheStageCashAndAReplayItsReplayCash()
	{
		StringWriter output = new StringWriter();
		Runner runner = StartBattle(output);
		Inventory inventory = Inventory.mainInstance;
		StageInfo stage = inventory.battleStageInfo;
		int cash = inventory.cash;
		EndBattle(runner, BattleMain.InterfaceState.WINNING);
		// The first clear pays the stage's rewardCash.
		Assert.Equal(cash + stage.rewardCash, inventory.cash);

		cash = inventory.cash;
		runner.Execute("tap endStageWin btnLeave");
		runner.Execute("tap endStageButton btnReplay");
		runner.Execute("wait 4");
		EndBattle(runner, BattleMain.InterfaceState.WINNING);
		// A replay after a clear pays replayRewardCash instead, and the results screen shows that
		// amount.
		Assert.Equal(cash + stage.replayRewardCash, inventory.cash);
		runner.Execute("show");
		Assert.Contains("label: " + stage.replayRewardCash, output.ToString().Substring(output.ToString().LastIndexOf("> show")));
	}

	[Fact]
	public void TheGradeIsTheNumberOfTheTeamWhoFell()
	{
		Runner runner = StartBattle(new StringWriter());
		for (int dead = 1; dead <= 2; dead++)
		{
			// Waits in half-second steps, up to 30 seconds, until at least the target number of
			// the team has fallen; then the win is forced.
			for (int i = 0; i < 60 && BattleMain.findInstance.playerTeamDeadCount() < dead; i++)
			{
				runner.Execute("wait 0.5");
			}
			EndBattle(runner, BattleMain.InterfaceState.WINNING);
			// _grade equals the number of the team who fell, and selects the grade_N texture.
			Assert.Equal(dead, Field<int>(GUIMain.Instance._eventHandler.CurStateHandler, "_grade"));
			Assert.True(Drawn("GUIMain/endStageWin/grade_" + dead));
			runner.Execute("tap endStageWin btnLeave");
			runner.Execute("tap endStageButton btnReplay");
			runner.Execute("wait 4");
		}
	}

	[Fact]
	public void SurvivalGivesOnePrizePickForEveryTenWaves()
	{
		Runner runner = StartBattle(new StringWriter());
		Inventory inventory = Inventory.mainInstance;
		StageInfo survival = inventory.stageInfoRes.getStage(StageInfo.SURVIVAL_STAGE_ID);
		int plays = inventory.dayPlaySurvivalCount;
		foreach (int wave in new[] { 9, 10, 19, 20, 30 })
		{
			// battleStageInfo is set before the survival scene and its wave scene are loaded by
			// hand, so the battle reads the survival stage.
			inventory.battleStageInfo = survival;
			Application.LoadLevel(survival.levelName);
			Application.LoadLevelAdditive(survival.battleWaveName);
			runner.Execute("wait 4");
			BattleMain.findInstance.setWaveNumber(wave, -1);
			EndBattle(runner, BattleMain.InterfaceState.LOSING);
			Assert.Equal("GUIEndStageSurvivalStateHandler", Screen());
			Assert.Equal(++plays, inventory.dayPlaySurvivalCount);		// every wave of the programme has its reward
			// The prize panel appears only from 10 waves on.
			Assert.Equal(wave >= 10, Visible("endStageSurvivalPickPrize"));
			if (wave == 10)
			{
				// the last prize weighs 1: a roll on the last point of the total draws it
				object handler = GUIMain.Instance._eventHandler.CurStateHandler;
				var prizes = Field<System.Collections.Generic.List<GUIEndStageSurvivalStateHandler.DrawInfo>>(handler, "_drawInfoList");
				int total = prizes.Sum(p => p._probability);
				int seed = 0;
				// Tries seeds 1, 2 and upwards until the first Range roll is total - 1, then sets
				// that seed again so the roll inside pickPrize repeats it.
				do { UnityEngine.Random.seed = ++seed; } while (UnityEngine.Random.Range(0, total) != total - 1);
				UnityEngine.Random.seed = seed;
				handler.GetType().GetMethod("pickPrize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { 0 });
				// The first picked entry must be the last prize in the list.
				Assert.Equal(prizes.Count - 1, prizes.IndexOf(Field<GUIEndStageSurvivalStateHandler.DrawInfo[]>(handler, "_pickedList")[0]));
			}
			if (wave >= 10)
			{
				// every card of the 3x3 grid tapped: only the allowed number are picked
				for (int i = 0; i < 9; i++)
				{
					// Card i of the grid is at x = 395 + 140 x (i / 3) and y = 85 + 120 x (i % 3);
					// for example, i = 4 gives 535 205.
					runner.Execute("tapat " + (395 + 140 * (i / 3)) + " " + (85 + 120 * (i % 3)));
				}
				// (wave + 1) / 10 picks: 10 gives 1, 19 gives 2, 20 gives 2 and 30 gives 3. At
				// wave 10 the pickPrize call already made that single pick, so the taps add none.
				Assert.Equal((wave + 1) / 10, Field<int>(GUIMain.Instance._eventHandler.CurStateHandler, "_curPickedCount"));
			}
		}
	}
}
