using UnityEngine;

/// <summary>
/// Static definition of a skill or attack motion (CharInfo.skillAttacks, supporter skills,
/// WeaponOnHandCategory.normalAttackSeq, chest items): costs, cool-down, targets, animations,
/// root motion curves and the timed events that do the work.
/// </summary>
[AddComponentMenu("staticRes/SkillInfo")]
public class SkillInfo : MonoBehaviour
{
	/// <summary>
	/// Bones named by SkillEvent.para2 (1 and up) for effects that start at or follow a bone; index
	/// 0 means the unit itself. Names follow the model skeleton under Unit.ROOT_BONE_NAME.
	/// </summary>
	public static string[] attachBoneNames = {
		"",
		"RightHand",
		"LeftHand",
		"Head",
		"Spine",
		"Hips",
		"RightFoot",
		"LeftFoot",
	};

	public int skillNameId;

	public int mpCost;
	public int lifeCost;
	public int dashPtCost;
	public float skillCoolDown;

	public SkillTargetEnum targetMask = SkillTargetEnum.HOSTILE;
	public bool targetDead;

	public SkillEvent[] events;
	public SkillEvent[] bulletEvents;

	public string animationName;
	public string endAnimationName;
	public string moveAnimationName;
	public bool allowMove;
	public bool initAcceptingBufferedAction;
	public bool weaponPlayAnimation;
	public bool endAfterLastEventTime;

	public bool locomotionEnable;
	public AnimationCurve locomotionX;
	public AnimationCurve locomotionY;
	public AnimationCurve locomotionZ;

	/// <summary>
	/// Forward reach of the skill's first hit, from the attacker's body edge: the search box length
	/// or sector radius of the earliest damage event, or for the earliest bullet event the distance
	/// its bullet flies (speed * lifeTime). normalAttackDelay is the time of that event. 0 when the
	/// skill has no such event.
	/// </summary>
	public float calcAttackRange(out bool isBulletRange, out float normalAttackDelay)
	{
		isBulletRange = false;
		normalAttackDelay = 0;
		SkillEvent firstEvent = null;
		if (events != null)
		{
			foreach (SkillEvent eachEvent in events)
			{
				if (eachEvent == null)
				{
					continue;
				}
				if (eachEvent.skillEventType != SkillEventEnum.DAMAGE_SINGLE &&
					eachEvent.skillEventType != SkillEventEnum.DAMAGE_MULTIPLE &&
					eachEvent.skillEventType != SkillEventEnum.FIRE_BULLET)
				{
					continue;
				}
				if (firstEvent == null || eachEvent.eventTime < firstEvent.eventTime)
				{
					firstEvent = eachEvent;
				}
			}
		}
		if (firstEvent == null)
		{
			return 0;
		}
		normalAttackDelay = firstEvent.eventTime;
		if (firstEvent.skillEventType == SkillEventEnum.FIRE_BULLET)
		{
			isBulletRange = true;
			Bullet bullet = firstEvent.paraPrefab != null ? firstEvent.paraPrefab.GetComponent<Bullet>() : null;
			Vector3 velocity = firstEvent.paraVelocity;
			if (velocity == Vector3.zero && bullet != null)
			{
				velocity = bullet.initLocalVelocity;
			}
			float lifeTime = bullet != null ? bullet.lifeTime : 0;
			return velocity.magnitude * lifeTime;
		}
		return Mathf.Max(firstEvent.paraPos.z, firstEvent.paraEulerAngles.z);
	}
}
