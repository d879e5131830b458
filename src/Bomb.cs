using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Should be on the top level go of a prefab which has a Collider type component.
/// </summary>
public class Bomb : MonoBehaviour {
	
	/// <summary>
	/// Bullet will auto destroy IT's OWN GAMEOBJECT, NOT instance:Bullet, at the end of its life.
	/// </summary>
	public bool autoDestroy;
	public SkillEvent bombEvent;
	
	IAttacker sourceAttacker;
	int sourceSideId;
	SkillInfo sourceSkillInfo;
	
	// interface is not showed in Inspector, so I use a reference-to-class-instance 
	// replace Init class.
	public IAttacker SourceAttacker 
	{
		get{
			return sourceAttacker;
		}	
	}
	public SkillInfo SourceSkillInfo 
	{
		get{
			return sourceSkillInfo;
		}	
	}
	public SkillEvent BombEvent 
	{
		get{
			return bombEvent;
		}	
	}
	
	public void init(IAttacker srcUnit, SkillInfo srcSkillInfo){
		sourceAttacker = srcUnit;
		// Side 2 is used when there is no source unit.
		sourceSideId = (srcUnit != null)? srcUnit.SideId: Unit.HOSTILE_SIDEID;
		sourceSkillInfo = srcSkillInfo;
		
		// The bomb goes off once, eventTime seconds after init; init must come after bombEvent is
		// set.
		Invoke("excuteBombEvent", bombEvent.eventTime);
	}

	void excuteBombEvent(){
		switch (bombEvent.skillEventType)
		{
		case SkillEventEnum.DAMAGE_MULTIPLE:
			foreach (IAttacked target in searchAllTargetInArea(bombEvent.paraPos, bombEvent.paraEulerAngles, sourceSkillInfo.targetMask))
			{
				damageTarget(target);
			}
			break;
			
		default:
			break;
		}
		// The GameObject is removed only after every target has been handled.
		if (autoDestroy){
			Destroy(gameObject);
		}
	}
	
	public IEnumerable<IAttacked> searchAllTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, SkillTargetEnum targetType){
		Vector3 searchCenter = transform.position;
		// The broad phase sphere covers the larger of the area's length and searchEAngles.z; the
		// exact shape test comes after.
		float searchSphereRadius = Mathf.Max(searchEAngles.z, searchDimension.magnitude);
		
		// Inverse of the bomb's yaw-only pose, which turns a world point into offsets relative to
		// the bomb.
		Matrix4x4 toDeltaMatrix = Matrix4x4.TRS(searchCenter, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;

		foreach (Collider foundCol in Physics.OverlapSphere(searchCenter, searchSphereRadius, IAttackedStatic.allAttackedLayerMask)){
			if (!foundCol.enabled)
			{
				continue;
			}
			IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
			if (foundTarget == null)
			{
				continue;
			}
			if (foundTarget.UnitAttribComponent.IsDead)
			{
				continue;
			}
			if (!foundTarget.isTargetType(sourceAttacker, sourceSideId, targetType))
			{
				continue;
			}
			// If this matches, the target is yielded here and may be yielded a second time by the
			// area test.
			if (this.Equals(foundTarget))
			{
				//damage the owner itself of the bullet
				yield return foundTarget;
			}
			if (foundTarget.inUnitSearchArea(transform, toDeltaMatrix.MultiplyPoint3x4(foundTarget.transform.position), 0f, 0f, searchDimension, searchEAngles)){
				yield return foundTarget;
			}
		}
	}
		
	public void damageTarget(IAttacked target){
		
		// Checked twice, because the before-hit event can change whether the target may still take
		// damage.
		if (!target.canSufferDamage(sourceAttacker, sourceSideId))
		{
			//already dead
			return;	
		}
		
		if (target.execBeforeHitEvent(sourceAttacker) && !target.canSufferDamage(sourceAttacker, sourceSideId)){
			return;
		}
		
		// The buff is added first so that it counts in this damage calculation.
		if (bombEvent.paraBuffInfo != null)
		{
			//buff before damage calculation
			target.UnitAttribComponent.addBuff(bombEvent.paraBuffInfo, true);
		}
		
		// The attack values are the source unit's at the time of the blast; a bomb with no source
		// unit uses the target's own.
		UnitBattleAttrib attackerBattleAttrib = ((sourceAttacker as IAttacked) ?? target).UnitAttribComponent.calcBattleAttrib(bombEvent.paraDamageType);
		DamageResult damageRlt = target.UnitAttribComponent.sufferAttackDamage(sourceAttacker, bombEvent.paraDamageType, attackerBattleAttrib, 
			bombEvent.para1, bombEvent.para2, bombEvent.para3);
		if ((damageRlt & DamageResult.HIT) != 0)
		{
			//attacker is not notified, so onMakeDamage is called here
			AttackHitData hitData = ((damageRlt & DamageResult.KILL) == 0) && (bombEvent.attackHitInfo != null)
				? bombEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef): null;
			target.onSufferDamage(sourceAttacker, damageRlt, hitData);
			if (bombEvent.paraVelocity != Vector3.zero)
			{
				// The knockback vector is turned by the bomb's yaw only.
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * bombEvent.paraVelocity);
			}
			if (bombEvent.paraPrefab != null)
			{
				Vector3 closestPoint = target.ClosestPointOnBounds(transform.position);
				Instantiate(bombEvent.paraPrefab, closestPoint, 
					Vector3B.EulerYQuaternion(Vector3B.EulerY(transform.position, target.transform.position, transform.eulerAngles.y, 1e-05f)));
			}
			if (sourceAttacker != null)
			{
				// Only the low 24 bits of the result flags are passed on.
				sourceAttacker.onMakeDamage(target, (((int)damageRlt) & 0x00ffffff));
			}
		}
		if ((damageRlt & DamageResult.KILL) != 0)
		{
			if (sourceAttacker != null)
			{
				sourceAttacker.onKill(target);
			}
		}
	}
}
