/*
 * Plays compound, composition, egg draws, login gifts and keycodes through the Runner, then checks
 * the inventory, the popups printed to the output and the active screen. NewGameToCamp takes a
 * fresh data dir through login and nickname entry and then marks the camp lessons. ReturnToCamp
 * restarts the same dir, which is how tests check what was saved. Several helpers read private
 * fields of the GUI handlers by reflection: the popup queue, the shown card, the compound rows and
 * the draw-egg countdown. Those field names must therefore stay as they are. Random draws are made
 * repeatable by setting UnityEngine.Random.seed before each draw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// Compound, composition, draw egg, login gifts and keycode, played through the host's builders and command runner.
public class CompoundGiftTests
{
	/// <summary>
	/// These are the lessons that freeze the lobby until they are played.
	/// </summary>
	static readonly Inventory.TutorLesson[] campLessons = { Inventory.TutorLesson.GUI_START_BATTLE_1,
		Inventory.TutorLesson.GUI_START_BATTLE_2, Inventory.TutorLesson.GUI_BU_ZHENG, Inventory.TutorLesson.GUI_COMPOUND };

	// A new game in the camp's main lobby. The camp lessons freeze the lobby until played, so they
	// are marked done first (all of them, or all but the compound lesson).
	static Runner NewGameToCamp(StringWriter output, bool compoundLessonDone = true, string dir = null)
	{
		Runner runner = new Runner(output);
		// Passing dir lets a test start again later from the same save with ReturnToCamp; without
		// it, each call gets a new dir.
		runner.Start(dir ?? NewDataDir(), null, null);
		// Waits for loading, taps past the opening screen, then types and registers the nickname
		// Hero.
		foreach (string line in new[] { "wait 4", "tapat 480 320", "tap loginSetNickName nickname", "type Hero",
			"tap loginSetNickName btnRegisterNickname" })
		{
			runner.Execute(line);
		}
		foreach (Inventory.TutorLesson lesson in campLessons)
		{
			// When compoundLessonDone is false, GUI_COMPOUND stays false and the other three
			// lessons are set true. These flags change only the in-memory inventory.
			Inventory.mainInstance.tutorFlags[(int)lesson] = compoundLessonDone || lesson != Inventory.TutorLesson.GUI_COMPOUND;
		}
		return runner;
	}

	// The same data dir started again (the save as written), on to the camp.
	static Runner ReturnToCamp(string dir, StringWriter output)
	{
		Runner runner = new Runner(output);
		runner.Start(dir, null, null);
		runner.Execute("wait 4");
		// Taps past the opening screen; the second wait lets the camp finish loading.
		runner.Execute("tapat 480 320");
		runner.Execute("wait 3");
		return runner;
	}

	static Inventory Inv
	{
		get { return Inventory.mainInstance; }
	}

	static void Give(string type, int id, int qty)
	{
		// Adds qty of the id under the given type ("item" or "char" in these tests); the 0
		// argument is passed as it stands.
		OfflineManager.Instance.addItemCharSupporter(type, id, 0, qty);
	}

	static GUIStateHandler Screen()
	{
		return GUIMainEventHandler.Instance.CurStateHandler;
	}

	static List<InvItemData> Items(int itemId)
	{
		// Returns every inventory entry with that item id, because one id can have several
		// entries, each with its own quality.
		return Inv.invItemDataArray.FindAll(d => d.itemInfo.itemId == itemId);
	}

	static int CharCount(int charInfoId)
	{
		// Counts character entries by their template id, so duplicate copies each count.
		return Inv.charAttribArray.FindAll(c => c.charInfo.charInfoId == charInfoId).Count;
	}

	static bool Overlay(string name)
	{
		// Looks in the non-freezable groups, where these tests find the PopupCard and
		// CashGoldChange overlays.
		return GUIMain.Instance.getNonFreezableGUIComponentGroup(name)._visible;
	}

	static PopupInfo TopPopup()
	{
		// Reads the private popup queue and takes entry 0 as the popup on top; an empty queue
		// gives null.
		List<PopupInfo> list = typeof(GUIPopupStateHandler).GetField("_popupInfoList", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(GUIPopupStateHandler.Instance) as List<PopupInfo>;
		return list.Count > 0 ? list[0] : null;
	}

	static ItemCharSupporterInfo CardShown()
	{
		// Reads the card popup's private field holding the item or character it shows.
		return typeof(GUIPopupCardStateHandler).GetField("_itemCharSupporterInfo", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(GUIPopupCardStateHandler.Instance) as ItemCharSupporterInfo;
	}

	static FieldInfo PityCount
	{
		// The field is static, so GetValue and SetValue are called with null as the target.
		get { return typeof(GUIDrawEggStateHandler).GetField("_gotGoldenEggRandomCount", BindingFlags.NonPublic | BindingFlags.Static); }
	}

	static void AllTapsLanded(StringWriter output)
	{
		// Fails if the text "not on screen" appears anywhere in the run's host output.
		Assert.DoesNotContain("not on screen", output.ToString());
	}

	// Taps where the layout puts a component, also while a lesson freezes the screen and draws it
	// over its overlay (the host's "tap" only looks in the overlays then).
	static void TapUnder(Runner runner, string groupName, string componentName, int listIndex = 0)
	{
		GUIMain.GUIComponentGroup group = GUIMain.Instance.getGUIComponentGroup(groupName);
		Rect rect = GUIMain.Instance.getGUIComponent(group, componentName)._rect;
		// The row offset is always added: listIndex times the per-item delta, which is zero for
		// the default listIndex 0.
		float x = group._groupRect.x + rect.x + rect.width / 2 + listIndex * group._listItemDetail._nextItemDeltaX;
		float y = group._groupRect.y + rect.y + rect.height / 2 + listIndex * group._listItemDetail._nextItemDeltaY;
		runner.Execute("tapat " + x + " " + y);
	}

	// The row of the compound list that shows this recipe's template (owned == null) or raises
	// this owned item.
	static int CompoundRow(int materialId, InvItemData owned)
	{
		// The cast assumes the compound screen is the current one.
		GUICompoundStateHandler handler = (GUICompoundStateHandler)Screen();
		List<GUICompoundStateHandler.ListInfo> rows = typeof(GUICompoundStateHandler).GetField("_displayListInfoArray",
			BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler) as List<GUICompoundStateHandler.ListInfo>;
		// A template row has _isInvItem false, while an owned row must point at that exact
		// InvItemData by reference. FindIndex gives -1 when no row matches.
		return rows.FindIndex(r => r._compoundInfo.reqItemInfo.itemId == materialId
			&& (owned == null ? !r._isInvItem : r._isInvItem && r._invItemCharSupporterInfo.ItemData == owned));
	}

	[Fact]
	public void CompoundTurnsTenMaterialsIntoTheItemThenRaisesItsQualityAndSaves()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output, true, dir);
		// 30 of material 4205 covers one new sword (10) and then one grade raise (20).
		Give("item", 4205, 30);
		runner.Execute("wait 3");
		// The swords owned beforehand are kept so the new one can be found by exclusion.
		List<InvItemData> swords = Items(4006);
		runner.Execute("tap menu btnCompound");
		Assert.IsType<GUICompoundStateHandler>(Screen());
		// radItem switches the list to items; the character tab is the one shown first.
		runner.Execute("tap compound radItem");
		runner.Execute("show");
		// The template row shows the 30 owned against the 10 it needs.
		Assert.Contains("label: 30/10", output.ToString());

		// The row index is looked up instead of fixed, so the test follows whatever order the list
		// is sorted in.
		runner.Execute("tap compoundScroll collect " + CompoundRow(4205, null));	// a new Fine Longsword
		Assert.Contains("popup: Received Grade 1 Fine Longsword x1", output.ToString());
		Assert.Equal(20, Inv.getItemQtyX(4205));
		InvItemData sword = Items(4006).Find(d => !swords.Contains(d));
		// A freshly compounded item has quality 0, which is shown as grade 1.
		Assert.Equal(0, sword.quality);
		runner.Execute("tap popupTips btn2");

		runner.Execute("show");								// its row: 20 of 20 for grade 1
		Assert.Contains("label: 20/20", output.ToString());
		runner.Execute("tap compoundScroll collect " + CompoundRow(4205, sword));
		Assert.Contains("popup: Your grade 1 Fine Longsword was raised to grade 2!", output.ToString());
		// Raising from grade 1 used the remaining 20: 30 - 10 - 20 = 0.
		Assert.Equal(0, Inv.getItemQtyX(4205));
		// The raise changed the existing sword in place; no further sword was added.
		Assert.Equal(swords.Count + 1, Items(4006).Count);
		Assert.Equal(1, sword.quality);

		ReturnToCamp(dir, new StringWriter());				// it was saved
		Assert.Equal(0, Inv.getItemQtyX(4205));
		// After reloading there is exactly one sword at quality 1, the raised one.
		Assert.Single(Items(4006).FindAll(d => d.quality == 1));
		AllTapsLanded(output);
	}

	[Fact]
	public void CompoundRefusesARowWithTooFewMaterials()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		// 9 is one short of the 10 the row needs.
		Give("item", 4217, 9);
		runner.Execute("wait 3");
		int yunQi = CharCount(1005);
		runner.Execute("tap menu btnCompound");				// character tab: Yun Qi from 4217, first row
		runner.Execute("show");
		Assert.Contains("label: Yun Qi", output.ToString());
		Assert.Contains("label: 9/10", output.ToString());
		// Row 0 of the character tab is the Yun Qi row.
		runner.Execute("tap compoundScroll collect 0");
		Assert.Equal(9, Inv.getItemQtyX(4217));
		Assert.Equal(yunQi, CharCount(1005));
		// The refusal queues no popup at all.
		Assert.Null(TopPopup());

		Give("item", 4217, 1);								// with 10 the same row compounds
		runner.Execute("tap compound radChar");
		runner.Execute("tap compoundScroll collect 0");
		Assert.Equal(0, Inv.getItemQtyX(4217));
		// The 10 materials were used up for exactly one more copy of character 1005.
		Assert.Equal(yunQi + 1, CharCount(1005));
		AllTapsLanded(output);
	}

	[Fact]
	public void CompoundLessonStartsWithTenOf4205AndEndsAfterTheCompound()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output, false);
		// Exactly 10 of 4205, the amount this lesson's compound uses.
		Give("item", 4205, 10);
		runner.Execute("wait 3");
		int swords = Items(4006).Count;
		// After the wait the compound lesson has started on its own.
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());
		Assert.IsType<GUITutorCompoundStateHandler>(GUITutorStateHandler.Instance.CurStateHandler);

		runner.Execute("tapat 480 320");					// message
		// TapUnder is needed while the lesson freezes the screen.
		TapUnder(runner, "menu", "btnQiangFa");
		Assert.IsType<GUIQiangFaChoiceStateHandler>(Screen());
		TapUnder(runner, "qiangFaChoice", "btnCompound");
		runner.Execute("wait 1");
		Assert.IsType<GUICompoundStateHandler>(Screen());
		// The row is found the same way as outside the lesson, so the lesson does not depend on a
		// fixed row index.
		TapUnder(runner, "compoundScroll", "collect", CompoundRow(4205, null));
		Assert.Contains("popup: Received Grade 1 Fine Longsword x1", output.ToString());
		runner.Execute("tap popupTips btn2");
		runner.Execute("wait 1");
		runner.Execute("tapat 480 320");					// closing message
		runner.Execute("wait 1");

		// The lesson's compound consumed all 10 materials and gave one sword.
		Assert.Equal(swords + 1, Items(4006).Count);
		Assert.Equal(0, Inv.getItemQtyX(4205));
		// The lesson saved its done flag when it ended.
		Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_COMPOUND]);
		Assert.False(GUITutorStateHandler.Instance.inTutorMode());
		AllTapsLanded(output);
	}

	[Fact]
	public void CompositionTakesTheSpareCopiesAndAddsTheNewCharacter()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		// Gives one more each of 1001 through 1006, the six characters the composition requires.
		for (int id = 1001; id <= 1006; id++)
		{
			Give("char", id, 1);							// 1001-1003 of the new game are in the team
		}
		runner.Execute("wait 3");
		int chars = Inv.charAttribArray.Count;
		// Index 6 holds the count for 1007, the composed character.
		int[] before = new int[7];
		for (int i = 0; i < 7; i++)
		{
			before[i] = CharCount(1001 + i);
		}
		runner.Execute("tap menu btnComposition");
		Assert.IsType<GUICompositionStageHandler>(Screen());
		runner.Execute("tap composition btnComposition");
		Assert.Contains("popup: Combine these materials into a new character? [OK CANCEL]", output.ToString());
		// btn1 confirms the combine popup.
		runner.Execute("tap popupTips btn1");

		// Six copies go out and one comes in; for example, 12 characters become 7.
		Assert.Equal(chars - 6 + 1, Inv.charAttribArray.Count);	// one copy of each required character
		for (int i = 0; i < 6; i++)
		{
			// Exactly one copy of each required character was taken.
			Assert.Equal(before[i] - 1, CharCount(1001 + i));
		}
		Assert.Equal(before[6] + 1, CharCount(1007));
		// The new character, the last 1007 entry, starts at quality 1.
		Assert.Equal(1, Inv.charAttribArray.FindLast(c => c.charInfo.charInfoId == 1007).quality);
		// Every team member still exists, so the composition took spare copies and not the team's
		// own.
		foreach (string uid in Inv.battleCharUniqueIds)
		{
			Assert.NotNull(Inv.charAttribArray.Find(c => c.charUniqueId == uid));
		}
		Assert.Contains("popup: New character combined! Go to Formation to use it? [OK CANCEL]", output.ToString());
		// btn1 is OK here and leads to the formation screen.
		runner.Execute("tap popupTips btn1");
		Assert.IsType<GUIBuZhengStateHandler>(Screen());
		AllTapsLanded(output);
	}

	[Fact]
	public void CompositionWithAMissingCardLeadsToTheDrawEggScreen()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		runner.Execute("wait 3");
		int chars = Inv.charAttribArray.Count;
		runner.Execute("tap menu btnComposition");
		runner.Execute("tap composition btnComposition");
		// A new game lacks at least one required character, so the composition is refused.
		Assert.Contains("popup: You do not have the character needed as material. Go recruit one? [OK NONE]", output.ToString());
		// In this popup, btn2 leads on to the draw-egg screen.
		runner.Execute("tap popupTips btn2");
		Assert.IsType<GUIDrawEggStateHandler>(Screen());
		// Nothing was consumed by the refused composition.
		Assert.Equal(chars, Inv.charAttribArray.Count);

		runner.Execute("tap drawEgg btnBack");				// the menu shows Composition on the lobby
		runner.Execute("tap menu btnComposition");
		Assert.IsType<GUICompositionStageHandler>(Screen());
		// Tapping a card the player has never met opens the draw-egg screen directly.
		runner.Execute("tap composition smallCard4");		// an unmet card
		Assert.IsType<GUIDrawEggStateHandler>(Screen());
		AllTapsLanded(output);
	}

	[Fact]
	public void DrawEggUsesTheTicketThenPaysTwentyGoldcoinThenOpensTheBuyBox()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		runner.Execute("wait 3");
		// A new game starts with one ticket and 20 goldcoin.
		Assert.Equal(1, Inv.getItemQtyX(GameConfig.DrawEggTicketItemInfoId));
		Assert.Equal(20, Inv.goldcoin);
		runner.Execute("tap mainB btnDrawEgg");
		Assert.IsType<GUIDrawEggStateHandler>(Screen());

		// With a ticket only the ticket button shows; the draw takes the ticket, not goldcoin.
		UnityEngine.Random.seed = 7;
		int prizeQty = Inv.getItemQtyX(4234);				// seed 7: silver pool, 4234
		runner.Execute("tap drawEgg btnUseDrawEggTicket");
		runner.Execute("wait 5");
		Assert.Equal(0, Inv.getItemQtyX(GameConfig.DrawEggTicketItemInfoId));
		Assert.Equal(20, Inv.goldcoin);
		ItemCharSupporterInfo prize = CardShown();
		Assert.NotNull(prize);
		// The prize is shown in the PopupCard overlay.
		Assert.True(Overlay("PopupCard"));
		// Item prizes are compared by item id, and character prizes by getId.
		int firstPrizeId = prize._isItem ? prize.ItemData.itemInfo.itemId : prize.getId();
		runner.Execute("tap popupCard btnClose");

		// The same seed gives the same prize; the prize is in the inventory.
		Assert.Equal(4234, firstPrizeId);
		Assert.Equal(prizeQty + 1, Inv.getItemQtyX(4234));

		UnityEngine.Random.seed = 11;
		int itemQty = Inv.getItemQtyX(4219);				// seed 11: copper pool, 4219
		runner.Execute("tap drawEgg btnDraw1");
		runner.Execute("wait 5");
		// This draw cost all 20 goldcoin.
		Assert.Equal(0, Inv.goldcoin);
		prize = CardShown();
		Assert.Equal(4219, prize.getId());
		// The inventory rose by the prize's own qty, which may be more than 1.
		Assert.Equal(prize.ItemData.qty, Inv.getItemQtyX(prize.ItemData.itemInfo.itemId) - itemQty);
		runner.Execute("tap popupCard btnClose");

		int itemsBefore = Inv.invItemDataArray.Count;
		runner.Execute("tap drawEgg btnDraw1");
		runner.Execute("wait 5");
		// With 0 goldcoin the buy box opens instead of a draw.
		Assert.True(Overlay("CashGoldChange"));
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("CashGoldChange")._guiComponentGroupData._componentGroupdList[1]._visible);
		// No item was added and nothing was charged.
		Assert.Equal(itemsBefore, Inv.invItemDataArray.Count);
		Assert.Equal(0, Inv.goldcoin);
		Assert.False(Overlay("PopupCard"));
		AllTapsLanded(output);
	}

	[Fact]
	public void DrawEggPityGivesAGoldenPrizeWhenTheCountRunsOut()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		runner.Execute("wait 3");
		// 100 goldcoin pays for several draws at 20 each.
		Inv.goldcoin = 100;
		// Removing the ticket makes the draw button pay with goldcoin.
		Inv.removeInvItemQty(Inv.invItemInfoRes.getItemInfo(GameConfig.DrawEggTicketItemInfoId), 1, false);
		runner.Execute("tap mainB btnDrawEgg");
		// The countdown is a private static field on the draw-egg handler.
		int count = (int)PityCount.GetValue(null);
		Assert.InRange(count, 25, 29);						// set when the screen is built

		PityCount.SetValue(null, 1);						// the last non-golden draw of the count
		UnityEngine.Random.seed = 11;						// rolls the copper pool
		runner.Execute("tap drawEgg btnDraw1");
		runner.Execute("wait 5");
		ItemCharSupporterInfo prize = CardShown();
		// A golden prize is one of these six characters or item 4238.
		bool golden = prize._isChar ? new[] { 1002, 1005, 1023, 1026, 1029, 1041 }.Contains(prize.getId())
			: prize.ItemData.itemInfo.itemId == 4238;
		Assert.True(golden);
		Assert.InRange((int)PityCount.GetValue(null), 25, 29);	// counted down again
		// One draw at 20 goldcoin: 100 - 20 = 80.
		Assert.Equal(80, Inv.goldcoin);
		runner.Execute("tap popupCard btnClose");

		UnityEngine.Random.seed = 11;						// same roll, count not run out: copper
		runner.Execute("tap drawEgg btnDraw1");
		runner.Execute("wait 5");
		prize = CardShown();
		// The draw is a non-golden item, so the countdown no longer forces the golden pool.
		Assert.True(prize._isItem && prize.ItemData.itemInfo.itemId != 4238);
		AllTapsLanded(output);
	}

	[Fact]
	public void DayGiftOncePayGiftForFifteenGoldcoinVipGiftNeedsVip()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output);
		runner.Execute("wait 3");
		int cash = Inv.cash;
		runner.Execute("tap menu btnDayLogin");
		Assert.IsType<GUIGiftStateHandler>(Screen());
		runner.Execute("tap giftLogin btnGetGift");
		// Carriage returns are removed so the newline inside the popup text matches on any
		// platform.
		Assert.Contains("popup: Daily gift received!\nReceived Cash x1000 [OK NONE]", output.ToString().Replace("\r", ""));
		Assert.Equal(cash + 1000, Inv.cash);
		// This count is the number of day gifts claimed.
		Assert.Equal(1, Inv.gotDayLoginGiftCount);
		runner.Execute("tap popupTips btn2");
		runner.Execute("tap giftLogin btnGetGift");		// again the same day
		Assert.Contains("popup: This day's gift cannot be claimed now.", output.ToString());
		Assert.Equal(cash + 1000, Inv.cash);
		runner.Execute("tap popupTips btn2");

		// Pay-day gift: with 10 goldcoin the buy box opens and nothing is given.
		runner.Execute("tap giftOptionBtn radCharge");
		// 10 is below the 15 goldcoin the pay gift costs.
		Inv.goldcoin = 10;
		runner.Execute("tap giftLogin btnPayGift");
		Assert.True(Overlay("CashGoldChange"));
		Assert.Equal(0, Inv.gotPayDayLoginGiftCount);
		Assert.Equal(cash + 1000, Inv.cash);
		runner.Execute("tap cashGoldChangeGold btnClose");
		Inv.goldcoin = 20;
		runner.Execute("tap giftLogin btnPayGift");
		Assert.Contains("popup: Thank you for your support!\nReceived Cash x5000 [OK NONE]", output.ToString().Replace("\r", ""));
		// 20 - 15 leaves 5 goldcoin, and cash is the start plus 1000 plus 5000.
		Assert.Equal(5, Inv.goldcoin);
		Assert.Equal(cash + 6000, Inv.cash);
		runner.Execute("tap popupTips btn2");

		// VIP gift at VIP level 0: the buy-VIP popup, no gift; its OK goes to the shop's VIP tab.
		Assert.Equal(0, Inv.vipLevel);
		runner.Execute("tap giftOptionBtn radVip1");
		runner.Execute("tap giftLogin btnGetVip1Gift");
		Assert.Contains("popup: These gifts need VIP 1. Go to the shop? [OK CANCEL]", output.ToString());
		Assert.Equal(0, Inv.gotVip1LoginGiftCount);
		Assert.Equal(cash + 6000, Inv.cash);
		// btn1 is OK in this [OK CANCEL] popup and leads to the shop.
		runner.Execute("tap popupTips btn1");
		Assert.IsType<GUIShangChengStateHandler>(Screen());
		AllTapsLanded(output);
	}

	[Fact]
	public void DayGiftRollsOverToTheNextDayAndANewPeriod()
	{
		string dir = NewDataDir();
		Runner runner = NewGameToCamp(new StringWriter(), true, dir);
		runner.Execute("wait 3");
		runner.Execute("tap menu btnDayLogin");
		runner.Execute("tap giftLogin btnGetGift");
		Assert.Equal(1, Inv.gotDayLoginGiftCount);
		// The flag is 0 after a claim made the same day.
		Assert.Equal(0, Inv.canGotDayLoginGiftFlag);

		// The next day: day 2 can be claimed (exp 200).
		Inv.lastGotDayLoginGiftDate = DateTime.Today.AddDays(-1);
		// The start date is stored as a short date string, so it is set and compared with
		// ToShortDateString.
		Inv.dayLoginStartDate = DateTime.Today.AddDays(-1).ToShortDateString();
		Inv.saveGame();
		StringWriter output = new StringWriter();
		runner = ReturnToCamp(dir, output);
		runner.Execute("tap menu btnDayLogin");
		Assert.Equal(1, Inv.canGotDayLoginGiftFlag);
		int exp = Inv.exp;
		runner.Execute("tap giftLogin btnGetGift");
		Assert.Equal(2, Inv.gotDayLoginGiftCount);
		// Day 2's gift is 200 EXP.
		Assert.Contains("Received EXP x200", output.ToString());

		// Seven days on, a new period starts again at day 1.
		Inv.lastGotDayLoginGiftDate = DateTime.Today.AddDays(-1);
		// A start date seven days back means the period has run out.
		Inv.dayLoginStartDate = DateTime.Today.AddDays(-7).ToShortDateString();
		Inv.saveGame();
		runner = ReturnToCamp(dir, new StringWriter());
		runner.Execute("tap menu btnDayLogin");
		// The new period starts today with no day claimed yet.
		Assert.Equal(DateTime.Today.ToShortDateString(), Inv.dayLoginStartDate);
		Assert.Equal(0, Inv.gotDayLoginGiftCount);
		Assert.Equal(1, Inv.canGotDayLoginGiftFlag);
		AllTapsLanded(output);
	}

	[Fact]
	public void KeycodeGivesItsRewardsOnceAndEachFailureHasItsPopup()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(output, true, dir);
		runner.Execute("wait 3");
		int cash = Inv.cash;
		// 4232 is the ticket item this code gives.
		int tickets = Inv.getItemQtyX(4232);
		runner.Execute("tap mainA btnKeycode");
		Assert.IsType<GUIKeycodeStateHandler>(Screen());
		runner.Execute("tap keycode keycodeText");
		runner.Execute("type welcome");
		runner.Execute("tap keycode btnYes");
		// Each reward is one line of the popup, which ends in a newline and a space.
		Assert.Contains("popup: Received Cash x1000\nReceived Egg Ticket x1\n [OK NONE]", output.ToString().Replace("\r", ""));
		Assert.Equal(cash + 1000, Inv.cash);
		Assert.Equal(tickets + 1, Inv.getItemQtyX(4232));
		runner.Execute("tap popupTips btn2");

		runner.Execute("tap keycode btnYes");				// the same code again
		Assert.Contains("popup: This code has already been used. [OK NONE]", output.ToString());
		runner.Execute("tap popupTips btn2");
		runner.Execute("tap keycode keycodeText");
		// A type command with no text leaves the field empty, and an empty code gets the "wrong"
		// popup instead of the "does not exist" one.
		runner.Execute("type");
		runner.Execute("tap keycode btnYes");
		Assert.Contains("popup: The code is wrong. Please check it and try again. [OK NONE]", output.ToString());
		runner.Execute("tap popupTips btn2");
		runner.Execute("tap keycode keycodeText");
		runner.Execute("type NOSUCHCODE");
		runner.Execute("tap keycode btnYes");
		Assert.Contains("popup: This code does not exist. [OK NONE]", output.ToString());
		// The failed tries changed nothing.
		Assert.Equal(cash + 1000, Inv.cash);
		Assert.Equal(tickets + 1, Inv.getItemQtyX(4232));

		// The use was saved: after a restart the code is still spent.
		StringWriter again = new StringWriter();
		runner = ReturnToCamp(dir, again);
		runner.Execute("tap menu btnKeycode");
		runner.Execute("tap keycode keycodeText");
		// The upper-case form is reported as already used, so "welcome" and "WELCOME" are treated
		// as the same code.
		runner.Execute("type WELCOME");
		runner.Execute("tap keycode btnYes");
		Assert.Contains("popup: This code has already been used.", again.ToString());
		Assert.Equal(cash + 1000, Inv.cash);
		AllTapsLanded(output);
	}
}
