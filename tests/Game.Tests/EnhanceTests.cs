using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;
using static GameScripts;

// Warehouse, team formation, equipment and enhance (level up, sockets), sacrifice pick and the sort
// popup, the BU_ZHENG lesson. Each run starts a new game in its own folder (new-game data: four
// characters, Yun Qi 1005 not in the team; two supporters, Healer Su not in the team; a spare
// Steel Longsword 4007 (attack 30), a Fine Longsword 4006 (from level 5), two Ruby I 4021 (weapon
// gem), one Jade I 4023 (armour gem); 10000 cash, 20 gold coins).
public class EnhanceTests
{
	// A new game whose two battle lessons are done (the later camp lessons wait for their
	// conditions), started again: the camp opens on the lobby, free of the tutorial.
	static Runner NewGameToCamp(string dir, StringWriter output)
	{
		Play(dir, new StringWriter(), newPlayer);
		Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.GUI_START_BATTLE_1] = true;
		Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.GUI_START_BATTLE_2] = true;
		Inventory.mainInstance.saveGame();
		return Play(dir, output, returningPlayer);
	}

	static string Screen()
	{
		GUIStateHandler current = GUIMainEventHandler.Instance.CurStateHandler;
		return current != null ? current.GetType().Name : null;
	}

	static GUIMain.GUIComponentGroup Group(string name)
	{
		return GUIMain.Instance.getGUIComponentGroup(name);
	}

	// Taps the pick button of warehouse card index (two cards a row, the second _item2DeltaX to the
	// right; the first four rows are on screen).
	static void TapCard(Runner runner, int index)
	{
		GUICangKuStateHandler cangKu = GUIMainEventHandler.Instance.GetComponent<GUICangKuStateHandler>();
		GUIMain.GUIComponentGroup list = Group("cangKuScrollList");
		Rect rect = GUIMain.Instance.getGUIComponent(list, "btnEquip")._rect;
		float x = list._groupRect.x + rect.x + rect.width / 2 + (index % 2) * cangKu._item2DeltaX;
		float y = list._groupRect.y + rect.y + rect.height / 2 + (index / 2) * list._listItemDetail._nextItemDeltaY;
		runner.Execute("tapat " + x + " " + y);
	}

	// The gem frame of the socket panel: drawn by GUIQiangFaStateHandler under its "msg" text.
	static void TapGemFrame(Runner runner)
	{
		GUIMain.GUIComponentGroup xiangQian = Group("qiangFaXiangQian");
		Rect msg = GUIMain.Instance.getGUIComponent(xiangQian, "msg")._rect;
		runner.Execute("tapat " + (xiangQian._groupRect.x + msg.x - 2 + 46) + " " + (xiangQian._groupRect.y + msg.yMax + 15 + 47));
	}

	static CharAttrib Char(string uniqueId)
	{
		return Inventory.mainInstance.getCharAttrib(uniqueId);
	}

	static int ShownAttack(CharAttrib charAttrib)
	{
		UnitAttrib unitAttrib = new UnitAttrib();
		charAttrib.calcCurAttrib(unitAttrib, null, null, null);	// as the card's back shows it
		return unitAttrib.phyAtk;
	}

	static InvItemData Item(int itemId)
	{
		foreach (InvItemData itemData in Inventory.mainInstance.findItemData(itemId))
		{
			return itemData;
		}
		return null;
	}

	// A seed whose first Random.Range(0, 100) passes (or fails) the given success percentage as the
	// socket code tests it (draw <= percentage).
	static int SeedFor(bool success, int percentage)
	{
		for (int seed = 1; ; seed++)
		{
			UnityEngine.Random.seed = seed;
			if ((UnityEngine.Random.Range(0, 100) <= percentage) == success)
			{
				return seed;
			}
		}
	}

	[Fact]
	public void TeamSlotTwoTakesAWarehouseCharacterOnceAndTheSaveKeepsIt()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);
		runner.Execute("tap menu btnBuZheng");
		runner.Execute("tap buZhengHeadIcon btnHeadIcon2");
		runner.Execute("tap buZhengRadB btnChangeChar");
		Assert.Equal("GUICangKuStateHandler", Screen());
		Assert.Contains("label: Yun Qi", Shown(runner, output));

		// Lin Feng is in the team already: the pick is refused, the team stays as it was.
		TapCard(runner, 0);
		Assert.Equal("GUICangKuStateHandler", Screen());
		Assert.Equal(new[] { "10000", "10001", "10002" }, Inventory.mainInstance.battleCharUniqueIds.ToArray());

		GUICangKuStateHandler cangKu = GUIMainEventHandler.Instance.GetComponent<GUICangKuStateHandler>();
		TapCard(runner, cangKu.findCharNotEquipIndex(1005));
		Assert.Equal("GUIBuZhengStateHandler", Screen());
		Assert.Equal(new[] { "10000", "10003", "10002" }, Inventory.mainInstance.battleCharUniqueIds.ToArray());
		Assert.Contains("label: Yun Qi", Shown(runner, output));	// the card of slot 2

		Play(dir, new StringWriter(), returningPlayer);
		Assert.Equal(new[] { "10000", "10003", "10002" }, Inventory.mainInstance.battleCharUniqueIds.ToArray());
	}

	[Fact]
	public void AWeaponEquippedFromTheTeamScreenChangesTheFirstCharactersAttackByItsValue()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);
		CharAttrib linFeng = Char("10000");
		int attack = ShownAttack(linFeng);
		InvItemData oldWeapon = linFeng.equipment[0];
		Assert.Equal(4001, oldWeapon.itemInfo.itemId);				// Iron Longsword, attack 20

		runner.Execute("tap menu btnBuZheng");
		runner.Execute("tap buZhengRadB btnEq");
		Assert.Equal("GUICangKuStateHandler", Screen());
		string list = Shown(runner, output);
		Assert.Contains("label: Steel Longsword", list);
		Assert.DoesNotContain("label: Fine Longsword", list);		// from level 5 only
		Assert.DoesNotContain("label: Iron Spear", list);			// a spear is not Lin Feng's weapon

		TapCard(runner, 0);											// Steel Longsword, attack 30
		Assert.Equal("GUIBuZhengStateHandler", Screen());
		Assert.Equal(4007, linFeng.equipment[0].itemInfo.itemId);
		Assert.Equal(attack + 30 - 20, ShownAttack(linFeng));
		Assert.Contains("label: " + (attack + 10), Shown(runner, output));
		Assert.False(Inventory.mainInstance.isItemEquiped(oldWeapon));

		Play(dir, new StringWriter(), returningPlayer);
		Assert.Equal(4007, Char("10000").equipment[0].itemInfo.itemId);
	}

	[Fact]
	public void AnItemCannotBeEquippedOnACharacterOfTooLowALevelOrAnotherWeaponType()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(NewDataDir(), output);
		CharAttrib linFeng = Char("10000");
		Assert.False(linFeng.canEquipItem(Item(4006)));			// Fine Longsword: level 5 needed
		Assert.False(linFeng.canEquipItem(Item(4002)));			// Iron Spear
		linFeng.level = 5;
		Assert.True(linFeng.canEquipItem(Item(4006)));
		runner.Execute("tap menu btnBuZheng");
		runner.Execute("tap buZhengRadB btnEq");
		string list = Shown(runner, output);
		Assert.Contains("label: Fine Longsword", list);
		Assert.DoesNotContain("label: Iron Spear", list);
	}

	[Fact]
	public void LevelUpPaysTheTableCostRaisesTheLevelAndTooLittleCashOpensTheBuyBox()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);
		runner.Execute("tap menu btnQiangFa");
		runner.Execute("tap qiangFaChoice btnUpRobot");
		Assert.Equal("GUICangKuStateHandler", Screen());
		TapCard(runner, 0);
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		Assert.Contains("label: " + CharAttrib.expTable[1], Shown(runner, output));	// the cash it costs

		runner.Execute("tap qiangFaShengJi btnUpLevel");
		Assert.Equal(2, Char("10000").level);
		Assert.Equal(10000 - CharAttrib.expTable[1], Inventory.mainInstance.cash);
		Assert.Equal(20, Inventory.mainInstance.goldcoin);

		// Too little cash for the next level: the buy box, nothing paid, no level.
		Inventory.mainInstance.cash = CharAttrib.expTable[2] - 1;
		runner.Execute("tap qiangFaShengJi btnUpLevel");
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("CashGoldChange")._visible);
		Assert.Equal(2, Char("10000").level);
		Assert.Equal(CharAttrib.expTable[2] - 1, Inventory.mainInstance.cash);

		// A weapon the same way: modExpTable[level - 1].
		runner.Execute("tap cashGoldChangeCash btnClose");
		Assert.False(GUIMain.Instance._freezeGUI);
		Inventory.mainInstance.cash = 10000;
		runner.Execute("tap menu btnQiangFa");
		runner.Execute("tap qiangFaChoice btnUpWeapon");
		TapCard(runner, 0);											// Steel Longsword, level 1
		InvItemData sword = Item(4007);
		Assert.Equal(0, sword.modLevel);
		runner.Execute("tap qiangFaShengJi btnUpLevel");
		Assert.Equal(1, sword.modLevel);
		Assert.Equal(10000 - InvItemInfo.modExpTable[0], Inventory.mainInstance.cash);

		Play(dir, new StringWriter(), returningPlayer);
		Assert.Equal(2, Char("10000").level);
		Assert.Equal(1, Item(4007).modLevel);
	}

	[Fact]
	public void LevelUpCostsTheTableCashAndFromLevelSixTwoGoldCoinsALevelMore()
	{
		Runner runner = NewGameToCamp(NewDataDir(), new StringWriter());
		ItemCharSupporterInfo info = new ItemCharSupporterInfo();
		info.CharAttrib = Char("10000");
		int cash, goldcoin;
		foreach (int level in new[] { 1, 5, 6, 8 })
		{
			info.CharAttrib.level = level;
			GUIQiangFaStateHandler.calcReqCashGoldcoin(info, out cash, out goldcoin);
			Assert.Equal(CharAttrib.expTable[level], cash);
			Assert.Equal(level >= 6 ? 2 * (level - 5) : 0, goldcoin);
		}
		ItemCharSupporterInfo sword = new ItemCharSupporterInfo();
		sword.ItemData = Item(4007);
		sword.ItemData.modLevel = 6;								// level 7
		GUIQiangFaStateHandler.calcReqCashGoldcoin(sword, out cash, out goldcoin);
		Assert.Equal(InvItemInfo.modExpTable[6], cash);
		Assert.Equal(4, goldcoin);

		// Paid from level 6 on: cash and gold coins.
		info.CharAttrib.level = 6;
		runner.Execute("tap menu btnQiangFa");
		runner.Execute("tap qiangFaChoice btnUpRobot");
		TapCard(runner, 0);
		runner.Execute("tap qiangFaShengJi btnUpLevel");
		Assert.Equal(7, info.CharAttrib.level);
		Assert.Equal(10000 - CharAttrib.expTable[6], Inventory.mainInstance.cash);
		Assert.Equal(20 - 2, Inventory.mainInstance.goldcoin);

		// Too few gold coins: the gold box, nothing paid.
		Inventory.mainInstance.goldcoin = 3;
		runner.Execute("tap qiangFaShengJi btnUpLevel");
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("CashGoldChange")._visible);
		Assert.Equal(7, info.CharAttrib.level);
		Assert.Equal(3, Inventory.mainInstance.goldcoin);
	}

	[Fact]
	public void ASocketOpensByChanceAndAGemMovesFromTheWarehouseIntoItAndBack()
	{
		string dir = NewDataDir();
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(dir, output);
		runner.Execute("tap menu btnXiangQian");
		Assert.Equal("GUICangKuStateHandler", Screen());
		TapCard(runner, 0);											// Steel Longsword
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		InvItemData sword = Item(4007);

		// Opening socket 1: 1500 cash at 90 %, paid also when it fails.
		UnityEngine.Random.seed = SeedFor(false, 90);
		runner.Execute("tap qiangFaXiangQian btnMakeSlot");
		Assert.Contains("popup: Open socket failed.", output.ToString());
		Assert.True(sword.slotItemInfos == null || sword.slotItemInfos.Length == 0);
		Assert.Equal(10000 - 1500, Inventory.mainInstance.cash);
		runner.Execute("tap popupTips btn2");

		UnityEngine.Random.seed = SeedFor(true, 90);
		runner.Execute("tap qiangFaXiangQian btnMakeSlot");
		Assert.Contains("popup: Open socket succeeded!", output.ToString());
		Assert.Single(sword.slotItemInfos);
		Assert.Null(sword.slotItemInfos[0]);
		Assert.Equal(10000 - 3000, Inventory.mainInstance.cash);
		runner.Execute("tap popupTips btn2");

		// The gem frame opens the warehouse's gems that fit a weapon; the pick comes back.
		TapGemFrame(runner);
		Assert.Equal("GUICangKuStateHandler", Screen());
		string gems = Shown(runner, output);
		Assert.Contains("label: Ruby I", gems);
		Assert.DoesNotContain("label: Jade I", gems);				// an armour gem
		TapCard(runner, 0);
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		runner.Execute("tap qiangFaXiangQian btnEmbed");
		Assert.Contains("popup: Set gem succeeded!", output.ToString());
		Assert.Equal(4021, sword.slotItemInfos[0].itemId);
		Assert.Equal(1, Inventory.mainInstance.getItemQtyX(4021));
		Assert.Equal(10000 - 3500, Inventory.mainInstance.cash);
		runner.Execute("tap popupTips btn2");

		// Removing costs 5 gold coins after a confirmation; the gem goes back to the inventory.
		runner.Execute("tap qiangFaXiangQian btnRemove");
		Assert.Contains("popup: Remove the gem from this socket?", output.ToString());
		runner.Execute("tap popupTips btn1");
		Assert.Null(sword.slotItemInfos[0]);
		Assert.Equal(2, Inventory.mainInstance.getItemQtyX(4021));
		Assert.Equal(20 - 5, Inventory.mainInstance.goldcoin);

		Play(dir, new StringWriter(), returningPlayer);
		Assert.Single(Item(4007).slotItemInfos);
		Assert.Equal(2, Inventory.mainInstance.getItemQtyX(4021));
	}

	[Fact]
	public void TheSortPopupsCheckBoxesFilterTheWarehouseOnOkAndCancelKeepsTheList()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(NewDataDir(), output);
		runner.Execute("tap menu btnCangKu");
		runner.Execute("tap cangKuA btnSort");
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("PopupSort")._visible);
		runner.Execute("tap sortContent chkRare1");				// Mei Lan is uncommon (rare 1)
		runner.Execute("tap sortContent btnOk");
		Assert.Equal(2, Group("cangKuScrollList")._listItemDetail._curItemCount);
		string shown = Shown(runner, output);
		Assert.Contains("label: 3", shown);
		Assert.DoesNotContain("label: Mei Lan", shown);

		runner.Execute("tap cangKuA btnSort");
		runner.Execute("tap sortContent chkRare1");
		runner.Execute("tap sortContent btnCancel");
		Assert.DoesNotContain("label: Mei Lan", Shown(runner, output));
		Assert.False(GUIMain.Instance._freezeGUI);
	}

	// What "show" prints now (the writer holds everything before it too).
	static string Shown(Runner runner, StringWriter output)
	{
		int before = output.ToString().Length;
		runner.Execute("show");
		return output.ToString().Substring(before);
	}

	[Fact]
	public void SacrificePickListsCardsOutsideTheTeamAndItsSortPopupFiltersThem()
	{
		StringWriter output = new StringWriter();
		Runner runner = NewGameToCamp(NewDataDir(), output);
		// No screen of the game enters the sacrifice pick: it is entered here the
		// way its parameter describes, for Lin Feng's plain level up.
		GUIMainEventHandler root = GUIMainEventHandler.Instance;
		ItemCharSupporterInfo linFeng = new ItemCharSupporterInfo();
		linFeng.CharAttrib = Char("10000");
		root.updateState(GUIStateHandler.attachComponentTo<GUIJiSiStateHandler>(root.gameObject), new EnterStateJiSiParam { _itemCharSupporterInfo = linFeng });
		runner.Execute("wait 0.1");
		Assert.Equal("GUIJiSiStateHandler", Screen());
		GUIMain.GUIComponentGroup list = Group("jiSiScrollList");
		Assert.Equal(2, list._listItemDetail._curItemCount);		// Yun Qi and Healer Su
		string shown = Shown(runner, output);
		Assert.Contains("label: Yun Qi", shown);
		Assert.Contains("label: Healer Su", shown);
		Assert.Contains("label: Cards chosen for level up: 0/5", shown);

		runner.Execute("tap jiSiA btnSort");
		runner.Execute("tap sortContent chkSupporter");
		runner.Execute("tap sortContent btnOk");
		Assert.Equal(1, list._listItemDetail._curItemCount);
		shown = Shown(runner, output);
		Assert.Contains("label: Yun Qi", shown);
		Assert.DoesNotContain("label: Healer Su", shown);

		runner.Execute("tap jiSiA btnSort");
		runner.Execute("tap sortContent chkSupporter");
		runner.Execute("tap sortContent btnCancel");
		Assert.Equal(1, list._listItemDetail._curItemCount);

		runner.Execute("tap jiSiScrollList chkBox 0");
		Assert.Contains("label: Cards chosen for level up: 1/5", Shown(runner, output));

		// Confirm goes back to the enhance screen with the card it was opened for.
		int before = output.ToString().Length;
		runner.Execute("tap jiSiA btnConfirm");
		Assert.Equal("GUIQiangFaStateHandler", Screen());
		Assert.Contains("label: " + CharAttrib.expTable[1], Shown(runner, output));	// Lin Feng's level-up cost
		Assert.DoesNotContain("exception", output.ToString().Substring(before));
	}

	[Fact]
	public void TheTeamLessonRunsThroughTheWarehouseWhenItsConditionHolds()
	{
		string dir = NewDataDir();
		NewGameToCamp(dir, new StringWriter());
		// Its condition: stage 402 played and a character 1004 outside the team (402's prize).
		Inventory.mainInstance.updateStageProgress(401, true, true, 60, 5, 2);
		Inventory.mainInstance.updateStageProgress(402, true, true, 60, 5, 2);
		CharAttrib newChar = Inventory.mainInstance.addCharAttrib(Inventory.mainInstance.charInfoRes.getCharInfo(1004), -1, -1, true);
		Inventory.mainInstance.saveGame();

		StringWriter output = new StringWriter();
		Runner runner = Play(dir, output, returningPlayer);
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());
		runner.Execute("tapat 480 320");							// message box, then the finger on Formation
		TapUnder(runner, "menu", "btnBuZheng");
		Assert.Equal("GUIBuZhengStateHandler", Screen());
		TapUnder(runner, "buZhengHeadIcon", "btnHeadIcon2");
		TapUnder(runner, "buZhengRadB", "btnChangeChar");
		Assert.Equal("GUICangKuStateHandler", Screen());
		runner.Execute("tapat 480 320");							// message box, then the finger on the new character
		GUICangKuStateHandler cangKu = GUIMainEventHandler.Instance.GetComponent<GUICangKuStateHandler>();
		int index = cangKu.findCharNotEquipIndex(1004);
		Assert.True(index >= 0);
		TapCard(runner, index);
		Assert.Equal("GUIBuZhengStateHandler", Screen());
		Assert.Equal(newChar.charUniqueId, Inventory.mainInstance.battleCharUniqueIds[1]);

		runner.Execute("tapat 480 320");
		TapUnder(runner, "menu", "btnMain");
		Assert.Equal("GUIMainStateHandler", Screen());
		runner.Execute("tapat 480 320");
		TapUnder(runner, "mainB", "btnQuickBattle");
		Assert.True(Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.GUI_BU_ZHENG]);
	}

	static void TapUnder(Runner runner, string groupName, string componentName)
	{
		GUIMain.GUIComponentGroup group = Group(groupName);
		Rect rect = GUIMain.Instance.getGUIComponent(group, componentName)._rect;
		runner.Execute("tapat " + (group._groupRect.x + rect.x + rect.width / 2) + " " + (group._groupRect.y + rect.y + rect.height / 2));
	}
}
