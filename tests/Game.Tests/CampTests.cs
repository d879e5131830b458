/*
 * Drives the camp scene through the host's Runner and checks the active screen, the inventory and
 * the saved data after scripted taps. Tests start a game with Play from GameScripts, using the
 * newPlayer or returningPlayer script. Most tests first mark the four camp lessons done and save,
 * so the tutorial does not freeze the lobby. Screen reads the type name of the active GUI state
 * handler, which is how each step checks where navigation landed. Component reads a layout
 * component's flags, such as visible and disabled. TapUnder turns the layout into screen
 * coordinates so a tap still reaches components that a lesson draws over its overlay.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// The camp scene: main lobby, menu bar, chapter and stage selection, survival limit, DefaultState,
// the first tutorial lesson.
public class CampTests
{
	// A new game whose camp lessons are done (saved), started again: the camp opens free of the tutorial.
	static Runner CampWithoutLessons(string dir, StringWriter output)
	{
		// The first run creates the player and its save in dir, and its output is thrown away.
		Play(dir, new StringWriter(), newPlayer);
		// These four lessons freeze the lobby, so all of them must be marked done before the plain
		// tap commands in the tests can reach their components.
		foreach (Inventory.TutorLesson lesson in new[] { Inventory.TutorLesson.GUI_START_BATTLE_1, Inventory.TutorLesson.GUI_START_BATTLE_2,
			Inventory.TutorLesson.GUI_BU_ZHENG, Inventory.TutorLesson.GUI_COMPOUND })
		{
			Inventory.mainInstance.tutorFlags[(int)lesson] = true;
		}
		// Saving before the second Play matters because the returning run starts from dir, so
		// flags that were not saved would not be there.
		Inventory.mainInstance.saveGame();
		return Play(dir, output, returningPlayer);
	}

	static string Screen()
	{
		// Returns null when no state handler is active, so an assertion compares against null
		// instead of throwing.
		GUIStateHandler current = GUIMainEventHandler.Instance.CurStateHandler;
		return current != null ? current.GetType().Name : null;
	}

	static GUIMain.GUIComponent Component(string group, string name)
	{
		// The group is looked up first because component names are resolved within their group.
		return GUIMain.Instance.getGUIComponent(GUIMain.Instance.getGUIComponentGroup(group), name);
	}

	// Taps a screen component where the layout puts it, also while a lesson freezes the screen and
	// draws it over its overlay (the host's "tap" only looks in the overlays then).
	static void TapUnder(Runner runner, string groupName, string componentName, int listIndex = 0)
	{
		GUIMain.GUIComponentGroup group = GUIMain.Instance.getGUIComponentGroup(groupName);
		Rect rect = GUIMain.Instance.getGUIComponent(group, componentName)._rect;
		// The tap point is the component's centre: group origin plus the rect offset plus half the
		// size. For example, a group at (100, 50) with rect (10, 20, 80, 40) gives (150, 90).
		float x = group._groupRect.x + rect.x + rect.width / 2, y = group._groupRect.y + rect.y + rect.height / 2;
		// A list group repeats one item template, so row n is offset by n times the per-item
		// delta; other groups ignore listIndex.
		if (group._listItemGroup)
		{
			x += listIndex * group._listItemDetail._nextItemDeltaX;
			y += listIndex * group._listItemDetail._nextItemDeltaY;
		}
		// tapat hits whatever is drawn at that point, unlike tap, which only searches the overlays
		// while a lesson runs.
		runner.Execute("tapat " + x + " " + y);
	}

	[Fact]
	public void NewGameOpensTheLobbyWithThePlayerStatusAndTheFirstLessonLeadsToTheStageScreen()
	{
		StringWriter output = new StringWriter();
		// This run uses newPlayer with no lessons marked, so the tutorial runs and freezes the
		// lobby.
		Runner runner = Play(NewDataDir(), output, newPlayer);
		runner.Execute("show");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal("GUIMainStateHandler", Screen());
		string shown = output.ToString();
		// Each text is matched the way show prints it, with the "label: " prefix.
		foreach (string label in new[] { "Hero", "Level 1", "Cash 10000", "Gold coins 20", "Battle energy 50/50",
			"Welcome, commander! Tap Campaign to start your first battle." })
		{
			Assert.Contains("label: " + label, shown);
		}
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());

		// Dismisses the lesson's message box; its target button cannot be reached before that.
		runner.Execute("tapat 480 320");			// message box
		// TapUnder is used here instead of tap because the lesson has frozen the lobby.
		TapUnder(runner, "mainB", "btnZhengTao1");
		Assert.Equal("GUIZhengTaoChapterStateHandler", Screen());
		runner.Execute("tapat 480 320");
		// Row 0 of the chapter list is the first chapter.
		TapUnder(runner, "zhengTaoChapterVScroll", "btnSelectChapter", 0);
		Assert.Equal("GUIZhengTaoStageStateHandler", Screen());
		// The lesson is still running on the stage screen, so choosing the chapter has not ended
		// it.
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());
	}

	[Fact]
	public void ChapterAndStageSelectionStartsAnOpenStageAndPaysItsEnergy()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = CampWithoutLessons(dir, output);
		runner.Execute("tap mainB btnZhengTao1");
		Assert.Equal("GUIZhengTaoChapterStateHandler", Screen());
		runner.Execute("tap zhengTaoChapterVScroll btnSelectChapter 0");
		Assert.Equal("GUIZhengTaoStageStateHandler", Screen());
		// The first stage is open, so its lock image is hidden.
		Assert.False(Component("zhengTaoStage", "mapLock")._visible);

		// 402 needs 401 won: shown locked, Start disabled, pressing it does nothing.
		runner.Execute("tap zhengTaoStageButton btnRight");
		runner.Execute("show");
		Assert.Contains("label: Bamboo Path", output.ToString());
		Assert.True(Component("zhengTaoStage", "mapLock")._visible);
		Assert.True(Component("zhengTaoStageButton", "btnStart")._disabled);
		runner.Execute("tap zhengTaoStageButton btnStart");
		// The scene has not changed, which shows that the disabled Start did nothing.
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);

		// Goes back to stage 401, which needs no earlier win.
		runner.Execute("tap zhengTaoStageButton btnLeft");
		// Energy is read before Start so the cost can be checked as a difference instead of a
		// fixed total.
		int energy = Inventory.mainInstance.battleEnergy;
		runner.Execute("tap zhengTaoStageButton btnStart");
		// Scene loads take frames in the host, so the battle scenes only appear in the output
		// after the wait.
		runner.Execute("wait 2");
		Assert.Equal(401, Inventory.mainInstance.battleStageInfo.stageId);
		// Stage 401 costs 3 energy; for example, 50 before leaves 47.
		Assert.Equal(energy - 3, Inventory.mainInstance.battleEnergy);
		Assert.Contains("scene: Battle_stage", output.ToString());
		Assert.Contains("scene: Battle_wave", output.ToString());

		Play(dir, new StringWriter(), "wait 4");	// the payment was saved
		// This value is read after the restart in Play, so it comes from the saved game.
		Assert.Equal(energy - 3, Inventory.mainInstance.battleEnergy);
	}

	[Fact]
	public void StageOpensOnceThePreviousStageIsWon()
	{
		Runner runner = CampWithoutLessons(NewDataDir(), new StringWriter());
		StageInfo stage402 = Inventory.mainInstance.stageInfoRes.getStage(402);
		// isStageRequirementPass returns -4 for stage 402 on a fresh save, and 1 once stage 401 is
		// recorded as won.
		Assert.Equal(-4, Inventory.mainInstance.isStageRequirementPass(stage402));
		// Records stage 401 directly in the inventory instead of playing it; the other arguments
		// are passed as they stand.
		Inventory.mainInstance.updateStageProgress(401, true, true, 60, 5, 2);
		Assert.Equal(1, Inventory.mainInstance.isStageRequirementPass(stage402));

		runner.Execute("tap mainB btnZhengTao1");
		runner.Execute("tap zhengTaoChapterVScroll btnSelectChapter 0");
		// btnRight steps from stage 401 to 402 on the stage screen.
		runner.Execute("tap zhengTaoStageButton btnRight");
		Assert.False(Component("zhengTaoStage", "mapLock")._visible);
		Assert.False(Component("zhengTaoStageButton", "btnStart")._disabled);
	}

	[Fact]
	public void TooLittleEnergyKeepsStartClosedAndSurvivalStopsAtFiveADay()
	{
		StringWriter output = new StringWriter();
		Runner runner = CampWithoutLessons(NewDataDir(), output);
		// 2 energy is below stage 401's cost of 3, so Start must stay disabled.
		Inventory.mainInstance.battleEnergy = 2;
		runner.Execute("tap mainB btnZhengTao1");
		runner.Execute("tap zhengTaoChapterVScroll btnSelectChapter 0");
		Assert.True(Component("zhengTaoStageButton", "btnStart")._disabled);
		// The lock also shows when energy is short, not only when an earlier stage is unwon.
		Assert.True(Component("zhengTaoStage", "mapLock")._visible);
		runner.Execute("tap zhengTaoStageButton btnStart");
		Assert.Equal("GUIZhengTaoStageStateHandler", Screen());
		Assert.Equal(2, Inventory.mainInstance.battleEnergy);

		// Energy is restored so that the survival start below can only be refused by the daily
		// count.
		Inventory.mainInstance.battleEnergy = 50;
		runner.Execute("tap menu btnMain");
		// 5 is the daily cap; the count is set directly instead of playing five rounds.
		Inventory.mainInstance.dayPlaySurvivalCount = 5;
		runner.Execute("tap mainB btnSurvival");
		Assert.Contains("popup: You have played Survival 5 times today.", output.ToString());
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		// The refusal charges no energy.
		Assert.Equal(50, Inventory.mainInstance.battleEnergy);

		// Dismisses the refusal popup before the next tap.
		runner.Execute("tap popupTips btn2");
		// 4 is one under the cap, so this start goes through.
		Inventory.mainInstance.dayPlaySurvivalCount = 4;
		runner.Execute("tap mainB btnSurvival");
		runner.Execute("wait 2");
		Assert.Equal(StageInfo.SURVIVAL_STAGE_ID, Inventory.mainInstance.battleStageInfo.stageId);
		// Survival costs 5 energy, so 50 becomes 45.
		Assert.Equal(45, Inventory.mainInstance.battleEnergy);
		Assert.Contains("scene: Battle_wave", output.ToString());
	}

	[Fact]
	public void SurvivalCountStartsAgainOnANewDay()
	{
		string dir = NewDataDir();
		CampWithoutLessons(dir, new StringWriter());
		Inventory.mainInstance.dayPlaySurvivalCount = 5;
		// Two hours before today's midnight falls on the previous day, so the last play counts as
		// an earlier day.
		Inventory.mainInstance.lastPlaySurvivalTime = DateTime.Today.AddHours(-2);
		// The old date and count are saved so that the restart reads them.
		Inventory.mainInstance.saveGame();

		StringWriter output = new StringWriter();
		Runner runner = Play(dir, output, returningPlayer);
		// The count is already 0 right after loading, before any survival tap.
		Assert.Equal(0, Inventory.mainInstance.dayPlaySurvivalCount);
		runner.Execute("tap mainB btnSurvival");
		Assert.DoesNotContain("popup: You have played Survival", output.ToString());
		Assert.Equal(StageInfo.SURVIVAL_STAGE_ID, Inventory.mainInstance.battleStageInfo.stageId);
	}

	[Fact]
	public void EveryMenuButtonSwitchesToItsScreenAndBack()
	{
		StringWriter output = new StringWriter();
		Runner runner = CampWithoutLessons(NewDataDir(), output);
		// Each row pairs a menu button with the handler type name it should open; btnXiangQian
		// opens the same handler as btnCangKu.
		string[,] buttons = {
			{ "btnComposition", "GUICompositionStageHandler" }, { "btnBuZheng", "GUIBuZhengStateHandler" },
			{ "btnCangKu", "GUICangKuStateHandler" }, { "btnQiangFa", "GUIQiangFaChoiceStateHandler" },
			{ "btnXiangQian", "GUICangKuStateHandler" }, { "btnCompound", "GUICompoundStateHandler" },
			{ "btnShangCheng", "GUIShangChengStateHandler" }, { "btnRenWu", "GUIRenWuStateHandler" },
			{ "btnPaiHang", "GUIPaiHangStateHandler" }, { "btnChengJiu", "GUIChengJiuStateHandler" },
			{ "btnXiaoXi", "GUIXiaoXiStateHandler" }, { "btnDayLogin", "GUIGiftStateHandler" },
			{ "btnKeycode", "GUIKeycodeStateHandler" } };
		for (int i = 0; i < buttons.GetLength(0); i++)
		{
			runner.Execute("tap menu " + buttons[i, 0]);
			Assert.Equal(buttons[i, 1], Screen());
			// Going back to the lobby each time starts every button from the same screen.
			runner.Execute("tap menu btnMain");
			Assert.Equal("GUIMainStateHandler", Screen());
		}
		// Ally backing is switched off in GameConfig: the menu says so and stays.
		runner.Execute("tap menu btnAlly");
		Assert.Contains("popup: This feature is not open yet.", output.ToString());
		Assert.Equal("GUIMainStateHandler", Screen());
		// Checks that the text "exception" never appeared in the host output during the whole
		// round.
		Assert.DoesNotContain("exception", output.ToString());
	}

	[Fact]
	public void DefaultStateChoosesTheScreenOfTheNextCampLoadOnce()
	{
		Runner runner = CampWithoutLessons(NewDataDir(), new StringWriter());
		// DefaultState only chooses the screen for the next camp load; it takes effect through the
		// LoadLevel call below.
		GUIMainEventHandler.DefaultState("ZhengTao");
		Application.LoadLevel("Rfo_chi_camp");
		// The load completes over frames, so the screen is checked after a wait.
		runner.Execute("wait 1");
		Assert.Equal("GUIZhengTaoStageStateHandler", Screen());
		// A second load opens the lobby again, so one load uses up the choice.
		Application.LoadLevel("Rfo_chi_camp");
		runner.Execute("wait 1");
		Assert.Equal("GUIMainStateHandler", Screen());
	}
}
