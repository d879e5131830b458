using UnityEngine;

/// <summary>
/// Stats of a spawned enemy: the NPC counterpart of CharAttribCPN, with the static NPCInfo in
/// place of a CharAttrib (set by EnemySpawner right after the unit is created).
/// </summary>
[AddComponentMenu("unit/NPCAttribCPN")]
public class NPCAttribCPN : UnitAttribCPN
{
	public NPCInfo npcInfo;

	public override CharInfo getCharInfo()
	{
		return npcInfo;
	}
}
