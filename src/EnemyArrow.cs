using UnityEngine;

/// <summary>
/// An arrow near the player pointing at this enemy. Unit hides it (renderer and component) while
/// the unit's renderers are hidden.
/// </summary>
[AddComponentMenu("unit/EnemyArrow")]
public class EnemyArrow : MonoBehaviour
{
	public Transform arrowTransform;
	/// <summary>
	/// Distance of the arrow from the player.
	/// </summary>
	public float arrowDistance = 2f;

	void LateUpdate()
	{
		if (arrowTransform == null)
		{
			return;
		}
		BattleMain battleMain = BattleMain.findInstance;
		Unit player = battleMain != null ? battleMain.PlayerUnit : null;
		if (player == null)
		{
			return;
		}
		Vector3 delta = transform.position - player.transform.position;
		delta.y = 0;
		if (delta.sqrMagnitude < 1e-6f)
		{
			return;
		}
		Vector3 dir = delta.normalized;
		arrowTransform.position = player.transform.position + dir * arrowDistance;
		arrowTransform.rotation = Quaternion.Euler(0, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 0);
	}
}
