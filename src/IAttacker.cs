using UnityEngine;

/// <summary>
/// Anything that deals damage (a Unit; Bullet and Bomb keep their source as IAttacker).
/// </summary>
public interface IAttacker
{
	int GetInstanceID();
	GameObject gameObject { get; }
	Transform transform { get; }
	int SideId { get; }
	bool isPlayer();
	void onMakeDamage(IAttacked target, int damage);
	void onKill(IAttacked target);
}
