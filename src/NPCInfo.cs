using UnityEngine;

/// <summary>
/// Static definition of a spawned enemy (EnemySpawnEvent.spawnNPCInfo). It is a CharInfo: the
/// battle code reads body size, weapon motions, skills and attributes through
/// UnitAttribCPN.getCharInfo(), and its model loads through CharInfo's IStoreAssetPath members
/// (modelPrefabRef). A set nameHGraphRef marks a boss (EnemySpawner uses the boss prefab).
/// </summary>
[AddComponentMenu("staticRes/NPCInfo")]
public class NPCInfo : CharInfo, IStoreAssetPath
{
}
