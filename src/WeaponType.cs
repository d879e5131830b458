/// <summary>
/// Weapon motion type of a character or a weapon item; the value indexes CardMenu.cardPhyAtkLabelTex.
/// _1H/_2H: one weapon or one in each hand (CharInfo.isTwoWeaponOnHandType). UNARMED is the
/// weapon model type of an empty hand.
/// </summary>
public enum WeaponType
{
	NONE,
	LSWORD,
	SPEAR,
	HEAVY,
	KNIFE,
	WSWORD_1H,
	WSWORD_2H,
	CLAW_1H,
	CLAW_2H,
	NSHOOT_1H,
	NSHOOT_2H,
	WMALLET_1H,
	WMALLET_2H,
	BOW,
	GUN_1H,
	GUN_2H,
	UNARMED,
}
