using System;

/// <summary>
/// Motion set of a character for one weapon type (CharInfo.weaponCategories): idle animation and
/// the normal attack combo.
/// </summary>
[Serializable]
public class WeaponOnHandCategory
{
	public WeaponType weaponType;
	public string idleAnimName;
	public SkillInfo[] normalAttackSeq;
}
