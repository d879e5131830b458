/// <summary>
/// Unit actions. The values 0..8 index ActionEnumInfo.table (ACTION_COUNT rows), so the order
/// must match that table.
/// </summary>
public enum ActionEnum
{
	NONE = 0,
	IDLE = 1,
	DIE = 2,
	BEING_HIT = 3,
	WALK = 4,
	MELEE_ATTACK = 5,
	SKILL_ATTACK = 6,
	DASH_STEP = 7,
	SKILL_ATTACK_AI = 8,

	/// <summary>
	/// Walk of a versus general (Soldier). It has no row of its own in ActionEnumInfo.table, so it
	/// shares the WALK row and its "Walk" animation.
	/// </summary>
	GENERAL_WALK = WALK,
}
