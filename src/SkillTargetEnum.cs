using System;

/// <summary>
/// Who a skill or bomb affects, as a mask. Unit.isUnitRelationship puts a target into exactly one
/// relationship (self, teammate, same side, non-hostile side, hostile) and tests that bit against
/// the mask; HOSTILE alone is tested with the side check, NONE matches nothing, ALL everything.
/// </summary>
[Flags]
public enum SkillTargetEnum
{
	NONE = 0,
	SELF = 1,
	TEAMMATE_EXCLUSIVE = 2,
	FRIEND_EXCLUSIVE = 4,
	ALLY_EXCLUSIVE = 8,
	HOSTILE = 16,
	ALL = SELF | TEAMMATE_EXCLUSIVE | FRIEND_EXCLUSIVE | ALLY_EXCLUSIVE | HOSTILE,
}
