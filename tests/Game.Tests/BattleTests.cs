/*
 * Runs battle levels through the host Runner, which takes text commands ("down x y", "up", "wait
 * seconds") and writes a log to a StringWriter that the assertions search. Start gives every run
 * test the same opening, and WalkTo turns a ground target into one stick press held for a computed
 * time. Run tests then read BattleMain.findInstance and the log for state, kills and deaths. Rule
 * tests skip the runner: they reset EngineHost, build NPCAttribCPN targets directly and split each
 * DamageResult into damage (low 24 bits) and flags (the bits above).
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using Xunit;

// The battle: the runs through the host's builders and command runner, and the
// rules beneath them.
public class BattleTests
{
	// ---- runs -----------------------------------------------------------------------------------

	// A battle level started by itself: the first stage, a new game's team, the wave scene loaded
	// by the scene spawner. The controls: attack button centre (885, 565), skill (745, 580), stick
	// centre (150, 490) with radius 80.
	static Runner Start(StringWriter output)
	{
		string dir = Path.Combine(Path.GetTempPath(), "battle-test");
		// Anything an earlier run left in the directory is removed first, so the runner never
		// starts from old files.
		if (Directory.Exists(dir))
		{
			Directory.Delete(dir, true);
		}
		Runner runner = new Runner(output);
		runner.Start(dir, null, "Battle_stage");
		// Four seconds let the countdown and the wave scene finish, so callers already find
		// "battle: countdown 1" in the log when Start returns.
		runner.Execute("wait 4");
		return runner;
	}

	// Holds the stick toward a point on the ground until the player is within `near` of it.
	static void WalkTo(Runner runner, Vector3 target, float near)
	{
		Unit player = BattleMain.findInstance.PlayerUnit;
		Vector3 delta = target - player.transform.position;
		// Height is dropped so only the distance across the ground sets the walk time and the
		// stick direction.
		delta.y = 0;
		// Remaining distance over move speed: a target 10 m away with near 2.5 and speed 5 gives
		// 1.5 s; a target already within near gives 0.
		float seconds = Mathf.Max(delta.magnitude - near, 0) / player.CurMoveSpeedW;
		delta.Normalize();
		// The press lands on the stick's rim in the walk direction, with ground z mapped to screen
		// up (hence the minus): delta (0, 0, 1) gives "down 150 410". InvariantCulture keeps a
		// point as the decimal separator in the command text.
		runner.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "down {0:0} {1:0}", 150 + 80 * delta.x, 490 - 80 * delta.z));
		runner.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "wait {0:0.00}", seconds));
		runner.Execute("up");
	}

	[Fact]
	public void HoldingAttackKillsTheEnemiesAndTheLastDeathOfTheProgrammeWinsTheStage()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output);
		Assert.Contains("battle: countdown 1", output.ToString());
		Assert.Contains("team: Lin Feng (Char1001) appears", output.ToString());
		// The attack button is held down for the whole 25 seconds.
		runner.Execute("down 885 565");
		runner.Execute("wait 25");
		runner.Execute("up");

		BattleMain battleMain = BattleMain.findInstance;
		// Either state is accepted because the winning state may already have moved on to its
		// report.
		Assert.True(battleMain.state == BattleMain.InterfaceState.WINNING || battleMain.state == BattleMain.InterfaceState.WIN_REPORT);
		Assert.True(battleMain.sceneSpawner.isProgrammeEnd());
		Assert.Equal(3, battleMain.killCount);
		Assert.Equal(0, battleMain.playerTeamDeadCount());
		string text = output.ToString();
		// Soldier#1 has 300 maximum HP.
		Assert.Matches(@"hit: Lin Feng -> Soldier#1 damage \d+, hp \d+/300", text);
		Assert.Contains("dies: Boss#1 (killed by Lin Feng)", text);
		Assert.Contains("battle: WINNING", text);
	}

	[Fact]
	public void ADashBelowItsKingLevelShowsATwoSecondNoticeThatASecondPressQueuesBehind()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output);
		string notice = "popup: Dash is available from king level 2. [NONE NONE]";
		// The first press is followed by 1.4 s, so the second press comes at about 1.5 s while the
		// first notice is still up. The 0.6 s after it carries past the first notice's two
		// seconds, so the queued notice has been shown too.
		foreach (string wait in new[] { "wait 1.4", "wait 0.6" })
		{
			// This point lies above the attack button and is neither of the controls named in
			// Start's header; the logged notice names it as Dash.
			runner.Execute("down 885 430");
			runner.Execute("wait 0.1");
			runner.Execute("up");
			runner.Execute(wait);
		}
		// the first notice has had its two seconds and the second one is up
		Assert.Equal(2, Regex.Matches(output.ToString(), Regex.Escape(notice)).Count);
	}

	[Fact]
	public void WithoutInputTheEnemiesKillTheTeamAndTheStageIsLost()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output);
		runner.Execute("wait 45");

		BattleMain battleMain = BattleMain.findInstance;
		Assert.True(battleMain.state == BattleMain.InterfaceState.LOSING || battleMain.state == BattleMain.InterfaceState.LOSE_REPORT);
		// Three deaths with no kills: all of the team fell, one member taking over after each
		// death.
		Assert.Equal(3, battleMain.playerTeamDeadCount());
		Assert.Equal(0, battleMain.killCount);
		string text = output.ToString();
		Assert.Contains("dies: Lin Feng", text);
		Assert.Contains("team: Shi Yan takes over", text);
		Assert.Contains("battle: LOSING", text);
	}

	[Fact]
	public void TheStickMovesThePlayerASkillCostsMpAndABrokenChestDropsItsItem()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output);
		Unit player = BattleMain.findInstance.PlayerUnit;
		UnitAttribCPN attrib = player.unitAttribComponent;

		// no MP yet: the skill button does nothing
		runner.Execute("down 745 580");
		runner.Execute("wait 1");
		runner.Execute("up");
		// The team starts with no MP, so the skill press is ignored and logs no "skill:" line.
		Assert.Equal(0, attrib.CurMp);
		Assert.DoesNotContain("skill:", output.ToString());

		Chest chest = UnityEngine.Object.FindObjectOfType<Chest>();
		Vector3 start = player.transform.position;
		// The walk stops 2.5 m short of the chest, and the test then checks that the player
		// travelled more than 5 m.
		WalkTo(runner, chest.transform.position, 2.5f);
		Assert.True((player.transform.position - start).magnitude > 5f);
		Assert.Contains("move: Lin Feng stops at", output.ToString());

		runner.Execute("down 885 565");
		runner.Execute("wait 1.5");
		runner.Execute("up");
		runner.Execute("wait 0.5");
		// A destroyed Unity object compares equal to null, so a chest already removed also passes.
		Assert.True(chest == null || chest.IsDead);
		ItemOnFloor item = UnityEngine.Object.FindObjectOfType<ItemOnFloor>();
		Assert.NotNull(item);
		// The item must not be picked up until the player walks onto it.
		Assert.DoesNotContain("picked up", output.ToString());
		WalkTo(runner, item.transform.position, 0.5f);
		// Three seconds are given for the pickup to happen once the player is standing on the
		// item.
		runner.Execute("wait 3");
		Assert.Contains("item: ManaPotion picked up by Lin Feng", output.ToString());
		Assert.True(attrib.CurMp >= 100);

		runner.Execute("down 745 580");
		runner.Execute("wait 0.5");
		runner.Execute("up");
		Match skill = Regex.Match(output.ToString(), @"skill: Lin Feng uses Whirlwind Slash, mp (\d+) -> (\d+)");
		Assert.True(skill.Success);
		// The two MP values in the log line differ by the skill's cost of 100.
		Assert.Equal(100, int.Parse(skill.Groups[1].Value) - int.Parse(skill.Groups[2].Value));
	}

	[Fact]
	public void SurvivalStartsAtTheChosenWaveAndKeepsSpawning()
	{
		StringWriter output = new StringWriter();
		Runner runner = Start(output);
		Inventory inventory = Inventory.mainInstance;
		StageInfo survival = inventory.stageInfoRes.getStage(StageInfo.SURVIVAL_STAGE_ID);
		foreach (int startWave in new[] { 0, 20 })
		{
			// as the survival results screen replays: start wave, the level, then its waves
			inventory.battleStageInfo = survival;
			inventory.battleStageStartWave = startWave;
			// Only log text written after this offset is searched, so wave lines from the previous
			// iteration cannot match.
			int from = output.ToString().Length;
			Application.LoadLevel(survival.levelName);
			Application.LoadLevelAdditive(survival.battleWaveName);
			runner.Execute("wait 4");
			// the first wave shown is the start wave
			Match firstWave = Regex.Match(output.ToString().Substring(from), @"\nwave (\d+)");
			// Start wave 0 shows as wave 1.
			Assert.Equal(Math.Max(startWave, 1), int.Parse(firstWave.Groups[1].Value));
			BattleMain battleMain = BattleMain.findInstance;
			// the kills let the next waves in
			runner.Execute("down 885 565");
			runner.Execute("wait 15");
			runner.Execute("up");
			// Fifteen seconds of attacking must clear at least two waves beyond the first, with
			// the battle still running.
			Assert.True(battleMain.lastWaveNum >= Math.Max(startWave, 1) + 2);
			Assert.Equal(BattleMain.InterfaceState.BATTLE, battleMain.state);
		}
		// The log line confirms that the second iteration's settings reached the battle.
		Assert.Contains("battle: stage 601, programme SurvivalProgramme, start wave 20", output.ToString());
	}

	// A bomb set by the player in front of an enemy away from the world origin, with the player's
	// attack raised tenfold: the enemy in its 1 m box falls, the one 5 m behind is not touched.
	[Fact]
	public void ABombHitsOnlyItsAreaWithTheAttackOfTheUnitThatSetIt()
	{
		Runner runner = Start(new StringWriter());
		Unit player = BattleMain.findInstance.PlayerUnit;
		Unit[] enemies = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Unit>(), unit => unit.SideId == Unit.HOSTILE_SIDEID);
		// The second enemy is placed 5 m along z from the first, outside the bomb's box.
		enemies[1].transform.position = enemies[0].transform.position + new Vector3(0, 0, 5);
		int farHp = enemies[1].unitAttribComponent.CurHp;
		BuffInfo buff = EngineHost.NewPrefab("buff").AddComponent<BuffInfo>();
		buff.modifierType = UnitAttribModifierEnum.PHY_ATK_GAIN;
		// A gain of 900 is the tenfold attack named above: 100 doubles it, as the rules tests
		// show.
		buff.modifierValue = 900;
		buff.duration = 60;
		player.unitAttribComponent.addBuff(buff, true);

		Bomb bomb = new GameObject("bomb").AddComponent<Bomb>();
		bomb.transform.position = enemies[0].transform.position;
		// paraPos of Vector3.one sets the 1 m box around the bomb.
		bomb.bombEvent = new SkillEvent { skillEventType = SkillEventEnum.DAMAGE_MULTIPLE, paraPos = Vector3.one };
		bomb.init(player, EngineHost.NewPrefab("skill").AddComponent<SkillInfo>());
		runner.Execute("wait 0.1");
		Assert.True(enemies[0].unitAttribComponent.IsDead);
		Assert.Equal(farHp, enemies[1].unitAttribComponent.CurHp);
	}

	// An equipment model keeps its prefab's offset from the bone, on a unit and on a versus
	// soldier standing away from the world origin.
	[Fact]
	public void AnEquipmentModelSitsAtItsOffsetFromTheBone()
	{
		Start(new StringWriter());
		Unit player = BattleMain.findInstance.PlayerUnit;
		Soldier soldier = new GameObject("soldier").AddComponent<Soldier>();
		Transform model = new GameObject("model").transform;
		model.parent = soldier.transform;
		// Model, root bone and Head are nested under the soldier, so FindRootBone and
		// FindTransformRecursive can find the bone as they do on the player.
		Transform rootBone = new GameObject(Unit.ROOT_BONE_NAME).transform;
		rootBone.parent = model;
		new GameObject("Head").transform.parent = rootBone;
		Transform prefab = EngineHost.NewPrefab("helmet").transform;
		prefab.localPosition = new Vector3(0, 0.5f, 0);

		// Both owners are moved away from the origin, so an offset applied in world space instead
		// of relative to the bone would show.
		player.transform.position = new Vector3(3, 0, 4);
		player.changeEquipmentAttachment(0, prefab, "Head");
		soldier.transform.position = new Vector3(3, 0, 4);
		soldier.changeEquipmentAttachment(0, prefab, "Head");
		foreach (Transform owner in new[] { player.transform, soldier.transform })
		{
			Transform bone = Unit.FindTransformRecursive(Unit.FindRootBone(owner), "Head");
			// Exactly one child means one attached model, not one per change call.
			Assert.Equal(1, bone.childCount);
			Assert.True(Vector3.Distance(prefab.localPosition, bone.GetChild(0).localPosition) < 1e-4f);
		}
	}

	// ---- rules ----------------------------------------------------------------------------------

	static NPCAttribCPN Target(int hp, int def)
	{
		NPCInfo info = EngineHost.NewPrefab("npc").AddComponent<NPCInfo>();
		info.initLevel = 1;
		// Level 1 with zero increments leaves the target with exactly the given HP and physical
		// defence.
		info.initUnitAttrib = new UnitAttrib { hpMax = hp, phyDef = def };
		info.incUnitAttrib = new UnitAttrib();
		NPCAttribCPN attrib = new GameObject("target").AddComponent<NPCAttribCPN>();
		attrib.npcInfo = info;
		// onStart is called by hand to apply the info to the attribute component before any
		// damage.
		attrib.onStart();
		return attrib;
	}

	static UnitBattleAttrib Attack(int atk, int critical)
	{
		// Equal low and high attack removes roll variance from the attack, so any spread comes
		// from the damage rule itself.
		return new UnitBattleAttrib { phyAtkLow = atk, phyAtkHigh = atk, critical = critical };
	}

	[Fact]
	public void DamageIsTheVariedAttackLessTheVariedDefenceAndAtLeastATenth()
	{
		EngineHost.Reset();
		for (int i = 0; i < 40; i++)
		{
			NPCAttribCPN target = Target(10000, 20);
			DamageResult result = target.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(50, 0), 0, 0, 0);
			int damage = (int)result & 0xFFFFFF;
			// Attack varies 80–120% and defence 80–120%: 40 − 24 = 16 up to 60 − 16 = 44.
			Assert.InRange(damage, 50 * 80 / 100 - 20 * 120 / 100, 50 * 120 / 100 - 20 * 80 / 100);
			Assert.Equal(10000 - damage, target.CurHp);
			Assert.Equal(DamageResult.HIT, result & ~(DamageResult)0xFFFFFF);

			// a defence above the attack leaves a tenth of it; atkGain 100 doubles the attack
			NPCAttribCPN wall = Target(10000, 1000);
			// The varied attack of 40–60 against a defence of 1000 leaves a tenth of it: 4 to 6.
			Assert.InRange((int)wall.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(50, 0), 0, 0, 0) & 0xFFFFFF, 4, 6);
			// With atkGain 100 the attack of 80–120 is doubled, so a tenth gives 8 to 12.
			Assert.InRange((int)wall.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(50, 0), 100, 0, 0) & 0xFFFFFF, 8, 12);
		}
	}

	[Fact]
	public void ACriticalHitIsFlaggedInTheResultAndDealsHalfAgainAsMuch()
	{
		EngineHost.Reset();
		for (int i = 0; i < 40; i++)
		{
			DamageResult critical = Target(10000, 0).sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(100, 100), 0, 0, 0);
			Assert.Equal(DamageResult.HIT | DamageResult.CRITICAL, critical & ~(DamageResult)0xFFFFFF);
			// Half again on an attack of 80–120 gives 120 to 180.
			Assert.InRange((int)critical & 0xFFFFFF, 80 * 150 / 100, 120 * 150 / 100);
			DamageResult normal = Target(10000, 0).sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(100, 0), 0, 0, 0);
			Assert.Equal(DamageResult.HIT, normal & ~(DamageResult)0xFFFFFF);
		}
	}

	[Fact]
	public void AUnitThatDiesRaisesTheSpawnersEventsOnce()
	{
		EngineHost.Reset();
		EnemySpawnProgramme programme = new GameObject("programme").AddComponent<EnemySpawnProgramme>();
		EnemySpawner spawner = new GameObject("spawner").AddComponent<EnemySpawner>();
		spawner.spawnProgramme = programme;
		int unitDie = 0, lastUnitDie = 0;
		spawner.unitDieEvent += () => unitDie++;
		spawner.lastUnitDieEvent += () => lastUnitDie++;
		NPCAttribCPN first = Target(50, 0), second = Target(50, 0);
		first.gameObject.AddComponent<UnitSpawned>().init(spawner, 1);
		second.gameObject.AddComponent<UnitSpawned>().init(spawner, 1);

		DamageResult kill = first.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(1000, 0), 0, 0, 0);
		// The killing hit sets the KILL flag and leaves HP at 0, not below.
		Assert.True((kill & DamageResult.KILL) != 0 && first.IsDead && first.CurHp == 0);
		// A dead target ignores further attacks and reports NOEFFECT with no damage.
		Assert.Equal(DamageResult.NOEFFECT, first.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(1000, 0), 0, 0, 0));
		first.setDead(null);
		// The first death raises only unitDieEvent because the second spawned unit still lives.
		Assert.Equal((1, 0), (unitDie, lastUnitDie));

		second.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(1000, 0), 0, 0, 0);
		second.setDead(null);
		// The last death raises lastUnitDieEvent instead, and unitDieEvent stays at one.
		Assert.Equal((1, 1), (unitDie, lastUnitDie));
	}
}
