using UnityEngine;

/// <summary>
/// A place where EnemySpawner puts enemies: a random point within spawnRadius around it. The hot
/// rate rises each time the point is used and cools down over time.
/// </summary>
[AddComponentMenu("battle field/EnemySpawnPoint")]
public class EnemySpawnPoint : MonoBehaviour
{
	public float spawnRadius = 2f;
	/// <summary>
	/// Hot rate lost per second.
	/// </summary>
	public float coolDownRate = 0.1f;

	float spawnHotRate = 0f;
	float lastUpdateTime = 0f;

	public float SpawnHotRate
	{
		get
		{
			coolDown();
			return spawnHotRate;
		}
		set
		{
			coolDown();
			spawnHotRate = value;
		}
	}

	void coolDown()
	{
		float now = Time.time;
		spawnHotRate = Mathf.Max(spawnHotRate - (now - lastUpdateTime) * coolDownRate, 0f);
		lastUpdateTime = now;
	}

	public Vector3 RandomPos()
	{
		float angle = Random.value * 360f * Mathf.Deg2Rad;
		float dist = Mathf.Sqrt(Random.value) * spawnRadius;
		Vector3 pos = transform.position;
		pos.x += Mathf.Sin(angle) * dist;
		pos.z += Mathf.Cos(angle) * dist;
		return pos;
	}
}
