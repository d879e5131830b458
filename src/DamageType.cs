/// <summary>
/// Kind of damage a weapon or skill event deals; NONE means the event deals no damage.
/// </summary>
public enum DamageType
{
	NONE = 0,
	PHY_MELEE = 1,
	PHY_RANGE = 2,
}
