/*
 * Gives battle code one contract for any hit target, whatever IAttackedStatic.getIAttacked
 * resolves a collider to. The target and area tests decide whether a hit applies; receiveHeal,
 * onSufferDamage and addImpact then deliver it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Anything that can be targeted and hit (Unit, Chest). Chest.cs is the minimal implementation.
/// </summary>
public interface IAttacked
{
	int GetInstanceID();
	GameObject gameObject { get; }
	Transform transform { get; }
	IUnitAttribCPN UnitAttribComponent { get; }
	List<UnitControllerBase> TargetByList { get; }
	bool isTargetType(IAttacker sourceUnit, int sourceSideId, SkillTargetEnum targetType);
	bool canSufferDamage(IAttacker sourceUnit, int sideId);
	bool execBeforeHitEvent(IAttacker attacker);
	bool inUnitSearchArea(Transform searcherTransform, Vector3 localDelta,
			float searcherBodyRadius, float searcherBodyHeight,
			Vector3 searchDimension, Vector3 searchEAngles);
	Vector3 ClosestPointOnBounds(Vector3 pos);
	/// <summary>
	/// ItemOnFloor passes the picking unit as both the source and the receiver of a prize heal.
	/// </summary>
	void receiveHeal(IAttacker sourceUnit, SkillInfo sourceSkillInfo, SkillEvent skillEvent);
	void onSufferDamage(IAttacker sourceUnit, DamageResult damageResult, AttackHitData attackHitData);
	void addImpact(Vector3 impactVelocity);
}
