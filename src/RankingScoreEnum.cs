using UnityEngine;

/// <summary>
/// Index into Inventory.rankingScoreArray (4 entries) and the way each score is kept
/// (Inventory.updateRankingScore: best, running total or last value).
/// </summary>
public enum RankingScoreEnum
{
	DEFAULT = 0,
	TOTAL_KILL_MOB = 1,
	SURVIVAL_SCORE = 2,
	TOTAL_ZHAN_LI = 3,
}
