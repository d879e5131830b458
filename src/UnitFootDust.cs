using UnityEngine;

/// <summary>
/// Dust at a unit's feet while it walks: Unit sets IsWalking when a walk starts and ends, and the
/// particle emitters under this object emit only while it is set.
/// </summary>
[AddComponentMenu("unit/UnitFootDust")]
public class UnitFootDust : MonoBehaviour
{
	bool isWalking = false;

	public bool IsWalking
	{
		get { return isWalking; }
		set
		{
			if (isWalking != value)
			{
				isWalking = value;
				foreach (ParticleEmitter emitter in GetComponentsInChildren<ParticleEmitter>())
				{
					emitter.emit = value;
				}
			}
		}
	}
}
