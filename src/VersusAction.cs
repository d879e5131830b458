/// <summary>
/// Kind of a versus log record (VersusLogRec.actionType); for END the record's winSide tells the
/// winning side.
/// </summary>
public enum VersusAction
{
	NONE,
	ATTACK,
	SKILL,
	END,
}
