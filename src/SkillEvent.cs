using UnityEngine;
using System;

/// <summary>
/// One timed step of a skill (SkillInfo.events / bulletEvents) or of a bomb: at eventTime seconds
/// into the action, skillEventType happens with the para* arguments. For damage events paraPos is
/// the search box (x, y half sizes, z forward length) and paraEulerAngles the search sector
/// (x pitch, y yaw in degrees, z radius); for spawned effects they are offset and rotation.
/// </summary>
[Serializable]
public class SkillEvent
{
	public SkillEventEnum skillEventType;
	public float eventTime;

	public int para1;
	public int para2;
	public int para3;
	public bool paraHealDead;
	public DamageType paraDamageType;
	public BuffInfo paraBuffInfo;
	public Vector3 paraPos;
	public Vector3 paraEulerAngles;
	public Vector3 paraVelocity;
	public Transform paraPrefab;

	public AttackHitInfo attackHitInfo;
	public AudioClip sound;
}
