/*
 * Ties a spawned chest to its EnemySpawner: init registers it, and onDie reports its end once per
 * init, including when the chest is simply destroyed.
 */
using UnityEngine;

[AddComponentMenu("battle field/ChestSpawned")]
public class ChestSpawned : MonoBehaviour
{
	EnemySpawner bornSpawner;

	public void init(EnemySpawner bornSpawner)
	{
		this.bornSpawner = bornSpawner;
		bornSpawner.addChestBorn(this, true);
	}

	void OnDestroy()
	{
		onDie();
	}

	public void onDie()
	{
		if (bornSpawner != null)
		{
			bornSpawner.onChestDie(this, true);
			bornSpawner = null;
			Destroy(gameObject, 10f);
		}
	}
}
