using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Drives a Unit. UnitPlayer reads the on-screen controls; used as it is, this base is the
/// computer's controller: it picks the nearest hostile target, walks up to it and attacks with its
/// normal attack (or its first skill when it can pay for it).
/// Targets keep a list of who aims at them (IAttacked.TargetByList), kept in step by setTarget /
/// replaceTarget, and call onTargetLost when they can no longer be targeted.
/// </summary>
[AddComponentMenu("unit/UnitControllerBase")]
public class UnitControllerBase : MonoBehaviour
{
	/// <summary>
	/// Seconds between two target searches of the computer controller.
	/// </summary>
	const float AI_SEARCH_INTERVAL = 0.5f;
	/// <summary>
	/// How far the computer controller looks for a target.
	/// </summary>
	const float AI_SIGHT_RANGE = 30f;

	public Unit unitComponent;

	/// <summary>
	/// The skill used for a dash step.
	/// </summary>
	public SkillInfo stepSkillInfo;

	protected IAttacked aiTarget;
	float aiNextSearchTime;
	float aiAttackRange = -1f;

	protected void Awake()
	{
		if (unitComponent == null)
		{
			unitComponent = GetComponent<Unit>();
		}
	}

	public virtual void onStart()
	{
		if (unitComponent == null)
		{
			unitComponent = GetComponent<Unit>();
		}
		aiNextSearchTime = 0;
		aiAttackRange = -1f;
	}

	/// <summary>
	/// Computer controller step (Unit calls it every physics step).
	/// </summary>
	public virtual void onUpdate()
	{
		if (unitComponent == null || unitComponent.unitAttribComponent == null
			|| unitComponent.unitAttribComponent.IsDead)
		{
			return;
		}
		CharInfo charInfo = unitComponent.unitAttribComponent.getCharInfo();
		if (charInfo == null)
		{
			return;
		}
		if (aiAttackRange < 0)
		{
			bool isBullet;
			float delay;
			aiAttackRange = charInfo.bodyRadius + unitComponent.calcNormalAttackRange(out isBullet, out delay);
		}

		if ((aiTarget == null || aiTarget.UnitAttribComponent.IsDead) || Time.time >= aiNextSearchTime)
		{
			aiNextSearchTime = Time.time + AI_SEARCH_INTERVAL;
			IAttacked candidate = searchNearestTarget(AI_SIGHT_RANGE, defaultValidTarget);
			if (candidate == null)
			{
				if (aiTarget != null)
				{
					aiTarget.TargetByList.Remove(this);
					onTargetLost();
				}
			}
			else if (aiTarget == null)
			{
				setTarget(candidate);
			}
			else
			{
				replaceTarget(candidate);
			}
		}

		Vector3 moveVelocity = Vector3.zero;
		if (aiTarget != null && !aiTarget.UnitAttribComponent.IsDead)
		{
			Vector3 delta = aiTarget.transform.position - transform.position;
			delta.y = 0;
			float dist = delta.magnitude;
			float dir = Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg;
			if (dist > aiAttackRange)
			{
				moveVelocity = delta * (unitComponent.CurMoveSpeedW / Mathf.Max(dist, 0.0001f));
			}
			if (unitComponent.isAcceptingAction())
			{
				SkillInfo skill = charInfo.skillAttacks != null && charInfo.skillAttacks.Length > 0 ? charInfo.skillAttacks[0] : null;
				if (dist <= aiAttackRange && skill != null
					&& unitComponent.canPaySkillCost(ActionEnum.SKILL_ATTACK, skill, 0))
				{
					unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK, skill, dir, 0);
				}
				else if (dist <= aiAttackRange && unitComponent.meleeWeaponMotion != null
					&& unitComponent.meleeWeaponMotion.normalAttackSeq != null
					&& unitComponent.meleeWeaponMotion.normalAttackSeq.Length > 0)
				{
					unitComponent.setPendingAction(ActionEnum.MELEE_ATTACK,
						unitComponent.meleeWeaponMotion.normalAttackSeq[0], dir, 0);
				}
				else if (moveVelocity.sqrMagnitude > 0)
				{
					unitComponent.setPendingAction(ActionEnum.WALK, moveVelocity);
				}
				else if (unitComponent.LatestActionEnum == ActionEnum.WALK)
				{
					unitComponent.setPendingAction(ActionEnum.IDLE);
				}
			}
		}
		else if (unitComponent.isAcceptingAction() && unitComponent.LatestActionEnum == ActionEnum.WALK)
		{
			unitComponent.setPendingAction(ActionEnum.IDLE);
		}
		unitComponent.setMoveVelocity(moveVelocity);
	}

	public virtual void setTarget(IAttacked newTarget)
	{
		if (newTarget == aiTarget)
		{
			return;
		}
		if (aiTarget != null)
		{
			aiTarget.TargetByList.Remove(this);
		}
		aiTarget = newTarget;
		if (aiTarget != null)
		{
			aiTarget.TargetByList.Add(this);
		}
	}

	public virtual void replaceTarget(IAttacked newTarget)
	{
		if (aiTarget == null || newTarget == null || newTarget == aiTarget)
		{
			return;
		}
		aiTarget.TargetByList.Remove(this);
		aiTarget = newTarget;
		aiTarget.TargetByList.Add(this);
	}

	/// <summary>
	/// The target went away (died, hidden, opened); the target has already dropped this
	/// controller from its list.
	/// </summary>
	public virtual void onTargetLost()
	{
		aiTarget = null;
	}

	public virtual void cameraVibrate()
	{
	}

	public virtual void cameraZoomIn()
	{
	}

	public virtual void cameraZoomOut()
	{
	}

	/// <summary>
	/// An attacker announces a damage line through this unit (isNearest: this is the first unit it
	/// will hit). The computer controller turns to face the attacker.
	/// </summary>
	public virtual void warnDamageLine(Unit attacker, Vector3 origin, Vector3 dir, float length, bool isNearest)
	{
		if (attacker != null && isNearest && aiTarget == null && defaultValidTarget(attacker))
		{
			setTarget(attacker);
		}
	}

	/// <summary>
	/// A living target hostile to this unit.
	/// </summary>
	public bool defaultValidTarget(IAttacked target)
	{
		if (target == null || unitComponent == null || target.UnitAttribComponent.IsDead)
		{
			return false;
		}
		if (target is Unit)
		{
			Unit targetUnit = target as Unit;
			if (targetUnit == unitComponent || !targetUnit.Targetable)
			{
				return false;
			}
		}
		return target.isTargetType(unitComponent, unitComponent.SideId, SkillTargetEnum.HOSTILE);
	}

	/// <summary>
	/// The nearest living attack target within maxRange (horizontal distance) accepted by
	/// validTarget, or null.
	/// </summary>
	public IAttacked searchNearestTarget(float maxRange, Func<IAttacked, bool> validTarget)
	{
		IAttacked nearest = null;
		float nearestSqrDist = maxRange < float.MaxValue ? maxRange * maxRange : float.MaxValue;
		Vector3 pos = transform.position;
		foreach (IAttacked candidate in IAttackedStatic.livingAttackTargets)
		{
			if (candidate == null || candidate.gameObject == null)
			{
				continue;
			}
			if (validTarget != null && !validTarget(candidate))
			{
				continue;
			}
			Vector3 delta = candidate.transform.position - pos;
			delta.y = 0;
			float sqrDist = delta.sqrMagnitude;
			if (sqrDist <= nearestSqrDist)
			{
				nearest = candidate;
				nearestSqrDist = sqrDist;
			}
		}
		return nearest;
	}
}
