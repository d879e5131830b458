/*
 * Links a spawned unit to its spawner and to an optional extra spawner, registering on init and
 * unregistering on death. Each link is nulled after its callback, so the callbacks run at most
 * once.
 */
using UnityEngine;

//单位专属组件
//标记该单位是某个刷新点刷出来的
[AddComponentMenu("unit/UnitSpawned")]
public class UnitSpawned : MonoBehaviour
{
	private EnemySpawner bornSpawner;
	private int assignEnemyWeight;

	private EnemySpawnerExtra extraSpawner;
	
	public int EnemyWeight { get { return assignEnemyWeight; } }
	
	public void init(EnemySpawner bornSpawner, int enemyWeight)
	{
		this.bornSpawner = bornSpawner;
		assignEnemyWeight = enemyWeight;

		bornSpawner.addUnitBorn(this, true);
	}
	
	public void setExtraSpawner(EnemySpawnerExtra extraSpawner)
	{
		this.extraSpawner = extraSpawner;
		extraSpawner.addOwnerUnit(this);
	}
	
	void OnDestroy()
	{
		//外部强制销毁
		if(bornSpawner != null)
		{
			bornSpawner = null;
			// Destroyed while still registered, for example by removing this component, so the
			// whole object is destroyed too.
			Destroy(gameObject);
		}
	}
	
	//非自行死亡的, 不会被Destory, 只会出现onDie调用
	public void onDie()
	{		
		//存在bornSpawner, 正常死亡
		if(bornSpawner != null)
		{
			//注销
			bornSpawner.onUnitDie(this, true);
			bornSpawner = null;
			
			//销毁
			Destroy(gameObject, 1f);
		}
		
		if(extraSpawner != null)
		{
			//注销
			extraSpawner.onOwnerUnitDie(this);
			extraSpawner = null;
		}
	}
}
