using System;

/// <summary>
/// Result of sufferAttackDamage / sufferHeal: flags in the top byte, the amount of damage (or heal)
/// in the low 24 bits, read back with ((int)result & 0xFFFFFF).
/// </summary>
[Flags]
public enum DamageResult
{
	NOEFFECT = 0,
	HIT = 0x01000000,
	KILL = 0x02000000,
	CRITICAL = 0x04000000,
}
