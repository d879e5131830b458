using System;

/// <summary>
/// One step of an EnemySpawnProgramme: at eventSpawnTime (seconds on the programme's clock, which
/// stops while a step waits for the limits) spawn headCount of spawnNPCInfo and headCount2 of
/// spawnNPCInfo2, optionally a chest and a nested programme, provided the living head count and
/// enemy weight stay within the limits (0 = the programme's initial limit).
/// </summary>
[Serializable]
public class EnemySpawnEvent
{
	public float eventSpawnTime;
	/// <summary>
	/// Wave shown to the player from this step on (0 = unchanged).
	/// </summary>
	public int waveNumber;
	public NPCInfo spawnNPCInfo;
	public NPCInfo spawnNPCInfo2;
	public int headCount;
	public int headCount2;
	public int mostHeadCount;
	public int assignEnemyWeight;
	public int assignEnemyWeight2;
	public int mostEnemyWeight;
	/// <summary>
	/// Spawn points whose hot rate is nearest to this are preferred.
	/// </summary>
	public float preferSpawnHotRate;
	public bool spawnChest;
	public ChestInfo spawnChestInfo;
	public EnemySpawnProgramme extraProgramme;
}
