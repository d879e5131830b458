using UnityEngine;

/// <summary>
/// The spawn schedule an EnemySpawner runs (for a stage it sits on the wave scene's object named
/// StageInfo.spawnProgrammeGameObjectName).
/// </summary>
[AddComponentMenu("battle field/EnemySpawnProgramme")]
public class EnemySpawnProgramme : MonoBehaviour
{
	public EnemySpawnEvent[] spawnEvents = new EnemySpawnEvent[0];
	public int initMostHeadCount = 10;
	public int initMostEnemyWeight = 100;
	/// <summary>
	/// For a nested programme: its units also count in the parent spawner's living limits.
	/// </summary>
	public bool reportUnitToParentSpawner;
	/// <summary>
	/// For a nested programme: start over when the last step has run.
	/// </summary>
	public bool looping;
}
