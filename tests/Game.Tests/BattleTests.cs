using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

// The battle (issue 10): the four runs through the host's builders and command runner, and the
// rules beneath them.
public class BattleTests
{
	// ---- rules ----------------------------------------------------------------------------------

	static NPCAttribCPN Target(int hp, int def)
	{
		NPCInfo info = EngineHost.NewPrefab("npc").AddComponent<NPCInfo>();
		info.initLevel = 1;
		info.initUnitAttrib = new UnitAttrib { hpMax = hp, phyDef = def };
		info.incUnitAttrib = new UnitAttrib();
		NPCAttribCPN attrib = new GameObject("target").AddComponent<NPCAttribCPN>();
		attrib.npcInfo = info;
		attrib.onStart();
		return attrib;
	}

	static UnitBattleAttrib Attack(int atk, int critical)
	{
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
			Assert.InRange(damage, 50 * 80 / 100 - 20 * 120 / 100, 50 * 120 / 100 - 20 * 80 / 100);
			Assert.Equal(10000 - damage, target.CurHp);
			Assert.Equal(DamageResult.HIT, result & ~(DamageResult)0xFFFFFF);

			// a defence above the attack leaves a tenth of it; atkGain 100 doubles the attack
			NPCAttribCPN wall = Target(10000, 1000);
			Assert.InRange((int)wall.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(50, 0), 0, 0, 0) & 0xFFFFFF, 4, 6);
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
		Assert.True((kill & DamageResult.KILL) != 0 && first.IsDead && first.CurHp == 0);
		Assert.Equal(DamageResult.NOEFFECT, first.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(1000, 0), 0, 0, 0));
		first.setDead(null);
		Assert.Equal((1, 0), (unitDie, lastUnitDie));

		second.sufferAttackDamage(null, DamageType.PHY_MELEE, Attack(1000, 0), 0, 0, 0);
		second.setDead(null);
		Assert.Equal((1, 1), (unitDie, lastUnitDie));
	}
}
