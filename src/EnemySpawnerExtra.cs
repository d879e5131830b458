/*
 * A child spawner for an event's extra programme. It disables itself once its programme has ended,
 * or once its owner units are all gone after at least one was added, and it destroys its
 * GameObject when no owner units, tree units or tree chests remain. A looping programme restarts
 * when it ends instead of checking.
 */
using UnityEngine;

[AddComponentMenu("battle field/EnemySpawnerExtra")]
public class EnemySpawnerExtra : EnemySpawner {
	private int ownerUnitCount;
	private bool destroyWhenOwnerZero;
	
	public void addOwnerUnit(UnitSpawned unitSpawn) {
		ownerUnitCount += 1;
		// Set only when an owner is added, so a spawner that never had owners is not stopped by
		// its zero owner count.
		destroyWhenOwnerZero = true;
	}
	
	public void onOwnerUnitDie(UnitSpawned unitSpawn) {
		ownerUnitCount -= 1;
		checkDestruct();
	}
	
	public override void onUnitDie(UnitSpawned unitSpawn, bool subtractLiving = true) {
		base.onUnitDie(unitSpawn, subtractLiving);
		checkDestruct();
	}
	
	public override void onChestDie(ChestSpawned chestSpawn, bool subtractLiving = true) {
		base.onChestDie(chestSpawn, subtractLiving);
		checkDestruct();
	}
	
	public override void onProgrammeEnd() {
		base.onProgrammeEnd();
		if (spawnProgramme.looping) {
			restart();
		} else {
			checkDestruct();
		}
	}
	
	protected virtual bool checkDestruct() {
		// Being disabled stops Update from spawning. Destruction waits until every counted unit
		// and chest is gone, because deaths are still reported here.
		if ((destroyWhenOwnerZero && ownerUnitCount <= 0) || isProgrammeEnd()) {
			this.enabled = false;
			if (ownerUnitCount <= 0 && treeHeadCount <= 0 && treeChestCount <= 0) {
				Destroy(this.gameObject);
				return true;
			}
		}
		return false;
	}
}
