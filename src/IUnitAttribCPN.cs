/// <summary>
/// The stat side of an IAttacked: life state, buffs and damage (UnitAttribCPN, Chest).
/// </summary>
public interface IUnitAttribCPN
{
	bool IsDead { get; }
	int CurPainDef { get; }
	bool addBuff(BuffInfo newBuffInfo, bool realOrTest);
	bool cleanBuff(int minCleanLevel, int maxCleanLevel, bool realOrTest = true);
	UnitBattleAttrib calcBattleAttrib(DamageType skillDamageType);
	DamageResult sufferAttackDamage(IAttacker sourceUnit, DamageType damageType,
			UnitBattleAttrib attackerBattleAttrib, int atkGain, int atkAdd, int damageGain);
}
