/*
 * Plays offline games through the host Runner, with saves in fixed temp directories, to check the
 * quest, achievement, ranking and daily prize draw screens. Each test deletes its directory first
 * and uses NewGameToCamp to create a player and reach the camp lobby. It then taps through the
 * screens and compares the text printed after a given command, found by After, with the Inventory
 * singleton's values. Tests that check persistence start a new Runner on the same directory with
 * Restart, which loads the save the first run wrote. Quests are looked up by id through the quest
 * screen handler's findQuest.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

// The lobby screens quests (RenWu), achievements (ChengJiu), ranking (PaiHang) and the
// daily prize draw (DrawPrize), played through the host's builders and command runner.
public class QuestTests
{
	static string DataDir(string name)
	{
		// A fixed name per test rather than a random one, so the save from an earlier run is
		// deleted first. Restart relies on the directory keeping its contents within a test.
		string dir = Path.Combine(Path.GetTempPath(), "quest-test-" + name);
		if (Directory.Exists(dir))
		{
			// Recursive delete; only the path is returned and the directory is not recreated here.
			Directory.Delete(dir, true);
		}
		return dir;
	}

	// A new game in the camp's main lobby, with the tutorial lessons marked done before the camp
	// loads (they freeze the lobby until played through).
	static Runner NewGameToCamp(string dir, StringWriter output)
	{
		Runner runner = new Runner(output);
		// A null server Url and a null scene start an offline game in the default start scene.
		runner.Start(dir, null, null);
		runner.Execute("wait 4");
		// Passes the start screen, which for a new save leads to the nickname dialog tapped next.
		runner.Execute("tapat 480 320");
		runner.Execute("tap loginSetNickName nickname");
		runner.Execute("type Hero");
		runner.Execute("tap loginSetNickName btnRegisterNickname");
		// The flags are set after the nickname is registered but before wait 3 lets the camp load.
		// They are then saved, so the lobby opens unfrozen and a restart keeps them.
		for (int i = 0; i < Inventory.mainInstance.tutorFlags.Length; i++)
		{
			Inventory.mainInstance.tutorFlags[i] = true;
		}
		Inventory.mainInstance.saveGame();
		runner.Execute("wait 3");
		Assert.IsType<GUIMainStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
		return runner;
	}

	// The same save started again (a returning player).
	static Runner Restart(string dir, StringWriter output)
	{
		Runner runner = new Runner(output);
		runner.Start(dir, null, null);
		runner.Execute("wait 4");
		runner.Execute("tapat 480 320");
		// There is no nickname step here: the saved player goes straight to the camp.
		runner.Execute("wait 3");
		Assert.IsType<GUIMainStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
		return runner;
	}

	// What was printed after the last "> command" line that starts with the given text.
	static string After(StringWriter output, string command)
	{
		string text = output.ToString();
		// The last ordinal match is used, so a repeated command such as show matches its most
		// recent run. The returned text runs from that echo to the end of the output.
		int at = text.LastIndexOf("> " + command, StringComparison.Ordinal);
		// Fails with the command's text if the runner never echoed it.
		Assert.True(at >= 0, "not run: " + command);
		return text.Substring(at);
	}

	static AchievementQuest Quest(int id)
	{
		return GUIRenWuStateHandler.findQuest(id);
	}

	const int FINISH_STAGE_QUEST = 4;	// Offline/AchievementQuest.txt: win stage 401 once, 500 cash

	[Fact]
	public void AWonStageShowsOnTheQuestScreenAndItsRewardIsClaimedOnce()
	{
		string dir = DataDir("renwu");
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);

		runner.Execute("tap menu btnRenWu");
		runner.Execute("show");
		// The labels of one row appear in order. Replace drops carriage returns so the \n-joined
		// expectation also matches output with \r\n line endings.
		Assert.Contains("label: Win the stage Village Gate (1 time(s))\n  label: 0/1\n  label: Cash x500\n  label: In progress",
			After(output, "show").Replace("\r", ""));
		// not finished: refused, nothing added
		int cash = Inventory.mainInstance.cash;
		// The claim is refused while the quest is in progress, and cash before and after must
		// match.
		runner.Execute("tap renWuScrollList btnGet 3");
		Assert.Contains("popup: This quest is not finished yet.", After(output, "tap renWuScrollList btnGet 3"));
		Assert.Equal(cash, Inventory.mainInstance.cash);
		// Closes the popup so the next tap reaches the menu.
		runner.Execute("tap popupTips btn2");

		// the game's own end of stage: the quick battle starts stage 401, holding attack wins it
		runner.Execute("tap menu btnMain");
		// The quick battle must start stage 401, the stage the quest counts.
		runner.Execute("tap mainB btnQuickBattle");
		runner.Execute("wait 5");
		Assert.Equal(401, Inventory.mainInstance.battleStageInfo.stageId);
		// Attack is held through 25 seconds of waiting, and the stage must be won by then for the
		// endStageWin tap to act.
		runner.Execute("down 885 565");
		runner.Execute("wait 25");
		runner.Execute("up");
		runner.Execute("wait 3");
		runner.Execute("tap endStageWin btnLeave");
		runner.Execute("wait 2");
		runner.Execute("tap endStageButton btnMain");
		runner.Execute("wait 5");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		Assert.Equal(1, Quest(FINISH_STAGE_QUEST)._counter);
		// Winning sets the NEW_ACHIEVEMENT bit in serverMsgFlag, and the claim below must clear it
		// again.
		Assert.NotEqual(0u, Inventory.mainInstance.serverMsgFlag & (uint)Inventory.MessageFlag.NEW_ACHIEVEMENT);

		runner.Execute("tap menu btnRenWu");
		runner.Execute("show");
		Assert.Contains("label: Win the stage Village Gate (1 time(s))\n  label: 1/1\n  label: Cash x500\n  label: Done",
			After(output, "show").Replace("\r", ""));
		cash = Inventory.mainInstance.cash;
		runner.Execute("tap renWuScrollList btnGet 3");
		Assert.Contains("popup: Received Cash x500", After(output, "tap renWuScrollList btnGet 3"));
		Assert.Equal(cash + 500, Inventory.mainInstance.cash);
		// _gotReward at 1 records the claim, which is what the restarted game shows as Claimed and
		// refuses a second time.
		Assert.Equal(1, Quest(FINISH_STAGE_QUEST)._gotReward);
		Assert.Equal(0u, Inventory.mainInstance.serverMsgFlag & (uint)Inventory.MessageFlag.NEW_ACHIEVEMENT);
		runner.Execute("tap popupTips btn2");
		runner.Execute("wait 1");

		// saved: started again, the quest shows claimed and a second claim is refused
		output = new StringWriter();
		// The fresh writer from the line above means After only sees the restarted run's output.
		runner = Restart(dir, output);
		cash = Inventory.mainInstance.cash;
		runner.Execute("tap menu btnRenWu");
		runner.Execute("show");
		Assert.Contains("label: 1/1\n  label: Cash x500\n  label: Claimed", After(output, "show").Replace("\r", ""));
		runner.Execute("tap renWuScrollList btnGet 3");
		Assert.Contains("popup: You have already claimed this reward.", After(output, "tap renWuScrollList btnGet 3"));
		Assert.Equal(cash, Inventory.mainInstance.cash);
	}

	[Fact]
	public void AchievementsListTheCharactersOwnedIncludingOneFromTheDrawEgg()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(DataDir("chengjiu"), output);
		int charCount = Inventory.mainInstance.charAttribArray.Count;

		// a character comes only from the egg's golden pool: draw until one comes
		Inventory.mainInstance.goldcoin = 2000;
		// Draws cost goldcoin when no ticket is held, so the balance is raised first.
		runner.Execute("tap mainB btnDrawEgg");
		// At most 40 draws. A ticket is used whenever one is held, and the loop ends as soon as
		// the character count rises, so the assertion below fails only if 40 draws give none.
		for (int i = 0; i < 40 && Inventory.mainInstance.charAttribArray.Count == charCount; i++)
		{
			runner.Execute(Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId) > 0 ? "tap drawEgg btnUseDrawEggTicket" : "tap drawEgg btnDraw1");
			runner.Execute("wait 5");
			runner.Execute("tap popupCard btnClose");
		}
		Assert.Equal(charCount + 1, Inventory.mainInstance.charAttribArray.Count);
		// The new character is appended at index charCount.
		CharAttrib drawn = Inventory.mainInstance.charAttribArray[charCount];

		runner.Execute("tap menu btnChengJiu");
		runner.Execute("show");
		string shown = After(output, "show").Replace("\r", "");
		// Every owned character needs an own-char record, and its row must print the name, the
		// type and that record's counter.
		foreach (CharAttrib owned in Inventory.mainInstance.charAttribArray)
		{
			string name = TextResLang.get(GameConfig.TextResGroupEnum.Char, owned.charInfo.charNickNameId);
			AchievementOwnCharSupporter record = Inventory.mainInstance.achievementOwnCharSupporterArray.Find(
				o => o._type == OfflineManager.OWN_TYPE_CHAR && o._charInfoId == owned.charInfo.charInfoId);
			Assert.NotNull(record);
			Assert.Contains("label: " + name + "\n  label: Character\n  label: Obtained " + record._counter + " time(s)", shown);
		}
		// One row per record: the list group prints its item count as xN.
		Assert.Contains("group chengJiuScrollList x" + Inventory.mainInstance.achievementOwnCharSupporterArray.Count, shown);
		Assert.Contains("label: " + TextResLang.get(GameConfig.TextResGroupEnum.Char, drawn.charInfo.charNickNameId), shown);
	}

	[Fact]
	public void RankingShowsTheTotalPowerTheTeamScreenReported()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(DataDir("paihang"), output);

		runner.Execute("tap menu btnPaiHang");
		runner.Execute("show");
		// Before the team screen is opened, every ranking score, total power included, is 0.
		Assert.Contains("label: Hero\n  label: Score\n  label: 0\n  label: Enemies defeated\n  label: 0\n  label: Survival score\n  label: 0\n  label: Total power\n  label: 0",
			After(output, "show").Replace("\r", ""));

		// Opening the team screen computes the team's total power and stores it in
		// rankingScoreArray.
		runner.Execute("tap menu btnBuZheng");
		int power;
		// The same calculation, run here, gives the expected value.
		Inventory.mainInstance.calcTeamTotalPower(out power);
		Assert.True(power > 0);
		runner.Execute("tap menu btnPaiHang");
		runner.Execute("show");
		Assert.Contains("label: Total power\n  label: " + power, After(output, "show").Replace("\r", ""));
		Assert.Equal(power, Inventory.mainInstance.rankingScoreArray[(int)RankingScoreEnum.TOTAL_ZHAN_LI]);
	}

	[Fact]
	public void ThePrizeDrawGivesOnePrizeADayAndAgainAfterTheDateChanges()
	{
		string dir = DataDir("drawprize");
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);

		runner.Execute("tap mainB btnDrawPrize");
		runner.Execute("show");
		Assert.Contains("label: Draws left today: 1", After(output, "show"));
		int cash = Inventory.mainInstance.cash, goldcoin = Inventory.mainInstance.goldcoin;
		// Balances before the draw; the switch below checks only the one that matches the prize's
		// resource type.
		int ticket = Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId);
		runner.Execute("tap drawPrizeA btnDraw");
		// The cast holds only if the draw screen is the current handler; LastPrize is the row just
		// drawn.
		GUIDrawPrizeStageHandler screen = (GUIDrawPrizeStageHandler)GUIMainEventHandler.Instance.CurStateHandler;
		OfflineResourceLoader.DrawPrizeRow prize = screen.LastPrize;
		Assert.NotNull(prize);
		Assert.Contains("popup: Received " + GUIRenWuStateHandler.getRewardName(prize) + " x" + prize._qty, After(output, "tap drawPrizeA btnDraw"));
		switch (prize._resourceType)
		{
		case "cash": Assert.Equal(cash + prize._qty, Inventory.mainInstance.cash); break;
		case "goldcoin": Assert.Equal(goldcoin + prize._qty, Inventory.mainInstance.goldcoin); break;
		default:
			// The ticket's count must rise by exactly qty. Other items are only checked to be held
			// at least qty times, because no count was taken for them before the draw.
			if (prize._itemOrCharInfoId == GameConfig.DrawEggTicketItemInfoId)
			{
				Assert.Equal(ticket + prize._qty, Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId));
			}
			else
			{
				Assert.True(Inventory.mainInstance.getItemQtyX(prize._itemOrCharInfoId) >= prize._qty);
			}
			break;
		}
		// Today's draw count; 1 after the only draw allowed.
		Assert.Equal(1, Inventory.mainInstance.dayDrawPrizeCount);
		runner.Execute("tap popupTips btn2");
		runner.Execute("wait 1");

		// the second draw of the day is refused, also after starting again
		output = new StringWriter();
		// The restart loads the saved count, so the refusal cannot come from state kept in memory.
		runner = Restart(dir, output);
		Assert.Equal(1, Inventory.mainInstance.dayDrawPrizeCount);
		cash = Inventory.mainInstance.cash;
		runner.Execute("tap mainB btnDrawPrize");
		runner.Execute("tap drawPrizeA btnDraw");
		Assert.Contains("popup: You have already drawn today. Come back tomorrow.", After(output, "tap drawPrizeA btnDraw"));
		Assert.Equal(cash, Inventory.mainInstance.cash);
		Assert.Equal(1, Inventory.mainInstance.dayDrawPrizeCount);
		runner.Execute("tap popupTips btn2");
		runner.Execute("wait 1");

		// the saved draw date moved to yesterday: the day is over and one draw is allowed again
		Inventory.mainInstance.lastDrawPrizeTime = DateTime.Now.AddDays(-1);
		// lastDrawPrizeTime was moved back one day just above; saving it makes the next start
		// treat today as a new day.
		Inventory.mainInstance.saveGame();
		output = new StringWriter();
		runner = Restart(dir, output);
		runner.Execute("tap mainB btnDrawPrize");
		runner.Execute("show");
		Assert.Contains("label: Draws left today: 1", After(output, "show"));
		runner.Execute("tap drawPrizeA btnDraw");
		Assert.Contains("popup: Received ", After(output, "tap drawPrizeA btnDraw"));
		// The count is 1 rather than 2, so it was reset for the new day before this draw.
		Assert.Equal(1, Inventory.mainInstance.dayDrawPrizeCount);
		// The draw is stamped with today's date.
		Assert.Equal(DateTime.Today, Inventory.mainInstance.lastDrawPrizeTime.Date);
	}
}
