/*
 * Drives the item mall through the host Runner by replaying text commands (taps, waits, typing)
 * and then checks the current screen handler, the text the runner writes to its StringWriter, and
 * fields of Inventory.mainInstance. Each test starts its game in a fresh data directory with
 * NewGameInCamp. Tests that check saving open a second Runner on the same directory with Restart
 * and read Inventory.mainInstance again. AppStore purchases print "unpaid" and are refused unless
 * a test first calls payNextPurchaseForTest for that identifier.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// The item mall: the shop, VIP, the CashGoldChange box and the store stand-in, played
// through the host's builders and command runner.
public class ShopTests
{
	/// <summary>
	/// Commands run in order on one runner, so each one sees the state the previous ones left.
	/// </summary>
	static void Play(Runner runner, params string[] lines)
	{
		foreach (string line in lines)
		{
			runner.Execute(line);
		}
	}

	// A new game in the camp's main lobby. The camp's first-run lessons (another issue's) are marked
	// done through the tutorial's own call, so the lobby takes every press.
	static Runner NewGameInCamp(string dir, StringWriter output)
	{
		Runner runner = new Runner(output);
		runner.Start(dir, null, null);
		// Waits out loading, taps at 480,320, registers the nickname "Hero" and waits for the camp
		// scene, which the next line checks.
		Play(runner, "wait 4", "tapat 480 320", "tap loginSetNickName nickname", "type Hero", "tap loginSetNickName btnRegisterNickname", "wait 3");
		Assert.Equal("Rfo_chi_camp", EngineHost.CurrentScene);
		foreach (GUITutorStateHandler.TutorFlag lesson in new[] { GUITutorStateHandler.TutorFlag.GUI_START_BATTLE_1,
			GUITutorStateHandler.TutorFlag.GUI_START_BATTLE_2, GUITutorStateHandler.TutorFlag.GUI_UP_LEVEL_1,
			GUITutorStateHandler.TutorFlag.GUI_UP_LEVEL_2, GUITutorStateHandler.TutorFlag.GUI_BU_ZHENG, GUITutorStateHandler.TutorFlag.GUI_COMPOUND })
		{
			GUITutorStateHandler.Instance.finishedTutorMode(lesson, true);
		}
		// The half-second wait lets the runner play frames after the lessons are marked, before
		// the runner is handed back.
		runner.Execute("wait 0.5");
		return runner;
	}

	static Runner Restart(string dir, StringWriter output)
	{
		Runner runner = new Runner(output);
		runner.Start(dir, null, null);
		// Unlike NewGameInCamp it types no nickname, so it expects dir to hold a game saved by an
		// earlier runner.
		Play(runner, "wait 4", "tapat 480 320", "wait 3");
		return runner;
	}

	static string Screen()
	{
		// Screens are named by the type of the current state handler, for example
		// "GUIShangChengStateHandler" for the shop.
		return GUIMain.Instance._eventHandler.CurStateHandler.GetType().Name;
	}

	static bool Visible(string groupName)
	{
		Rect rect;
		// A group counts as shown when its first btnBuy or, failing that, its first btnClose can
		// be found; the rect is thrown away.
		return Runner.FindComponent(groupName, "btnBuy", 0, out rect) || Runner.FindComponent(groupName, "btnClose", 0, out rect);
	}

	// ---- runs -----------------------------------------------------------------------------------

	[Fact]
	public void BuyVipFromTheLobbyIsRefusedByTheStoreAndVipStaysZeroAfterARestart()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(dir, output);
		// "show" writes the screen's labels to output, which the Contains check below reads.
		Play(runner, "tap mainA btnBuyVip", "show");
		Assert.Equal("GUIShangChengStateHandler", Screen());
		Assert.Contains("label: VIP 1 (30 days)", output.ToString());

		Play(runner, "tap shangChengScrollList btnBuy 0");
		string text = output.ToString();
		Assert.Contains("AppStore: " + GameConfig.VIP1_IDENTIFIER + " unpaid", text);
		Assert.Contains("popup: The request failed. Please try again later. [OK NONE]", text);
		Assert.Equal(0, Inventory.mainInstance.vipLevel);

		// The new runner's output is not read; only the reloaded inventory is checked.
		Restart(dir, new StringWriter());
		Assert.Equal(0, Inventory.mainInstance.vipLevel);
		// An expiry date earlier than today means no VIP time is active.
		Assert.True(Inventory.mainInstance.vipLevelAvailableTime < DateTime.Today);
	}

	[Fact]
	public void ChargeEnergyWithGoldcoinAndRefusalWithTooLittleGoldcoin()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(dir, output);
		Inventory inventory = Inventory.mainInstance;
		// Energy spent the game's own way: four stages started.
		StageInfo stage = inventory.stageInfoRes.getStage(401);
		// Four payments for stage 401 bring energy below its maximum; at full energy the shop
		// refuses the charge, as EnergyIsNotChargedWhenFull shows.
		for (int i = 0; i < 4; i++)
		{
			inventory.payStageRequirement(stage);
		}
		int energy = inventory.battleEnergy, goldcoin = inventory.goldcoin;
		// The first energy charge costs 5 goldcoin, so the test needs at least that much.
		Assert.True(goldcoin >= 5, "a new game's goldcoin: " + goldcoin);

		Play(runner, "tap menu btnShangCheng", "tap shangChengA radEnergy", "tap shangChengScrollList btnBuy 0");
		Assert.Contains("popup: Exchange gold coins for this item? [OK CANCEL]", output.ToString());
		// btn1 confirms the exchange. If energy was 20 and goldcoin 30, they become 30 and 25.
		Play(runner, "tap popupTips btn1", "wait 2");
		Assert.Equal(energy + 10, inventory.battleEnergy);
		Assert.Equal(goldcoin - 5, inventory.goldcoin);

		// The 50-energy charge costs 20 goldcoin, more than is left.
		Play(runner, "tap shangChengScrollList btnBuy 1");
		Assert.Contains("popup: You do not have enough gold coins. [OK NONE]", output.ToString());
		// btn2 closes the refusal, and neither energy nor goldcoin changes.
		Play(runner, "tap popupTips btn2");
		Assert.Equal(energy + 10, inventory.battleEnergy);
		Assert.Equal(goldcoin - 5, inventory.goldcoin);

		Restart(dir, new StringWriter());
		Assert.Equal(goldcoin - 5, Inventory.mainInstance.goldcoin);
	}

	[Fact]
	public void LevelUpWithoutCashOpensTheBoxWhichLeadsToTheCashPageOrClosesBackToTheScreen()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(NewDataDir(), output);
		Play(runner, "tap menu btnQiangFa", "tap qiangFaChoice btnUpRobot", "tap cangKuScrollList btnEquip 0", "wait 1");
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		// Each level-up spends cash. The loop stops as soon as the cash box shows, or after 20
		// tries.
		for (int i = 0; i < 20 && !Visible("cashGoldChangeCash"); i++)
		{
			Play(runner, "tap qiangFaShengJi btnUpLevel", "wait 1");
		}
		Assert.True(Visible("cashGoldChangeCash"));
		Play(runner, "show");
		Assert.Contains("label: Not enough cash. Exchange gold coins for cash in the shop?", output.ToString());

		Play(runner, "tap cashGoldChangeCash btnClose");
		// Closing the box has to unfreeze the GUI, or the level-up button checked below could not
		// be used.
		Assert.False(GUIMain.Instance._freezeGUI);
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		Rect rect;
		Assert.True(Runner.FindComponent("qiangFaShengJi", "btnUpLevel", 0, out rect));

		// Cash is still short, so one more level-up opens the box again.
		Play(runner, "tap qiangFaShengJi btnUpLevel", "wait 1");
		Assert.True(Visible("cashGoldChangeCash"));
		Play(runner, "tap cashGoldChangeCash btnBuy", "show");
		Assert.Equal("GUIShangChengStateHandler", Screen());
		Assert.Contains("label: 10,000 cash", output.ToString());
	}

	[Fact]
	public void EndOfStagePaidBoxWithoutVipOffersVipWhichTheStoreRefuses()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(dir, output);
		int cash = Inventory.mainInstance.cash;
		// Starts a quick battle, presses at 885,565, holds for 25 seconds, releases, and waits for
		// the end-of-stage screen.
		Play(runner, "tap mainB btnQuickBattle", "wait 5", "down 885 565", "wait 25", "up", "wait 5");
		Assert.Equal("GUIEndStageStateHandler", Screen());
		int cashAfterStage = Inventory.mainInstance.cash;

		Play(runner, "tap endStageWin btnPaidBox");
		Assert.Contains("popup: This needs VIP level 1. [OK NONE]", output.ToString());
		// btn2 on the VIP popup starts the VIP1 store purchase, which is refused.
		Play(runner, "tap popupTips btn2", "wait 1");
		Assert.Contains("AppStore: " + GameConfig.VIP1_IDENTIFIER + " unpaid", output.ToString());
		Assert.Equal(0, Inventory.mainInstance.vipLevel);
		// Cash stays at its value after the stage, and no "PaidOk" is written, so the paid box
		// never opened.
		Assert.Equal(cashAfterStage, Inventory.mainInstance.cash);
		Assert.DoesNotContain("PaidOk", output.ToString());
		Rect rect;
		Assert.True(Runner.FindComponent("endStageWin", "btnPaidBox", 0, out rect));
	}

	// ---- rules ----------------------------------------------------------------------------------

	[Fact]
	public void AStorePaymentReportedByTheTestGivesVip1ForThirtyDays()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(dir, output);
		Play(runner, "tap mainA btnBuyVip");
		// Only the next purchase of this identifier is paid.
		AppStore.payNextPurchaseForTest(GameConfig.VIP1_IDENTIFIER);
		Play(runner, "tap shangChengScrollList btnBuy 0");
		Assert.Contains("popup: VIP activated. Enjoy your rewards! [OK NONE]", output.ToString());
		Assert.Equal(1, Inventory.mainInstance.vipLevel);
		// Expiry is today plus VIP_DAYS.
		Assert.Equal(DateTime.Today.AddDays(GUIShangChengStateHandler.VIP_DAYS), Inventory.mainInstance.vipLevelAvailableTime);

		// Saved: the lobby shows the days left instead of the buy button.
		Runner again = Restart(dir, new StringWriter());
		Assert.Equal(1, Inventory.mainInstance.vipLevel);
		Rect rect;
		Assert.False(Runner.FindComponent("mainA", "btnBuyVip", 0, out rect));
		Assert.True(Runner.FindComponent("mainA", "vipRemainDays", 0, out rect));

		// Only that one purchase was paid: the next one is refused again.
		Play(again, "tap mainA vipRemainDays", "tap shangChengScrollList btnBuy 1");
		Assert.Equal(1, Inventory.mainInstance.vipLevel);
	}

	[Fact]
	public void EnergyIsNotChargedWhenFull()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameInCamp(NewDataDir(), output);
		Inventory inventory = Inventory.mainInstance;
		int goldcoin = inventory.goldcoin;
		Play(runner, "tap menu btnShangCheng");
		// A new game starts with full energy, which is the case under test.
		Assert.Equal(inventory.BattleEnergyMax, inventory.battleEnergy);
		Play(runner, "tap shangChengA radEnergy", "tap shangChengScrollList btnBuy 0");
		Assert.Contains("popup: Your battle energy is already full. [OK NONE]", output.ToString());
		Assert.Equal(goldcoin, inventory.goldcoin);
	}
}
